/*
 * Drives the charge-entry screen for one appointment. The constructor wires the commands and
 * starts InitializeData, which loads the case, facility, provider and template data, then sets
 * SelectedTemplateOption; that setter calls LoadSelectedTemplate to build ChargeSections. Sections
 * raise events for adding diagnoses, procedures and new field types and for editing free text, and
 * the handlers open search or list dialogs. Their results go back into the section or into
 * SelectedMultiItems and SelectedTimers, and the template is then reloaded so the extra sections
 * come before the template ones. On submit, selected fields from all sections are grouped by field
 * type and become either a review view model on a modal page or a BillingPost that is validated
 * and posted. IsViewModelBusy is shared by the loaders and the submit path, and SelectedCaseNumber
 * (-1 for none) feeds both the diagnosis pull and the posted appointment id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.Services;

namespace ELLERA.Common.ViewModels
{
	public class ChargeEntryViewModel : ChargeBaseViewModel
	{

		/// <summary>
		/// InitializeData fills _facilities and _cases, which serve as the item lists for the
		/// facility and case dialogs; both stay null until that asynchronous load reaches them.
		/// </summary>
		public ObservableCollection<FacilityInfo> _facilities;
		public ObservableCollection<CaseInfo> _cases;

		/// <summary>
		/// Maps modifier positions 0 to 3 to their review field types. The Count of this table (4)
		/// decides how many modifier fields each procedure gets in review, however many modifiers
		/// were entered.
		/// </summary>
		private static readonly Dictionary<int, ChargeReviewSectionFieldType>
			_procedureModifierIndex2ModifierFieldTypeMappings = new Dictionary<int, ChargeReviewSectionFieldType>
			{
				{ 0, ChargeReviewSectionFieldType.ProcedureModifier1 },
				{ 1, ChargeReviewSectionFieldType.ProcedureModifier2 },
				{ 2, ChargeReviewSectionFieldType.ProcedureModifier3 },
				{ 3, ChargeReviewSectionFieldType.ProcedureModifier4 }
			};

		/// <summary>
		/// Taken from the appointment in InitializeData. A value of 0 or less triggers the
		/// default-case lookup there, and CreateBillingPost may send 0 in its place.
		/// </summary>
		private int _appointmentId;
		/// <summary>
		/// Read from the app settings in InitializeData; when true, submit opens the review page
		/// instead of posting directly.
		/// </summary>
		private bool _chargeReviewRequired;
		/// <summary>
		/// Read from the app settings in InitializeData; when true, LoadSelectedTemplate adds a
		/// section of the patient's pulled diagnoses before the template sections.
		/// </summary>
		private bool _pullDiagnosisRequired;
		/// <summary>
		/// CreateFacilityViewModel replaces this instance with a fully configured dialog each time
		/// the facility dialog is opened; the initial instance only keeps the binding non-null
		/// until then.
		/// </summary>
		private DialogSimpleListViewModel<FacilityInfo>
			_facilityListDialogViewModel = new DialogSimpleListViewModel<FacilityInfo>();
		private string _facilityCode;
		private string _facilityName;
		/// <summary>
		/// Set only from the FacilityName setter, as "code - name".
		/// </summary>
		private string _longFacilityName;
		private ChargeEntryPatientViewModel _patient;
		private string _providerId;
		private string _providerName;
		private DialogSimpleListViewModel<ProviderInfo>
			_providerListDialogViewModel = new DialogSimpleListViewModel<ProviderInfo>();
		private ObservableCollection<ProviderInfo> _providers;

		/// <summary>
		/// Toggled by ExpandCommand and CollapseCommand.
		/// </summary>
		private bool isCollapseVisible;
		/// <summary>
		/// Sets and gets the IsCollapseVisible property.
		/// </summary>
		public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";

		/// <summary>
		/// Created lazily by the ExpandCommand getter and cached; collapseCommand and
		/// makeCallCommand follow the same pattern.
		/// </summary>
		private Command expandCommand;
		/// <summary>
		/// The <see cref="ExpandCommand" /> property's name.
		/// </summary>
		public const string ExpandCommandPropertyName = "ExpandCommand";

		private Command collapseCommand;
		/// <summary>
		/// The <see cref="CollapseCommand" /> property's name.
		/// </summary>
		public const string CollapseCommandPropertyName = "CollapseCommand";

		private Command makeCallCommand;
		/// <summary>
		/// The <see cref="MakeCallCommand" /> property's name.
		/// </summary>
		public const string MakeCallCommandPropertyName = "MakeCallCommand";

		// More Menu Options
		private ObservableCollection<PickerOption> _menuOptions;
		/// <summary>
		/// Replaced by CreateMenuOptionsViewModel each time the More menu is opened.
		/// </summary>
		private DialogSimpleListViewModel<PickerOption>
			_menuOptionListDialogViewModel = new DialogSimpleListViewModel<PickerOption>();

		// Collection for available options.
		private ObservableCollection<PickerOption> availableTemplateOptions;

		// The selected picker option.
		private PickerOption selectedTemplateOption;

		// MultiItem
		protected ObservableCollection<DiagnosisCode> DiagnosesList = new ObservableCollection<DiagnosisCode>();
		/// <summary>
		/// Holds the multi items the user added; they survive template reloads, so
		/// LoadSelectedTemplate can rebuild their sections each time. ChargeSectionAddNewField
		/// skips a code that is already in the list, so each code appears once.
		/// </summary>
		protected List<MultiItem> SelectedMultiItems = new List<MultiItem>();
		/// <summary>
		/// Holds at most one entry, because ChargeSectionAddNewField checks the description before
		/// adding the E/M timer.
		/// </summary>
		protected List<TimerItem> SelectedTimers = new List<TimerItem>();
		/// <summary>
		/// LoadSelectedMultiItemsAsync replaces this with a new collection on every call.
		/// </summary>
		protected ObservableCollection<SuperbillSection> MultiItemList = new ObservableCollection<SuperbillSection>();

		// Case
		private DialogSimpleListCaseViewModel<CaseInfo>
			_caseListDialogViewModel = new DialogSimpleListCaseViewModel<CaseInfo>();

		/// <summary>
		/// Null while no case is chosen, including after the user picks the {none} placeholder.
		/// </summary>
		private CaseInfo selectedCaseInfo;
		/// <summary>
		/// Sets and gets the SelectedCaseInfo property.
		/// </summary>
		public const string SelectedCaseInfoPropertyName = "SelectedCaseInfo";

		/// <summary>
		/// Shown as "number - description", for example "12 - Back pain"; empty when no case is
		/// chosen.
		/// </summary>
		private string caseName;
		/// <summary>
		/// Sets and gets the CaseName property.
		/// </summary>
		public const string CaseNamePropertyName = "CaseName";

		/// <summary>
		/// -1 is also the CaseNumber of the placeholder inserted at the top of _cases, so picking
		/// that entry restores this value. CreateBillingPost reads -1 to decide whether to send
		/// appointment id 0.
		/// </summary>
		private int caseNumber = -1;		//  -1: no case selected
		/// <summary>
		/// Sets and gets the SelectedCaseNumber property.
		/// </summary>
		public const string CaseNumberPropertyName = "SelectedCaseNumber";

		// System Identifier, Medisoft or Lytec
		private bool isOnMedisoft;
		/// <summary>
		/// Sets and gets the IsOnMedisoft property.
		/// </summary>
		public const string IsOnMedisoftPropertyName = "IsOnMedisoft";

		/// <summary>
		/// No backing field exists for this name: SelectTemplate is computed, and the
		/// SelectedTemplateOption setter raises this name so the label is read again.
		/// </summary>
		public const string SelectTemplatePropertyName = "SelectTemplate";

		/// <summary>
		/// The commands are created before InitializeData so bindings see them at once.
		/// InitializeData is async void, so the constructor returns before any data has loaded.
		/// </summary>
		public ChargeEntryViewModel(AppointmentInfo appointment) : base(false)
		{
		
			// Copies the global system choice into a bindable flag once; later changes to
			// Field_System are not reflected.
			if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
			{
				IsOnMedisoft = true;
			} else
            {
				IsOnMedisoft = false;
            }

			// Every CanExecute delegate below returns true, so these commands are always enabled;
			// the real guards are inside the handlers.
			ClearDataEntryCommand = new Command(OnClearDataEntryCommandExecuted, CanExecuteClearDataEntryCommand);
			SelectFacilityCommand = new Command(OnSelectFacilityCommandExecuted, CanExecuteSelectFacilityCommand);
			SelectProviderCommand = new Command(OnSelectProviderCommandExecuted, CanExecuteSelectProviderCommand);
			SelectCaseCommand = new Command(OnSelectCaseCommandExecuted, CanExecuteSelectCaseCommand);
			SubmitChargesCommand = new Command(OnSubmitChargesCommandExecuted, CanExecuteSubmitChargesCommand);
			MoreMenuOptionsCommand = new Command(OnMoreMenuOptionsCommandExecuted, CanExecuteMoreMenuOptionsCommand);

			InitializeData(appointment);

		}

		/// <summary>
		/// Creates no commands and loads no data, so all command properties stay null on this path.
		/// </summary>
		public ChargeEntryViewModel() : base(false)
		{
		}

		public ICommand ClearDataEntryCommand { get; protected set; }

		public string FacilityCode
		{
			get => _facilityCode;
			set => SetProperty(ref _facilityCode, value);
		}

		public DialogSimpleListViewModel<FacilityInfo> FacilityListDialogViewModel
		{
			get => _facilityListDialogViewModel;
			set => SetProperty(ref _facilityListDialogViewModel, value);
		}

		public string FacilityName
		{
			get => _facilityName;
			set
			{
				// Built from the current FacilityCode, so the code must be set before the name, as
				// CreateFacilityViewModel does. For example, code "01" followed by name "Main"
				// gives "01 - Main".
				LongFacilityName = FacilityCode + " - " + value;

				SetProperty(ref _facilityName, value);
			}
		}

		public string LongFacilityName
		{
			get => _longFacilityName;
			set => SetProperty(ref _longFacilityName, value);
		}

		public ChargeEntryPatientViewModel Patient
		{
			get => _patient;
			set => SetProperty(ref _patient, value);
		}

		public string ProviderId
		{
			get => _providerId;
			set => SetProperty(ref _providerId, value);
		}

		public DialogSimpleListViewModel<ProviderInfo> ProviderListDialogViewModel
		{
			get => _providerListDialogViewModel;
			set => SetProperty(ref _providerListDialogViewModel, value);
		}

		public string ProviderName
		{
			get => _providerName;
			set => SetProperty(ref _providerName, value);
		}

		public ICommand SelectFacilityCommand { get; protected set; }
		public ICommand SelectProviderCommand { get; protected set; }

		public ICommand SelectCaseCommand { get; protected set; }

		public ICommand SubmitChargesCommand { get; protected set; }

		public ICommand MoreMenuOptionsCommand { get; protected set; }

		public bool IsCollapseVisible
		{
			get { return this.isCollapseVisible; }

			set
			{
				SetProperty(ref this.isCollapseVisible, value,
					IsCollapseVisiblePropertyName);
			}
		}

		/// <summary>
		/// Gets the ExpandCommand.
		/// </summary>
		public Command ExpandCommand
		{
			// Created on first access and cached, so the bound view always gets the same instance.
			get { return expandCommand ?? (expandCommand = new Command(ExecuteExpandCommand())); }
		}

		/// <summary>
		/// Returns the action instead of running it; the Command wraps the returned lambda.
		/// </summary>
		private System.Action ExecuteExpandCommand()
		{
			return () =>
			{
				IsCollapseVisible = true;
			};
		}

		public Command CollapseCommand
		{
			get { return collapseCommand ?? (collapseCommand = new Command(ExecuteCollapseCommand())); }
		}

		private System.Action ExecuteCollapseCommand()
		{
			return () =>
			{
				IsCollapseVisible = false;
			};
		}

		public Command MakeCallCommand
		{
			get { return makeCallCommand ?? (makeCallCommand = new Command(ExecuteMakeCallCommand())); }
		}

		private System.Action ExecuteMakeCallCommand()
		{
			return () =>
			{
				// Only publishes the "LaunchPhoneDialer" message; whoever subscribes to it does
				// the dialing.
				MessagingCenter.Send<BaseViewModel>(this, "LaunchPhoneDialer");
			};
		}

		// Menu Options

		public DialogSimpleListViewModel<PickerOption> MenuOptionDialogViewModel
		{
			get => _menuOptionListDialogViewModel;
			set => SetProperty(ref _menuOptionListDialogViewModel, value);

		}

		public ObservableCollection<PickerOption> MenuOptions
		{
			get => _menuOptions;
			// Writes the field without raising a change notification; CreateMenuOptionsViewModel
			// assigns the backing field directly.
			set => _menuOptions = value;
		}

		public ObservableCollection<PickerOption> AvailableTemplateOptions
		{
			get => availableTemplateOptions;
			set => SetProperty(ref availableTemplateOptions, value);
		}

		public PickerOption SelectedTemplateOption
		{
			get => selectedTemplateOption;
			set
			{
				// Only a different option is stored and triggers a reload. Assigning the same
				// option again still raises SelectTemplate, so the label is re-read.
				if (value != selectedTemplateOption)
				{
					SetProperty(ref selectedTemplateOption, value);

					if (selectedTemplateOption != null)
					{
						// LoadSelectedTemplate is async void, so this setter returns before the
						// sections are rebuilt. The reload is keyed on Description, while the
						// label shows Name.
						LoadSelectedTemplate(selectedTemplateOption.Description);
					}
				}
				OnPropertyChanged(SelectTemplatePropertyName);
			}
		}


		// Case
		public DialogSimpleListCaseViewModel<CaseInfo> CaseListDialogViewModel
		{
			get => _caseListDialogViewModel;
			set => SetProperty(ref _caseListDialogViewModel, value);
		}

		public CaseInfo SelectedCaseInfo
		{
			get => selectedCaseInfo;
			set => SetProperty(ref selectedCaseInfo, value, SelectedCaseInfoPropertyName);
		}

		public string CaseName
		{
			get => caseName;
			set => SetProperty(ref caseName, value, CaseNamePropertyName);
		}

		public int SelectedCaseNumber
		{
			get => caseNumber;
			set => SetProperty(ref caseNumber, value, CaseNumberPropertyName);
		}

		public bool IsOnMedisoft
		{
			get => isOnMedisoft;
			set => SetProperty(ref isOnMedisoft, value, IsOnMedisoftPropertyName);
		}

		public string SelectTemplate
		{
			get
			{
				// Shows a prompt label until a template option is chosen.
				if (SelectedTemplateOption == null)
				{
					return "Select Template";
				}

				return SelectedTemplateOption.Name;
			}
		}

		private static void ConvertProcedureModifiers2ModifierReviewFields(
			ObservableCollection<string> procedureModifiers,
			ICollection<ChargeReviewSectionFieldViewModel> chargeReviewSectionFields)
		{
			// Always produces four modifier fields, one per mapping entry; positions past the
			// procedure's own modifiers get empty strings. For example, modifiers ["25"] give
			// Modifier1 = "25" and Modifier2 to Modifier4 = "".
			for (var modifierIndex = 0; modifierIndex < _procedureModifierIndex2ModifierFieldTypeMappings.Count;
				modifierIndex++)
				if (IsModifierPredefined(procedureModifiers.Count, modifierIndex))
					chargeReviewSectionFields.Add(new ChargeReviewSectionFieldViewModel(
						_procedureModifierIndex2ModifierFieldTypeMappings[modifierIndex], procedureModifiers[
							modifierIndex]));
				else
					chargeReviewSectionFields.Add(new ChargeReviewSectionFieldViewModel(
						_procedureModifierIndex2ModifierFieldTypeMappings[modifierIndex], string.Empty));
		}

		private static void ConvertProcedureUnits2UnitsReviewField(decimal units,
			ICollection<ChargeReviewSectionFieldViewModel>
				chargeReviewSectionFields)
		{
			// A units value of zero is shown as 1 in review, while any other value passes through
			// unchanged; for example, 0 becomes "1" and 2.5 stays "2.5".
			// ConvertSelectedProcedures2BillingPostDetails posts Units without this substitution.
			decimal
				unitsValue;

			if (decimal.TryParse(units.ToString(), out unitsValue) && unitsValue == decimal.Zero)
				unitsValue = decimal.One;

			chargeReviewSectionFields.Add(new ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType.Units,
				unitsValue.ToString()));
		}

		private static List<ChargeReviewSectionFieldViewModel>
			ConvertSelectedCannedTexts2BillingNoteReviewSections(
				IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
					chargeSectionFieldsGroupedByFieldType)
		{
			// Each selected canned text becomes one BillingNote review field with a null code;
			// with no canned-text group the result is an empty list.
			var chargeSectionFieldProceduresGroup =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(
					chargeSectionFieldsGroup =>
						chargeSectionFieldsGroup.Key == ChargeSectionFieldType.CannedText);

			var chargeReviewSectionFieldsForBillingNote =
				chargeSectionFieldProceduresGroup == null
					? new List<ChargeReviewSectionFieldViewModel>()
					: chargeSectionFieldProceduresGroup.Select(chargeSectionField =>
							new ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType.BillingNote,
								null, ((ChargeSectionFieldCannedTextViewModel) chargeSectionField).DisplayText))
						.ToList();

			return chargeReviewSectionFieldsForBillingNote;
		}

		private static List<ChargeReviewSectionFieldViewModel>
			ConvertSelectedTimers2BillingNoteReviewSections(
				IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
					chargeSectionFieldsGroupedByFieldType)
		{
			// Each timer field becomes a note of the form "E/M Timer <display> (hh:mm:ss) <code>".
			// Timer fields arrive here even when unselected, because
			// GroupAllChargeSectionFieldsByFieldType keeps them all.
			var chargeSectionFieldProceduresGroup =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(
					chargeSectionFieldsGroup =>
						chargeSectionFieldsGroup.Key == ChargeSectionFieldType.Timer);

			var chargeReviewSectionFieldsForBillingNote =
				chargeSectionFieldProceduresGroup == null
					? new List<ChargeReviewSectionFieldViewModel>()
					: chargeSectionFieldProceduresGroup.Select(chargeSectionField =>
							new ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType.BillingNote,
								null, "E/M Timer " + ((ChargeSectionFieldTimerViewModel) chargeSectionField).DisplayText + " (hh:mm:ss) " + ((ChargeSectionFieldTimerViewModel)chargeSectionField).Code ))
						.ToList();

			return chargeReviewSectionFieldsForBillingNote;
		}


		private static void ConvertSelectedDiagnosisCodes2DiagnosisReviewFields(
			IEnumerable<ChargeSectionFieldDiagnosisViewModel> selectedDiagnosiseCodes,
			List<ChargeReviewSectionFieldViewModel> chargeReviewSectionFields)
		{
			// Every procedure gets the same diagnosis fields: all diagnoses selected anywhere are
			// appended after that procedure's modifier and units fields.
			var chargeReviewSectionFieldsForDiagnosisCodes =
				selectedDiagnosiseCodes.Select(chargeSectionFieldDiagnosis =>
					new ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType.DiagnosisCode,
						chargeSectionFieldDiagnosis.Code, chargeSectionFieldDiagnosis.DisplayText));

			chargeReviewSectionFields.AddRange(chargeReviewSectionFieldsForDiagnosisCodes);
		}

		private static List<ChargeReviewSectionFieldViewModel>
			ConvertSelectedFreeTexts2BillingNoteReviewSections(
				IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
					chargeSectionFieldsGroupedByFieldType)
		{
			// Each selected free text becomes one BillingNote review field with a null code; with
			// no free-text group the result is an empty list.
			var chargeSectionFieldProceduresGroup =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(
					chargeSectionFieldsGroup =>
						chargeSectionFieldsGroup.Key == ChargeSectionFieldType.FreeText);

			var chargeReviewSectionFieldsForBillingNote =
				chargeSectionFieldProceduresGroup == null
					? new List<ChargeReviewSectionFieldViewModel>()
					: chargeSectionFieldProceduresGroup.Select(chargeSectionField =>
							new ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType.BillingNote,
								null, ((ChargeSectionFieldFreeTextViewModel) chargeSectionField).DisplayText))
						.ToList();

			return chargeReviewSectionFieldsForBillingNote;
		}


		private static IEnumerable<BillingPostDetail>
			ConvertSelectedFreeTextsOrCannedTexts2BillingPostDetails(
				IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
					chargeSectionFieldsGroupedByFieldType)
		{
			// Free-text details come first, then canned-text details. Each detail carries only
			// BillingNote, and Union also drops repeats by BillingPostDetail's equality.
			var chargeSectionFieldsGroupForFreeText =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(
					chargeSectionFieldsGroup => chargeSectionFieldsGroup.Key == ChargeSectionFieldType.FreeText);

			var chargeSectionFieldsGroupForCannedText =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(
					chargeSectionFieldsGroup => chargeSectionFieldsGroup.Key == ChargeSectionFieldType.CannedText);

			var freeTextBillingPostDetails =
				chargeSectionFieldsGroupForFreeText == null
					? new List<BillingPostDetail>()
					: chargeSectionFieldsGroupForFreeText.Select(chargeSectionField => new BillingPostDetail
					{
						BillingNote = ((ChargeSectionFieldFreeTextViewModel) chargeSectionField).DisplayText
					});

			var cannedTextBillingPostDetails =
				chargeSectionFieldsGroupForCannedText == null
					? new List<BillingPostDetail>()
					: chargeSectionFieldsGroupForCannedText.Select(chargeSectionField => new BillingPostDetail
					{
						BillingNote = ((ChargeSectionFieldCannedTextViewModel) chargeSectionField).DisplayText
					});

			return freeTextBillingPostDetails
				.Union(cannedTextBillingPostDetails);
		}

		private static IEnumerable<ChargeReviewSectionViewModel>
			ConvertSelectedProcedureCodes2ProcedureReviewSections(
				IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
					chargeSectionFieldsGroupedByFieldType)
		{
			// Collected once and reused for every procedure section below.
			var selectedDiagnosiseCodes =
				GetSelectedDiagnosisCodes(chargeSectionFieldsGroupedByFieldType);

			// First throws InvalidOperationException when there is no Procedure group. Submit
			// reaches this only after IsValidChargeForm has found a selected procedure. Select is
			// deferred, so the sections are built when the caller enumerates the result.
			var chargeReviewSectionsForProcedures =
				chargeSectionFieldsGroupedByFieldType
					.First(chargeSectionFieldsGroup =>
						chargeSectionFieldsGroup.Key == ChargeSectionFieldType.Procedure)
					.Select(chargeSectionField =>
					{
						// The group is keyed on Procedure, so every item in it is expected to be a
						// procedure field.
						ChargeSectionFieldProcedureViewModel chargeSectionFieldProcedure =
							chargeSectionField as ChargeSectionFieldProcedureViewModel;
					

						// Field order in each review section: four modifiers, one units field,
						// then every selected diagnosis.
						var chargeReviewSectionFields = new List<ChargeReviewSectionFieldViewModel>();

						ConvertProcedureModifiers2ModifierReviewFields(chargeSectionFieldProcedure.Modifiers,
							chargeReviewSectionFields);

						ConvertProcedureUnits2UnitsReviewField(chargeSectionFieldProcedure.Units,
							chargeReviewSectionFields);

						ConvertSelectedDiagnosisCodes2DiagnosisReviewFields(selectedDiagnosiseCodes,
							chargeReviewSectionFields);

						var chargeReviewSection = new ChargeReviewSectionViewModel(chargeSectionFieldProcedure.Code,
							chargeSectionFieldProcedure.DisplayText,
							new ObservableCollection<ChargeReviewSectionFieldViewModel>(chargeReviewSectionFields));
						return chargeReviewSection;
					});

			return chargeReviewSectionsForProcedures;
		}

		private static IEnumerable<BillingPostDetail> ConvertSelectedProcedures2BillingPostDetails(
			IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
				chargeSectionFieldsGroupedByFieldType)
		{
			var selectedDiagnosiseCodes =
				GetSelectedDiagnosisCodes(chargeSectionFieldsGroupedByFieldType);

			// One detail per selected procedure, each carrying the codes of all selected
			// diagnoses.
			var billingPostDetailsForProcedures =
				chargeSectionFieldsGroupedByFieldType
					.First(chargeSectionFieldsGroup =>
						chargeSectionFieldsGroup.Key == ChargeSectionFieldType.Procedure)
					.Select(chargeSectionField =>
					{
						ChargeSectionFieldProcedureViewModel chargeSectionFieldProcedure =
							chargeSectionField as ChargeSectionFieldProcedureViewModel;

						var procedureModifiers = chargeSectionFieldProcedure.Modifiers;
						// Missing modifiers are null here, while the review fields use empty
						// strings; modifiers after the fourth are not posted.
						var procedureModifier1 =
							procedureModifiers.Count > 0 ? procedureModifiers[0] : null;
						var procedureModifier2 =
							procedureModifiers.Count > 1 ? procedureModifiers[1] : null;
						var procedureModifier3 =
							procedureModifiers.Count > 2 ? procedureModifiers[2] : null;
						var procedureModifier4 =
							procedureModifiers.Count > 3 ? procedureModifiers[3] : null;

						return new BillingPostDetail
						{
							ProcedureCode = chargeSectionFieldProcedure.Code,
							ProcedureModifier1 = procedureModifier1,
							ProcedureModifier2 = procedureModifier2,
							ProcedureModifier3 = procedureModifier3,
							ProcedureModifier4 = procedureModifier4,
							Units = chargeSectionFieldProcedure.Units,
							DiagnosisCodes = selectedDiagnosiseCodes.Select(
								diagnosisChargeSectionField => diagnosisChargeSectionField.Code).ToArray()
						};
					});

			return billingPostDetailsForProcedures;
		}

		private static ChargeReviewSectionViewModel CreateChargeReviewSectionNote(
			IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
				chargeSectionFieldsGroupedByFieldType)
		{
			// The Notes section lists free texts first, then canned texts, then timers; it is
			// built even when all three are empty.
			var chargeReviewSectionFields = new List<ChargeReviewSectionFieldViewModel>();

			chargeReviewSectionFields.AddRange(
				ConvertSelectedFreeTexts2BillingNoteReviewSections(chargeSectionFieldsGroupedByFieldType)
			);
			chargeReviewSectionFields.AddRange(
				ConvertSelectedCannedTexts2BillingNoteReviewSections(chargeSectionFieldsGroupedByFieldType)
			);

			chargeReviewSectionFields.AddRange(
				 ConvertSelectedTimers2BillingNoteReviewSections(chargeSectionFieldsGroupedByFieldType)
			);

			var chargeReviewSection = new ChargeReviewSectionViewModel("Notes",
				new ObservableCollection<ChargeReviewSectionFieldViewModel>(
					chargeReviewSectionFields));

			return chargeReviewSection;
		}

		private static List<ChargeSectionFieldDiagnosisViewModel> GetSelectedDiagnosisCodes(
			IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
				chargeSectionFieldsGroupedByFieldType)
		{
			// Returns an empty list when no diagnosis is selected. ToList materializes it, so both
			// callers can reuse it for every procedure without enumerating it again.
			var chargeSectionFieldDiagnosesGroup =
				chargeSectionFieldsGroupedByFieldType.FirstOrDefault(chargeSectionFieldsGroup =>
					chargeSectionFieldsGroup.Key == ChargeSectionFieldType.Diagnosis);

			var selectedDiagnosiseCodes = chargeSectionFieldDiagnosesGroup == null
				? new List<ChargeSectionFieldDiagnosisViewModel>()
				: chargeSectionFieldDiagnosesGroup
					.Select(chargeSectionField =>
						(ChargeSectionFieldDiagnosisViewModel) chargeSectionField).ToList();

			return selectedDiagnosiseCodes;
		}

		/// <summary>
		/// For example, with 2 modifiers, indexes 0 and 1 give true and indexes 2 and 3 give false.
		/// </summary>
		private static bool IsModifierPredefined(int predefinedModifierCount, int modifierIndex) =>
			modifierIndex < predefinedModifierCount;

		private void AddDiagnosisField(object sender, DiagnosisCodeFieldAddRequestEventArgs e)
		{
			// Handles a section's DiagnosisCodeFieldAdded event. It opens a diagnosis search
			// dialog and adds the chosen codes to the section that raised the event.
			ChargeSectionViewModel
				currentSectionVM = sender as ChargeSectionViewModel;

			DiagnosisCodeSearchViewModel = new SearchDialogViewModel<DiagnosisCode>(
				XFApp.dsProvider.SearchDiagnosisCodeAsync, "Search Diagnosis",
				"Enter diagnosis code or description ...",

				completed: (completed, selectedItems) =>
				{
					// A cancelled dialog, a null result or a result with nothing ticked leaves the
					// section unchanged.
					if (completed && selectedItems != null)
					{
						if (selectedItems.Count(x => x.IsSelected == true) > 0)
						{
							currentSectionVM.AddDiagnosisCodeFields(selectedItems);
						}
					}
				});
		}

		private void AddProcedureField(object sender, ProcedureCodeFieldAddRequestEventArgs e)
		{
			// Handles a section's ProcedureCodeFieldAdded event; it works like AddDiagnosisField,
			// but with the procedure search.
			ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;

			ProcedureCodeSearchViewModel = new SearchDialogViewModel<ProcedureCode>(
				XFApp.dsProvider.SearchProcedureCodeAsync, "Search Procedure", "Enter procedure code or description ...",
				completed: (completed, selectedItems) =>
				{
					// A cancelled dialog, a null result or a result with nothing ticked leaves the
					// section unchanged.
					if (completed && selectedItems != null)
					{
						if (selectedItems.Count(x => x.IsSelected == true) > 0)
						{
							currentSectionVM.AddProcedureCodeFields(selectedItems);
						}
					}

				});
		}

		private bool CanExecuteClearDataEntryCommand()
		{
			return true;
		}

		private bool CanExecuteSelectFacilityCommand()
		{
			return true;
		}

		private bool CanExecuteSelectProviderCommand()
		{
			return true;
		}
		private bool CanExecuteSelectCaseCommand()
		{
			return true;
		}

		private bool CanExecuteSubmitChargesCommand()
		{
			return true;
		}

		private bool CanExecuteMoreMenuOptionsCommand()
		{
			// Always allow access to the menu; the choices shown depend on the EMR system.
			return true;
		}

		private void ChangeDateOfService(DateTime newDateOfService) => Patient.DateOfService = newDateOfService;

		// MULTI ITEM 
		private void ChargeSectionAddNewField(object sender, AddNewFieldEventArgs e)
		{
			// Handles a section's AddNewField event. It offers four field types in a list dialog
			// and branches on the chosen item's Name.
			ChargeSectionViewModel
				currentSectionVM = sender as ChargeSectionViewModel;

			var simpleItems = new ObservableCollection<ItemInfo>
			{
				new ItemInfo
				{
					Name = "Procedure"
				},
				new ItemInfo
				{
					Name = "Diagnosis"
				},
				new ItemInfo
				{
					Name = "" + (HomePageViewModel.Field_System == SystemEnum.Lytec ? "Linked Transaction Item" : "MultiLink Item") + ""
				},
				new ItemInfo
				{
					Name = "Evaluation and Management (E/M) Timer"
				}

			};

			// The completion callback compares names with the same literals used to build the
			// list, so a label change must be made in both places.
			SimpleListDialogViewModel = new DialogSimpleListViewModel<ItemInfo>(
				dialogTitle: "Choose Field Type",
				itemList: simpleItems,
				completed: (completed, selectedItem) =>
				{
					if (completed)
					{
						// Procedure and Diagnosis add an empty field to the section that raised
						// the event. The multi-item and timer choices change view-model state and
						// reload the whole template instead.
						if (selectedItem.Name == "Procedure")
						{
							currentSectionVM.AddField(ChargeSectionFieldType.Procedure);
						}

						if (selectedItem.Name == "Diagnosis")
						{
							currentSectionVM.AddField(ChargeSectionFieldType.Diagnosis);
						}

						// This label depends on Field_System and is rebuilt the same way as in the
						// list above, so the two match for either system.
						if (selectedItem.Name == "" + (HomePageViewModel.Field_System == SystemEnum.Lytec ? "Linked Transaction Item" : "MultiLink Item") + "")
						{

							// Check for valid Core EMR version.
							if (HomePageViewModel.Field_System == SystemEnum.Medisoft &&
								HomePageViewModel.Field_CoreVersion.Major < 25)
							{
								// Version gate: major version 25 is required on one system and
								// 2021 on the other. Below that, the message is shown without
								// being awaited and nothing is added.
								MessageBoxAsync("Upgrade Required",
									"Adding " + selectedItem.Name + " is only available in Medisoft version 25 or higher.", "OK");
								return;
							}

							if (HomePageViewModel.Field_System == SystemEnum.Lytec &&
								HomePageViewModel.Field_CoreVersion.Major < 2021)
							{
								MessageBoxAsync("Upgrade Required",
									"Adding " + selectedItem.Name + " is only available in Lytec version 2021 or higher.", "OK");
								return;
							}

							var searchText = HomePageViewModel.Field_System == SystemEnum.Lytec ? "Search Linked Transaction Items" : "Search MultiLink Items";
							var entryText = HomePageViewModel.Field_System == SystemEnum.Lytec ? "Enter Linked Transaction code or description ..." : "Enter MultiLink code or description ...";

							// The dialog's title and hint text follow the same system-dependent
							// wording as the list label.
							MultiItemSearchViewModel = new SearchMultiItemViewModel<MultiItem>(
							XFApp.dsProvider.SearchMultiItemAsync, searchText, entryText,
							completed: (searchCompleted, selectedItems) =>
							{
								if (searchCompleted && selectedItems != null)
								{
									if (selectedItems.Count(x => x.IsSelected == true) > 0)
									{
										bool refresh = false;

										// Any code already in SelectedMultiItems is skipped;
										// refresh records whether at least one new item was added.
										foreach (MultiItem mi in selectedItems)
									    {
											bool alreadyUsed = false;

											foreach (MultiItem usedMi in SelectedMultiItems)
											{
												if (usedMi.Code == mi.Code)
												{
													alreadyUsed = true;
												}
											}

											if (!alreadyUsed)
											{
												SelectedMultiItems.Add(mi);
												refresh = true;
											}
									    }

										if (refresh)
										{
											// Reloads the current template so LoadSelectedTemplate
											// rebuilds all sections, including one for each new
											// item.
											LoadSelectedTemplate(selectedTemplateOption.Description);
										}
									}
								}
							});

						}

						if (selectedItem.Name == "Evaluation and Management (E/M) Timer")
						{

							// Check for valid Core EMR version.
							if (HomePageViewModel.Field_System == SystemEnum.Medisoft &&
								HomePageViewModel.Field_CoreVersion.Major < 25)
							{
								// Same version gate as for multi items, with the timer's own
								// message.
								MessageBoxAsync("Upgrade Required",
									"Adding Evaluation and Management (E/M) Timer is only available in Medisoft version 25 or higher.", "OK");
								return;
							}

							if (HomePageViewModel.Field_System == SystemEnum.Lytec &&
								HomePageViewModel.Field_CoreVersion.Major < 2021)
							{
								MessageBoxAsync("Upgrade Required",
									"Adding Evaluation and Management (E/M) Timer is only available in Lytec version 2021 or higher.", "OK");
								return;
							}

							// Only one E/M timer is kept, matched by description, so a second
							// request adds nothing and skips the reload.
							bool refresh = false;

							bool alreadyUsed = false;

							foreach (TimerItem ti in SelectedTimers)
							{
								if (ti.Description == "Evaluation and Management (E/M) Timer")
								{
									alreadyUsed = true;
								}
							}

							if (!alreadyUsed)
							{
								SelectedTimers.Add(new TimerItem
								{
									Code = "1",
									Description = "Evaluation and Management (E/M) Timer"
								});
								refresh = true;
							}
							
							if (refresh)
							{
								LoadSelectedTemplate(selectedTemplateOption.Description);
							}
						}
					}
				});
		}

		private BillingPost CreateBillingPost()
		{
			// Uses the same selected-field grouping as the review page, so review and direct
			// posting draw on the same fields.
			var chargeSectionFieldsGroupedByFieldType = GroupAllChargeSectionFieldsByFieldType();

			var billingPostDetailsProcedures =
				ConvertSelectedProcedures2BillingPostDetails(chargeSectionFieldsGroupedByFieldType);

			var billingPostDetailsFreeTextsAndCannedTexts =
				ConvertSelectedFreeTextsOrCannedTexts2BillingPostDetails(chargeSectionFieldsGroupedByFieldType);

			// An unparsable birthday is sent as 1 January 1900 (see ParseBirthDate).
			var birthDate = ParseBirthDate();

			var appointmentId = this._appointmentId;
			// When Field_System is the case-capable system at major version 24 or later and no
			// case is chosen (-1), the post is sent with appointment id 0; otherwise the loaded id
			// is kept.
			if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 24 && SelectedCaseNumber == -1)
            {
				appointmentId = 0;
			}

			var billingPost = new BillingPost
			{
				AppointmentId = appointmentId,
				BirthDate = birthDate,
				ChartID = Patient.ChartId,
				DateFrom = Patient.DateOfService,
				Facility = FacilityCode,
				PatientFirstName = Patient.FirstName,
				PatientLastName = Patient.LastName,
				PatientSocialSecurity = Patient.SocialSecurityNumber,
				ProviderID = ProviderId,
				Details = billingPostDetailsProcedures
					.Union(billingPostDetailsFreeTextsAndCannedTexts)
					.ToArray(),
				CaseNumber = SelectedCaseNumber
			};

			return billingPost;
		}

		private ChargeReviewPage CreateChargeReviewPage()
		{
			// The review view model gets the same Patient object, so changes made to it there are
			// visible here.
			var chargeReviewPage = new ChargeReviewPage();
			var chargeReviewViewModel = CreateChargeReviewViewModel();
			chargeReviewViewModel.Patient = Patient;
			chargeReviewPage.BindingContext = chargeReviewViewModel;

			return chargeReviewPage;
		}

		private ChargeReviewViewModel CreateChargeReviewViewModel()
		{
			var chargeSectionFieldsGroupedByFieldType = GroupAllChargeSectionFieldsByFieldType();

			var chargeReviewSectionsForProcedures =
				ConvertSelectedProcedureCodes2ProcedureReviewSections(chargeSectionFieldsGroupedByFieldType);

			var birthDate = ParseBirthDate();

			// Each selected procedure becomes its own review section.
			var chargeReviewViewModel =
				new ChargeReviewViewModel(this._appointmentId, Patient.ChartId, Patient.FirstName, Patient.LastName,
					birthDate, Patient.SocialSecurityNumber)
				{
					ProviderId = ProviderId,
					ProviderName = ProviderName,
					FacilityCode = FacilityCode,
					FacilityName = FacilityName,
					DateOfService = Patient.DateOfService,
					SelectedCaseInfo = this.SelectedCaseInfo,
					ChargeReviewSections = new ObservableCollection<ChargeReviewSectionViewModel>(
						chargeReviewSectionsForProcedures)
				};

			// Index 0 exists because submit requires a selected procedure; only that first section
			// starts expanded.
			chargeReviewViewModel.ChargeReviewSections[0].IsCollapseVisible = true;


			var chargeReviewSectionNote =
				CreateChargeReviewSectionNote(chargeSectionFieldsGroupedByFieldType);

			// The Notes section is always appended last.
			chargeReviewViewModel.ChargeReviewSections.Add(chargeReviewSectionNote);

			return chargeReviewViewModel;
		}

		private void CreateFacilityViewModel()
		{
			// The completion callback sets FacilityCode before FacilityName so that
			// LongFacilityName uses the new code. The evaluator preselects the item that matches
			// both the current code and the current name.
			FacilityListDialogViewModel = new DialogSimpleListViewModel<FacilityInfo>(
				dialogTitle: "Facilities",
				itemList: this._facilities,
				completed: (completed, selectedItem) =>
				{
					if (completed)
					{
						FacilityCode = selectedItem.Code;
						FacilityName = selectedItem.Name;
					}
				},
				selectedItemEvaluator: currentItemList => currentItemList.FirstOrDefault(x =>
					x.Code == FacilityCode && x.Name == FacilityName)
			);
		}

		private void CreateProviderViewModel()
		{
			// The chosen provider's name is stored as "Last, First", while InitializeData takes
			// ProviderInfo.Name instead.
			ProviderListDialogViewModel = new DialogSimpleListViewModel<ProviderInfo>(
				dialogTitle: "Provider",
				itemList: this._providers,
				completed: (completed, selectedItem) =>
				{
					if (completed)
					{
						ProviderId = selectedItem.UserId;
						ProviderName = $"{selectedItem.LastName}, {selectedItem.FirstName}";
					}
				},
				selectedItemEvaluator: currentItemList => currentItemList.FirstOrDefault(x =>
					x.UserId == ProviderId)
			);
		}

		private void CreateCaseViewModel()
		{
			// A case dialog that already has items is only shown again with its default selection
			// reset; otherwise a new dialog is built from _cases.
			if (this.CaseListDialogViewModel != null && this.CaseListDialogViewModel.AllItems != null && this.CaseListDialogViewModel.AllItems.Count > 0)
			{
				CaseListDialogViewModel.IsDialogVisible = true;

				// Set the default selection.
				CaseListDialogViewModel.ResetSelectedDefault();
			} else
            {

				CaseListDialogViewModel = new DialogSimpleListCaseViewModel<CaseInfo>(
					title: "Case",
					items: this._cases,
					selectedItemCallback: (completed, selectedItem) =>
					{
						if (completed)
						{
							// The {none} placeholder (number -1) clears the case. Both branches
							// reload the template, because the pulled-diagnosis section depends on
							// the case number.
							if (selectedItem.CaseNumber == -1)
							{
								SelectedCaseInfo = null;
								SelectedCaseNumber = -1;
								CaseName = "";
								LoadSelectedTemplate(selectedTemplateOption.Description);
							}
							else
							{
								SelectedCaseInfo = selectedItem;
								SelectedCaseNumber = selectedItem.CaseNumber;
								// For example, case 12 with the description "Back pain" gives "12
								// - Back pain".
								CaseName = string.Format("{0} - {1}", selectedItem.CaseNumber.ToString(), selectedItem.Description);
								LoadSelectedTemplate(selectedTemplateOption.Description);
							}
						}
					},
					setDefaultDelegate: currentItemList =>
					 {
						 // With no case chosen the dialog gets no default selection; otherwise it
						 // preselects the entry with SelectedCaseNumber.
						 if (SelectedCaseInfo == null)
						 {
							 return null;
						 }

						 return currentItemList.FirstOrDefault(x =>
							x.CaseNumber == SelectedCaseNumber);

					 },
					true
				);
			}
		}

		private void EditFreeTextField(ChargeSectionViewModel currentSection,
			ChargeSectionFieldFreeTextViewModel editingFreeText)
		{
			// The field is changed in place only when the dialog completes; a cancel keeps the
			// original text.
			var initialText = editingFreeText.DisplayText;

			TextEntryDialogViewModel = new DialogTextEntryViewModel("Edit Free Text",
				"Text",
				initialText, ((completed, newText) =>
				{
					if (completed)
						editingFreeText.DisplayText = newText;
				}));
		}

		private void FreeTextEditing(object sender, FreeTextEditingEventArgs e)
		{
			ChargeSectionViewModel
				currentSection = sender as ChargeSectionViewModel;


			EditFreeTextField(currentSection, e.EditingFreeText);
		}

		private IEnumerable<IGrouping<ChargeSectionFieldType, ChargeSectionFieldBaseViewModel>>
			GroupAllChargeSectionFieldsByFieldType()
		{
			// Fields are taken from every section: all selected ones plus every timer field,
			// whether selected or not. GroupBy is deferred, so each enumeration of the result
			// reads ChargeSections and IsSelected again.
			var selectedChargeSectionFieldsGroupedByFieldType =
				ChargeSections
					.SelectMany(chargeSection => chargeSection.ChargeSectionFields)
					.Where(chargeSectionField => chargeSectionField.IsSelected || chargeSectionField.FieldType == ChargeSectionFieldType.Timer)
					.GroupBy(
						selectedChargeSectionField => selectedChargeSectionField.FieldType);

			return selectedChargeSectionFieldsGroupedByFieldType;
		}

		private async void InitializeData(AppointmentInfo appointment)
		{
			// Started by the constructor as async void. The ScopeExit pair sets IsViewModelBusy
			// when entered and clears it when the using block is disposed. Load order: case,
			// facilities, providers, case list, provider name, patient, settings, then templates.
			using (new ScopeExit(() => IsViewModelBusy = true, () => IsViewModelBusy = false))
			{
				await Task.Delay(100);

				this._appointmentId = appointment.Id;

				ProviderId = appointment.ProviderCode;

				// On the case-capable system at major version 24 or later, the appointment's own
				// case is used first. When it has none and the appointment id is 0 or less, the
				// patient's default case is looked up instead.
				if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 24)
                {
					SelectedCaseInfo = appointment.SelectedCase;
					if (SelectedCaseInfo != null)
					{
						SelectedCaseNumber = SelectedCaseInfo.CaseNumber;
						CaseName = string.Format("{0} - {1}", SelectedCaseNumber.ToString(), SelectedCaseInfo.Description);
					} else if (this._appointmentId <= 0)
                    {
						// If this is a new appointment, attempt to find the patient's default case.
						var detailResult = await XFApp.dsProvider.GetPatientDetailAsync(appointment.Patient.ChartId);

						// The error is reported, but loading goes on; the null check on Object
						// below covers a failed call.
						if (detailResult.IsError)
						{
							AlertExceptionMessage = detailResult.ErrorMsg;
							MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
						}

						var patientDetail = detailResult.Object;

						if (patientDetail != null && patientDetail.PatientBilling.DefaultCase != null)
						{
							SelectedCaseInfo = patientDetail.PatientBilling.DefaultCase;
							if (SelectedCaseInfo != null)
							{
								SelectedCaseNumber = SelectedCaseInfo.CaseNumber;
								CaseName = string.Format("{0} - {1}", SelectedCaseNumber.ToString(), SelectedCaseInfo.Description);
							}
						}
					}
				}

				DataServiceResult<FacilityInfo[]> facilitiesResult = await XFApp.dsProvider.GetFacilitiesAsync();
				// A null result becomes an empty collection, so the dialogs always get a list.
				_facilities = new ObservableCollection<FacilityInfo>(facilitiesResult.Object ??
																	 new FacilityInfo[0]);

				DataServiceResult<ProviderInfo[]> providersResult = await XFApp.dsProvider.GetProvidersAsync();
				_providers = new ObservableCollection<ProviderInfo>(providersResult.Object ??
																	new ProviderInfo[0]);
				if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
				{
					DataServiceResult<CaseInfo[]> caseInfoResult = await XFApp.dsProvider.SearchCasesAsync(appointment.Patient.ChartId);

					// The case list is loaded only on the case-capable system and always gets the
					// -1 {none} placeholder at index 0; the other system gets an empty list.
					_cases = new ObservableCollection<CaseInfo>(caseInfoResult.Object ??
														new CaseInfo[0]);

					//  Always provide a placeholder option for "no case".
					_cases.Insert(0, new CaseInfo()
                    {
						CaseNumber = -1,
						Description = "{none}"
					});
				} else
                {
					_cases = new ObservableCollection<CaseInfo>(new CaseInfo[0]);
				}

				// The provider name comes from the loaded list and is null when the appointment's
				// provider code matches no UserId.
				ProviderInfo selectedItem = _providers.FirstOrDefault(o => o.UserId == ProviderId);
				ProviderName = selectedItem?.Name;

				// Created after ProviderName is resolved, so the patient view model receives the
				// name.
				Patient = new ChargeEntryPatientViewModel(appointment, ProviderName);
				
				_chargeReviewRequired = GlobalSettings.Singleton.GetAppSetting(
					GlobalSettings.ReviewChargesSettingKeyName, GlobalSettings.DefaultReviewChargesValue);

				_pullDiagnosisRequired = GlobalSettings.Singleton.GetAppSetting(
					GlobalSettings.PullDiagnosisSettingKeyName, GlobalSettings.DefaultPullDiagnosisValue);

				var test = await LoadSuperbillTemplateAsync(GlobalSettings.DefaultTemplateValue);

				var templateListResult = await XFApp.dsProvider.GetSuperbillTemplatesAsync();

				if (templateListResult.IsOK)
				{
					AvailableTemplateOptions =
						new ObservableCollection<PickerOption>(PickerOption.CreatePickerOptionSet(templateListResult.Object));

					// Falls back to the default template name when the setting is null.
					string DefaultTemplateSetting = GlobalSettings.Singleton.GetAppSetting(
						GlobalSettings.DefaultTemplateSettingKeyName, GlobalSettings.DefaultTemplateValue) ?? GlobalSettings.DefaultTemplateValue;

					PickerOption _SelectedTemplateOption = null;

					// With a reason code, the server template for that reason is matched by Name.
					// Without one, or when that lookup returns nothing, the configured template is
					// matched by Description. Whenever a match fails, a message is shown and the
					// default template's Description is used.
					var reasonCode = await GetReasonCodeForDescription(appointment.Reason);

					if (!string.IsNullOrEmpty(reasonCode))
					{
						var templateType = "$%Bog$U$S#Templ$Ate";
						var templateResult = await XFApp.dsProvider.GetSuperbillTemplateAsync(templateType, reasonCode);

						if (templateResult.IsOK && templateResult.Object.Item1 != null)
						{
							try
							{
								// Single throws on zero or several matches; the catch treats both
								// as "not found".
								_SelectedTemplateOption = AvailableTemplateOptions.Where(x => x.Name == templateResult.Object.Item1.Name).Single();
							}
							catch
							{
								// Superbill template not found in list/file.  Load Default template instead.
								await MessageBoxAsync("Superbill Template Not Found", string.Format("The template '{0}' was not found in the list of templates retrieved.  The Default template will be loaded instead.",
									templateResult.Object.Item1.Name), "OK");

								DefaultTemplateSetting = GlobalSettings.DefaultTemplateValue;
								_SelectedTemplateOption =
									AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
							}
						} else
                        {

							// No template for the Reason.  Load the active template instead.
							var defaultTemplateResult = await XFApp.dsProvider.GetSuperbillTemplateAsync(DefaultTemplateSetting, "");
							if (defaultTemplateResult.IsOK && defaultTemplateResult.Object.Item1 != null)
                            {
                                try
                                {
									_SelectedTemplateOption =
										AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
								} catch
                                {
									await MessageBoxAsync("Superbill Template Not Found", string.Format("The active template '{0}' was not found on the server.  The Default template will be loaded instead.",
										DefaultTemplateSetting), "OK");

									DefaultTemplateSetting = GlobalSettings.DefaultTemplateValue;
									_SelectedTemplateOption =
										AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
								}
                            } else
                            {
								await MessageBoxAsync("Superbill Template Not Found", string.Format("The active template '{0}' was not found on the server.  The Default template will be loaded instead.",
									DefaultTemplateSetting), "OK");

								DefaultTemplateSetting = GlobalSettings.DefaultTemplateValue;
								_SelectedTemplateOption =
									AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
							}
						}
					}
					else
					{
						// No Reason code for the appointment.  Load the active template.
						try
						{
							// No reason code: the configured template is matched directly by
							// Description, again with the default as a fallback.
							_SelectedTemplateOption =
								AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
						}
						catch
						{
							await MessageBoxAsync("Superbill Template Not Found", string.Format("The active template '{0}' was not found on the server.  The Default template will be loaded instead.",
									DefaultTemplateSetting), "OK");

							DefaultTemplateSetting = GlobalSettings.DefaultTemplateValue;
							_SelectedTemplateOption =
								AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
						}
					}

					await Task.Delay(100);
					// Assigning the property runs the setter, which calls LoadSelectedTemplate to
					// build the sections.
					SelectedTemplateOption = _SelectedTemplateOption;

					// Work-around for possible issue where the Modifier Pickers do not auto-populate the first time...
					if ((HomePageViewModel.Field_System == SystemEnum.Lytec && HomePageViewModel.Field_CoreVersion.Major >= 2018) || 
						(HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 22))
					{
						// Sends true from major version 2018 on one system or 22 on the other, and
						// false below those versions.
						MessagingCenter.Send<BaseViewModel, bool>(this, "IsPickerActiveChanged", true);
					}
					else
					{
						MessagingCenter.Send<BaseViewModel, bool>(this, "IsPickerActiveChanged", false);
					}

				}
				else
				{
					// No option is selected on this path, so no sections are built.
					await MessageBoxAsync("Error Loading Templates", templateListResult.ErrorMsg, "OK");
				}
			}
		}

		private async Task<string> GetReasonCodeForDescription(string description)
		{
			// Returns an empty string when the description is empty, the service fails, the list
			// is null or no reason matches. In the last case FirstOrDefault gives null, and the
			// exception from .Code is swallowed by the empty catch.
			var rCode = string.Empty;
			if (!string.IsNullOrEmpty(description))
			{
				var reasonResult = await XFApp.dsProvider.GetAppointmentReasonsAsync();
				if (reasonResult.IsOK)
				{
					AppointmentReason[] reasons = reasonResult.Object;

                    try
                    {
						if (reasons != null)
						{
							rCode = reasons.Where(x => x.Description == description).FirstOrDefault().Code;
						}
					} catch
                    {
                    }
				}
			}

			return rCode;
		}

		private async void LoadSelectedTemplate(string selectedTemplate)
		{
			await Task.Delay(100);

			// Rebuilds ChargeSections in this order: the timer section, the multi-item sections,
			// the pulled-diagnosis section, then the template sections. Only the template sections
			// get the event handlers. Because it is async void, callers cannot await the rebuild.
			using (new ScopeExit(() => IsViewModelBusy = true, () => IsViewModelBusy = false))
			{
				await Task.Delay(100);

				// The tuple from LoadSuperbillTemplateAsync supplies the template sections; null
				// means none are added.
				var tuple = await LoadSuperbillTemplateAsync(selectedTemplate);

				// Add any TIMER sections first
				if (SelectedTimers.Count > 0)
				{
					// The timer section is built once and cached in TimerChargeSection; later
					// reloads add the same instance again, keeping its fields' state.
					foreach (TimerItem ti in SelectedTimers)
					{
						if (TimerChargeSection == null)
						{
							var timerChargeSection = new ChargeSectionViewModel(_isSettingMode, ti.GenerateSuperbillSection());

							foreach (var x in timerChargeSection.ChargeSectionFields)
							{
								// Every timer field is marked selected and given the start time
								// stored on the TimerItem.
								x.IsSelected = true;
								((ChargeSectionFieldTimerViewModel)x).StartTime = ti.StartTime;
							}

							// Add the Timer section...
							ChargeSections.Add(timerChargeSection);

							timerChargeSection.IsCollapseVisible = true;

							TimerChargeSection = timerChargeSection;
						} else
                        {
							ChargeSections.Add(TimerChargeSection);
                        }				
					}
				}

				// Next add any additional dynamic displayed sections from "Linked Transaction" or "MultiLink" additions...
				ObservableCollection<SuperbillSection> multiItemList = await LoadSelectedMultiItemsAsync(SelectedMultiItems);
				// Each multi-item section is added expanded.
				foreach (SuperbillSection section in multiItemList)
				{
					var newSection = new ChargeSectionViewModel(_isSettingMode, section);

					ChargeSections.Add(newSection);

					newSection.IsCollapseVisible = true;
				}

				// Next, add the actual Template sections...
				if (_pullDiagnosisRequired)
				{
					// One system pulls diagnoses by chart id. The other pulls them by case number
					// and uses an empty list when no case is chosen (0 or less), which gives an
					// empty section.
					if (HomePageViewModel.Field_System == SystemEnum.Lytec)
					{
						await LoadDiagnosesForSelectedPatient(Patient.ChartId);
					} else
                    {
						if (SelectedCaseNumber <= 0)
						{
							DiagnosesList = new ObservableCollection<DiagnosisCode>();
						} else
                        {
							await LoadDiagnosesForSelectedPatient(SelectedCaseNumber.ToString());
						}
					}

					var section = new ChargeSectionViewModel(_isSettingMode, DiagnosesList);
                    ChargeSections.Add(section);

					// Expanded only when it is the first section in the list.
					if (ChargeSections.Count == 1)
					{
						section.IsCollapseVisible = true;
					}
				}

				if (tuple != null)
				{
					foreach (var section in tuple.Item1.Sections)
					{
						var chargeSection = new ChargeSectionViewModel(_isSettingMode, section);
						ChargeSections.Add(chargeSection);

						// Only the section that ends up first in the whole list is expanded.
						if (ChargeSections.Count == 1)
						{
							chargeSection.IsCollapseVisible = true;
						}

						// Only template sections are subscribed, so only they can add codes, edit
						// free text or request new field types.
						chargeSection.DiagnosisCodeFieldAdded += AddDiagnosisField;

						chargeSection.ProcedureCodeFieldAdded += AddProcedureField;

						chargeSection.FreeTextEditing += FreeTextEditing;

						// MULTI ITEM 
						chargeSection.AddNewField += ChargeSectionAddNewField;

					}
				}
				
				await XFApp.PostContinuationAsync();
			}
		}

		protected async Task LoadDiagnosesForSelectedPatient(string ID)
        {
			// The service is called only from major version 2021 on one system or 25 on the other.
			// Below those versions an upgrade message is shown and DiagnosesList keeps its
			// previous contents.
			if ((HomePageViewModel.Field_System == SystemEnum.Lytec && HomePageViewModel.Field_CoreVersion.Major >= 2021) ||
									(HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 25))
			{
				var diagnosesCodesResult = await XFApp.dsProvider.GetPatientDiagnosisCodesAsync(ID);

				if (diagnosesCodesResult.IsError)
				{
					AlertExceptionMessage = diagnosesCodesResult.ErrorMsg;
					// On error the list is emptied before the alert, so the diagnosis section is
					// built empty.
					DiagnosesList = new ObservableCollection<DiagnosisCode>();
					MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
				}
				else
				{
					DiagnosesList =
						new ObservableCollection<DiagnosisCode>(diagnosesCodesResult.Object ??
																new DiagnosisCode[0]);
				}
			}
			else
			{
				if (HomePageViewModel.Field_System == SystemEnum.Medisoft &&
					HomePageViewModel.Field_CoreVersion.Major < 25)
				{
					await MessageBoxAsync("Upgrade Required",
						"Pull Diagnosis is only available in Medisoft version 25 or higher.", "OK");
					return;
				}

				if (HomePageViewModel.Field_System == SystemEnum.Lytec &&
					HomePageViewModel.Field_CoreVersion.Major < 2021)
				{
					await MessageBoxAsync("Upgrade Required",
						"Pull Diagnosis is only available in Lytec version 2021 or higher.", "OK");
				}
			}
		}

		// MULTI ITEM 
		protected async Task<ObservableCollection<SuperbillSection>> LoadSelectedMultiItemsAsync(List<MultiItem> multiItems)
		{
			// Starts a new list on every call. Items that fail are reported and skipped, and null
			// results become empty sections, so the order follows multiItems minus the failures.
			MultiItemList = new ObservableCollection<SuperbillSection>();

			foreach (MultiItem multiItem in multiItems)
			{
				var multiItemResult = await XFApp.dsProvider.GetMultiItemAsync(multiItem.Code);

				if (multiItemResult.IsError)
				{
					AlertExceptionMessage = "Error retrieving Linked Transaction/MultiLink Item for Code: " + multiItem.Code + "\r\n\r\nError: " + multiItemResult.ErrorMsg;
					MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
				}
				else
				{
					MultiItemList.Add(
						multiItemResult.Object ?? new SuperbillSection());
				}

			}

			return MultiItemList;
		}

		/// <summary>
		/// A form is valid when at least one selected Procedure field exists in any section;
		/// otherwise submit returns without a message.
		/// </summary>
		private bool IsValidChargeForm() => ChargeSections
			.SelectMany(chargeSection => chargeSection.ChargeSectionFields).FirstOrDefault(chargeSectionField =>
				chargeSectionField.IsSelected && chargeSectionField.FieldType == ChargeSectionFieldType.Procedure) !=
			null;

		private void OnClearDataEntryCommandExecuted()
		{
			// Only unselects fields: sections, multi items and timers stay in place, and timer
			// fields still reach the grouping because they are kept regardless of selection.
			foreach (ChargeSectionViewModel currentSection in ChargeSections)
			{
				foreach (var chargeSectionField in currentSection.ChargeSectionFields)
				{

					if (chargeSectionField.IsSelected)
					{
						chargeSectionField.IsSelected = false;
					}
				}

			}
		}

		private void OnRefreshDataEntryCommandExecuted()
		{
			foreach (ChargeSectionViewModel currentSection in ChargeSections)
			{
				foreach (var chargeSectionField in currentSection.ChargeSectionFields)
				{
					if (chargeSectionField.IsSelected)
					{
						chargeSectionField.IsSelected = false; 
						chargeSectionField.IsSelected = true; 

					}
				}
			}
		}

		private void OnSelectFacilityCommandExecuted()
		{
			CreateFacilityViewModel();
		}

		private void OnSelectProviderCommandExecuted()
		{
			CreateProviderViewModel();
		}

		private void OnSelectCaseCommandExecuted()
		{
			// Case selection needs the case-capable system at major version 24 or later; otherwise
			// the message is shown without being awaited.
			if (HomePageViewModel.Field_System == SystemEnum.Medisoft && HomePageViewModel.Field_CoreVersion.Major >= 24)
			{
				CreateCaseViewModel();
			}
			else
			{
				MessageBoxAsync("Upgrade Required",
					"Case selection is only available with Medisoft version 24 or higher.", "OK");
			}
		}

		private async void OnSubmitChargesCommandExecuted()
		{
			// The busy flag blocks a second submit while loading or posting.
			if (IsViewModelBusy)
				return;

			if (!IsValidChargeForm())
				return;

			// On the review path the flag stays set here. On the direct path it is cleared only
			// when validation fails, because after a post the modal page is closed.
			IsViewModelBusy = true;

			if (_chargeReviewRequired)
				OpenChargeReviewPage();
			else
			{
				var billingPost = CreateBillingPost();

				var errors = billingPost.Validate();

				if (errors.Count() == 0)
				{
					// SubmitBillingPost is not awaited, so the modal page is popped and
					// UnsubscribeToEvents is sent while the post may still be running; a failure
					// is reported by SubmitCharge's message box.
					SubmitBillingPost(billingPost);
					await XFApp.PopModalAsync();

					// Unsubscribe from events...
					MessagingCenter.Send<BaseViewModel>(this, "UnsubscribeToEvents");
				}
				else
				{
					IsViewModelBusy = false;

					var errorList = "";
					foreach (var error in errors)
					{
						// Joins the errors one per line; for example, ["A", "B"] gives "A\nB".
						errorList = errorList + (errorList == "" ? "" : "\n") + error;
					}

					await MessageBoxAsync("Error", errorList, "OK");
				}

			}
		}

		private void OnMoreMenuOptionsCommandExecuted()
		{
			CreateMenuOptionsViewModel();
		}

		private async void OpenChargeReviewPage()
		{
			var chargeReviewPage = CreateChargeReviewPage();

			await XFApp.PushModalAsync(chargeReviewPage);
		}

		private DateTime ParseBirthDate()
		{
			// Parsing uses DateTime.TryParse with the current culture; any unparsable text gives 1
			// January 1900.
			var isParsableBirthDate = DateTime.TryParse(Patient.Birthday, out DateTime birthdate);

			if (isParsableBirthDate == false)
				birthdate = new DateTime(1900, 1, 1);

			return birthdate;
		}

		private async void SubmitBillingPost(BillingPost billingPost)
		{
			var chargeSubmissionSucceeded = await SubmitCharge(billingPost);
		}

		private async Task<bool> SubmitCharge(BillingPost billingPost)
		{
			// On error this shows the message and returns false; on success it sends
			// RefreshAppointmentList and returns true.
			var dataServiceResult = await XFApp.dsProvider.PostBillingAsync(billingPost);

			if (dataServiceResult.IsError)
			{
				await MessageBoxAsync("Charge Submission Failed", dataServiceResult.ErrorMsg, "OK");
				return false;
			}

			MessagingCenter.Send<BaseViewModel>(this, "RefreshAppointmentList");

			return true;
		}

		private void CreateMenuOptionsViewModel()
		{
			// Provider and Facility are always offered, and Case only on the case-capable system.
			// A choice runs the matching command, so the same version gates apply.
			_menuOptions = new ObservableCollection<PickerOption>();

			_menuOptions.Add(new PickerOption
			{
				ID = "1",
				Description = "Provider"
			});

			_menuOptions.Add(new PickerOption
			{
				ID = "2",
				Description = "Facility"
			});

			if (HomePageViewModel.Field_System == SystemEnum.Medisoft)
			{
				_menuOptions.Add(new PickerOption
				{
					ID = "3",
					Description = "Case"
				});
			}

			// The evaluator looks for ID "", which no option has, so nothing is preselected.
			MenuOptionDialogViewModel = new DialogSimpleListViewModel<PickerOption>(
				dialogTitle: "Menu Options",
				itemList: _menuOptions,
				completed: (completed, selectedItem) =>
				{
					if (completed)
					{
						var command = selectedItem.ID;

						switch (command)
						{
							case "1":
								{
									SelectProviderCommand.Execute(null);
									break;
								}
							case "2":
								{
									SelectFacilityCommand.Execute(null);
									break;
								}
							case "3":
								{
									SelectCaseCommand.Execute(null);
									break;
								}
						}
					}
				},
				selectedItemEvaluator: currentItemList => currentItemList.FirstOrDefault(x =>
					x.ID == "")
			);
		}
	}
}
