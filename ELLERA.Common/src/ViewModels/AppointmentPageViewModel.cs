/*
 * Backs a modal page for creating or editing one appointment. The constructor clones the incoming
 * AppointmentInfo as a baseline, and InitializeData then loads providers, resources, reasons,
 * statuses and colors from XFApp.dsProvider into bindable lists. Property setters keep the picker
 * selections, the hour and minute text and the color names in step with each other and with
 * Appointment. Saving first runs ValidateAppointmentInfo to copy the selections into Appointment,
 * then either creates the appointment or, for an existing one, locks it, compares the server copy
 * and its note with the baseline, and updates only when nothing changed; otherwise it reloads the
 * server values. Errors set AlertExceptionMessage and send "DisplayExceptionAlert" through
 * MessagingCenter, and leaving the page pops the modal before announcing the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;
using ELLERA.Common.Services;
using ELLERA.Common.Models;
using ELLERA.Common.Helpers;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Appointment is the working copy that the bound properties write into, while
    /// OriginalAppointment and OriginalNote hold the state last loaded from the server; the save
    /// path compares the server's current copy against that baseline before updating.
    /// </summary>
    public class AppointmentPageViewModel: BaseViewModel<AppointmentInfo>
    {
        /// <summary>
        /// Cases for the selected patient. Each load replaces this with a new collection, so a case
        /// dialog built earlier keeps whichever instance it was handed until CreateCaseViewModel
        /// builds a new one.
        /// </summary>
        public ObservableCollection<CaseInfo> _cases;

        /// <summary>
        /// Set once in the constructor from the API key and read by many branches, including the
        /// SelectedPatientInfo setter, so it has to be assigned before that setter first runs.
        /// </summary>
        private SystemEnum Sys;
        /// <summary>
        /// Maps picker names to colors. The keys never change, but the "Custom" slot is overwritten
        /// with any RGB value that matches no named entry. ColorList is filled from these keys, so
        /// their enumeration order sets the picker order and the positions InitializeData uses for
        /// the default color.
        /// </summary>
        private Dictionary<string, Color> nameToColor = new Dictionary<string, Color>() {
            {"Black", Color.Black},
            {"Maroon", Color.Maroon},
            {"Green", Color.Green},
            {"Olive", Color.Olive},
            {"Navy", Color.Navy},
            {"Purple", Color.Purple},
            {"Teal", Color.Teal},
            {"Gray", Color.Gray},
            {"Silver", Color.Silver},
            {"Red", Color.Red},
            {"Lime", Color.Lime},
            {"Yellow", Color.Yellow},
            {"Blue", Color.Blue},
            {"Fuchsia", Color.Fuchsia},
            {"Aqua", Color.Aqua},
            {"White", Color.White},
            {"Custom", Color.Transparent}
        };
        /// <summary>
        /// Same names and starting values as nameToColor but kept as a separate dictionary, so the
        /// text color's "Custom" slot can hold a different RGB value than the background's.
        /// </summary>
        private Dictionary<string, Color> nameToTextColor = new Dictionary<string, Color>() {
            {"Black", Color.Black},
            {"Maroon", Color.Maroon},
            {"Green", Color.Green},
            {"Olive", Color.Olive},
            {"Navy", Color.Navy},
            {"Purple", Color.Purple},
            {"Teal", Color.Teal},
            {"Gray", Color.Gray},
            {"Silver", Color.Silver},
            {"Red", Color.Red},
            {"Lime", Color.Lime},
            {"Yellow", Color.Yellow},
            {"Blue", Color.Blue},
            {"Fuchsia", Color.Fuchsia},
            {"Aqua", Color.Aqua},
            {"White", Color.White},
            {"Custom", Color.Transparent}
        };

        #region ICommand Implementations
        //-------------------------------------------------------------
        // Back to Appointment Slots Page
        //
        public ICommand BackToApptSlotsPageCommand { get; protected set; }

        /// <summary>
        /// Leaves without saving. Edits made on the page stay only in this view model's
        /// Appointment, and listeners learn of the cancel through "AppointmentAddCanceled" after
        /// the modal is gone.
        /// </summary>
        async void OnBackToApptSlotsPageCommandExecuted()
        {
            var apptID = this.Appointment.Id;
            //Finished with creating/editing appointment.
             MessagingCenter.Unsubscribe<PatientSearchViewModel>(this, "AddPatientRequested");
            // The subscription made in the constructor is removed first, so a closed page no
            // longer reacts to "AddPatientRequested"; the pop is awaited before the message goes
            // out.
            await XFApp.PopModalAsync();
            MessagingCenter.Send(this, "AppointmentAddCanceled"); 
        }

        /// <summary>
        /// Leaving the page is always allowed, including for repeating appointments that cannot be
        /// saved.
        /// </summary>
        bool CanExecuteBackToApptSlotsPageCommand()
        {
            return true;
        }

        //-------------------------------------------------------------
        // Save Appointment
        //

        public ICommand SaveAppointmentCommand { get; protected set; }

        /// <summary>
        /// Validates, then creates when Id is 0 or runs the lock, compare and update sequence
        /// otherwise. Every path that keeps the page open resets IsViewModelBusy. The paths that
        /// pop the modal leave it set, so further taps are ignored while the page closes.
        /// </summary>
        async void OnSaveAppointmentCommandExecuted()
        {
            // Guards against a second tap arriving while an earlier save is still awaiting the
            // provider.
            if (IsViewModelBusy)
                return;
            IsViewModelBusy = true;
            // Validation also writes the date, length, colors, status, reason, provider and
            // resource into Appointment; a false result has already shown its own alert.
            bool apptInfoIsValid = ValidateAppointmentInfo();
            if (apptInfoIsValid)
            {
                //Valid appointment, let's try and save it...
                if (this.Appointment.Id == 0)
                {
                    // Add new appointment...
                    var result = await XFApp.dsProvider.CreateAppointmentAsync(this.Appointment, Note ?? "");
                    // On success the modal closes and "AppointmentAddComplete" tells listeners to
                    // refresh.
                    if (result.IsOK)
                    {
                        //Finished with creating/editing appointment.
                        MessagingCenter.Unsubscribe<PatientSearchViewModel>(this, "AddPatientRequested");
                        await XFApp.PopModalAsync();
                        MessagingCenter.Send<AppointmentPageViewModel>(this, "AppointmentAddComplete"); 
                    }
                    else
                    {
                        // Creation failed: the page stays open with the user's edits intact so the
                        // save can be retried.
                        this.AlertExceptionMessage = "Error saving appointment: " + result.ErrorMsg;
                        MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                        IsViewModelBusy = false;
                    }
                }
                else
                {
                    // Update existing appointment...
                    var id = this.Appointment.Id.ToString();
                    // Locking an existing appointment returns the server's current copy in
                    // Object.Item1. That copy is what the optimistic check below compares against.
                    var lockResult = await XFApp.dsProvider.LockAppointmentAsync(id);
                    if (lockResult.IsError)
                    {
                        // "LOCKED" and "REPEATING" get their own messages; any other code is shown
                        // with its raw code and message. Each branch clears the busy flag and
                        // stops before any update is attempted.
                        if (lockResult.ErrorCode == "LOCKED")
                        {
                            this.AlertExceptionMessage = "Appointment is currently locked by another user.  Try Again.";
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }
                        else if (lockResult.ErrorCode == "REPEATING")
                        {
                            this.AlertExceptionMessage = "Repeat Appointments cannot be modified from mobile.";
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }
                        else
                        {
                            this.AlertExceptionMessage = "Unable to Lock Appointment in order to save.\r\n\r\n Error Code: " + lockResult.ErrorCode + "\r\n Error Message: " + lockResult.ErrorMsg;
                            MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }
                    }
                    else
                    {
                        //Appointment locked, compare retrieved to local
                        var serverAppt = lockResult.Object.Item1;
                        // With no server copy returned, the lock is released and the save ends
                        // quietly, with no alert and with the page left open.
                        if (serverAppt != null)
                        {
                            // The note is fetched separately because the lock result is not used
                            // for it here; the note takes part in the comparison alongside the
                            // appointment.
                            var retrievedNote = await GetNoteForAppointment(serverAppt);

                            // Updates only when both the server appointment, compared with == as
                            // AppointmentInfo defines it, and the server note match what this page
                            // originally loaded. A change to either one by someone else sends
                            // control to the reload branch instead.
                            if (serverAppt == this.OriginalAppointment && retrievedNote == this.OriginalNote)
                            {
                                var result = await XFApp.dsProvider.UpdateAppointmentAsync(this.Appointment, Note ?? "");
                                if (result.IsOK)
                                {
                                    //Finished with updating appointment.
                                    MessagingCenter.Unsubscribe<PatientSearchViewModel>(this, "AddPatientRequested");
                                    await XFApp.PopModalAsync();
                                    MessagingCenter.Send<AppointmentPageViewModel>(this, "AppointmentAddComplete");
                                }
                                else
                                {
                                    // Update failed: the page stays open and shows the error code
                                    // and message so the user can retry.
                                    this.AlertExceptionMessage = "Error saving appointment\r\n\r\n Error Code: " + result.ErrorCode + "\r\n Error Message: " + result.ErrorMsg;
                                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                                    IsViewModelBusy = false;
                                }
                            }
                            else
                            {
                                //Appointment values changed between retrieve and update, update zoomed appointment.
                                this.Appointment = serverAppt;
                                // The server copy becomes both the working appointment and the new
                                // baseline, so the next save compares against what was just
                                // reloaded. Every bound property below is then refreshed from it.
                                this.OriginalAppointment = this.Appointment.Clone();
                                this.SelectedPatientInfo = this.Appointment.Patient;
                                this.SelectedCaseInfo = this.OriginalAppointment.SelectedCase;
                                this.AppointmentDate = this.Appointment.StartDateTime;
                                this.AppointmentTime = this.Appointment.StartDateTime.TimeOfDay;
                                // Provider and resource are matched by id in the lists loaded by
                                // InitializeData; no match leaves the selection null.
                                this.SelectedProvider = ProviderList.FirstOrDefault(p => p.UserId == Appointment.ProviderCode);
                                if (Sys == SystemEnum.Simplifi)
                                {
                                    // Under SystemEnum.Simplifi the whole length is held in
                                    // minutes, capped by maxMinutes of 720.
                                    var apptLen = Appointment.Length;
                                    this.AppointmentMinutes = apptLen;
                                    this.SelectedResource = ResourceList.FirstOrDefault(r => r.Id == Appointment.ResourceId);
                                }
                                else
                                {
                                    //Medisoft stuff
                                    var apptLen = Appointment.Length;
                                    // Other systems split the length into hours and minutes, for
                                    // example 95 becomes 1 hour and 35 minutes.
                                    var apptHrs = apptLen / 60;
                                    apptLen = apptLen % 60;
                                    this.AppointmentHours = apptHrs;
                                    this.AppointmentMinutes = apptLen;
                                }

                                // The backing field is written directly because the SelectedReason
                                // setter would apply the reason's default colors and length over
                                // the values just reloaded from the server.
                                this._selectedReason = ReasonList.FirstOrDefault(r => r.Description == Appointment.Reason);
                                OnPropertyChanged("SelectedReason");
                                this.SelectedStatus = StatusList.FirstOrDefault(s => s.Status == Appointment.AppointmentStatus);
                                // Colors are mapped back to picker names; an RGB with no named
                                // match selects "Custom".
                                this.SelectedColor = GetNamedColorFromApptColor(Appointment.AppointmentColor, nameToColor);
                                this.SelectedTextColor = GetNamedColorFromApptColor(Appointment.AppointmentTextColor, nameToTextColor);
                                // The lock taken for the comparison is released now, since no
                                // update follows in this branch.
                                var unlockResult = await UnlockAppointment();
                                // The note is reloaded and made the new baseline, so a retry
                                // compares against it.
                                Note = await GetNoteForAppointment(Appointment);
                                OriginalNote = Note;

                                // A reloaded appointment may now be repeating. ChangeCanExecute
                                // makes the command re-query CanExecuteSaveAppointmentCommand,
                                // which then disables saving.
                                if (Appointment.IsRepeating)
                                {
                                    await MessageBoxAsync("Unable to Save Changes", "Repeat Appointments cannot be modified from mobile.\r\n\r\n Opened for viewing only.", "OK");
                                    ((Command)SaveAppointmentCommand).ChangeCanExecute();
                                }
                                else
                                {
                                    //Display msg notifying error.
                                    await MessageBoxAsync("Unable to Save Changes", "Appointment changed between retrieve and update.\r\n\r\n Appointment has been reloaded.\r\n Please re-apply your changes.", "OK");
                                }

                                IsViewModelBusy = false;
                            }
                        }
                        else
                        {
                            await UnlockAppointment();
                            IsViewModelBusy = false;
                        }
                    }
                }
            }
            else
            {
                IsViewModelBusy = false;
            }
        }

        /// <summary>
        /// Fetches the appointment detail for the current Appointment's Id and returns its note. An
        /// error is shown, but the method still reads Object afterwards, and a null detail yields
        /// String.Empty.
        /// </summary>
        async Task<string> GetNoteForAppointment(AppointmentInfo ai)
        {
            string tempNote = String.Empty;
            var apptDetailResult = await XFApp.dsProvider.GetAppointmentDetailAsync(this.Appointment.Id);
            if (apptDetailResult.IsError)
            {
                this.AlertExceptionMessage = apptDetailResult.ErrorMsg;
                MessagingCenter.Send<AppointmentPageViewModel>(this, "DisplayExceptionAlert");
            }

            var apptDetail = apptDetailResult.Object;
            if (apptDetail != null)
            {
                tempNote = apptDetail.ApptNote;
            }
            return tempNote;
        }

        /// <summary>
        /// Repeating appointments are view-only here, so saving is disabled for them.
        /// </summary>
        bool CanExecuteSaveAppointmentCommand()
        {
            if (this.Appointment.IsRepeating)
                return false;

            return true;
        }

        /// <summary>
        /// Releases the server lock for the current appointment. On failure it shows the code and
        /// message, clears the busy flag and returns false.
        /// </summary>
        async Task<bool> UnlockAppointment()
        {
            var id = this.Appointment.Id.ToString();
            var result = await XFApp.dsProvider.UnlockAppointmentAsync(id);
            if (result.IsError)
            {
                this.AlertExceptionMessage = "Error unlocking appointment\r\n\r\n Error Code: " + result.ErrorCode + "\r\n Error Message: " + result.ErrorMsg;
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------
        // Patient Selection
        //
        Command patientSelectionCommand;

        public const string PatientSelectionCommandPropertyName = "PatientSelectionCommand";

        /// <summary>
        /// The command is created on first access and then reused. The constructor's Execute call
        /// for new appointments is what triggers that first creation.
        /// </summary>
        public Command PatientSelectionCommand
        {
            get
            {
                return patientSelectionCommand ??
                    (patientSelectionCommand = new Command(ExecutePatientSelectionCommand()));
            }
        }

        /// <summary>
        /// The patient of an existing appointment cannot be changed; for a new one, the patient
        /// search panel is shown.
        /// </summary>
        protected Action ExecutePatientSelectionCommand()
        {
            return new Action(delegate ()
            {
                if (this.Appointment.Id != 0)
                {
                    this.AlertExceptionMessage = "You cannot change the Patient on an Existing Appointment";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
                else
                    this.IsPatientSearchVisible = true;
            });

            
        }

        //-------------------------------------------------------------
        // Case Selection
        //
        Command caseSelectionCommand;

        public const string CaseSelectionCommandPropertyName = "CaseSelectionCommand";

        public Command CaseSelectionCommand
        {
            get
            {
                return caseSelectionCommand ??
                    (caseSelectionCommand = new Command(ExecuteCaseSelectionCommand()));
            }
        }

        /// <summary>
        /// Opens the case picker only on supported back ends: SystemEnum.PM with core major version
        /// 2020 or later, or SystemEnum.Simplifi with major version 24 or later; anything else gets
        /// an alert.
        /// </summary>
        protected Action ExecuteCaseSelectionCommand()
        {
            return new Action(delegate ()
            {
                if ((HomePageViewModel.Field_System == SystemEnum.PM && HomePageViewModel.Field_CoreVersion.Major >= 2020) || (HomePageViewModel.Field_System == SystemEnum.Simplifi && HomePageViewModel.Field_CoreVersion.Major >= 24))
                    CreateCaseViewModel();
                else
                {
                    this.AlertExceptionMessage = "Case selection is only available with Medisoft version 24 or higher.";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
            });
        }

        //-------------------------------------------------------------
        // Case Clear
        //
        Command caseClearCommand;

        public const string CaseClearCommandPropertyName = "CaseClearCommand";

        public Command CaseClearCommand
        {
            get
            {
                return caseClearCommand ??
                    (caseClearCommand = new Command(ExecuteCaseClearCommand()));
            }
        }

        /// <summary>
        /// Uses the same version gate as case selection. The cleared case is also written to
        /// Appointment, and "ClearSelectedCase" lets listeners reset their display.
        /// </summary>
        protected Action ExecuteCaseClearCommand()
        {
            return new Action(delegate ()
            {
                if ((HomePageViewModel.Field_System == SystemEnum.PM && HomePageViewModel.Field_CoreVersion.Major >= 2020) || (HomePageViewModel.Field_System == SystemEnum.Simplifi && HomePageViewModel.Field_CoreVersion.Major >= 24))
                {
                    SelectedCaseInfo = null;
                    Appointment.SelectedCase = null;
                    MessagingCenter.Send<AppointmentPageViewModel>(this, "ClearSelectedCase");
                }
                else
                {
                    this.AlertExceptionMessage = "Case selection is only available with Medisoft version 24 or higher.";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
            });
        }
        #endregion

        #region Public Bindable Properties

        //-------------------------------------------------------------
        // PatientSelectedColor
        //   This property is set by the Search Page.  We set it in this class so we can bind the
        //   results back into the existing control
        //
        private Color _patientSelectedColor = Color.LightGray;
        public Color PatientSelectedColor
        {
            get { return _patientSelectedColor; }
            set
            {
                _patientSelectedColor = value;
                OnPropertyChanged("PatientSelectedColor");
            }
        }

        //-------------------------------------------------------------
        // AppointmentDate
        //  This property holds the Date portion of the appointment
        //
        private DateTime _appointmentDate;
        public DateTime AppointmentDate
        {
            get { return _appointmentDate; }
            set
            {
                _appointmentDate = value;
                OnPropertyChanged("AppointmentDate");
            }
        }

        //-------------------------------------------------------------
        // AppointmentTime
        //  This property holds the Time portion of the appointment
        //
        private TimeSpan _appointmentTime;
        public TimeSpan AppointmentTime
        {
            get { return _appointmentTime; }
            set
            {
                _appointmentTime = value;
                OnPropertyChanged("AppointmentTime");
            }
        }

        //-------------------------------------------------------------
        // SelectedPatientInfo
        // Set when patient search is used
        //
        PatientInfo selectedPatientInfo;
        public const string SelectedPatientInfoPropertyName = "SelectedPatientInfo";
        /// <summary>
        /// Setting a patient updates Appointment.Patient and either loads that patient's cases or
        /// clears the case selection, so setting this also changes SelectedCaseInfo and _cases.
        /// </summary>
        public PatientInfo SelectedPatientInfo
        {
            get
            {
                return selectedPatientInfo;
            }

            set
            {
                SetProperty(ref selectedPatientInfo, value, SelectedPatientInfoPropertyName);
               
                // Whichever panel produced the selection is closed: the search panel if it is
                // open, otherwise the add-patient panel.
                if (this.IsPatientSearchVisible)
                    this.IsPatientSearchVisible = false;
                else
                    this.IsPatientAddVisible = false;

                this.Appointment.Patient = this.SelectedPatientInfo;
                // Cases are loaded only under SystemEnum.Simplifi and only when the ChartId is not
                // empty. The load runs asynchronously, so SelectedCaseInfo is set later, when it
                // completes.
                if ((this.SelectedPatientInfo != null) && (this.SelectedPatientInfo.ChartId != "" && Sys == SystemEnum.Simplifi))
                    LoadCasesForSelectedPatient(selectedPatientInfo.ChartId);
                else
                {
                    // With no patient or no case lookup, the case is cleared, which also clears
                    // Appointment.SelectedCase through the SelectedCaseInfo setter.
                    SelectedCaseInfo = null;
                    _cases = new ObservableCollection<CaseInfo>(new CaseInfo[] { });
                }
            }
        }

        private CaseInfo selectedCaseInfo;
        public const string SelectedCaseInfoPropertyName = "SelectedCaseInfo";
        /// <summary>
        /// Every assignment, including null, is written through to Appointment.SelectedCase, so the
        /// appointment always carries the case shown on the page.
        /// </summary>
        public CaseInfo SelectedCaseInfo
        {
            get
            {
                return selectedCaseInfo;
            }

            set
            {
                SetProperty(ref selectedCaseInfo, value, SelectedCaseInfoPropertyName);
                Appointment.SelectedCase = SelectedCaseInfo;
            }
        }

        private bool isPatientSearchVisible;
        public const string IsPatientSearchVisiblePropertyName = "IsPatientSearchVisible";

        public bool IsPatientSearchVisible
        {
            get
            {
                return isPatientSearchVisible;
            }

            set
            {
                SetProperty(ref isPatientSearchVisible, value, IsPatientSearchVisiblePropertyName);
            }
        }

        private bool isCaseSearchVisible;
        public const string IsCaseSearchVisiblePropertyName = "IsCaseSearchVisible";

        public bool IsCaseSearchVisible
        {
            get
            {
                return isCaseSearchVisible;
            }

            set
            {
                SetProperty(ref isCaseSearchVisible, value, IsCaseSearchVisiblePropertyName);
            }
        }

        private bool isPatientAddVisible;
        public const string IsPatientAddVisiblePropertyName = "IsPatientAddVisible";

        public bool IsPatientAddVisible
        {
            get
            {
                return isPatientAddVisible;
            }

            set
            {
                SetProperty(ref isPatientAddVisible, value, IsPatientAddVisiblePropertyName);
            }
        }

        //-------------------------------------------------------------
        // AppointmentHours
        //
        private int appointmentHours;
        public const string AppointmentHoursPropertyName = "AppointmentHours";

        /// <summary>
        /// Setting the number also rewrites AppointmentHoursString, which keeps the text entry in
        /// step with stepper or code changes.
        /// </summary>
        public int AppointmentHours
        {
            get
            {
                return appointmentHours;
            }

            set
            {
                SetProperty(ref appointmentHours, value, AppointmentHoursPropertyName);
                this.AppointmentHoursString = this.appointmentHours.ToString();
            }
        }

        //-------------------------------------------------------------
        // AppointmentMinutes
        //
        private int appointmentMinutes;
        public const string AppointmentMinutesPropertyName = "AppointmentMinutes";

        /// <summary>
        /// Setting the number also rewrites AppointmentMinutesString; that setter then applies the
        /// maxMinutes cap.
        /// </summary>
        public int AppointmentMinutes
        {
            get
            {
                return appointmentMinutes;
            }

            set
            {
                SetProperty(ref appointmentMinutes, value, AppointmentMinutesPropertyName);
                this.AppointmentMinutesString = this.appointmentMinutes.ToString();
            }
        }

        //-------------------------------------------------------------
        // MinuteStepperIncrement
        //
        private int minuteStepperIncrement = 15;
        public const string MinuteStepperIncrementPropertyName = "MinuteStepperIncrement";

        public int MinuteStepperIncrement
        {
            get
            {
                return minuteStepperIncrement;
            }

            set
            {
                SetProperty(ref minuteStepperIncrement, value, MinuteStepperIncrementPropertyName);
            }
        }

        //-------------------------------------------------------------
        // AppointmentHours
        //
        private int maxMinutes = 60;
        /// <summary>
        /// Upper limits for the typed hour and minute text. The constructor resets maxMinutes to 60
        /// under SystemEnum.PM and to 720 otherwise, since non-PM systems hold the whole length in
        /// minutes.
        /// </summary>
        private int maxHours = 99;
        private string appointmentHoursString = "0";
        public const string AppointmentHoursStringPropertyName = "AppointmentHoursString";

        public string AppointmentHoursString
        {
            get
            {
                return appointmentHoursString;
            }

            set
            {
                SetProperty(ref appointmentHoursString, value, AppointmentHoursStringPropertyName);
                try
                {
                    // Typed text is parsed and capped, for example "150" becomes 99. The hours
                    // field is then written directly and only a change notice is raised, which
                    // avoids re-entering the AppointmentHours setter and the string rewrite it
                    // would trigger again.
                    var newAppointmentHours = Convert.ToInt32(appointmentHoursString);
                    if (newAppointmentHours > maxHours)
                    {
                        newAppointmentHours = maxHours;
                        this.AppointmentHours = newAppointmentHours;
                    }

                    this.appointmentHours = newAppointmentHours;
                    this.OnPropertyChanged(AppointmentHoursPropertyName);
                }
                catch (Exception ex)
                {
                    // Text that cannot be parsed, such as "abc" or an empty string, resets hours
                    // to 0, and that in turn sets the text back to "0".
                    this.AppointmentHours = 0;
                }
            }
        }

        //-------------------------------------------------------------
        // AppointmentMinutes
        //
        private string appointmentMinutesString = "0";
        public const string AppointmentMinutesStringPropertyName = "AppointmentMinutesString";

        public string AppointmentMinutesString
        {
            get
            {
                return appointmentMinutesString;
            }

            set
            {
                SetProperty(ref appointmentMinutesString, value, AppointmentMinutesStringPropertyName);
                try
                {
                    // Same parse and cap as the hours text, using maxMinutes: under SystemEnum.PM,
                    // "90" becomes 60, while other systems accept up to 720.
                    var newAppointmentMinutes = Convert.ToInt32(appointmentMinutesString);
                    if (newAppointmentMinutes > maxMinutes)
                    {
                        newAppointmentMinutes = maxMinutes;
                        this.AppointmentMinutes = newAppointmentMinutes;
                    }

                    this.appointmentMinutes = newAppointmentMinutes;
                    this.OnPropertyChanged(AppointmentMinutesPropertyName);
                }
                catch (Exception ex)
                {
                    // Unparseable minute text falls back to 0 and rewrites the text to "0".
                    this.AppointmentMinutes = 0;
                }
            }
        }

        //-------------------------------------------------------------
        // SelectedProvider
        //
        ProviderInfo _selectedProvider;
        public ProviderInfo SelectedProvider
        {
            get { return _selectedProvider; }
            set
            {
                //Hack because we are using a magic row "None" so that we can select the none option
                if (value != null && value.LastName == "{none}")
                {
                    // Choosing the "{none}" row stores null rather than the placeholder, so
                    // validation later writes an empty ProviderCode.
                    _selectedProvider = null;
                    OnPropertyChanged("SelectedProvider");
                    return;
                }

                SetProperty(ref _selectedProvider, value, "SelectedProvider");
            }
        }

        //-------------------------------------------------------------
        // SelectedResource
        //
        private ResourceInfo _selectedResource;
        public ResourceInfo SelectedResource
        {
            get { return _selectedResource; }
            set
            {
                //Hack because we are using a magic row "None" so that we can select the none option
                if (value != null && value.Name == "{none}")
                {
                    // The "{none}" resource row likewise becomes null, and validation then writes
                    // an empty ResourceId under SystemEnum.Simplifi.
                    _selectedResource = null;
                    OnPropertyChanged("SelectedResource");
                    return;
                }
                
                SetProperty(ref _selectedResource, value, "SelectedResource");
            }
        }

        //-------------------------------------------------------------
        // ProviderList
        //
        ObservableCollection<ProviderInfo> _providers;
        public ObservableCollection<ProviderInfo> ProviderList
        {
            get
            {
               return _providers;
            }
            set
            {
                SetProperty(ref _providers, value, "ProviderList");
            }
        }

        //-------------------------------------------------------------
        // ResourceList
        //
        private ObservableCollection<ResourceInfo> _resources;
        public ObservableCollection<ResourceInfo> ResourceList
        {
            get
            {
                return _resources;
            }
            set
            {
                SetProperty(ref _resources, value, "ResourceList");
            }
        }

        //-------------------------------------------------------------
        // SelectedReason
        //
        private AppointmentReason _selectedReason;
        public AppointmentReason SelectedReason
        {
            get { return _selectedReason; }
            set
            {
                //Hack because we are using a magic row "None" so that we can select the none option
                if (value != null && value.Description == "{none}")
                {
                    // The "{none}" reason row becomes null and leaves the colors and length
                    // untouched, because SetAppointmentPropertiesFromReason is not reached.
                    _selectedReason = null;
                    OnPropertyChanged("SelectedReason");
                    return;
                }

                // Re-selecting the same reason returns early, so the reason's defaults are not
                // reapplied over the user's own changes.
                if (value == _selectedReason)
                    return;

                SetProperty(ref _selectedReason, value, "SelectedReason");
                // A newly chosen reason pushes its colors and default length onto the page.
                SetAppointmentPropertiesFromReason(_selectedReason);
            }
        }

        //-------------------------------------------------------------
        // ReasonList
        //
        ObservableCollection<AppointmentReason> _reasons;
        public ObservableCollection<AppointmentReason> ReasonList
        {
            get
            {
               return _reasons;
            }
            set
            {
                SetProperty(ref _reasons, value, "ReasonList");
            }
        }

        //-------------------------------------------------------------
        // SelectedStatus
        //
        private AppointmentStatusInfo _selectedStatus;
        public AppointmentStatusInfo SelectedStatus
        {
            get { return _selectedStatus; }
            set
            {
                SetProperty(ref _selectedStatus, value, "SelectedStatus");
            }
        }

        //-------------------------------------------------------------
        // StatusList
        //
        private ObservableCollection<AppointmentStatusInfo> _statuses;
        public ObservableCollection<AppointmentStatusInfo> StatusList
        {
            get
            {
                return _statuses;
            }
            set
            {
                SetProperty(ref _statuses, value, "StatusList");
            }
        }

        //-------------------------------------------------------------
        // ColorList
        //
        ObservableCollection<string> _colors;
        public ObservableCollection<string> ColorList
        {
            get
            {
                return _colors;
            }
            set
            {
                SetProperty(ref _colors, value, "ColorList");
            }
        }

        string _selectedColor;
        /// <summary>
        /// Null is ignored so the picker clearing its selection does not wipe the chosen name.
        /// </summary>
        public string SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (null != value)
                {
                    SetProperty(ref _selectedColor, value, "SelectedColor");

                    if (nameToColor.ContainsKey(value))
                    {
                        var newColor = nameToColor[value];
                        // A named pick is turned into an AppointmentColor and assigned through
                        // SelectedAppointmentColor. That setter writes the name back through the
                        // _selectedColor field rather than this property, so the two setters do
                        // not call each other in a loop.
                        SelectedAppointmentColor = (new AppointmentColor()).RGBToAppointmentColor(newColor.R, newColor.G, newColor.B);
                    }
                }
            }
        }
        ObservableCollection<string> _textColors;
        public ObservableCollection<string> TextColorList
        {
            get
            {
                return _textColors;
            }
            set
            {
                SetProperty(ref _textColors, value, "TextColorList");
            }
        }
        string _selectedTextColor;
        public string SelectedTextColor
        {
            get { return _selectedTextColor; }
            set
            {
                if (null != value)
                {
                    SetProperty(ref _selectedTextColor, value, "SelectedTextColor");
                    if (nameToTextColor.ContainsKey(value))
                    {
                        var newTextColor = nameToTextColor[value];
                        SelectedAppointmentTextColor = (new AppointmentColor()).RGBToAppointmentColor(newTextColor.R, newTextColor.G, newTextColor.B);
                    }
                }
            }
        }

        AppointmentColor _selectedAppointmentColor;
        public AppointmentColor SelectedAppointmentColor
        {
            get { return _selectedAppointmentColor; }
            set
            {
                // custom colorwheel selections 
                SetProperty(ref _selectedAppointmentColor, value, "SelectedAppointmentColor");
                // Works out which picker name matches the assigned RGB value. A color with no
                // named match is stored in the "Custom" slot and the picker shows "Custom". Either
                // way "BackgroundColorChanged" carries the new color to listeners.
                var newColor = Color.FromRgb(value.Red, value.Green, value.Blue);
                if (nameToColor.ContainsValue(newColor))
                {
                    // When several entries share this RGB value, the first one found in the
                    // dictionary's enumeration order supplies the name.
                    this._selectedColor = nameToColor.FirstOrDefault(n => n.Value == newColor).Key;
                    OnPropertyChanged("SelectedColor");
                }
                else
                {
                    this._selectedColor = "Custom";
                    nameToColor["Custom"] = newColor;
                    OnPropertyChanged("SelectedColor");
                }
                MessagingCenter.Send<BaseViewModel, Color>(this, "BackgroundColorChanged", newColor);
            }
        }

        AppointmentColor _selectedAppointmentTextColor;

        public AppointmentColor SelectedAppointmentTextColor
        {
            get { return _selectedAppointmentTextColor; }
            set
            {
                // custom colorwheel selections 
                SetProperty(ref _selectedAppointmentTextColor, value, "SelectedAppointmentTextColor");
                // Mirrors the background color logic using nameToTextColor, and announces the
                // result with "TextColorChanged".
                var newColor = Color.FromRgb(value.Red, value.Green, value.Blue);
                if (nameToTextColor.ContainsValue(newColor))
                {
                    this._selectedTextColor = nameToTextColor.FirstOrDefault(n => n.Value == newColor).Key;
                    OnPropertyChanged("SelectedTextColor");
                }
                else
                {
                    this._selectedTextColor = "Custom";
                    nameToTextColor["Custom"] = newColor;
                    OnPropertyChanged("SelectedTextColor");
                }
                MessagingCenter.Send<BaseViewModel, Color>(this, "TextColorChanged", newColor);
            }
        }

        private bool isNativeColorPickerVisible;
        public bool IsNativeColorPickerVisible
        {
            get
            {
                return isNativeColorPickerVisible;
            }

            set
            {
                SetProperty(ref isNativeColorPickerVisible, value, "IsNativeColorPickerVisible");
            }
        }

        private bool isNativeTextColorPickerVisible;
        public bool IsNativeTextColorPickerVisible
        {
            get
            {
                return isNativeTextColorPickerVisible;
            }

            set
            {
                SetProperty(ref isNativeTextColorPickerVisible, value, "IsNativeTextColorPickerVisible");
            }
        }

        //-------------------------------------------------------------
        // Note
        //
        private string _note;
        public string Note
        {
            get { return _note; }
            set
            {
                // Null is ignored, so Note keeps its last value; the save path still passes Note
                // ?? "" to the provider.
                if (null != value)
                {
                    SetProperty(ref _note, value, "Note");
                }
            }
        }

        private string _newOrEditHeader = "New Appointment";
        public string NewOrEditHeader
        {
            get { return _newOrEditHeader; }
            set
            {
                if (null != value)
                {
                    SetProperty(ref _newOrEditHeader, value, "NewOrEditHeader");
                }
            }
        }

        /// <summary>
        /// ChartId of the patient the current case dialog was built for. Null forces
        /// CreateCaseViewModel to build a new dialog on its next call.
        /// </summary>
        private string CaseListPatient;
        /// <summary>
        /// Starts as a parameterless dialog so the binding has an instance before any case list
        /// exists.
        /// </summary>
        private DialogSimpleListCaseViewModel<CaseInfo> _caseListDialogViewModel = new DialogSimpleListCaseViewModel<CaseInfo>();
        public DialogSimpleListCaseViewModel<CaseInfo> CaseListDialogViewModel
        {
            get { return _caseListDialogViewModel; }
            set
            {
                SetProperty(ref _caseListDialogViewModel, value, "CaseListDialogViewModel");
            }
        }

        #endregion

        public AppointmentInfo Appointment;
        private AppointmentInfo OriginalAppointment;
        private string OriginalNote;

        // Constructor
        public AppointmentPageViewModel(AppointmentInfo appointment)
        {
            this.Appointment = appointment;
            // The baseline is cloned before any setter below writes into Appointment, so it
            // reflects the appointment exactly as it was passed in.
            this.OriginalAppointment = this.Appointment.Clone();
            // Sys must be known before SelectedPatientInfo is set on the next line, because that
            // setter branches on it.
            this.Sys = SystemEnumConverter.ApiKeyToSystemEnum(XFApp.dsProvider.GetApiKey());
            this.SelectedPatientInfo = this.Appointment.Patient;
            // Restored from the clone because setting the patient can clear SelectedCaseInfo,
            // which would also null Appointment.SelectedCase.
            this.SelectedCaseInfo = this.OriginalAppointment.SelectedCase;
            // Set before InitializeData assigns AppointmentMinutes, since the minute text setter
            // caps against this value.
            maxMinutes = this.Sys == SystemEnum.PM ? 60 : 720;
            // Hook up commands and ask for data

            //Setup Commands...
            BackToApptSlotsPageCommand = new Command(OnBackToApptSlotsPageCommandExecuted, CanExecuteBackToApptSlotsPageCommand);
            // The command's CanExecute rejects repeating appointments, so saving is disabled from
            // the start for those.
            SaveAppointmentCommand = new Command(OnSaveAppointmentCommandExecuted, CanExecuteSaveAppointmentCommand);
            // A new appointment opens straight into patient search, because
            // PatientSelectionCommand only blocks the search for existing ones.
            if (this.Appointment.Id == 0)
            {
                //Let's search for a Patient...
                this.PatientSelectionCommand.Execute(null);
            }
            // The date and time pickers are filled from the start time; ValidateAppointmentInfo
            // later recombines them.
            AppointmentDate = this.Appointment.StartDateTime;
            AppointmentTime = this.Appointment.StartDateTime.TimeOfDay;
            // The patient search raises "AddPatientRequested" to switch to the add-patient panel.
            // The subscription is removed when the page is left by save or back.
            MessagingCenter.Subscribe<PatientSearchViewModel>(this, "AddPatientRequested", (o) =>
            {
                IsPatientAddVisible = true;
            });
            // Runs as async void, so the constructor returns before the lists and selections are
            // loaded.
            InitializeData(Appointment);

            // Repeating appointments still open, but with an alert that saving is unavailable.
            if (Appointment.IsRepeating)
            {
                this.AlertExceptionMessage = "Repeat Appointments cannot be modified from mobile.\r\n\r\n Opened for viewing only.";
                MessagingCenter.Send<AppointmentPageViewModel>(this, "DisplayExceptionAlert");
            }
        }

        /// <summary>
        /// Loads the picker lists in sequence and selects the entries matching the appointment.
        /// Placeholder "{none}" rows sit at index 0 of the resource, provider and reason lists, and
        /// status and color defaults differ between new and existing appointments.
        /// </summary>
        private async void InitializeData(AppointmentInfo appointment)
        {
            // Provider List Setup
            var providerResult = await XFApp.dsProvider.GetProvidersAsync();
            // A failed provider call leaves an empty list rather than null, so the FirstOrDefault
            // lookups below still work.
            ProviderList = new ObservableCollection<ProviderInfo>(providerResult.Object ?? new ProviderInfo[] { });

            // Under SystemEnum.Simplifi the provider is matched even for new appointments, and the
            // length goes entirely into AppointmentMinutes, for example 90 stays 90 under the 720
            // cap.
            if (this.Sys == SystemEnum.Simplifi)
            {
                //Provider
                this.SelectedProvider = ProviderList.FirstOrDefault(p => p.UserId == appointment.ProviderCode);

                //Length
                var apptLen = appointment.Length;
                this.AppointmentMinutes = apptLen;

                //Resource
                var resourceResult = await XFApp.dsProvider.GetResourcesAsync();
                
                // A failed resource load leaves ResourceList unset and shows the error.
                if (resourceResult.IsError)
                {
                    this.AlertExceptionMessage = "Error loading resource list: " + resourceResult.ErrorMsg;
                    MessagingCenter.Send<AppointmentPageViewModel>(this, "DisplayExceptionAlert");
                }
                else
                {
                    ResourceList = new ObservableCollection<ResourceInfo>(resourceResult.Object ?? new ResourceInfo[] { });
                    // The "{none}" row goes first so the picker can offer an empty choice; the
                    // SelectedResource setter turns it into null.
                    ResourceList.Insert(0, new ResourceInfo { Name = "{none}" });
                    if (appointment.Id != 0)
                        this.SelectedResource = ResourceList.FirstOrDefault(r => r.Id == appointment.ResourceId);
                }
            }
            else
            {
                //Medisoft stuff
                //Hack because we are using a magic row "None" so that we can select the none option
                ProviderList.Insert(0, new ProviderInfo { LastName = "{none}" });

                //Hours, Minutes, Provider
                var apptLen = appointment.Length;
                // Other systems show hours and minutes separately, for example 135 becomes 2 hours
                // and 15 minutes, and only existing appointments get a provider selected.
                var apptHrs = apptLen / 60;
                apptLen = apptLen % 60;
                this.AppointmentHours = apptHrs;
                this.AppointmentMinutes = apptLen;

                if (appointment.Id != 0)
                    this.SelectedProvider = ProviderList.FirstOrDefault(p => p.UserId == appointment.ProviderCode);
            }

            // Reason List
            var reasonResult = await XFApp.dsProvider.GetAppointmentReasonsAsync();
            // A failed reason call yields an empty list, which then holds only the "{none}" row.
            ReasonList = new ObservableCollection<AppointmentReason>(reasonResult.Object ?? new AppointmentReason[] {});

            //Hack because we are using a magic row "None" so that we can select the none option
            ReasonList.Insert(0, new AppointmentReason { Description = "{none}" });
            
            if (appointment.Id != 0)
            {
                // The field is set directly so the reason's default colors and length do not
                // overwrite the loaded appointment's length and colors.
                this._selectedReason = ReasonList.FirstOrDefault(r => r.Description == appointment.Reason);
                OnPropertyChanged("SelectedReason");
                NewOrEditHeader = "Edit Appointment";
            }

            // Status List
            StatusList = new ObservableCollection<AppointmentStatusInfo>();
            // The status labels depend on the system, for example Unconfirmed is shown as
            // "Pending" under SystemEnum.PM.
            StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Unconfirmed, Description = Sys == SystemEnum.PM ? "Pending" : "Unconfirmed" });
            StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Confirmed, Description = "Confirmed" });
            StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.CheckedIn, Description = Sys == SystemEnum.PM ? "Waiting" : "Checked In" });
            if (Sys == SystemEnum.Simplifi)
            {
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.BeingSeen, Description = "Being Seen" });
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.CheckedOut, Description = Sys == SystemEnum.PM ? "Completed" : "Checked Out" });
            }
            else
            {
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.BeingSeen, Description = "Being Seen" });
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.CheckedOut, Description = Sys == SystemEnum.PM ? "Completed" : "Checked Out" });
            }

            // A new appointment starts with the first status, Unconfirmed. Existing ones also get
            // Missed, Cancelled and Rescheduled, plus Late under SystemEnum.PM, and then select
            // their stored status.
            if (appointment.Id == 0)
                this.SelectedStatus = StatusList[0];
            else
            {
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Missed, Description = "Missed" });
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Cancelled, Description = "Cancelled" });
                StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Rescheduled, Description = "Rescheduled" });
                if (Sys == SystemEnum.PM)
                    StatusList.Add(new AppointmentStatusInfo { Status = AppointmentStatusEnum.Late, Description = "Late" });

                this.SelectedStatus = StatusList.FirstOrDefault(s => s.Status == appointment.AppointmentStatus);
            }
            // Color List
            ColorList = new ObservableCollection<string>();
            // ColorList takes the dictionary's keys in enumeration order, including "Custom".
            foreach (var c in nameToColor.Keys)
            {
                ColorList.Add(c);
            }
            // The default is picked by position, so reordering the dictionary initializer changes
            // it; with keys in insertion order, index 8 is Silver and index 15 is White.
            if (appointment.Id == 0)
                this.SelectedColor = Sys == SystemEnum.Simplifi ? ColorList[8] : ColorList[15];
            else
            {
                var apptrgb = Color.FromRgb(appointment.AppointmentColor.Red, appointment.AppointmentColor.Green, appointment.AppointmentColor.Blue);
                // A stored color with no named match is written into the "Custom" slot first.
                // Selecting "Custom" then resolves to the stored RGB value rather than the slot's
                // previous value.
                if (GetNamedColorFromApptColor(appointment.AppointmentColor, nameToColor) == "Custom") nameToColor["Custom"] = apptrgb;
                this.SelectedColor = GetNamedColorFromApptColor(appointment.AppointmentColor, nameToColor);
            }

            // Text Color List
            TextColorList = new ObservableCollection<string>();
            foreach (var c in nameToTextColor.Keys)
            {
                TextColorList.Add(c);
            }
            // New appointments start with the first entry of ColorList as their text color name.
            if (appointment.Id == 0)
                this.SelectedTextColor = ColorList[0];
            else
            {
                var apptrgb = Color.FromRgb(appointment.AppointmentTextColor.Red, appointment.AppointmentTextColor.Green, appointment.AppointmentTextColor.Blue);
                if (GetNamedColorFromApptColor(appointment.AppointmentTextColor, nameToTextColor) == "Custom") nameToTextColor["Custom"] = apptrgb;
                this.SelectedTextColor = GetNamedColorFromApptColor(appointment.AppointmentTextColor, nameToTextColor);
            }

            // "Custom" is removed from the pickers only after the initial selections are made, and
            // it stays available only under SystemEnum.PM.
            if (Sys != SystemEnum.PM)
            {
                ColorList.Remove("Custom");
                TextColorList.Remove("Custom");
            }

            // Note
            if (appointment.Id != 0)
            {
                // Only existing appointments have a stored note; it becomes the baseline for the
                // save comparison.
                Note = await GetNoteForAppointment(appointment);
                OriginalNote = Note;
            }
        }

        /// <summary>
        /// Returns the first name whose color, with each 0 to 1 channel scaled by 255 and rounded,
        /// equals the appointment's integer RGB values, or "Custom" when none match. For example, a
        /// channel of 128/255 rounds back to 128.
        /// </summary>
        private string GetNamedColorFromApptColor(AppointmentColor apptColor, Dictionary<string, Color> nameDict)
        {
            var toReturn = "Custom";
            foreach (var c in nameDict.Values)
            {
                if(Math.Round(c.R * 255.0, 0) == apptColor.Red && Math.Round(c.G * 255.0, 0) == apptColor.Green && Math.Round(c.B * 255.0,0) == apptColor.Blue)
                {
                    // The key is looked up by the matched value, so when two names share a color
                    // the first one in enumeration order is returned.
                    toReturn = nameDict.FirstOrDefault(nde => nde.Value == c).Key;
                    break;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Applies the reason's background and text colors and default length. Under SystemEnum.PM
        /// the length is split, for example 75 becomes 1 hour and 15 minutes; other systems take
        /// the whole value as minutes.
        /// </summary>
        private void SetAppointmentPropertiesFromReason(AppointmentReason reason)
        {
            if (reason != null)
            {
                SelectedAppointmentColor = reason.AppointmentColor;
                SelectedAppointmentTextColor = reason.AppointmentTextColor;
                if (Sys == SystemEnum.PM)
                {
                    var apptHrs = 0;
                    var apptLen = reason.DefaultAppointmentLengthMinutes;
                    apptHrs = apptLen / 60;
                    apptLen = apptLen % 60;
                    this.AppointmentHours = apptHrs;
                    this.AppointmentMinutes = apptLen;
                }
                else
                    AppointmentMinutes = reason.DefaultAppointmentLengthMinutes;
            }
        }

        /// <summary>
        /// Copies the page's inputs into Appointment, then checks that a status and patient exist
        /// and that the length is not zero. Every failure shows an alert and returns false;
        /// Appointment may already be partly updated by then.
        /// </summary>
        private bool ValidateAppointmentInfo()
        {
            var returnVal = false;

            //Start date...
            try
            {
                // The start combines the picker date with the picker time, and the end adds the
                // hours and minutes to it; for example 09:30 plus 1 hour and 15 minutes ends at
                // 10:45.
                Appointment.StartDateTime = AppointmentDate.Date;
                Appointment.StartDateTime = Appointment.StartDateTime.Add(AppointmentTime);
                Appointment.EndDateTime = Appointment.StartDateTime.AddHours(AppointmentHours);
                Appointment.EndDateTime = Appointment.EndDateTime.AddMinutes(AppointmentMinutes);
                Appointment.AppointmentColor = SelectedAppointmentColor;
                Appointment.AppointmentTextColor = SelectedAppointmentTextColor;

                //Status
                if (SelectedStatus != null)
                {
                    // A missing status fails validation immediately, before reason, provider and
                    // resource are written.
                    Appointment.AppointmentStatus = SelectedStatus.Status;
                }
                else
                {
                    this.AlertExceptionMessage = "You must specify the Appointment Status";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                    return returnVal;
                }

                //Reason
                if (SelectedReason != null)
                {
                    // Reason, provider and, under SystemEnum.Simplifi, resource fall back to
                    // String.Empty when nothing or the "{none}" row is selected.
                    Appointment.Reason = SelectedReason.Code;
                }
                else
                {
                    Appointment.Reason = String.Empty;
                }

                //Provider
                if (SelectedProvider != null)
                {
                    Appointment.ProviderCode = SelectedProvider.UserId;
                }
                else
                {
                    Appointment.ProviderCode = String.Empty;
                }

                //Resource
                if (Sys == SystemEnum.Simplifi)
                {
                    if (SelectedResource != null)
                    {
                        Appointment.ResourceId = SelectedResource.Id;
                    }
                    else
                    {
                        Appointment.ResourceId = String.Empty;
                    }
                }

                //Patient
                if (Appointment.Patient == null)
                {
                    // The patient check runs before the length check, so only one message is shown
                    // per attempt.
                    this.AlertExceptionMessage = "You must specify the patient for the Appointment";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
                else if (Appointment.Length == 0)
                {
                    // The length check runs after the start and end times have been written above.
                    this.AlertExceptionMessage = "You must specify more than zero minutes for the Appointment";
                    MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                }
                else
                {
                    returnVal = true;
                    // On success the appointment's description is taken from the patient.
                    this.Appointment.AppointmentDescription = this.Appointment.Patient.FN_LN;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while filling Appointment is reported, and the method
                // returns false.
                this.AlertExceptionMessage = "An error occured while validating appointment info:\r\n\r\n" + ex.Message;
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
            }

            //Return validation results...
            return returnVal;
        }

        /// <summary>
        /// Loads the patient's cases behind the busy flag, under the same version gate as case
        /// selection. New appointments get the default open case; existing ones reselect their
        /// stored case by CaseNumber.
        /// </summary>
        async void LoadCasesForSelectedPatient(string chartID)
        {
            // Busy Spinner...
            using (new ScopeExit(() => IsViewModelBusy = true, () => IsViewModelBusy = false))
            {
                await Task.Delay(100);
                if ((HomePageViewModel.Field_System == SystemEnum.PM && HomePageViewModel.Field_CoreVersion.Major >= 2020) || (HomePageViewModel.Field_System == SystemEnum.Simplifi && HomePageViewModel.Field_CoreVersion.Major >= 24))
                {
                    var getCasesResult = await XFApp.dsProvider.SearchCasesAsync(chartID);
                    if (getCasesResult.IsError)
                    {
                        this.AlertExceptionMessage = getCasesResult.ErrorMsg;
                        MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                        // After a failed search _cases is left empty and no case is selected.
                        _cases = new ObservableCollection<CaseInfo>();
                        return;
                    }
                    else
                    {
                        _cases = new ObservableCollection<CaseInfo>(getCasesResult.Object ?? new CaseInfo[] { });
                    }
                    // Runs only after the search completes, so for an existing appointment the
                    // case stays as restored in the constructor until the matching CaseInfo is
                    // found.
                    if (Appointment.Id == 0)
                    {
                        SetDefaultCase();
                    }
                    else
                    {
                        //Find case and set as default in dialog view model
                        if(Appointment.SelectedCase != null)
                            this.SelectedCaseInfo = _cases.FirstOrDefault(c => c.CaseNumber == Appointment.SelectedCase.CaseNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the open case with the highest CaseNumber, for example open cases 3 and 7 with a
        /// closed case 9 give 7. If no case is open, the selection is null.
        /// </summary>
        private void SetDefaultCase()
        {
            CaseInfo defaultCase = null;
            foreach (CaseInfo c in _cases)
            {
                if(!c.CaseClosed)
                {
                    if (defaultCase == null)
                        defaultCase = c;
                    else if (defaultCase.CaseNumber < c.CaseNumber)
                        defaultCase = c;
                }
            }
            this.SelectedCaseInfo = defaultCase;
            // Clearing CaseListPatient makes the next case button press build a new dialog from
            // the freshly loaded _cases.
            CaseListPatient = null; //Reload case list when case button is hit.
        }

        /// <summary>
        /// Reuses the existing dialog when it was built for the same patient; otherwise builds a
        /// new one over _cases. Its callback writes the user's choice to SelectedCaseInfo, and its
        /// selector marks the entry matching the current case.
        /// </summary>
        private void CreateCaseViewModel()
        {
            if (SelectedPatientInfo == null)
            {
                this.AlertExceptionMessage = "You must select a patient before you can select a Case";
                MessagingCenter.Send<AppointmentPageViewModel>(this, "DisplayExceptionAlert");
            }
            else
            {
                // Reusing the dialog only shows it again and resets its preselection to the
                // current case.
                if (CaseListDialogViewModel != null && CaseListPatient == SelectedPatientInfo.ChartId)
                {
                    CaseListDialogViewModel.IsDialogVisible = true;
                    CaseListDialogViewModel.ResetSelectedDefault();
                    return;
                }
                // Existing appointments ask the dialog to restore their selected case; new ones do
                // not.
                bool restoreSelected = true;
                if (Appointment.Id == 0)
                    restoreSelected = false;
                CaseListPatient = SelectedPatientInfo.ChartId;
                CaseListDialogViewModel = new DialogSimpleListCaseViewModel<CaseInfo>("Cases", _cases, (completed, selectedItem) =>
                {
                    if (completed)
                        SelectedCaseInfo = selectedItem;
                },
                (currentItemList) => {
                    // The selector returns null when no case is selected, and otherwise matches by
                    // CaseNumber, since the list's items may be different instances from
                    // SelectedCaseInfo.
                    if (SelectedCaseInfo == null)
                        return null;
                    return currentItemList.FirstOrDefault(x => x.CaseNumber == SelectedCaseInfo.CaseNumber);
                }, restoreSelected);
            }
        }
    }
}
