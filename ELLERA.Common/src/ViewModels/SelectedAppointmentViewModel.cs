/*
 * Backs the selected-appointment details panel. It listens on MessagingCenter for selection,
 * refresh, login, host-info and dialer messages, and fills its bindable text and flag properties
 * from server calls made through XFApp.dsProvider. LoadAppointmentIntoModel is the central path:
 * it clears the panel, fetches appointment or patient detail, and fans out to the smaller Load
 * methods and to the diagnosis load. Provider and resource names depend on lists delivered earlier
 * by "Models Loaded", and the version flags depend on HomePageViewModel's static system and
 * version fields being set before "HostInfoLoaded". Commands open charge, intake and scheduling
 * pages, or save the appointment note under a server-side lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.Services;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    class SelectedAppointmentViewModel : BaseViewModel<AppointmentInfo>
    {
        /// <summary>
        /// Holds the slots page most recently pushed by ApptScheduleCommand; each run replaces it
        /// with a new page.
        /// </summary>
        public Page ApptSchedulePage;
        public static NavigationPage slotsPage;





        /// <summary>
        /// Home page view model passed to the second constructor. Its IsViewModelBusy flag gates
        /// every command that checks it, and on tablets the note save opens the edit pane through
        /// its IsEditNotesVisible.
        /// </summary>
        HomePageViewModel PageModel;

        /// <summary>
        /// Filled by loadPickLists after each "LoginComplete" and handed to every
        /// NewPatientIntakePage this view model opens; it is null until that first load finishes.
        /// </summary>
        PatientDropDownLists patientDropDownLists = null;

        private Action<AppointmentInfo> returnCallback = null;
        /// <summary>
        /// The appointment shown in the panel. Its setter raises no change notification. It is
        /// replaced on selection, by the server's copy once detail loads, and by the locked copy
        /// when a save finds the appointment changed.
        /// </summary>
        private AppointmentInfo selectedAppointment;

        public AppointmentInfo SelectedAppointment
        {
            get { return selectedAppointment; }
            set { selectedAppointment = value; }
        }

        /// <summary>
        /// Clone taken whenever SelectedAppointment is set from a load. The note save compares the
        /// server's locked copy against it to detect changes made since loading.
        /// </summary>
        AppointmentInfo OriginalAppointment;


        /// <summary>
        /// Filled from the provider popup's AllItems by the "Models Loaded" handler, and searched
        /// by UserId to name the appointment's provider.
        /// </summary>
        private ObservableCollection<ProviderInfo> AllProviders
        {
            get { return allProviders; }
            set { allProviders = value; }
        }
        private ObservableCollection<ProviderInfo> allProviders;
        /// <summary>
        /// Filled from the resource popup's AllItems the same way, and searched by Id to name the
        /// appointment's resource.
        /// </summary>
        private ObservableCollection<ResourceInfo> AllResources
        {
            get { return allResources; }
            set { allResources = value; }
        }
        private ObservableCollection<ResourceInfo> allResources;

        /// <summary>
        /// The note as last loaded or saved. The save command refuses to run while ApptNotes still
        /// equals it, and a successful save moves it to the saved text.
        /// </summary>
        string OriginalNote;


        /// <summary>
        /// Guarantor Command.
        ///
        /// Command to trigger the Guarantor dialog populated with Guarantor list and information.
        ///
        /// Typically the binding is set up in the XAML as 
        ///
        ///    <TapGestureRecognizer Command="{Binding GuarantorDetailsSelectionCommand}"/>
        ///
        /// Then,  "GuarantorDetailsSelectionCommand" is defiend in the ViewModel
        ///
        /// </summary>
        Command guarantorDetailsSelectionCommand;
        public const string GuarantorDetailsSelectionCommandPropertyName = "GuarantorDetailsSelectionCommand";
        public Command GuarantorDetailsSelectionCommand
        {
            get
            {
                return guarantorDetailsSelectionCommand
                    ?? (guarantorDetailsSelectionCommand = new Command(ExecuteGuarantorDetailsSelectionCommand()));
            }
        }
        /// <summary>
        /// Both guarantor commands wrap their own copy of the action returned here. The dialog
        /// opens only for a SystemEnum.Lytec host at major version 2020 or later or a
        /// SystemEnum.Medisoft host at 24 or later, the same test "HostInfoLoaded" uses for
        /// IsHostOn2024. A SystemEnum.Lytec host at 2019, for example, gets the upgrade message
        /// instead. That message box is not awaited.
        /// </summary>
        protected Action ExecuteGuarantorDetailsSelectionCommand()
        {
            return () => {
                if (((HomePageViewModel.Field_System == SystemEnum.Lytec) && (HomePageViewModel.Field_CoreVersion.Major >= 2020))
                    || ((HomePageViewModel.Field_System == SystemEnum.Medisoft) && (HomePageViewModel.Field_CoreVersion.Major >= 24)))
                {
                    CreateGuarantorAccountListDialogViewModel();
                }
                else
                {
                    MessageBoxAsync("Upgrade Required", "Guarantor details are only available with Medisoft version 24 or higher.",
                    "OK");
                }


            };
        }

        /// <summary>
        /// Guarantor Command.
        ///
        /// Command to trigger the Guarantor dialog populated with Guarantor list and information.
        ///
        /// Typically the binding is set up in the XAML as 
        ///
        ///    <TapGestureRecognizer Command="{Binding GuarantorDetailsSelection1Command}"/>
        ///
        /// Then,  "GuarantorDetailsSelectionCommand" is defiend in the ViewModel
        ///
        /// </summary>
        Command guarantorDetailsSelection1Command;
        public const string GuarantorDetailsSelection1CommandPropertyName = "GuarantorDetailsSelection1Command";
        /// <summary>
        /// A second binding name for the same guarantor action, with its own lazily created
        /// Command.
        /// </summary>
        public Command GuarantorDetailsSelection1Command
        {
            get
            {
                return guarantorDetailsSelection1Command
                    ?? (guarantorDetailsSelection1Command = new Command(ExecuteGuarantorDetailsSelectionCommand()));
            }
        }


        /// <summary>
        /// True once an appointment or patient with patient detail is loaded. It is set back to
        /// false for blank selections, for templates without patient detail, and after login.
        /// </summary>
        bool isPatientSelected;
        public const string IsPatientSelectedPropertyName = "IsPatientSelected";
        public bool IsPatientSelected
        {
            get
            {
                return isPatientSelected;
            }
            
            set
            {
                SetProperty(ref isPatientSelected, value, IsPatientSelectedPropertyName);
                OnPropertyChanged(IsPatientSelectedPropertyName);
            }
        }

        /// <summary>
        /// Set together with IsPatientSelected, but stays true for a template appointment, where
        /// IsPatientSelected drops to false because no patient detail came back.
        /// </summary>
        bool isPatientOrPlaceholderSelected = false;
        public const string IsPatientOrPlaceholderSelectedPropertyName = "IsPatientOrPlaceholderSelected";
        public bool IsPatientOrPlaceholderSelected
        {
            get
            {
                return isPatientOrPlaceholderSelected;
            }

            set
            {
                SetProperty(ref isPatientOrPlaceholderSelected, value, IsPatientOrPlaceholderSelectedPropertyName);
            }
        }

        bool isPatientAddEnabled = true;
        public const string IsPatientAddEnabledPropertyName = "IsPatientAddEnabled";
        public bool IsPatientAddEnabled
        {
            get
            {
                return isPatientAddEnabled;
            }

            set
            {
                SetProperty(ref isPatientAddEnabled, value, IsPatientAddEnabledPropertyName);
            }
        }

        /// <summary>
        /// The quick-add setting inverted: true when quick add is off. It is refreshed on
        /// "LoginComplete" and on "QuickAddSettingChanged".
        /// </summary>
        bool isPatientIntakeActive;
        public const string IsPatientIntakeActivePropertyName = "IsPatientIntakeActive";
        public bool IsPatientIntakeActive
        {
            get
            {
                return isPatientIntakeActive;
            }

            set
            {
                SetProperty(ref isPatientIntakeActive, value, IsPatientIntakeActivePropertyName);
            }
        }

        bool isApptScheduleEnabled = true;
        public const string IsApptScheduleEnabledPropertyName = "IsApptScheduleEnabled";
        public bool IsApptScheduleEnabled
        {
            get
            {
                // Computed from the host rather than from the stored field. It is true only when
                // Field_CoreVersion is set and the host is SystemEnum.Lytec at 2018 or later or
                // SystemEnum.Medisoft at 22 or later, so SystemEnum.Medisoft at 21 gives false.
                // "HostInfoLoaded" raises its change so that bindings read it again.
                if (HomePageViewModel.Field_CoreVersion != null)
                {
                    if (((HomePageViewModel.Field_System == SystemEnum.Lytec) && (HomePageViewModel.Field_CoreVersion.Major >= 2018))
                        || ((HomePageViewModel.Field_System == SystemEnum.Medisoft) && (HomePageViewModel.Field_CoreVersion.Major >= 22)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                SetProperty(ref isApptScheduleEnabled, value, IsApptScheduleEnabledPropertyName);
            }
        }

        /// <summary>
        /// Set by LoadAppointmentInfoIntoModel from the logged-in user's system: false for
        /// SystemEnum.Lytec and true for any other system.
        /// </summary>
        bool isRBVVisible = true;
        public const string IsRBVVisiblePropertyName = "IsRBVVisible";
        public bool IsRBVVisible
        {
            get
            {
                return isRBVVisible;
            }

            set
            {
                SetProperty(ref isRBVVisible, value, IsRBVVisiblePropertyName);
            }
        }



        /// <summary>
        /// Manages is collapse button is visible.
        /// </summary>
        bool isCollapseVisible;
        public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";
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



        AppointmentColor apptColor;
        public const string AppointmentColorPropertyName = "AppointmentColor";
        public AppointmentColor AppointmentColor
        {
            get
            {
                return apptColor;
            }

            set
            {
                SetProperty(ref apptColor, value, AppointmentColorPropertyName);
            }
        }




        string patientName = string.Empty;
        public const string PatientNamePropertyName = "PatientName";
        public string PatientName
        {
            get
            {
                return patientName;
            }

            set
            {
                SetProperty(ref patientName, value, PatientNamePropertyName);
            }
        }


        string patientAge = string.Empty;
        public const string PatientAgePropertyName = "PatientAge";
        public string PatientAge
        {
            get
            {
                return patientAge;
            }

            set
            {
                SetProperty(ref patientAge, value, PatientAgePropertyName);
            }
        }



        /// <summary>
        /// First detail line. It shows the date alone on phones, or the short date with start time
        /// and padded duration on other idioms, and is built in LoadAppointmentInfoIntoModel.
        /// </summary>
        string apptDetail = string.Empty;
        public const string ApptDetailPropertyName = "ApptDetail";
        public string ApptDetail
        {
            get
            {
                return apptDetail;
            }

            set
            {
                SetProperty(ref apptDetail, value, ApptDetailPropertyName);
            }
        }

        /// <summary>
        /// Manages second row of appt details i.e time.
        /// </summary>
        string apptDetail2 = string.Empty;
        public const string ApptDetail2PropertyName = "ApptDetail2";
        public string ApptDetail2
        {
            get
            {
                return apptDetail2;
            }

            set
            {
                SetProperty(ref apptDetail2, value, ApptDetail2PropertyName);
            }
        }


        string apptReason = string.Empty;
        public const string ApptReasonPropertyName = "ApptReason";
        public string ApptReason
        {
            get
            {
                return apptReason;
            }

            set
            {
                SetProperty(ref apptReason, value, ApptReasonPropertyName);
            }
        }



        string apptStatus = string.Empty;
        public const string ApptStatusPropertyName = "ApptStatus";
        public string ApptStatus
        {
            get
            {
                return apptStatus;
            }

            set
            {
                SetProperty(ref apptStatus, value, ApptStatusPropertyName);
            }
        }



        string apptNotes = string.Empty;
        public const string ApptNotesPropertyName = "ApptNotes";
        public string ApptNotes
        {
            get
            {
                return apptNotes;
            }

            set
            {
                SetProperty(ref apptNotes, value, ApptNotesPropertyName);
            }
        }


        /// <summary>
        /// Enabled only after appointment detail loads for a non-repeating appointment that has a
        /// patient. Every other load path disables it and sets UnableToSaveReason to say why.
        /// </summary>
        bool isNotesSaveEnabled = false;
        public const string IsNotesSaveEnabledPropertyName = "IsNotesSaveEnabled";
        public bool IsNotesSaveEnabled
        {
            get
            {
                return isNotesSaveEnabled;
            }

            set
            {
                SetProperty(ref isNotesSaveEnabled, value, IsNotesSaveEnabledPropertyName);
            }
        }


        /// <summary>
        /// Phones use the word edit and other idioms the word save. LoadAppointmentIntoModel
        /// rewrites this text with the same split for each case that disables saving, and empties
        /// it when saving is allowed.
        /// </summary>
        string unableToSaveReason = (Device.Idiom == TargetIdiom.Phone) ? "You must select an appointment to edit a note!"
                                                                        : "You must select an appointment to save a note!";
        public const string UnableToSaveReasonPropertyName = "UnableToSaveReason";
        public string UnableToSaveReason
        {
            get
            {
                return unableToSaveReason;
            }

            set
            {
                SetProperty(ref unableToSaveReason, value, UnableToSaveReasonPropertyName);
            }
        }



        string address1 = string.Empty;
        public const string Address1PropertyName = "Address1";
        public string Address1
        {
            get
            {
                return address1;
            }

            set
            {
                SetProperty(ref address1, value, Address1PropertyName);
            }
        }




        string address2 = string.Empty;
        public const string Address2PropertyName = "Address2";
        public string Address2
        {
            get
            {
                return address2;
            }

            set
            {
                SetProperty(ref address2, value, Address2PropertyName);
            }
        }


        string cityState = string.Empty;
        public const string CityStatePropertyName = "CityState";
        public string CityState
        {
            get
            {
                return cityState;
            }

            set
            {
                SetProperty(ref cityState, value, CityStatePropertyName);
            }
        }


        string zip = string.Empty;
        public const string ZipPropertyName = "Zip";
        public string Zip
        {
            get
            {
                return zip;
            }

            set
            {
                SetProperty(ref zip, value, ZipPropertyName);
            }
        }


        string phone = string.Empty;
        public const string PhonePropertyName = "Phone";
        public string Phone
        {
            get
            {
                return phone;
            }

            set
            {
                SetProperty(ref phone, value, PhonePropertyName);
            }
        }


        string cell = string.Empty;
        public const string CellPropertyName = "Cell";
        public string Cell
        {
            get
            {
                return cell;
            }

            set
            {
                SetProperty(ref cell, value, CellPropertyName);
            }
        }


        string dob = string.Empty;
        public const string DOBPropertyName = "DOB";
        public string DOB
        {
            get
            {
                return dob;
            }

            set
            {
                SetProperty(ref dob, value, DOBPropertyName);
            }
        }


        string gender = string.Empty;
        public const string GenderPropertyName = "Gender";
        public string Gender
        {
            get
            {
                return gender;
            }

            set
            {
                SetProperty(ref gender, value, GenderPropertyName);
            }
        }




        /// <summary>
        /// Initial label until "HostInfoLoaded" picks the wording by system; the phone variants add
        /// a trailing colon.
        /// </summary>
        string policyLabel = "Policy Number/MBI";
        public const string PolicyLabelPropertyName = "PolicyLabel";
        public string PolicyLabel
        {
            get
            {
                return policyLabel;
            }

            set
            {
                SetProperty(ref policyLabel, value, PolicyLabelPropertyName);
            }
        }


        string primaryInsurance = string.Empty;
        public const string PrimaryInsurancePropertyName = "PrimaryInsurance";
        public string PrimaryInsurance
        {
            get
            {
                return primaryInsurance;
            }

            set
            {
                SetProperty(ref primaryInsurance, value, PrimaryInsurancePropertyName);
            }
        }


        string primaryPolicyNo = string.Empty;
        public const string PrimaryPolicyNoPropertyName = "PrimaryPolicyNo";
        public string PrimaryPolicyNo
        {
            get
            {
                return primaryPolicyNo;
            }

            set
            {
                SetProperty(ref primaryPolicyNo, value, PrimaryPolicyNoPropertyName);
            }
        }


        string secondaryInsurance = string.Empty;
        public const string SecondaryInsurancePropertyName = "SecondaryInsurance";
        public string SecondaryInsurance
        {
            get
            {
                return secondaryInsurance;
            }

            set
            {
                SetProperty(ref secondaryInsurance, value, SecondaryInsurancePropertyName);
            }
        }


        string secondaryPolicyNo = string.Empty;
        public const string SecondaryPolicyNoPropertyName = "SecondaryPolicyNo";
        public string SecondaryPolicyNo
        {
            get
            {
                return secondaryPolicyNo;
            }

            set
            {
                SetProperty(ref secondaryPolicyNo, value, SecondaryPolicyNoPropertyName);
            }
        }


        string tertiaryInsurance = string.Empty;
        public const string TertiaryInsurancePropertyName = "TertiaryInsurance";
        public string TertiaryInsurance
        {
            get
            {
                return tertiaryInsurance;
            }

            set
            {
                SetProperty(ref tertiaryInsurance, value, TertiaryInsurancePropertyName);
            }
        }


        string tertiaryPolicyNo = string.Empty;
        public const string TertiaryPolicyNoPropertyName = "TertiaryPolicyNo";
        public string TertiaryPolicyNo
        {
            get
            {
                return tertiaryPolicyNo;
            }

            set
            {
                SetProperty(ref tertiaryPolicyNo, value, TertiaryPolicyNoPropertyName);
            }
        }




        string caseNo = string.Empty;
        public const string CaseNoPropertyName = "CaseNo";
        public string CaseNo
        {
            get
            {
                return caseNo;
            }

            set
            {
                SetProperty(ref caseNo, value, CaseNoPropertyName);
            }
        }


        string caseDesc = string.Empty;
        public const string CaseDescPropertyName = "CaseDesc";
        public string CaseDesc
        {
            get
            {
                return caseDesc;
            }

            set
            {
                SetProperty(ref caseDesc, value, CaseDescPropertyName);
            }
        }



        /// <summary>
        /// Set by "HostInfoLoaded" using the same version test as the guarantor and diagnosis
        /// features. The setter also raises IsNotHostOn2024, which is derived from the same field
        /// and has no setter of its own.
        /// </summary>
        bool isHostOn2024;
        public const string IsHostOn2024PropertyName = "IsHostOn2024";
        public bool IsHostOn2024
        {
            get
            {
                return isHostOn2024;
            }
            set
            {
                SetProperty(ref isHostOn2024, value, IsHostOn2024PropertyName);
                OnPropertyChanged(IsNotHostOn2024PropertyName);
            }
        }

        public const string IsNotHostOn2024PropertyName = "IsNotHostOn2024";
        public bool IsNotHostOn2024
        {
            get
            {
                return !isHostOn2024;
            }
        }

        /// <summary>
        /// The four flags from here on are set together by "HostInfoLoaded" so that exactly one of
        /// them is true: the host is either at or above the version threshold or below it, and
        /// either SystemEnum.Medisoft or not. A SystemEnum.Medisoft host at 25 sets
        /// IsOnMedisoft24Plus, and a SystemEnum.Lytec host at 2019 sets IsOnPre24NotMedisoft.
        /// </summary>
        bool isOnMedisoft24Plus;
        public const string IsOnMedisoft24PlusPropertyName = "IsOnMedisoft24Plus";
        public bool IsOnMedisoft24Plus
        {
            get
            {
                return isOnMedisoft24Plus;
            }
            set
            {
                SetProperty(ref isOnMedisoft24Plus, value, IsOnMedisoft24PlusPropertyName);
            }
        }

        bool isOn24PlusNotMedisoft;
        public const string IsOn24PlusNotMedisoftPropertyName = "IsOn24PlusNotMedisoft";
        public bool IsOn24PlusNotMedisoft
        {
            get
            {
                return isOn24PlusNotMedisoft;
            }
            set
            {
                SetProperty(ref isOn24PlusNotMedisoft, value, IsOn24PlusNotMedisoftPropertyName);
            }
        }


        bool isOnMedisoftPre24;
        public const string IsOnMedisoftPre24PropertyName = "IsOnMedisoftPre24";
        public bool IsOnMedisoftPre24
        {
            get
            {
                return isOnMedisoftPre24;
            }
            set
            {
                SetProperty(ref isOnMedisoftPre24, value, IsOnMedisoftPre24PropertyName);
            }
        }

        bool isOnPre24NotMedisoft;
        public const string IsOnPre24NotMedisoftPropertyName = "IsOnPre24NotMedisoft";
        public bool IsOnPre24NotMedisoft
        {
            get
            {
                return isOnPre24NotMedisoft;
            }
            set
            {
                SetProperty(ref isOnPre24NotMedisoft, value, IsOnPre24NotMedisoftPropertyName);
            }
        }


        /// <summary>
        /// Holds at least twelve entries after each load, because InitializeDiagnosesNumbers pads
        /// it with numbered blanks. The setter swaps in a whole new collection, which bindings pick
        /// up through the change notification.
        /// </summary>
        ObservableCollection<DiagnosisCode> _diagnosesList = new ObservableCollection<DiagnosisCode>();

        public ObservableCollection<DiagnosisCode> DiagnosesList
        {
            get => _diagnosesList;
            set
            {
                SetProperty(ref _diagnosesList, value);

            }
        }

        /// <summary>
        /// The setter also raises IsNotOnMedisoft, which is computed from the same field.
        /// </summary>
        bool isOnMedisoft;
        public const string IsOnMedisoftPropertyName = "IsOnMedisoft";
        public bool IsOnMedisoft
        {
            get
            {
                return isOnMedisoft;
            }
            set
            {
                SetProperty(ref isOnMedisoft, value, IsOnMedisoftPropertyName);
                OnPropertyChanged(IsNotOnMedisoftPropertyName);
            }
        }

        public const string IsNotOnMedisoftPropertyName = "IsNotOnMedisoft";
        public bool IsNotOnMedisoft
        {
            get
            {
                return !isOnMedisoft;
            }
        }

        /// <summary>
        /// Rebuilt from PatientBilling.AccountBalanceDetails on each patient detail load and
        /// emptied on clear; it is passed to the guarantor dialog when that dialog is created.
        /// </summary>
        ObservableCollection<AccountBalanceDetail> _guarantorAccountList = new ObservableCollection<AccountBalanceDetail>();

        public ObservableCollection<AccountBalanceDetail> GuarantorAccountList
        {
            get => _guarantorAccountList;
            set
            {
                SetProperty(ref _guarantorAccountList, value);

            }
        }

        /// <summary>
        /// Starts as a parameterless instance and is replaced by
        /// CreateGuarantorAccountListDialogViewModel each time a guarantor command passes its
        /// version check.
        /// </summary>
        DialogSimpleListGuarantorViewModel<AccountBalanceDetail> _guarantorListDialogViewModel = new DialogSimpleListGuarantorViewModel<AccountBalanceDetail>();
        public DialogSimpleListGuarantorViewModel<AccountBalanceDetail> GuarantorListDialogViewModel
        {
            get => _guarantorListDialogViewModel;
            set
            {
                SetProperty(ref _guarantorListDialogViewModel, value);

            }
        }

        /// <summary>
        /// Built in LoadPatientDetailIntoModel only on SystemEnum.Medisoft hosts, and used as the
        /// guarantor dialog's title; on other hosts it keeps its earlier value.
        /// </summary>
        string _guarantorDialogTitle = string.Empty;
        public string GuarantorDialogTitle
        {
            get => _guarantorDialogTitle;
            set
            {
                SetProperty(ref _guarantorDialogTitle, value);

            }
        }



        /// <summary>
        /// CoPay and Balance hold currency text from ToString("C") in the current culture; for
        /// example, 20 becomes "$20.00" under en-US. Both are empty when no patient detail has
        /// loaded.
        /// </summary>
        string coPay = string.Empty;
        public const string CoPayPropertyName = "CoPay";
        public string CoPay
        {
            get
            {
                return coPay;
            }

            set
            {
                SetProperty(ref coPay, value, CoPayPropertyName);
            }
        }


        string balance = string.Empty;
        public const string BalancePropertyName = "Balance";
        public string Balance
        {
            get
            {
                return balance;
            }

            set
            {
                SetProperty(ref balance, value, BalancePropertyName);
            }
        }


        string providerName = string.Empty;
        public const string ProviderNamePropertyName = "ProviderName";
        public string ProviderName
        {
            get
            {
                return providerName;
            }

            set
            {
                SetProperty(ref providerName, value, ProviderNamePropertyName);
            }
        }

        string resourceName = string.Empty;
        public const string ResourceNamePropertyName = "ResourceName";
        public string ResourceName
        {
            get
            {
                return resourceName;
            }

            set
            {
                SetProperty(ref resourceName, value, ResourceNamePropertyName);
            }
        }

        /// <summary>
        /// Either empty, the referring provider alone, or the provider and its phone joined by " -
        /// ", depending on which billing fields are present.
        /// </summary>
        string referringProviderName = string.Empty;
        public const string ReferringProviderNamePropertyName = "ReferringProviderName";
        public string ReferringProviderName
        {
            get
            {
                return referringProviderName;
            }

            set
            {
                SetProperty(ref referringProviderName, value, ReferringProviderNamePropertyName);
            }
        }


        public string AlertMessage { get; set; }



        Command addChargesCommand;
        public const string AddChargesCommandPropertyName = "AddChargesCommand";
        public Command AddChargesCommand
        {
            get
            {
                return addChargesCommand
                    ?? (addChargesCommand = new Command(ExecuteAddChargesCommand()));
            }
        }
        /// <summary>
        /// The busy check drops taps while the home page is busy. The flag is set before awaiting
        /// XFApp.PostContinuationAsync and pushing a modal ChargePage bound to a new
        /// ChargeEntryViewModel for the current appointment; this method does not clear the flag.
        /// </summary>
        private Action ExecuteAddChargesCommand()
        {
            return async () =>
            {
                if (PageModel.IsViewModelBusy) { return; }
                PageModel.IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                ChargePage chargePage = new ChargePage(false);
                ChargeEntryViewModel chargeViewModel = new ChargeEntryViewModel(selectedAppointment);
                chargePage.BindingContext = chargeViewModel;
                await XFApp.PushModalAsync(chargePage);
            };
        }

        Command patientIntakeCommand;
        public const string PatientIntakeCommandPropertyName = "PatientIntakeCommand";
        public Command PatientIntakeCommand
        {
            get
            {
                return patientIntakeCommand
                    ?? (patientIntakeCommand = new Command(ExecutePatientIntakeCommand()));
            }
        }
        /// <summary>
        /// Same busy pattern as the charge command. The intake page gets the current appointment
        /// and the drop-down lists loaded at login, which are null until that load completes.
        /// </summary>
        private Action ExecutePatientIntakeCommand()
        {
            return async () =>
            {
                if (PageModel.IsViewModelBusy) { return; }
                PageModel.IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                await XFApp.PushModalAsync(new NewPatientIntakePage(selectedAppointment, patientDropDownLists));
            };
        }

        Command patientAddCommand;
        public const string PatientAddCommandPropertyName = "PatientAddCommand";
        public Command PatientAddCommand
        {
            get
            {
                return patientAddCommand
                    ?? (patientAddCommand = new Command(ExecutePatientAddCommand()));
            }
        }
        /// <summary>
        /// Unlike the commands that push pages, this one clears the home page's busy flag itself
        /// after sending. The message goes out with BaseViewModel as its sender type because
        /// MessagingCenter delivers only to subscribers registered for that type.
        /// </summary>
        private Action ExecutePatientAddCommand()
        {
            return async () =>
            {
                if (PageModel.IsViewModelBusy) { return; }
                PageModel.IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                MessagingCenter.Send<BaseViewModel>(this, "PatientAddRequested");

                PageModel.IsViewModelBusy = false;
            };
        }




        Command apptScheduleCommand;
        public const string ApptScheduleCommandPropertyName = "ApptScheduleCommand";
        public Command ApptScheduleCommand
        {
            get
            {
                return apptScheduleCommand
                    ?? (apptScheduleCommand = new Command(ExecuteApptScheduleCommand()));
            }
        }
        /// <summary>
        /// Creates a new AppointmentSlotsPage on every run and keeps it in ApptSchedulePage before
        /// pushing it modally. The busy flag is set here and not cleared.
        /// </summary>
        private Action ExecuteApptScheduleCommand()
        {
            return async () =>
            {
                if (PageModel.IsViewModelBusy) { return; }
                PageModel.IsViewModelBusy = true;
                await XFApp.PostContinuationAsync();

                ApptSchedulePage = new AppointmentSlotsPage();
                await XFApp.PushModalAsync(ApptSchedulePage);
            };
        }




        Command expandCommand;
        public const string ExpandCommandPropertyName = "ExpandCommand";
        public Command ExpandCommand
        {
            get
            {
                return expandCommand
                    ?? (expandCommand = new Command(ExecuteExpandCommand()));
            }
        }
        /// <summary>
        /// Expand and collapse only flip IsCollapseVisible: Expand shows the collapse button and
        /// Collapse hides it.
        /// </summary>
        private Action ExecuteExpandCommand()
        {
            return () =>
            {
                IsCollapseVisible = true;
            };
        }

        Command collapseCommand;
        public const string CollapseCommandPropertyName = "CollapseCommand";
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
            return () =>
            {
                IsCollapseVisible = false;
            };
        }



        Command notesSaveCommand;
        public const string NotesSaveCommandPropertyName = "NotesSaveCommand";
        public Command NotesSaveCommand
        {
            get
            {
                return notesSaveCommand
                    ?? (notesSaveCommand = new Command(ExecuteNotesSaveCommand()));
            }
        }
        /// <summary>
        /// On tablets the save only opens the home page's edit pane. On other idioms it checks host
        /// version, repeating appointments and an unchanged note, then locks the appointment on the
        /// server. It compares the locked copy and its stored note with what was loaded, and either
        /// updates the appointment with ApptNotes or reloads it and asks the user to reapply.
        /// </summary>
        private Action ExecuteNotesSaveCommand()
        {
            return async () =>
            {
                // Returns without feedback while the home page is busy, including while an earlier
                // save is still running.
                if (PageModel.IsViewModelBusy) { return; }

                // With no appointment selected, it only re-raises the enabled flag so the bound
                // control refreshes its state.
                if (SelectedAppointment == null)
                {
                    OnPropertyChanged(IsNotesSaveEnabledPropertyName);
                }
                else if (Device.Idiom == TargetIdiom.Tablet)
                {
                    PageModel.IsEditNotesVisible = true;
                }
                else
                {   //Phones and UWP
                    // Note saving needs SystemEnum.Medisoft at 25 or later or SystemEnum.Lytec at
                    // 2021 or later. SystemEnum.Medisoft at 24 gets the upgrade message and
                    // SystemEnum.Lytec at 2021 passes; other systems pass both tests.
                    if ((HomePageViewModel.Field_System == SystemEnum.Medisoft) && (HomePageViewModel.Field_CoreVersion.Major < 25))
                    {
                        await MessageBoxAsync("Upgrade Required", "Save Note is only available in Medisoft version 25 or higher.",
                        "OK");
                    }
                    else if ((HomePageViewModel.Field_System == SystemEnum.Lytec) && (HomePageViewModel.Field_CoreVersion.Major < 2021))
                    {
                        await MessageBoxAsync("Upgrade Required", "Save Note is only available in Lytec version 2021 or higher.",
                        "OK");
                    }
                    else
                    {
                        // Repeating appointments are refused before any server call; the lock call
                        // can also report this case with the "REPEATING" code.
                        if (SelectedAppointment.IsRepeating)
                        {
                            await MessageBoxAsync("Unable to Save Changes", "Repeat Appointments cannot be modified from mobile.",
                            "OK");

                        }
                        else if (ApptNotes == OriginalNote)
                        {
                            // Reached when the text equals the note as last loaded or saved, so
                            // saving twice in a row shows this message the second time.
                            await MessageBoxAsync("Unable to Save Changes", "No changes detected.",
                            "OK");
                        }
                        else
                        {
                            // From here on, every exit must clear the home page's busy flag, and
                            // each error branch below does so before returning.
                            PageModel.IsViewModelBusy = true;
                            await XFApp.PostContinuationAsync();

                            var appointmentIdentifier = this.SelectedAppointment.Id.ToString();


                            // The lock is taken by appointment id as a string. The "LOCKED" and
                            // "REPEATING" error codes each get their own message, and any other
                            // code is shown with its error text; all three stop the save.
                            var lockResult = await XFApp.dsProvider.LockAppointmentAsync(appointmentIdentifier);

                            if (lockResult.IsError)
                            {
                                if (lockResult.ErrorCode == "LOCKED")
                                {
                                    this.AlertExceptionMessage = "Appointment is currently locked by another user.  Try Again.";
                                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                                    PageModel.IsViewModelBusy = false;
                                    return;
                                }
                                else if (lockResult.ErrorCode == "REPEATING")
                                {
                                    this.AlertExceptionMessage = "Repeat Appointments cannot be modified from mobile.";
                                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                                    PageModel.IsViewModelBusy = false;
                                    return;
                                }
                                else
                                {
                                    this.AlertExceptionMessage = "Unable to Lock Appointment in order to save.\r\n\r\n"
                                                    + " Error Code: " + lockResult.ErrorCode + "\r\n"
                                                    + " Error Message: " + lockResult.ErrorMsg;
                                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                                    PageModel.IsViewModelBusy = false;
                                    return;
                                }
                            }


                            // On success, Object is a tuple whose Item1 is the appointment as the
                            // server now holds it. A null Item1 skips the save and only releases
                            // the lock.
                            var retrieveAIAndUpdateTxt = lockResult.Object;
                            if (retrieveAIAndUpdateTxt.Item1 != null)
                            {
                                var ai = retrieveAIAndUpdateTxt.Item1;
                                // Fetched again so the note stored on the server can be compared
                                // with OriginalNote; a note changed elsewhere counts as a conflict
                                // just like a changed appointment.
                                var tempNote = await GetNoteForAppointment(ai);

                                // The update goes ahead only when the server's appointment equals
                                // the clone taken at load and the server's note equals the loaded
                                // note.
                                if ((ai == this.OriginalAppointment) && (tempNote == OriginalNote))
                                {
                                    //appt not changed.
                                    //get appt reasons.

                                    var getApptReasonResult = await XFApp.dsProvider.GetAppointmentReasonsAsync();

                                    // A failed reasons call leaves Object null, which gives an
                                    // empty list, so the locked copy keeps the reason as the
                                    // server sent it.
                                    var tempReasonList = new ObservableCollection<AppointmentReason>(
                                                        getApptReasonResult.Object ?? new AppointmentReason[0]);

                                    // The panel holds the reason as its description, so the
                                    // matching entry's Code is written onto the locked copy before
                                    // updating. With no match or an empty reason, the copy's
                                    // Reason is kept.
                                    if ((tempReasonList.Count > 0) && (this.SelectedAppointment.Reason != ""))
                                    {
                                        var tempSelectedAptReason = tempReasonList.Where(x => x.Description == this.SelectedAppointment.Reason)
                                                                                    .FirstOrDefault();

                                        if (tempSelectedAptReason != null)
                                        {
                                            ai.Reason = tempSelectedAptReason.Code;
                                        }
                                    }

                                    // A null ApptNotes is sent as an empty string. On success
                                    // OriginalNote moves forward, so the same text is not saved
                                    // again.
                                    var updateResult = await XFApp.dsProvider.UpdateAppointmentAsync(ai, this.ApptNotes ?? "");

                                    if (updateResult.IsOK)
                                    {
                                        OriginalNote = ApptNotes;
                                    }
                                    else
                                    {
                                        this.AlertExceptionMessage = "Error saving appointment\r\n\r\n"
                                            + " Error Code: " + updateResult.ErrorCode + "\r\n"
                                            + " Error Message: " + updateResult.ErrorMsg;
                                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                                        PageModel.IsViewModelBusy = false;
                                    }

                                }
                                else
                                {
                                    //Need to reload, get appt detail
                                    SelectedAppointment = ai;
                                    // Conflict path: the server copy becomes the selection and the
                                    // new baseline, the panel is refilled, the lock is released,
                                    // and the note is reloaded before the user is told to reapply
                                    // their changes.
                                    OriginalAppointment = SelectedAppointment.Clone();

                                    LoadAppointmentIntoModel(ai);

                                    var unlockStatus = await UnlockAppointment();

                                    ApptNotes = await GetNoteForAppointment(SelectedAppointment);
                                    OriginalNote = ApptNotes;

                                    if (SelectedAppointment.IsRepeating)
                                    {
                                        await MessageBoxAsync("Unable to Save Changes", "Repeat Appointments cannot be modified from mobile.",
                                                     "OK");
                                        OnPropertyChanged("CanExecuteSaveAppointmentCommand");
                                    }
                                    else
                                    {
                                        await MessageBoxAsync("Unable to Save Changes", "Appointment changed between retrieve and update.\r\n\r\n Appointment has been reloaded.\r\n Please re-apply your changes.",
                                                    "OK");
                                    }

                                    PageModel.IsViewModelBusy = false;
                                }

                                PageModel.IsViewModelBusy = false;
                            }
                            else
                            {
                                // No appointment came back with the lock, so only the lock is
                                // released.
                                await UnlockAppointment();
                                PageModel.IsViewModelBusy = false;
                            }
                        }
                    }

                }
            };
        }


        /// <summary>
        /// Returns the stored note text, or an empty string when the detail call gives no object.
        /// The detail is requested by SelectedAppointment.Id. An error raises the alert and still
        /// returns the empty string.
        /// </summary>
        private async Task<string> GetNoteForAppointment(AppointmentInfo ai)
        {
            string tempNote = string.Empty;

            var apptDetailResult = await XFApp.dsProvider.GetAppointmentDetailAsync(SelectedAppointment.Id);

            if (apptDetailResult.IsError)
            {
                AlertExceptionMessage = apptDetailResult.ErrorMsg;
                MessagingCenter.Send(this, "DisplayExceptionAlert");
            }

            var tempAppointmentDetail = apptDetailResult.Object;

            if (tempAppointmentDetail != null)
            {
                tempNote = tempAppointmentDetail.ApptNote;
            }

            return tempNote;
        }

        /// <summary>
        /// Releases the server lock on SelectedAppointment, using its id as a string. On error it
        /// shows the code and message, clears this view model's own busy flag and returns false.
        /// </summary>
        private async Task<bool> UnlockAppointment()
        {
            var appointmentIdentifier = this.SelectedAppointment.Id.ToString();
            var unlockResult = await XFApp.dsProvider.UnlockAppointmentAsync(appointmentIdentifier);

            if (unlockResult.IsError)
            {
                this.AlertExceptionMessage = "Error unlocking appointment\r\n\r\n"
                                                + " Error Code: " + unlockResult.ErrorCode + "\r\n"
                                                + " Error Message: " + unlockResult.ErrorMsg;
                // Sent with BaseViewModel as the sender type, unlike the other alerts here, which
                // go out under SelectedAppointmentViewModel; each reaches a different set of
                // subscribers.
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return false;
            }
            return true;
        }






        /// <summary>
        /// Leaves PageModel null and subscribes to no messages; only the constructor that takes a
        /// page model wires up the panel.
        /// </summary>
        public SelectedAppointmentViewModel() { }

        public SelectedAppointmentViewModel(HomePageViewModel pageModel)
        {
            this.PageModel = pageModel;



            //When a new appointment is selected show details
            MessagingCenter.Subscribe<BaseViewModel>(this, "SelectedAppointmentChanged", (o) =>
            {

                // Only AppointmentControlViewModel and HomePageViewModel senders carry a
                // selection. Any other BaseViewModel sender, or a null selection, leaves the panel
                // as it is. A clone is kept as the save baseline before the panel loads.
                AppointmentInfo tempSelectedAppointment = null;


                if (o is AppointmentControlViewModel)
                {
                    tempSelectedAppointment = ((AppointmentControlViewModel)o).SelectedAppointment;
                }
                else if (o is HomePageViewModel)
                {
                    tempSelectedAppointment = ((HomePageViewModel)o).SelectedAppointment;
                }


                if (tempSelectedAppointment != null)
                {
                    this.SelectedAppointment = tempSelectedAppointment;
                    this.OriginalAppointment = SelectedAppointment.Clone();

                    this.LoadAppointmentIntoModel(SelectedAppointment);
                }
            });

            // Reloads the current selection from the server so refreshed data also appears here;
            // with nothing selected, the message is ignored.
            MessagingCenter.Subscribe<BaseViewModel>(this, "RefreshAppointmentList", (o1) =>
            {
                if (selectedAppointment != null)
                {
                    LoadAppointmentIntoModel(selectedAppointment);
                }
            });

            // Both popup types announce under BaseViewModel, so the sender's generic type
            // separates provider lists from resource lists. Their full AllItems lists are kept for
            // the name lookups.
            MessagingCenter.Subscribe<BaseViewModel>(this, "Models Loaded", (o2) =>
            {
                if (o2 is PopupListViewModel<ProviderInfo>)
                {
                    AllProviders = ((PopupListViewModel<ProviderInfo>)o2).AllItems;
                }
                else if (o2 is PopupListViewModel<ResourceInfo>)
                {
                    AllResources = ((PopupListViewModel<ResourceInfo>)o2).AllItems;
                }
            });



            // After each login the picklists are reloaded without waiting, the panel is emptied
            // and the selection is dropped, so nothing from the previous session stays visible.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", async (o3) =>
            {
                //Load picklists
                loadPickLists();


                IsPatientSelected = false;
                IsPatientOrPlaceholderSelected = false;
                ClearSelectedAppointmentViewFields();
                SelectedAppointment = null;
                IsNotesSaveEnabled = false;
                OnPropertyChanged(IsNotesSaveEnabledPropertyName);


                // Intake is active only when quick add is off; GlobalSettings.DefaultQuickAddValue
                // is passed as the default for the setting lookup.
                var tempIsQuickAdd = GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.QuickAddSettingKeyName,
                    GlobalSettings.DefaultQuickAddValue);
                IsPatientIntakeActive = !tempIsQuickAdd;
            });




            MessagingCenter.Subscribe<GlobalSettings>(this, "QuickAddSettingChanged", (o) =>
            {
                var tempIsQuickAdd = GlobalSettings.Singleton.GetAppSetting<bool>(GlobalSettings.QuickAddSettingKeyName,
                    GlobalSettings.DefaultQuickAddValue);
                IsPatientIntakeActive = !tempIsQuickAdd;
            });

            // Opens intake for a new patient, with no appointment, when the patient search asks
            // for it.
            MessagingCenter.Subscribe<PatientSearchViewModel>(this, "LaunchPatientIntakeRequested", async (o) =>
            {
                await XFApp.PushModalAsync(new NewPatientIntakePage(null, patientDropDownLists));
            });



            // Raising IsApptScheduleEnabled makes bindings run its computed getter again now that
            // the host version fields are set.
            MessagingCenter.Subscribe<BaseViewModel>(this, "HostInfoLoaded", (o) =>
            {
                //Is Appointment Schedule button enabled? Decision based on core versions.

                OnPropertyChanged(IsApptScheduleEnabledPropertyName);

                if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                {
                    IsOnMedisoft = true;
                }
                else
                {
                    IsOnMedisoft = false;
                }

                // The same threshold as the guarantor and diagnosis features: SystemEnum.Lytec at
                // 2020 or later, or SystemEnum.Medisoft at 24 or later. Field_CoreVersion must be
                // set by this point, since its Major is read directly.
                if (((HomePageViewModel.Field_System == SystemEnum.Lytec) && (HomePageViewModel.Field_CoreVersion.Major >= 2020))
                    || ((HomePageViewModel.Field_System == SystemEnum.Medisoft) && (HomePageViewModel.Field_CoreVersion.Major >= 24)))
                {
                    IsHostOn2024 = true;
                    IsOnPre24NotMedisoft = false;
                    IsOnMedisoftPre24 = false;

                    if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                    {
                        IsOnMedisoft24Plus = true;
                        IsOn24PlusNotMedisoft = false;
                    }
                    else
                    {
                        IsOnMedisoft24Plus = false;
                        IsOn24PlusNotMedisoft = true;
                    }

                }
                else
                {
                    IsHostOn2024 = false;
                    IsOnMedisoft24Plus = false;
                    IsOn24PlusNotMedisoft = false;

                    if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                    {
                        IsOnMedisoftPre24 = true;
                        IsOnPre24NotMedisoft = false;
                    }
                    else
                    {
                        IsOnMedisoftPre24 = false;
                        IsOnPre24NotMedisoft = true;
                    }
                }

                // SystemEnum.Lytec hosts label the field as an insured ID number and other hosts
                // as a policy number; phones add a colon.
                if (HomePageViewModel.Field_System == SystemEnum.Lytec)
                {
                    PolicyLabel = (Device.Idiom == TargetIdiom.Phone) ? "Insured ID Number/MBI:" : "Insured ID Number/MBI";
                }
                else
                {
                    PolicyLabel = (Device.Idiom == TargetIdiom.Phone) ? "Policy Number/MBI:" : "Policy Number/MBI";
                }
            });

            // Offers only the numbers that are present. The list holds the title, the cancel text,
            // a null entry, then a "Home Phone: ..." and/or "Cell Phone: ..." entry, and it is
            // sent back with the original sender. With neither number, nothing is sent.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LaunchPhoneDialer", (sender) =>
            {
                if (this.Phone.Trim() != "")
                {
                    List<string> phones;

                    if (this.Cell.Trim() != "")
                    {
                        phones = new List<string> { "Dial the following number now:", "Cancel", null, string.Format("Home Phone: {0}", this.Phone.Trim()), string.Format("Cell Phone: {0}", this.Cell.Trim()) };
                    }
                    else
                    {
                        phones = new List<string> { "Dial the following number now:", "Cancel", null, string.Format("Home Phone: {0}", this.Phone.Trim()) };
                    }

                    MessagingCenter.Send(sender, "DisplayActionSheet", phones);
                }
                else if (this.Cell.Trim() != "")
                {
                    List<string> phones;
                    phones = new List<string> { "Dial the following number now:", "Cancel", null, string.Format("Cell Phone: {0}", this.Cell.Trim()) };
                    MessagingCenter.Send(sender, "DisplayActionSheet", phones);
                }
            });

            MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", (sender, arg) =>
            {
                // Acts only on answers from a HomePage bound to this panel's home page view model.
                // Other pages using the same action-sheet message are ignored, and so is a null
                // answer.
                if ((sender.GetType() == typeof(HomePage)) && (((HomePage)sender).BindingContext == this.PageModel) && (arg != null))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var dialer = Xamarin.Forms.DependencyService.Get<global::Common.Controls.DependencyServices.IDialerService>();

                        if (dialer != null)
                        {
                            // Strips the label and formatting before dialing. "Home Phone: (555)
                            // 123-4567" loses its label, is trimmed, loses both parentheses to
                            // become "555 123-4567", and has its space turned into a dash, giving
                            // "555-123-4567". Answers such as "Cancel" contain neither label and
                            // dial nothing.
                            if (arg.Contains("Home Phone") || arg.Contains("Cell Phone"))
                            {
                                var target = arg.Replace("Home Phone:", "");
                                target = target.Replace("Cell Phone:", "");
                                target = target.Trim().Replace("(", "");
                                target = target.Replace(")", "");
                                target = target.Replace(" ", "-");
                                dialer.Call(target);
                            }
                        }
                    });

                }
            });

            // Dialer failures arrive from the dialer service with the error text and are shown in
            // a message box that is not awaited.
            MessagingCenter.Subscribe<global::Common.Controls.DependencyServices.IDialerService, string>(this, "DisplayDialerError", (sender2, arg2) =>
            {
                this.MessageBoxAsync("Dialer Exception", arg2,
                "OK");
            });
        }


        /// <summary>
        /// Runs as async void, so callers never wait for it. An id of 0 with no patient name
        /// empties the panel. A nonzero id loads appointment detail. An id of 0 with a patient
        /// loads only that patient's detail, and notes cannot be saved.
        /// </summary>
        private async void LoadAppointmentIntoModel(AppointmentInfo appointmentInfo)
        {
            if ((appointmentInfo.Id == 0) && (string.IsNullOrEmpty(appointmentInfo.PatientName)))
            {
                //print new rbv blank
                IsPatientSelected = false;
                IsPatientOrPlaceholderSelected = false;
                IsNotesSaveEnabled = false;
                UnableToSaveReason = (Device.Idiom == TargetIdiom.Phone) ? "You must select an appointment to edit a note!"
                                                                        : "You must select an appointment to save a note!";
                ClearSelectedAppointmentViewFields();
            }
            else
            {
                // The panel is cleared before each fetch so that fields the new detail does not
                // fill, such as the address when no primary address comes back, do not keep the
                // previous selection's values.
                IsViewModelBusy = true;

                IsPatientOrPlaceholderSelected = true;
                IsPatientSelected = true;
                //Need to clear the fields before loading appt info IF choose patient or appointment from Remote Board
                ClearSelectedAppointmentViewFields();


                if (appointmentInfo.Id != 0) //Appt
                {
                    var apptDetailResult = await XFApp.dsProvider.GetAppointmentDetailAsync(appointmentInfo.Id);

                    // An error is reported but the method carries on; a null Object then skips all
                    // detail loading, and only the busy flag is cleared.
                    if (apptDetailResult.IsError)
                    {
                        this.AlertExceptionMessage = apptDetailResult.ErrorMsg;
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                    }

                    var tempAppointmentDetail = apptDetailResult.Object;

                    if (tempAppointmentDetail != null)
                    {
                        ApptNotes = tempAppointmentDetail.ApptNote;
                        OriginalNote = ApptNotes;

                        // Saving is allowed only when the detail has loaded, the appointment is
                        // not repeating and it has a patient; each refusal gets its reason text
                        // chosen by idiom.
                        if (appointmentInfo.IsRepeating)
                        {
                            UnableToSaveReason = (Device.Idiom == TargetIdiom.Phone) ? "Cannot edit note for repeating appointments."
                                                                        : "Cannot save note for repeating appointments.";
                            IsNotesSaveEnabled = false;
                        }
                        else if (appointmentInfo.Patient == null)
                        {
                            IsNotesSaveEnabled = false;
                            UnableToSaveReason = (Device.Idiom == TargetIdiom.Phone) ? "You must select an appointment with a patient to edit a note!"
                                : "You must select an appointment with a patient to save a note!";
                        }
                        else
                        {
                            IsNotesSaveEnabled = true;
                            UnableToSaveReason = "";
                        }

                        // The server's appointment, when present, replaces the one passed in,
                        // becomes SelectedAppointment, and is cloned as the save baseline.
                        if (tempAppointmentDetail.AppointmentInfo != null)
                        {
                            LoadAppointmentInfoIntoModel(tempAppointmentDetail.AppointmentInfo);
                            SelectedAppointment = tempAppointmentDetail.AppointmentInfo;
                            OriginalAppointment = SelectedAppointment.Clone();
                        }
                        else
                        {
                            LoadAppointmentInfoIntoModel(appointmentInfo);
                            SelectedAppointment = appointmentInfo;
                            OriginalAppointment = SelectedAppointment.Clone();
                        }

                        // Without patient detail the appointment is treated as a template and its
                        // description becomes the name.
                        if (tempAppointmentDetail.PatientDetail != null)
                        {
                            LoadPatientDetailIntoModel(tempAppointmentDetail.PatientDetail);

                            if (HomePageViewModel.Field_System == SystemEnum.Lytec)
                            {
                                // For SystemEnum.Lytec, diagnoses load by the patient's Id.
                                // LoadDiagnosesForSelectedPatient is started without waiting, so
                                // the list can be replaced after this method has cleared its busy
                                // flag.
                                LoadDiagnosesForSelectedPatient(tempAppointmentDetail.PatientDetail.Patient.Id);
                            }
                        }
                        else //Template
                        {
                            PatientName = appointmentInfo.AppointmentDescription;
                            IsPatientSelected = false;

                        }


                        // For SystemEnum.Medisoft, the appointment's own case overrides the
                        // insurance values LoadPatientDetailIntoModel just took from billing, and
                        // diagnoses load by case number. With no case, the insurance, case and
                        // copay fields are blanked and the diagnosis list becomes twelve numbered
                        // blanks.
                        if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                        {
                            if (appointmentInfo.SelectedCase != null)
                            {
                                PrimaryInsurance = appointmentInfo.SelectedCase.Insurance1Code;
                                PrimaryPolicyNo = appointmentInfo.SelectedCase.Insurance1PolicyNumber;
                                SecondaryInsurance = appointmentInfo.SelectedCase.Insurance2Code;
                                SecondaryPolicyNo = appointmentInfo.SelectedCase.Insurance2PolicyNumber;
                                TertiaryInsurance = appointmentInfo.SelectedCase.Insurance3Code;
                                TertiaryPolicyNo = appointmentInfo.SelectedCase.Insurance3PolicyNumber;
                                CaseNo = appointmentInfo.SelectedCase.CaseNumber.ToString();
                                CaseDesc = appointmentInfo.SelectedCase.Description;

                                LoadDiagnosesForSelectedPatient(CaseNo);
                            }
                            else
                            {
                                PrimaryInsurance = "";
                                PrimaryPolicyNo = "";
                                SecondaryInsurance = "";
                                SecondaryPolicyNo = "";
                                TertiaryInsurance = "";
                                TertiaryPolicyNo = "";
                                CaseNo = "";
                                CaseDesc = "";

                                CoPay = "";

                                DiagnosesList = new ObservableCollection<DiagnosisCode>();
                                InitializeDiagnosesNumbers();
                            }
                        }
                    }

                    IsViewModelBusy = false;
                }
                else //RBV
                {
                    // Patient-only path: detail is fetched by the patient's ChartId, and notes are
                    // blanked with saving disabled because no appointment is selected.
                    var patientDetailResult = await XFApp.dsProvider.GetPatientDetailAsync(appointmentInfo.Patient.ChartId);

                    if (patientDetailResult.IsError)
                    {
                        this.AlertExceptionMessage = patientDetailResult.ErrorMsg;
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                    }

                    var tempPatientDetail = patientDetailResult.Object;

                    ApptNotes = "";
                    IsNotesSaveEnabled = false;
                    UnableToSaveReason = (Device.Idiom == TargetIdiom.Phone) ? "You must select an appointment to edit a note!"
                        : "You must select an appointment to save a note!";

                    if (tempPatientDetail != null)
                    {
                        // If the detail has no patient record, the name comes from the patient
                        // passed in; billing and address still come from the detail.
                        if (tempPatientDetail.Patient!=null)
                        {
                            LoadPatientInfoIntoModel(tempPatientDetail.Patient);
                        }
                        else
                        {
                            LoadPatientInfoIntoModel(appointmentInfo.Patient);
                        }


                        LoadPatientDetailIntoModel(tempPatientDetail);


                        if (HomePageViewModel.Field_System == SystemEnum.Lytec)
                        {
                            LoadDiagnosesForSelectedPatient(appointmentInfo.Patient.ChartId);
                        }
                    }

                    if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                    {
                        // SystemEnum.Medisoft hosts take insurance from the patient's default
                        // case, overriding the billing values, and load diagnoses by its case
                        // number. With no detail or no default case, the diagnosis list is reset
                        // to twelve numbered blanks.
                        if ((tempPatientDetail != null) && (tempPatientDetail.PatientBilling.DefaultCase != null))
                        {
                            PrimaryInsurance = tempPatientDetail.PatientBilling.DefaultCase.Insurance1Code;
                            PrimaryPolicyNo = tempPatientDetail.PatientBilling.DefaultCase.Insurance1PolicyNumber;
                            SecondaryInsurance = tempPatientDetail.PatientBilling.DefaultCase.Insurance2Code;
                            SecondaryPolicyNo = tempPatientDetail.PatientBilling.DefaultCase.Insurance2PolicyNumber;
                            TertiaryInsurance = tempPatientDetail.PatientBilling.DefaultCase.Insurance3Code;
                            TertiaryPolicyNo = tempPatientDetail.PatientBilling.DefaultCase.Insurance3PolicyNumber;
                            CaseNo = tempPatientDetail.PatientBilling.DefaultCase.CaseNumber.ToString();
                            CaseDesc = tempPatientDetail.PatientBilling.DefaultCase.Description;

                            LoadDiagnosesForSelectedPatient(CaseNo);
                        }
                        else
                        {
                            DiagnosesList = new ObservableCollection<DiagnosisCode>();
                            InitializeDiagnosesNumbers();
                        }

                    }

                    IsViewModelBusy = false;
                }
            }



        }

        /// <summary>
        /// Fills name, time, reason, status, colour, provider and resource from an appointment. The
        /// callers clear the panel first, so any field not set here stays empty.
        /// </summary>
        private void LoadAppointmentInfoIntoModel(AppointmentInfo appointmentInfo)
        {

            //Medisoft Options
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec)
            {
                // Uses the logged-in user's system rather than Field_System: SystemEnum.Lytec sets
                // IsRBVVisible to false.
                IsRBVVisible = false;
            }
            else
            {
                IsRBVVisible = true;
            }

            // Appointments without a patient show their description as the name. Otherwise the
            // name joins FirstName and MI directly, then a space and LastName. An empty Age gives
            // an empty PatientAge; any other value gives "Age " plus the value.
            if (appointmentInfo.Patient != null) //Maybe None, if blocked time?
            {
                if (String.IsNullOrEmpty(appointmentInfo.Patient.Age))
                {
                    PatientName = appointmentInfo.Patient.FirstName + appointmentInfo.Patient.MI + " " + appointmentInfo.Patient.LastName;
                    PatientAge = string.Empty;
                }
                else
                {
                    PatientName = appointmentInfo.Patient.FirstName + appointmentInfo.Patient.MI + " " + appointmentInfo.Patient.LastName;
                    PatientAge = "Age " + appointmentInfo.Patient.Age;
                }
            }
            else //Blocked Time
            {
                PatientName = appointmentInfo.AppointmentDescription;
            }


           

            //default blank for new RBV here
            if (appointmentInfo.StartDateTime.Date == DateTime.MinValue.Date)
            {
                // A start date equal to DateTime.MinValue's date marks an appointment with no
                // time, so the time, reason and status lines stay blank.
                ApptDetail = "";
                ApptDetail2 = "";
                ApptReason = "";
                ApptStatus = "";
            }
            else
            {
                // Pads the duration so the tablet's first line lines up with the second. oldLength
                // is the start time plus duration and newLength is the second line's length; the
                // padding adds their difference plus jumpSize. For 9:00 AM to 9:30 AM on a tablet,
                // " (30 Min)" is 9 long, oldLength 16 and newLength 17, so the duration is padded
                // to 12 with three trailing spaces. On phones the same times give newLength 14 and
                // a target of 9, so nothing is added.
                var apptDuration = " (" + GetApptDuration(appointmentInfo.StartDateTime, appointmentInfo.EndDateTime) + ")";


                /* Adding careful space padding to attempt alignment */

                //First calc time string with current padding
                var oldLength = (appointmentInfo.StartDateTime.ToString("h:mm tt") + apptDuration).Length;

                //Second calc time string that exist with new number pattern.
                var newLength = Device.Idiom == TargetIdiom.Phone ? (appointmentInfo.StartDateTime.ToString("h:mm") + " - "
                                            + appointmentInfo.EndDateTime.ToString("h:mm tt")).Length


                                                : (appointmentInfo.StartDateTime.ToString("h:mm tt") + " - "
                                             + appointmentInfo.EndDateTime.ToString("h:mm tt")).Length;


                const int PAD_SIZE = 2;
                var jumpSize = PAD_SIZE;

                var workOrFlex = newLength > 17;

                // jumpSize grows to 3 when the lengths differ and the second line is over 17
                // characters or exceeds the first by more than 1. For 10:00 AM to 11:30 AM on a
                // tablet, newLength 19 against oldLength 24 gives 3. The target of 16-5+3=14 is
                // below the duration's length of 16, so PadRight leaves it unchanged.
                if ((workOrFlex == true) || ((newLength - oldLength) > 1))
                {
                    if (oldLength != newLength)
                    {
                        jumpSize = 3;
                    }
                }

                apptDuration = apptDuration.PadRight(apptDuration.Length + (newLength - oldLength) + jumpSize, ' ');


                // Phones show only the date on this line, and the start-end range with a single
                // AM/PM on the second. Other idioms put date, start time and padded duration on
                // the first line and a full range on the second.
                ApptDetail = (Device.Idiom == TargetIdiom.Phone) ? appointmentInfo.StartDateTime.ToString("MM/dd/yyyy")
                                                            : appointmentInfo.StartDateTime.ToString("MMM dd") + " - " + appointmentInfo.StartDateTime.ToString("h:mm tt") + apptDuration;
                ApptDetail2 = Device.Idiom == TargetIdiom.Phone ? appointmentInfo.StartDateTime.ToString("h:mm") + " - " + appointmentInfo.EndDateTime.ToString("h:mm tt")
                                                            : appointmentInfo.StartDateTime.ToString("h:mm tt") + " - " + appointmentInfo.EndDateTime.ToString("h:mm tt");
                ApptReason = appointmentInfo.Reason;


               

                // Statuses with system-specific names get the SystemEnum.Medisoft wording, the
                // SystemEnum.Lytec wording, or both joined for any other system. A status not
                // listed here leaves ApptStatus unchanged.
                if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.BeingSeen)
                    ApptStatus = "Being Seen";
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Cancelled)
                    ApptStatus = "Cancelled";
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Checked_In)
                {
                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
                    {
                        ApptStatus = "Checked In";
                    }
                    else if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec)
                    {
                        ApptStatus = "Waiting";
                    }
                    else
                    {
                        ApptStatus = "Checked In - Waiting";
                    }
                }
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Checked_Out)
                {
                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
                    {
                        ApptStatus = "Checked Out";
                    }
                    else if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec)
                    {
                        ApptStatus = "Completed";
                    }
                    else
                    {
                        ApptStatus = "Checked Out - Completed";
                    }
                }
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Confirmed)
                    ApptStatus = "Confirmed";
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Missed)
                    ApptStatus = "Missed";
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Rescheduled)
                    ApptStatus = "Rescheduled";
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Unconfirmed)
                {

                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
                    {
                        ApptStatus = "Unconfirmed";
                    }
                    else if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec)
                    {
                        ApptStatus = "Pending";
                    }
                    else
                    {
                        ApptStatus = "Unconfirmed - Pending";
                    }
                }
                else if (appointmentInfo.AppointmentStatus == AppointmentStatusEnum.Late)
                    ApptStatus = "Late";
            }





            // A missing colour becomes white (255, 255, 255), the same value
            // ClearSelectedAppointmentViewFields uses.
            if (appointmentInfo.AppointmentColor == null)
            {
                AppointmentColor = new AppointmentColor
                {
                    Blue = 255,
                    Green = 255,
                    Red = 255
                };
            }
            else
            {
                AppointmentColor = appointmentInfo.AppointmentColor;
            }




            // The lookups rely on AllProviders and AllResources from "Models Loaded". Any
            // exception here, including one from a list that has not been set yet, becomes an
            // alert message instead of stopping the load.
            try
            {
                var tempSelectedProvider = AllProviders.Where(i => i.UserId == appointmentInfo.ProviderCode).FirstOrDefault();

                // A matched provider shows its Name, an empty ProviderCode shows "(no provider)",
                // and an unmatched code shows nothing.
                if (tempSelectedProvider != null)
                {
                    ProviderName = tempSelectedProvider.Name;
                }
                else if (appointmentInfo.ProviderCode == "")
                {
                    ProviderName = "(no provider)";
                }
                else
                {
                    ProviderName = "";
                }

                if (AllResources.Count > 0)
                {
                    var tempSelectedResource = AllResources.Where(i => i.Id == appointmentInfo.ResourceId).FirstOrDefault();

                    if (tempSelectedResource != null)
                    {
                        ResourceName = tempSelectedResource.Name;
                    }
                    else
                    {
                        ResourceName = "";
                    }
                }
                else
                {
                    ResourceName = "";
                }


            }
            catch (Exception ex)
            {
                AlertExceptionMessage = ProcessExceptionMessage(ex);
                MessagingCenter.Send(this, "DisplayExceptionAlert");
            }
        }

        /// <summary>
        /// Sets only the name and age, with the same formatting as the appointment path.
        /// </summary>
        private void LoadPatientInfoIntoModel(PatientInfo patientInfo)
        {
            if (String.IsNullOrEmpty(patientInfo.Age))
            {
                PatientName = patientInfo.FirstName + patientInfo.MI + " " + patientInfo.LastName;
                PatientAge = string.Empty;
            }
            else
            {
                PatientName = patientInfo.FirstName + patientInfo.MI + " " + patientInfo.LastName;
                PatientAge = "Age " + patientInfo.Age;
            }
        }




        /// <summary>
        /// Copies address, demographics, insurance, copay, balance, referrer and guarantor data
        /// from a patient detail; nothing is set when Patient is null.
        /// </summary>
        private void LoadPatientDetailIntoModel(PatientDetail patientDetail)
        {
            if (patientDetail.Patient != null)
            {
                if (patientDetail.Patient.PrimaryAddress != null)
                {
                    Address1 = patientDetail.Patient.PrimaryAddress.Address1;

                    // With a second address line, the zip goes on the end of CityState and Zip is
                    // left empty; otherwise Zip is shown on its own. City C, State S and Zip Z
                    // give "C, S Z" in the first case, and "C, S" plus "Z" in the second.
                    if (!string.IsNullOrEmpty(patientDetail.Patient.PrimaryAddress.Address2))
                    {
                        Address2 = patientDetail.Patient.PrimaryAddress.Address2;
                        CityState = patientDetail.Patient.PrimaryAddress.City + ", " + patientDetail.Patient.PrimaryAddress.State + " " + patientDetail.Patient.PrimaryAddress.Zip;
                        Zip = string.Empty;
                    }
                    else
                    {
                        Address2 = string.Empty;
                        CityState = patientDetail.Patient.PrimaryAddress.City + ", " + patientDetail.Patient.PrimaryAddress.State;
                        Zip = patientDetail.Patient.PrimaryAddress.Zip;
                    }
                }

                // DateTime.MinValue's date means no birth date and shows empty; any other date
                // uses the culture's short date format.
                if (patientDetail.Patient.DOB.Date == DateTime.MinValue.Date)
                {
                    DOB = "";
                }
                else
                {
                    DOB = patientDetail.Patient.DOB.ToShortDateString();
                }
                Gender = patientDetail.Patient.Gender;
                Phone = patientDetail.Patient.HomePhone;
                Cell = patientDetail.Patient.MobilePhone;

                PrimaryInsurance = patientDetail.PatientBilling.PrimaryInsCarrier;
                PrimaryPolicyNo = patientDetail.PatientBilling.PrimaryPolicyNo;
                SecondaryInsurance = patientDetail.PatientBilling.SecondaryInsCarrier;
                SecondaryPolicyNo = patientDetail.PatientBilling.SecondaryPolicyNo;
                TertiaryInsurance = patientDetail.PatientBilling.TertiaryInsCarrier;
                TertiaryPolicyNo = patientDetail.PatientBilling.TertiaryPolicyNo;
                // Only SystemEnum.Medisoft fills the case fields here, from the default case;
                // LoadAppointmentIntoModel may then override them with the appointment's own case.
                if ((HomePageViewModel.Field_System == SystemEnum.Medisoft)
                   && (patientDetail.PatientBilling.DefaultCase != null))
                {
                    CaseNo = patientDetail.PatientBilling.DefaultCase.CaseNumber.ToString();
                    CaseDesc = patientDetail.PatientBilling.DefaultCase.Description;
                }

                CoPay = patientDetail.PatientBilling.CopayAmount.ToString("C");
                Balance = patientDetail.PatientBilling.AccountBalance.ToString("C");

                if (string.IsNullOrEmpty(patientDetail.PatientBilling.RefProvider))
                {
                    ReferringProviderName = string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(patientDetail.PatientBilling.RefProviderPhone))
                    {
                        ReferringProviderName = patientDetail.PatientBilling.RefProvider;
                    }
                    else
                    {
                        ReferringProviderName = patientDetail.PatientBilling.RefProvider + " - " + patientDetail.PatientBilling.RefProviderPhone;
                    }
                }


                // A null AccountBalanceDetails gives an empty list.
                GuarantorAccountList = new ObservableCollection<AccountBalanceDetail>(
                                                    patientDetail.PatientBilling.AccountBalanceDetails ?? new AccountBalanceDetail[0]);

                //Create Dialog Box for Guarantor list
                if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
                {
                    // The title names the case's guarantor, or the patient when the guarantor is
                    // the patient's own ChartId or there is no default case. Hosts other than
                    // SystemEnum.Medisoft leave the title unchanged.
                    if (patientDetail.PatientBilling.DefaultCase != null)
                    {
                        if (patientDetail.PatientBilling.DefaultCase.Guarantor == patientDetail.Patient.ChartId)
                        {
                            GuarantorDialogTitle = "Guarantor: " + patientDetail.Patient.ChartId + " - " + patientDetail.Patient.FN_LN;
                        }
                        else
                        {
                            GuarantorDialogTitle = "Guarantor: " + patientDetail.PatientBilling.DefaultCase.Guarantor + " - " + patientDetail.PatientBilling.DefaultCase.GuarantorName;
                        }
                    }
                    else
                    {
                        GuarantorDialogTitle = "Guarantor: " + patientDetail.Patient.ChartId + " - " + patientDetail.Patient.FN_LN;
                    }

                }

            }
        }


        /// <summary>
        /// Empties every displayed field, resets the colour to white and the diagnosis list to
        /// twelve numbered blanks, and hides any open guarantor dialog. SelectedAppointment,
        /// OriginalNote and the save flags are left as they are.
        /// </summary>
        private void ClearSelectedAppointmentViewFields()
        {
            PatientName = "";
            PatientAge = "";
            ApptDetail = "";
            ApptDetail2 = "";
            ApptReason = "";
            ApptStatus = "";
            AppointmentColor = new AppointmentColor
            {
                Blue = 255,
                Green = 255,
                Red = 255
            };
            ApptNotes = "";
            ProviderName = "";
            ResourceName = "";

            Address1 = "";
            Address2 = "";
            CityState = "";
            Zip = "";
            DOB = "";
            Gender = "";
            Phone = "";
            Cell = "";

            PrimaryInsurance = "";
            PrimaryPolicyNo = "";
            SecondaryInsurance = "";
            SecondaryPolicyNo = "";
            TertiaryInsurance = "";
            TertiaryPolicyNo = "";
            CaseNo = "";
            CaseDesc = "";

            CoPay = "";
            Balance = "";
            ReferringProviderName = "";

            DiagnosesList = new ObservableCollection<DiagnosisCode>();

            GuarantorAccountList = new ObservableCollection<AccountBalanceDetail>();
            InitializeDiagnosesNumbers();

            if (GuarantorListDialogViewModel != null)
            {
                GuarantorListDialogViewModel.IsDialogVisible = false;
            }
        }







        /// <summary>
        /// Formats end minus start as minutes when under one hour, otherwise as whole hours plus
        /// any leftover minutes, with a singular label below two hours. 30 minutes gives "30 Min",
        /// 1.5 hours gives "1 Hour 30 Min", 2.25 hours gives "2 Hours 15 Min", and exactly 1 hour
        /// gives "1 Hour " with a trailing space.
        /// </summary>
        public string GetApptDuration(DateTime startDate, DateTime endDate)
        {
            var apptDuration = endDate.Subtract(startDate);

            var hourText = (apptDuration.TotalHours < 2) ? " Hour " : " Hours ";

            string hourVal = string.Empty;

            // Whole hours come from the TotalHours text cut at the decimal point. The invariant
            // culture makes that separator "." in every locale, which the IndexOf search depends
            // on.
            string totalHours = apptDuration.TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (totalHours.IndexOf(".") > -1)
            {
                hourVal = totalHours.Substring(0, totalHours.IndexOf("."));
            }
            else
            {
                hourVal = totalHours;
            }

            if (apptDuration.TotalHours < 1)
            {
                return apptDuration.Minutes.ToString() + " Min";
            }
            else
            {
                return hourVal + hourText + ((apptDuration.Minutes > 0) ? apptDuration.Minutes.ToString() + " Min" : "");
            }
        }




        /// <summary>
        /// Fetches the patient drop-down lists after login and is not awaited by its caller. An
        /// error raises an alert sent with SelectedAppointmentViewModel as the sender type. The
        /// result's Object is stored either way.
        /// </summary>
        private async void loadPickLists()
        {
            var getPatientDropDownListsResult = await XFApp.dsProvider.GetPatientDropDownListsAsync();

            if (getPatientDropDownListsResult.IsError)
            {
                var errorPrefix = "Error loading patient DropDown lists";
                this.AlertExceptionMessage = errorPrefix + ": " + getPatientDropDownListsResult.ErrorMsg;
                MessagingCenter.Send<SelectedAppointmentViewModel>(this, "DisplayExceptionAlert");
            }

            patientDropDownLists = getPatientDropDownListsResult.Object;
        }


        /// <summary>
        /// Loads the diagnosis list for a patient id or case number, inside a ScopeExit given one
        /// action that sets IsViewModelBusy and one that clears it. It waits 100 ms first, and
        /// calls the server only on hosts meeting the IsHostOn2024 threshold; on older hosts
        /// DiagnosesList is left as it is. An error empties the list and raises an alert, and
        /// either way the list is then padded to twelve.
        /// </summary>
        private async void LoadDiagnosesForSelectedPatient(string ID)
        {
            using (new ScopeExit(() => { IsViewModelBusy = true; }, () => { IsViewModelBusy = false; }))
            {
                await Task.Delay(100);

                if (((HomePageViewModel.Field_System == SystemEnum.Lytec) && (HomePageViewModel.Field_CoreVersion.Major >= 2020))
                    || ((HomePageViewModel.Field_System == SystemEnum.Medisoft) && (HomePageViewModel.Field_CoreVersion.Major >= 24)))
                {
                    var getPatientDiagnosisCodesResult = await XFApp.dsProvider.GetPatientDiagnosisCodesAsync(ID);

                    if (getPatientDiagnosisCodesResult.IsError)
                    {
                        this.AlertExceptionMessage = getPatientDiagnosisCodesResult.ErrorMsg;
                        DiagnosesList = new ObservableCollection<DiagnosisCode>();
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                    }
                    else
                    {
                        DiagnosesList = new ObservableCollection<DiagnosisCode>(
                                                            getPatientDiagnosisCodesResult.Object ?? new DiagnosisCode[0]);
                    }
                    InitializeDiagnosesNumbers();
                }
            }
        }


        /// <summary>
        /// Numbers the first twelve entries "1" to "12" and appends numbered blank entries up to
        /// twelve. Three codes become 1 to 3 followed by nine blanks numbered 4 to 12. Entries past
        /// the twelfth keep their own Number.
        /// </summary>
        private void InitializeDiagnosesNumbers()
        {
            for (int i = 0; i < 12; i++)
            {
                if (DiagnosesList.Count > i)
                {
                    DiagnosesList[i].Number = (i + 1).ToString();
                }
                else
                {
                    DiagnosesList.Add(new DiagnosisCode() { Number = (i + 1).ToString() });
                }
            }
        }




        /// <summary>
        /// Builds a new dialog view model each time from the current title, balance text and
        /// guarantor account list. Its completion callback adds one to the dialog's ItemCount when
        /// completed is true, the second callback returns null, and the final argument is false.
        /// </summary>
        private void CreateGuarantorAccountListDialogViewModel()
        {
            GuarantorListDialogViewModel = new DialogSimpleListGuarantorViewModel<AccountBalanceDetail>(
                                                                                            GuarantorDialogTitle,
                                                                                            Balance,
                                                                                            GuarantorAccountList,
             (completed, selectedItem) =>
             {
                 if (completed)
                 {
                     GuarantorListDialogViewModel.ItemCount++;
                 }
             },
             (currentItemList) =>
             {
                 return null;
             },
            false);
        }

    }
}
