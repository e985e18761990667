/*
 * Drives a login screen with two mutually exclusive modes: add mode registers a practice from a
 * key and code, and login mode signs in to one of the saved practices. The saved list comes from
 * GlobalSettings and is indexed by SelectedPracticeIndex; login, delete and version lookup all
 * read the list at that index. Commands are bound from the page, and results go back to it through
 * property-change notifications, MessagingCenter messages and the page's picker reload.
 * RetrieveSavedPracticeList must run before a selection can take effect, and _LoginPage must be
 * set before anything reloads the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

using Xamarin.Forms;
using Xamarin.Essentials;

using ELLERA.Common.Models;
using APIHost = Pluto.Core.APIHost;
using ELLERA.Common.Services;
using ELLERA.Common.Helpers;

namespace ELLERA.Common.ViewModels
{
    public class NewLoginPageViewModel : BaseViewModel<UserContext>
    {
        private bool _IsInShowVersion = false;
        private bool _Button_IsDeleteEnabled = false;
        private bool _Button_IsCancelEnabled = false;
        private Command loginCommand;
        private Command addCommand;
        private Command deleteCommand;
        private Command cancelCommand;
        private Command saveCommand;
        private Command privacyPolicyCommand;

        private const bool ENABLE_SHOW_VERSION_IN_LOGIN_MODE = true;
        /// <summary>
        /// In design mode, fixed sample values fill the page so the designer shows login mode. At
        /// run time, the last user name saved by a successful login is restored, and the blank
        /// overlay is turned off.
        /// </summary>
        public NewLoginPageViewModel() : base()
        {
            OnPropertyChanged(PlatformBackgroundPropertyName);
            if (ELLERA.Common.Pages.DesignTimeHelper.DesignModeOn)
            {
                IsInAddMode = false;
                IsInLoginMode = true;
                Field_AppVersion = "3.2.123";
                Field_ServiceVersion = "3.0.214.0";
            }
            else
            {
                // retrieve last entered user name
                string currUser = GlobalSettings.Singleton.GetAppSetting(GlobalSettings.LastUserLoginName, string.Empty);
                if (!string.IsNullOrEmpty(currUser))
                {
                    Field_Username = currUser;
                }
                MessagingCenter.Send<BaseViewModel, bool>(this, "DisplayBlankOverlay", false);
            }
        }

        /// <summary>
        /// Add mode and login mode share two backing fields, and each setter writes both fields, so
        /// exactly one mode is active. Entering add mode hides the version display; entering login
        /// mode shows it.
        /// </summary>
        private bool _IsInAddMode = true;
        public bool IsInAddMode
        {
            get { return _IsInAddMode; }
            set
            {
                _IsInAddMode = value;
                _IsInLoginMode = !value;
                OnPropertyChanged("IsInAddMode");
                OnPropertyChanged("IsInLoginMode");
                IsInShowVersion = false;
            }
        }

        private bool _IsInLoginMode = true;
        public bool IsInLoginMode
        {
            get { return _IsInLoginMode; }
            set
            {
                _IsInLoginMode = value;
                _IsInAddMode = !value;
                OnPropertyChanged("IsInLoginMode");
                OnPropertyChanged("IsInAddMode");
                IsInShowVersion = true;
            }
        }

        public bool IsInShowVersion
        {
            get { return _IsInShowVersion; }
            set
            {
                _IsInShowVersion = value;
                OnPropertyChanged("IsInShowVersion");
            }
        }


        /// <summary>
        /// Starts at -1, which means no practice is selected; login and delete both refuse to act
        /// while it is negative.
        /// </summary>
        private int _SelectedPracticeIndex = -1;
        public int SelectedPracticeIndex
        {
            // Reading a negative index also turns off the Delete button, so a view that binds to
            // this value disables Delete whenever nothing is selected.
            get
            {
                if (this._SelectedPracticeIndex < 0)
                {
                    Button_IsDeleteEnabled = false;
                }
                return this._SelectedPracticeIndex;
            }
            // Values outside 0..Count-1 are ignored, and so is any value while the list is still
            // null, and the previous index is kept. For example, with three saved practices,
            // setting 3 or -1 changes nothing. A valid value starts fetching that practice's
            // service version, which shows when it arrives.
            set
            {
                if (SavedPracticesInDB != null)
                {
                    if (value >= 0 && value < SavedPracticesInDB.Count)
                    {
                        _SelectedPracticeIndex = value;

                        LoadServiceVersion(_SelectedPracticeIndex);

                        Button_IsDeleteEnabled = true;

                        OnPropertyChanged("SelectedPracticeIndex");
                    }
                }
            }
        }


        public Pages.NewLoginPage _LoginPage { get; set; }

        public IList<APIHost> SavedPracticesInDB { get; private set; }
        /// <summary>
        /// Replaces the cached list with a fresh read from settings. With zero practices, Cancel
        /// stays disabled, so the screen cannot leave add mode until a practice is saved.
        /// </summary>
        public void RetrieveSavedPracticeList()
        {
            SavedPracticesInDB = GlobalSettings.Singleton.GetSavedPractices();

            // if no saved practices, then force login screen into add mode
            Button_IsCancelEnabled = (SavedPracticesInDB.Count > 0);
        }
        /// <summary>
        /// Hands the reload to the page. False is passed after a delete so the picker comes back
        /// with no selection; true is passed after an add.
        /// </summary>
        public void ClearAndReleadPracticePicker(bool bSelectLast)
        {
            _LoginPage.ClearAndReloadPracticePicker(this, bSelectLast);
        }


        public bool Button_IsDeleteEnabled
        {
            get { return this._Button_IsDeleteEnabled; }
            set
            {
                this._Button_IsDeleteEnabled = value;
                OnPropertyChanged("Button_IsDeleteEnabled");
            }
        }

        public bool Button_IsCancelEnabled
        {
            get { return this._Button_IsCancelEnabled; }
            set
            {
                this._Button_IsCancelEnabled = value;
                OnPropertyChanged("Button_IsCancelEnabled");
            }
        }

        public string _Field_UserApiKey { get; set; }
        public string Field_UserApiKey
        {
            get { return this._Field_UserApiKey; }
            set
            {
                this._Field_UserApiKey = value;
                OnPropertyChanged("Field_UserApiKey");
            }
        }

        public string _Field_UserApiCode;
        public string Field_UserApiCode
        {
            get { return this._Field_UserApiCode; }
            set
            {
                this._Field_UserApiCode = value;
                OnPropertyChanged("Field_UserApiCode");
            }
        }

        private string _Field_Username = string.Empty;
        public string Field_Username
        {
            get { return this._Field_Username; }
            set
            {
                this._Field_Username = value;
                OnPropertyChanged("Field_Username");
            }
        }

        public string Field_Password { get; set; }

        private string _Field_AppVersion = string.Empty;
        public string Field_AppVersion
        {
            get { return this._Field_AppVersion; }
            set
            {
                this._Field_AppVersion = value;
                OnPropertyChanged("Field_AppVersion");
            }
        }

        private string _Field_ServiceVersion = string.Empty;
        private int _ServiceVersionRequest;
        public string Field_ServiceVersion
        {
            get { return this._Field_ServiceVersion; }
            set
            {
                this._Field_ServiceVersion = value;
                OnPropertyChanged("Field_ServiceVersion");
            }
        }

        public void LoadAppVersion()
        {
            Field_AppVersion = PlatformUtil.GetApplicationVersion();
        }
        /// <summary>
        /// Only rejects negative indexes; the upper bound is left to callers, and the
        /// SelectedPracticeIndex setter checks it. The lookup is awaited, so the page stays
        /// responsive, and only the answer for the latest selection is shown. On a failed result,
        /// Field_ServiceVersion is cleared.
        /// </summary>
        public async void LoadServiceVersion(int SelectedPractice)
        {
            if (SelectedPractice >= 0)
            {
                string SystemApiKey = SavedPracticesInDB[SelectedPractice].APIKey;
                int request = ++_ServiceVersionRequest;

                DataServiceResult<string> res = await XFApp.dsProvider.GetHostVersionAsync(SystemApiKey);
                if (request != _ServiceVersionRequest)
                    return;

                Field_ServiceVersion = res.IsOK ? res.Object : string.Empty;
            }
        }

        #region Commands and Command Handlers
        /// <summary>
        /// Each command is created on first access and then reused, so bindings always see the same
        /// instance.
        /// </summary>
        public Command LoginCommand
        {
            get { return loginCommand ?? (loginCommand = new Command(async () => await ExecuteLoginCommand())); }
        }

        /// <summary>
        /// Returns quietly, and clears the busy flag, when there is no selection, no user name or
        /// no password; no alert is shown for these cases.
        /// </summary>
        protected async Task ExecuteLoginCommand()
        {
            if (this.SelectedPracticeIndex < 0)
            {
                this.IsViewModelBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(this.Field_Username))
            {
                this.IsViewModelBusy = false;
                return;
            }
            if (string.IsNullOrEmpty(this.Field_Password))
            {
                this.IsViewModelBusy = false;
                return;
            }


            APIHost practice = this.SavedPracticesInDB[this.SelectedPracticeIndex];

            this.IsViewModelBusy = true;

            // A reported error shows the server message through the DisplayExceptionAlert message
            // and ends the attempt; nothing is saved as the last used practice or user.
            DataServiceResult<User> resultDO = await XFApp.dsProvider.LoginToPracticeAsync(practice.APIKey, this.Field_Username, this.Field_Password, true);
            if (resultDO.IsError)
            {
                this.AlertExceptionMessage = resultDO.ErrorMsg;
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                this.IsViewModelBusy = false;
                return;
            }

            User user = resultDO.Object;
            if (user != null)
            {
                // Fills the shared login context before the PIN check, because that check reads
                // the user name from the context.
                HomePageViewModel.LoggedInUserContext.LoggedInUser = user;
                HomePageViewModel.LoggedInUserContext.IsAuthenticated = true;
                HomePageViewModel.LoggedInUserContext.IsLocked = false;
                HomePageViewModel.LoggedInUserContext.System = SystemEnumConverter.ApiKeyToSystemEnum(practice.APIKey);

                // If the PIN check itself fails, the user stays authenticated and unlocked, but no
                // navigation happens and LoginComplete is not sent.
                DataServiceResult<bool> appPinResultBO = await XFApp.dsProvider.IsAppPINSetForUserAsync(HomePageViewModel.LoggedInUserContext.LoggedInUser.UserName);

                // handle error
                if (appPinResultBO.IsError)
                {
                    this.AlertExceptionMessage = appPinResultBO.ErrorMsg;
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
                else
                {
                    // With a PIN set, the context is locked and the PIN page is pushed; the login
                    // finishes later in LoginCompleteConfirmation. Without a PIN, the current
                    // modal is popped and LoginComplete is sent at once.
                    if (appPinResultBO.Object == true)
                    {
                        HomePageViewModel.LoggedInUserContext.IsLocked = true;

                        await XFApp.PushModalAsync(new Pages.PinEntryPage(LoginCompleteConfirmation));
                    }
                    else // AppPIN is not set for the user...let them access the home page
                    {
                        await XFApp.PopModalAsync();

                        MessagingCenter.Send<BaseViewModel>(this, "LoginComplete");
                    }
                }
            }

            // This point is reached whenever the login call reported no error, including when it
            // returned no user or the PIN check failed, so the selected index and user name are
            // saved in those cases too.
            this.IsViewModelBusy = false;

            // save last used
            GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.LastPracticeSelectedIndexName, this.SelectedPracticeIndex.ToString());
            GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.LastUserLoginName, this.Field_Username);
        }


        public Command AddCommand
        {
            get { return addCommand ?? (addCommand = new Command(() => ExecuteAddCommand())); }
        }
        public void ExecuteAddCommand()
        {
            this.IsInAddMode = true;
        }

        public Command DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new Command(() => ExecuteDeleteCommand())); }
        }

        /// <summary>
        /// Only fills in the confirmation text for MessageBox and deletes nothing. The deletion
        /// happens in ExecuteDeleteCommandConfirmed, which reads SelectedPracticeIndex again, so
        /// the selection must stay the same between the two calls.
        /// </summary>
        internal void ExecuteDeleteCommand()
        {
            if (!Button_IsDeleteEnabled)
            {
                return;
            }

            if (this.SelectedPracticeIndex < 0)
            {
                return;
            }


            APIHost practice = this.SavedPracticesInDB[this.SelectedPracticeIndex];

            MessageBox.title = "Delete Practice?";
            MessageBox.message = practice.PracticeName;
            MessageBox.accept = "Yes";
            MessageBox.cancel = "No";
        }

        /// <summary>
        /// Removes the practice by its API key, then reloads the picker with no selection.
        /// </summary>
        internal void ExecuteDeleteCommandConfirmed()
        {
            APIHost practice = this.SavedPracticesInDB[this.SelectedPracticeIndex];

            // delete the current practice host
            GlobalSettings.Singleton.DeleteSavedPractice(practice.APIKey);

            // nothing is selected until the user picks again
            _SelectedPracticeIndex = -1;
            Button_IsDeleteEnabled = false;
            OnPropertyChanged("SelectedPracticeIndex");

            // force reload of picker without a selection
            ClearAndReleadPracticePicker(false);

            // with no practice left, the page goes back to adding one, as it does when it opens
            if (SavedPracticesInDB.Count == 0)
                this.IsInAddMode = true;
        }

        public Command CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new Command(() => ExecuteCancelCommand())); }
        }

        /// <summary>
        /// With no saved practices, Cancel is disabled and this does nothing, which keeps the
        /// screen in add mode.
        /// </summary>
        protected void ExecuteCancelCommand()
        {
            if (!Button_IsCancelEnabled)
            {
                return;
            }

            this.IsInLoginMode = true;
        }

        public Command SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new Command(async () => await ExecuteSaveCommand())); }
        }

        /// <summary>
        /// Both the key and the code must be non-empty, or nothing happens and the busy flag is not
        /// touched. The key is upper-cased before every comparison and before it is stored, so its
        /// case doesn't matter; the code is compared exactly.
        /// </summary>
        protected async Task ExecuteSaveCommand()
        {
            if (string.IsNullOrEmpty(this.Field_UserApiKey))
            {
                return;
            }
            if (string.IsNullOrEmpty(this.Field_UserApiCode))
            {
                return;
            }


            this.IsViewModelBusy = true;

            //TUTORIAL PRACTICE!!!!
            if (this.Field_UserApiKey.ToUpper() == "123456789-1234-5432M" && this.Field_UserApiCode == "123654")
            {
                this.IsViewModelBusy = false;

                const string name = "TUTORIAL PRACTICE MS25";

                GlobalSettings.Singleton.AddPractice("TUTORIAL-API-KEY-PLACEHOLDER-M", name);

                ClearAndReleadPracticePicker(true);
                this.Field_UserApiKey = string.Empty;
                this.Field_UserApiCode = string.Empty;

                this.IsInLoginMode = true;

            }
            //TUTORIAL PRACTICE!!!!
            else if (this.Field_UserApiKey.ToUpper() == "123456789-1234-5432L" && this.Field_UserApiCode == "123654")
            {
                this.IsViewModelBusy = false;

                const string name = "TUTORIAL PRACTICE LY2021";

                GlobalSettings.Singleton.AddPractice("TUTORIAL-API-KEY-PLACEHOLDER-L", name);

                ClearAndReleadPracticePicker(true);
                this.Field_UserApiKey = string.Empty;
                this.Field_UserApiCode = string.Empty;

                this.IsInLoginMode = true;
            }
            else
            {
                // The busy flag is cleared right after the awaited call, before the result is
                // checked, so it clears on both success and error.
                DataServiceResult<string> resultBO = await XFApp.dsProvider.ValidateAPICodeAsync(this.Field_UserApiKey.ToUpper(), this.Field_UserApiCode);
                this.IsViewModelBusy = false;
                if (resultBO.IsError)
                {
                    this.AlertExceptionMessage = resultBO.ErrorMsg;
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }

                //--------------------------------------------
                // HANDLE RESULT
                string dbName = resultBO.Object;
                // A practice is added only when the service returns a name. That name becomes the
                // practice's display name, stored under the upper-cased key; when no name comes
                // back, the entered key and code stay in the fields.
                if (dbName != null)
                {
                    GlobalSettings.Singleton.AddPractice(this.Field_UserApiKey.ToUpper(), dbName);

                    ClearAndReleadPracticePicker(true);
                    this.Field_UserApiKey = string.Empty;
                    this.Field_UserApiCode = string.Empty;

                    this.IsInLoginMode = true;
                }
            }
        }

        public Command PrivacyPolicyCommand
        {
            get { return privacyPolicyCommand ?? (privacyPolicyCommand = new Command(() => ExecutePrivacyPolicyCommand())); }
        }

        protected void ExecutePrivacyPolicyCommand()
        {
            PlatformUtil.LaunchURL("http://www.vendor.example/mobile/privacy/privacypolicy.html");
        }


        /// <summary>
        /// Callback given to the PIN page. It always closes the top modal first, and it sends
        /// LoginComplete only when the PIN was accepted; otherwise the user stays on the login
        /// screen with the context still locked.
        /// </summary>
        private async void LoginCompleteConfirmation(bool ok)
        {
            await XFApp.PopModalAsync();
            if (ok)
            {
                MessagingCenter.Send<BaseViewModel>(this, "LoginComplete");
            }
        }
        #endregion
    }

}
