/*
 * Runs a multi-section patient intake screen. SetupAsync fetches the patient's saved intake by
 * chart id, then the medical-history template, then the practice's form list, and stops with a
 * load-error message at the first failed call. LoadSelections copies intake values into separate
 * bound selection properties. Their setters raise notifications for the derived enabled flags and
 * background colours. ValidateSection checks one section at a time against the shared
 * SelectedPatient record. Submitting only opens a staff login; after the login succeeds,
 * CollectIntake writes the selections back into that same record, which is saved when SubmitIntake
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using ELLERA.Common.Models;
using ELLERA.Common.Views;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// The patient intake questionnaire: loads the patient's last intake (an empty one for a new
    /// patient), the practice's medical-history template and its forms; checks each section; and,
    /// once a staff member logs in again, saves the intake.
    /// </summary>
    public class PatientIntakeViewModel : BaseViewModel<PatientIntake>
    {
        /// <summary>
        /// Sections in screen order. ValidateSection has checks for Demographics, Employment,
        /// Guarantor, Insurance and Forms, and returns an empty list for EmergencyContact,
        /// MedHistory and Finish.
        /// </summary>
        public enum PatientIntakeSection
        {
            Demographics,
            Employment,
            Guarantor,
            EmergencyContact,
            Insurance,
            MedHistory,
            Forms,
            Finish
        }

        /// <summary>
        /// Supplies the chart id. When it, its patient or the chart id is null or empty, a blank
        /// intake is used instead of a fetched one.
        /// </summary>
        private readonly AppointmentInfo selectedAppointment;
        /// <summary>
        /// Set only at the end of a fully successful SetupAsync. After a failed load it stays
        /// false, so EnableOverlay will show the overlay again.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// The form whose text is on screen. It is set only after its text was fetched, and
        /// ClosePracticeForm writes the accept or decline choice into it and then clears it.
        /// </summary>
        private PracticeForm reviewedForm;

        public PatientIntakeViewModel(AppointmentInfo selectedAppointment, PatientDropDownLists lists)
        {
            this.selectedAppointment = selectedAppointment;
            // A null lists object, or a null array inside it, becomes an empty array, so these
            // get-only properties are never null.
            lists = lists ?? new PatientDropDownLists();
            GenderList = lists.GenderList ?? new string[0];
            MaritalStatusList = lists.MaritalStatusList ?? new string[0];
            EthnicityList = lists.EthnicityList ?? new string[0];
            RaceList = lists.RaceList ?? new string[0];
            LanguageList = lists.LanguageList ?? new string[0];
            EmploymentStatusList = lists.EmploymentStatusList ?? new string[0];
            RelationshipList = lists.RelationshipList ?? new string[0];

            ReviewPracticeFormCommand = new Command<PracticeForm>(ReviewPracticeForm);
            PracticeFormAcceptCommand = new Command(() => ClosePracticeForm(true));
            PracticeFormDeclineCommand = new Command(() => ClosePracticeForm(false));
            // Submitting neither validates nor saves. It only shows the login view, and Login does
            // the save.
            SubmitPatientIntakeCommand = new Command(() => DisplayLoginView = true);
            LoginCommand = new Command(Login);
        }

        #region Loading

        /// <summary>
        /// Shows the please-wait overlay until the intake has been loaded.
        /// </summary>
        public void EnableOverlay()
        {
            if (!loaded)
                IsViewModelBusy = true;
        }

        /// <summary>
        /// Each fetch failure calls LoadFailed and returns early, so later steps are skipped. For
        /// example, a template error leaves PracticeFormList unset, while the selections are
        /// already loaded.
        /// </summary>
        public async Task SetupAsync()
        {
            IsViewModelBusy = true;
            // A new empty intake is the default both when there is no chart id and when the
            // service returns no object.
            PatientIntake intake = new PatientIntake();
            string chartId = selectedAppointment?.Patient?.ChartId;
            if (!string.IsNullOrEmpty(chartId))
            {
                var intakeResult = await XFApp.dsProvider.GetPatientIntakeAsync(chartId);
                if (intakeResult.IsError)
                {
                    LoadFailed(intakeResult.ErrorMsg);
                    return;
                }
                intake = intakeResult.Object ?? intake;
            }
            // Selections are applied before the template fetch, so they are filled in even if a
            // later step fails.
            LoadSelections(intake);

            var templateResult = await XFApp.dsProvider.GetMedHistoryTemplateAsync();
            if (templateResult.IsError)
            {
                LoadFailed(templateResult.ErrorMsg);
                return;
            }
            // A saved med history is reused only if it has at least one question. Otherwise the
            // template XML is deserialized, and an empty template string yields an empty template.
            // For example, a saved history with 0 questions plus a non-empty template string gives
            // the deserialized template.
            SelectedMedHistoryTemplate = intake.MedHistory?.Questions?.Count > 0 ? intake.MedHistory
                : string.IsNullOrEmpty(templateResult.Object) ? new MedHistoryTemplate()
                : (MedHistoryTemplate)new XmlSerializer(typeof(MedHistoryTemplate)).Deserialize(new StringReader(templateResult.Object));
            // Sent after the property is assigned, so a receiver that reads
            // SelectedMedHistoryTemplate gets the new value.
            MessagingCenter.Send<BaseViewModel>(this, "MedHistoryTemplateLoaded");

            var formListResult = await XFApp.dsProvider.GetIntakeFormListAsync();
            if (formListResult.IsError)
            {
                LoadFailed(formListResult.ErrorMsg);
                return;
            }
            // Forms are pre-accepted by exact, case-sensitive name. For example, saved ["Consent"]
            // against the list ["Consent","HIPAA"] marks Consent accepted and HIPAA not. A saved
            // name that is missing from the list is dropped, because CollectIntake rebuilds the
            // accepted names from this list.
            string[] accepted = intake.AcceptedForms ?? new string[0];
            PracticeFormList = new ObservableCollection<PracticeForm>((formListResult.Object ?? new string[0])
                .Select(name => new PracticeForm { FormName = name, AcceptForm = accepted.Contains(name) }));
            MessagingCenter.Send<BaseViewModel>(this, "PracticeFormListLoaded");

            // Busy is cleared here only on success; on a failure LoadFailed clears it.
            loaded = true;
            IsViewModelBusy = false;
        }

        /// <summary>
        /// Clears busy without setting loaded, and passes the service's message along with the
        /// load-error notice.
        /// </summary>
        private void LoadFailed(string message)
        {
            IsViewModelBusy = false;
            MessagingCenter.Send<BaseViewModel, string>(this, "DisplayLoadError", message);
        }

        /// <summary>
        /// Flags are inferred from the stored data. The patient counts as guarantor when flagged or
        /// when no guarantor last name is stored, and PatientSigningForms is true when no signer
        /// last name is stored.
        /// </summary>
        private void LoadSelections(PatientIntake intake)
        {
            SelectedPatient = intake;
            SelectedGender = intake.Gender;
            SelectedMaritalStatus = intake.MaritalStatus;
            SelectedEthnicity = intake.Ethnicity;
            SelectedRace1 = intake.Race1;
            SelectedRace2 = intake.Race2;
            SelectedLanguage = intake.Language;
            SelectedEmploymentStatus = intake.EmploymentStatus;
            SelectedSelfGuarantor = intake.GuarantorIsPatient || string.IsNullOrEmpty(intake.GuarLastName);
            // Order matters here. Setting Primary to false also turns Secondary and Tertiary off,
            // but the next two lines then set those tiers from their own names. For example, an
            // empty Ins1Name with Ins2Name "X" ends with Secondary on.
            PrimaryInsurance = !string.IsNullOrEmpty(intake.Ins1Name);
            SecondaryInsurance = !string.IsNullOrEmpty(intake.Ins2Name);
            TertiaryInsurance = !string.IsNullOrEmpty(intake.Ins3Name);
            SelectedPrimaryRelationship = intake.Ins1Relationship;
            SelectedSecondaryRelationship = intake.Ins2Relationship;
            SelectedTertiaryRelationship = intake.Ins3Relationship;
            PatientSigningForms = string.IsNullOrEmpty(intake.PatientSignatureLastName);
        }

        /// <summary>
        /// Hides the login view and clears busy before popping the modal page. Login also calls
        /// this after a successful login.
        /// </summary>
        public async Task ClosePopupAsync()
        {
            DisplayLoginView = false;
            IsViewModelBusy = false;
            await XFApp.PopModalAsync();
        }

        #endregion

        #region Validation

        /// <summary>
        /// The problems that keep the section from being left, one message each.
        /// </summary>
        public List<string> ValidateSection(PatientIntakeSection section)
        {
            var errors = new List<string>();
            // A null record is validated as an empty one, so every required field is reported
            // instead of a null dereference.
            PatientIntake p = SelectedPatient ?? new PatientIntake();
            switch (section)
            {
                case PatientIntakeSection.Demographics:
                    Require(errors, p.FirstName, "First Name");
                    Require(errors, p.LastName, "Last Name");
                    // The empty prefix gives unprefixed messages such as "Street is required."
                    RequireAddress(errors, "", p.Street1, p.City, p.State, p.ZipCode);
                    // Any one of the three phones satisfies the rule, and whitespace-only counts
                    // as missing.
                    if (IsBlank(p.HomePhone) && IsBlank(p.CellPhone) && IsBlank(p.WorkPhone))
                        errors.Add("At least one phone number is required.");
                    if (IsBlank(p.DateOfBirth))
                        errors.Add("Birthdate is required.");
                    else if (!DateTime.TryParseExact(p.DateOfBirth.Trim(), new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dob)
                        || dob > DateTime.Today || dob.Year < 1890)
                        errors.Add("Birthdate must be a valid date entered as mm/dd/yyyy.");
                    // Checked from the picker selection rather than the record, because selections
                    // are written back only in CollectIntake.
                    Require(errors, SelectedGender, "Gender");
                    break;

                case PatientIntakeSection.Employment:
                    Require(errors, SelectedEmploymentStatus, "Employment Status");
                    // The employer address is required only for statuses that EnableEmploymentInfo
                    // accepts.
                    if (EnableEmploymentInfo)
                        RequireAddress(errors, "Employer ", p.EmpStreet1, p.EmpCity, p.EmpState, p.EmpZipCode);
                    break;

                case PatientIntakeSection.Guarantor:
                    // Every guarantor check is skipped when the patient is the guarantor.
                    if (!SelectedSelfGuarantor)
                    {
                        Require(errors, p.GuarFirstName, "Guarantor First Name");
                        Require(errors, p.GuarLastName, "Guarantor Last Name");
                        RequireAddress(errors, "Guarantor ", p.GuarStreet1, p.GuarCity, p.GuarState, p.GuarZipCode);
                        if (IsBlank(p.GuarHomePhone) && IsBlank(p.GuarCellPhone) && IsBlank(p.GuarWorkPhone))
                            errors.Add("At least one guarantor phone number is required.");
                    }
                    break;

                case PatientIntakeSection.Insurance:
                    // Each tier is checked only if its switch is on. The NameEnabled flag is
                    // passed as insuredIsOther and decides whether the insured's name and address
                    // are required.
                    RequireInsurance(errors, "Primary", PrimaryInsurance, PrimaryInsuranceNameEnabled, p.Ins1Name, SelectedPrimaryRelationship,
                        p.Ins1FirstName, p.Ins1LastName, p.Ins1Street1, p.Ins1City, p.Ins1State, p.Ins1ZipCode);
                    RequireInsurance(errors, "Secondary", SecondaryInsurance, SecondaryInsuranceNameEnabled, p.Ins2Name, SelectedSecondaryRelationship,
                        p.Ins2FirstName, p.Ins2LastName, p.Ins2Street1, p.Ins2City, p.Ins2State, p.Ins2ZipCode);
                    RequireInsurance(errors, "Tertiary", TertiaryInsurance, TertiaryInsuranceNameEnabled, p.Ins3Name, SelectedTertiaryRelationship,
                        p.Ins3FirstName, p.Ins3LastName, p.Ins3Street1, p.Ins3City, p.Ins3State, p.Ins3ZipCode);
                    break;

                case PatientIntakeSection.Forms:
                    // The signer name is required only when someone other than the patient signs.
                    if (!PatientSigningForms)
                    {
                        Require(errors, p.PatientSignatureFirstName, "Signer First Name");
                        Require(errors, p.PatientSignatureLastName, "Signer Last Name");
                    }
                    break;
            }
            return errors;
        }

        /// <summary>
        /// Whitespace-only values count as blank in every check here.
        /// </summary>
        private static bool IsBlank(string value) => string.IsNullOrWhiteSpace(value);

        private static void Require(List<string> errors, string value, string name)
        {
            if (IsBlank(value))
                errors.Add(name + " is required.");
        }

        /// <summary>
        /// The prefix goes in front of each label, for example "Employer State must be 2 letters."
        /// State is checked only for a length of 2 after trimming, so " ny " passes.
        /// </summary>
        private static void RequireAddress(List<string> errors, string prefix, string street, string city, string state, string zip)
        {
            Require(errors, street, prefix + "Street");
            Require(errors, city, prefix + "City");
            if (IsBlank(state))
                errors.Add(prefix + "State is required.");
            else if (state.Trim().Length != 2)
                errors.Add(prefix + "State must be 2 letters.");
            Require(errors, zip, prefix + "Zip Code");
        }

        /// <summary>
        /// An active tier always needs a company and a relationship. For example, Primary with
        /// relationship "Spouse" also needs the insured's first and last name and address, with
        /// messages prefixed "Primary Insured ".
        /// </summary>
        private static void RequireInsurance(List<string> errors, string which, bool hasInsurance, bool insuredIsOther, string company,
            string relationship, string first, string last, string street, string city, string state, string zip)
        {
            if (!hasInsurance)
                return;
            Require(errors, company, which + " Insurance Provider");
            Require(errors, relationship, which + " Insured Relationship");
            if (insuredIsOther)
            {
                Require(errors, first, which + " Insured First Name");
                Require(errors, last, which + " Insured Last Name");
                RequireAddress(errors, which + " Insured ", street, city, state, zip);
            }
        }

        #endregion

        #region Forms

        /// <summary>
        /// Null until the form step of SetupAsync succeeds; CollectIntake treats null as no
        /// accepted forms.
        /// </summary>
        public ObservableCollection<PracticeForm> PracticeFormList { get; private set; }

        /// <summary>
        /// Set from outside. When it is null, the form's HTML is still fetched but not put into a
        /// view.
        /// </summary>
        public PatientIntakePracticeFormView FormView { get; set; }

        public ICommand ReviewPracticeFormCommand { get; }
        public ICommand PracticeFormAcceptCommand { get; }
        public ICommand PracticeFormDeclineCommand { get; }

        private bool displayPracticeFormView;
        public bool DisplayPracticeFormView
        {
            get { return displayPracticeFormView; }
            set { SetProperty(ref displayPracticeFormView, value); }
        }

        /// <summary>
        /// Ignores taps while busy, so only one form fetch runs at a time. Busy is cleared before
        /// the result is checked, so an error alert doesn't leave the overlay showing.
        /// </summary>
        private async void ReviewPracticeForm(PracticeForm form)
        {
            if (form == null || IsViewModelBusy)
                return;
            IsViewModelBusy = true;
            var result = await XFApp.dsProvider.GetPatientIntakeFormAsync(form.FormName);
            IsViewModelBusy = false;
            if (result.IsError)
            {
                AlertExceptionMessage = result.ErrorMsg;
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                return;
            }
            reviewedForm = form;
            FormView?.SetHtml(result.Object);
            DisplayPracticeFormView = true;
        }

        /// <summary>
        /// Accept and Decline both close the view, and the choice replaces any earlier answer for
        /// that form.
        /// </summary>
        private void ClosePracticeForm(bool accept)
        {
            if (reviewedForm != null)
                reviewedForm.AcceptForm = accept;
            reviewedForm = null;
            DisplayPracticeFormView = false;
        }

        #endregion

        #region Staff login and save

        public ICommand SubmitPatientIntakeCommand { get; }
        public ICommand LoginCommand { get; }

        private bool displayLoginView;
        public bool DisplayLoginView
        {
            get { return displayLoginView; }
            set { SetProperty(ref displayLoginView, value); }
        }

        private string userName = "";
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        private string password = "";
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        /// <summary>
        /// Defaults to true. When false, a successful login closes the popup without saving.
        /// </summary>
        private bool submitIntake = true;
        public bool SubmitIntake
        {
            get { return submitIntake; }
            set { SetProperty(ref submitIntake, value); }
        }

        /// <summary>
        /// A blank user name or password is ignored with no message. The practice API key is sent
        /// along with the staff credentials.
        /// </summary>
        private async void Login()
        {
            if (IsViewModelBusy || string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
                return;
            IsViewModelBusy = true;

            var loginResult = await XFApp.dsProvider.LoginToPracticeAsync(XFApp.dsProvider.GetApiKey(), UserName, Password, true);
            if (loginResult.IsError)
            {
                // On failure the password stays in place and the login view stays open for another
                // try.
                ShowError(loginResult.ErrorMsg);
                return;
            }
            // Cleared once the login succeeds and before the save, so it is gone even if the save
            // then fails.
            Password = "";

            if (SubmitIntake)
            {
                var saveResult = await XFApp.dsProvider.SavePatientIntakeAsync(CollectIntake());
                if (saveResult.IsError)
                {
                    ShowError(saveResult.ErrorMsg);
                    return;
                }
                // Sent only after a successful save. A failed save shows the error and leaves the
                // popup open.
                MessagingCenter.Send<BaseViewModel>(this, "RefreshAppointmentList");
            }
            await ClosePopupAsync();
        }

        private void ShowError(string message)
        {
            IsViewModelBusy = false;
            AlertExceptionMessage = message;
            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
        }

        /// <summary>
        /// The intake record with the screen's choices, answers and accepted forms written in.
        /// </summary>
        private PatientIntake CollectIntake()
        {
            // Writes into the SelectedPatient object itself, so the bound record changes.
            // Relationships of switched-off tiers are stored as null, while their company and
            // insured fields keep whatever was typed.
            PatientIntake p = SelectedPatient;
            p.Gender = SelectedGender;
            p.MaritalStatus = SelectedMaritalStatus;
            p.Ethnicity = SelectedEthnicity;
            p.Race1 = SelectedRace1;
            p.Race2 = SelectedRace2;
            p.Language = SelectedLanguage;
            p.EmploymentStatus = SelectedEmploymentStatus;
            p.GuarantorIsPatient = SelectedSelfGuarantor;
            p.Ins1Relationship = PrimaryInsurance ? SelectedPrimaryRelationship : null;
            p.Ins2Relationship = SecondaryInsurance ? SelectedSecondaryRelationship : null;
            p.Ins3Relationship = TertiaryInsurance ? SelectedTertiaryRelationship : null;
            p.MedHistory = SelectedMedHistoryTemplate;
            // Only forms marked accepted are stored, and only by name.
            p.AcceptedForms = (PracticeFormList ?? new ObservableCollection<PracticeForm>())
                .Where(f => f.AcceptForm).Select(f => f.FormName).ToArray();
            return p;
        }

        #endregion

        #region Bound values

        private PatientIntake selectedPatient;
        /// <summary>
        /// Text fields bind directly to this record, while picker and switch values sit in separate
        /// properties until CollectIntake copies them in.
        /// </summary>
        public PatientIntake SelectedPatient
        {
            get { return selectedPatient; }
            set { SetProperty(ref selectedPatient, value); }
        }

        private MedHistoryTemplate selectedMedHistoryTemplate;
        public MedHistoryTemplate SelectedMedHistoryTemplate
        {
            get { return selectedMedHistoryTemplate; }
            set { SetProperty(ref selectedMedHistoryTemplate, value); }
        }

        public string[] GenderList { get; }
        public string[] MaritalStatusList { get; }
        public string[] EthnicityList { get; }
        public string[] RaceList { get; }
        public string[] LanguageList { get; }
        public string[] EmploymentStatusList { get; }
        public string[] RelationshipList { get; }

        private string selectedGender;
        public string SelectedGender { get { return selectedGender; } set { SetProperty(ref selectedGender, value); } }

        private string selectedMaritalStatus;
        public string SelectedMaritalStatus { get { return selectedMaritalStatus; } set { SetProperty(ref selectedMaritalStatus, value); } }

        private string selectedEthnicity;
        public string SelectedEthnicity { get { return selectedEthnicity; } set { SetProperty(ref selectedEthnicity, value); } }

        private string selectedRace1;
        public string SelectedRace1 { get { return selectedRace1; } set { SetProperty(ref selectedRace1, value); } }

        private string selectedRace2;
        public string SelectedRace2 { get { return selectedRace2; } set { SetProperty(ref selectedRace2, value); } }

        private string selectedLanguage;
        public string SelectedLanguage { get { return selectedLanguage; } set { SetProperty(ref selectedLanguage, value); } }

        private string selectedEmploymentStatus;
        public string SelectedEmploymentStatus
        {
            get { return selectedEmploymentStatus; }
            set
            {
                SetProperty(ref selectedEmploymentStatus, value);
                // The status change re-raises both derived properties so the employer fields are
                // enabled or disabled and recoloured to match.
                OnPropertyChanged(nameof(EnableEmploymentInfo));
                OnPropertyChanged(nameof(EmploymentInfoBackground));
            }
        }

        /// <summary>
        /// Employer details apply to the employed statuses (e.g. "Employed", "Self-Employed"),
        /// not to "Unemployed", "Not Employed", "Retired" or "Student".
        /// </summary>
        public bool EnableEmploymentInfo =>
            selectedEmploymentStatus != null
            && selectedEmploymentStatus.IndexOf("employed", StringComparison.OrdinalIgnoreCase) >= 0
            && !selectedEmploymentStatus.StartsWith("Un", StringComparison.OrdinalIgnoreCase)
            && !selectedEmploymentStatus.StartsWith("Not", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// EnableEmploymentInfo is a case-insensitive substring match on "employed" minus the
        /// prefixes "Un" and "Not". For example, "Part-time employed" enables the employer fields
        /// and "Unemployed" does not. The background turns white when enabled.
        /// </summary>
        public Xamarin.Forms.Color EmploymentInfoBackground => Background(EnableEmploymentInfo);

        /// <summary>
        /// Defaults to true until LoadSelections overrides it. Its background is white when the
        /// patient is not the guarantor, which is when the guarantor fields apply.
        /// </summary>
        private bool selectedSelfGuarantor = true;
        public bool SelectedSelfGuarantor
        {
            get { return selectedSelfGuarantor; }
            set
            {
                SetProperty(ref selectedSelfGuarantor, value);
                OnPropertyChanged(nameof(SelectedSelfGuarantorBackground));
            }
        }

        public Xamarin.Forms.Color SelectedSelfGuarantorBackground => Background(!SelectedSelfGuarantor);

        /// <summary>
        /// Switching a tier off cascades downward: Primary off sets Secondary off, which in turn
        /// sets Tertiary off, and each raises its own notifications. Switching a tier on leaves the
        /// lower tiers as they are.
        /// </summary>
        private bool primaryInsurance;
        public bool PrimaryInsurance
        {
            get { return primaryInsurance; }
            set
            {
                SetProperty(ref primaryInsurance, value);
                if (!value)
                    SecondaryInsurance = false;
                RaiseInsuranceChanged("Primary");
            }
        }

        private bool secondaryInsurance;
        public bool SecondaryInsurance
        {
            get { return secondaryInsurance; }
            set
            {
                SetProperty(ref secondaryInsurance, value);
                if (!value)
                    TertiaryInsurance = false;
                RaiseInsuranceChanged("Secondary");
            }
        }

        private bool tertiaryInsurance;
        public bool TertiaryInsurance
        {
            get { return tertiaryInsurance; }
            set
            {
                SetProperty(ref tertiaryInsurance, value);
                RaiseInsuranceChanged("Tertiary");
            }
        }

        /// <summary>
        /// A relationship change also refreshes the tier's NameEnabled flag and colours, because
        /// InsuredIsOther depends on it.
        /// </summary>
        private string selectedPrimaryRelationship;
        public string SelectedPrimaryRelationship
        {
            get { return selectedPrimaryRelationship; }
            set { SetProperty(ref selectedPrimaryRelationship, value); RaiseInsuranceChanged("Primary"); }
        }

        private string selectedSecondaryRelationship;
        public string SelectedSecondaryRelationship
        {
            get { return selectedSecondaryRelationship; }
            set { SetProperty(ref selectedSecondaryRelationship, value); RaiseInsuranceChanged("Secondary"); }
        }

        private string selectedTertiaryRelationship;
        public string SelectedTertiaryRelationship
        {
            get { return selectedTertiaryRelationship; }
            set { SetProperty(ref selectedTertiaryRelationship, value); RaiseInsuranceChanged("Tertiary"); }
        }

        public Xamarin.Forms.Color PrimaryInsuranceBackground => Background(PrimaryInsurance);
        public Xamarin.Forms.Color SecondaryInsuranceBackground => Background(SecondaryInsurance);
        public Xamarin.Forms.Color TertiaryInsuranceBackground => Background(TertiaryInsurance);

        /// <summary>
        /// The insured person's details are asked for when the insured is someone other than the
        /// patient.
        /// </summary>
        public bool PrimaryInsuranceNameEnabled => PrimaryInsurance && InsuredIsOther(SelectedPrimaryRelationship);
        public bool SecondaryInsuranceNameEnabled => SecondaryInsurance && InsuredIsOther(SelectedSecondaryRelationship);
        public bool TertiaryInsuranceNameEnabled => TertiaryInsurance && InsuredIsOther(SelectedTertiaryRelationship);

        public Xamarin.Forms.Color PrimaryInsuranceNameBackground => Background(PrimaryInsuranceNameEnabled);
        public Xamarin.Forms.Color SecondaryInsuranceNameBackground => Background(SecondaryInsuranceNameEnabled);
        public Xamarin.Forms.Color TertiaryInsuranceNameBackground => Background(TertiaryInsuranceNameEnabled);

        /// <summary>
        /// Defaults to true, meaning the patient signs. The background turns white when someone
        /// else signs and the signer name fields apply.
        /// </summary>
        private bool patientSigningForms = true;
        public bool PatientSigningForms
        {
            get { return patientSigningForms; }
            set
            {
                SetProperty(ref patientSigningForms, value);
                OnPropertyChanged(nameof(PatientSigningFormsBackground));
            }
        }

        public Xamarin.Forms.Color PatientSigningFormsBackground => Background(!PatientSigningForms);

        /// <summary>
        /// Any non-empty relationship other than "Self" (trimmed, in any case) counts as other.
        /// Null or empty does not, so the insured-name fields stay disabled until a relationship is
        /// picked.
        /// </summary>
        private static bool InsuredIsOther(string relationship) =>
            !string.IsNullOrEmpty(relationship) && !relationship.Trim().Equals("Self", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// White marks an enabled input area and light grey a disabled one.
        /// </summary>
        private static Xamarin.Forms.Color Background(bool enabled) =>
            (enabled ? Helpers.Color.White : Helpers.Color.LightGreyBackground).ToFormsColor();

        /// <summary>
        /// Builds the property names from the tier word; for example, "Primary" raises
        /// PrimaryInsuranceBackground, PrimaryInsuranceNameEnabled and
        /// PrimaryInsuranceNameBackground. The string must match those property names exactly, or
        /// no binding updates.
        /// </summary>
        private void RaiseInsuranceChanged(string which)
        {
            OnPropertyChanged(which + "InsuranceBackground");
            OnPropertyChanged(which + "InsuranceNameEnabled");
            OnPropertyChanged(which + "InsuranceNameBackground");
        }

        #endregion
    }
}
