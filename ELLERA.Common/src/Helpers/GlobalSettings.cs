/*
 * Reads and writes the app's key/value settings in the local database and keeps the saved practice
 * connections there. One shared instance is reached through Singleton. Each setting write or
 * delete broadcasts a MessagingCenter message with this instance as sender, so pages can refresh.
 * GetAppSetting converts the stored string to the caller's type and seeds the store with the
 * default the first time a key is read. The static fields supply the keys, message names and
 * fallbacks that callers pass in.
 */
using System;
using System.Collections.Generic;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using Pluto.Core;
using Xamarin.Forms;

namespace ELLERA.Common.Helpers
{
    public class GlobalSettings
    {
        #region Constructors

        public GlobalSettings()
        {
        }

        #endregion

        #region Setting names

        /// <summary>
        /// Keys under which each setting is stored, passed to GetAppSetting and SaveAppSetting.
        /// </summary>
        public static string DefaultTemplateSettingKeyName = "DefaultTemplate";

        public static string QuickAddSettingKeyName = "QuickAdd";

        public static string AutoCapitalizeSettingKeyName = "AutoCapitalize";

        public static string ReviewChargesSettingKeyName = "ReviewCharges";

        public static string PullDiagnosisSettingKeyName = "PullDiagnosis";

        public static string AutoLogoutSettingKeyName = "AutoLogout";

        public static string LastProviderSelectedKeyName = "LastProviderSelected";

        public static string LastResourceSelectedKeyName = "LastResourceSelected";

        #endregion

        #region Setting Messge names

        /// <summary>
        /// SaveAppSetting falls back to SettingChanged when no message name is given, and
        /// DeleteAppSetting always sends SettingDeleted.
        /// </summary>
        public static string LastPracticeSelectedIndexName = "LastPractedSelectedIndex";

        public static string LastUserLoginName = "LastUserLogin";

        public static string SettingChanged = "SettingChanged";

        public static string SettingDeleted = "SettingDeleted";

        public static string DefaultTemplateSettingChanged = "DefaultTemplateSettingChanged";

        public static string QuickAddSettingChanged = "QuickAddSettingChanged";

        public static string AutoCapitalizeSettingChanged = "AutoCapitalizeSettingChanged";

        public static string ReviewChargesSettingChanged = "ReviewChargesSettingChanged";

        public static string PullDiagnosisSettingChanged = "PullDiagnosisSettingChanged";

        public static string AutoLogoutSettingChanged = "AutoLogoutSettingChanged";

        public static string LastProviderSelectedSettingChanged = "LastProviderSelectedSettingChanged";

        public static string LastResourceSelectedSettingChanged = "LastResourceSelectedSettingChanged";

        #endregion

        #region Default Values

        /// <summary>
        /// Fallbacks passed as defaultValue. A missing key is stored in their ToString form, so a
        /// bool default is saved as "True" or "False".
        /// </summary>
        public static string DefaultTemplateValue = "Default";
        public static bool DefaultQuickAddValue = false;
        public static bool DefaultAutoCapitalizeValue = false;
        public static bool DefaultReviewChargesValue = true; // Yes
        public static bool DefaultPullDiagnosisValue = false; // No
        public static string DefaultAutoLogoutValue = "30";
        public static string DefaultLastProviderSelectedValue = "";
        public static string DefaultLastResourceSelectedValue = "";

        /// <summary>
        /// Values used for the available values in auto logout setting.
        /// </summary>
        public static List<PickerOption> AvailableAutoLogoutValues = new List<PickerOption>()
        {
            new PickerOption {Description = "5", ID = "0"},
            new PickerOption {Description = "10", ID = "1"},
            new PickerOption {Description = "15", ID = "2"},
            new PickerOption {Description = "20", ID = "3"},
            new PickerOption {Description = "30", ID = "4"},
            new PickerOption {Description = "60", ID = "5"},
            new PickerOption {Description = "90", ID = "6"}
        };
        #endregion

        #region Properties

        /// <summary>
        /// Each access goes through CreateInstance, which returns the same object after the first
        /// call.
        /// </summary>
        public static GlobalSettings Singleton
        {
            get { return CreateInstance(); }
        }
        #endregion

        #region Protected Variables

        /// <summary>
        /// The shared instance and the lock that guards its creation.
        /// </summary>
        protected static GlobalSettings gsett;
        protected static object s_syncLock = new object();

        #endregion

        #region Public Method
        /// <summary>
        /// Converts with Convert.ChangeType and returns defaultValue if that throws. For T int,
        /// "30" gives 30, while "abc" gives the default.
        /// </summary>
        protected T GetValue<T>(string value, T defaultValue = default(T))
        {
            T t = defaultValue;
            var tType = typeof(T);

            try
            {
                t = (T)Convert.ChangeType(value, tType);

                return t;
            }
            catch (Exception)
            {
                return t;
            }
        }

        public virtual T GetAppSetting<T>(string key, T defaultValue = default(T))
        {
            // A null default returns default(T) at once without reading the database, so a string
            // setting needs a non-null default, such as an empty string, to be read at all.
            if (defaultValue == null)
            {
                return default(T);
            }

            var tempValue = PlutoDatabase.Singleton.GetAppSetting(key);
            // On the first read of a key, the default is written back and a SettingChanged message
            // goes out. Asking for AutoLogout with "30" on a fresh store saves "30" and returns
            // it.
            if (tempValue == null)
            {
                this.SaveAppSetting(key, defaultValue.ToString());

                return defaultValue;
            }

            return GetValue<T>(tempValue.Value, defaultValue);
        }

        public virtual AppSetting GetAppSetting(string key)
        {
            return PlutoDatabase.Singleton.GetAppSetting(key);
        }

        public virtual void SaveAppSetting(string key, string value, string messageName = null)
        {
            PlutoDatabase.Singleton.SaveAppSetting(key, value);

            // Subscribers receive only the sender and the message name, so they must read the new
            // value themselves.
            MessagingCenter.Send(this, messageName ?? SettingChanged);
        }

        public virtual void DeleteAppSetting(string key)
        {
            PlutoDatabase.Singleton.DeleteAppSetting(key);

            MessagingCenter.Send(this, SettingDeleted);
        }

        /// <summary>
        /// Get a list of APIHost objects that have been saved previously
        /// </summary>
        /// <returns></returns>
        public IList<Pluto.Core.APIHost> GetSavedPractices()
        {
            // Copies each stored row into the app's APIHost model. If reading fails, the exception
            // is swallowed and the rows copied so far, possibly none, are returned.
            var returnList = new List<Pluto.Core.APIHost>();
            try
            {
                var foundRows = PlutoDatabase.Singleton.GetAPIHosts();
                foreach (var foundRow in foundRows)
                {
                    returnList.Add(new Pluto.Core.APIHost()
                    {
                        APIKey = foundRow.APIKey,
                        CurrentHost = foundRow.CurrentHost,
                        MobileHost = foundRow.MobileHost,
                        Port = foundRow.Port,
                        PracticeName = foundRow.PracticeName,
                        WiFiHost = foundRow.WiFiHost
                    });
                }
            }
            catch (Exception ex)
            {
            }

            return returnList;
        }

        /// <summary>
        /// Delete a saved Practice by Key
        /// </summary>
        /// <param name="apiKey"></param>
        public void DeleteSavedPractice(string apiKey)
        {
            // Practice changes send no message, unlike setting changes.
            PlutoDatabase.Singleton.DeleteAPIHost(apiKey);
        }

        /// <summary>
        /// Add a Pratice and it's API Key into the database
        /// </summary>
        public void AddPractice(string apiKey, string practiceName)
        {
            // A new practice is stored with empty hosts and port 0, and CurrentHost is left unset.
            PlutoDatabase.Singleton.SaveAPIHost(new Pluto.Core.APIHost
            {
                APIKey = apiKey,
                MobileHost = "",
                WiFiHost = "",
                Port = 0,
                PracticeName = practiceName
            });
        }

        /// <summary>
        /// Get The Service Version from the selected host
        /// </summary>
        /// <returns>The service version.</returns>
        public async System.Threading.Tasks.Task<string> GetServiceVersionAsync(string apiKey)
        {
            string svcVersion = "";

            var savedPractices = this.GetSavedPractices();

            // A result that is not OK leaves the returned version as an empty string.
            var serviceVersion = await XFApp.dsProvider.GetHostVersionAsync(apiKey);

            if (serviceVersion.IsOK)
            {
                svcVersion = serviceVersion.Object;
            }
           
            return svcVersion;
        }
        #endregion

        #region private Methods

        protected static GlobalSettings CreateInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from creating two instances.
            if (gsett == null)
            {
                lock (s_syncLock)
                {
                    if (gsett == null)
                    {
                        gsett = (GlobalSettings)Activator.CreateInstance(typeof(GlobalSettings));
                    }
                }
            }

            return (GlobalSettings)GlobalSettings.gsett;
        }

        #endregion
    }
}
