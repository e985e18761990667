using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections;

namespace Pluto.Core
{
    /// <summary>
    /// encryption class which can encrypt/decrypt users' data that will be stored in the local system such as for user-managed database access.
    /// </summary>
    class CryptographyProvider
    {
        private byte[] _cipherKey;           // private key to seed the algorithm for encrypting/decrypting
        private static object s_syncLock = new Object();

        private static Dictionary<Type, byte[]> s_mapCipherKeyTypes;

        /// <summary>
        /// contructs an object for encrypting and decrypting data 
        /// </summary>
        /// <param name="cipherkey">an array of bytes which provides a "key" to encode the data</param>
        private CryptographyProvider(byte[] cipherkey)
        {
            this._cipherKey = cipherkey;
        }

        /// <summary>
        /// contructs an object for encrypting and decrypting data 
        /// </summary>
        /// <param name="cipherkey">an array of bytes which provides a "key" to encode the data</param>
        private CryptographyProvider(byte[] cipherkey, Type providerType)
            : this(cipherkey)
        {
            if (cipherkey == null || providerType == null)
            {
                throw new ArgumentNullException();
            }
            byte[] origCipherKey;
            if (!s_mapCipherKeyTypes.TryGetValue(providerType, out origCipherKey))
            {
                s_mapCipherKeyTypes.Add(providerType, cipherkey);
            }
            else
            {
                // if same type reused with different encryption key, then throw
                if (!StructuralComparisons.StructuralEqualityComparer.Equals(cipherkey, origCipherKey))
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public static CryptographyProvider CreateProvider(byte[] cipherkey, Type providerType)
        {
            CryptographyProvider provider = null;
            if (s_mapCipherKeyTypes == null)
            {
                lock (s_syncLock)
                {
                    if (s_mapCipherKeyTypes == null)
                    {
                        s_mapCipherKeyTypes = new Dictionary<Type, byte[]>();
                    }
                }
            }
            provider = new CryptographyProvider(cipherkey, providerType);
            return provider;
        }

        /// <summary>
        /// encrypts a string with 3DES, keyed by the md5 hash of the cipher key
        /// </summary>
        /// <param name="toEncrypt">string to be encrypted</param>
        /// <returns>the encrypted string as a base 64 string for ease of storage and text-based access</returns>
        public string Encrypt(string toEncrypt)
        {
            string encryptedOutput = null;
            if (toEncrypt != null)
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                var md5Result = md5.ComputeHash(this._cipherKey);
                md5.Clear();

                TripleDESCryptoServiceProvider pdc = new TripleDESCryptoServiceProvider();
                pdc.Key = md5Result;
                pdc.Mode = CipherMode.ECB;
                pdc.Padding = PaddingMode.PKCS7;
                var encryptor = pdc.CreateEncryptor();
                var enResult = Encoding.UTF8.GetBytes(toEncrypt);
                var encryptedBytes = encryptor.TransformFinalBlock(enResult, 0, enResult.Length);
                pdc.Clear();

                encryptedOutput = System.Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
            }
            return encryptedOutput;
        }

        /// <summary>
        /// decrypts a string with 3DES, keyed by the md5 hash of the cipher key
        /// </summary>
        /// <param name="toDecrypt">the encrypted string to be decrypted</param>
        /// <returns>the string that's been decrypted from the encrypted one</returns>
        public string Decrypt(string toDecrypt)
        {
            string decryptedOutput = null;
            if (toDecrypt != null)
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                var md5Result = md5.ComputeHash(this._cipherKey);
                md5.Clear();
                TripleDESCryptoServiceProvider pdc = new TripleDESCryptoServiceProvider();
                pdc.Key = md5Result;
                pdc.Mode = CipherMode.ECB;
                pdc.Padding = PaddingMode.PKCS7;
                ICryptoTransform decryptor = pdc.CreateDecryptor();
                var decryptedBytes = Convert.FromBase64String(toDecrypt);
                byte[] result = decryptor.TransformFinalBlock(decryptedBytes, 0, decryptedBytes.Length);
                decryptor.Dispose();
                pdc.Clear();
                decryptedOutput = Encoding.UTF8.GetString(result);
            }

            return decryptedOutput;
        }
    }
}
