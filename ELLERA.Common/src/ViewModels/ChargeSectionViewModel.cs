/*
 * Manages one section of a superbill, either as a template being set up (setting mode) or as
 * charges being entered (entry mode). It holds the section's header, its edit flag and an
 * observable list of field view models. Sections are built from a SuperbillSection template or
 * from a list of pulled diagnosis codes, using static builder tables keyed by field type, and
 * GetSuperBillSection turns the fields back into a SuperbillSection. Most commands bound to the
 * view only raise events carrying this section, so a parent can add, edit, move, remove or
 * reorder, while field taps, selection and URL opening are handled here. The mode flag is fixed at
 * construction and must be set before the field list is built, because building reads IsEntryMode.
 */
#region --- Using Statements ---
using ELLERA.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using static Xamarin.Forms.DataTemplateSelector;
#endregion

namespace ELLERA.Common.ViewModels
{
#region --- AddNewFieldEventArgs ---
/// <summary>
/// Event data for AddNewField, carrying the section whose add-field command ran, so one handler can
/// serve many sections.
/// </summary>
public class AddNewFieldEventArgs : EventArgs
{

    public AddNewFieldEventArgs(ChargeSectionViewModel currentSection)
    {
        this.CurrentSection = currentSection;
    }

    public ChargeSectionViewModel CurrentSection { get; private set; }
}
#endregion

#region --- ChargeSection ViewModel ---

public class ChargeSectionViewModel : BaseViewModel
{
    #region --- Private Class Members ---

    /// <summary>
    /// Copied from and back into the SuperbillSection template; the diagnosis-list constructor
    /// always sets it false.
    /// </summary>
    private bool _allowEditDuringChargeEntry;
    /// <summary>
    /// Replaced as a whole by InitializeData; the Add and Remove methods change it in place.
    /// </summary>
    private ObservableCollection<ChargeSectionFieldBaseViewModel> _chargeSectionFields;
    private string _header;
    /// <summary>
    /// Set only by the constructors and exposed read-only, so a section never switches between
    /// template setup and charge entry.
    /// </summary>
    private bool _isSettingMode;
    /// <summary>
    /// In entry mode the property setter keeps this item's IsSelected flag true; in setting mode
    /// the tap handler manages the flags instead.
    /// </summary>
    private ChargeSectionFieldBaseViewModel _selectedChargeSectionField;


    #endregion

    #region --- Events ---

    /// <summary>
    /// Most of these events carry this section so a single subscriber can tell which section raised
    /// them; FieldAdded, FieldEditing and FreeTextEditing carry field data instead.
    /// </summary>
    public event EventHandler<AddNewFieldEventArgs> AddNewField;
    public event EventHandler<DiagnosisCodeFieldAddRequestEventArgs> DiagnosisCodeFieldAdded;
    public event EventHandler<EditChargeSectionEventArgs> EditX;
    public event EventHandler<FieldAddedEventArgs> FieldAdded;
    public event EventHandler<FieldEditingEventArgs> FieldEditing;
    public event EventHandler<FreeTextEditingEventArgs> FreeTextEditing;
    public event EventHandler<ProcedureCodeFieldAddRequestEventArgs> ProcedureCodeFieldAdded;
    public event EventHandler<RemoveChargeSectionEventArgs> RemoveX;
    public event EventHandler<ReorderFieldsEventArgs> ReorderFields;
    public event EventHandler<SectionEditingEventArgs> SectionEditing;
    public event EventHandler<SectionMovedEventArgs> SectionMoved;
    public event EventHandler<SectionRemovedEventArgs> SectionRemoved;

    #endregion

    #region --- Commands ---

    public ICommand AddNewFieldCommand { get; protected set; }
    public ICommand ChargeSectionFieldTappedCommand { get; protected set; }
    public ICommand EditCommand { get; protected set; }
    public ICommand MoveBackwardCommand { get; protected set; }
    public ICommand MoveForwardCommand { get; protected set; }
    public ICommand RemoveCommand { get; protected set; }
    public ICommand ReorderFieldsCommand { get; protected set; }

    /// <summary>
    /// Passed as the CanExecute delegate of MoveBackwardCommand; it returns true, so the bound
    /// control stays enabled whatever the section's position.
    /// </summary>
    private bool CanExecuteMoveBackwardCommand()
    {
        return true;
    }

    /// <summary>
    /// Same as the backward check: the forward move command can always run.
    /// </summary>
    private bool CanExecuteMoveForwardCommand()
    {
        return true;
    }

    #endregion

    #region --- Constructors ---

    /// <summary>
    /// Constructor for the ChargeSection Setter View Model
    /// </summary>
    /// <param name="isSettingMode"></param>
    /// <param name="templateSection"></param>
    public ChargeSectionViewModel(bool isSettingMode, SuperbillSection templateSection)
    {
        // Stored before InitializeData runs, because building the fields reads IsEntryMode to
        // decide whether to forward free-text edits.
        _isSettingMode = isSettingMode;

        // Initialize commands
        AddNewFieldCommand = new Command(OnAddNewFieldCommandExecuted);
        // The commands are wired identically in both constructors, so a change to one set must be
        // repeated in the other.
        RemoveCommand = new Command(OnRemoveCommandExecuted);
        EditCommand = new Command(OnEditCommandExecuted);
        ChargeSectionFieldTappedCommand = new Command<object>(OnChargeSectionFieldTappedCommandExecuted);
        MoveForwardCommand = new Command(OnMoveForwardCommandExecuted, CanExecuteMoveForwardCommand);
        MoveBackwardCommand = new Command(OnMoveBackwardCommandExecuted, CanExecuteMoveBackwardCommand);
        ReorderFieldsCommand = new Command(OnReorderFieldsCommandExecuted);

        // Builds ChargeSectionFields from the template's fields through the static builder table,
        // keeping their order.
        InitializeData(templateSection);
    }

    /// <summary>
    /// Constructor for the ChargeSection Entry View Model
    /// </summary>
    /// <param name="isSettingMode"></param>
    /// <param name="diagnosesList"></param>
    public ChargeSectionViewModel(bool isSettingMode, ObservableCollection<DiagnosisCode> diagnosesList)
    {
        // Same mode-first ordering as the template constructor.
        _isSettingMode = isSettingMode;

        // Initialize commands
        AddNewFieldCommand = new Command(OnAddNewFieldCommandExecuted);
        RemoveCommand = new Command(OnRemoveCommandExecuted);
        EditCommand = new Command(OnEditCommandExecuted);
        ChargeSectionFieldTappedCommand = new Command<object>(OnChargeSectionFieldTappedCommandExecuted);
        MoveForwardCommand = new Command(OnMoveForwardCommandExecuted, CanExecuteMoveForwardCommand);
        MoveBackwardCommand = new Command(OnMoveBackwardCommandExecuted, CanExecuteMoveBackwardCommand);
        ReorderFieldsCommand = new Command(OnReorderFieldsCommandExecuted);

        // Builds one selected diagnosis field per pulled code, under a fixed header.
        InitializeData(diagnosesList);
    }

    #endregion

    #region --- Public Methods ---

    /// <summary>
    /// Appends an empty canned-text field, selects it, then raises FieldAdded with it. Because of
    /// this order, subscribers receive a field that is already in the list and already selected.
    /// </summary>
    public void AddCannedTextField()
    {
        var vm = new ChargeSectionFieldCannedTextViewModel(_isSettingMode)
        {
            DisplayText = "",
            IsSelected = false,
        };
        this.ChargeSectionFields.Add(vm);

        // Select the newly added field to begin editing
        this.SelectedChargeSectionField = vm;

        // Let event subscriber know a canned text field has just been added
        EventHandler<FieldAddedEventArgs> fieldAdded = this.FieldAdded;
        // Copying the delegate into a local before the null check means a subscriber removed
        // between the check and the call cannot cause a null invocation; every event in this class
        // is raised this way.
        if (fieldAdded != null)
        {
            fieldAdded(this, new FieldAddedEventArgs(vm));
        }
    }

    /// <summary>
    /// Adds nothing itself: it only raises DiagnosisCodeFieldAdded with this section. The field
    /// list changes only if a subscriber acts on the request.
    /// </summary>
    public void AddDiagnosisCodeField()
    {
        EventHandler<DiagnosisCodeFieldAddRequestEventArgs> diagnosisFieldAdded = this.DiagnosisCodeFieldAdded;
        if (diagnosisFieldAdded != null)
        {
            diagnosisFieldAdded(this, new DiagnosisCodeFieldAddRequestEventArgs(this));
        }
    }

    /// <summary>
    /// Appends one unselected diagnosis field for each code whose Code matches no existing field of
    /// any type. Added fields join the list at once, so repeats inside the input are skipped too.
    /// Example: the fields hold code A and the input is A, B, B, so only one B is added. A null
    /// argument makes the foreach throw.
    /// </summary>
    public void AddDiagnosisCodeFields(IEnumerable<DiagnosisCode> diagnoses)
    {
        foreach (DiagnosisCode dc in diagnoses)
        {
            // Matching uses string ==, which is case-sensitive, so "a1" and "A1" count as
            // different codes.
            if (!this.ChargeSectionFields.Any(fld => fld.Code == dc.Code))
            {
                var dvm = new ChargeSectionFieldDiagnosisViewModel(_isSettingMode)
                {
                    Code = dc.Code,
                    DisplayText = dc.Description,
                    IsSelected = false,
                };
                this.ChargeSectionFields.Add(dvm);
            }
        }
    }

    /// <summary>
    /// Dispatches to the add method for the type. Procedure and diagnosis only raise request
    /// events, the other four add a field directly, and any other value does nothing.
    /// </summary>
    public void AddField(ChargeSectionFieldType type)
    {
        switch (type)
        {
            case ChargeSectionFieldType.Procedure:
                AddProcedureCodeField();
                break;
            case ChargeSectionFieldType.Diagnosis:
                AddDiagnosisCodeField();
                break;
            case ChargeSectionFieldType.FreeText:
                AddFreeTextField();
                break;
            case ChargeSectionFieldType.CannedText:
                AddCannedTextField();
                break;
            case ChargeSectionFieldType.Url:
                AddUrlField();
                break;
            case ChargeSectionFieldType.Timer:
                AddTimerField();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same add, select and notify order as AddCannedTextField. The event argument is read back
    /// from SelectedChargeSectionField, which holds vm in either mode after the assignment above
    /// it.
    /// </summary>
    public void AddFreeTextField()
    {
        var vm = new ChargeSectionFieldFreeTextViewModel(_isSettingMode)
        {
            DisplayText = "",
            IsSelected = false,
        };
        this.ChargeSectionFields.Add(vm);

        // Select the newly added field to begin editing
        this.SelectedChargeSectionField = vm;

        // Let event subscriber know a free text field has just been added
        EventHandler<FieldAddedEventArgs> fieldAdded = this.FieldAdded;
        if (fieldAdded != null)
        {
            fieldAdded(this, new FieldAddedEventArgs(this.SelectedChargeSectionField));
        }
    }

    /// <summary>
    /// Like AddDiagnosisCodeField, this only raises a request event carrying this section.
    /// </summary>
    public void AddProcedureCodeField()
    {
        EventHandler<ProcedureCodeFieldAddRequestEventArgs> procFieldAdded = this.ProcedureCodeFieldAdded;
        if (procFieldAdded != null)
        {
            procFieldAdded(this, new ProcedureCodeFieldAddRequestEventArgs(this));
        }
    }

    /// <summary>
    /// Uses the same duplicate rule on Code as AddDiagnosisCodeFields. Each new field gets exactly
    /// four modifier slots, Modifier1 to Modifier4 in order, kept even when a slot is null or
    /// empty. Units is copied unchanged, whereas the template builder turns 0 into 1.
    /// </summary>
    public void AddProcedureCodeFields(IEnumerable<ProcedureCode> procedures)
    {

        foreach (ProcedureCode pc in procedures)
        {
            if (!this.ChargeSectionFields.Any(fld => fld.Code == pc.Code))
            {
                var pvm = new ChargeSectionFieldProcedureViewModel(_isSettingMode)
                {
                    Code = pc.Code,
                    DisplayText = pc.Description,
                    Modifiers = new ObservableCollection<String> { pc.Modifier1, pc.Modifier2, pc.Modifier3, pc.Modifier4 },
                    Units = pc.Units,
                    IsSelected = false,
                };
                this.ChargeSectionFields.Add(pvm);
            }
        }
    }

    /// <summary>
    /// Adds a field with empty text and an empty URL, selects it and raises FieldAdded.
    /// </summary>
    public void AddUrlField()
    {
        var vm = new ChargeSectionFieldUrlViewModel(_isSettingMode)
        {
            DisplayText = "",
            Url = "",
            IsSelected = false,
        };
        this.ChargeSectionFields.Add(vm);

        // Select the newly added field to begin editing
        this.SelectedChargeSectionField = vm;

        // Let event subscriber know a url field has just been added
        EventHandler<FieldAddedEventArgs> fieldAdded = this.FieldAdded;
        if (fieldAdded != null)
        {
            fieldAdded(this, new FieldAddedEventArgs(vm));
        }
    }

    /// <summary>
    /// The field starts with Code "0:00:00" and IsSelected already true. In setting mode that flag
    /// stays true, since the setter there does not touch IsSelected.
    /// </summary>
    public void AddTimerField()
    {
        var vm = new ChargeSectionFieldTimerViewModel(_isSettingMode)
        {
            DisplayText = "",
            Code = "0:00:00",
            IsSelected = true,
        };
        this.ChargeSectionFields.Add(vm);

        // Select the newly added field to begin editing
        this.SelectedChargeSectionField = vm;

        // Let event subscriber know a timer field has just been added
        EventHandler<FieldAddedEventArgs> fieldAdded = this.FieldAdded;
        if (fieldAdded != null)
        {
            fieldAdded(this, new FieldAddedEventArgs(vm));
        }
    }

    /// <summary>
    /// Does nothing when no field is selected; otherwise it raises FieldEditing with the selected
    /// field and leaves the editing to the subscriber.
    /// </summary>
    public void EditField()
    {
        if (SelectedChargeSectionField == null)
            return;

        EventHandler<FieldEditingEventArgs> fieldEdit = this.FieldEditing;
        if (fieldEdit != null)
        {
            fieldEdit(this, new FieldEditingEventArgs(this.SelectedChargeSectionField));
        }
    }

    /// <summary>
    /// Raises SectionEditing with this section; nothing here changes state.
    /// </summary>
    public void EditSection()
    {
        EventHandler<SectionEditingEventArgs> fieldEdit = this.SectionEditing;
        if (fieldEdit != null)
        {
            fieldEdit(this, new SectionEditingEventArgs(this));
        }
    }

    /// <summary>
    /// Rebuilds a template from the current state: Header becomes the title, the edit flag is
    /// copied, and each field adds one SuperbillField in display order, produced by the field view
    /// model itself.
    /// </summary>
    public SuperbillSection GetSuperBillSection()
    {
        var templateSection = new SuperbillSection
        {
            Title = this.Header,
            AllowEditDuringChargeEntry = this.AllowEditDuringChargeEntry,
        };
        foreach (ChargeSectionFieldBaseViewModel fvm in this.ChargeSectionFields)
        {
            templateSection.Fields.Add(fvm.GetSectionField());
        }
        return templateSection;
    }

    /// <summary>
    /// Clears the list in place, so bindings on the same collection see the reset.
    /// SelectedChargeSectionField is left as it was.
    /// </summary>
    public void RemoveAllFields()
    {
        this.ChargeSectionFields.Clear();
    }

    /// <summary>
    /// Removes the selected field and clears the selection; with no selection nothing happens. In
    /// entry mode, clearing the selection also sets the removed field's IsSelected to false through
    /// the setter.
    /// </summary>
    public void RemoveField()
    {
        if (this.ChargeSectionFields != null && this.SelectedChargeSectionField != null)
        {
            this.ChargeSectionFields.Remove(this.SelectedChargeSectionField);
            this.SelectedChargeSectionField = null;
        }
    }

    /// <summary>
    /// Raises SectionRemoved; taking the section out of its container is up to the subscriber.
    /// </summary>
    public void RemoveSection()
    {
        EventHandler<SectionRemovedEventArgs> sectionRemoved = this.SectionRemoved;
        if (sectionRemoved != null)
        {
            sectionRemoved(this, new SectionRemovedEventArgs(this));
        }
    }
    #endregion




    #region --- Private Static Properties ---

    /// <summary>
    /// Maps each template field type to a factory that builds the matching field view model. It is
    /// created once for the class and shared by all instances. A field type with no entry makes the
    /// indexer in InitializeData throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<SuperbillFieldType, Func<ObservableCollection<ELLERA.Common.ViewModels.ChargeSectionFieldBaseViewModel>, bool, SuperbillField, ChargeSectionFieldBaseViewModel>> _chargeSectionFieldBuilder
        = InitializeChargeSectionFieldBuilder();

    /// <summary>
    /// Factories for building fields from pulled diagnosis codes; only the Diagnosis type has an
    /// entry.
    /// </summary>
    private static readonly Dictionary<SuperbillFieldType, Func<ObservableCollection<ELLERA.Common.ViewModels.ChargeSectionFieldBaseViewModel>, bool, DiagnosisCode, ChargeSectionFieldBaseViewModel>> _chargeSectionFieldBuilder2
        = InitializeChargeSectionFieldBuilder2();

    #endregion
    #region --- Private Class Methods ---

    private static Dictionary<SuperbillFieldType, Func<ObservableCollection<ChargeSectionFieldBaseViewModel>, bool, SuperbillField, ChargeSectionFieldBaseViewModel>> InitializeChargeSectionFieldBuilder()
    {
        var dict = new Dictionary<SuperbillFieldType, Func<ObservableCollection<ChargeSectionFieldBaseViewModel>, bool, SuperbillField, ChargeSectionFieldBaseViewModel>>();
        // Diagnosis and procedure fields keep the template's IsSelected; the free-text,
        // canned-text, URL and timer factories always start their fields unselected.
        dict.Add(SuperbillFieldType.Diagnosis, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            return new ChargeSectionFieldDiagnosisViewModel(isSettingMode)
            {
                Code = templateSectionField.Code,
                DisplayText = templateSectionField.DisplayText,
                IsSelected = templateSectionField.IsSelected,
            };
        });
        dict.Add(SuperbillFieldType.FreeText, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            return new ChargeSectionFieldFreeTextViewModel(isSettingMode)
            {
                DisplayText = templateSectionField.DisplayText,
                IsSelected = false,
            };
        });
        dict.Add(SuperbillFieldType.CannedText, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            return new ChargeSectionFieldCannedTextViewModel(isSettingMode)
            {
                DisplayText = templateSectionField.DisplayText,
                IsSelected = false,
            };
        });
        // A stored unit count of 0 becomes 1 and any other value is kept, so 0 gives 1 and 3 gives
        // 3. Null Modifiers becomes an empty collection; otherwise the items are copied into a new
        // collection, so edits do not touch the template's list.
        dict.Add(SuperbillFieldType.Procedure, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            var units = templateSectionField.Units;
            if (templateSectionField.Units == 0)
                units = 1;
            return new ChargeSectionFieldProcedureViewModel(isSettingMode)
            {
                Code = templateSectionField.Code,
                DisplayText = templateSectionField.DisplayText,
                Units = units,
                Modifiers = templateSectionField.Modifiers == null ? new ObservableCollection<String>() : new ObservableCollection<String>(templateSectionField.Modifiers),
                IsSelected = templateSectionField.IsSelected,
            };
        });
        // The template keeps the URL in its Code property, which becomes the field's Url.
        dict.Add(SuperbillFieldType.Url, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            return new ChargeSectionFieldUrlViewModel(isSettingMode)
            {
                DisplayText = templateSectionField.DisplayText,
                Url = templateSectionField.Code,
                IsSelected = false,

            };
        });
        // The timer keeps its stored Code value, the same property AddTimerField seeds with
        // "0:00:00".
        dict.Add(SuperbillFieldType.Timer, (chargeSectionFields, isSettingMode, templateSectionField) =>
        {
            return new ChargeSectionFieldTimerViewModel(isSettingMode)
            {
                Code = templateSectionField.Code,
                DisplayText = templateSectionField.DisplayText,
                IsSelected = false,

            };
        });
        return dict;
    }

    private static Dictionary<SuperbillFieldType, Func<ObservableCollection<ChargeSectionFieldBaseViewModel>, bool, DiagnosisCode, ChargeSectionFieldBaseViewModel>> InitializeChargeSectionFieldBuilder2()
    {
        var dict = new Dictionary<SuperbillFieldType, Func<ObservableCollection<ChargeSectionFieldBaseViewModel>, bool, DiagnosisCode, ChargeSectionFieldBaseViewModel>>();
        // Pulled diagnoses start selected, and the code's Description becomes the display text.
        dict.Add(SuperbillFieldType.Diagnosis, (chargeSectionFields, isSettingMode, diagnosisCode) =>
        {
            return new ChargeSectionFieldDiagnosisViewModel(isSettingMode)
            {
                Code = diagnosisCode.Code,
                DisplayText = diagnosisCode.Description,
                IsSelected = true,
            };
        });
        return dict;
    }

    /// <summary>
    /// Copies the header and edit flag, then builds every field through _chargeSectionFieldBuilder,
    /// keeping template order. In entry mode each free-text field's FreeTextEditing is forwarded
    /// through OnFreeTextEditing, so a subscriber to this section hears edits from any of those
    /// fields. The list is filled locally and assigned once, so the bound property is replaced with
    /// the complete list.
    /// </summary>
    private void InitializeData(SuperbillSection templateSection)
    {
        this.Header = templateSection.Title;
        this.AllowEditDuringChargeEntry = templateSection.AllowEditDuringChargeEntry;
        var chargeSectionFields = new ObservableCollection<ChargeSectionFieldBaseViewModel>();
        templateSection.Fields.ForEach(templateSectionField =>
        {
            // Looks up the factory by the template field's FieldType and passes the mode flag
            // along with the list being built.
            var chargeSectionField = _chargeSectionFieldBuilder[templateSectionField.FieldType].Invoke(chargeSectionFields, this._isSettingMode, templateSectionField);
            chargeSectionFields.Add(chargeSectionField);

            if (this.IsEntryMode && chargeSectionField.FieldType == ChargeSectionFieldType.FreeText)
            {
                chargeSectionField.FreeTextEditing += OnFreeTextEditing;
            }
        });

        this.ChargeSectionFields = chargeSectionFields;
    }

    /// <summary>
    /// Uses a fixed header and sets the edit flag to false. Each code goes through the single
    /// Diagnosis factory, so every pulled field starts selected while SelectedChargeSectionField
    /// stays null. An empty list gives an empty section.
    /// </summary>
    private void InitializeData(ObservableCollection<DiagnosisCode> diagnosesList)
    {
        this.Header = "Pulled Diagnoses";
        this.AllowEditDuringChargeEntry = false;
        var chargeSectionFields = new ObservableCollection<ChargeSectionFieldBaseViewModel>();

        // Convert the list of diagnosis codes to the appropriate section field view models
        foreach (DiagnosisCode diagnosisCode in diagnosesList)
        {
            var chargeSectionField = _chargeSectionFieldBuilder2[SuperbillFieldType.Diagnosis].Invoke(chargeSectionFields, this._isSettingMode, diagnosisCode);
            chargeSectionFields.Add(chargeSectionField);
        }

        this.ChargeSectionFields = chargeSectionFields;
    }

    /// <summary>
    /// Raises AddNewField with this section; bound to AddNewFieldCommand.
    /// </summary>
    private void OnAddNewFieldCommandExecuted()
    {
        EventHandler<AddNewFieldEventArgs> addNewField = this.AddNewField;
        if (addNewField != null)
        {
            addNewField(this, new AddNewFieldEventArgs(this));
        }
    }

    /// <summary>
    /// Ignores anything that is not a field view model. In setting mode, tapping the selected field
    /// deselects it and clears the selection. Tapping any other field clears every flag and then
    /// selects that one, leaving exactly one field selected. In entry mode a URL field opens its
    /// address, and any other field toggles only its own IsSelected, so several can be selected at
    /// once and SelectedChargeSectionField is unchanged.
    /// </summary>
    private void OnChargeSectionFieldTappedCommandExecuted(object item)
    {
        var csi = item as ChargeSectionFieldBaseViewModel;
        if (csi == null)
            return;

        if (this._isSettingMode)
        {
            // Charge Section Setter/Editor
            if (csi.IsSelected)
            {
                csi.IsSelected = false;
                this.SelectedChargeSectionField = null;
            }
            else
            {
                foreach (var fvm in ChargeSectionFields)
                {
                    fvm.IsSelected = false;
                }
                csi.IsSelected = true;
                this.SelectedChargeSectionField = csi;
            }
            return;
        }

        // Charge Entry  ->  Determine what to do based on type of charge section field that was tapped on
        switch (csi.FieldType)
        {
            case ChargeSectionFieldType.Url:
                {
                    // open the Url
                    var urlvm = csi as ChargeSectionFieldUrlViewModel;
                    try
                    {
                        // If the url doesn't contain a prefix, then prepend with 'http://'
                        CultureInfo ci = new CultureInfo("en-US");
                        var requestUri = urlvm.Url;
                        if (!requestUri.StartsWith("http://", true, ci) && !requestUri.StartsWith("https://", true, ci))
                        {
                            requestUri = "http://" + requestUri;
                        }
                        Device.OpenUri(new Uri(requestUri));
                    }
                    catch (Exception ex)
                    {
                        var oex = ex.ToString();
                    }
                }
                break;

            default:
                csi.IsSelected = !csi.IsSelected;
                break;
        }
    }


    /// <summary>
    /// Raises EditX with this section; bound to EditCommand.
    /// </summary>
    private void OnEditCommandExecuted()
    {
        EventHandler<EditChargeSectionEventArgs> editEvent = this.EditX;
        if (editEvent != null)
        {
            editEvent(this, new EditChargeSectionEventArgs(this));
        }
    }

    /// <summary>
    /// Re-raises a field's FreeTextEditing as this section's event, with this section as sender and
    /// a new args object around the same EditingFreeText.
    /// </summary>
    private void OnFreeTextEditing(object sender, FreeTextEditingEventArgs e)
    {
        EventHandler<FreeTextEditingEventArgs> freeTextEditingEvent = this.FreeTextEditing;
        if (freeTextEditingEvent != null)
        {
            freeTextEditingEvent(this, new FreeTextEditingEventArgs(e.EditingFreeText));
        }
    }

    /// <summary>
    /// The backward and forward commands share OnSectionMoved; only the direction flag differs.
    /// </summary>
    private void OnMoveBackwardCommandExecuted()
    {
        // Call the centralized OnSectionMoved with isMovingForward false
        OnSectionMoved(false);
    }

    private void OnMoveForwardCommandExecuted()
    {
        // Call the centralized OnSectionMoved with isMovingForward true
        OnSectionMoved(true);
    }

    /// <summary>
    /// Raises RemoveX, which is separate from RemoveSection and its SectionRemoved event.
    /// </summary>
    private void OnRemoveCommandExecuted()
    {
        EventHandler<RemoveChargeSectionEventArgs> removeEvent = this.RemoveX;
        if (removeEvent != null)
        {
            removeEvent(this, new RemoveChargeSectionEventArgs(this));
        }
    }

    /// <summary>
    /// Raises ReorderFields; the reordering itself happens in the subscriber.
    /// </summary>
    private void OnReorderFieldsCommandExecuted()
    {
        EventHandler<ReorderFieldsEventArgs> reorderFieldsEvent = this.ReorderFields;
        if (reorderFieldsEvent != null)
        {
            reorderFieldsEvent(this, new ReorderFieldsEventArgs(this));
        }
    }

    /// <summary>
    /// Passes this section and the direction to the subscriber; no check of the section's position
    /// is made here.
    /// </summary>
    private void OnSectionMoved(bool isMovingForward)
    {
        EventHandler<SectionMovedEventArgs> sectionMoved = this.SectionMoved;
        if (sectionMoved != null)
        {
            sectionMoved(this, new SectionMovedEventArgs(this, isMovingForward));
        }
    }

    #endregion

    #region --- Bindable Properties---

    public bool AllowEditDuringChargeEntry
    {
        get
        {
            return _allowEditDuringChargeEntry;
        }
        set
        {
            SetProperty(ref _allowEditDuringChargeEntry, value);
        }
    }

    /// <summary>
    /// Replacing the collection goes through SetProperty, so bindings can pick up the new instance;
    /// additions and removals are reported by the collection itself.
    /// </summary>
    public ObservableCollection<ChargeSectionFieldBaseViewModel> ChargeSectionFields
    {
        get
        {
            return _chargeSectionFields;
        }
        set
        {
            SetProperty(ref _chargeSectionFields, value);
        }
    }

    public string Header
    {
        get
        {
            return _header;
        }
        set
        {
            SetProperty(ref _header, value);
        }
    }

    /// <summary>
    /// Always the opposite of IsSettingMode; both are read-only after construction.
    /// </summary>
    public bool IsEntryMode
    {
        get
        {
            return !_isSettingMode;
        }
    }

    public bool IsSettingMode
    {
        get
        {
            return _isSettingMode;
        }
    }

    /// <summary>
    /// In setting mode the setter only stores the value and leaves the IsSelected flags alone. In
    /// entry mode it clears the old field's flag, stores the new value, then sets the new field's
    /// flag. Assigning null therefore deselects the current field, and assigning the same field
    /// again leaves it selected.
    /// </summary>
    public ChargeSectionFieldBaseViewModel SelectedChargeSectionField
    {
        get
        {
            return _selectedChargeSectionField;
        }
        set
        {
            if(_isSettingMode)
                SetProperty(ref _selectedChargeSectionField, value);
            else
            {
                // Charge Entry
                if(_selectedChargeSectionField != null)
                {
                    _selectedChargeSectionField.IsSelected = false;
                }
                SetProperty(ref _selectedChargeSectionField, value);
                if(_selectedChargeSectionField != null)
                {
                    _selectedChargeSectionField.IsSelected = true;
                }
            }
        }
    }

    #endregion

      #region --- IsCollapseVisible Property ---

        /// <summary>
        /// Backing field for IsCollapseVisible; the expand command sets it true and the collapse
        /// command sets it false.
        /// </summary>
        private bool isCollapseVisible;
        public bool IsCollapseVisible
        {
            get { return isCollapseVisible; }
            set
            {
                // Passes the property name explicitly, taken from IsCollapseVisiblePropertyName.
                SetProperty(ref isCollapseVisible, value,  IsCollapseVisiblePropertyName);
            }
        }

        public const string IsCollapseVisiblePropertyName = "IsCollapseVisible";
        #endregion

    #region --- ExpandCommand Property ---

        /// <summary>
        /// Created on the first read of ExpandCommand and reused afterwards.
        /// </summary>
        Command expandCommand;

        public Command ExpandCommand
        {
            // ExecuteExpandCommand is called here and returns the Action the command runs; it is
            // not the action itself.
            get { return expandCommand ?? (expandCommand = new Command(ExecuteExpandCommand())); }
        }

        public const string ExpandCommandPropertyName = "ExpandCommand";

        private Action ExecuteExpandCommand()
        {
            return () => {
                IsCollapseVisible = true;
            };
        }
        #endregion
            #region --- CollapseCommand Property ---

        Command collapseCommand;

        public Command CollapseCommand
        {
            // Same lazy creation as ExpandCommand, with an action that sets IsCollapseVisible to
            // false.
            get { return collapseCommand ?? (collapseCommand = new Command(ExecuteCollapseCommand())); }
        }

        public const string CollapseCommandPropertyName = "CollapseCommand";

        private Action ExecuteCollapseCommand()
        {
            return () => {
                IsCollapseVisible = false;
            };
        }
        #endregion
}
#endregion





#region --- DiagnosisCodeFieldAddRequestEventArgs ---
/// <summary>
/// Event data for DiagnosisCodeFieldAdded, naming the section that asked for a diagnosis field.
/// </summary>
public class DiagnosisCodeFieldAddRequestEventArgs : EventArgs
{

    public DiagnosisCodeFieldAddRequestEventArgs(ChargeSectionViewModel editingSection)
    {
        this.EditingSection = editingSection;
    }

    public ChargeSectionViewModel EditingSection { get; private set; }
}
#endregion

#region --- EditChargeSectionEventArgs ---

/// <summary>
/// Event data for EditX, naming the section whose edit command ran.
/// </summary>
public class EditChargeSectionEventArgs : EventArgs
{

    public EditChargeSectionEventArgs(ChargeSectionViewModel currentSection)
    {
        this.CurrentSection = currentSection;
    }

    public ChargeSectionViewModel CurrentSection { get; private set; }
}
#endregion

#region --- FieldAddedEventArgs ---
/// <summary>
/// Event data for FieldAdded, holding the field that was just appended and selected.
/// </summary>
public class FieldAddedEventArgs : EventArgs
{

    public FieldAddedEventArgs(ChargeSectionFieldBaseViewModel addedField)
    {
        this.AddedField = addedField;
    }

    public ChargeSectionFieldBaseViewModel AddedField { get; private set; }
}
#endregion

#region --- FieldEditingEventArgs ---
/// <summary>
/// Event data for FieldEditing, holding the currently selected field.
/// </summary>
public class FieldEditingEventArgs : EventArgs
{

    public FieldEditingEventArgs(ChargeSectionFieldBaseViewModel editingField)
    {
        this.EditingField = editingField;
    }

    public ChargeSectionFieldBaseViewModel EditingField { get; private set; }
}
#endregion
#region --- ProcedureCodeFieldAddRequestEventArgs ---
/// <summary>
/// Event data for ProcedureCodeFieldAdded, naming the section that asked for a procedure field.
/// </summary>
public class ProcedureCodeFieldAddRequestEventArgs : EventArgs
{
    public ProcedureCodeFieldAddRequestEventArgs(ChargeSectionViewModel editingSection)
    {
        this.EditingSection = editingSection;
    }

    public ChargeSectionViewModel EditingSection { get; private set; }
}
#endregion

#region --- RemoveChargeSectionEventArgs ---
/// <summary>
/// Event data for RemoveX, naming the section whose remove command ran.
/// </summary>
public class RemoveChargeSectionEventArgs : EventArgs
{

    public RemoveChargeSectionEventArgs(ChargeSectionViewModel currentSection)
    {
        this.CurrentSection = currentSection;
    }

    public ChargeSectionViewModel CurrentSection { get; private set; }
}
#endregion

#region --- ReorderFieldsEventArgs ---
/// <summary>
/// Event data for ReorderFields, naming the section whose fields are to be reordered.
/// </summary>
public class ReorderFieldsEventArgs : EventArgs
{

    public ReorderFieldsEventArgs(ChargeSectionViewModel currentSection)
    {
        this.CurrentSection = currentSection;
    }

    public ChargeSectionViewModel CurrentSection { get; private set; }
}
#endregion

#region --- SectionEditingEventArgs ---
/// <summary>
/// Event data for SectionEditing, naming the section being edited.
/// </summary>
public class SectionEditingEventArgs : EventArgs
{
    public SectionEditingEventArgs(ChargeSectionViewModel editingSection)
    {
        this.EditingSection = editingSection;
    }

    public ChargeSectionViewModel EditingSection { get; private set; }
}
#endregion
#region --- SectionMovedEventArgs ---
/// <summary>
/// Event data for SectionMoved; IsMovingForward is true when raised by MoveForwardCommand and false
/// when raised by MoveBackwardCommand.
/// </summary>
public class SectionMovedEventArgs : EventArgs
{

    public SectionMovedEventArgs(ChargeSectionViewModel movedSection, bool isMovingForward)
    {
        this.MovedSection = movedSection;
        this.IsMovingForward = isMovingForward;
    }

    public bool IsMovingForward { get; private set; }
    public ChargeSectionViewModel MovedSection { get; private set; }
}
#endregion
#region --- SectionRemovedEventArgs ---
/// <summary>
/// Event data for SectionRemoved, naming the section that asked to be removed.
/// </summary>
public class SectionRemovedEventArgs : EventArgs
{

    public SectionRemovedEventArgs(ChargeSectionViewModel removedSection)
    {
        this.RemovedSection = removedSection;
    }

    public ChargeSectionViewModel RemovedSection { get; private set; }
}
#endregion

}
