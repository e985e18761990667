/*
 * Builds and submits a charge for one patient appointment from a list of review sections. Before
 * submitting, the user can change the provider, date of service, facility and, on the Medisoft
 * system, the case. The constructor stores the patient identity, starts loading facilities,
 * providers and cases from XFApp.dsProvider without waiting, and wires the commands. Each picker
 * command replaces a dialog view-model property that the page binds to, and the dialog's
 * completion callback writes the chosen value back here. Submit turns ChargeReviewSections into
 * BillingPostDetail records, validates them, posts the charge and closes two modal pages, while
 * Cancel closes one.
 */
namespace ELLERA.Common.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ELLERA.Common.Models;
    using ELLERA.Common.Pages;
    using ELLERA.Common.Services;
    using global::Common.Controls.DependencyServices;
    using Xamarin.Forms;

    /// <summary>
    /// Holds the editable charge header and the review sections; the identity fields assigned in
    /// the constructor are read-only and copied unchanged into the BillingPost.
    /// </summary>
    public class ChargeReviewViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Appointment sent with the billing post; CreateBillingPost replaces it with 0 when the
        /// system is Medisoft, the core version is 24 or higher and no case is selected.
        /// </summary>
        private readonly int _appointmentId;
        private readonly DateTime _birthDate;
        private readonly string _chartId;
        private readonly string _patientFirstName;
        private readonly string _patientLastName;
        private readonly string _socialSecurityNumber;
        /// <summary>
        /// Mixes procedure sections, those with a non-null ProcedureCodeValue, with a notes
        /// section; both kinds are converted separately on submit.
        /// </summary>
        private ObservableCollection<ChargeReviewSectionViewModel> _chargeReviewSections;
        private DateTime _dateOfService;
        /// <summary>
        /// Filled by InitializeData and used as the item source of every facility dialog; it
        /// becomes an empty collection when the service result's Object is null.
        /// </summary>
        private ObservableCollection<FacilityInfo> _facilities;
        private string _facilityCode;
        private string _facilityName;
        private string _longFacilityName;
        private string _providerId;
        private string _providerName;
        private ObservableCollection<ProviderInfo> _providers;
        /// <summary>
        /// On Medisoft, item 0 is a "{none}" entry with CaseNumber -1; on other systems the
        /// collection is empty.
        /// </summary>
        public ObservableCollection<CaseInfo> _cases;

        /// <summary>
        /// The dialog view models start as default instances so the page has non-null bindings
        /// before any picker is opened; the picker commands replace them.
        /// </summary>
        private DialogDateTimePickerViewModel _dateTimePickerDialogViewModel = new DialogDateTimePickerViewModel();

        private DialogSimpleListViewModel<FacilityInfo> _facilityListDialogViewModel =
            new DialogSimpleListViewModel<FacilityInfo>();

        private DialogMessageViewModel _messageDialogViewModel = new DialogMessageViewModel();

        private DialogSimpleListViewModel<ProviderInfo> _providerListDialogViewModel =
            new DialogSimpleListViewModel<ProviderInfo>();

        private ChargeEntryPatientViewModel _patient;


        #endregion Fields

        /// <summary>
        /// Indicates whether the view is in a collapsed or expanded mode
        /// </summary>
        private bool isCollapseVisible;

        public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";

        #region Commands

        /// <summary>
        /// The ExpandCommand instance.
        /// </summary>
        private Command expandCommand;

        public const string ExpandCommandPropertyName = "ExpandCommand";

        /// <summary>
        /// The CollapseCommand instance.
        /// </summary>
        private Command collapseCommand;

        public const string CollapseCommandPropertyName = "CollapseCommand";

        /// <summary>
        /// The MakeCallCommand instance.
        /// </summary>
        private Command makeCallCommand;

        public const string MakeCallCommandPropertyName = "MakeCallCommand";

        private ObservableCollection<PickerOption> _menuOptions;

        #endregion Commands

        /// <summary>
        /// Replaced by CreateMenuOptionsViewModel each time the more-options menu is opened.
        /// </summary>
        private DialogSimpleListViewModel<Models.PickerOption> _menuOptionListDialogViewModel =
            new DialogSimpleListViewModel<Models.PickerOption>();

        private Models.CaseInfo selectedCaseInfo;

        public const string SelectedCaseInfoPropertyName = "SelectedCaseInfo";

        private string caseName;

        public const string CaseNamePropertyName = "CaseName";

        private DialogSimpleListCaseViewModel<Models.CaseInfo> _caseListDialogViewModel =
            new DialogSimpleListCaseViewModel<Models.CaseInfo>();

        /// <summary>
        /// -1 is the "no case" value, the same number carried by the "{none}" entry and sent as
        /// CaseNumber when nothing is chosen.
        /// </summary>
        private int caseNumber = -1;

        public const string CaseNumberPropertyName = "SelectedCaseNumber";

        /// <summary>
        /// Set once in the constructor from HomePageViewModel.Field_System; later changes to that
        /// static are not picked up.
        /// </summary>
        private bool isOnMedisoft;

        public const string IsOnMedisoftPropertyName = "IsOnMedisoft";

        #region Constructors

        public ChargeReviewViewModel(int appointmentId, string chartId, string patientFirstName,
            string patientLastName, DateTime birthDate, string socialSecurityNumber)
        {
            if(HomePageViewModel.Field_System == Models.SystemEnum.Medisoft)
            {
                this.IsOnMedisoft = true;
            }
            else
            {
                this.IsOnMedisoft = false;
            }

            // InitializeData is async void, so the constructor returns before the lists are loaded
            // and they stay null until the awaited calls finish. chartId is passed as an argument
            // because _chartId is only assigned on the following lines.
            InitializeData(chartId);
            _appointmentId = appointmentId;
            _chartId = chartId;
            _patientFirstName = patientFirstName;
            _patientLastName = patientLastName;
            _birthDate = birthDate;
            _socialSecurityNumber = socialSecurityNumber;

            ChangeProviderCommand = new Command(OnChangeProviderCommandExecuted, CanExecuteChangeProviderCommand);
            ChangeDateOfServiceCommand = new Command(OnChangeDateOfServiceCommandExecuted,
                CanExecuteChangeDateOfServiceCommand);
            ChangeFacilityCommand = new Command(OnChangeFacilityCommandExecuted, CanExecuteChangeFacilityCommand);
            SelectCaseCommand = new Command(OnSelectCaseCommandExecuted, CanExecuteSelectCaseCommand);
            CancelCommand = new Command(OnCancelCommandExecuted, CanExecuteCancelCommand);
            SubmitCommand = new Command(OnSubmitCommandExecuted, CanExecuteSubmitCommand);
            MoreMenuOptionsCommand = new Command(OnMoreMenuOptionsCommandExecuted, CanExecuteMoreMenuOptionsCommand);

            // MessagingCenter delivers this message from any sender, so the handler checks that
            // the sender is a ChargeReviewPage bound to this exact instance. Other pages' answers
            // are therefore ignored.
            MessagingCenter.Subscribe<object, string>(
                this,
                "DisplayActionSheetAnswer",
                (sender, arg) =>
                {
                    // If reponse is from this page
                    if (sender.GetType() == typeof(ChargeReviewPage) && ((BindableObject) sender).BindingContext == this)
                    {
                        // A null answer is ignored and nothing is dialed.
                        if (arg != null)
                        {
                            // The dialer service is fetched and called on the UI thread; if no
                            // IDialerService is registered, nothing happens.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var dialerService = DependencyService.Get<IDialerService>();

                                if (dialerService != null)
                                {
                                    // Only answers containing one of these two labels are dialed;
                                    // any other action-sheet choice is dropped.
                                    if (arg.Contains("Home Phone") || arg.Contains("Cell Phone"))
                                    {
                                        // The label is stripped, the result trimmed, then
                                        // parentheses removed and spaces turned into dashes. For
                                        // example, "Cell Phone: (555) 123 4567" becomes "(555) 123
                                        // 4567", then "555 123 4567", then "555-123-4567".
                                        var telnumber = arg.Replace("Home Phone:", "");
                                        telnumber = telnumber.Replace("Cell Phone:", "");
                                        telnumber = telnumber.Trim().Replace("(", "");
                                        telnumber = telnumber.Replace(")", "");
                                        telnumber = telnumber.Replace(" ", "-");

                                        dialerService.Call(telnumber);
                                    }
                                }
                            });
                        }
                    }
                });
        }

        #endregion Constructors

        #region Properties

        public DateTime BirthDate => _birthDate;

        public ICommand CancelCommand { protected set; get; }

        public ICommand ChangeDateOfServiceCommand { protected set; get; }

        public ICommand ChangeFacilityCommand { protected set; get; }

        public ICommand ChangeProviderCommand { protected set; get; }

        /// <summary>
        /// Alias of ChangeFacilityCommand, so both bindings open the same facility dialog.
        /// </summary>
        public ICommand SelectFacilityCommand => ChangeFacilityCommand;

        /// <summary>
        /// Alias of ChangeProviderCommand.
        /// </summary>
        public ICommand SelectProviderCommand => ChangeProviderCommand;

        public ICommand SelectCaseCommand { protected set; get; }

        public ObservableCollection<ChargeReviewSectionViewModel> ChargeReviewSections
        {
            set { SetProperty(ref _chargeReviewSections, value); }
            get { return _chargeReviewSections; }
        }

        public string ChartId => _chartId;

        /// <summary>
        /// The setter also raises DateOfServiceAMPM, because that text is derived from this field
        /// and has no setter of its own.
        /// </summary>
        public DateTime DateOfService
        {
            set
            {
                SetProperty(ref _dateOfService, value);
                OnPropertyChanged(nameof(DateOfServiceAMPM));
            }

            get { return _dateOfService; }
        }


        /// <summary>
        /// Uses the 12-hour clock, so hour 14, minute 5 renders as "2:05" followed by the current
        /// culture's PM designator.
        /// </summary>
        public string DateOfServiceAMPM => _dateOfService.ToString("MM/dd/yyyy h:mm tt");

        public DialogDateTimePickerViewModel DateTimePickerDialogViewModel
        {
            set
            {
                SetProperty(ref _dateTimePickerDialogViewModel, value);
            }

            get { return _dateTimePickerDialogViewModel; }
        }

        public string FacilityCode
        {
            set
            {
                SetProperty(ref _facilityCode, value);
            }

            get { return _facilityCode; }
        }

        public DialogSimpleListViewModel<FacilityInfo> FacilityListDialogViewModel
        {
            set
            {
                SetProperty(ref _facilityListDialogViewModel, value);
            }

            get { return _facilityListDialogViewModel; }
        }

        /// <summary>
        /// LongFacilityName is built from the FacilityCode already set, so the code must be
        /// assigned before the name, as CreateFacilityViewModel does. With code "01" and name
        /// "Main", it becomes "01 - Main".
        /// </summary>
        public string FacilityName
        {
            set
            {
                LongFacilityName = FacilityCode + " - " + value;

                SetProperty(ref _facilityName, value);
            }

            get { return _facilityName; }
        }

        public string LongFacilityName
        {
            set
            {
                SetProperty(ref _longFacilityName, value);
            }

            get { return _longFacilityName; }
        }


        public DialogMessageViewModel MessageDialogViewModel
        {
            set
            {
                SetProperty(ref _messageDialogViewModel, value);
            }

            get { return _messageDialogViewModel; }
        }

        public string PatientFirstName => _patientFirstName;

        public string PatientLastName => _patientLastName;

        public string ProviderId
        {
            set
            {
                SetProperty(ref _providerId, value);
            }

            get { return _providerId; }
        }

        public DialogSimpleListViewModel<ProviderInfo> ProviderListDialogViewModel
        {
            set
            {
                SetProperty(ref _providerListDialogViewModel, value);
            }

            get { return _providerListDialogViewModel; }
        }

        public string ProviderName
        {
            set
            {
                SetProperty(ref _providerName, value);
            }

            get { return _providerName; }
        }

        public ICommand SubmitCommand { protected set; get; }

        public ICommand MoreMenuOptionsCommand { protected set; get; }

        public ChargeEntryPatientViewModel Patient
        {
            get { return _patient; }
            set
            {
                SetProperty(ref _patient, value);
            }
        }

        /// <summary>
        /// Indicates whether the view is in a collapsed or expanded mode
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

        #region Commands

        /// <summary>
        /// The command for expanding view
        /// </summary>
        public Command ExpandCommand => expandCommand ??
                                        (expandCommand = new Command(ExecuteExpandCommand()));

        /// <summary>
        /// Returns the action for ExpandCommand, which is created on first access and cached in
        /// expandCommand.
        /// </summary>
        Action ExecuteExpandCommand()
        {
            return () =>
            {
                IsCollapseVisible = true;
            };
        }

        /// <summary>
        /// The command for collapsing view
        /// </summary>
        public Command CollapseCommand => collapseCommand ??
                                          (collapseCommand = new Command(ExecuteCollapseCommand()));

        /// <summary>
        /// Returns the action for the cached CollapseCommand; it only flips IsCollapseVisible to
        /// false.
        /// </summary>
        Action ExecuteCollapseCommand()
        {
            return () =>
            {
                IsCollapseVisible = false;
            };
        }

        /// <summary>
        /// The command for makeCall
        /// </summary>
        public Command MakeCallCommand => makeCallCommand ??
                                          (makeCallCommand = new Command(ExecuteMakeCallCommand()));

        /// <summary>
        /// Sends "LaunchPhoneDialer" typed as BaseViewModel, so only subscribers registered for
        /// that sender type receive it. No number is dialed here; dialing happens in the
        /// "DisplayActionSheetAnswer" handler set up in the constructor.
        /// </summary>
        Action ExecuteMakeCallCommand()
        {
            return () =>
            {

                MessagingCenter.Send(this as BaseViewModel, "LaunchPhoneDialer");
                return;
            };
        }

        #endregion Commands


        public DialogSimpleListViewModel<Models.PickerOption> MenuOptionDialogViewModel
        {
            set { SetProperty(ref _menuOptionListDialogViewModel, value); }
            get { return _menuOptionListDialogViewModel; }
        }

        /// <summary>
        /// The setter assigns without raising a change notification; CreateMenuOptionsViewModel
        /// rebuilds the backing list directly.
        /// </summary>
        public ObservableCollection<Models.PickerOption> MenuOptions
        {
            set
            {
                this._menuOptions = value;
            }
            get { return this._menuOptions; }
        }

        public DialogSimpleListCaseViewModel<Models.CaseInfo> CaseListDialogViewModel
        {
            set { SetProperty(ref _caseListDialogViewModel, value); }
            get { return _caseListDialogViewModel; }
        }

        public Models.CaseInfo SelectedCaseInfo
        {
            set { SetProperty(ref selectedCaseInfo, value, "SelectedCaseInfo"); }
            get { return selectedCaseInfo; }
        }

        public string CaseName
        {
            set { SetProperty(ref caseName, value, CaseNamePropertyName); }
            get
            {
                return caseName;
            }
        }

        /// <summary>
        /// Raises its change notification under the name "SelectedCaseNumber", taken from
        /// CaseNumberPropertyName.
        /// </summary>
        public int SelectedCaseNumber
        {
            set { SetProperty(ref caseNumber, value, CaseNumberPropertyName); }
            get
            {
                return caseNumber;
            }
        }

        public bool IsOnMedisoft
        {
            set { SetProperty(ref isOnMedisoft, value, IsOnMedisoftPropertyName); }
            get
            {
                return isOnMedisoft;
            }
        }

        #endregion Properties

        #region Static Methods

        /// <summary>
        /// A section counts as a procedure section only when it has a procedure code; every other
        /// section is treated as notes.
        /// </summary>
        private static bool IsProcedureReviewSection(ChargeReviewSectionViewModel chargeReviewSection)
        {
            return chargeReviewSection.ProcedureCodeValue != null;
        }

        /// <summary>
        /// Null, empty or non-numeric text gives 0, so "2.5" returns 2.5 and "abc" returns 0.
        /// Parsing follows the current culture's number format.
        /// </summary>
        private static decimal ParseUnits(string unitsString)
        {
            if (!decimal.TryParse(unitsString, out decimal units))
            {
                units = 0;
            }

            return units;
        }

        #endregion Static Methods

        #region Private Methods

        /// <summary>
        /// Every CanExecute method returns true, so all the commands stay enabled at all times.
        /// </summary>
        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        private bool CanExecuteChangeDateOfServiceCommand()
        {
            return true;
        }

        private bool CanExecuteChangeFacilityCommand()
        {
            return true;
        }

        private bool CanExecuteChangeProviderCommand()
        {
            return true;
        }

        private bool CanExecuteSelectCaseCommand()
        {
            return true;
        }

        private bool CanExecuteSubmitCommand()
        {
            return true;
        }

        private bool CanExecuteMoreMenuOptionsCommand()
        {
            return true;
        }

        /// <summary>
        /// A null provider leaves both fields unchanged; the name is shown as "Last, First".
        /// </summary>
        private void ChangeProvider(ProviderInfo provider)
        {
            if (provider != null)
            {
                ProviderId = provider.UserId;
                ProviderName = $"{provider.LastName}, {provider.FirstName}";
            }
        }

        /// <summary>
        /// Awaits two modal pops in a row, so the second pop starts only after the first has
        /// completed.
        /// </summary>
        private async Task CloseChargeEntryPopupsAsync()
        {
            await XFApp.PopModalAsync();
            await XFApp.PopModalAsync();
        }

        /// <summary>
        /// Takes the first non-procedure section and makes one BillingPostDetail per field, using
        /// the field's Name as the BillingNote. First throws InvalidOperationException if there is
        /// no such section. The query is lazy and runs when CreateBillingPost calls ToArray.
        /// </summary>
        private IEnumerable<BillingPostDetail> ConvertNotesReviewSection2BillingPostDetails()
        {
            var billingNotes = ChargeReviewSections.First(chargeReviewSection => !IsProcedureReviewSection(chargeReviewSection))
                .ChargeReviewSectionFields.Select(chargeReviewSectionField =>
                {
                    var billingPostDetail = new BillingPostDetail {BillingNote = chargeReviewSectionField.Name};
                    return billingPostDetail;
                });

            return billingNotes;
        }

        private IEnumerable<BillingPostDetail> ConvertProcedureReviewSections2BillingPostDetails()
        {
            // Makes one detail per procedure section, in section order. Like the notes query, it
            // is lazy and is only evaluated inside CreateBillingPost.
            var procedureCodes = ChargeReviewSections.Where(chargeReviewSection => IsProcedureReviewSection(chargeReviewSection))
                .Select(chargeReviewSection =>
                {
                    // A missing modifier field becomes a null modifier on the detail.
                    var codeModifier1 = chargeReviewSection.ChargeReviewSectionFields.FirstOrDefault(o =>
                            o.FieldType == ChargeReviewSectionFieldType.ProcedureModifier1);

                    var codeModifier2 = chargeReviewSection.ChargeReviewSectionFields.FirstOrDefault(o =>
                            o.FieldType == ChargeReviewSectionFieldType.ProcedureModifier2);

                    var codeModifier3 = chargeReviewSection.ChargeReviewSectionFields.FirstOrDefault(o =>
                            o.FieldType == ChargeReviewSectionFieldType.ProcedureModifier3);

                    var codeModifier4 = chargeReviewSection.ChargeReviewSectionFields.FirstOrDefault(o =>
                            o.FieldType == ChargeReviewSectionFieldType.ProcedureModifier4);

                    var unitsString = chargeReviewSection.ChargeReviewSectionFields.FirstOrDefault(o =>
                            o.FieldType == ChargeReviewSectionFieldType.Units)
                        ?.Value;

                    // A missing, unparsable or zero units value is sent as 1, so "" and "0" both
                    // give Units = 1, while "3" gives 3. Only exactly zero is replaced, so a
                    // negative value passes through unchanged.
                    if (ParseUnits(unitsString) == 0)
                    {
                        unitsString = "1";
                    }

                    // DiagnosisCodes gathers the values of every DiagnosisCode field in the
                    // section, in field order.
                    var billingPostDetail = new BillingPostDetail
                    {
                        ProcedureCode = chargeReviewSection.ProcedureCodeValue,
                        ProcedureModifier1 = codeModifier1 == null ? null : codeModifier1.Value,
                        ProcedureModifier2 = codeModifier2 == null ? null : codeModifier2.Value,
                        ProcedureModifier3 = codeModifier3 == null ? null : codeModifier3.Value,
                        ProcedureModifier4 = codeModifier4 == null ? null : codeModifier4.Value,
                        Units = ParseUnits(unitsString),
                        DiagnosisCodes = chargeReviewSection
                            .ChargeReviewSectionFields
                            .Where(o => o.FieldType == ChargeReviewSectionFieldType.DiagnosisCode)
                            .Select(o => o.Value)
                            .ToArray()
                    };

                    return billingPostDetail;
                });

            return procedureCodes;
        }

        private BillingPost CreateBillingPost()
        {
            var procedureCodes = ConvertProcedureReviewSections2BillingPostDetails();
            var billingNotes = ConvertNotesReviewSection2BillingPostDetails();

            // Starts from the constructor's appointment id; only the Medisoft branch below can
            // replace it.
            var apppoinmentId = _appointmentId;

            if(HomePageViewModel.Field_System == Models.SystemEnum.Medisoft)
            {
                // Only version Medisoft 24 and up support case selection.
                if(HomePageViewModel.Field_CoreVersion.Major >= 24)
                {
                    if(SelectedCaseNumber == -1)
                    {
                        // When posting a charge through the app instead of through a scheduled appointment in MediSoft,
                        // the appoinmentId field is required be set to 0, instead of -1, which indicates no case
                        // was selected.
                        apppoinmentId = 0;
                    }
                }
            }

            // Union puts procedure details before notes and drops any detail that compares equal
            // to one already added. CaseNumber stays -1 when no case was chosen.
            var billingPost = new BillingPost
            {
                AppointmentId = apppoinmentId,
                BirthDate = BirthDate,
                ChartID = ChartId,
                DateFrom = DateOfService,
                Facility = FacilityCode,
                PatientFirstName = PatientFirstName,
                PatientLastName = PatientLastName,
                PatientSocialSecurity = _socialSecurityNumber,
                ProviderID = ProviderId,
                Details = procedureCodes.Union(billingNotes).ToArray(),
                CaseNumber = SelectedCaseNumber
            };

            return billingPost;
        }

        /// <summary>
        /// Builds a fresh dialog each time it is opened. The current facility is preselected only
        /// when both its code and its name match a list entry.
        /// </summary>
        private void CreateFacilityViewModel()
        {
            FacilityListDialogViewModel = new DialogSimpleListViewModel<FacilityInfo>(
                "Facilities",
                _facilities,
                (completed, selectedItem) =>
                {
                    // A cancelled dialog leaves the facility unchanged; on completion, the code is
                    // set before the name so LongFacilityName uses the new code.
                    if (completed)
                    {
                        FacilityCode = selectedItem.Code;
                        FacilityName = selectedItem.Name;
                    }
                },
                currentItemList =>
                {
                    var selectedItem = currentItemList.FirstOrDefault(x =>
                        x.Code == FacilityCode && x.Name == FacilityName);

                    return selectedItem;
                });
        }

        /// <summary>
        /// Builds a fresh provider dialog each time; the current provider is preselected by UserId
        /// alone.
        /// </summary>
        private void CreateProviderViewModel()
        {
            ProviderListDialogViewModel = new DialogSimpleListViewModel<ProviderInfo>(
                "Provider",
                _providers,
                (completed, selectedItem) =>
                {
                    if (completed)
                    {
                        ProviderId = selectedItem.UserId;
                        ProviderName = $"{selectedItem.LastName}, {selectedItem.FirstName}";
                    }
                },
                currentItemList =>
                {
                    var selectedItem = currentItemList.FirstOrDefault(x => x.UserId == ProviderId);

                    return selectedItem;
                });
        }

        /// <summary>
        /// If a case dialog with items already exists, it is shown again and its default selection
        /// reset instead of being rebuilt; otherwise a new one is built from _cases.
        /// </summary>
        private void CreateCaseViewModel()
        {
            if (this.CaseListDialogViewModel != null && this.CaseListDialogViewModel.AllItems != null && this.CaseListDialogViewModel.AllItems.Count > 0)
            {
                this.CaseListDialogViewModel.IsDialogVisible = true;
                this.CaseListDialogViewModel.ResetSelectedDefault();
                return;
            }

            CaseListDialogViewModel = new DialogSimpleListCaseViewModel<CaseInfo>(
                "Case",
                _cases,
                (completed, selectedItem) =>
                {
                    if (completed)
                    {
                        // Choosing the "{none}" entry clears the selection back to -1 with an
                        // empty CaseName.
                        if (selectedItem.CaseNumber == -1)
                        {
                            SelectedCaseInfo = null;
                            SelectedCaseNumber = -1;
                            CaseName = "";
                        }
                        else
                        {
                            SelectedCaseInfo = selectedItem;
                            SelectedCaseNumber = selectedItem.CaseNumber;
                            // For example, case 12 with description "Injury" is shown as "12 -
                            // Injury".
                            CaseName = $"{selectedItem.CaseNumber.ToString()} - {selectedItem.Description}";
                        }

                    }
                },
                currentItemList =>
                {
                    // With no case selected, nothing is preselected, even though "{none}" is in
                    // the list.
                    if (SelectedCaseInfo == null)
                        return null;

                    var selectedItem = currentItemList.FirstOrDefault(x => x.CaseNumber == SelectedCaseNumber);

                    return selectedItem;
                }, true);
        }

        private void CreateTestFacilityViewModel()
        {
        }

        private void CreateTestProviderViewModel()
        {
        }

        /// <summary>
        /// Loads facilities, providers and then cases one after another; a null Object from any
        /// call becomes an empty list instead of an exception.
        /// </summary>
        private async void InitializeData(string chartId)
        {
            var providerFacilities = await XFApp.dsProvider.GetFacilitiesAsync();
            _facilities = new ObservableCollection<FacilityInfo>(providerFacilities.Object ?? new FacilityInfo[] { });
            var providerProviders = await XFApp.dsProvider.GetProvidersAsync();
            _providers = new ObservableCollection<ProviderInfo>(providerProviders.Object ?? new ProviderInfo[] { });

            if (HomePageViewModel.Field_System == Models.SystemEnum.Medisoft)
            {
                var providerCases = await XFApp.dsProvider.SearchCasesAsync(chartId);
                _cases = new ObservableCollection<CaseInfo>(providerCases.Object ?? new CaseInfo[] { });
                // The "{none}" entry is inserted at index 0, so it heads the case list ahead of
                // the service results.
                var addNone = new CaseInfo();
                addNone.CaseNumber = -1;
                addNone.Description = "{none}";
                _cases.Insert(0, addNone);
            }
            else
            {
                _cases = new ObservableCollection<CaseInfo>(new CaseInfo[] { });
            }

            // If SelectedCaseInfo was assigned while the loads were awaited, the case number and
            // display name are rebuilt from it.
            if (this.SelectedCaseInfo != null)
            { 
                this.SelectedCaseNumber = this.SelectedCaseInfo.CaseNumber;
                this.CaseName = $"{this.SelectedCaseNumber.ToString()} - {this.SelectedCaseInfo.Description}";
            }
        }

        /// <summary>
        /// Pops one modal page, then sends "CancelOnChargeReview" with this instance as the sender,
        /// then unsubscribes from "DisplayActionSheetAnswer" so the dialer handler stops receiving
        /// answers.
        /// </summary>
        private async void OnCancelCommandExecuted()
        {
            await XFApp.PopModalAsync();

            MessagingCenter.Send(this, "CancelOnChargeReview");
            MessagingCenter.Unsubscribe<object, string>(this, "DisplayActionSheetAnswer");
        }

        /// <summary>
        /// Opens a date-time dialog seeded with the current date of service; cancelling keeps the
        /// old value, and completing updates both DateOfService and DateOfServiceAMPM.
        /// </summary>
        private void OnChangeDateOfServiceCommandExecuted()
        {
            DateTimePickerDialogViewModel = new DialogDateTimePickerViewModel("Date of Service", DateOfService, (completed, newDateTime) =>
            {
                if (completed)
                {
                    DateOfService = newDateTime;
                }

            });
        }

        private void OnChangeFacilityCommandExecuted()
        {
            CreateFacilityViewModel();
        }

        private void OnChangeProviderCommandExecuted()
        {
            CreateProviderViewModel();
        }

        /// <summary>
        /// The same version check is applied again in CreateBillingPost, where it decides whether
        /// the appointment id becomes 0.
        /// </summary>
        private void OnSelectCaseCommandExecuted()
        {
            // Only version Medisoft 24 and up support case selection.
            if (HomePageViewModel.Field_System == Models.SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 24)
            {
                CreateCaseViewModel();
            }
            else
            {
                // The message box is not awaited, so the command returns before the user closes
                // it.
                MessageBoxAsync("Upgrade Required", "Case selection is only available with Medisoft version 24 or higher.", "OK");
            }
        }

        /// <summary>
        /// IsViewModelBusy blocks a second submit while the awaits below run; only the
        /// validation-failure branch clears it again.
        /// </summary>
        private async void OnSubmitCommandExecuted()
        {
            if (IsViewModelBusy)
            {
                return;
            }

            IsViewModelBusy = true;

            var billingPost = CreateBillingPost();
            // The post is built and validated before anything is sent, so invalid input never
            // reaches PostBillingAsync.
            var validationErrors = billingPost.Validate();

            if (validationErrors.Count() == 0)
            {
                // The charge is posted first, then the two modal pages are closed, and only after
                // that are the messages sent and the subscription removed.
                await SubmitBillingPostAsync(billingPost);
                await CloseChargeEntryPopupsAsync();

                MessagingCenter.Send(this as BaseViewModel, "UnsubscribeToEvents");
                MessagingCenter.Unsubscribe<object, string>(this, "DisplayActionSheetAnswer");
            }
            else
            {
                IsViewModelBusy = false;
                var errorMessage = "";
                // Errors are joined with newlines and no trailing newline, so "A" and "B" become
                // "A\nB".
                foreach (var validationError in validationErrors)
                {
                    errorMessage += (errorMessage != "") ? "\n" : "";
                    errorMessage += validationError;
                }
                await MessageBoxAsync("Error", errorMessage, "OK");
            }
        }


        private void OnMoreMenuOptionsCommandExecuted()
        {
            CreateMenuOptionsViewModel();
        }

        /// <summary>
        /// "RefreshAppointmentList" is sent after the post completes, whatever boolean SubmitCharge
        /// returns.
        /// </summary>
        private async Task SubmitBillingPostAsync(BillingPost billingPost)
        {
            var success = await SubmitCharge(billingPost);
            MessagingCenter.Send(this as BaseViewModel, "RefreshAppointmentList");
        }

        /// <summary>
        /// Returns the boolean Object carried by the PostBillingAsync result.
        /// </summary>
        private async Task<bool> SubmitCharge(BillingPost billingPost)
        {
            var billingPostResult = await XFApp.dsProvider.PostBillingAsync(billingPost);
            return billingPostResult.Object;
        }

        /// <summary>
        /// Rebuilds the menu each time it is opened. Option "4" is added only on Medisoft, and
        /// choosing it still goes through the version check in OnSelectCaseCommandExecuted.
        /// </summary>
        private void CreateMenuOptionsViewModel()
        {

            _menuOptions = new ObservableCollection<PickerOption>();
            _menuOptions.Add(new Models.PickerOption { ID = "1", Description = "Provider" });
            _menuOptions.Add(new Models.PickerOption { ID = "2", Description = "Date Of Service" });
            _menuOptions.Add(new Models.PickerOption { ID = "3", Description = "Facility" });

            if (HomePageViewModel.Field_System == Models.SystemEnum.Medisoft)
            {
                _menuOptions.Add(new Models.PickerOption { ID = "4", Description = "Case" });
            }

            MenuOptionDialogViewModel = new DialogSimpleListViewModel<Models.PickerOption>(
                "Menu Options", _menuOptions,
                (completed, selectedItem) =>
                {
                    if (completed)
                    {
                        // Each ID runs the command of the matching picker, so a menu choice
                        // behaves like tapping that picker directly.
                        switch (selectedItem.ID)
                        {
                            case "1":
                                ChangeProviderCommand.Execute(null);
                                break;
                            case "2":
                                ChangeDateOfServiceCommand.Execute(null);
                                break;
                            case "3":
                                ChangeFacilityCommand.Execute(null);
                                break;
                            case "4":
                                SelectCaseCommand.Execute(null);
                                break;
                        }
                    }
                },
                currentItemList =>
                {
                    // No option has an empty ID, so this lookup never matches and the menu opens
                    // with nothing preselected.
                    var selectedItem = currentItemList.FirstOrDefault(x =>
                        x.ID == "");

                    return selectedItem;
                });
        }

        #endregion Private Methods
    }
}
