/*
 * Holds the settings dialog: the app and service versions, four switches, and two pickers for the
 * logout and template options. The constructor takes the current values and selects the picker
 * entries whose Description matches the given strings. On done with completed set, the callback
 * receives the switch values and the chosen descriptions. On cancel it receives false for every
 * switch and empty strings. When a callback exists, both picker selections are then set to null.
 * Turning PullDiagnosis on is refused with a message when HomePageViewModel reports a Medisoft or
 * Lytec version that is too old.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELLERA.Common.Models;
using System.ComponentModel;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
   
    public class DialogQuickSettingsViewModel : DialogBaseViewModel
    {
        public DialogQuickSettingsViewModel() : base()
        {

        }

        /// <summary>
        /// The values are assigned through the property setters. A saved PullDiagnosis of true on a
        /// system that is too old therefore shows the upgrade message while this constructor runs,
        /// and the switch opens as false.
        /// </summary>
        public DialogQuickSettingsViewModel(string appVersion,string svcVersion,bool quickAdd, bool reviewCharges, bool pullDiagnosis,
            IEnumerable<PickerOption> logoutOptions, string logout,
            IEnumerable<PickerOption> templateOptions, string template, bool autoCapitalize, Action<bool, bool,bool,bool,string,string,bool> callBack)
            : base("Settings")
        {
            callback = callBack;

            AppVersion = appVersion;
            ServiceVersion = svcVersion;
            QuickAdd = quickAdd;
            AutoCapitalize = autoCapitalize;
            ReviewCharges = reviewCharges;
            PullDiagnosis = pullDiagnosis;
            AvailableLogoutOptions = new ObservableCollection<PickerOption>(logoutOptions);
            // Single throws unless exactly one option's Description equals logout. The passed
            // string must therefore match an entry exactly and must not be repeated. The template
            // lookup below has the same rule.
            var selectedInlineOption = AvailableLogoutOptions.Where(x => x.Description == logout).Single();
            SelectedLogoutOption = selectedInlineOption;

            AvailableTemplateOptions = new ObservableCollection<PickerOption>(templateOptions);
            var selectedTemplateOption = AvailableTemplateOptions.Where(x => x.Description == template).Single();
            SelectedTemplateOption = selectedTemplateOption;
        }

        private Action<bool, bool,bool,bool,string,string, bool> callback;

        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                if (completed)
                {
                    string logOption = SelectedLogoutOption.Description;
                    string selectedOption = SelectedTemplateOption.Description;

                    // AutoCapitalize comes last here, after the two descriptions. This order
                    // differs from the constructor, and the receiver must read it this way.
                    callback.Invoke(completed, QuickAdd, ReviewCharges, PullDiagnosis, logOption, selectedOption,AutoCapitalize);
                }
                else
                {
                    // On cancel every value is a placeholder, so the receiver must not save them
                    // as settings.
                    callback.Invoke(completed, false, false, false, "", "",false);
                }
                // This runs only when a callback exists, and only after the descriptions have been
                // read and passed on.
                if (SelectedLogoutOption != null)
                {
                    SelectedLogoutOption = null;
                }
                if (SelectedTemplateOption != null)
                {
                    SelectedTemplateOption = null;
                }
            }

            return System.Threading.Tasks.Task.FromResult(true);
        }

        #region Public Proerpties
        public string AppVersion
        {
            get { return appVersion; }
            set
            {
                SetProperty(ref appVersion, value);
            }
        }

        public string ServiceVersion
        {
            get { return svcVersion; }
            set
            {
                SetProperty(ref svcVersion, value);
            }
        }

        public bool QuickAdd
        {
            get { return quickAdd; }
            set
            {
                SetProperty(ref quickAdd, value);
            }
        }

        public bool AutoCapitalize
        {
            get { return autoCapitalize; }
            set
            {
                SetProperty(ref autoCapitalize, value);
            }
        }

        public bool ReviewCharges
        {
            get { return reviewCharges; }
            set
            {
                SetProperty(ref reviewCharges, value);
            }
        }

        public bool PullDiagnosis
        {
            get { return pullDiagnosis; }
            set
            {
                // Only switching on is checked. For example, Medisoft 24.x or Lytec 2020 is
                // refused, while Medisoft 25 or any other system is accepted. MessageBoxAsync is
                // not awaited, so the setter goes on at once and stores false.
                if (value)
                {
                    if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major < 25)
                    {
                        MessageBoxAsync("Upgrade Required", "Pull Diagnosis is only available in Medisoft version 25 or higher.","OK");
                        value = false;
                    }
                    else if (HomePageViewModel.Field_System == SystemEnum.Lytec && HomePageViewModel.Field_CoreVersion.Major < 2021)
                    {
                        MessageBoxAsync("Upgrade Required", "Pull Diagnosis is only available in Lytec version 2021 or higher.", "OK");
                        value = false;
                    }
                }
                // A refused switch is turned back off on the screen too.
                if (!SetProperty(ref pullDiagnosis, value))
                    OnPropertyChanged();

            }
        }

        public ObservableCollection<PickerOption> AvailableLogoutOptions
        {
            get { return availableLogoutOptions; }
            set
            {
                SetProperty(ref availableLogoutOptions, value);
            }
        }

        public PickerOption SelectedLogoutOption
        {
            get { return selectedLogoutOption; }
            set
            {
                SetProperty(ref selectedLogoutOption, value);
            }
        }

        public ObservableCollection<PickerOption> AvailableTemplateOptions
        {
            get { return availableTemplateOptions; }
            set
            {
                SetProperty(ref availableTemplateOptions, value);
            }
        }

        public PickerOption SelectedTemplateOption
        {
            get { return selectedTemplateOption; }
            set
            {
                SetProperty(ref selectedTemplateOption, value);
            }
        }

        #endregion

        #region Private Variables
        private string appVersion = "";
        private string svcVersion = "";
        private bool quickAdd = false;
        private bool autoCapitalize = false;
        private bool reviewCharges = false;
        private bool pullDiagnosis = false;
        private ObservableCollection<PickerOption> availableLogoutOptions;
        private PickerOption selectedLogoutOption;
        private ObservableCollection<PickerOption> availableTemplateOptions;
        private PickerOption selectedTemplateOption;
        #endregion

    }
}
