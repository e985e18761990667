/*
 * Lets a user edit and save the note of one selected appointment, then reports back through a
 * callback. The constructor subscribes to "SelectedAppointmentChanged" messages, and each such
 * message records the appointment, a clone of it and its current note as the baseline. Saving
 * checks the system version, repeat status and whether the note changed. It then locks the
 * appointment on the server and compares the locked copy and its note with the baseline. If they
 * match, the note is written. If not, the screen is reloaded with the server's data and the lock
 * is released. Errors go to the view through AlertExceptionMessage and a "DisplayExceptionAlert"
 * message.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using ELLERA.Common.Services;
using ELLERA.Common.Models;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using ELLERA.Common;

namespace ELLERA.Common.ViewModels
{
    public class EditNotesViewModel : BaseViewModel<AppointmentInfo>
    {
        /// <summary>
        /// Called after a successful save with SelectedAppointment, on cancel with null, and with
        /// null when saving finds no appointment; it may be absent, so each call checks it first.
        /// </summary>
        private Action<AppointmentInfo> returnCallback;

        /// <summary>
        /// Baseline note and appointment clone, captured whenever an appointment is selected or
        /// reloaded; saving compares against them to detect both user edits and server-side
        /// changes.
        /// </summary>
        private string OriginalNote;
        private AppointmentInfo OriginalAppointment;

        private AppointmentInfo selectedAppointment;
        public AppointmentInfo SelectedAppointment
        {

            get
            {
                return selectedAppointment;
            }
            set
            {

                selectedAppointment = value;

            }
        }

        public const string ApptNotesPropertyName = "ApptNotes";
        private string apptNotes = string.Empty;
        public string ApptNotes
        {
            get
            {
                return apptNotes;
            }
            set
            {
                SetProperty<string>(ref apptNotes, value, ApptNotesPropertyName);
            }

        }

        private Xamarin.Forms.Command notesSaveCommand;  // the cached block


        public const string SaveNotesCommandPropertyName = "NotesSaveCommand";
        public Xamarin.Forms.Command NotesSaveCommand
        {
            //  This is a composite command consisting of 2 steps:  1) Lock Appointment 2) If sucessful then save.
            //  The Lock method returns the appointment. We don't know if the appointment has changed since the 
            //  display though.  We will compare OriginalAppointment and the note with the locked appointment. If Appointment and note are
            //  the same save the note, and set the current selected appointment.  If the appointments are different,
            //  set the Selected and unlock the appointment.  This will refresh the screen to reflect changes
            //  to appointment while we were intially looking at the appointment.
            get
            {
                // The command is built on first access and the same instance is returned
                // afterwards.
                return notesSaveCommand ??
                        (notesSaveCommand = new Xamarin.Forms.Command(ExecuteNotesSaveCommand()));
            }
        }

        /// <summary>
        /// Returns the save routine as an async lambda, so the Command fires it without awaiting;
        /// IsViewModelBusy is the only guard against a second tap starting an overlapping save.
        /// </summary>
        System.Action ExecuteNotesSaveCommand()
        {
            return async () =>
            {

                if (IsViewModelBusy) return;

                //Make sure an appointment exists, the user may be logged out.
                if (SelectedAppointment == null)
                {
                    // No appointment means there is nothing to save, so the callback is invoked
                    // with null and no server call is made.
                    if (returnCallback != null) returnCallback(SelectedAppointment);
                    return;
                }


                // Version gates, for example Medisoft on Windows with major version 24, or Lytec
                // SQL with major version 2020, stop here with an upgrade message.
                if (HomePageViewModel.Field_System == SystemEnum.MedisoftWindows && HomePageViewModel.Field_CoreVersion.Major < 25)
                {
                    await MessageBoxAsync("Upgrade Required", "Save Note is only available in Medisoft version 25 or higher.", "OK");
                    return;
                }

                if (HomePageViewModel.Field_System == SystemEnum.LytecWindowsSQL && HomePageViewModel.Field_CoreVersion.Major < 2021)
                {
                    await MessageBoxAsync("Upgrade Required", "Save Note is only available in Lytec version 2021 or higher.", "OK");
                    return;
                }

                if (SelectedAppointment.IsRepeating)
                {
                    await MessageBoxAsync("Unable to Save Changes", "Repeat Appointments cannot be modified from mobile.", "OK");
                    return;
                }

                // An unchanged note is rejected before any lock is taken on the server.
                if (ApptNotes == OriginalNote)
                {
                    await MessageBoxAsync("Unable to Save Changes", "No changes detected.", "OK");
                    return;
                }

                // From here on every exit path clears the busy flag again; otherwise the check at
                // the top would ignore all later taps.
                IsViewModelBusy = true;

                //Lock the appointment.
                await XFApp.PostContinuationAsync();
                string ApptId = SelectedAppointment.Id.ToString();
                // The lock returns the appointment as currently stored on the server in Item1;
                // Item2 is not used here.
                DataServiceResult<Tuple<AppointmentInfo, string>> ds = await XFApp.dsProvider.LockAppointmentAsync(ApptId);
                if (ds.IsError)
                {
                    // "LOCKED" and "REPEATING" get specific messages; any other code is shown
                    // together with the raw error code and error message.
                    if (ds.ErrorCode == "LOCKED")
                    {
                        AlertExceptionMessage = "Appointment is currently locked by another user.  Try Again.";
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        IsViewModelBusy = false;
                        return;
                    }

                    if (ds.ErrorCode == "REPEATING")
                    {
                        AlertExceptionMessage = "Repeat Appointments cannot be modified from mobile.";
                        MessagingCenter.Send(this, "DisplayExceptionAlert");
                        IsViewModelBusy = false;
                        return;
                    }

                    AlertExceptionMessage = "Unable to Lock Appointment in order to save.\r\n\r\n Error Code: " + ds.ErrorCode + "\r\n Error Message: " + ds.ErrorMsg;
                    MessagingCenter.Send(this, "DisplayExceptionAlert");
                    IsViewModelBusy = false;
                    return;
                }

                Tuple<AppointmentInfo, string> dsAppt = ds.Object;
                if (dsAppt.Item1 != null)
                {
                    AppointmentInfo ai = dsAppt.Item1;
                    string note = await GetNoteForAppointment(ai);
                    // The locked copy matches the baseline only if both the appointment and its
                    // server note are unchanged since selection.
                    if (ai == OriginalAppointment && note == OriginalNote) //an unmodified appointment
                    {

                        //Fix the AppointmentReason
                        DataServiceResult<AppointmentReason[]> ar = await XFApp.dsProvider.GetAppointmentReasonsAsync();
                        // A missing reason list becomes an empty collection, so the reason lookup
                        // below is skipped.
                        var reasonList = new System.Collections.ObjectModel.ObservableCollection<AppointmentReason>(ar.Object ?? new AppointmentReason[0]);
                        if (reasonList.Count > 0 && SelectedAppointment.Reason != "")
                        {
                            // SelectedAppointment.Reason holds a description; if a reason with
                            // that Description exists, its Code is put on the appointment being
                            // saved, otherwise the reason is left as locked.
                            AppointmentReason containedReason = reasonList.Where(x => x.Description == SelectedAppointment.Reason).FirstOrDefault();
                            if (containedReason != null) ai.Reason = containedReason.Code;
                        }

                        // A null note is sent as an empty string.
                        DataServiceResult<int> ds2 = await XFApp.dsProvider.UpdateAppointmentAsync(ai, ApptNotes ?? "");
                        if (ds2.IsOK)
                        {
                            // Moving the baseline to the saved text means saving the same text
                            // again reports "No changes detected".
                            OriginalNote = ApptNotes;
                            if (returnCallback != null) returnCallback(SelectedAppointment);
                            IsViewModelBusy = false;
                        }
                        else
                        {
                            AlertExceptionMessage = "Error saving appointment\r\n\r\n Error Code: " + ds2.ErrorCode + "\r\n Error Message: " + ds2.ErrorMsg;
                            MessagingCenter.Send(this, "DisplayExceptionAlert");
                            IsViewModelBusy = false;
                            return;
                        }


                    }
                    else //Appointment was modified, unlock and reload new appointment
                    {
                        // The server copy wins: it becomes the selection and the new baseline, the
                        // lock is released, and the editor's text is replaced by the server note,
                        // so the user's edit is discarded.
                        SelectedAppointment = ai;
                        OriginalAppointment = SelectedAppointment.Clone();

                        //Unlock
                        var unlockSuccess = await UnlockAppointment();
                        ApptNotes = await GetNoteForAppointment(SelectedAppointment);
                        OriginalNote = ApptNotes;

                        if (SelectedAppointment.IsRepeating)
                        {
                            await MessageBoxAsync("Unable to Save Changes", "Repeat Appointments cannot be modified from mobile.", "OK");
                        }
                        else
                        {
                            await MessageBoxAsync("Unable to Save Changes", "Appointment changed between retrieve and update.\r\n\r\n Appointment has been reloaded.\r\n Please re-apply your changes.", "OK");
                        }

                        IsViewModelBusy = false;

                    }
                    IsViewModelBusy = false;
                }
                else
                {
                    // With no appointment returned by the lock, the lock is released and the save
                    // ends without a message.
                    await UnlockAppointment();
                    IsViewModelBusy = false;
                }

            };




        }

        /// <summary>
        /// Looks up the detail by SelectedAppointment's Id. On error it still posts an alert and
        /// continues, and it returns an empty string when no detail object comes back.
        /// </summary>
        async Task<string> GetNoteForAppointment(AppointmentInfo ai)
        {
            string tempNote = string.Empty;

            DataServiceResult<AppointmentDetail> result = await XFApp.dsProvider.GetAppointmentDetailAsync(SelectedAppointment.Id);
            if (result.IsError)
            {
                AlertExceptionMessage = result.ErrorMsg;
                MessagingCenter.Send(this, "DisplayExceptionAlert");
            }

            AppointmentDetail ad = result.Object;
            if (ad != null)
            {
                tempNote = ad.ApptNote;
            }

            return tempNote;


        }

        /// <summary>
        /// Returns false after posting an alert and clearing the busy flag, and true otherwise;
        /// neither caller in this class acts on the result.
        /// </summary>
        async Task<bool> UnlockAppointment()
        {
            //Unlock the appointment if the appointment changed via save
            string ApptId = SelectedAppointment.Id.ToString();
            DataServiceResult<string> ds = await XFApp.dsProvider.UnlockAppointmentAsync(ApptId);
            if (ds.IsError)
            {
                AlertExceptionMessage = "Error unlocking appointment\r\n\r\n Error Code: " + ds.ErrorCode + "\r\n Error Message: " + ds.ErrorMsg;
                MessagingCenter.Send<BaseViewModel>(this, "DisplayExceptionAlert");
                IsViewModelBusy = false;
                return false;
            }

            return true;

        }

        private Xamarin.Forms.Command cancelSaveNotesCommand;  // the cached block


        public const string CancelSaveNotesCommandPropertyName = "CancelSaveNotesCommand";
        public Xamarin.Forms.Command CancelSaveNotesCommand
        {
            get
            {
                return cancelSaveNotesCommand ??
                        (cancelSaveNotesCommand = new Xamarin.Forms.Command(ExecuteCancelSaveNotesCommand()));
            }
        }

        System.Action ExecuteCancelSaveNotesCommand()
        {
            // Restores the baseline note and hands null to the callback, whereas a successful save
            // hands over SelectedAppointment.
            return () =>
            {
                ApptNotes = OriginalNote;
                returnCallback?.Invoke(null);
            };
        }





        private Xamarin.Forms.Command ignoreGestureCommand;  // the cached block


        public const string IgnoreGestureCommandPropertyName = "IgnoreGestureCommand";
        public Xamarin.Forms.Command IgnoreGestureCommand
        {
            get
            {
                return ignoreGestureCommand ??
                        (ignoreGestureCommand = new Xamarin.Forms.Command(ExecuteIgnoreGestureCommand()));
            }
        }

        System.Action ExecuteIgnoreGestureCommand()
        {
            // Does nothing when executed; binding it gives a gesture a command with no effect.
            return () =>
            {
            };
        }

        /// <summary>
        /// Creates no callback and no subscription, so an instance built this way never receives a
        /// selected appointment by message.
        /// </summary>
        public EditNotesViewModel() { }

        public EditNotesViewModel(Action<AppointmentInfo> callback)
        {
            this.returnCallback = callback;

            // Only AppointmentControlViewModel and HomePageViewModel senders supply an
            // appointment; messages from other view models leave the state unchanged.
            MessagingCenter.Subscribe<BaseViewModel>(this, "SelectedAppointmentChanged", async (o) => {
                AppointmentInfo ai = null;

                if (o is AppointmentControlViewModel) ai = ((AppointmentControlViewModel)o).SelectedAppointment;
                else if (o is HomePageViewModel) ai = ((HomePageViewModel)o).SelectedAppointment;

                if (ai != null)
                {
                    this.SelectedAppointment = ai;
                    OriginalAppointment = SelectedAppointment.Clone();
                    // The note is fetched after SelectedAppointment is set, because the lookup
                    // reads SelectedAppointment's Id.
                    ApptNotes = await GetNoteForAppointment(SelectedAppointment);
                    OriginalNote = ApptNotes;
                }

            });

        }


    }
}
