/*
 * Drives the superbill template editor: it loads appointment reasons and the server's template
 * list, builds a ChargeSectionViewModel for each section of the chosen template, and saves the
 * edited template under its current or a new name. The constructor runs InitializeData, which sets
 * SelectedTemplateOption. That setter stores the choice as the default-template setting and calls
 * LoadSelectedTemplate to build the sections. Each section's events reach handlers here that
 * assign a new dialog view model carrying a completion callback, and the callback writes the
 * user's answer back into the section or field. ChargeSections, Name, SelectedReason and
 * IsViewModelBusy are shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json;

using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Services;

namespace ELLERA.Common.ViewModels
{
	/// <summary>
	/// Passes the base class's _isSettingMode flag to every section it creates. The same eleven
	/// section events are subscribed when a section is added or loaded and unsubscribed when it is
	/// removed, and those three lists must stay in step.
	/// </summary>
	public class ChargeSettingViewModel : ChargeBaseViewModel
	{
        //-------------------------------------
        #region PROPERTIES/MEMBERS

        public DialogEditDiagnosisViewModel EditDiagnosisDialogViewModel
        {
            // Each diagnosis-field edit replaces this with a new instance carrying that edit's
            // callback; the initial instance comes from the parameterless constructor.
            get
            {
                return _editDiagnosisDialogViewModel;
            }
            set
            {
                SetProperty(ref _editDiagnosisDialogViewModel, value);
            }
        }
        private DialogEditDiagnosisViewModel _editDiagnosisDialogViewModel = new DialogEditDiagnosisViewModel();


        public DialogEditProcedureViewModel EditProcedureDialogViewModel
        {
            // EditProcedureField replaces this with an instance built from the field's code,
            // description, units and up to four modifiers.
            get
            {
                return _editProcedureDialogViewModel;
            }
            set
            {
                SetProperty(ref _editProcedureDialogViewModel, value);
            }
        }
        private DialogEditProcedureViewModel _editProcedureDialogViewModel = new DialogEditProcedureViewModel();


        public DialogQuickSettingsViewModel QuickSettingsDialogViewModel
        {
            // DisplaySettings replaces this with a populated instance and, once the user confirms,
            // resets it to a parameterless one.
            get
            {
                return _quickSettingsDialogViewModel;
            }
            set
            {
                SetProperty(ref _quickSettingsDialogViewModel, value);
            }
        }
        private DialogQuickSettingsViewModel _quickSettingsDialogViewModel = new DialogQuickSettingsViewModel();


        public DialogOrderSectionFieldsViewModel OrderSectionFieldsDialogViewModel
        {
            // Unlike the other dialog properties, this instance is not replaced anywhere in this
            // class; ReorderSectionFields calls Show on it with the section and a callback.
            get
            {
                return _orderSectionFieldsDialogViewModel;
            }
            set
            {
                SetProperty(ref _orderSectionFieldsDialogViewModel, value);
            }
        }
        private DialogOrderSectionFieldsViewModel _orderSectionFieldsDialogViewModel = new DialogOrderSectionFieldsViewModel();


        public ObservableCollection<PickerOption> MenuOptions
        {
            // The setter assigns the field without raising PropertyChanged, and
            // CreateMenuOptionsViewModel writes the field directly; the list reaches the menu
            // dialog as a constructor argument.
            get => _menuOptions;
            set => _menuOptions = value;
        }
        private ObservableCollection<PickerOption> _menuOptions;     // List of menu options the user can choose


        public DialogSimpleListViewModel<PickerOption> MenuOptionDialogViewModel
        {
            // CreateMenuOptionsViewModel assigns a new instance each time the more-menu command
            // runs.
            get
            {
                return _menuOptionListDialogViewModel;
            }
            set
            {
                SetProperty(ref _menuOptionListDialogViewModel, value);
            }
        }
        private DialogSimpleListViewModel<PickerOption> _menuOptionListDialogViewModel = new DialogSimpleListViewModel<PickerOption>();


        public ObservableCollection<PickerOption> AvailableTemplateOptions
        {
            // Filled by InitializeData from the service's template list; the stored
            // default-template setting is matched against each option's Description.
            get => availableTemplateOptions;
            set => SetProperty(ref availableTemplateOptions, value);
        }
        private ObservableCollection<PickerOption> availableTemplateOptions;        // List of templates retrieved from the service

        /// <summary>
        /// The setter only reacts to a different option: it stores that option's Description as the
        /// default-template setting and reloads sections through LoadSelectedTemplate. Assigning
        /// the same option, or null, loads nothing, but the SelectTemplate change is raised in
        /// every case.
        /// </summary>
        public PickerOption SelectedTemplateOption
        {
            get => selectedTemplateOption;
            set
            {
                if (value != selectedTemplateOption)
                {
                    SetProperty(ref selectedTemplateOption, value);
                    if (selectedTemplateOption != null)
                    {
                        // Description, not Name, is saved here, because InitializeData finds the
                        // selected option by comparing the stored setting with Description.
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.DefaultTemplateSettingKeyName, selectedTemplateOption.Description, GlobalSettings.DefaultTemplateSettingChanged);
                        LoadSelectedTemplate();
                    }
                }

                // Raised outside the if, so the label text from SelectTemplate is re-read even
                // when the selection did not change.
                OnPropertyChanged(SelectTemplatePropertyName);
            }
        }
        private PickerOption selectedTemplateOption;        // This is the value of the PickerOption for the Default SuperBill Template


        /// <summary>
        /// The "{none}" entry that InitializeData puts first in ReasonList is mapped to null, so
        /// choosing it clears the reason and SaveTemplate then sends an empty reason code.
        /// PropertyChanged is raised in that branch even if the value was already null, so bindings
        /// re-read it.
        /// </summary>
        public AppointmentReason SelectedReason
        {
            get => _selectedReason;
            set
            {
                if (value != null && value.Description == "{none}")
                {
                    _selectedReason = null;
                    OnPropertyChanged("SelectedReason");
                }
                else
                {
                    SetProperty(ref _selectedReason, value);
                }
            }
        }
        private AppointmentReason _selectedReason;


        /// <summary>
        /// Rebuilt by InitializeData with the "{none}" entry at index 0; LoadSelectedTemplate looks
        /// up the template's stored reason here by Code.
        /// </summary>
        public ObservableCollection<AppointmentReason> ReasonList
        {
            get => _reasons;
            set => SetProperty(ref _reasons, value);
        }
        private ObservableCollection<AppointmentReason> _reasons;



        /// <summary>
        /// All five commands are created in the constructor with CanExecute functions that return
        /// true, so they are always enabled; the menu dialog executes them by ID.
        /// </summary>
        public ICommand SaveTemplateAsCommand { protected set; get; }
        public ICommand SaveTemplateCommand { protected set; get; }

        public ICommand MoreMenuOptionsCommand { protected set; get; }
        public ICommand ChangeTemplateSettingsCommand { protected set; get; }
        public ICommand AddSectionCommand { protected set; get; }

        /// <summary>
        /// Must equal the SelectTemplate property name exactly, since the SelectedTemplateOption
        /// setter raises the label change under this string.
        /// </summary>
        public const string SelectTemplatePropertyName = "SelectTemplate";

        /// <summary>
        /// Label Attached to PickerImageButton Control that Selects the Superbill Template to be displayed on screen
        /// </summary>
        public string SelectTemplate
        {
            // Returns a prompt while nothing is selected, otherwise the option's Name, which is
            // shown to the user while Description serves as the settings key.
            get
            {
                if (SelectedTemplateOption == null)
                {
                    return "Select Template";
                }
                else
                {
                    return SelectedTemplateOption.Name;
                }
            }
        }
        #endregion
        //-------------------------------------
        #region CONSTRUCTION

        public ChargeSettingViewModel() : base(isSettingMode:true)
        {
            // Commands are created before InitializeData starts, because menu selections reach
            // them through these properties. InitializeData is async void, so the constructor
            // returns before reasons and templates are loaded.
            AddSectionCommand				= new Xamarin.Forms.Command(OnAddSectionCommandExecuted, CanExecuteAddSectionCommand);
            ChangeTemplateSettingsCommand	= new Xamarin.Forms.Command(OnChangeTemplateSettingsCommandExecuted, CanExecuteChangeTemplateSettingsCommand);
            SaveTemplateAsCommand			= new Xamarin.Forms.Command(OnSaveTemplateAsCommandExecuted, CanExecuteSaveTemplateAsCommand);
            SaveTemplateCommand				= new Xamarin.Forms.Command(OnSaveTemplateCommandExecuted, CanExecuteSaveTemplateCommand);
            MoreMenuOptionsCommand			= new Xamarin.Forms.Command(OnMoreMenuOptionsCommandExecuted, CanExecuteMoreMenuOptionsCommand);
            InitializeData();
        }
        #endregion
        //-------------------------------------
        #region COMMANDS VALIDATION/EXECUTED EVENT HANDLERS

        private bool CanExecuteAddSectionCommand() { return true; }
        private bool CanExecuteChangeTemplateSettingsCommand() { return true; }
        private bool CanExecuteSaveTemplateAsCommand() { return true; }
        private bool CanExecuteSaveTemplateCommand() { return true; }
        private bool CanExecuteMoreMenuOptionsCommand() { return true; }


        /// <summary>
        /// Asks for the new section's title and its allow-edit flag. On cancel nothing is created;
        /// on confirm a new SuperbillSection is wrapped in a section view model, appended at the
        /// end of ChargeSections, and given the same eleven handlers that LoadSelectedTemplate
        /// attaches.
        /// </summary>
        private void OnAddSectionCommandExecuted()
        {
            TextEntrySwitchDialogViewModel = new DialogTextEntrySwitchViewModel("Add Section", "Name", "", "Allow edit during charge entry", false, (completed, newName, newAllowEdit) =>
            {
                if (completed)
                {
                    SuperbillSection superbillSection   = new SuperbillSection();
                    superbillSection.Title              = newName;
                    superbillSection.AllowEditDuringChargeEntry = newAllowEdit;
                    ChargeSectionViewModel chargeSection = new ChargeSectionViewModel(_isSettingMode, superbillSection);
                    ChargeSections.Add(chargeSection);
                    // These subscriptions are undone in ChargeSectionRemoved; an event added here
                    // must also be added there and in LoadSelectedTemplate.
                    chargeSection.SectionRemoved       += ChargeSectionRemoved;
                    chargeSection.SectionEditing       += ChargeSectionEditing;
                    chargeSection.FieldEditing         += ChargeSectionFieldEditing;
                    chargeSection.FieldAdded           += ChargeSectionFieldAdded;
                    chargeSection.DiagnosisCodeFieldAdded  += AddDiagnosisField;
                    chargeSection.ProcedureCodeFieldAdded  += AddProcedureField;
                    chargeSection.AddNewField          += ChargeSectionAddNewField;
                    chargeSection.EditX                += ChargeSectionEditX;
                    chargeSection.RemoveX              += ChargeSectionRemoveX;
                    chargeSection.SectionMoved         += ChargeSectionMoved;
                    chargeSection.ReorderFields        += ReorderSectionFields;
                }
            });
        }
        
        /// <summary>
        /// Reached from the Settings menu entry; confirming the settings dialog can trigger a full
        /// reload through InitializeData.
        /// </summary>
        private void OnChangeTemplateSettingsCommandExecuted()
        {
            DisplaySettings();
        }
        
        /// <summary>
        /// Prefills the dialog with the current Name. The confirm callback passes the new name to
        /// SaveTemplate, which saves under it and then reloads the template list.
        /// </summary>
        private void OnSaveTemplateAsCommandExecuted()
        {
            TextEntryDialogViewModel = new DialogTextEntryViewModel("Save Template As", "Name", Name,
                (completed, newName) =>
                {
                    if (completed)
                    {
                        SaveTemplate(newName);
                    }
                },
                async (value) =>    // Get Async Validation Function
                {
                    // We need to validate the new Template name here as this prompt allows text entry.
                    //   The PickerOption names are used as the file for the Templates, and therefore we
                    //   need to be sure the user does not try to use special characters which are not valid for file names.

                    string validCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 ,.'()-_";
                    //  Ensure the user enters only the valid characters.
                    for (int index = 0; index < value.Length; index++)
                    {
                        // Checks one character at a time and stops at the first one not in
                        // validCharacters; for "A/B" the slash fails and is named in the message.
                        // An empty name has no characters to check and passes.
                        if (validCharacters.Contains(value[index]) == false)
                        {
                            await MessageBoxAsync("Error", String.Format("The following character cannot be used in a template name: {0}", value[index]), "OK");
                            // A false result rejects the entered name; only the first bad
                            // character is reported.
                            return false;
                        }
                    }
                    return true;
                }
            	);
        }



        /// <summary>
        /// Save keeps the current Name; SaveTemplate refuses it for the default template while a
        /// reason is selected.
        /// </summary>
        private void OnSaveTemplateCommandExecuted()
        {
            SaveTemplate();
        }
        
        /// <summary>
        /// Builds a fresh menu list and dialog every time the more-menu command runs.
        /// </summary>
        private void OnMoreMenuOptionsCommandExecuted()
        {
            CreateMenuOptionsViewModel();
        }
        #endregion
        //-------------------------------------
        #region FUNCTIONS

        private void AddCannedTextField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel addedField)
        {
            // Runs after the section has already added an empty canned-text field, passed in as
            // addedField; confirming fills its DisplayText, and cancelling calls RemoveField on
            // the section.
            TextEntryDialogViewModel = new DialogTextEntryViewModel("Add Canned Text", "Text", "", (completed, newText) =>
            {
                if (completed)
                {
                    // The pattern match skips the update if the added field is not a canned-text
                    // view model.
                    if (addedField is ChargeSectionFieldCannedTextViewModel editField)
                    {
                        editField.DisplayText = newText;
                    }
                }
                else
                {
                    //User Cancelled - Remove the Blank Field we added
                    currentSection.RemoveField();
                }
            });
        }

        /// <summary>
        /// Opens the diagnosis search dialog backed by the data provider's
        /// SearchDiagnosisCodeAsync; the section that raised the event is recovered from sender.
        /// </summary>
        private void AddDiagnosisField(object sender, DiagnosisCodeFieldAddRequestEventArgs e)
        {
            ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;
            DiagnosisCodeSearchViewModel = new SearchDialogViewModel<DiagnosisCode>(XFApp.dsProvider.SearchDiagnosisCodeAsync, "Search Diagnosis", "Enter diagnosis code or description ...", (completed, selectedItems) =>
            {
                if (completed && selectedItems != null)
                {
                    // Nothing is added unless at least one result is marked IsSelected; when some
                    // are, the whole result list, selected and unselected items alike, goes to
                    // AddDiagnosisCodeFields.
                    if (selectedItems.Count(x => x.IsSelected) > 0)
                    {
                        currentSectionVM.AddDiagnosisCodeFields(selectedItems);
                    }
                }
            });
        }

        private void AddFreeTextField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel addedField)
        {
        }

        /// <summary>
        /// Same flow as AddDiagnosisField, using SearchProcedureCodeAsync and
        /// AddProcedureCodeFields.
        /// </summary>
        private void AddProcedureField(object sender, ProcedureCodeFieldAddRequestEventArgs e)
        {
            ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;		// Convert the Charge Section VM back to the sender

            ProcedureCodeSearchViewModel = new SearchDialogViewModel<ProcedureCode>(
                XFApp.dsProvider.SearchProcedureCodeAsync, "Search Procedure", "Enter procedure code or description ...", (completed, selectedItems) =>
                {
                    if (completed && selectedItems != null)
                    {
                        if (selectedItems.Count(x => x.IsSelected) > 0)
                        {
                            currentSectionVM.AddProcedureCodeFields(selectedItems);
                        }
                    }
                });
        }

        /// <summary>
        /// Asks for a display name and an address in a two-field dialog, both starting empty, with
        /// labels set by the object initializer. Confirming fills the new URL field; cancelling
        /// calls RemoveField on the section.
        /// </summary>
        private void AddURLField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel addedField)
        {
            TextEntry2DialogViewModel = new Dialog2TextEntryViewModel("Add URL", (completed, newName, newUrl) =>
            {
                if (completed)
                {
                    if (addedField is ChargeSectionFieldUrlViewModel editField)
                    {
                        editField.DisplayText = newName;
                        editField.Url = newUrl;
                    }
                }
                else
                {
                    //User Cancelled - Remove the Blank Field we added
                    currentSection.RemoveField();
                }
            })
            { ItemTitleA = "Name", ItemTextA = "",
              ItemTitleB = "URL", ItemTextB = "" };
        }



        /// <summary>
        /// Offers the five field kinds by label. The callback maps the chosen label back to a
        /// ChargeSectionFieldType by exact string comparison, so a label renamed in the list must
        /// be renamed in the matching check too.
        /// </summary>
        private void ChargeSectionAddNewField(object sender, AddNewFieldEventArgs e)
        {
            ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;		// Convert the Charge Section VM back to the sender
            ObservableCollection<ItemInfo> itemList = new ObservableCollection<ItemInfo>();
            itemList.Add(new ItemInfo() { Name = "Procedure"  });
            itemList.Add(new ItemInfo() { Name = "Diagnosis"  });
            itemList.Add(new ItemInfo() { Name = "Free Text"  });
            itemList.Add(new ItemInfo() { Name = "Canned Text"});
            itemList.Add(new ItemInfo() { Name = "URL"        });
            
            SimpleListDialogViewModel = new DialogSimpleListViewModel<ItemInfo>("Choose Field Type", itemList, (completed, selectedItem) =>
            {
                if (completed)
                {
                    // At most one check can match, because each label in itemList is distinct.
                    if (selectedItem.Name == "Procedure")  { currentSectionVM.AddField(ChargeSectionFieldType.Procedure);  }
                    if (selectedItem.Name == "Diagnosis")  { currentSectionVM.AddField(ChargeSectionFieldType.Diagnosis);  }
                    if (selectedItem.Name == "Free Text")  { currentSectionVM.AddField(ChargeSectionFieldType.FreeText);   }
                    if (selectedItem.Name == "Canned Text") { currentSectionVM.AddField(ChargeSectionFieldType.CannedText); }
                    if (selectedItem.Name == "URL") { currentSectionVM.AddField(ChargeSectionFieldType.Url); }
                }
            });
        }

        /// <summary>
        /// Prefills the dialog with the section's Header and allow-edit flag and writes both back
        /// only when the user confirms.
        /// </summary>
        private void ChargeSectionEditing(object sender, SectionEditingEventArgs e)
        {
            TextEntrySwitchDialogViewModel = new DialogTextEntrySwitchViewModel("Edit Section", "Name", e.EditingSection.Header, "Allow edit during charge entry", e.EditingSection.AllowEditDuringChargeEntry, (completed, newName, newAllowEdit) =>
            {
                if (completed)
                {
                    e.EditingSection.Header = newName;
                    e.EditingSection.AllowEditDuringChargeEntry = newAllowEdit;
                }
            });
        }

        /// <summary>
        /// Lets the user choose whether the section itself or its selected field is edited; the
        /// choice is forwarded to EditSection or EditField on the sending section.
        /// </summary>
        private void ChargeSectionEditX(object sender, EditChargeSectionEventArgs e)
        {
            ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;		// Convert the Charge Section VM back to the sender
            ObservableCollection<ItemInfo> itemList = new ObservableCollection<ItemInfo>();
            itemList.Add(new ItemInfo() { Name = "Section" });
            itemList.Add(new ItemInfo() { Name = "Selected Field" });

            SimpleListDialogViewModel = new DialogSimpleListViewModel<ItemInfo>("Edit", itemList, (completed, selectedItem) =>
            {
                if (completed)
                {
                    if (selectedItem.Name == "Section")         { currentSectionVM.EditSection(); }
                    if (selectedItem.Name == "Selected Field")  { currentSectionVM.EditField(); }
                }
            });
        }

        /// <summary>
        /// Runs the follow-up prompt for free-text, canned-text and URL fields; any other field
        /// type is left alone by this handler.
        /// </summary>
        private void ChargeSectionFieldAdded(object sender, FieldAddedEventArgs e)
        {
            ChargeSectionViewModel buddie = sender as ChargeSectionViewModel;
            switch (e.AddedField.FieldType)
            {
                case ChargeSectionFieldType.FreeText:
                    AddFreeTextField(buddie, e.AddedField);
                    break;

                case ChargeSectionFieldType.CannedText:
                    AddCannedTextField(buddie, e.AddedField);
                    break;

                case ChargeSectionFieldType.Url:
                    AddURLField(buddie, e.AddedField);
                    break;
            }
        }

        /// <summary>
        /// Dispatches by FieldType to the edit method for each of the five field types, passing the
        /// sending section and the field being edited.
        /// </summary>
        private void ChargeSectionFieldEditing(object sender, FieldEditingEventArgs e)
        {
            ChargeSectionViewModel buddie = sender as ChargeSectionViewModel;
            switch (e.EditingField.FieldType)
            {
                case ChargeSectionFieldType.Procedure:
                    EditProcedureField(buddie, e.EditingField);
                    break;

                case ChargeSectionFieldType.Diagnosis:
                    EditDiagnosisField(buddie, e.EditingField);
                    break;

                case ChargeSectionFieldType.FreeText:
                    EditFreeTextField(buddie, e.EditingField);
                    break;

                case ChargeSectionFieldType.CannedText:
                    EditCannedTextField(buddie, e.EditingField);
                    break;

                case ChargeSectionFieldType.Url:
                    EditURLField(buddie, e.EditingField);
                    break;
            }
        }

        /// <summary>
        /// Moving forward means toward index 0. With three sections, moving the one at index 2
        /// forward calls Move(2, 1); moving index 0 forward or the last index backward changes
        /// nothing.
        /// </summary>
        private void ChargeSectionMoved(object sender, SectionMovedEventArgs e)
        {
            int sectionIndex = ChargeSections.IndexOf(e.MovedSection);
            if ((e.IsMovingForward == true) && (sectionIndex > 0))
            {
                // Moving Charge Section in Collection
                ChargeSections.Move(sectionIndex, sectionIndex - 1);
            }
            else
                if ((e.IsMovingForward == false) && (sectionIndex < ChargeSections.Count - 1))
            {
                // Moving Charge Section in Collection
                ChargeSections.Move(sectionIndex, sectionIndex + 1);
            }
        }

        /// <summary>
        /// Unsubscribes every handler this view model attached before dropping the section from
        /// ChargeSections, so a removed section can no longer call back into this view model. A
        /// null argument or a null RemovedSection is ignored.
        /// </summary>
        private void ChargeSectionRemoved(object sender, SectionRemovedEventArgs e)
        {
            if (e != null && e.RemovedSection != null)
            {
                ChargeSectionViewModel sectionRemoved              = e.RemovedSection;
                sectionRemoved.SectionRemoved                  -= ChargeSectionRemoved;
                sectionRemoved.SectionEditing                  -= ChargeSectionEditing;
                sectionRemoved.FieldEditing                    -= ChargeSectionFieldEditing;
                sectionRemoved.FieldAdded                      -= ChargeSectionFieldAdded;
                sectionRemoved.DiagnosisCodeFieldAdded	     -= AddDiagnosisField;
                sectionRemoved.ProcedureCodeFieldAdded	     -= AddProcedureField;
                sectionRemoved.AddNewField                     -= ChargeSectionAddNewField;
                sectionRemoved.EditX                           -= ChargeSectionEditX;
                sectionRemoved.RemoveX                         -= ChargeSectionRemoveX;
                sectionRemoved.SectionMoved                    -= ChargeSectionMoved;
                sectionRemoved.ReorderFields                   -= ReorderSectionFields;
                ChargeSections.Remove(sectionRemoved);
            }
        }

        /// <summary>
        /// Offers three removal scopes; the chosen one is forwarded to RemoveSection,
        /// RemoveAllFields or RemoveField on the sending section.
        /// </summary>
        private void ChargeSectionRemoveX(object sender, RemoveChargeSectionEventArgs e)
        {
            ChargeSectionViewModel currentSectionVM = sender as ChargeSectionViewModel;		// Convert the Charge Section VM back to the sender
            ObservableCollection<ItemInfo> itemList = new ObservableCollection<ItemInfo>();
            itemList.Add(new ItemInfo() { Name = "Section"        });
            itemList.Add(new ItemInfo() { Name = "All Fields"     });
            itemList.Add(new ItemInfo() { Name = "Selected Field" });

            SimpleListDialogViewModel = new DialogSimpleListViewModel<ItemInfo>("Remove", itemList, (completed, selectedItem) =>
            {
                if (completed)
                {
                    if (selectedItem.Name == "Section")         { currentSectionVM.RemoveSection();    }
                    if (selectedItem.Name == "All Fields")      { currentSectionVM.RemoveAllFields();  }
                    if (selectedItem.Name == "Selected Field")  { currentSectionVM.RemoveField();      }
                }
            });
        }

        /// <summary>
        /// Reads each current setting, falling back to its GlobalSettings default, along with the
        /// app and service versions and the template list, then opens the quick-settings dialog. If
        /// the template list cannot be fetched, the busy flag is cleared and the method returns
        /// without showing anything.
        /// </summary>
        private async void DisplaySettings()
        {
            IsViewModelBusy = true;
            string AppVersionSetting = PlatformUtil.GetApplicationVersion() ?? "";
            // Awaited while IsViewModelBusy is true, so the busy state covers the service call.
            string ServiceVersionSetting = await Helpers.GlobalSettings.Singleton.GetServiceVersionAsync(XFApp.dsProvider.GetApiKey());
            bool QuickAddSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<bool>(Helpers.GlobalSettings.QuickAddSettingKeyName, Helpers.GlobalSettings.DefaultQuickAddValue);
            bool ReviewChargesSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<bool>(Helpers.GlobalSettings.ReviewChargesSettingKeyName, Helpers.GlobalSettings.DefaultReviewChargesValue);
            bool PullDiagnosisSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<bool>(Helpers.GlobalSettings.PullDiagnosisSettingKeyName, Helpers.GlobalSettings.DefaultPullDiagnosisValue);
            // The ?? fallback also covers a stored value that comes back null.
            string AutoLogoutTimeSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<string>(Helpers.GlobalSettings.AutoLogoutSettingKeyName, Helpers.GlobalSettings.DefaultAutoLogoutValue) ?? Helpers.GlobalSettings.DefaultAutoLogoutValue;
            string DefaultTemplateSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<string>(Helpers.GlobalSettings.DefaultTemplateSettingKeyName, Helpers.GlobalSettings.DefaultTemplateValue) ?? Helpers.GlobalSettings.DefaultTemplateValue;
            bool AutoCapitalizeSetting = Helpers.GlobalSettings.Singleton.GetAppSetting<bool>(Helpers.GlobalSettings.AutoCapitalizeSettingKeyName, Helpers.GlobalSettings.DefaultAutoCapitalizeValue);

            var superbillTemplateListResult = await XFApp.dsProvider.GetSuperbillTemplatesAsync();
            // IsError is checked before Object is used, so a failed fetch never reaches
            // CreatePickerOptionSet.
            if (superbillTemplateListResult.IsError)
            {
                IsViewModelBusy = false;
                return;
            }

            IsViewModelBusy = false;
            // Busy is cleared before the dialog is built, since the dialog then waits on the user.
            QuickSettingsDialogViewModel = new DialogQuickSettingsViewModel(
                AppVersionSetting,
                ServiceVersionSetting,
                QuickAddSetting, ReviewChargesSetting, PullDiagnosisSetting,
                GlobalSettings.AvailableAutoLogoutValues, AutoLogoutTimeSetting,
                PickerOption.CreatePickerOptionSet(superbillTemplateListResult.Object), DefaultTemplateSetting,
                AutoCapitalizeSetting,
                (completed, quickAdd, reviewCharges, pullDiagnosis, logout, template, autoCapitalize) =>
                {
                    if (completed)
                    {
                        // Boolean settings are stored as their ToString text, "True" or "False",
                        // and each save passes its matching changed value from GlobalSettings.
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.QuickAddSettingKeyName, quickAdd.ToString(), GlobalSettings.QuickAddSettingChanged);
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.AutoCapitalizeSettingKeyName, autoCapitalize.ToString(), GlobalSettings.AutoCapitalizeSettingChanged);
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.ReviewChargesSettingKeyName, reviewCharges.ToString(), GlobalSettings.ReviewChargesSettingChanged);
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.PullDiagnosisSettingKeyName, pullDiagnosis.ToString(), GlobalSettings.PullDiagnosisSettingChanged);
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.AutoLogoutSettingKeyName, logout, GlobalSettings.AutoLogoutSettingChanged);
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.DefaultTemplateSettingKeyName, template, GlobalSettings.DefaultTemplateSettingChanged);
                        // Resets the dialog property to a parameterless instance once the settings
                        // are stored.
                        QuickSettingsDialogViewModel = new DialogQuickSettingsViewModel();
                        // Reloads through InitializeData only when the chosen template differs
                        // from the current Name; CompareTo returns 0 on a match, so picking the
                        // same template keeps the sections on screen.
                        if (template.CompareTo(Name) != 0)
                        {
                            InitializeData();
                        }
                    }
                });
        }

        /// <summary>
        /// The as-cast expects a canned-text view model; the dialog is prefilled with its current
        /// text, and the new text is written back only on confirm.
        /// </summary>
        private void EditCannedTextField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel editingField)
        {
            string currentText = (editingField as ChargeSectionFieldCannedTextViewModel).DisplayText;
            TextEntryDialogViewModel = new DialogTextEntryViewModel("Edit Canned Text", "Text", currentText, (completed, newText) =>
            {
                if (completed)
                {
                    if (editingField is ChargeSectionFieldCannedTextViewModel editField)
                    {
                        editField.DisplayText = newText;
                    }
                }
            });
        }

        /// <summary>
        /// Builds a DiagnosisCode from the field's Code and DisplayText for the dialog; on confirm
        /// only the Description is copied back, so the field's code stays as it was.
        /// </summary>
        private void EditDiagnosisField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel editingField)
        {
            string currentName = (editingField as ChargeSectionFieldDiagnosisViewModel).DisplayText;
            string currentCode = (editingField as ChargeSectionFieldDiagnosisViewModel).Code;
            DiagnosisCode diagnosisCode = new DiagnosisCode { Code = currentCode, Description = currentName };

            EditDiagnosisDialogViewModel = new DialogEditDiagnosisViewModel(diagnosisCode, (completed, editedDiagnosis) =>
            {
                if (completed)
                {
                    if (editingField is ChargeSectionFieldDiagnosisViewModel editField) { editField.DisplayText = editedDiagnosis.Description; }
                }
            });
        }

        /// <summary>
        /// Same flow as EditCannedTextField, for free-text fields.
        /// </summary>
        private void EditFreeTextField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel editingField)
        {
            string currentText = (editingField as ChargeSectionFieldFreeTextViewModel).DisplayText;
            TextEntryDialogViewModel = new DialogTextEntryViewModel("Edit Free Text", "Text", currentText, (completed, newText) =>
            {
                if (completed)
                {
                    if (editingField is ChargeSectionFieldFreeTextViewModel editField)
                    {
                        editField.DisplayText = newText;
                    }
                }
            });
        }

        /// <summary>
        /// Copies the field's code, description, units and modifiers into a ProcedureCode for the
        /// edit dialog, then on confirm copies back the description, units and all four modifiers;
        /// the code itself is not written back.
        /// </summary>
        private void EditProcedureField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel editingField)
        {
            SuperbillField currentField = (editingField as ChargeSectionFieldProcedureViewModel).GetSectionField();
            ProcedureCode procedureCode = new ProcedureCode { Code = currentField.Code, Description = currentField.DisplayText, Units = currentField.Units };
            #region //Assign individual modifiers (up to four)
            // Modifiers are copied by position, only as far as the list reaches: a list of two
            // fills Modifier1 and Modifier2 and leaves Modifier3 and Modifier4 at their defaults.
            if (currentField.Modifiers != null)
            {
                if (currentField.Modifiers.Count > 3)
                {
                    procedureCode.Modifier4 = currentField.Modifiers[3];
                }
                if (currentField.Modifiers.Count > 2)
                {
                    procedureCode.Modifier3 = currentField.Modifiers[2];
                }

                if (currentField.Modifiers.Count > 1)
                {
                    procedureCode.Modifier2 = currentField.Modifiers[1];
                }

                if (currentField.Modifiers.Count > 0)
                {
                    procedureCode.Modifier1 = currentField.Modifiers[0];
                }
            }
            #endregion
            
            EditProcedureDialogViewModel = new DialogEditProcedureViewModel(procedureCode, (completed, editedProcedure) =>
            {
                if (completed)
                {
                    if (editingField is ChargeSectionFieldProcedureViewModel editField)
                    { 
                        editField.DisplayText = editedProcedure.Description;
                        editField.Units       = editedProcedure.Units;
                        // Clear followed by four Adds means the field ends up with four modifier
                        // entries after every confirmed edit; a field that had one modifier comes
                        // back with four, the last three being whatever the dialog returned.
                        editField.Modifiers.Clear();
                        editField.Modifiers.Add(editedProcedure.Modifier1);
                        editField.Modifiers.Add(editedProcedure.Modifier2);
                        editField.Modifiers.Add(editedProcedure.Modifier3);
                        editField.Modifiers.Add(editedProcedure.Modifier4);
                    }
                }
            });
        }

        /// <summary>
        /// Prefills both entries with the field's current name and address and writes both back on
        /// confirm.
        /// </summary>
        private void EditURLField(ChargeSectionViewModel currentSection, ChargeSectionFieldBaseViewModel editingField)
        {
            string currentName = (editingField as ChargeSectionFieldUrlViewModel).DisplayText;
            string currentUrl = (editingField as ChargeSectionFieldUrlViewModel).Url;
            TextEntry2DialogViewModel = new Dialog2TextEntryViewModel("Edit URL", (completed, newName, newUrl) =>
            {
                if (completed)
                {
                    if (editingField is ChargeSectionFieldUrlViewModel editField)
                    {
                        editField.DisplayText = newName;
                        editField.Url = newUrl;
                    }
                }
            })
            { ItemTitleA = "Name", ItemTextA = currentName, ItemTitleB = "URL", ItemTextB = currentUrl };
        }

        /// <summary>
        /// Rebuilds the reason list and template options, then selects the default template from
        /// settings; that assignment triggers LoadSelectedTemplate through the
        /// SelectedTemplateOption setter. It is async void, so its callers (the constructor,
        /// DisplaySettings and SaveTemplate) do not wait for it.
        /// </summary>
        private async void InitializeData()
        {
            // The two lambdas set and clear IsViewModelBusy around the whole load.
            using (new ScopeExit(() => { IsViewModelBusy = true; }, () => { IsViewModelBusy = false; }))
            {
                await Task.Delay(100);
                
                var appointmentReasonsListResult    = await XFApp.dsProvider.GetAppointmentReasonsAsync();
                // A null result Object gives an empty list, so the "{none}" entry is still
                // inserted at index 0.
                ReasonList = new ObservableCollection<AppointmentReason>(appointmentReasonsListResult.Object ?? new AppointmentReason[] { });
                ReasonList.Insert(0, new AppointmentReason { Description = "{none}" });		// Add a default pick
                
                // Loads the default template through the base helper before the template list is
                // fetched.
                var detail                          = await LoadSuperbillTemplateAsync(GlobalSettings.DefaultTemplateValue);
                var templateListResult              = await XFApp.dsProvider.GetSuperbillTemplatesAsync();
                
                if (templateListResult.IsOK)
                {
                    AvailableTemplateOptions                = new ObservableCollection<PickerOption>(PickerOption.CreatePickerOptionSet(templateListResult.Object));
                    string DefaultTemplateSetting           = GlobalSettings.Singleton.GetAppSetting<string>(GlobalSettings.DefaultTemplateSettingKeyName, GlobalSettings.DefaultTemplateValue) ?? GlobalSettings.DefaultTemplateValue;
                    // Set the correct Template Selection according to user settings.
                    // Take care that if the 'current' Default Template is not valid, then use the default and notify the user of the change.
                    PickerOption _SelectedTemplateOption    = null;
                    try
                    {
                        // Single throws when no option, or more than one, has this Description,
                        // and either case lands in the catch.
                        _SelectedTemplateOption = AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
                    }
                    catch
                    {
                        await MessageBoxAsync("Superbill Template Not Found", String.Format("The active template '{0}' was not found on the server.  The default template will be loaded instead.", DefaultTemplateSetting), "OK");
                        // The fallback expects the default template to appear exactly once in
                        // AvailableTemplateOptions.
                        DefaultTemplateSetting              = GlobalSettings.DefaultTemplateValue;
                        _SelectedTemplateOption             = AvailableTemplateOptions.Where(x => x.Description == DefaultTemplateSetting).Single();
                    }

                    // We need to wait before going back to the UI thread when selecting an active SuperBill Template, or else it pumps out an error that the collection modified outside the UI thread
                    await Task.Delay(100);
                    // Goes through the property setter, which saves the setting and loads the
                    // sections; if this option matches the current selection, the setter does not
                    // reload.
                    SelectedTemplateOption					= _SelectedTemplateOption;
                    
                    // Picker activity is broadcast as true for an Edge system at core major
                    // version 2018 or later, or an EHR system at 22 or later; Edge 2017 or EHR 21,
                    // for example, sends false.
                    if ((HomePageViewModel.Field_System == SystemEnum.Edge && HomePageViewModel.Field_CoreVersion.Major >= 2018) ||
                        (HomePageViewModel.Field_System == SystemEnum.EHR && HomePageViewModel.Field_CoreVersion.Major >= 22))
                    {
                        MessagingCenter.Send<BaseViewModel, bool>(this, "IsPickerActiveChanged", true);
                    }
                    else
                    {
                        MessagingCenter.Send<BaseViewModel, bool>(this, "IsPickerActiveChanged", false);
                    }
                }
                else
                {
                    // A failed template list keeps the earlier options and selection and only
                    // reports the service's error message.
                    await MessageBoxAsync("Error Loading Templates", templateListResult.ErrorMsg, "OK");
                }
            }
        }

        /// <summary>
        /// Called from the SelectedTemplateOption setter. After two short pauses it loads the
        /// selected template through LoadSuperbillTemplateAsync, wraps each section in a
        /// ChargeSectionViewModel, attaches the same eleven handlers as
        /// OnAddSectionCommandExecuted, and selects the reason whose Code matches the template's
        /// stored reason.
        /// </summary>
        private async void LoadSelectedTemplate()
        {
            await Task.Delay(100);
            using (new ScopeExit(() => { IsViewModelBusy = true; }, () => { IsViewModelBusy = false; }))
            {
                await Task.Delay(100);
                // Load the data for selected superbill template
                var detail = await LoadSuperbillTemplateAsync();
                if (detail != null)
                {
                    foreach (SuperbillSection superbillSection in detail.Item1.Sections)
                    {
                        ChargeSectionViewModel chargeSection = new ChargeSectionViewModel(_isSettingMode, superbillSection);
                        ChargeSections.Add(chargeSection);
                        // Only the section that brings the collection count to 1 has
                        // IsCollapseVisible set.
                        if (ChargeSections.Count == 1)
                        {
                            chargeSection.IsCollapseVisible = true;
                        }
                        chargeSection.SectionRemoved        += ChargeSectionRemoved;
                        chargeSection.SectionEditing        += ChargeSectionEditing;
                        chargeSection.FieldEditing          += ChargeSectionFieldEditing;
                        chargeSection.FieldAdded            += ChargeSectionFieldAdded;
                        chargeSection.DiagnosisCodeFieldAdded	    += AddDiagnosisField;
                        chargeSection.ProcedureCodeFieldAdded	    += AddProcedureField;
                        chargeSection.AddNewField           += ChargeSectionAddNewField;
                        chargeSection.EditX                 += ChargeSectionEditX;
                        chargeSection.RemoveX               += ChargeSectionRemoveX;
                        chargeSection.SectionMoved          += ChargeSectionMoved;
                        chargeSection.ReorderFields         += ReorderSectionFields;
                    }

                    // FirstOrDefault leaves SelectedReason null when no reason in ReasonList has
                    // the stored code, and a null code also clears it.
                    if (detail.Item2 != null)
                    {
                        SelectedReason = ReasonList.Where(x => x.Code == detail.Item2).FirstOrDefault();
                    }
                    else
                    {
                        SelectedReason = null;
                    }

                }
                await XFApp.PostContinuationAsync();
            }
        }

        /// <summary>
        /// Shows the reorder dialog for the section; on confirm the section's field list is
        /// replaced with a new collection in the returned order rather than reordered in place.
        /// </summary>
        private void ReorderSectionFields(object sender, ReorderFieldsEventArgs args)
        {
            OrderSectionFieldsDialogViewModel.Show(args.CurrentSection, (completed, newList) =>
            {
                if (completed)
                {
                    IsViewModelBusy = true;
                    args.CurrentSection.ChargeSectionFields = new ObservableCollection<ChargeSectionFieldBaseViewModel>(newList);
                    IsViewModelBusy = false;
                }
            });
        }

        /// <summary>
        /// A null name saves under the current Name; a non-null name is the Save As path. The clone
        /// is built under that name, checked against the default-template rule, and sent with the
        /// selected reason's code, or an empty code when none is selected. The result carries a
        /// flag saying whether the save happened and, when it did not, the template already using
        /// the reason.
        /// </summary>
        private async void SaveTemplate(string name = null)
        {
            IsViewModelBusy         = true;
            SuperbillTemplate st    = CloneSuperbillTemplate(name ?? Name);
            // The default template may not carry a reason; this returns early with busy cleared,
            // leaving Save As for a reason-linked copy.
            if (st.Name == GlobalSettings.DefaultTemplateValue && SelectedReason != null)
            {
                await MessageBoxAsync("Superbill Template-Reason Error", $"The Default template can not be associated with a Reason.  Please use Save As instead.", "OK");
                IsViewModelBusy = false;
                return;
            }

            string reasonCode = string.Empty;
            if (SelectedReason != null)
            {
                reasonCode = SelectedReason.Code;
            }

            // Attempt to save the template.
            var saveResult = await XFApp.dsProvider.SaveSuperbillTemplateAsync(st, reasonCode, false);
            // Four outcomes are reported separately: not saved because of a reason conflict,
            // saved, any other result, and a null result.
            if (saveResult != null)
            {
                // Check Result
                if (saveResult.IsOK && saveResult.Object != null && saveResult.Object.Item1 == false)
                {
                    // The template was not saved, so post a message describing the Reason code is already being used with another Template.
                    if (saveResult.Object.Item2 != null && saveResult.Object.Item2 != string.Empty)
                    {
                        // Item2 holds the other template's name when the service returned one; a
                        // null or empty name falls back to the error code and message below.
                        await MessageBoxAsync("Superbill Save Error", $"The selected Reason is already associated with template: {saveResult.Object.Item2}.\r\n\r\nYou must remove that association in order to associate with this template.", "OK");
                    }
                    else
                    {
                        string errCode = "";
                        string errMsg = "Service indicated the reason is already associated with another template, but couldn't determine the associated template.";
                        if (saveResult.ErrorCode != null) { errCode = saveResult.ErrorCode; }
                        if (saveResult.ErrorMsg != null)  { errMsg = saveResult.ErrorMsg; }
                        await MessageBoxAsync("Superbill Save Error", $"Error occurred while saving the Superbill template: {errCode} {errMsg}.", "OK");
                    }
                }
                else if (saveResult.IsOK && saveResult.Object != null && saveResult.Object.Item1 == true)
                {
                    // Name changes and becomes the stored default template only after a confirmed
                    // save, so a failed Save As keeps the old name.
                    Name = name ?? Name;

                    GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.DefaultTemplateSettingKeyName, Name, GlobalSettings.DefaultTemplateSettingChanged);


                    //  When saved under a new name, reload the available templates so the selection moves to the newly created template.
                    if (name != null)
                    {
                        // Reloading re-reads the template list and picks the selection from the
                        // stored setting, which now holds the new name.
                        InitializeData();
                    }
                }
                else
                {
                    // Covers an error result or a missing Object; a service-provided code and
                    // message replace the generic text when present.
                    string errCode = "";
                    string errMsg = "Unknown Error.";
                    if (saveResult.ErrorCode != null) { errCode = saveResult.ErrorCode; }
                    if (saveResult.ErrorMsg != null) { errMsg = saveResult.ErrorMsg; }
                    await MessageBoxAsync("Superbill Save Error", $"Error occurred while saving the Superbill template: {errCode} {errMsg}.", "OK");
                }
            }
            else
            {
                // A null result carries no error details, so the code stays empty.
                string errCode = "";
                string errMsg = "Unknown Error. Null object returned from save request.";
                await MessageBoxAsync("Superbill Save Error", $"Error occurred while saving the Superbill template: {errCode} {errMsg}.", "OK");
            }
            // Reached on every path except the early default-template return, which clears busy
            // itself.
            IsViewModelBusy = false;
        }

        /// <summary>
        /// Rebuilds the four entries on each call; IDs "1" to "4" map to Add Section, Save, Save As
        /// and Settings, and the callback runs the matching command, so the menu and the commands
        /// share one path. The last argument looks for an item with an empty ID, which none of
        /// these entries has, so it yields null.
        /// </summary>
        private void CreateMenuOptionsViewModel()
        {
            _menuOptions = new ObservableCollection<PickerOption>();

            _menuOptions.Add(new PickerOption { ID = "1", Description = "Add Section" });
            _menuOptions.Add(new PickerOption { ID = "2", Description = "Save" });
            _menuOptions.Add(new PickerOption { ID = "3", Description = "Save As" });
            _menuOptions.Add(new PickerOption { ID = "4", Description = "Settings" });


            MenuOptionDialogViewModel = new DialogSimpleListViewModel<PickerOption>("Menu Options"
                                                                                    , _menuOptions
                                                                                    , (completed, selectedItem) =>
                                                                                    {
                                                                                        if (completed)
                                                                                        {
                                                                                            // Any other ID reaches the default case and does
                                                                                            // nothing.
                                                                                            switch (selectedItem.ID)
                                                                                            {
                                                                                                case "1":
                                                                                                    AddSectionCommand.Execute(null);
                                                                                                    break;
                                                                                                case "2":
                                                                                                    SaveTemplateCommand.Execute(null);
                                                                                                    break;
                                                                                                case "3":
                                                                                                    SaveTemplateAsCommand.Execute(null);
                                                                                                    break;
                                                                                                case "4":
                                                                                                    ChangeTemplateSettingsCommand.Execute(null);
                                                                                                    break;
                                                                                                default:
                                                                                                    break;
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    , (currentItemList) => currentItemList.FirstOrDefault(x => x.ID == "")
                                                                                    );
        }
        #endregion
    }
}
