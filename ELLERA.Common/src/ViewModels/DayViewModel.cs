/*
 * Builds the list of appointments shown for one day, bracketed by AppointmentsLoading and
 * AppointmentsLoaded messages. LoadDayData takes appointments from the given view model's Models
 * and keeps those on ThisDate for the id in ThisProviderUserId. It sorts them by time, then
 * patient name, and flags entries whose start time repeats the previous one. When the caller is an
 * AppointmentSlotsPageViewModel, it also adds blank slots across the working hours and flags
 * entries overlapped by earlier appointments. ThisDayViewHeaderLabel shows the provider name, or
 * the long date when no name is set, and is refreshed when either changes.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Collections.Generic;
using ELLERA.Common.Services;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.ViewModels
{
    public class DayViewModel : BaseViewModel
    {
        #region Constructors

        public DayViewModel()
        {

        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// ThisProviderUserId should be set before the call, since filtering and slot ownership
        /// read it. Both messages are sent with this instance as sender on every path that
        /// completes, including when no appointments load or slots cannot be built.
        /// </summary>
        public void LoadDayData(BaseViewModel<AppointmentInfo> ViewModel, DateTime DaysDate)
        {
            MessagingCenter.Send(this, "AppointmentsLoading");

            // One system gets a white list background; otherwise the background keeps its current
            // value, initially the light grey from the field initializer.
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec) this.ListViewBackgroundColor = Color.White;

            // Cleared first so repeated calls for other dates or ids do not accumulate entries.
            ThisDaysAppointments.Clear();

            this.ThisDate = DaysDate;

            // The id "$@#" skips loading appointments entirely, leaving only slots if any. "$@$"
            // takes every appointment on the date without filtering by id.
            if (ThisProviderUserId != "$@#")
            {
                if (ThisProviderUserId == "$@$")
                {
                    // Dates are matched by DayOfYear only. Appointments at the same time of day
                    // are ordered by patient name.
                    List<AppointmentInfo> appointments = (ViewModel.Models.Where(appt => appt.StartDateTime.DayOfYear.Equals(ThisDate.DayOfYear)).OrderBy(one => one.StartDateTime.TimeOfDay).ThenBy(one => one.PatientName)).ToList();

                    if (appointments.Count > 0) appointments[0].IsPreviousApptTimeTheSame = false;

                    // Each entry is compared with the one before it. Example: 9:00 A, 9:00 B, 9:30
                    // C gives false, true, false, so only the second 9:00 entry is flagged.
                    for (int i = 1; i <= appointments.Count - 1; i++)
                    {
                        if (appointments[i].StartDateTime.TimeOfDay == appointments[i - 1].StartDateTime.TimeOfDay) appointments[i].IsPreviousApptTimeTheSame = true;
                        else appointments[i].IsPreviousApptTimeTheSame = false;
                    }

                    appointments.ForEach(appt1 => ThisDaysAppointments.Add(appt1));
                }
                else
                {
                    List<AppointmentInfo> appointments = new List<AppointmentInfo>();

                    // Appointments are matched to the id by ProviderCode for this system and by
                    // ResourceId for any other.
                    if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Medisoft)
                    {
                        appointments = (ViewModel.Models.Where(appt => appt.StartDateTime.DayOfYear.Equals(ThisDate.DayOfYear) && appt.ProviderCode == ThisProviderUserId).OrderBy(one => one.StartDateTime.TimeOfDay).ThenBy(one => one.PatientName)).ToList();
                    }
                    else
                    {
                        appointments = (ViewModel.Models.Where(appt => appt.StartDateTime.DayOfYear.Equals(ThisDate.DayOfYear) && appt.ResourceId == ThisProviderUserId).OrderBy(one => one.StartDateTime.TimeOfDay).ThenBy(one => one.PatientName)).ToList();
                    }

                    if (appointments.Count > 0) appointments[0].IsPreviousApptTimeTheSame = false;

                    for (int i = 1; i <= appointments.Count - 1; i++)
                    {
                        if (appointments[i].StartDateTime.TimeOfDay == appointments[i - 1].StartDateTime.TimeOfDay) appointments[i].IsPreviousApptTimeTheSame = true;
                        else appointments[i].IsPreviousApptTimeTheSame = false;
                    }

                    appointments.ForEach(appt1 => ThisDaysAppointments.Add(appt1));
                }
            }

            if (ViewModel is AppointmentSlotsPageViewModel)
            {
                int slotIterator = 30;
                TimeSpan tsStartTime;
                TimeSpan tsEndTime;

                // Slot length and hours come from SelectedResource on the first branch and from
                // SelectedProvider otherwise. The provider branch moves the end back by one slot
                // length, so with 8:00 to 17:00 and 30 minutes the last slot starts at 16:30. The
                // resource branch keeps the end as given.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec)
                {
                     slotIterator = ((AppointmentSlotsPageViewModel)ViewModel).SelectedResource.DefaultAppointmentLengthMinutes;
                    tsStartTime = ((AppointmentSlotsPageViewModel)ViewModel).SelectedResource.StartTime;
                    tsEndTime = ((AppointmentSlotsPageViewModel)ViewModel).SelectedResource.EndTime;
                }
                else
                {
                     slotIterator = ((AppointmentSlotsPageViewModel)ViewModel).SelectedProvider.DefaultAppointmentLengthMinutes;
                    tsStartTime = ((AppointmentSlotsPageViewModel)ViewModel).SelectedProvider.StartTime;
                    tsEndTime = ((AppointmentSlotsPageViewModel)ViewModel).SelectedProvider.EndTime.Subtract(new TimeSpan(0, slotIterator, 0));
                }

                List<AppointmentInfo> emptyAppts = new List<AppointmentInfo>();

                // Only the hours, minutes and seconds of each TimeSpan are used, placed on
                // ThisDate.
                DateTime startingTime = new DateTime(ThisDate.Year, ThisDate.Month, ThisDate.Day, tsStartTime.Hours, tsStartTime.Minutes, tsStartTime.Seconds);

                DateTime endingTime = new DateTime(ThisDate.Year, ThisDate.Month, ThisDate.Day, tsEndTime.Hours, tsEndTime.Minutes, tsEndTime.Seconds);

                // A length of zero or less would never move startingTime past endingTime. In that
                // case no slots are built, and an alert is raised through the caller's
                // AlertExceptionMessage and a DisplayExceptionAlert message.
                if (slotIterator > 0)
                {
                    while (startingTime <= endingTime)
                    {
                        // A blank slot is added only where no entry starts at exactly that time.
                        // An appointment at 9:15 does not suppress the 9:00 or 9:30 slots; overlap
                        // is marked further down.
                        if (ThisDaysAppointments.Where(appt => appt.StartDateTime == startingTime).FirstOrDefault() == null)
                        {
                            // Blank slots are white, owned by the current id under both
                            // ProviderCode and ResourceId, and marked as needing no eligibility
                            // check.
                            emptyAppts.Add(new AppointmentInfo()
                            {
                                StartDateTime = startingTime,
                                EndDateTime = startingTime.AddMinutes(slotIterator),
                                IsPreviousApptTimeTheSame = false,
                                AppointmentColor = new Models.AppointmentColor() { Blue = 255, Green = 255, Red = 255 },
                                AppointmentTextColor = new Models.AppointmentColor(),                               
                                ProviderCode = ThisProviderUserId,
                                ResourceId = ThisProviderUserId,
                                EligibilityStatus = EligibilityStatusEnum.NotRequired,
                            });
                        }

                        startingTime = startingTime.AddMinutes(slotIterator);
                    }

                    emptyAppts.ForEach(blank1 => ThisDaysAppointments.Add(blank1));

                    // The merged list is re-sorted so blank slots sit in time order among the
                    // appointments before the collection is rebuilt.
                    List<AppointmentInfo> allAppts = (ThisDaysAppointments.Where(appt => appt.StartDateTime.DayOfYear.Equals(ThisDate.DayOfYear)).OrderBy(one => one.StartDateTime.TimeOfDay).ThenBy(one => one.PatientName)).ToList();

                    ThisDaysAppointments.Clear();

                    // tsEndTime1 holds the latest end among real appointments in the current
                    // overlapping run. Any entry starting before it, the real appointment itself
                    // included, is flagged IsSlotInUse. An entry starting at or after it resets
                    // the run to zero. Example: a real 9:00 to 10:00 appointment, then slots at
                    // 9:30 and 10:00, leaves 9:00 and 9:30 in use and 10:00 free.
                    TimeSpan tsEndTime1 = new TimeSpan(0, 0, 0);

                    allAppts.ForEach(sappt =>
                    {
                        if (sappt.IsRealAppointment)
                        {
                            if (sappt.EndDateTime.TimeOfDay > tsEndTime1) tsEndTime1 = sappt.EndDateTime.TimeOfDay;
                        }

                        if (tsEndTime1 > sappt.StartDateTime.TimeOfDay) sappt.IsSlotInUse = true;
                        else tsEndTime1 = new TimeSpan(0, 0, 0);


                        ThisDaysAppointments.Add(sappt);
                    });
                }
                else
                {
                    ((AppointmentSlotsPageViewModel)ViewModel).AlertExceptionMessage = "Unable to add appointment slots for " + (HomePageViewModel.LoggedInUserContext.System==SystemEnum.Lytec?"Resource.":"Provider.") + "  Either no default appointment minutes or possibly connecting to an unsupported version of " + (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Lytec?"Lytec.":"Medisoft.");
                    MessagingCenter.Send((BaseViewModel)ViewModel, "DisplayExceptionAlert");
                }
            }

            MessagingCenter.Send(this, "AppointmentsLoaded");
        }

        #endregion Methods

        #region Properties
        public const string ListViewBackgroundColorPropertyName = "ListViewBackgroundColor";
        /// <summary>
        /// Starts light grey; LoadDayData may switch it to white.
        /// </summary>
        Color listViewBackgroundColor = Helpers.Color.LightGreyBackground.ToFormsColor();
        public Color ListViewBackgroundColor
        {
            get { return listViewBackgroundColor; }
            set { SetProperty(ref listViewBackgroundColor, value, DayViewModel.ListViewBackgroundColorPropertyName); }
        }

        public const string ThisDaysAppointmentsPropertyName = "ThisDaysAppointments";
        ObservableCollection<AppointmentInfo> thisDaysAppointments = new ObservableCollection<AppointmentInfo>();
        public ObservableCollection<AppointmentInfo> ThisDaysAppointments
        {
            get { return thisDaysAppointments; }
            set { SetProperty(ref thisDaysAppointments, value, DayViewModel.ThisDaysAppointmentsPropertyName); }
        }

        public const string ThisDatePropertyName = "ThisDate";
        private DateTime thisDate;
        public DateTime ThisDate
        {
            get { return thisDate; }
            set
            {
                SetProperty(ref thisDate, value, DayViewModel.ThisDatePropertyName);
                // The header label is built from ThisDate, so its change is raised as well.
                OnPropertyChanged(DayViewModel.ThisDayViewHeaderLabelPropertyName);
            }
        }

        public const string ThisDayViewHeaderLabelPropertyName = "ThisDayViewHeaderLabel";
        public string ThisDayViewHeaderLabel
        {
            get
            {
                // An empty provider name falls back to the long date string of ThisDate.
                if (ThisProviderName == string.Empty) return ThisDate.ToLongDateString();
                else return ThisProviderName;
            }
        }

        public const string ThisProviderUserIdPropertyName = "ThisProviderUserId";
        private string thisProviderUserId = string.Empty;
        public string ThisProviderUserId
        {
            get { return thisProviderUserId;}
            set { SetProperty(ref thisProviderUserId, value, DayViewModel.ThisProviderUserIdPropertyName); }
        }

        public const string ThisProviderNamePropertyName = "ThisProviderName";
        private string thisProviderName = string.Empty;
        public string ThisProviderName
        {
            get { return thisProviderName; }
            set 
            { 
                SetProperty(ref thisProviderName, value, DayViewModel.ThisProviderNamePropertyName); 
                OnPropertyChanged(DayViewModel.ThisDayViewHeaderLabelPropertyName);

            }
        }

        ObservableCollection<ProviderInfo> allProviders = new ObservableCollection<ProviderInfo>();
        private ObservableCollection<ProviderInfo> AllProviders
        {
            get { return allProviders; }
            set { allProviders = value; }
        }

        #endregion Properties
    }
}
