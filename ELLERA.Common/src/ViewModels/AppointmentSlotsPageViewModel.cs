/*
 * Drives a modal page that shows one day of appointment slots for a chosen provider (Medisoft) or
 * resource (Lytec Cloud), and lets the user add, edit or delete appointments in them. The
 * constructor subscribes to messages and starts loading the provider or resource list, which fills
 * the picker and restores the last saved selection. Setting SelectedProviderOrResource or
 * SelectedDate calls SetSelectedProviderOrResource, which calls LoadAppointmentsIntoModelAsync to
 * refill Models and hand them to OneDayViewModel for drawing. The inherited IsViewModelBusy flag
 * is shared by every command and loader and keeps their runs from overlapping; add and edit leave
 * it set until the appointment page reports back through a message. Closing the page drops the
 * subscriptions and tells other view models to refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using ELLERA.Common.Pages;
using ELLERA.Common.Helpers;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.ViewModels
{
    public class AppointmentSlotsPageViewModel : BaseViewModel<AppointmentInfo>
    {
        /// <summary>
        /// Day layout model that LoadAppointmentsIntoView fills with the selected provider or
        /// resource and date before calling LoadDayData.
        /// </summary>
        public DayViewModel OneDayViewModel = new DayViewModel();

        /// <summary>
        /// True until the first provider or resource load finishes; only that first load reads the
        /// "A" settings key before falling back to "AS".
        /// </summary>
        private bool IsFirstTimeRefreshOfPicker = true;
        /// <summary>
        /// Derived once from the data service's API key in the constructor; the add command uses it
        /// to choose between resource and provider fields.
        /// </summary>
        private SystemEnum Sys;

        public AppointmentSlotsPageViewModel() : base()
        {
            BackToMainPageCommand = new Command(OnBackToMainPageCommandExecuted, CanExecuteBackToMainPageCommand);
            // Sys must be set before any command runs, because the add command reads it to build
            // the new appointment.
            Sys = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());

            // No provider or resource is selected yet, so this setter only raises change
            // notifications and loads nothing.
            SelectedDate = DateTime.Today;

            // Mirrors the calendar selector's visibility from the week day picker onto this page.
            MessagingCenter.Subscribe<WeekDayPickerViewModel>(this, "IsCalendarSelectorVisibleChanged", (WeekDayPickerViewModel o2) =>
            {
                IsCalendarSelectorVisible = o2.IsCalendarSelectorVisible;
            });

            // The add and edit commands leave IsViewModelBusy set while the appointment page is
            // open; both handlers here clear it once that page reports back.
            MessagingCenter.Subscribe<AppointmentPageViewModel>(this, "AppointmentAddComplete", async (AppointmentPageViewModel o3) =>
            {
                IsViewModelBusy = false;
                this.IsAddAppointmentRefreshInProgress = true;    // Protect against users tapping the main Refresh button during add operation
                // Reloads the current day so a new or changed appointment appears in the slots.
                await LoadAppointmentsIntoModelAsync();
                this.IsAddAppointmentRefreshInProgress = false;
            });
            MessagingCenter.Subscribe<AppointmentPageViewModel>(this, "AppointmentAddCanceled", (AppointmentPageViewModel o4) =>
            {
                IsViewModelBusy = false;
            });

            // Started without awaiting, so the constructor returns while the provider or resource
            // list is still loading.
            LoadProvidersOrResources();
        }

        private ProviderInfo _selectedProvider;
        /// <summary>
        /// Set only through SetSelectedProviderOrResource, after the picker ID is matched against
        /// AvailableProviders by UserId.
        /// </summary>
        public ProviderInfo SelectedProvider
        {
            get => _selectedProvider;
            set => _selectedProvider = value;
        }

        public const string AvailableProvidersPropertyName = "AvailableProviders";
        /// <summary>
        /// Filled only in the Medisoft branch of LoadProvidersOrResources and cleared before each
        /// refill.
        /// </summary>
        private ObservableCollection<ProviderInfo> availableProviders = new ObservableCollection<ProviderInfo>();
        public ObservableCollection<ProviderInfo> AvailableProviders
        {
            get
            {
                return availableProviders;
            }
            set
            {
                SetProperty(ref availableProviders, value, AvailableProvidersPropertyName);
            }
        }

        private ResourceInfo _selectedResource;
        /// <summary>
        /// Set only through SetSelectedProviderOrResource, after the picker ID is matched against
        /// AvailableResources by Id.
        /// </summary>
        public ResourceInfo SelectedResource
        {
            get => _selectedResource;
            set => _selectedResource = value;
        }

        public const string AvailableResourcesPropertyName = "AvailableResources";
        /// <summary>
        /// Filled only in the Lytec Cloud branch of LoadProvidersOrResources, so it stays empty for
        /// Medisoft users.
        /// </summary>
        private ObservableCollection<ResourceInfo> availableResources = new ObservableCollection<ResourceInfo>();
        public ObservableCollection<ResourceInfo> AvailableResources
        {
            get
            {
                return availableResources;
            }
            set
            {
                SetProperty(ref availableResources, value, AvailableResourcesPropertyName);
            }
        }

        /// <summary>
        /// Picker entries built by LoadProviderOrResourceList; it is cleared and refilled in place,
        /// so the setter is not used for reloads.
        /// </summary>
        private ObservableCollection<PickerOption> _providerOrResourceList = new ObservableCollection<PickerOption>();
        public ObservableCollection<PickerOption> ProviderOrResourceList
        {
            get => _providerOrResourceList;
            set => _providerOrResourceList = value;
        }

        private PickerOption _selectedProviderOrResource;
        public PickerOption SelectedProviderOrResource
        {
            get => _selectedProviderOrResource;
            // The order matters: the selection is notified first, then the appointment load
            // starts, then the label is notified. SetSelectedProviderOrResource is async void and
            // returns at its first await, so the load finishes after this setter has returned.
            set
            {
                _selectedProviderOrResource = value;
                OnPropertyChanged(nameof(SelectedProviderOrResource));

                SetSelectedProviderOrResource(_selectedProviderOrResource);

                OnPropertyChanged(SelectProviderOrResourcePropertyName);
            }
        }

        public const string SelectProviderOrResourcePropertyName = "SelectProviderOrResource";
        /// <summary>
        /// Picker label text: "Select Provider" or "Select Resource" while nothing is chosen,
        /// otherwise the name of the matched provider or resource.
        /// </summary>
        public string SelectProviderOrResource
        {
            get
            {
                string pOrR = (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft) ? "Provider" : "Resource";
                if (this.SelectedProviderOrResource == null)
                {
                    return $"Select {pOrR}";
                }
                // This relies on SetSelectedProviderOrResource having matched the picker entry to
                // a provider or resource.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
                {
                    return SelectedProvider.Name;
                }
                else
                {
                    return SelectedResource.Name;
                }
            }
        }

        public const string IsCalendarSelectorVisiblePropertyName = "IsCalendarSelectorVisible";
        private bool isCalendarSelectorVisible = false;
        public bool IsCalendarSelectorVisible
        {
            get
            {
                return isCalendarSelectorVisible;
            }
            set
            {
                SetProperty(ref isCalendarSelectorVisible, value, IsCalendarSelectorVisiblePropertyName);
            }
        }

        public const string SelectedDatePropertyName = "SelectedDate";
        /// <summary>
        /// Every set of the date reloads the appointments for the current selection, so moving
        /// between days refreshes the slots without picking the provider again.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                SetProperty(ref selectedDate, value, SelectedDatePropertyName);
                // SelectedDateString is computed from SelectedDate, so its change has to be raised
                // by hand here.
                OnPropertyChanged(SelectedDateStringPropertyName);

                if (this._selectedProviderOrResource != null)
                {
                    SetSelectedProviderOrResource(_selectedProviderOrResource);
                }

            }
        }

        public const string SelectedDateStringPropertyName = "SelectedDateString";
        public string SelectedDateString
        {
            get
            {
                // Short weekday, short month name and day number without a leading zero, all
                // upper-cased for the header.
                return $"{SelectedDate:ddd MMM d}".ToUpper();
            }
        }

        /// <summary>
        /// Holds midnight of the current day at start; the day range built in
        /// LoadAppointmentsIntoModelAsync counts on the time part being midnight.
        /// </summary>
        private DateTime selectedDate = DateTime.Today;


        public const string IsAddAppointmentEnabledPropertyName = "IsAddAppointmentEnabled";
        private bool isAddAppointmentEnabled = false;
        /// <summary>
        /// Each set also updates the add button's background and text colors: the enabled pair has
        /// white text, and the disabled pair uses the same off values as the field defaults.
        /// </summary>
        public bool IsAddAppointmentEnabled
        {
            get
            {
                return isAddAppointmentEnabled;
            }
            set
            {
                SetProperty(ref isAddAppointmentEnabled, value, IsAddAppointmentEnabledPropertyName);
                if (value) { this.ImageButtonBackgroundColor = Color.FromRgb(60, 173, 253); this.ImageButtonTextColor = Color.FromRgb(255, 255, 255); }
                else { this.ImageButtonBackgroundColor = Color.FromRgb(197, 195, 195); this.ImageButtonTextColor = Color.FromRgb(172, 170, 170); }
            }
        }

        public const string ImageButtonBackgroundColorPropertyName = "ImageButtonBackgroundColor";
        private Color imageButtonBackgroundColor = Color.FromRgb(197, 195, 195);     // Off color
        public Color ImageButtonBackgroundColor
        {
            get
            {
                return imageButtonBackgroundColor;
            }
            set
            {
                SetProperty(ref imageButtonBackgroundColor, value, ImageButtonBackgroundColorPropertyName);
            }
        }

        public const string EditDeleteButtonBackgroundColorPropertyName = "EditDeleteButtonBackgroundColor";
        private Color editDeleteButtonBackgroundColor = Color.FromRgb(197, 195, 195);     // Off color
        public Color EditDeleteButtonBackgroundColor
        {
            get
            {
                return editDeleteButtonBackgroundColor;
            }
            set
            {
                SetProperty(ref editDeleteButtonBackgroundColor, value, EditDeleteButtonBackgroundColorPropertyName);
            }
        }

        public const string ImageButtonTextColorPropertyName = "ImageButtonTextColor";
        private Color imageButtonTextColor = Color.FromRgb(172, 170, 170);     // Gray-silver
        public Color ImageButtonTextColor
        {
            get
            {
                return imageButtonTextColor;
            }
            set
            {
                SetProperty(ref imageButtonTextColor, value, ImageButtonTextColorPropertyName);
            }
        }


        public const string EditDeleteButtonTextColorPropertyName = "EditDeleteButtonTextColor";
        private Color editDeleteButtonTextColor = Color.FromRgb(172, 170, 170);     // Gray-silver
        public Color EditDeleteButtonTextColor
        {
            get
            {
                return editDeleteButtonTextColor;
            }
            set
            {
                SetProperty(ref editDeleteButtonTextColor, value, EditDeleteButtonTextColorPropertyName);
            }
        }

        public const string IsEditAppointmentEnabledPropertyName = "IsEditAppointmentEnabled";
        private bool isEditAppointmentEnabled = false;
        /// <summary>
        /// Works like IsAddAppointmentEnabled but drives the edit and delete button colors.
        /// </summary>
        public bool IsEditAppointmentEnabled
        {
            get
            {
                return isEditAppointmentEnabled;
            }
            set
            {
                SetProperty(ref isEditAppointmentEnabled, value, IsEditAppointmentEnabledPropertyName);
                if (value) { this.EditDeleteButtonBackgroundColor = Color.FromRgb(60, 173, 253); this.EditDeleteButtonTextColor = Color.FromRgb(255, 255, 255); }
                else { this.EditDeleteButtonBackgroundColor = Color.FromRgb(197, 195, 195); this.EditDeleteButtonTextColor = Color.FromRgb(172, 170, 170); }
            }
        }

        private AppointmentInfo selectedAppointment;
        /// <summary>
        /// Hides the base member of the same name. Each set updates the buttons: no selection
        /// disables add and edit, a slot with no patient enables only add, and a slot with a
        /// patient enables both. For example, tapping an empty slot enables Add and leaves Edit and
        /// Delete grayed.
        /// </summary>
        public new AppointmentInfo SelectedAppointment
        {
            get
            {
                return selectedAppointment;
            }
            set
            {
                selectedAppointment = value;
                if (selectedAppointment == null)
                {
                    IsAddAppointmentEnabled = false;
                    IsEditAppointmentEnabled = false;
                }
                else
                {
                    if (selectedAppointment.Patient == null)
                    {
                        IsAddAppointmentEnabled = true;
                        IsEditAppointmentEnabled = false;
                    }
                    else
                    {
                        IsAddAppointmentEnabled = true;
                        IsEditAppointmentEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the BackToMainPageCommand command.
        /// </summary>
        public ICommand BackToMainPageCommand { get; protected set; }

        /// <summary>
        /// Handle the BackToMainPageCommand command.
        /// </summary>
        private async void OnBackToMainPageCommandExecuted()
        {
            // Subscriptions are removed before the page is popped so this instance no longer
            // reacts to calendar or appointment page messages.
            MessagingCenter.Unsubscribe<WeekDayPickerViewModel>(this, "IsCalendarSelectorVisibleChanged");
            MessagingCenter.Unsubscribe<AppointmentPageViewModel>(this, "AppointmentAddComplete");
            MessagingCenter.Unsubscribe<AppointmentPageViewModel>(this, "AppointmentAddCanceled");
            await XFApp.PopModalAsync();

            // Sent after the pop so listeners behind this page can reload their appointment list
            // and react to it closing.
            MessagingCenter.Send<BaseViewModel>(this, "RefreshAppointmentList");
            MessagingCenter.Send<BaseViewModel>(this, "AppointmentSlotsPageClosing");
        }

        /// <summary>
        /// Gets a value indicating if the BackToMainPageCommand command can be executed.
        /// </summary>
        /// <returns>True if the BackToMainPageCommand command can be executed.</returns>
        private bool CanExecuteBackToMainPageCommand()
        {
            return true;
        }

        private Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";

        public Command RefreshCommand
        {
            get
            {
                // Created on first access and cached, so bindings and the delete command share one
                // instance.
                return refreshCommand ?? (refreshCommand = new Command(ExecuteRefreshCommand()));
            }
        }

        private Action ExecuteRefreshCommand()
        {
            return async () =>
            {
                // Skips the run when another operation holds the busy flag or an add-triggered
                // reload is under way.
                if (IsViewModelBusy) { return; }
                if (this.IsAddAppointmentRefreshInProgress) { return; }
                IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                string curPGlobalId = null;
                if (this.SelectedProviderOrResource != null) { curPGlobalId = this.SelectedProviderOrResource.ID; }

                // Reloading the list re-selects the provider or resource saved under the "AS" key,
                // and that selection reloads the day's appointments through the
                // SelectedProviderOrResource setter.
                await LoadProvidersOrResources();

                // Released one "busy" state for the app, but waiting for all "busies" to go away before proceeding
                while (IsViewModelBusy) { await XFApp.PostContinuationAsync(); }
            };
        }

        private Command addAppointmentCommand;
        public const string AddAppointmentCommandPropertyName = "AddAppointmentCommand";
        public Command AddAppointmentCommand
        {
            get
            {
                return addAppointmentCommand ?? (addAppointmentCommand = new Command(ExecuteAddAppointmentCommand()));
            }
        }
        private Action ExecuteAddAppointmentCommand()
        {
            return async () =>
            {
                if (IsViewModelBusy) { return; }
                IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                // Length in minutes of a new appointment, taken from the selected resource or
                // provider default.
                int apptSize = 0;
                if (this.Sys == SystemEnum.LytecCloud)
                {
                    apptSize = SelectedResource.DefaultAppointmentLengthMinutes;
                }
                else
                {
                    apptSize = SelectedProvider.DefaultAppointmentLengthMinutes;
                }

                // The new appointment starts at the tapped slot and ends apptSize minutes later;
                // with a 15 minute default, a slot at 9:00 gives 9:00 to 9:15. Only one of
                // ResourceId and ProviderCode is filled, depending on Sys.
                AppointmentInfo newAppointment = new AppointmentInfo()
                {
                    StartDateTime = this.SelectedAppointment.StartDateTime,
                    EndDateTime = this.SelectedAppointment.StartDateTime.AddMinutes(apptSize),
                    ResourceId = (this.Sys == SystemEnum.LytecCloud) ? SelectedResource.Id : "",
                    ProviderCode = (this.Sys == SystemEnum.LytecCloud) ? "" : SelectedProvider.UserId
                };

                AppointmentPage apptPage = new AppointmentPage(newAppointment);

                // IsViewModelBusy stays set while the appointment page is open; the
                // AppointmentAddComplete or AppointmentAddCanceled handler clears it.
                await XFApp.PushModalAsync(apptPage);
            };
        }


        private Command editAppointmentCommand;
        public const string EditAppointmentCommandPropertyName = "EditAppointmentCommand";
        public Command EditAppointmentCommand
        {
            get
            {
                return editAppointmentCommand ?? (editAppointmentCommand = new Command(ExecuteEditAppointmentCommand()));
            }
        }
        private Action ExecuteEditAppointmentCommand()
        {
            return async () =>
            {
                if (IsViewModelBusy) { return; }
                // Edit is blocked below major version 24 for Medisoft and below 2020 for Lytec
                // Cloud, and the check runs before the busy flag is taken.
                if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major < 24)
                {
                    await MessageBoxAsync("Upgrade Required", "Edit is only available in Medisoft version 24 or higher.", "OK");
                    return;
                }
                else if (HomePageViewModel.Field_System == SystemEnum.LytecCloud && HomePageViewModel.Field_CoreVersion.Major < 2020)
                {
                    await MessageBoxAsync("Upgrade Required", "Edit is only available in Lytec version 2020 or higher.", "OK");
                    return;
                }

                IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                // The page receives a clone, so edits made there do not change the selected slot's
                // object.
                AppointmentInfo editAppt = this.SelectedAppointment.Clone();

                AppointmentPage apptPage = new AppointmentPage((AppointmentInfo)editAppt);

                await XFApp.PushModalAsync(apptPage);
            };

        }

        private Command deleteAppointmentCommand;
        public const string DeleteAppointmentCommandPropertyName = "DeleteAppointmentCommand";
        public Command DeleteAppointmentCommand
        {
            get
            {
                return deleteAppointmentCommand ?? (deleteAppointmentCommand = new Command(ExecuteDeleteAppointmentCommand()));
            }
        }
        private Action ExecuteDeleteAppointmentCommand()
        {
            return async () =>
            {
                if (IsViewModelBusy) { return; }
                // The same version gates as edit apply before any delete is attempted.
                if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major < 24)
                {
                    await MessageBoxAsync("Upgrade Required", "Delete is only available in Medisoft version 24 or higher.", "OK");
                    return;
                }
                else if (HomePageViewModel.Field_System == SystemEnum.LytecCloud && HomePageViewModel.Field_CoreVersion.Major < 2020)
                {
                    await MessageBoxAsync("Upgrade Required", "Delete is only available in Lytec version 2020 or higher.", "OK");
                    return;
                }

                // Repeating appointments are refused before the user is asked to confirm.
                if (this.SelectedAppointment.IsRepeating)
                {
                    AlertExceptionMessage = $"Repeat Appointments cannot be deleted from mobile.";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }

                // Prompt the user first
                if (await MessageBoxAsync("Confirm Delete", $"Delete Appointment for {SelectedAppointment.PatientName} on {SelectedAppointment.StartDateTime.ToLongDateString()} at {SelectedAppointment.StartDateTime.ToLongTimeString()}", "Yes", "No") == true)
                {
                    // Delete the appointment
                    DataServiceResult<string> result = await XFApp.dsProvider.DeleteAppointmentAsync(this.SelectedAppointment.Id);
                    // LOCKED and REPEATING errors show their message and return without
                    // refreshing; any other error shows the code and message and then falls
                    // through to the refresh below.
                    if (result.IsError == true)
                    {
                        // The service reports a lock held by another user with this error code.
                        if (result.ErrorCode == "LOCKED")
                        {
                            AlertExceptionMessage = "Appointment is currently locked by another user.  Try Again.";
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }
                        else if (result.ErrorCode == "REPEATING")
                        {
                            AlertExceptionMessage = $"Repeat Appointments cannot be deleted from mobile.";
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }
                        else
                        {
                            AlertExceptionMessage = $"Unable to Delete this Appointment.\r\n\r\n Error Code: {result.ErrorCode}\r\n Error Message: {result.ErrorMsg}";
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                        }

                        // Re-load the culprit appointment list
                        RefreshCommand.Execute(null);
                    }
                    else
                    {
                        // Force appointment list refresh
                        RefreshCommand.Execute(null);
                    }
                }
            };
        }

        /// <summary>
        /// Asks the data service to unlock the selected appointment; returns false after showing
        /// the error code and message, true otherwise.
        /// </summary>
        private async Task<bool> UnlockAppointment()
        {
            string apptId = this.SelectedAppointment.Id.ToString();
            DataServiceResult<String> result = await XFApp.dsProvider.UnlockAppointmentAsync(apptId);
            if (result.IsError == true)
            {
                AlertExceptionMessage = $"Error unlocking appointment\r\n\r\n Error Code: {result.ErrorCode}\r\n Error Message: {result.ErrorMsg}";
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads providers for Medisoft or resources for Lytec Cloud, rebuilds the picker, then
        /// restores a saved selection. The first load tries the "A" key and falls back to "AS";
        /// later loads use only "AS", which SetSelectedProviderOrResource writes on each selection.
        /// Any other system is treated as a lost connection. Each path ends with IsViewModelBusy
        /// cleared.
        /// </summary>
        private async Task LoadProvidersOrResources()
        {
            // Held for the whole load; the appointment load started by restoring the selection
            // sees it still set, yields once, and normally finds it cleared by the end of this
            // method.
            IsViewModelBusy = true;

            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
            {
                DataServiceResult<ProviderInfo[]> resultP = await XFApp.dsProvider.GetProvidersAsync();
                if (resultP.IsError == true)
                {
                    AlertExceptionMessage = $"Error loading provider list: {resultP.ErrorMsg}";
                    MessagingCenter.Send<AppointmentSlotsPageViewModel>(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }

                // Cleared only after a successful call, so a failed load keeps the previous list.
                AvailableProviders.Clear();
                foreach (ProviderInfo p in resultP.Object)
                {
                    AvailableProviders.Add(p);
                }

                // Load the picker list titles
                this.LoadProviderOrResourceList(AvailableProviders);
                // Raised by hand because ProviderOrResourceList is changed in place.
                this.OnPropertyChanged(nameof(ProviderOrResourceList));
                // Lets the picker take in the new items before an entry is selected from them.
                await XFApp.PostContinuationAsync();

                string startingPid = "";
                if (IsFirstTimeRefreshOfPicker == true)
                {
                    startingPid = GlobalSettings.Singleton.GetAppSetting<string>(GetSelectedProviderKeyBase() + "A", GlobalSettings.DefaultLastProviderSelectedValue);
                }
                // An empty string means nothing was saved, which moves the lookup on to the "AS"
                // key.
                if (startingPid == "")
                {
                    startingPid = GlobalSettings.Singleton.GetAppSetting<string>(GetSelectedProviderKeyBase() + "AS", GlobalSettings.DefaultLastProviderSelectedValue);
                }

                // A saved ID that matches no picker entry leaves the selection unchanged.
                if (startingPid != "")
                {
                    // Set the selected provider
                    foreach (var p in ProviderOrResourceList)
                    {
                        if (p.ID == startingPid)
                        {
                            // Setting this property starts the appointment load for the restored
                            // provider.
                            this.SelectedProviderOrResource = p;
                            break;
                        }
                    }
                }

                IsFirstTimeRefreshOfPicker = false;
                IsViewModelBusy = false;
            }
            else if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.LytecCloud)
            {
                DataServiceResult<ResourceInfo[]> resultR = await XFApp.dsProvider.GetResourcesAsync();
                if (resultR.IsError == true)
                {
                    AlertExceptionMessage = $"Error loading resource list: {resultR.ErrorMsg}";
                    MessagingCenter.Send<AppointmentSlotsPageViewModel>(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }

                // As for providers, the old list is dropped only after the call succeeds.
                AvailableResources.Clear();
                foreach (ResourceInfo r in resultR.Object)
                {
                    AvailableResources.Add(r);
                }

                // Load the picker list titles
                this.LoadProviderOrResourceList(AvailableResources);
                this.OnPropertyChanged(nameof(ProviderOrResourceList));
                await XFApp.PostContinuationAsync();

                // Same restore order as for providers: "A" on the first load, then "AS".
                string startingRid = "";
                if (IsFirstTimeRefreshOfPicker == true)
                {
                    startingRid = GlobalSettings.Singleton.GetAppSetting<string>(GetSelectedResourceKeyBase() + "A", GlobalSettings.DefaultLastResourceSelectedValue);
                }
                if (startingRid == "")
                {
                    startingRid = GlobalSettings.Singleton.GetAppSetting<string>(GetSelectedResourceKeyBase() + "AS", GlobalSettings.DefaultLastProviderSelectedValue);
                }

                if (startingRid != "")
                {
                    // Set the selected resource
                    foreach (var r in ProviderOrResourceList)
                    {
                        if (r.ID == startingRid)
                        {
                            // Setting this property starts the appointment load for the restored
                            // resource.
                            this.SelectedProviderOrResource = r;
                            break;
                        }
                    }
                }

                IsFirstTimeRefreshOfPicker = false;
                IsViewModelBusy = false;
            }
            else
            {
                AlertExceptionMessage = $"Apparent Loss of Connection.  Please Log In Again.";
                MessagingCenter.Send<AppointmentSlotsPageViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
            }
        }

        /// <summary>
        /// Builds picker entries from either list. The type test is made on the whole collection,
        /// so any sequence that is not of ResourceInfo is read as ProviderInfo. IDs are Resource.Id
        /// or Provider.UserId, the same fields SetSelectedProviderOrResource matches on.
        /// </summary>
        private void LoadProviderOrResourceList<T>(IEnumerable<T> info)
        {
            ProviderOrResourceList.Clear();
            foreach (T i in info)
            {
                if (info is IEnumerable<ResourceInfo>)
                {
                    ProviderOrResourceList.Add(new PickerOption()
                    {
                        ID = ((object)i as ResourceInfo).Id,
                        Description = ((object)i as ResourceInfo).Name,
                    });
                }
                else
                {
                    ProviderOrResourceList.Add(new PickerOption()
                    {
                        ID = ((object)i as ProviderInfo).UserId,
                        Description = ((object)i as ProviderInfo).Name,
                    });
                }
            }
        }

        /// <summary>
        /// Runs from the selection and date setters. A null selection clears the slots; otherwise
        /// the entry is matched by ID, its appointments are loaded, and its ID is saved under the
        /// "AS" key for the next load. An ID with no match does nothing.
        /// </summary>
        private async void SetSelectedProviderOrResource(PickerOption selectedPOrR)
        {
            if (selectedPOrR == null)
            {
                // Ensure the data is cleared
                this.Models.Clear();
                // Clearing the selected slot also disables the add, edit and delete buttons
                // through its setter.
                this.SelectedAppointment = null;
                this.OnPropertyChanged(nameof(Models));
                return;
            }

            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
            {
                var tempProvider = AvailableProviders.Where(p => p.UserId == selectedPOrR.ID).FirstOrDefault();
                if (tempProvider != null)
                {
                    this.SelectedProvider = tempProvider;
                    await LoadAppointmentsIntoModelAsync();

                    // Saved after the load is awaited, whether or not the load ran or succeeded.
                    GlobalSettings.Singleton.SaveAppSetting(GetSelectedProviderKeyBase() + "AS", tempProvider.UserId);
                }
            }
            else
            {
                var tempResource = AvailableResources.Where(r => r.Id == selectedPOrR.ID).FirstOrDefault();
                if (tempResource != null)
                {
                    this.SelectedResource = tempResource;

                    await LoadAppointmentsIntoModelAsync();

                    GlobalSettings.Singleton.SaveAppSetting(GetSelectedResourceKeyBase() + "AS", tempResource.Id);
                }
            }
        }

        /// <summary>
        /// Clears the slots, fetches the day's appointments for the selected provider or resource,
        /// and passes them to the day view. It gives up if IsViewModelBusy is still set after one
        /// yield, so the SelectedDate setter can do nothing while another operation runs.
        /// </summary>
        private async Task LoadAppointmentsIntoModelAsync()
        {
            // Check to see if we are already busy
            if (IsViewModelBusy) { await XFApp.PostContinuationAsync(); }
            // The single yield gives a caller that clears the flag right after setting the
            // selection, such as LoadProvidersOrResources, time to release it first.
            if (IsViewModelBusy) { return; }

            IsViewModelBusy = true;

            // Ensure the data is cleared
            this.Models.Clear();
            // Setting this to null also disables the add, edit and delete buttons.
            this.SelectedAppointment = null;
            this.OnPropertyChanged(nameof(Models));

            // The range covers the whole selected day: midnight to one second before the next
            // midnight, so a day starting at 00:00:00 ends at 23:59:59. Kind is set to Unspecified
            // on both ends.
            DateTime startTime = DateTime.SpecifyKind(SelectedDate.Date, DateTimeKind.Unspecified);
            DateTime endTime = DateTime.SpecifyKind(SelectedDate.AddDays(1).AddSeconds(-1), DateTimeKind.Unspecified);

            // Each filter gives at most the selected ID, matched against the loaded list. For
            // Medisoft, AvailableResources is empty, so the resource list is empty and its filter,
            // which reads SelectedResource, never runs; for Lytec Cloud the provider side works
            // the same way.
            var result = await XFApp.dsProvider.GetAppointmentsAsync(
                AvailableProviders.Where(p => p.UserId == SelectedProvider.UserId)
                    .Select(p2 => p2.UserId).ToList(),
                AvailableResources.Where(r => r.Id == SelectedResource.Id)
                    .Select(r2 => r2.Id).ToList(),
                startTime, endTime);

            // On error the slots stay empty and only the message text is shown.
            if (result.IsError == true)
            {
                AlertExceptionMessage = result.ErrorMsg;
                MessagingCenter.Send<AppointmentSlotsPageViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return;
            }

            var thisList = result.Object;

            foreach (AppointmentInfo appt in thisList)
            {
                this.Models.Add(appt);
            }
            // The day view is refreshed after Models holds the whole result.
            LoadAppointmentsIntoView();

            // Re-enable (release one "busy" state the app is allowed to have)
            IsViewModelBusy = false;
            this.OnPropertyChanged(nameof(Models));

            // Call this now if anything is depending on the loading of data,
            // because the binding engine won't be able to determine when we
            // are really done when we have these custom blocks.
            MessagingCenter.Send<BaseViewModel>(this, "Models Loaded");
        }

        /// <summary>
        /// Copies the selection and date into OneDayViewModel, then asks it to lay out the day from
        /// this view model's Models.
        /// </summary>
        private void LoadAppointmentsIntoView()
        {
            // Pass in the appointments to the Day view layout class to be processed, or empty list of not available
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
            {
                if (SelectedProvider != null)
                {
                    this.OneDayViewModel.ThisProviderUserId = SelectedProvider.UserId;
                    this.OneDayViewModel.ThisProviderName = SelectedProvider.Name;
                    this.OneDayViewModel.ThisDate = SelectedDate;
                }
                else
                {
                    // A fixed marker ID goes in place of a real one when no provider is selected;
                    // the name and date keep their previous values.
                    this.OneDayViewModel.ThisProviderUserId = "$@$";
                }
            }
            else
            {
                if (SelectedResource != null)
                {
                    // The resource ID is stored as a string in the same field used for provider
                    // user IDs.
                    this.OneDayViewModel.ThisProviderUserId = SelectedResource.Id.ToString();
                    this.OneDayViewModel.ThisProviderName = SelectedResource.Name;
                    this.OneDayViewModel.ThisDate = SelectedDate;
                }
                else
                {
                    this.OneDayViewModel.ThisProviderUserId = "$@$";
                }
            }

            // Even if there are no appointments, pass in a list so it can draw a blank page
            this.OneDayViewModel.LoadDayData(this, SelectedDate);
        }

        /// <summary>
        /// Get the common base key name for the selected provider setting
        /// </summary>
        /// <returns></returns>
        private string GetSelectedProviderKeyBase()
        {
            // Key prefix made of the setting name and the current API key, so saved selections are
            // kept per data service account; callers add "A" or "AS".
            return $"{GlobalSettings.LastProviderSelectedKeyName}.{XFApp.dsProvider.GetApiKey()}.";
        }

        /// <summary>
        /// Get the common base key name for the selected resource setting
        /// </summary>
        /// <returns></returns>
        private string GetSelectedResourceKeyBase()
        {
            // Same layout as the provider prefix, built on the resource setting name.
            return $"{GlobalSettings.LastResourceSelectedKeyName}.{XFApp.dsProvider.GetApiKey()}.";
        }

        /// <summary>
        /// Set only while the AppointmentAddComplete handler reloads the day, so the refresh
        /// command returns at once during that time.
        /// </summary>
        private bool IsAddAppointmentRefreshInProgress = false;

    }
}
