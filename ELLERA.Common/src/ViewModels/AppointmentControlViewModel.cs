/*
 * Drives a one-day appointment view. It keeps a selected date and a selected list of providers
 * (dental) or resources (medical), fetches that day's appointments for the whole list into Models,
 * and hands one chosen carousel entry to OneDayViewModel. The date arrows, the carousel arrows and
 * the Process methods change the selection and then call LoadAppointmentsIntoModelAsync, which
 * fetches and then calls LoadAppointmentsIntoView. MessagingCenter connects it to the rest of the
 * app: it reacts to login, logout, refresh and popup-loaded messages, and it announces visibility
 * and selection changes. The selection and carousel position are saved to app settings under keys
 * scoped by the data provider's API key, and they are restored when the popup lists report their
 * items.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using System.Threading.Tasks;
using System.Collections.Generic;
using ELLERA.Common.Helpers;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Models holds the appointments fetched for SelectedDate. Most members check
    /// HomePageViewModel.LoggedInUserContext.System to decide whether the provider side or the
    /// resource side applies.
    /// </summary>
    internal class AppointmentControlViewModel : BaseViewModel<AppointmentInfo>
    {

        // this private variable is not directly exposed so it can be set without affecting the PropertyChanged event 
        DateTime currentMonth;
        /// <summary>
        /// Set when a load is requested while IsViewModelBusy is true.
        /// LoadAppointmentsIntoModelAsync checks it after finishing and runs once more, so a
        /// request made during a fetch is not dropped.
        /// </summary>
        bool reloadPending;
        /// <summary>
        /// LoadAppointmentsIntoView fills in its chosen id, name and date and then calls its
        /// LoadDayData with this view model.
        /// </summary>
        public DayViewModel OneDayViewModel;

        #region Public Properties
        private AppointmentInfo selectedAppointment;
        /// <summary>
        /// Sets and gets the SelectedAppointment property.
        /// </summary>
        public AppointmentInfo SelectedAppointment
        {
            get
            {
                return selectedAppointment;
            }
            set
            {
                // No PropertyChanged is raised here. The ClearSelectedPatient message goes out on
                // every set, null included, while SelectedAppointmentChanged goes out only for a
                // non-null value.
                selectedAppointment = value;

                ClearSelectedPatientFields();

                if (selectedAppointment != null)
                    Xamarin.Forms.MessagingCenter.Send((BaseViewModel)this, "SelectedAppointmentChanged");
            }
        }

        DateTime selectedDate;
        /// <summary>
        /// The property name for the SelectedDate property.
        /// </summary>
        public const string SelectedDatePropertyName = "SelectedDate";

        /// <summary>
        /// Sets and gets the SelectedDate property.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                // SelectedDateOrRange is also raised because that text is computed from
                // SelectedDate and has no setter of its own.
                SetProperty(ref selectedDate, value, SelectedDatePropertyName);
                OnPropertyChanged(SelectedDateOrRangePropertyName);
            }
        }

        /// <summary>
        /// The property name for the SelectedDateOrRange property.
        /// </summary>
        public const string SelectedDateOrRangePropertyName = "SelectedDateOrRange";

        /// <summary>
        /// Sets and gets the SelectedDateOrRange property.
        /// </summary>
        public string SelectedDateOrRange
        {
            get
            {
                // Takes the current culture's long date string and removes the day name followed
                // by a comma and space. In a culture whose long date format has no such prefix,
                // the string comes back unchanged.
                return SelectedDate.ToLongDateString().Replace(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(SelectedDate.DayOfWeek) + ", ", "");
            }
        }

        private DateTime startMonthDate;
        /// <summary>
        /// The property name for the StartMonthDate property.
        /// </summary>
        public const string StartMonthDatePropertyName = "StartMonthDate";

        /// <summary>
        /// Sets and gets the StartMonthDate property.
        /// </summary>
        public DateTime StartMonthDate
        {
            get
            {
                return startMonthDate;
            }
            set
            {
                SetProperty(ref startMonthDate, value, StartMonthDatePropertyName);
            }
        }

        private DateTime endMonthDate;
        /// <summary>
        /// The property name for the EndMonthDate property.
        /// </summary>
        public const string EndMonthDatePropertyName = "EndMonthDate";

        /// <summary>
        /// Sets and gets the EndMonthDate property.
        /// </summary>
        public DateTime EndMonthDate
        {
            get
            {
                return endMonthDate;
            }
            set
            {
                SetProperty(ref endMonthDate, value, EndMonthDatePropertyName);
            }
        }

        bool isProviderListVisible;
        /// <summary>
        /// The property name for the IsProviderListVisible property.
        /// </summary>
        public const string IsProviderListVisiblePropertyName = "IsProviderListVisible";

        /// <summary>
        /// Sets and gets the IsProviderListVisible property.
        /// </summary>
        public bool IsProviderListVisible
        {
            get
            {
                return isProviderListVisible;
            }
            set
            {
                SetProperty(ref isProviderListVisible, value, IsProviderListVisiblePropertyName);
                // The new bool travels as the message argument, and it is sent on every set, even
                // when the value did not change.
                Xamarin.Forms.MessagingCenter.Send((BaseViewModel)this, "IsProviderListVisibleChanged", value);
            }
        }

        bool isResourceListVisible;
        /// <summary>
        /// The property name for the IsResourceListVisible property.
        /// </summary>
        public const string IsResourceListVisiblePropertyName = "IsResourceListVisible";

        /// <summary>
        /// Sets and gets the IsResourceListVisible property.
        /// </summary>
        public bool IsResourceListVisible
        {
            get
            {
                return isResourceListVisible;
            }
            set
            {
                SetProperty(ref isResourceListVisible, value, IsResourceListVisiblePropertyName);
                Xamarin.Forms.MessagingCenter.Send((BaseViewModel)this, "IsResourceListVisibleChanged", value);
            }
        }

        /// <summary>
        /// Replaced by the popup's own AvailableItems collection in the PopupItems Loaded handler.
        /// Apart from Logout clearing it, only its Count is read here, to gate persisting in the
        /// SelectedProviderOrResource getter.
        /// </summary>
        ObservableCollection<ProviderInfo> AvailableProviders;

        ObservableCollection<ProviderInfo> selectedProviders;
        /// <summary>
        /// The property name for the SelectedProviders property.
        /// </summary>
        public const string SelectedProvidersPropertyName = "SelectedProviders";

        /// <summary>
        /// Sets and gets the SelectedProviders property.
        /// </summary>
        public ObservableCollection<ProviderInfo> SelectedProviders
        {
            get
            {
                return selectedProviders;
            }
            set
            {
                SetProperty(ref selectedProviders, value, SelectedProvidersPropertyName);
            }
        }

        ObservableCollection<ResourceInfo> AvailableResources;

        ObservableCollection<ResourceInfo> selectedResources;
        /// <summary>
        /// The property name for the SelectedResources property.
        /// </summary>
        public const string SelectedResourcesPropertyName = "SelectedResources";

        /// <summary>
        /// Sets and gets the SelectedResources property.
        /// </summary>
        public ObservableCollection<ResourceInfo> SelectedResources
        {
            get
            {
                return selectedResources;
            }
            set
            {
                SetProperty(ref selectedResources, value, SelectedResourcesPropertyName);
            }
        }

        bool isCalendarSelectorVisible;
        /// <summary>
        /// The property name for the IsCalendarSelectorVisible property.
        /// </summary>
        public const string IsCalendarSelectorVisiblePropertyName = "IsCalendarSelectorVisible";

        /// <summary>
        /// Sets and gets the IsCalendarSelectorVisible property.
        /// </summary>
        public bool IsCalendarSelectorVisible
        {
            get
            {
                return isCalendarSelectorVisible;
            }
            set
            {
                SetProperty(ref isCalendarSelectorVisible, value, IsCalendarSelectorVisiblePropertyName);
                // Sent with AppointmentControlViewModel as the sender type, unlike the
                // BaseViewModel casts elsewhere. MessagingCenter matches subscribers by sender
                // type, so a subscriber must register for this class to receive it.
                Xamarin.Forms.MessagingCenter.Send(this, "IsCalendarSelectorVisibleChanged");
            }
        }

        /// <summary>
        /// The property name for the SelectedProviderOrResource property.
        /// </summary>
        public const string SelectedProviderOrResourcePropertyName = "SelectedProviderOrResource";
        /// <summary>
        /// Picker label with no backing field. It is recomputed only when code raises
        /// SelectedProviderOrResourcePropertyName, and each read also updates
        /// IsProviderCarouselActive.
        /// </summary>
        public string SelectedProviderOrResource
        {
            get
            {
                // Reading the label has a side effect. Once either available list has items, every
                // read saves the selection and carousel position to app settings, and no alert is
                // shown if that fails.
                if (AvailableProviders.Count > 0 || AvailableResources.Count > 0)
                    PersistListSelections(false);

                // The label uses Provider on dental systems and Resource on any other system.
                string type = HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental ? "Provider" : "Resource";
                // && binds tighter than ||, so this is true when the list belonging to the current
                // system is non-empty.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental && SelectedProviders.Count > 0 || HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medical && SelectedResources.Count > 0)
                {
                    // The carousel arrows are active only with two or more selected entries.
                    // Exactly one entry turns them off.
                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental && SelectedProviders.Count == 1 || HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medical && SelectedResources.Count == 1)
                        IsProviderCarouselActive = false;
                    else
                        IsProviderCarouselActive = true;

                    // -1 means no single entry is chosen, so the plural heading is returned, for
                    // example "Selected Providers".
                    if (SelectedPopupIndex < 0)
                        return $"Selected {type}s";

                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                        return SelectedProviders[SelectedPopupIndex].Name;
                    else
                        return SelectedResources[SelectedPopupIndex].Name;
                }
                else
                {
                    IsProviderCarouselActive = false;
                    // Nothing is selected for the current system, so on a medical system this
                    // reads "Select Resource".
                    return $"Select {type}";
                }
            }
        }

        /// <summary>
        /// -1 means no single entry is chosen. Otherwise it is an index into SelectedProviders or
        /// SelectedResources, whichever the current system uses.
        /// </summary>
        int selectedPopupIndex = -1;
        /// <summary>
        /// The property name for the SelectedPopupIndex property.
        /// </summary>
        public const string SelectedPopupIndexPropertyName = "SelectedPopupIndex";

        /// <summary>
        /// Sets and gets the SelectedPopupIndex property.
        /// </summary>
        public int SelectedPopupIndex
        {
            get
            {
                return selectedPopupIndex;
            }
            set
            {
                SetProperty(ref selectedPopupIndex, value, SelectedPopupIndexPropertyName);
                // Sent on every set, whether or not SetProperty found a change, with
                // AppointmentControlViewModel as the sender type.
                Xamarin.Forms.MessagingCenter.Send(this, "SelectedProviderResourceIndexChanged");
            }
        }

        Command selectDateCommand;
        /// <summary>
        /// The property name for the SelectDateCommand property.
        /// </summary>
        public const string SelectDateCommandPropertyName = "SelectDateCommand";
        public Command SelectDateCommand
        {
            get
            {
                // Created on first read and cached, so every later read returns the same Command
                // instance. The other commands below follow the same pattern.
                return selectDateCommand ??
                    (selectDateCommand = new Command(ExecuteSelectDateCommand()));
            }
        }

        /// <summary>
        /// Execution method for the SelectDate command.
        /// </summary>
        protected Action ExecuteSelectDateCommand()
        {
            return () =>
            {
                // Only opens the calendar selector. The date itself is changed elsewhere, through
                // ProcessSelectedDateAsync.
                IsCalendarSelectorVisible = true;
            };
        }

        /// <summary>
        /// The property name for the LeftDateSelectedCommand property.
        /// </summary>
        public const string LeftDateSelectedCommandPropertyName = "LeftDateSelectedCommand";
        
        Command leftDateSelectedCommand;
        public Command LeftDateSelectedCommand
        {
            get
            {
                return leftDateSelectedCommand ??
                    (leftDateSelectedCommand = new Command(ExecuteLeftDateSelectedCommand()));
            }
        }

        /// <summary>
        /// Execution method for the LeftDateSelected command.
        /// </summary>
        private Action ExecuteLeftDateSelectedCommand()
        {
            // The async lambda becomes an async void Action inside Command, so running the command
            // does not wait for the reload to finish.
            return async () =>
            {
                // Steps back one calendar day. The SelectedDate setter raises both date
                // notifications before the fetch starts, so the header changes even if the load is
                // queued behind the busy flag.
                SelectedDate = SelectedDate.AddDays(-1.0);
                await LoadAppointmentsIntoModelAsync();
            };
        }

        /// <summary>
        /// The property name for the RightDateSelectedCommand property.
        /// </summary>
        public const string RightDateSelectedCommandPropertyName = "RightDateSelectedCommand";

        Command rightDateSelectedCommand;
        public Command RightDateSelectedCommand
        {
            get
            {
                return rightDateSelectedCommand ??
                    (rightDateSelectedCommand = new Command(ExecuteRightDateSelectedCommand()));
            }
        }

        /// <summary>
        /// Execution method for the RightDateSelected command.
        /// </summary>
        private Action ExecuteRightDateSelectedCommand()
        {
            return async () =>
            {
                // One day forward. AddDays rolls across month and year ends, so the last day of a
                // month moves to the first day of the next.
                SelectedDate = SelectedDate.AddDays(1.0);
                await LoadAppointmentsIntoModelAsync();
            };
        }


        public static string IsProviderCarouselActivePropertyName = "IsProviderCarouselActive";

        bool isProviderCarouselActive;
        /// <summary>
        /// Sets and gets the IsProviderCarouselActive property.
        /// </summary>
        public bool IsProviderCarouselActive
        {
            get
            {
                return isProviderCarouselActive;
            }
            set
            {
                SetProperty(ref isProviderCarouselActive, value, IsProviderCarouselActivePropertyName);
            }
        }

        /// <summary>
        /// The property name for the SelectProviderOrResourceCommand property.
        /// </summary>
        public const string SelectProviderOrResourceCommandPropertyName = "SelectProviderOrResourceCommand";

        Command selectProviderOrResourceCommand;
        public Command SelectProviderOrResourceCommand
        {
            get
            {
                return selectProviderOrResourceCommand ??
                    (selectProviderOrResourceCommand = new Command(ExecuteSelectProviderOrResourceCommand()));
            }
        }

        /// <summary>
        /// Execution method for the SelectProviderOrResourceCommand.
        /// </summary>
        protected Action ExecuteSelectProviderOrResourceCommand()
        {
            return () =>
            {
                // Dental opens the provider list and any other system opens the resource list.
                // Each setter also broadcasts its own visibility message.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                    IsProviderListVisible = true;
                else
                    IsResourceListVisible = true;
            };
        }


        /// <summary>
        /// The property name for the LeftProviderSelectedCommand property.
        /// </summary>
        public const string LeftProviderSelectedCommandPropertyName = "LeftProviderSelectedCommand";

        Command leftProviderSelectedCommand;
        public Command LeftProviderSelectedCommand
        {
            get
            {
                return leftProviderSelectedCommand ??
                    (leftProviderSelectedCommand = new Command(ExecuteLeftProviderSelectedCommand()));
            }
        }

        /// <summary>
        /// Execution method for the LeftProviderSelectedCommand .
        /// </summary>
        private Action ExecuteLeftProviderSelectedCommand()
        {
            return () =>
            {
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                {
                    // The index can step down to -1 but no lower. From 0 it moves to -1, the
                    // no-single-entry state, and from -1 nothing happens.
                    if (SelectedProviders.Count > 0 && SelectedPopupIndex > -1)
                    {
                        SelectedPopupIndex--;
                        // Only rebuilds the day view from the appointments already in Models. The
                        // fetch requested every selected id, so moving through the carousel needs
                        // no new request.
                        LoadAppointmentsIntoView();
                        // Raised after the index change so the label reads the new
                        // SelectedPopupIndex.
                        OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                    }
                }
                else
                {
                    if (SelectedResources.Count > 0 && SelectedPopupIndex > -1)
                    {
                        SelectedPopupIndex--;
                        LoadAppointmentsIntoView();
                        OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                    }
                }
            };
        }

        /// <summary>
        /// The property name for the RightProviderSelectedCommand property.
        /// </summary>
        public const string RightProviderSelectedCommandPropertyName = "RightProviderSelectedCommand";

        Command rightProviderSelectedCommand;
        public Command RightProviderSelectedCommand
        {
            get
            {
                return rightProviderSelectedCommand ??
                    (rightProviderSelectedCommand = new Command(ExecuteRightProviderSelectedCommand()));
            }
        }

        /// <summary>
        /// Execution method for the RightProviderSelectedCommand.
        /// </summary>
        private Action ExecuteRightProviderSelectedCommand()
        {
            return () =>
            {
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                {
                    // The index steps up to Count - 1. With three entries it runs -1, 0, 1, 2 and
                    // stops at 2.
                    if (SelectedProviders.Count > 0 && SelectedPopupIndex < SelectedProviders.Count - 1)
                    {
                        SelectedPopupIndex++;
                        LoadAppointmentsIntoView();
                        OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                    }
                }
                else
                {
                    if (SelectedResources.Count > 0 && SelectedPopupIndex < SelectedResources.Count - 1)
                    {
                        SelectedPopupIndex++;
                        LoadAppointmentsIntoView();
                        OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                    }
                }
            };
        }

        /// <summary>
        /// The property name for the IsCollapseVisible property.
        /// </summary>
        public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";

        /// <summary>
        /// Starts as true. ExpandCommand and CollapseCommand set it directly and nothing else here
        /// changes it.
        /// </summary>
        bool isCollapseVisible = true;
        /// <summary>
        /// Sets and gets the IsCollapseVisible property.
        /// </summary>
        public bool IsCollapseVisible
        {
            get
            {
                return isCollapseVisible;
            }
            set
            {
                SetProperty(ref isCollapseVisible, value, IsCollapseVisiblePropertyName);
            }
        }


        /// <summary>
        /// The property name for the ExpandCommand property.
        /// </summary>
        public const string ExpandCommandPropertyName = "ExpandCommand";
        
        Command expandCommand;
        public Command ExpandCommand
        {
            get
            {
                return expandCommand ??
                    (expandCommand = new Command(ExecuteExpandCommand()));
            }
        }

        /// <summary>
        /// Execution method for the Expand command.
        /// </summary>
        private Action ExecuteExpandCommand()
        {
            return () =>
            {
                IsCollapseVisible = true;
            };
        }

        /// <summary>
        /// The property name for the CollapseCommand property.
        /// </summary>
        public const string CollapseCommandPropertyName = "CollapseCommand";

        Command collapseCommand;
        public Command CollapseCommand
        {
            get
            {
                return collapseCommand ??
                    (collapseCommand = new Command(ExecuteCollapseCommand()));
            }
        }

        /// <summary>
        /// Execution method for the Collapse command.
        /// </summary>
        private Action ExecuteCollapseCommand()
        {
            return () =>
            {
                IsCollapseVisible = false;
            };
        }

        #endregion    // Public Properties

        #region Constructor

        /// <summary>
        /// AppointmentControlViewModel initialization.
        /// </summary>
        public AppointmentControlViewModel()
        {
            // currentMonth becomes the first day of the current month. It is written as a field,
            // so no change notification is raised.
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            this.currentMonth = new DateTime(year, month, 1);

            this.OneDayViewModel = new DayViewModel();

            // The fields are written directly rather than through the setters, so construction
            // raises no PropertyChanged and sends no setter messages.
            this.selectedDate = DateTime.Today;
            this.startMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The month range runs from day 1 of this month to day 1 of the next. AddMonths rolls
            // a December start into January of the following year.
            this.endMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);

            this.AvailableProviders = new ObservableCollection<ProviderInfo>();
            this.selectedProviders = new ObservableCollection<ProviderInfo>();

            this.AvailableResources = new ObservableCollection<ResourceInfo>();
            this.selectedResources = new ObservableCollection<ResourceInfo>();

            this.selectedPopupIndex = -1;

            // Sends ClearSelectedPatient once at construction, just as the SelectedAppointment
            // setter does on each set.
            ClearSelectedPatientFields();

            // Resets the appointment, the popups, both selected lists, the date and the carousel
            // index for the newly logged-in user. It starts no fetch itself; fetching happens in
            // the PopupItems Loaded handlers.
            MessagingCenter.Subscribe((BaseViewModel)this, "LoginComplete", async (BaseViewModel o) =>
            {
                // These things are meant to occur after a successful login which bypassed the login page
                // And after a user redirect when the user was already logged in

                this.SelectedAppointment = null;
                this.IsCalendarSelectorVisible = false;
                this.IsProviderListVisible = false;
                this.IsResourceListVisible = false;

                // The PopupItems Loaded handlers add restored entries without clearing these lists
                // first, so this is where they are emptied between sessions.
                this.SelectedProviders.Clear();
                this.SelectedResources.Clear();
                this.SelectedDate = DateTime.Today;
                this.SelectedPopupIndex = -1;
                // Raised explicitly because the label has no setter. Reading it also recomputes
                // IsProviderCarouselActive.
                OnPropertyChanged(SelectedProviderOrResourcePropertyName);

                ClearSelectedPatientFields();
            });


            MessagingCenter.Subscribe((BaseViewModel)this, "RefreshAppointmentList", async (BaseViewModel o1) =>
            {
                // Goes through the same busy guard, so a refresh during a running fetch is queued
                // rather than run in parallel.
                await LoadAppointmentsIntoModelAsync();
            });

            MessagingCenter.Subscribe((BaseViewModel)this, "Logout", (BaseViewModel o1) =>
            {
                // If they are logged in, persist last provider/resource selections and selected index
                PersistListSelections(true);

                this.AvailableResources.Clear();
                this.AvailableProviders.Clear();
                this.Models.Clear();
                OnPropertyChanged("Models");
                this.OneDayViewModel.ThisDaysAppointments.Clear();
            });


            // This handler and the resource one below use the same message name. MessagingCenter
            // tells them apart by the sender's generic type argument.
            MessagingCenter.Subscribe<PopupListViewModel<ProviderInfo>>(this, "PopupItems Loaded", async (PopupListViewModel<ProviderInfo> o2) =>
            {
                // Make sure it's a dental appointment list (this gets called for medical too)
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                {
                    // Keeps the popup's collection itself, not a copy, so the items marked
                    // IsSelected below are the popup's own objects.
                    AvailableProviders = o2.AvailableItems;

                    // Restoring walks the saved keys base+0, base+1 and so on until a value is
                    // empty. Saved ids under keys 0, 1 and 2 followed by an empty key 3 give three
                    // lookups.
                    SelectedPopupIndex = -1;
                    int i = 0;
                    string lastProvider = GlobalSettings.Singleton.GetAppSetting(GetSelectedProviderKeyBase() + i, GlobalSettings.DefaultLastProviderSelectedValue);
                    // The "A" key holds the id that was under the carousel when the selection was
                    // saved. An empty value matches no id, so the index stays -1.
                    string lastIndex = GlobalSettings.Singleton.GetAppSetting(GetSelectedProviderKeyBase() + "A", GlobalSettings.DefaultLastProviderSelectedValue);
                    if (!string.IsNullOrEmpty(lastProvider))
                    {
                        while (!string.IsNullOrEmpty(lastProvider))
                        {
                            // Each saved id is matched against the available items by UserId. An
                            // id with no match is skipped, so the restored list can be shorter
                            // than the saved one.
                            foreach (ProviderInfo available in o2.AvailableItems)
                            {
                                if (available.UserId == lastProvider)
                                {   // start in selected state; if nothing is selected it will default to first selected or all if none selected
                                    available.IsSelected = true;
                                    // Entries are appended to whatever SelectedProviders already
                                    // holds. The highlight index is this entry's position in that
                                    // list, not its saved key number, so it stays correct when
                                    // earlier ids were skipped.
                                    SelectedProviders.Add(available);

                                    // this is last so we can highlight the proper carousel item
                                    if (lastProvider == lastIndex)
                                        SelectedPopupIndex = SelectedProviders.Count - 1;

                                    break;
                                }
                            }
                            i++;
                            lastProvider = GlobalSettings.Singleton.GetAppSetting(GetSelectedProviderKeyBase() + i, GlobalSettings.DefaultLastProviderSelectedValue);
                        }
                    }

                    // Announced before fetching. After the fetch the popup is told its load
                    // finished and the label is refreshed, and that read also saves the restored
                    // selection through the getter.
                    MessagingCenter.Send(this, "SelectedProvidersChanged");
                    await LoadAppointmentsIntoModelAsync();

                    MessagingCenter.Send(o2, "PopupItems Load Completed");
                    OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                }
            });

            MessagingCenter.Subscribe<PopupListViewModel<ResourceInfo>>(this, "PopupItems Loaded", async (PopupListViewModel<ResourceInfo> o2) =>
            {
                // Make sure it's a medical appointment list (this gets called for dental too)
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medical)
                {
                    // Mirrors the provider handler, but matches saved ids against ResourceInfo.Id
                    // and uses the resource key base.
                    AvailableResources = o2.AvailableItems;

                    SelectedPopupIndex = -1;
                    int i = 0;
                    string lastResource = GlobalSettings.Singleton.GetAppSetting(GetSelectedResourceKeyBase() + i, GlobalSettings.DefaultLastResourceSelectedValue);
                    string lastIndex = GlobalSettings.Singleton.GetAppSetting(GetSelectedResourceKeyBase() + "A", GlobalSettings.DefaultLastResourceSelectedValue);
                    if (!string.IsNullOrEmpty(lastResource))
                    {
                        while (!string.IsNullOrEmpty(lastResource))
                        {
                            foreach (ResourceInfo available in o2.AvailableItems)
                            {
                                if (available.Id == lastResource)
                                {
                                    available.IsSelected = true;
                                    SelectedResources.Add(available);

                                    // this is last so we can highlight the proper carousel item
                                    if (lastResource == lastIndex)
                                        SelectedPopupIndex = SelectedResources.Count - 1;

                                    break;
                                }
                            }
                            i++;
                            lastResource = GlobalSettings.Singleton.GetAppSetting(GetSelectedResourceKeyBase() + i, GlobalSettings.DefaultLastResourceSelectedValue);
                        }
                    }

                    // Same ordering as the provider side: first the selection message, then the
                    // fetch, then the completion message back to the popup, then the label
                    // refresh.
                    MessagingCenter.Send(this, "SelectedResourcesChanged");
                    await LoadAppointmentsIntoModelAsync();

                    MessagingCenter.Send(o2, "PopupItems Load Completed");
                    OnPropertyChanged(SelectedProviderOrResourcePropertyName);
                }
            });

            MessagingCenter.Subscribe((BaseViewModel)this, "PersistListSelections", (BaseViewModel o1) =>
            {
                // Lets other code request a save. Failures on this path are swallowed without an
                // alert.
                PersistListSelections(false);
            });
        }

        private void ClearSelectedPatientFields()
        {
            // Sent with BaseViewModel<AppointmentInfo> as the sender type, so only subscribers
            // registered for that type receive it.
            MessagingCenter.Send((BaseViewModel<AppointmentInfo>)this, "ClearSelectedPatient");
        }

        private string GetSelectedProviderKeyBase()
        {
            // Builds a key of the form name.apiKey. ; callers append a list index or "A".
            // Providers and resources use different setting names, so their lists never share
            // keys.
            return $"{GlobalSettings.LastProviderSelectedKeyName}.{XFApp.dsProvider.GetApiKey()}.";
        }
        private string GetSelectedResourceKeyBase()
        {
            return $"{GlobalSettings.LastResourceSelectedKeyName}.{XFApp.dsProvider.GetApiKey()}.";
        }

        /// <summary>
        /// Writes the current system's selection as a list of ids ending in an empty entry, plus
        /// the carousel entry under "A". displayExceptionMessage is true only on the Logout path.
        /// </summary>
        private void PersistListSelections(bool displayExceptionMessage)
        {

            // Persist last provider selection and selected index
            try
            {
                string lastSelectedProviderKeyBase = GetSelectedProviderKeyBase();

                string lastSelectedResourceKeyBase = GetSelectedResourceKeyBase();

                // If both lists are empty, the else branch erases key 0 and key A. If only the
                // other system's list has entries, neither branch writes anything.
                if (SelectedProviders.Count > 0 || SelectedResources.Count > 0)
                {      // selected providers can't be bultin - it doesn't matter - it will default to available if some are available

                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                    {
                        if (SelectedProviders.Count > 0)
                        {
                            int i = 0;
                            foreach (ProviderInfo provider in SelectedProviders)
                            {
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + i, provider.UserId);
                                i++;
                            }
                            // Two providers write their UserIds under keys 0 and 1 and an empty
                            // value under key 2. Keys 3 and higher keep older values, but the
                            // reader stops at the first empty one.
                            GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + i, "");   // terminates list

                            // With -1 an empty "A" is stored, which never equals a non-empty saved
                            // id, so nothing is highlighted after restoring.
                            if (SelectedPopupIndex > -1)
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + "A", SelectedProviders[SelectedPopupIndex].UserId);
                            else
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + "A", "");
                        }
                    }
                    else if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medical)  // medical
                    {
                        if (SelectedResources.Count > 0)
                        {
                            int i = 0;
                            foreach (ResourceInfo resource in SelectedResources)
                            {   // keep separate indexes because, if resource selection changes, the provider would have the same indexes
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + i, resource.Id);
                                i++;
                            }
                            GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + i, "");   // terminates list

                            if (SelectedPopupIndex > -1)
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + "A", SelectedResources[SelectedPopupIndex].Id);
                            else
                                GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + "A", "");
                        }
                    }
                }
                else
                {   // erase everything so it will select defaults

                    // Emptying key 0 is enough to end the list, because the reader stops at the
                    // first empty value.
                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
                    {
                        GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + "0", "");
                        GlobalSettings.Singleton.SaveAppSetting(lastSelectedProviderKeyBase + "A", "");
                    }
                    else
                    {
                        GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + "0", "");
                        GlobalSettings.Singleton.SaveAppSetting(lastSelectedResourceKeyBase + "A", "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught. Without the flag the failure is dropped, and the
                // settings may be only partly written.
                if (displayExceptionMessage)
                {
                    AlertExceptionMessage = "Error saving last selected provider/resource\r\n\r\nSelectedPopupIndex = " + SelectedPopupIndex + "\r\n\r\n" + ProcessExceptionMessage(ex);
                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                }
            }
        }


        /// <summary>
        /// Fetches the selected day's appointments for every selected provider or resource into
        /// Models, then rebuilds the day view. IsViewModelBusy lets only one run proceed at a time,
        /// and reloadPending queues one more run.
        /// </summary>
        private async Task LoadAppointmentsIntoModelAsync()
        {
            if (IsViewModelBusy)
            {
                reloadPending = true;
                return;
            }
            IsViewModelBusy = true;
            reloadPending = false;

            // Models is emptied and announced before fetching, so the previous day's appointments
            // disappear while the request runs.
            this.Models.Clear();
            OnPropertyChanged("Models");

            // The window starts at midnight of SelectedDate and ends one second before the next
            // midnight, so a SelectedDate at 00:00 gives an end of 23:59:59 the same day. Both
            // bounds get DateTimeKind.Unspecified whatever kind SelectedDate had.
            DateTime start = DateTime.SpecifyKind(SelectedDate.Date, DateTimeKind.Unspecified);
            DateTime end = DateTime.SpecifyKind((SelectedDate.AddDays(1)).AddSeconds(-1), DateTimeKind.Unspecified);
            // With nothing selected for the current system, no request is made. The method only
            // waits 100 ms and Models stays empty, so the view below is built with no
            // appointments.
            if ((HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental && SelectedProviders.Count == 0) ||
                (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medical && SelectedResources.Count == 0)) // prevents an exception when nothing is selected.
                await Task.Delay(100);
            else
            {
                // Both id lists are passed whichever system is active.
                var result = await XFApp.dsProvider.GetAppointmentsAsync(SelectedProviders.Select(p => p.UserId), SelectedResources.Select(r => r.Id), start, end);
                // On error the alert is shown and the busy flag cleared. The method then returns
                // before the view update, the Models notification and the reloadPending check
                // below.
                if (result.IsError)
                {
                    AlertExceptionMessage = result.ErrorMsg;
                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }
                AppointmentInfo[] appointments = result.Object;
                foreach (AppointmentInfo appt in appointments)
                    this.Models.Add(appt);
            }

            // The day view is rebuilt from Models before the busy flag is cleared and before
            // Models is announced.
            LoadAppointmentsIntoView();

            IsViewModelBusy = false;
            OnPropertyChanged("Models");
            MessagingCenter.Send((BaseViewModel)this, "Models Loaded");

            // A request that arrived during the fetch causes exactly one more full run. Several
            // requests in that time still collapse into that single run.
            if (reloadPending)
                await LoadAppointmentsIntoModelAsync();
        }

        /// <summary>
        /// Chooses which entry OneDayViewModel shows and reloads it from the appointments already
        /// in Models, without fetching.
        /// </summary>
        private void LoadAppointmentsIntoView()
        {
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Dental)
            {
                if (SelectedProviders.Count > 0)
                {
                    // With an index, the entry's id, its name and SelectedDate are passed. Without
                    // one, only ThisProviderUserId changes, to one of two fixed marker strings
                    // that separate "selection but no single entry" from "nothing selected".
                    // ThisProviderName and ThisDate then keep their earlier values.
                    if (SelectedPopupIndex > -1)
                    {
                        OneDayViewModel.ThisProviderUserId = SelectedProviders[SelectedPopupIndex].UserId;
                        OneDayViewModel.ThisProviderName = SelectedProviders[SelectedPopupIndex].Name;
                        OneDayViewModel.ThisDate = this.SelectedDate;
                    }
                    else
                        OneDayViewModel.ThisProviderUserId = "$@$";
                }
                else  // none selected - any available selected
                    OneDayViewModel.ThisProviderUserId = "$@#";
            }
            else  // medical
            {
                if (SelectedResources.Count > 0)
                {
                    if (SelectedPopupIndex > -1)
                    {
                        // The resource Id is turned into a string so it fits the same field used
                        // for provider UserIds.
                        OneDayViewModel.ThisProviderUserId = SelectedResources[SelectedPopupIndex].Id.ToString();
                        OneDayViewModel.ThisProviderName = SelectedResources[SelectedPopupIndex].Name;
                        OneDayViewModel.ThisDate = this.SelectedDate;
                    }
                    else
                        OneDayViewModel.ThisProviderUserId = "$@$";
                }
                else  // none selected - any available selected
                    OneDayViewModel.ThisProviderUserId = "$@#";
            }

            // SelectedDate is passed here directly, so the day loads for the current date even on
            // the marker paths that left ThisDate unchanged.
            this.OneDayViewModel.LoadDayData(this, this.SelectedDate);
        }

        /// <summary>
        /// async void, so callers cannot await it. It closes the list and refills SelectedProviders
        /// in place; the setter is not used, so no SelectedProviders property change fires. It then
        /// picks the carousel index, fetches, and refreshes the label.
        /// </summary>
        internal async void ProcessSelectedProvidersAsync(ObservableCollection<ProviderInfo> obj)
        {
            this.IsProviderListVisible = false;
            SelectedProviders.Clear();
            foreach (ProviderInfo pi in obj)
                SelectedProviders.Add(pi);

            MessagingCenter.Send(this, "SelectedProvidersChanged");

            // One chosen provider gives index 0, and the label read then turns the carousel off.
            // Three give -1, and the label reads "Selected Providers".
            if (SelectedProviders.Count == 1)
                SelectedPopupIndex = 0;
            else
                SelectedPopupIndex = -1;

            // The label is refreshed only after the fetch returns, so its read saves the new
            // selection together with the final index.
            await LoadAppointmentsIntoModelAsync();

            OnPropertyChanged(SelectedProviderOrResourcePropertyName);
        }

        /// <summary>
        /// Resource counterpart of ProcessSelectedProvidersAsync, with the same steps, the same
        /// index rule and the same async void behaviour.
        /// </summary>
        internal async void ProcessSelectedResourcesAstync(ObservableCollection<ResourceInfo> obj)
        {
            this.IsResourceListVisible = false;
            SelectedResources.Clear();
            foreach (ResourceInfo ri in obj)
                SelectedResources.Add(ri);

            MessagingCenter.Send(this, "SelectedResourcesChanged");

            if (SelectedResources.Count == 1)
                SelectedPopupIndex = 0;
            else
                SelectedPopupIndex = -1;

            await LoadAppointmentsIntoModelAsync();

            OnPropertyChanged(SelectedProviderOrResourcePropertyName);
        }

        /// <summary>
        /// Only kvp.Value is used and the key is ignored. The date is set before the calendar is
        /// hidden, then the day is fetched through the busy guard.
        /// </summary>
        internal async void ProcessSelectedDateAsync(KeyValuePair<int, DateTime> kvp)
        {
            // Only getting a single date from this
            // It's the right or left bound date from the date range
            this.SelectedDate = kvp.Value;
            this.IsCalendarSelectorVisible = false;

            await LoadAppointmentsIntoModelAsync();
        }

        #endregion  // Constructor
    }
}
