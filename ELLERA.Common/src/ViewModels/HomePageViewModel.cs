/*
 * Holds the home screen's state: bindable visibility flags, the user's display name, the selected
 * patient and appointment, and the commands the view binds to. The constructor subscribes to a few
 * panel messages. SetupAsync is gated by the static first flag; it pushes the login page and
 * registers the login, logout, pin, calendar and error-relay subscriptions. Nearly all exchange
 * with other view models goes through Xamarin.Forms MessagingCenter rather than direct references,
 * and static fields keep the user context and host details for other code to read. Commands are
 * built lazily on first read and either flip flags here or broadcast a message.
 */
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Home page view model. Its flags are written both by its own commands and by MessagingCenter
    /// handlers reacting to other view models, so a flag can change without any call into this
    /// class.
    /// </summary>
    internal class HomePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one value is shared by all instances. Every constructor sets it to true and
        /// SetupAsync sets it to false, so the setup block runs once after each construction.
        /// </summary>
        public static bool first;

        /// <summary>
        /// Default core application, restored at the start of every LoginComplete handling and
        /// replaced only when the host info request succeeds.
        /// </summary>
        public static SystemEnum Field_System = SystemEnum.MedicalEnterpriseAdministration;
        /// <summary>
        /// Shared user context read by the pin, login and display-name code. The LogoutComplete
        /// handler swaps it for a fresh instance rather than clearing the existing one, so code
        /// holding the old reference keeps the old values.
        /// </summary>
        public static ELLERA.Common.Models.UserContext LoggedInUserContext = new UserContext();
        /// <summary>
        /// Stays null until a successful host info request after login sets it; every LoginComplete
        /// handling resets it to null first.
        /// </summary>
        public static Version Field_CoreVersion = null;

        /// <summary>
        /// Must be assigned before an AddPatientRequested message arrives, because that handler
        /// reads its InstanceKey to decide whether the request belongs to this page.
        /// </summary>
        public PatientSearchViewModel MyPatientSearchVM;
        #region View Model for our Main Page.
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageViewModel"/> class.
        /// </summary>
        public HomePageViewModel()
        {
            //the first time this viewmodel is created, we tell it to display the login screen.
            first = true;
            // MessagingCenter matches on sender type and argument type, so this fires only for
            // sends typed as BaseViewModel with a Boolean argument, and the argument becomes the
            // flag's new value.
            Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel, Boolean>(this, "IsProviderListVisibleChanged", (sender, arg) =>
            {
                this.IsProviderListVisible = arg;
            });
            // Same relay as the provider list, for the resource list flag.
            Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel, Boolean>(this, "IsResourceListVisibleChanged", (sender, arg) =>
            {
                this.IsResourceListVisible = arg;
            });
            // Called when the New button is clicked
            Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel>(this, "PatientAddRequested", (sender) =>
            {
                // Opening the add flow shows the search panel and clears the busy flag.
                this.IsPatientSearchVisible = true;
                // One of the places this class clears IsViewModelBusy, which the settings and
                // logout commands set and then leave set.
                this.IsViewModelBusy = false;
            });
            Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel>(this, "AppointmentSlotsPageClosing", (o) =>
            {
                // Clears the busy flag when the appointment slots page closes, so the guarded
                // commands can run again.
                this.IsViewModelBusy = false;
            });
        }
        #endregion

        #region Setup
        /// <summary>
        /// Setup the initial app state / user login process
        /// </summary>
        internal async Task SetupAsync()
        {
            // Skipped on later calls, which stops a second set of subscriptions being registered
            // for the same instance and each message firing its handler twice.
            if (first)
            {
                //Need to make sure the user is logged in on app start.
                first = false;
                // The login page is pushed as a modal before any of the subscriptions below are
                // registered.
                await XFApp.PushModalAsync(new NewLoginPage());
                // The calendar selector flag is true only across the await of
                // PostContinuationAsync and is false again before the subscriptions below are
                // added.
                this.IsCalendarSelectorVisible = true;
                await XFApp.PostContinuationAsync();
                this.IsCalendarSelectorVisible = false;
                // Show pin entry if we come back from the server selection screen
                Xamarin.Forms.MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", async (o) =>
                {
                    // Shows the pin page only for a signed-in user who is not already locked.
                    // Setting IsLocked before the push means a second message that arrives while
                    // the pin page is up does not push another one.
                    if (LoggedInUserContext.IsAuthenticated && !LoggedInUserContext.IsLocked)
                    {
                        LoggedInUserContext.IsLocked = true;
                        await XFApp.PushModalAsync(new PinEntryPage());
                    }
                });
                // Handles the second of the two messages sent by ExecuteLogoutCommand, so handlers
                // of Logout have already run by the time the context is replaced here.
                Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel>(this, "LogoutComplete", async (o2) =>
                {
                    // A new context rather than field resets; IsAuthenticated is then also set to
                    // false explicitly before the login page is shown again.
                    LoggedInUserContext = new ELLERA.Common.Models.UserContext();
                    LoggedInUserContext.IsAuthenticated = false;
                    await XFApp.PushModalAsync(new NewLoginPage());
                });
                // Mirrors the calendar selector flag from whichever AppointmentControlViewModel
                // sent the message.
                Xamarin.Forms.MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "IsCalendarSelectorVisibleChanged", (o2) =>
                 {
                     this.IsCalendarSelectorVisible = o2.IsCalendarSelectorVisible;
                 });
                Xamarin.Forms.MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "SelectedProviderResourceIndexChanged", (o2) =>
                 {
                     // Week at a glance is enabled for any index from 0 upward and disabled for -1
                     // or below. For example index 0 enables it and -1, meaning no provider or
                     // resource picked, disables it.
                     if (o2.SelectedPopupIndex > -1)
                     {
                         this.IsWeekAtAGlanceEnabled = true;
                     }
                     else
                     {
                         this.IsWeekAtAGlanceEnabled = false;
                     }
                 });
                // Runs after a login finishes. It rebuilds the greeting, hides the search and add
                // panels, clears busy, then loads host details.
                Xamarin.Forms.MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", async o =>
                 {
                     //This will fire which causes the HomePage to reset and things are already setup.
                     //Display the user's name on the home page in place of the selected patient Item.
                     UserOrProvidername = Xamarin.Forms.Device.Idiom == TargetIdiom.Phone ? LoggedInUserContext.LoggedInUser.PreferredName : "Welcome " + LoggedInUserContext.LoggedInUser.PreferredName;
                     // Hides both patient panels so the page starts with neither open after a
                     // login.
                     this.IsPatientSearchVisible = false;
                     this.IsPatientAddVisible = false;
                     IsViewModelBusy = false;
                     // Defaults are restored before the request, so a failed request leaves
                     // MedicalEnterpriseAdministration and a null version rather than values from
                     // an earlier login.
                     Field_System = SystemEnum.MedicalEnterpriseAdministration;
                     Field_CoreVersion = null;
                     // The await means the handler returns to the sender early; the host fields
                     // and the HostInfoLoaded message come later.
                     var hostinfo = await XFApp.dsProvider.GetHostInfoAsync();
                     // Only an OK result overwrites the defaults. With IsOK false, Field_System
                     // stays MedicalEnterpriseAdministration and Field_CoreVersion stays null.
                     if (hostinfo.IsOK)
                     {
                         Field_System = hostinfo.Object.CoreApplication;
                         Field_CoreVersion = hostinfo.Object.CoreVersion;
                     }
                     // Sent on both outcomes, so listeners must read Field_System and
                     // Field_CoreVersion and not assume the request succeeded.
                     Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "HostInfoLoaded");
                 });

                // Any PatientSearchViewModel may send this, so the InstanceKey comparison keeps
                // requests from other search instances from opening this page's add panel.
                Xamarin.Forms.MessagingCenter.Subscribe<PatientSearchViewModel>(this, "AddPatientRequested", (o) =>
                 {
                     if (o.InstanceKey == this.MyPatientSearchVM.InstanceKey)
                     {
                         this.IsPatientAddVisible = true;
                     }
                 });

                // Display an error message if one had occurred
                Xamarin.Forms.MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "DisplayExceptionAlert", (o) =>
                 {
                     // Each error relay copies the sender's message and sends
                     // DisplayExceptionAlert again typed as BaseViewModel. These subscriptions
                     // name concrete sender types, so the re-send does not reach them again and
                     // cannot loop.
                     this.AlertExceptionMessage = o.AlertExceptionMessage;
                     Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                 });

                // MessagingCenter keys on the exact generic sender type, so each closed generic
                // type such as PopupListViewModel<ProviderInfo> needs its own subscription.
                Xamarin.Forms.MessagingCenter.Subscribe<PopupListViewModel<ProviderInfo>>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Resource list errors, relayed the same way as provider list errors.
                Xamarin.Forms.MessagingCenter.Subscribe<PopupListViewModel<ResourceInfo>>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Selected appointment errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<SelectedAppointmentViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Patient search errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<PatientSearchViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Add patient errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<AddPatientViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Week at a glance errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<WeekAtAGlanceViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Appointment page errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<AppointmentPageViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });
                // Appointment slots page errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<AppointmentSlotsPageViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Edit notes errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<EditNotesViewModel>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });

                // Multi-item search errors, relayed the same way; this is another closed generic
                // type with its own subscription.
                Xamarin.Forms.MessagingCenter.Subscribe<SearchMultiItemViewModel<MultiItem>>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });
                // Procedure code search dialog errors, relayed the same way.
                Xamarin.Forms.MessagingCenter.Subscribe<SearchDialogViewModel<ProcedureCode>>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });
                // Diagnosis code search dialog errors, relayed the same way. A new sender type
                // would need its own subscription here to reach the view.
                Xamarin.Forms.MessagingCenter.Subscribe<SearchDialogViewModel<DiagnosisCode>>(this, "DisplayExceptionAlert", (o) =>
                {
                    this.AlertExceptionMessage = o.AlertExceptionMessage;
                    Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                });
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The <see cref="UserOrProvidername" /> property's name.
        /// </summary>
        public const string UserOrProvidernamePropertyName = "UserOrProvidername";

        /// <summary>
        /// Built when the instance is constructed, from the static context's LoggedInUser, in the
        /// same format the LoginComplete handler uses. Phones show the bare preferred name; other
        /// idioms prefix "Welcome ".
        /// </summary>
        private string userOrProvidername = Xamarin.Forms.Device.Idiom == TargetIdiom.Phone ? LoggedInUserContext.LoggedInUser.PreferredName : "Welcome " + LoggedInUserContext.LoggedInUser.PreferredName;

        /// <summary>
        /// Gets/sets the userOrProvidername property.
        /// </summary>
        public string UserOrProvidername
        {
            get
            {
                return userOrProvidername;
            }

            set
            {
                // The LoginComplete handler assigns through this setter, so the new greeting goes
                // through SetProperty with the bound property name.
                base.SetProperty(ref userOrProvidername, value, UserOrProvidernamePropertyName);
            }
        }
        /// <summary>
        /// The <see cref="IsCalendarSelectorVisible" /> property's name.
        /// </summary>
        public const string IsCalendarSelectorVisiblePropertyName = "IsCalendarSelectorVisible";

        private bool isCalendarSelectorVisible;

        /// <summary>
        /// Gets/sets the isCalendarSelectorVisible property.
        /// </summary>
        public bool IsCalendarSelectorVisible
        {
            get
            {
                return isCalendarSelectorVisible;
            }

            set
            {
                base.SetProperty(ref isCalendarSelectorVisible, value, IsCalendarSelectorVisiblePropertyName);
            }
        }
        /// <summary>
        /// The <see cref="IsPatientSearchVisible" /> property's name.
        /// </summary>
        public const string IsPatientSearchVisiblePropertyName = "IsPatientSearchVisible";

        /// <summary>
        /// Opened by the constructor's PatientAddRequested handler and by PatientSelectionCommand;
        /// closed by LoginComplete and by choosing a patient.
        /// </summary>
        private bool isPatientSearchVisible;


        /// <summary>
        /// Gets/sets the isPatientSearchVisible property.
        /// </summary>
        public bool IsPatientSearchVisible
        {
            get
            {
                return isPatientSearchVisible;
            }

            set
            {
                base.SetProperty(ref isPatientSearchVisible, value, IsPatientSearchVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsPatientAddVisible" /> property's name.
        /// </summary>
        public const string IsPatientAddVisiblePropertyName = "IsPatientAddVisible";

        /// <summary>
        /// Opened only by the AddPatientRequested handler for this page's search instance; closed
        /// by LoginComplete and by choosing a patient while search is hidden.
        /// </summary>
        private bool isPatientAddVisible;


        /// <summary>
        /// Gets/sets the isPatientAddVisible property.
        /// </summary>
        public bool IsPatientAddVisible
        {
            get
            {
                return isPatientAddVisible;
            }

            set
            {
                base.SetProperty(ref isPatientAddVisible, value, IsPatientAddVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsWeekAtAGlanceVisible" /> property's name.
        /// </summary>
        public const string IsWeekAtAGlanceVisiblePropertyName = "IsWeekAtAGlanceVisible";

        /// <summary>
        /// Set to true by WeekAtAGlanceCommand; nothing in this class sets it back to false.
        /// </summary>
        private bool isWeekAtAGlanceVisible;

        /// <summary>
        /// Gets/sets the isWeekAtAGlanceVisible property.
        /// </summary>
        public bool IsWeekAtAGlanceVisible
        {
            get
            {
                return isWeekAtAGlanceVisible;
            }

            set
            {
                base.SetProperty(ref isWeekAtAGlanceVisible, value, IsWeekAtAGlanceVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsWeekAtAGlanceEnabled" /> property's name.
        /// </summary>
        public const string IsWeekAtAGlanceEnabledPropertyName = "IsWeekAtAGlanceEnabled";

        /// <summary>
        /// Driven by the SelectedProviderResourceIndexChanged handler from the popup index.
        /// </summary>
        private bool isWeekAtAGlanceEnabled;

        /// <summary>
        /// Gets/sets the isWeekAtAGlanceEnabled property.
        /// </summary>
        public bool IsWeekAtAGlanceEnabled
        {
            get
            {
                return isWeekAtAGlanceEnabled;
            }

            set
            {
                base.SetProperty(ref isWeekAtAGlanceEnabled, value, IsWeekAtAGlanceEnabledPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsEditNotesVisible" /> property's name.
        /// </summary>
        public const string IsEditNotesVisiblePropertyName = "IsEditNotesVisible";

        private bool isEditNotesVisible;


        /// <summary>
        /// Gets/sets the isEditNotesVisible property.
        /// </summary>
        public bool IsEditNotesVisible
        {
            get
            {
                return isEditNotesVisible;
            }

            set
            {
                base.SetProperty(ref isEditNotesVisible, value, IsEditNotesVisiblePropertyName);
            }
        }
        /// <summary>
        /// Alert message to display... this is bound to our view
        /// </summary>
        public string AlertMessage { get; set; }

        /// <summary>
        /// The <see cref="SelectedPatientInfo" /> property's name.
        /// </summary>
        public const string SelectedPatientInfoPropertyName = "SelectedPatientInfo";

        private PatientInfo selectedPatientInfo;

        /// <summary>
        /// Gets/sets the selectedPatientInfo property.
        /// </summary>
        public PatientInfo SelectedPatientInfo
        {
            get
            {
                return selectedPatientInfo;
            }

            set
            {
                // The steps after SetProperty run on every assignment, without checking whether
                // the value changed or is null.
                base.SetProperty(ref selectedPatientInfo, value, SelectedPatientInfoPropertyName);
                // Closes whichever patient panel the choice came from. If search is open only
                // search closes; otherwise the add panel closes and the search flag is left as it
                // is.
                if (this.IsPatientSearchVisible)
                {
                    this.IsPatientSearchVisible = false;
                }
                else
                {
                    this.IsPatientAddVisible = false;
                }

                //Load up the appointment data
                this.SelectedAppointment = new AppointmentInfo() { Patient = this.SelectedPatientInfo };
                // Sent after SelectedAppointment is replaced, so listeners read the new
                // appointment whose Patient is the value just set.
                Xamarin.Forms.MessagingCenter.Send<BaseViewModel>(this, "SelectedAppointmentChanged");
            }
        }
        /// <summary>
        /// The <see cref="SelectedAppointment" /> property's name.
        /// </summary>
        private string SelectedAppointmentPropertyName = "SelectedAppointment";

        private AppointmentInfo selectedAppointment;


        /// <summary>
        /// Gets/sets the selectedAppointment property.
        /// </summary>
        public AppointmentInfo SelectedAppointment
        {
            get
            {
                return selectedAppointment;
            }

            set
            {
                // SelectedAppointmentPropertyName is an instance string field rather than a
                // constant, but it is passed to SetProperty the same way as the other names.
                base.SetProperty(ref selectedAppointment, value, SelectedAppointmentPropertyName);
            }
        }
        /// <summary>
        /// The <see cref="IsProviderListVisible" /> property's name.
        /// </summary>
        public const string IsProviderListVisiblePropertyName = "IsProviderListVisible";

        private bool isProviderListVisible;

        /// <summary>
        /// Gets/sets the isProviderListVisible property.
        /// </summary>
        public bool IsProviderListVisible
        {
            get
            {
                return isProviderListVisible;
            }

            set
            {
                base.SetProperty(ref isProviderListVisible, value, IsProviderListVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsResourceListVisible" /> property's name.
        /// </summary>
        public const string IsResourceListVisiblePropertyName = "IsResourceListVisible";

        private bool isResourceListVisible;

        /// <summary>
        /// Gets/sets the isResourceListVisible property.
        /// </summary>
        public bool IsResourceListVisible
        {
            get
            {
                return isResourceListVisible;
            }

            set
            {
                base.SetProperty(ref isResourceListVisible, value, IsResourceListVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="WeekAtAGlanceCommand" /> property's name.
        /// </summary>
        public const string WeekAtAGlanceCommandPropertyName = "WeekAtAGlanceCommand";

        private Command weekAtAGlanceCommand;

        /// <summary>
        /// Gets the WeekAtAGlanceCommand property.
        /// </summary>
        public Command WeekAtAGlanceCommand
        {
            get
            {
                // The command is created on first read and cached, so ExecuteWeekAtAGlanceCommand
                // builds its delegate only once.
                return weekAtAGlanceCommand
                    ?? (weekAtAGlanceCommand = new Command(ExecuteWeekAtAGlanceCommand()));
            }
        }

        /// <summary>
        /// Returns the delegate the command wraps instead of doing the work itself, which is how
        /// each command here is wired.
        /// </summary>
        protected Action ExecuteWeekAtAGlanceCommand()
        {
            return new Action(() =>
            {
                IsWeekAtAGlanceVisible = true;
                // The sender type is inferred as HomePageViewModel rather than BaseViewModel, so
                // only subscribers typed to HomePageViewModel receive this message.
                MessagingCenter.Send(this, "RetrieveWeekAtAGlance");
            });
        }
        /// <summary>
        /// The <see cref="PatientSelectionCommand" /> property's name.
        /// </summary>
        public const string PatientSelectionCommandPropertyName = "PatientSelectionCommand";

        private Command patientSelectionCommand;

        /// <summary>
        /// Gets the PatientSelectionCommand property.
        /// </summary>
        public Command PatientSelectionCommand
        {
            get
            {
                return patientSelectionCommand
                    ?? (patientSelectionCommand = new Command(ExecutePatientSelectionCommand()));
            }
        }

        protected Action ExecutePatientSelectionCommand()
        {
            return new Action(() =>
            {
                // Only opens the search panel; choosing a patient through SelectedPatientInfo
                // closes it again.
                this.IsPatientSearchVisible = true;
            });
        }
        /// <summary>
        /// The <see cref="RefreshCommand" /> property's name.
        /// </summary>
        public const string RefreshCommandPropertyName = "RefreshCommand";

        private Command refreshCommand;

        /// <summary>
        /// Gets the RefreshCommand property.
        /// Refresh the list again.
        /// </summary>
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand
                    ?? (refreshCommand = new Command(ExecuteRefreshCommand()));
            }
        }

        private Action ExecuteRefreshCommand()
        {
            return new Action(() =>
            {
                // This class does no refreshing itself; it broadcasts and leaves the reload to
                // subscribers of RefreshAppointmentList.
                MessagingCenter.Send<BaseViewModel>(this, "RefreshAppointmentList");
            });
        }

        /// <summary>
        /// The <see cref="SettingsCommand" /> property's name.
        /// </summary>
        public const string SettingsCommandPropertyName = "SettingsCommand";

        private Command settingsCommand;

        /// <summary>
        /// Gets the SettingsCommand property.
        /// </summary>
        public Command SettingsCommand
        {
            get
            {
                return settingsCommand
                    ?? (settingsCommand = new Command(ExecuteSettingsCommand()));
            }
        }

        protected Action ExecuteSettingsCommand()
        {
            // An async lambda wrapped as an Action, so the command returns at the first await and
            // the rest runs later.
            return new Action(async () =>
            {
                // Ignores taps while busy. The flag is set before the first await, so a second tap
                // during the push is dropped.
                if (IsViewModelBusy)
                {
                    return;
                }
                // Left true after the page is pushed. In this class only the PatientAddRequested,
                // AppointmentSlotsPageClosing and LoginComplete handlers clear it.
                IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                // The settings screen is a ChargePage bound to a fresh ChargeSettingViewModel made
                // for each push.
                var page = new ChargePage(true);
                var vm = new ChargeSettingViewModel();
                page.BindingContext = vm;
                await XFApp.PushModalAsync(page);
            });
        }
        /// <summary>
        /// The <see cref="LogoutCommand" /> property's name.
        /// </summary>
        public const string LogoutCommandPropertyName = "LogoutCommand";

        private Command logoutCommand;

        /// <summary>
        /// Gets the LogoutCommand property.
        /// Logout current user
        /// </summary>
        public Command LogoutCommand
        {
            get
            {
                return logoutCommand
                    ?? (logoutCommand = new Command(() => { this.ExecuteLogoutCommand(); }));
            }
        }

        protected void ExecuteLogoutCommand()
        {
            // The same busy guard as settings; a logout while busy is dropped.
            if (IsViewModelBusy)
            {
                return;
            }
            IsViewModelBusy = true;

            // MessagingCenter calls handlers in the order messages are sent, so Logout subscribers
            // run before the LogoutComplete handler replaces the user context and shows the login
            // page.
            MessagingCenter.Send<BaseViewModel>(this, "Logout");
            // Handled by the subscription SetupAsync adds, so logout goes back to the login page
            // only after SetupAsync has run for this instance.
            MessagingCenter.Send<BaseViewModel>(this, "LogoutComplete");
        }
        /// <summary>
        /// The <see cref="IsCollapseVisible" /> property's name.
        /// </summary>
        public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";

        private bool isCollapseVisible;

        /// <summary>
        /// Gets/sets the isCollapseVisible property.
        /// </summary>
        public bool IsCollapseVisible
        {
            get
            {
                return isCollapseVisible;
            }

            set
            {
                base.SetProperty(ref isCollapseVisible, value, IsCollapseVisiblePropertyName);
            }
        }
        /// <summary>
        /// The <see cref="ExpandCommand" /> property's name.
        /// </summary>
        public const string ExpandCommandPropertyName = "ExpandCommand";

        private Command expandCommand;

        /// <summary>
        /// Gets the ExpandCommand property.
        /// </summary>
        public Command ExpandCommand
        {
            get
            {
                return expandCommand
                    ?? (expandCommand = new Command(ExecuteExpandCommand()));
            }
        }

        private Action ExecuteExpandCommand()
        {
            return new Action(() =>
            {
                // Expand and Collapse are a pair that set the same flag: true here, false in
                // ExecuteCollapseCommand.
                IsCollapseVisible = true;
            });
        }

        /// <summary>
        /// The <see cref="CollapseCommand" /> property's name.
        /// </summary>
        public const string CollapseCommandPropertyName = "CollapseCommand";

        private Command collapseCommand;

        /// <summary>
        /// Gets the CollapseCommand property.
        /// </summary>
        public Command CollapseCommand
        {
            get
            {
                return collapseCommand
                    ?? (collapseCommand = new Command(ExecuteCollapseCommand()));
            }
        }

        private Action ExecuteCollapseCommand()
        {
            return new Action(() =>
            {
                // Hides the section that ExpandCommand shows.
                IsCollapseVisible = false;
            });
        }

        /// <summary>
        /// The <see cref="MakeCallCommand" /> property's name.
        /// </summary>
        public const string MakeCallCommandPropertyName = "MakeCallCommand";

        private Command makeCallCommand;

        /// <summary>
        /// Gets the MakeCallCommand property.
        /// </summary>
        public Command MakeCallCommand
        {
            get
            {
                return makeCallCommand
                    ?? (makeCallCommand = new Command(ExecuteMakeCallCommand()));
            }
        }

        private Action ExecuteMakeCallCommand()
        {
            return new Action(() =>
            {
                // Only broadcasts LaunchPhoneDialer; this class does not pick a number or open the
                // dialer itself.
                MessagingCenter.Send<BaseViewModel>(this, "LaunchPhoneDialer");
            });
        }


        #endregion

    }
}
