/*
 * Drives the login page in two modes that exclude each other. In login mode the user picks a saved
 * practice (an APIHost) and enters credentials; in add mode an API key and code are checked and
 * the practice is saved. RetrieveSavedPracticeList loads the saved list from GlobalSettings and
 * must run before the picker index or the commands use it. After adds and deletes, the page
 * rebuilds its picker through _LoginPage. Picking a practice fetches the host version as a
 * connection check. Login fills HomePageViewModel.LoggedInUserContext, may ask for a PIN, then
 * sends "LoginComplete"; errors set AlertExceptionMessage and send "DisplayExceptionAlert".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using APIHost = Pluto.Core.APIHost;
using ELLERA.Common.Services;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// The login page's view model under its older name; NewLoginPage is the login page.
    /// </summary>
    public class LoginPageViewModel : NewLoginPageViewModel
    {
        #region private fields

        // hide show test version
        private const bool ENABLE_SHOW_VERSION_IN_LOGIN_MODE = true;
        /// <summary>
        /// Whether the version is shown; entering login mode turns it on and entering add mode
        /// turns it off.
        /// </summary>
        private bool _IsInShowVersion;

        /// <summary>
        /// The mode setters keep these two as opposites, but both start true until one of the
        /// setters runs.
        /// </summary>
        private bool _IsInAddMode = true;
        private bool _IsInLoginMode = true;

        /// <summary>
        /// -1 means no practice is chosen yet; the setter never stores a value outside the saved
        /// list's range.
        /// </summary>
        private int _SelectedPracticeIndex = -1;

        private bool _Button_IsDeleteEnabled;
        private bool _Button_IsCancelEnabled;

        private string _Field_Username = string.Empty;
        /// <summary>
        /// Backing field of Field_UserApiCode; it starts null, unlike the other text fields.
        /// </summary>
        public string _Field_UserApiCode = null;
        private string _Field_AppVersion = string.Empty;
        private string _Field_ServiceVersion = string.Empty;
        /// <summary>
        /// Counts host version requests, so that only the reply to the newest request is shown.
        /// </summary>
        private int _ServiceVersionRequest;

        #endregion

        #region constructor/destructor

        public LoginPageViewModel() : base()
        {
            //restore last user name
            string sLastUserLoginName = GlobalSettings.Singleton.GetAppSetting(GlobalSettings.LastUserLoginName, string.Empty);
            if (!string.IsNullOrEmpty(sLastUserLoginName))
            {
                // Prefills the user name that ExecuteLoginCommand saved at the end of the last
                // login attempt.
                Field_Username = sLastUserLoginName;
            }

            // This is sent from the constructor, so only a page that is already subscribed
            // receives it.
            MessagingCenter.Send<BaseViewModel, bool>(this, "DisplayBlankOverlay", false);

        }

        #endregion

        #region properties

        /// <summary>
        /// Page is in Add (new host) mode
        /// </summary>
        public bool IsInAddMode
        {
            get { return _IsInAddMode; }
            set
            {
                // Both mode properties raise change events on every set, even when the value stays
                // the same.
                _IsInAddMode = value;
                _IsInLoginMode = !value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsInLoginMode));
                // Add mode hides the version.
                this.IsInShowVersion = false;
            }
        }

        /// <summary>
        /// Page is in Login mode
        /// manipulated behind the scene, only for disabling fields and buttons
        /// </summary>
        public bool IsInLoginMode
        {
            get { return _IsInLoginMode; }
            set
            {
                _IsInLoginMode = value;
                _IsInAddMode = !value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsInAddMode));
                // Login mode shows the version.
                this.IsInShowVersion = true;
            }
        }

        public bool IsInShowVersion
        {
            get { return _IsInShowVersion; }
            set
            {
                _IsInShowVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SelectedPracticeIndex for the picker
        /// </summary>
        public int SelectedPracticeIndex
        {
            get
            {
                // Reading the index while no practice is chosen also turns the Delete button off.
                if (_SelectedPracticeIndex < 0)
                    this.Button_IsDeleteEnabled = false;

                return _SelectedPracticeIndex;
            }
            set
            {
                // Values outside the saved list, and any value before the list is loaded, are
                // ignored without a change event; for example, -1 never clears an existing
                // selection.
                if ((SavedPracticesInDB != null) && (value >= 0) && (value < SavedPracticesInDB.Count))
                {
                    _SelectedPracticeIndex = value;
                    // Starts the version check without waiting for it, then enables Delete for the
                    // chosen practice.
                    LoadServiceVersion(_SelectedPracticeIndex);
                    this.Button_IsDeleteEnabled = true;
                    OnPropertyChanged();
                }
            }
        }



        /// <summary>
        /// The LoginPage that contains this ViewModel.
        /// We need this so the View can load the picker with the practice list in the Model
        /// </summary>
        public Pages.NewLoginPage _LoginPage { get; set; }

        /// <summary>
        /// The permanent saved practice list
        /// We need to reference it to get API address and key and validate passcode from view
        /// </summary>
        public IList<APIHost> SavedPracticesInDB { get; private set; }

        /// <summary>
        /// Load SavedPracticesInDB
        /// </summary>
        public void RetrieveSavedPracticeList()
        {
            // Replaces the whole list. Cancel, which leaves add mode, is enabled only when at
            // least one practice is saved.
            this.SavedPracticesInDB = GlobalSettings.Singleton.GetSavedPractices();
            this.Button_IsCancelEnabled = this.SavedPracticesInDB.Count > 0;
        }

        /// <summary>
        /// Need this because there is no good way to Clear and Reload a bound view picker item source.
        /// We use a callback from the ViewModel to the View to do this:
        /// 
        /// If we do directy in the View, we would lose access to the internal list
        /// 
        /// 
        /// </summary>
        public void ClearAndReleadPracticePicker(bool bSelectLast)
        {
            // The page must have set _LoginPage beforehand. It rebuilds the picker from this view
            // model and can select the last entry, as Save does after adding a practice.
            this._LoginPage.ClearAndReloadPracticePicker(this, bSelectLast);
        }

        #endregion

        #region properties

        ///<summary>
        ///Form fields
        ///</summary>
        ///

        public bool Button_IsDeleteEnabled
        {
            get { return _Button_IsDeleteEnabled; }
            set
            {
                _Button_IsDeleteEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool Button_IsCancelEnabled
        {
            get { return _Button_IsCancelEnabled; }
            set
            {
                _Button_IsCancelEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This public auto-property is the backing store of Field_UserApiKey; setting it directly
        /// raises no change event.
        /// </summary>
        public string _Field_UserApiKey { get; set; }
        public string Field_UserApiKey
        {
            get { return _Field_UserApiKey; }
            set
            {
                _Field_UserApiKey = value;
                OnPropertyChanged();
            }
        }

        public string Field_UserApiCode
        {
            get { return _Field_UserApiCode; }
            set
            {
                _Field_UserApiCode = value;
                OnPropertyChanged();
            }
        }

        public string Field_Username
        {
            get { return _Field_Username; }
            set
            {
                _Field_Username = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no change event; the value is read only when logging in.
        /// </summary>
        public string Field_Password { get; set; }

        public string Field_AppVersion
        {
            get { return _Field_AppVersion; }
            set
            {
                _Field_AppVersion = value;
                OnPropertyChanged();
            }
        }

        public string Field_ServiceVersion
        {
            get { return _Field_ServiceVersion; }
            set
            {
                _Field_ServiceVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fills the version field from PlatformUtil; nothing in this code calls it, so the page
        /// has to.
        /// </summary>
        public void LoadAppVersion()
        {
            //test to show version
            this.Field_AppVersion = PlatformUtil.GetApplicationVersion();
        }

        /// <summary>
        /// Link to external Service
        /// </summary>
        public async void LoadServiceVersion(int SelectedPractice)
        {
            //load the host version to test the connection
            if (SelectedPractice >= 0)
            {
                // The chosen practice's API key tells the data provider which host to query.
                string SystemApiKey = this.SavedPracticesInDB[SelectedPractice].APIKey;
                // Each call takes a new number, and the field is cleared so that no stale version
                // shows while the request runs.
                int request = ++_ServiceVersionRequest;
                this.Field_ServiceVersion = string.Empty;
                DataServiceResult<string> result = null;
                try
                {
                    // Failures are swallowed; the version field then stays empty.
                    result = await XFApp.dsProvider.GetHostVersionAsync(SystemApiKey);
                }
                catch (Exception)
                {
                }

                // A newer selection has started its own request, so this reply is dropped. For
                // example, if practices 0 and 1 are picked quickly in turn, only the answer for
                // practice 1 is shown.
                if (request != _ServiceVersionRequest)
                    return;

                if (result != null && result.IsOK)
                {
                    this.Field_ServiceVersion = result.Object;
                }
            }
        }


        #endregion

        #region commands

        Command loginCommand;
        public Command LoginCommand
        {
            get
            {
                // The command is created on first read and reused after that.
                return loginCommand ?? (loginCommand = new Command(async () => await ExecuteLoginCommand()));
            }
        }

        protected async Task ExecuteLoginCommand()
        {
            // A missing practice, user name or password ends the method with busy cleared and no
            // message shown.
            if (SelectedPracticeIndex < 0)
            {
                this.IsViewModelBusy = false;
                return;
            }

            if (string.IsNullOrEmpty(Field_Username))
            {
                this.IsViewModelBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(Field_Password))
            {
                this.IsViewModelBusy = false;
                return;
            }

            // The chosen practice's API key is used for the login, and later to work out the
            // system.
            APIHost host = SavedPracticesInDB[SelectedPracticeIndex];

            this.IsViewModelBusy = true;
            var result = await XFApp.dsProvider.LoginToPracticeAsync(host.APIKey, Field_Username, Field_Password, true);

            //call to api
            if (result.IsError)
            {
                //show alert with error message
                this.AlertExceptionMessage = result.ErrorMsg;
                // A failed login returns before the settings at the end are saved.
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                this.IsViewModelBusy = false;
                return;
            }

            if (result.Object != null)
            {
                // The user context is filled in before the PIN check, so it is already set while
                // the PIN page is shown.
                HomePageViewModel.LoggedInUserContext.LoggedInUser = result.Object;
                HomePageViewModel.LoggedInUserContext.IsAuthenticated = true;
                HomePageViewModel.LoggedInUserContext.IsLocked = false;
                // The system is derived from the practice's API key.
                HomePageViewModel.LoggedInUserContext.System = SystemEnumConverter.ApiKeyToSystemEnum(host.APIKey);

                DataServiceResult<bool> isAppPINSetForUserResult = await XFApp.dsProvider.IsAppPINSetForUserAsync(HomePageViewModel.LoggedInUserContext.LoggedInUser.UserName);
                if (isAppPINSetForUserResult.IsError)
                {
                    //show alert with error message
                    this.AlertExceptionMessage = isAppPINSetForUserResult.ErrorMsg;
                    // When the PIN check fails, the user stays authenticated but no
                    // "LoginComplete" is sent.
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
                else
                {
                    if (isAppPINSetForUserResult.Object)
                    {
                        // The user stays locked until the PIN page reports success.
                        HomePageViewModel.LoggedInUserContext.IsLocked = true; 

                        //show the PIN for entry
                        Action<bool> OnPinEntryDone = async delegate (bool ok)
                        {
                            // The PIN page is closed whether or not the entry succeeded; only a
                            // successful entry sends "LoginComplete".
                            await XFApp.PopModalAsync();
                            if (ok == true)   //go to the app page, success
                            {
                                MessagingCenter.Send<BaseViewModel>(this, "LoginComplete");
                            }
                        };


                        // The push returns before the PIN is entered, so the code below runs while
                        // the PIN page is still shown.
                        await XFApp.PushModalAsync(new Pages.PinEntryPage(OnPinEntryDone));
                    }
                    else
                    {
                        //hide the login page and show the home page as Root
                        await XFApp.PopModalAsync();
                        // Sent after the modal page is popped, so listeners act once the login
                        // page is closed.
                        MessagingCenter.Send<BaseViewModel>(this, "LoginComplete");
                    }
                }
            }

            // Reached after a null user object and after a failed PIN check as well, so the
            // practice index and user name are saved in those cases too.
            this.IsViewModelBusy = false;
            GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.LastPracticeSelectedIndexName, SelectedPracticeIndex.ToString());
            GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.LastUserLoginName, this.Field_Username);
        }

        Command addCommand;
        public Command AddCommand
        {
            get
            {
                return addCommand ?? (addCommand = new Command(() => ExecuteAddCommand()));
            }
        }

        public void ExecuteAddCommand()
        {
            // Switching to add mode also hides the version, because that happens in the
            // IsInAddMode setter.
            this.IsInAddMode = true;
        }

        Command deleteCommand;
        public Command DeleteCommand
        {
            get
            {
                return deleteCommand ?? (deleteCommand = new Command(() => ExecuteDeleteCommand()));
            }
        }

        /// <summary>
        /// ExecuteDeleteCommand
        /// </summary>
        internal void ExecuteDeleteCommand()
        {
            // Delete only fills MessageBox with the question and the practice name;
            // ExecuteDeleteCommandConfirmed does the actual deletion.
            if (this.Button_IsDeleteEnabled == false)
                return;

            if (SelectedPracticeIndex < 0)
                return;

            var oItemToDelete = SavedPracticesInDB[SelectedPracticeIndex];

            MessageBox.title = "Delete Practice?";
            MessageBox.message = oItemToDelete.PracticeName;
            MessageBox.accept = "Yes";
            MessageBox.cancel = "No";
        }

        internal void ExecuteDeleteCommandConfirmed()
        {
            // The index is read again here, so the practice selected when the deletion is
            // confirmed is the one removed.
            var oItemToDelete = SavedPracticesInDB[SelectedPracticeIndex];
            // The practice is removed by its API key, and the picker is then reloaded without
            // selecting the last entry.
            GlobalSettings.Singleton.DeleteSavedPractice(oItemToDelete.APIKey);
            this.ClearAndReleadPracticePicker(false);
        }

        Command cancelCommand;
        public Command CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new Command(() => ExecuteCancelCommand()));
            }
        }

        protected void ExecuteCancelCommand()
        {
            // With no saved practices there is nothing to log in to, so add mode cannot be left.
            if (this.Button_IsCancelEnabled == false)
                return;

            this.IsInLoginMode = true;
        }

        Command saveCommand;
        public Command SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new Command(async () => await ExecuteSaveCommand()));
            }
        }

        protected async Task ExecuteSaveCommand()
        {
            // Both the key and the code are required; if either is empty the method returns
            // without a message.
            if (string.IsNullOrEmpty(this.Field_UserApiKey))
                return;

            if (string.IsNullOrEmpty(this.Field_UserApiCode))
                return;

            this.IsViewModelBusy = true;

            // The key is upper-cased both here and when saving, so the stored key is the one that
            // was checked.
            DataServiceResult<string> result = await XFApp.dsProvider.ValidateAPICodeAsync(this.Field_UserApiKey.ToUpper(), this.Field_UserApiCode);

            this.IsViewModelBusy = false;

            if (result.IsError)
            {
                //show alert with error message
                this.AlertExceptionMessage = result.ErrorMsg;
                // After an error the method goes on to the practice name check, and a null name
                // ends it there.
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
            }

            string sPracticeName = result.Object;
            if (sPracticeName == null)
                return;

            // On success the practice is saved and selected as the last picker entry, the add
            // fields are cleared and the page returns to login mode.
            GlobalSettings.Singleton.AddPractice(this.Field_UserApiKey.ToUpper(), sPracticeName);
            this.ClearAndReleadPracticePicker(true);
            this.Field_UserApiKey = string.Empty;
            this.Field_UserApiCode = string.Empty;
            this.IsInLoginMode = true;

        }

        Command privacyPolicyCommand;
        public Command PrivacyPolicyCommand
        {
            get
            {
                return privacyPolicyCommand ?? (privacyPolicyCommand = new Command(() => ExecutePrivacyPolicyCommand()));
            }
        }

        protected void ExecutePrivacyPolicyCommand()
        {
            // Opens the privacy policy page through PlatformUtil.
            PlatformUtil.LaunchURL("http://www.vendor.example/mobile/privacy/privacypolicy.html");
        }

        #endregion

    }
}
