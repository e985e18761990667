/*
 * Stores app settings and API host records in a local SQLite file. String values are encrypted on
 * write and decrypted on read through one static CryptographyProvider. Callers reach the one
 * PlutoDatabase through Singleton. On first use it compares the stored Version setting with
 * s_dbVersion and runs UpgradeDatabase before writing the new version. Every read and write method
 * takes the same s_syncLock, and nested calls re-enter it on the same thread. The 3DES cipher runs
 * in ECB mode with a fixed key, so re-encrypting a decrypted value gives back the stored
 * ciphertext; Update and Delete use this to match encrypted primary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Security.Cryptography;
using System.IO;

namespace Pluto.Core
{
    /// <summary>
    /// System host url table
    /// </summary>
    public class APIHost
    {
        public APIHost()
        {
        }

        /// <summary>
        /// Primary key, stored as ciphertext, so GetAPIHost cannot query by it; it decrypts every
        /// row and compares in memory.
        /// </summary>
        [SQLite.PrimaryKey]
        public string APIKey
        {
            get;
            set;
        }

        /// <summary>
        /// IoK mobile access host .
        /// </summary>
        public string MobileHost { get; set; }

        /// <summary>
        /// Config host lan .
        /// </summary>
        public string WiFiHost { get; set; }

        /// <summary>
        /// Port for both mobile and lan.
        /// </summary>
        public Int32 Port
        {
            get;
            set;
        }

        /// <summary>
        /// PracticeName and CurrentHost are encrypted like the host names, while Port is stored as
        /// a plain integer.
        /// </summary>
        public string PracticeName { get; set; }
        public string CurrentHost { get; set; }
    }

    /// <summary>
    /// Application Settings table
    /// </summary>
    public class AppSetting
    {
        public AppSetting()
        {
        }

        /// <summary>
        /// Key is stored in plain text, so GetAppSetting can filter on it in the query; only Value
        /// is encrypted.
        /// </summary>
        [SQLite.PrimaryKey]
        public string Key
        {
            get;
            set;
        }
        public string Value
        {
            get;
            set;
        }
    }

    public class PlutoDatabase : SQLiteConnection
    {
        #region Setting keys

        /// <summary>
        /// Setting key names.
        /// </summary>
        public static class SettingKeys
        {
            /// <summary>
            /// Database version key name
            /// </summary>
            public static readonly string Version = "Version";
        }

        #endregion
        #region Instance

        /// <summary>
        /// One lock shared by singleton creation and by every table access on the instance.
        /// </summary>
        protected static object s_syncLock = new object();

        // Singleton instance of this class.
        protected static PlutoDatabase s_db;

        // The database file version/name.
        protected static readonly int s_dbVersion = 2;

        /// <summary>
        /// Static and reassigned by each constructor call, so Fry and all instances share the
        /// provider of the most recent construction.
        /// </summary>
        private static CryptographyProvider s_cipherProvider;
        private bool IsNewDb;

        public PlutoDatabase(string path)
            : base(path, true)
        {
            // The key to encrypt and decrypt data by SecureSetting and/or SaveToDBEncrypted calls.
            var cipherKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            // CreateProvider registers the key per type; a second construction with the same key
            // passes, and a different key for the same type throws InvalidOperationException.
            s_cipherProvider = CryptographyProvider.CreateProvider(cipherKey, this.GetType());

            IsNewDb = this.CreateTable<AppSetting>() != CreateTableResult.Created;
            this.CreateTable<APIHost>();
        }

        /// <summary>
        /// Builds the single instance on first call and migrates it. A stored Version containing a
        /// dot counts as version 1. Otherwise the value is parsed, and a failed parse leaves 0.
        /// With no Version row (a new file) oldVersion stays 0, UpgradeDatabase(0) changes nothing,
        /// and "2" is saved. A stored "1.0" gives 1, so the version-1 migration runs and then "2"
        /// is saved.
        /// </summary>
        protected static T CreateInstance<T>()
        {
            lock (s_syncLock)
            {
                if (null == s_db)
                {
                    s_db = new PlutoDatabase(DatabasePath);

                    int oldVersion = 0;
                    var dbVersion = s_db.GetAppSetting(SettingKeys.Version);
                    if (dbVersion != null)
                    {
                        if (dbVersion.Value.Contains("."))
                            oldVersion = 1;
                        else
                        {
                            int.TryParse(dbVersion.Value, out oldVersion);
                        }
                    }

                    if (oldVersion != s_dbVersion)
                    {
                        s_db.UpgradeDatabase(oldVersion);
                        s_db.SaveAppSetting(SettingKeys.Version, s_dbVersion.ToString());
                    }
                }
                // The double cast through object lets the generic return type compile; T must be
                // PlutoDatabase or a type it converts to, or the cast throws.
                return (T)(object)s_db;
            }
        }

        #endregion
        #region Singleton Properties

        public static PlutoDatabase Singleton
        {
            get
            {
                return PlutoDatabase.CreateInstance<PlutoDatabase>();
            }
        }

        /// <summary>
        /// Recomputed on every read from the user's documents folder; the file name carries no
        /// version.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                var docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var dbPath = Path.Combine(docPath, "PlutoDB.db3");

                return dbPath;
            }
        }

        #endregion

        public void UpgradeDatabase(int fileVersion)
        {
            // Only version 1 files are migrated; 0 (new or unparsable) and 2 fall through
            // untouched.
            if (fileVersion > 0 && fileVersion < 2)
            {
                var hosts = this.GetAPIHosts();

                // Moves setting baseName+tailName to baseName.APIKey.tailName for each host whose
                // APIKey maps to the given system, then deletes the old key. Returns true only
                // when the old setting existed with a non-empty value. An empty value is still
                // copied and deleted but stops its numbered series.
                Func<string, string, ELLERA.Common.Models.SystemEnum, bool> selSaveKeyOnly = (baseName, tailName, system) =>
                {
                    var keyName = baseName + tailName;
                    var s = this.GetAppSetting(keyName);
                    if (s != null)
                    {
                        // store a copy under apikey.system.settings
                        foreach (var h in hosts.Where(h => ELLERA.Common.Models.SystemEnumConverter.ApiKeyToSystemEnum(h.APIKey) == system))
                        {
                            var saveName = baseName + "." + h.APIKey + "." + tailName;
                            this.SaveAppSetting(saveName, s.Value);
                        }
                        this.DeleteAppSetting(keyName);
                    }
                    return s != null && !string.IsNullOrEmpty(s.Value);
                };

                bool allResourcesDone = false;
                bool allProvidersDone = false;
                int selIdx = 0;
                // Walks suffixes 0, 1, 2 and so on for both series at once, each stopping at its
                // first missing or empty entry. With LastProviderSelected0 and 1 set and 2 absent,
                // providers finish when selIdx is 2, while resources may continue.
                while (!allResourcesDone || !allProvidersDone)
                {
                    if (!allProvidersDone && !selSaveKeyOnly("LastProviderSelected", selIdx.ToString(), ELLERA.Common.Models.SystemEnum.Pluto))
                        allProvidersDone = true;

                    if (!allResourcesDone && !selSaveKeyOnly("LastResourceSelected", selIdx.ToString(), ELLERA.Common.Models.SystemEnum.Iok))
                        allResourcesDone = true;
                    selIdx++;
                }

                // handle default
                selSaveKeyOnly("LastProviderSelected", "A", ELLERA.Common.Models.SystemEnum.Pluto);
                // The "A" suffix is migrated once, outside the numbered loop.
                selSaveKeyOnly("LastResourceSelected", "A", ELLERA.Common.Models.SystemEnum.Iok);
            }
        }

        #region public methods

        /// <summary>
        /// Returns the row with Value already decrypted. Any exception, including a failed decrypt,
        /// is swallowed. In that case the result is null, or the row if it was already read.
        /// </summary>
        public AppSetting GetAppSetting(string key)
        {
            AppSetting s = null;
            lock (s_syncLock)
            {
                try
                {
                    s = this.Table<AppSetting>().Where(a => a.Key == key).FirstOrDefault();
                    if (s != null)
                        s.Value = s_cipherProvider.Decrypt(s.Value);
                }
                catch { }
            }
            return s;
        }

        /// <summary>
        /// Saves the application setting.
        /// </summary>
        public void SaveAppSetting(string key, string value)
        {
            lock (s_syncLock)
            {
                // GetAppSetting returns the decrypted row, so the new plain value replaces it and
                // is encrypted before Update; the plain Key matches the existing primary key.
                var s = GetAppSetting(key);
                if (s != null)
                {
                    s.Value = s_cipherProvider.Encrypt(value);
                    this.Update(s);
                }
                else
                {
                    s = new AppSetting() { Key = key, Value = value };
                    s.Value = s_cipherProvider.Encrypt(s.Value);
                    this.Insert(s);
                }
            }
        }

        public void DeleteAppSetting(string key)
        {
            lock (s_syncLock)
            {
                var s = GetAppSetting(key);
                if (s != null)
                {
                    // Delete matches by primary key; Value is re-encrypted only to restore the
                    // stored form of the row.
                    s.Value = s_cipherProvider.Encrypt(s.Value);
                    Delete(s);
                }
            }
        }

        public APIHost GetAPIHost(string apiKey)
        {
            lock (s_syncLock)
            {
                var tmp = GetAPIHosts();
                return tmp.FirstOrDefault(h => h.APIKey == apiKey);
            }
        }

        /// <summary>
        /// Saves the API host.
        /// </summary>
        public void SaveAPIHost(APIHost host)
        {
            lock (s_syncLock)
            {
                // GetAPIHost yields a decrypted APIKey. Re-encrypting it reproduces the stored
                // primary key, so Update hits the existing row. The other fields come from the
                // incoming host.
                var tmp = GetAPIHost(host.APIKey);
                if (tmp != null)
                {
                    tmp.APIKey = s_cipherProvider.Encrypt(tmp.APIKey);
                    tmp.PracticeName = s_cipherProvider.Encrypt(host.PracticeName);
                    tmp.CurrentHost = s_cipherProvider.Encrypt(host.CurrentHost);
                    tmp.MobileHost = s_cipherProvider.Encrypt(host.MobileHost);
                    tmp.WiFiHost = s_cipherProvider.Encrypt(host.WiFiHost);
                    tmp.Port = host.Port;
                    this.Update(tmp);

                }
                else
                {
                    var row = new APIHost() { Port = host.Port };
                    row.APIKey = s_cipherProvider.Encrypt(host.APIKey);
                    row.PracticeName = s_cipherProvider.Encrypt(host.PracticeName);
                    row.CurrentHost = s_cipherProvider.Encrypt(host.CurrentHost);
                    row.MobileHost = s_cipherProvider.Encrypt(host.MobileHost);
                    row.WiFiHost = s_cipherProvider.Encrypt(host.WiFiHost);
                    this.Insert(row);
                }
            }
        }

        public void DeleteAPIHost(string apiKey)
        {
            APIHost s = null;
            lock (s_syncLock)
            {
                try
                {
                    s = GetAPIHost(apiKey);
                    if (s != null)
                    {
                        // Re-encrypting the decrypted APIKey reproduces the stored primary key
                        // that Delete matches on.
                        s.APIKey = s_cipherProvider.Encrypt(s.APIKey);
                        this.Delete(s);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Gets the API hosts.
        /// </summary>
        public List<APIHost> GetAPIHosts()
        {
            List<APIHost> hosts = null;
            lock (s_syncLock)
            {
                try
                {
                    // Rows are read still encrypted; every string field is decrypted in place
                    // below.
                    hosts = this.Table<APIHost>().Select(p => p).ToList();
                    if (hosts != null)
                    {
                        foreach (var s in hosts)
                        {
                            s.APIKey = s_cipherProvider.Decrypt(s.APIKey);
                            s.PracticeName = s_cipherProvider.Decrypt(s.PracticeName);
                            s.CurrentHost = s_cipherProvider.Decrypt(s.CurrentHost);
                            s.MobileHost = s_cipherProvider.Decrypt(s.MobileHost);
                            s.WiFiHost = s_cipherProvider.Decrypt(s.WiFiHost);
                        }
                    }

                    // cleanup (shouldn't have to do this length term. APIKey should never be empty)
                    if (hosts != null)
                    {
                        // Removes at most one host, the first whose decrypted APIKey is null or
                        // empty. With keys ["a", "", ""] only index 1 is dropped.
                        int nextFreeSlot = -1;
                        for (int i = 0; i < hosts.Count; i++)
                        {
                            if (string.IsNullOrEmpty(hosts[i].APIKey))
                            {
                                nextFreeSlot = i;
                                break;
                            }
                        }
                        if (nextFreeSlot >= 0)
                            hosts.RemoveAt(nextFreeSlot);
                    }
                }
                catch { }
            }
            return hosts;
        }


        /// <summary>
        /// dir true encrypts and false decrypts with the shared static provider, which exists only
        /// after a PlutoDatabase has been constructed.
        /// </summary>
        public static string Fry(string s, bool dir)
        {
            if (dir)
                return s_cipherProvider.Encrypt(s);
            else
                return s_cipherProvider.Decrypt(s);
        }
        #endregion

    }
}
