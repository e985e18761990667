/*
 * Drives a patient search screen that sends the chosen patient back through a callback. The search
 * command passes SearchCriteria to the data service and fills the inherited Models collection. It
 * then broadcasts "PatientSearchModels Loaded", which this same instance receives and copies into
 * AvailableItems for display. Send back, cancel, add patient and launch intake each hand a patient
 * or null to the callback given at construction, then run the clear command to reset the criteria
 * and both lists. IsQuickAddEnabled and IsPatientIntakeEnabled are always set as opposites, either
 * from a constructor argument or from app settings on login and on setting changes.
 */
using System;
using System.Collections.ObjectModel;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using ELLERA.Common.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ELLERA.Common.ViewModels
{
    public class PatientSearchViewModel : BaseViewModel<PatientInfo>
    {
        #region private members

        /// <summary>
        /// Receives the outcome of the screen: SelectedItem from send back, and null from cancel,
        /// add patient and launch intake.
        /// </summary>
        private System.Action<PatientInfo> returnCallback;
        private PatientInfo selectedItem;
        /// <summary>
        /// Display copy of the results, rebuilt by ModelsLoaded from Models; Models holds the raw
        /// search results.
        /// </summary>
        private ObservableCollection<PatientInfo> availableItems;
        /// <summary>
        /// Plain setter with no property-change event; LoadItemsIntoModel sets it to null after
        /// each search, and send back hands it to the callback.
        /// </summary>
        public PatientInfo SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }
        public ObservableCollection<PatientInfo> AvailableItems
        {
            get { return availableItems; }
            set { availableItems = value; }
        }
        #endregion private members

        #region public properties

        public const string SearchCriteriaPropertyName = "SearchCriteria";
        private String searchCriteria = string.Empty;
        public String SearchCriteria
        {
            get { return searchCriteria; }
            set
            {
                SetProperty(ref searchCriteria, value, SearchCriteriaPropertyName);
            }
        }

        #endregion public properties

        #region commands

        private Command performSearchCommand;
        public const string PerformSearchCommandPropertyName = "PerformSearchCommand";
        public Command PerformSearchCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same Command
                // instance.
                return performSearchCommand
                    ?? (performSearchCommand = new Command(ExecutePerformSearchCommand()));
            }
        }
        /// <summary>
        /// Returns a lambda that the Command wraps; because LoadItemsIntoModel is async void,
        /// executing the command returns before the search finishes.
        /// </summary>
        private System.Action ExecutePerformSearchCommand()
        {
            return () =>
            {
                LoadItemsIntoModel();
            };
        }

        #endregion commands

        #region constructors
        private Command performClearCommand;
        public const string PerformClearCommandPropertyName = "PerformClearCommand";
        public Command PerformClearCommand
        {
            get
            {
                return performClearCommand
                    ?? (performClearCommand = new Command(ExecutePerformClearCommand()));
            }
        }
        private System.Action ExecutePerformClearCommand()
        {
            return () =>
            {
                // Models and AvailableItems are emptied in place rather than replaced, so bound
                // views keep the same collection instances; SelectedItem is left as it is.
                SearchCriteria = string.Empty;
                Models.Clear();
                AvailableItems.Clear();
            };
        }
        /// <summary>
        /// Subscribes to no messages and leaves AvailableItems, SelectedItem and the callback at
        /// their defaults.
        /// </summary>
        public PatientSearchViewModel() : base() { }
        public PatientSearchViewModel(System.Action<PatientInfo> callback)
        {
            AvailableItems = new ObservableCollection<PatientInfo>();
            SelectedItem = new PatientInfo();
            returnCallback = callback;
            // Handling messages.
            MessagingCenter.Subscribe<PatientSearchViewModel>(this, "PatientSearchModels Loaded", ModelsLoaded);
            // A login resets the whole screen: selection, both lists and the criteria text.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", (o) =>
            {
                // Tablets always get quick add; other devices read the stored setting, falling
                // back to the default. On a tablet this gives IsQuickAddEnabled true and
                // IsPatientIntakeEnabled false whatever the setting holds.
                IsQuickAddEnabled = Device.Idiom == TargetIdiom.Tablet || GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.QuickAddSettingKeyName, GlobalSettings.DefaultQuickAddValue);
                IsPatientIntakeEnabled = !IsQuickAddEnabled;
                SelectedItem = new PatientInfo();
                Models.Clear();
                AvailableItems.Clear();
                SearchCriteria = string.Empty;
            });
            // Only non-tablets follow runtime setting changes, since on tablets the login handler
            // fixes quick add on.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                MessagingCenter.Subscribe<GlobalSettings>(this, "QuickAddSettingChanged", (o) =>
                {
                    Boolean isQuickAdd = GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.QuickAddSettingKeyName, GlobalSettings.DefaultQuickAddValue);
                    IsQuickAddEnabled = isQuickAdd;
                    IsPatientIntakeEnabled = !isQuickAdd;
                });
            }
        }

        /// <summary>
        /// Takes the quick-add choice from the caller and subscribes to neither login nor setting
        /// changes, so the flags stay as given.
        /// </summary>
        public PatientSearchViewModel(System.Action<PatientInfo> callback, bool quickAddEnabled)
        {
            AvailableItems = new ObservableCollection<PatientInfo>();
            SelectedItem = new PatientInfo();
            returnCallback = callback;
            // Handling messages.
            MessagingCenter.Subscribe<PatientSearchViewModel>(this, "PatientSearchModels Loaded", ModelsLoaded);
            IsQuickAddEnabled = quickAddEnabled;
            IsPatientIntakeEnabled = !IsQuickAddEnabled;
        }

        #endregion constructors

        /// <summary>
        /// Runs one search. It marks the view busy, empties Models and awaits the data service. The
        /// result's Item1 holds the patients and Item2 is true when the list was cut short. On
        /// error it shows the message through "DisplayExceptionAlert" and returns with Models left
        /// empty and no load message sent.
        /// </summary>
        private async void LoadItemsIntoModel()
        {
            IsViewModelBusy = true;
            Models.Clear();
            OnPropertyChanged("Models");
            DataServiceResult<Tuple<PatientInfo[], bool>> fetchResult = await XFApp.dsProvider.SearchPatientsAsync(SearchCriteria);

            if (fetchResult.IsError)
            {
                AlertExceptionMessage = fetchResult.ErrorMsg;
                MessagingCenter.Send(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return;
            }
            Tuple<PatientInfo[], Boolean> tupleItem = fetchResult.Object as Tuple<PatientInfo[], bool>;
            //Show rows too many to fit on page warning
            if (tupleItem.Item2 == true)
            {
                // With a 50-row truncated result, the text reads "Only the first 50 will be
                // displayed". Rows are added only after this await completes.
                await MessageBoxAsync("Too many Rows","Too many rows returned for the criteria entered.  Only the first " + tupleItem.Item1.Length + " will be displayed. Please enter more criteria to limit the results.", "OK");
            }
            PatientInfo[] patientInfoes = (PatientInfo[])tupleItem.Item1;
            foreach (var p in patientInfoes)
            {
                Models.Add(p);
            }
            IsViewModelBusy = false;
            // Clearing SelectedItem keeps a patient from the previous result set from being sent
            // back by mistake.
            MessagingCenter.Send(this, "ResetRowCounter");
            SelectedItem = null;
            OnPropertyChanged("Models");
            // Every subscribed PatientSearchViewModel receives this message, so ModelsLoaded has
            // to filter by instance.
            MessagingCenter.Send<PatientSearchViewModel>(this, "PatientSearchModels Loaded");
        }

        /// <summary>
        /// Acts only when the sender has this instance's InstanceKey. It clears AvailableItems,
        /// then copies Models in order, so a zero-row search still empties the displayed list and
        /// raises the change.
        /// </summary>
        private void ModelsLoaded(PatientSearchViewModel bvm)
        {
            if (bvm.InstanceKey == InstanceKey)
            {
                AvailableItems.Clear();
                if (bvm.Models.Count > 0)
                {
                    IsViewModelBusy = true;
                    foreach (PatientInfo pi in bvm.Models)
                    {
                        AvailableItems.Add(pi);
                    }
                    IsViewModelBusy = false;
                }
                OnPropertyChanged("AvailableItems");
            }
        }
       

            #region commands
        private Command processSelectedItemsCommand;
        public const string ProcessSelectedItemsCommandPropertyName = "ProcessSelectedItemsCommand";
        public Command ProcessSelectedItemsCommand
        {
            get
            {
                return processSelectedItemsCommand
                    ?? (processSelectedItemsCommand = new Command(ExecuteProcessSelectedItemsCommand()));
            }
        }

        protected System.Action ExecuteProcessSelectedItemsCommand()
        {
            return new System.Action(() =>
            {
                return;
            });
        }
        private Command sendBackSelectedItemsCommand;
        public const string SendBackSelectedItemsCommandPropertyName = "SendBackSelectedItemsCommand";
        public Command SendBackSelectedItemsCommand
        {
            get
            {
                return sendBackSelectedItemsCommand
                    ?? (sendBackSelectedItemsCommand = new Command(ExecuteSendBackSelectedItemsCommand()));
            }
        }

        /// <summary>
        /// Passes the current SelectedItem to the callback before clearing. The clear does not
        /// touch SelectedItem, so the callback sees it as it was.
        /// </summary>
        protected System.Action ExecuteSendBackSelectedItemsCommand()
        {
            return new System.Action(() =>
            {
                returnCallback(this.SelectedItem);
                PerformClearCommand.Execute(null);
            });
        }

        private Command cancelSelectedItemsCommand;
        public const string CancelSelectedItemsCommandPropertyName = "CancelSelectedItemsCommand";
        public Command CancelSelectedItemsCommand
        {
            get
            {
                return cancelSelectedItemsCommand
                    ?? (cancelSelectedItemsCommand = new Command(ExecuteCancelSelectedItemsCommand()));
            }
        }
        protected System.Action ExecuteCancelSelectedItemsCommand()
        {
            return new System.Action(() =>
            {
                // Cancel reports null, the same value add patient and launch intake send.
                returnCallback(null);
                PerformClearCommand.Execute(null);
            });
        }

        private Command addPatientCommand;
        public const string AddPatientCommandPropertyName = "AddPatientCommand";
        public Command AddPatientCommand
        {
            get
            {
                return addPatientCommand
                    ?? (addPatientCommand = new Command(ExecuteAddPatientCommand()));
            }
        }
        protected System.Action ExecuteAddPatientCommand()
        {
            return new System.Action(() =>
            {
                // MessagingCenter delivers this to subscribers before the callback runs and the
                // screen clears.
                MessagingCenter.Send(this, "AddPatientRequested");
                returnCallback(null);
                PerformClearCommand.Execute(null);
            });
        }
  
        public const string IsQuickAddEnabledPropertyName = "IsQuickAddEnabled";
        /// <summary>
        /// Starts true for both flags; each constructor that takes a callback sets them to opposite
        /// values.
        /// </summary>
        private bool isQuickAddEnabled = true;
        public bool IsQuickAddEnabled
        {
            get { return isQuickAddEnabled; }
            set
            {
                SetProperty(ref isQuickAddEnabled, value, IsQuickAddEnabledPropertyName);
            }
        }

        public const string AllItemsPropertyName = "AllItems";
        /// <summary>
        /// Alias for the inherited Models collection; change events raised as "Models" do not name
        /// this property.
        /// </summary>
        public ObservableCollection<PatientInfo> AllItems
        {
            get { return Models; }
        }

        private Command launchPatientIntakeCommand;
        public const string LaunchPatientIntakeCommandPropertyName = "LaunchPatientIntakeCommand";
        public Command LaunchPatientIntakeCommand
        {
            get
            {
                return launchPatientIntakeCommand
                    ?? (launchPatientIntakeCommand = new Command(ExecuteLaunchPatientIntakeCommand()));
            }
        }
        protected System.Action ExecuteLaunchPatientIntakeCommand()
        {
            return new System.Action(() =>
            {
                // Works like add patient: the intake request goes out first, then the callback
                // gets null and the screen clears.
                MessagingCenter.Send(this, "LaunchPatientIntakeRequested");
                returnCallback(null);
                PerformClearCommand.Execute(null);
            });
        }

        public const string IsPatientIntakeEnabledPropertyName = "IsPatientIntakeEnabled";
        private bool isPatientIntakeEnabled = true;
        public bool IsPatientIntakeEnabled
        {
            get { return isPatientIntakeEnabled; }
            set
            {
                SetProperty(ref isPatientIntakeEnabled, value, IsPatientIntakeEnabledPropertyName);
            }
        }

        #endregion commands

    }
}
