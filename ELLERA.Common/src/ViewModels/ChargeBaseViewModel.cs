/*
 * Backs the charge screens of a superbill, in either a one-time setting mode or a per-patient
 * entry mode. It holds the list of ChargeSectionViewModel items and a set of built-in dialog and
 * search view models that pages bind to. LoadSuperbillTemplateAsync fills Name and Description
 * from a stored template, falling back to the default template when the named one is missing.
 * CloneSuperbillTemplate turns the current sections back into a SuperbillTemplate. The constructor
 * listens for action-sheet answers from the ChargePage bound to this instance and dials a chosen
 * phone number, and BackToMainPageCommand closes the modal and removes that listener.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.Services;
using Common.Controls.DependencyServices;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// This ViewModel the base for entering and setting charges
    /// </summary>
    public abstract class ChargeBaseViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// The setting mode (doctor one time) or entry mode (for each patient).
        /// </summary>
        protected readonly bool _isSettingMode;

        /// <summary>
        /// Exposed through CurrentTemplate; a derived class that writes the field directly skips
        /// the change notification raised by the property setter.
        /// </summary>
        protected SuperbillTemplate _currentTemplate;

        protected Action<ProcedureCode> _procedureCodeSearchCallback;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// The mode is fixed for the life of the instance, since _isSettingMode is readonly and
        /// both IsEntryMode and IsSettingMode read it.
        /// </summary>
        public ChargeBaseViewModel(bool isSettingMode)
        {
            _isSettingMode = isSettingMode;
            BackToMainPageCommand = new Command(OnBackToMainPageCommandExecuted,
                CanExecuteBackToMainPageCommand);

            // Answers arrive through MessagingCenter from any sender, so the handler filters them.
            // Only a sender whose type is exactly ChargePage, not a subclass, and whose
            // BindingContext is this instance is acted on. This keeps several live charge view
            // models from each dialing the same answer. A null answer is ignored.
            MessagingCenter.Subscribe<object, string>(this, "DisplayActionSheetAnswer", (sender, arg) =>
            {
                if (sender.GetType() == typeof(ChargePage))
                {
                    if (((ChargePage)sender).BindingContext == this)
                    {
                        if (arg != null)
                        {
                            // The dialer is looked up and called on the main thread; when no
                            // IDialerService is registered, nothing happens.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                var dialService = DependencyService.Get<IDialerService>();
                                if (dialService != null)
                                {
                                    // Only answers labelled as a home or cell phone are dialed,
                                    // after the label is stripped and the number reformatted.
                                    // Example: "Home Phone: (555) 123 4567" loses its label and is
                                    // trimmed to "(555) 123 4567". Removing both parentheses gives
                                    // "555 123 4567", and turning spaces into dashes passes
                                    // "555-123-4567" to Call.
                                    if (arg.Contains("Home Phone") || arg.Contains("Cell Phone"))
                                    {
                                       var pstrPhone = arg.Replace("Home Phone:", "");
                                       pstrPhone = pstrPhone.Replace("Cell Phone:", "");
                                       pstrPhone = pstrPhone.Trim().Replace("(", "");
                                       pstrPhone = pstrPhone.Replace(")", ""); 
                                       pstrPhone = pstrPhone.Replace(" ", "-");

                                       dialService.Call(pstrPhone);
                                    }
                                }
                            });
                        }
                    }
                }
            });
        }

        #endregion Ctor

        #region Properties

        public System.Windows.Input.ICommand BackToMainPageCommand { get; protected set; }

        private ObservableCollection<ChargeSectionViewModel> _chargeSections;

        public ObservableCollection<ChargeSectionViewModel> ChargeSections
        {
            get { return _chargeSections; }
            set { SetProperty(ref _chargeSections, value); }
        }

        private ChargeSectionViewModel _timerChargeSection;

        public ChargeSectionViewModel TimerChargeSection
        {
            get { return _timerChargeSection; }
            set { SetProperty(ref _timerChargeSection, value); }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public bool IsEntryMode { get { return !_isSettingMode; } }

        public bool IsSettingMode { get { return _isSettingMode; } }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private DialogMessageViewModel _messageDialogViewModel = new DialogMessageViewModel();

        /// <summary>
        /// Built in message dialog
        /// </summary>
        public DialogMessageViewModel MessageDialogViewModel
        {
            get { return _messageDialogViewModel; }
            set { SetProperty(ref _messageDialogViewModel, value); }
        }

        private DialogSimpleListViewModel<ItemInfo> _simpleListDialogViewModel = new DialogSimpleListViewModel<ItemInfo>();

        /// <summary>
        /// Built in simple list dialog
        /// </summary>
        public DialogSimpleListViewModel<ItemInfo> SimpleListDialogViewModel
        {
            get { return _simpleListDialogViewModel; }
            set { SetProperty(ref _simpleListDialogViewModel, value); }
        }

        private DialogTextEntryViewModel _textEntryDialogViewModel = new DialogTextEntryViewModel();

        /// <summary>
        /// Built in text entry dialog
        /// </summary>
        public DialogTextEntryViewModel TextEntryDialogViewModel
        {
            get { return _textEntryDialogViewModel; }
            set { SetProperty(ref _textEntryDialogViewModel, value); }
        }

        private Dialog2TextEntryViewModel _textEntry2DialogViewModel = new Dialog2TextEntryViewModel();

        /// <summary>
        /// Built in 2 text entry dialog
        /// </summary>
        public Dialog2TextEntryViewModel TextEntry2DialogViewModel
        {
            get { return _textEntry2DialogViewModel; }
            set { SetProperty(ref _textEntry2DialogViewModel, value); }
        }

        private DialogTextEntrySwitchViewModel _textEntrySwitchDialogViewModel = new DialogTextEntrySwitchViewModel();

        /// <summary>
        /// Built in text switch dialog
        /// </summary>
        public DialogTextEntrySwitchViewModel TextEntrySwitchDialogViewModel
        {
            get { return _textEntrySwitchDialogViewModel; }
            set { SetProperty(ref _textEntrySwitchDialogViewModel, value); }
        }

        /// <summary>
        /// Built in procedure code dialog
        /// </summary>
        private SearchDialogViewModel<ProcedureCode> _procedureCodeSearchViewModel =
            new SearchDialogViewModel<ProcedureCode>(XFApp.dsProvider.SearchProcedureCodeAsync);

        /// <summary>
        /// Each of the three search dialog setters broadcasts the new view model through
        /// MessagingCenter, with the view model itself as sender, so listeners can rebind to it.
        /// The instances created by the field initializers are not broadcast. Those initializers
        /// bind search methods of XFApp.dsProvider while the instance is being constructed, so that
        /// provider must be set before any charge view model is created.
        /// </summary>
        public SearchDialogViewModel<ProcedureCode> ProcedureCodeSearchViewModel
        {
            get { return _procedureCodeSearchViewModel; }
            set
            {
                SetProperty(ref _procedureCodeSearchViewModel, value);
                MessagingCenter.Send(value, "ProcedureCodeSearchVMSet");
            }
        }

        /// <summary>
        /// Built in diagnosis code dialog
        /// </summary>
        private SearchDialogViewModel<DiagnosisCode> _diagnosisCodeSearchViewModel =
            new SearchDialogViewModel<DiagnosisCode>(XFApp.dsProvider.SearchDiagnosisCodeAsync);

        public SearchDialogViewModel<DiagnosisCode> DiagnosisCodeSearchViewModel
        {
            get { return _diagnosisCodeSearchViewModel; }
            set
            {
                SetProperty(ref _diagnosisCodeSearchViewModel, value);
                MessagingCenter.Send(value, "DiagnosisCodeSearchVMSet");
            }
        }

        /// <summary>
        /// Built in multi-items dialog
        /// </summary>
        private SearchMultiItemViewModel<MultiItem> _multiItemSearchViewModel =
            new SearchMultiItemViewModel<MultiItem>(XFApp.dsProvider.SearchMultiItemAsync);

        public SearchMultiItemViewModel<MultiItem> MultiItemSearchViewModel
        {
            get { return _multiItemSearchViewModel; }
            set
            {
                SetProperty(ref _multiItemSearchViewModel, value);
                MessagingCenter.Send(value, "MultiItemsSearchVMSet");
            }
        }

        /// <summary>
        /// Bindable wrapper over _currentTemplate; LoadSuperbillTemplateAsync does not set it.
        /// </summary>
        public SuperbillTemplate CurrentTemplate
        {
            get { return _currentTemplate; }
            set { SetProperty(ref _currentTemplate, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Replaces ChargeSections with five placeholder sections in the current mode. Each has
        /// only a header and no SuperbillSection behind it.
        /// </summary>
        protected void InitializeTestData()
        {
            this.ChargeSections = new ObservableCollection<ChargeSectionViewModel>();
            ChargeSections.Add(new ChargeSectionViewModel(_isSettingMode, (SuperbillSection)null) { Header = "Office Visit (New)" });
            ChargeSections.Add(new ChargeSectionViewModel(_isSettingMode, (SuperbillSection)null) { Header = "Discharge Instructions" });
            ChargeSections.Add(new ChargeSectionViewModel(_isSettingMode, (SuperbillSection)null) { Header = "Office Visit Dx Codes" });
            ChargeSections.Add(new ChargeSectionViewModel(_isSettingMode, (SuperbillSection)null) { Header = "Scratch Pad" });
            ChargeSections.Add(new ChargeSectionViewModel(_isSettingMode, (SuperbillSection)null) { Header = "New Section Name" });
        }

        private bool CanExecuteBackToMainPageCommand()
        {
            return true;
        }

        /// <summary>
        /// Order matters here. The sections are cleared before the modal page is popped. Then
        /// UnsubscribeToEvents is broadcast with this instance as sender. Finally the constructor's
        /// DisplayActionSheetAnswer subscription is removed, so no dialing happens for this
        /// instance once the page is gone.
        /// </summary>
        private async void OnBackToMainPageCommandExecuted()
        {
            this.ChargeSections.Clear();
            await XFApp.PopModalAsync();
            MessagingCenter.Send((BaseViewModel)this, "UnsubscribeToEvents");
            MessagingCenter.Unsubscribe<object, string>(this, "DisplayActionSheetAnswer");
        }

        /// <summary>
        /// Builds a new template from the current sections in their displayed order, one
        /// SuperbillSection per ChargeSectionViewModel via GetSuperBillSection. A null name falls
        /// back to the Name property, and a null Description becomes an empty string.
        /// </summary>
        public SuperbillTemplate CloneSuperbillTemplate(string name)
        {
            var resultTemplate = new SuperbillTemplate()
            {
                Name = name ?? this.Name,
                Description = this.Description ?? ""
            };

            foreach (var section in this.ChargeSections)
            {
                resultTemplate.Sections.Add(section.GetSuperBillSection());
            }

            return resultTemplate;
        }

        /// <summary>
        /// Reads the template name stored under DefaultTemplateSettingKeyName, passing
        /// DefaultTemplateValue as the fallback for the setting, then delegates to the overload
        /// that takes a name.
        /// </summary>
        protected async Task<Tuple<SuperbillTemplate, string>> LoadSuperbillTemplateAsync()
        {
            string templateName = GlobalSettings.Singleton.GetAppSetting<string>(GlobalSettings.DefaultTemplateSettingKeyName, GlobalSettings.DefaultTemplateValue);
            var result = await LoadSuperbillTemplateAsync(templateName);
            return result;
        }

        /// <summary>
        /// Returns the provider's tuple whose Item1 is the template, or null after showing an error
        /// box. Only a FileNotFoundException error code for a non-default name triggers a retry
        /// with the default template. If that retry succeeds, the default becomes the stored
        /// setting and the user is told. Example: the setting holds "Clinic A" and the server has
        /// no such file. The default then loads, the setting is rewritten to the default, and that
        /// template is returned. Other errors, or a failed retry, reach the error box with the
        /// latest error message.
        /// </summary>
        protected async Task<Tuple<SuperbillTemplate, string>> LoadSuperbillTemplateAsync(string templateName)
        {
            string defaultTemplateName = templateName;
            string reasonCode = string.Empty;

            var tupleResult = await XFApp.dsProvider.GetSuperbillTemplateAsync(defaultTemplateName, reasonCode);
            if (tupleResult.IsError && tupleResult.ErrorCode == "FileNotFoundException")
            {
                // the template file wasn't found, so try the default
                if (defaultTemplateName != GlobalSettings.DefaultTemplateValue)
                {
                    tupleResult = await XFApp.dsProvider.GetSuperbillTemplateAsync(GlobalSettings.DefaultTemplateValue, reasonCode);
                    if (tupleResult.IsOK)
                    {
                        // we found the default, so save that
                        GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.DefaultTemplateSettingKeyName, GlobalSettings.DefaultTemplateValue);
                        await MessageBoxAsync("Superbill Template Not Found", String.Format("The template '{0}' was not found on the server.  The default template will be loaded instead.", defaultTemplateName), "OK");
                    }
                }
            }

            // ChargeSections is replaced with an empty collection on every call, success or not,
            // so sections from any earlier template are gone before the result is returned.
            this.ChargeSections = new ObservableCollection<ChargeSectionViewModel>();
            var superbill = tupleResult.Object;
            if (tupleResult.IsError)
            {
                await MessageBoxAsync("Error Loading Template", tupleResult.ErrorMsg, "OK");
                // On error the name and description are cleared so no stale template details
                // remain shown.
                Name = "";
                Description = "";
                return null;
            }
            Name = superbill.Item1.Name;
            Description = superbill.Item1.Description;
            return superbill;
        }

        #endregion Methods
    }
}
