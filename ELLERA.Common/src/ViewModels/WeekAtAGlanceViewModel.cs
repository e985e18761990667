/*
 * Builds a seven-column weekly grid of appointments for one provider or one resource, with each
 * week starting on Sunday. The constructor subscribes to MessagingCenter messages: selection
 * changes sent by an AppointmentControlViewModel clear the local selection and remember that
 * sender, and a "RetrieveWeekAtAGlance" message from HomePageViewModel copies the focused provider
 * or resource and the date from it, then starts a load. Loading fetches the week's appointments
 * into Models and then folds them into ThisWeeksAppointments rows keyed by time of day, with at
 * most one appointment per weekday column in each row. Column headers and the month caption derive
 * from startDateTimeOfWeek, which is recomputed only when CurrentMonth is read. Closing the view
 * or picking an appointment reports back through the callback given to the constructor.
 */
using System;
using ELLERA.Common.Models;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using ELLERA.Common.Services;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Models, IsViewModelBusy, AlertExceptionMessage, SetProperty and OnPropertyChanged are
    /// inherited from the base class; Models holds the raw appointments of the displayed week.
    /// </summary>
    public class WeekAtAGlanceViewModel : BaseViewModel<AppointmentInfo>
    {
        /// <summary>
        /// Set only by the callback constructor. Every call in this class passes null, so the
        /// receiver learns only that the view is finished; a chosen appointment travels through
        /// myACVM instead.
        /// </summary>
        Action<AppointmentInfo> returnCallback;
        /// <summary>
        /// The last AppointmentControlViewModel that sent a selection message. It stays null until
        /// one arrives, and a retrieve request made before then only shows the error.
        /// </summary>
        AppointmentControlViewModel myACVM;
        public const string ThisWeeksAppointmentsPropertyName = "ThisWeeksAppointments";
        /// <summary>
        /// Grid rows; each WeekAtAGlanceInfo is one time slot with up to seven day cells.
        /// </summary>
        private ObservableCollection<WeekAtAGlanceInfo> thisWeeksAppointments = new ObservableCollection<WeekAtAGlanceInfo>();
        private AppointmentInfo selectedAppointment;
        public const string SelectedProvidersPropertyName = "SelectedProviders";
        public const string SelectedResourcesPropertyName = "SelectedResources";
        public const string SelectedPopupIndexPropertyName = "SelectedPopupIndex";
        public const string SelectedDatePropertyName = "SelectedDate";
        public const string CurrentMonthPropertyName = "CurrentMonth";
        public const string Day1ColumnHeaderPropertyName = "Day1ColumnHeader";
        public const string Day2ColumnHeaderPropertyName = "Day2ColumnHeader";
        public const string Day3ColumnHeaderPropertyName = "Day3ColumnHeader";
        public const string Day4ColumnHeaderPropertyName = "Day4ColumnHeader";
        public const string Day5ColumnHeaderPropertyName = "Day5ColumnHeader";
        public const string Day6ColumnHeaderPropertyName = "Day6ColumnHeader";
        public const string Day7ColumnHeaderPropertyName = "Day7ColumnHeader";
        public const string IgnoreGestureCommandPropertyName = "IgnoreGestureCommand";
        public const string DoneWAAGCommandPropertyName = "DoneWAAGCommand";
        public const string AppointmentSelectedCommandPropertyName = "AppointmentSelectedCommand";
        public const string LeftDateSelectedCommandPropertyName = "LeftDateSelectedCommand";
        public const string RightDateSelectedCommandPropertyName = "RightDateSelectedCommand";
        private ObservableCollection<ProviderInfo> selectedProviders = new ObservableCollection<ProviderInfo>();
        private ObservableCollection<ResourceInfo> selectedResources = new ObservableCollection<ResourceInfo>();
        /// <summary>
        /// -1 means no provider or resource index has been taken over yet.
        /// </summary>
        private int selectedPopupIndex = -1;
        /// <summary>
        /// Any day inside the displayed week; the week's Sunday is derived from it.
        /// </summary>
        private DateTime selectedDate = DateTime.Today;
        /// <summary>
        /// Sunday of the displayed week, read by every day header. Only CalculateMonthName updates
        /// it, so the headers match SelectedDate only after CurrentMonth has been read; until then
        /// it holds today's date, which need not be a Sunday.
        /// </summary>
        private DateTime startDateTimeOfWeek = DateTime.Today;

        private bool useLongDayNames = true;
        /// <summary>
        /// Subscribes to nothing and leaves returnCallback null, so the retrieve flow and the Done
        /// command depend on the other constructor.
        /// </summary>
        public WeekAtAGlanceViewModel()
        {
        }

        /// <summary>
        /// Subscriptions use this instance as the subscriber, so the handlers run for as long as
        /// MessagingCenter keeps them registered.
        /// </summary>
        public WeekAtAGlanceViewModel(Action<AppointmentInfo> callback)
        {
            returnCallback = callback;
            // Any change of the provider list makes the local copy stale, so it is emptied and the
            // sender is kept for the next retrieve request.
            MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "SelectedProvidersChanged", (o1) =>
            {
                SelectedProviders.Clear();
                myACVM = o1;
            });
            MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "SelectedResourcesChanged", (o2) =>
            {
                SelectedResources.Clear();
                myACVM = o2;
            });
            // A change of focus index can point at either list, so both local copies are emptied.
            MessagingCenter.Subscribe<AppointmentControlViewModel>(this, "SelectedProviderResourceIndexChanged", (o3) =>
            {
                SelectedProviders.Clear();
                SelectedResources.Clear();
                myACVM = o3;
            });
            MessagingCenter.Subscribe<HomePageViewModel>(this, "RetrieveWeekAtAGlance", (o4) =>
            {
                // Without a known control view model there is nothing to read a provider, resource
                // or date from.
                if (myACVM == null)
                {
                    DisplayError();
                    returnCallback(null);
                    return;
                }

                // A week needs at least one provider or resource selected and a focus index of
                // zero or more. For example, two providers selected with index -1 still ends here
                // with the error and a null callback.
                if ((myACVM != null && myACVM.SelectedProviders.Count == 0 && myACVM.SelectedResources.Count == 0) || myACVM.SelectedPopupIndex < 0)
                {
                    DisplayError();
                    returnCallback(null);
                    return;
                }

                SelectedPopupIndex = myACVM.SelectedPopupIndex;
                SelectedProviders.Clear();
                SelectedResources.Clear();
                // The index is applied to the list that matches the logged-in system, so with
                // index 2 on a provider system the third entry of myACVM.SelectedProviders becomes
                // the only selected provider.
                if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Provider)
                {
                    SelectedProviders.Add(myACVM.SelectedProviders[SelectedPopupIndex]);
                }
                else
                {
                    SelectedResources.Add(myACVM.SelectedResources[SelectedPopupIndex]);
                }

                // A previous pick is dropped so it does not carry into the newly loaded week.
                SelectedAppointment = null;
                // The date has to be set before loading, because the load derives the week range
                // from SelectedDate.
                SelectedDate = myACVM.SelectedDate;
                LoadAppointmentsIntoModel();
                // The load runs on without being awaited, so this notification may fire before the
                // data arrives; a view reading CurrentMonth in response also refreshes
                // startDateTimeOfWeek and the day headers.
                OnPropertyChanged(CurrentMonthPropertyName);
            });
        }

        /// <summary>
        /// The wording follows the logged-in system, and the text travels to the view through
        /// AlertExceptionMessage together with the DisplayExceptionAlert message.
        /// </summary>
        private void DisplayError()
        {
            string displayText = "Resource";
            if (HomePageViewModel.LoggedInUserContext.System == SystemEnum.Provider)
            {
                displayText = "Provider";
            }

            AlertExceptionMessage = "You must have a single " + displayText + " in focus to view week at a glance.";
            MessagingCenter.Send(this, "DisplayExceptionAlert");
        }
        /// <summary>
        /// Fetches one week for the selected providers and resources and rebuilds the grid. As an
        /// async void method its callers continue at the first await, and IsViewModelBusy spans the
        /// whole fetch and rebuild.
        /// </summary>
        private async void LoadAppointmentsIntoModel()
        {
            IsViewModelBusy = true;
            Models.Clear();
            OnPropertyChanged("Models");

            // The range runs from Sunday 00:00:00 to Saturday 23:59:59. For SelectedDate Wednesday
            // the 10th, the start is Sunday the 7th and the end is Saturday the 13th at 23:59:59.
            // Kind is set to Unspecified on both ends so neither is marked as local or UTC time.
            DateTime dateTimeStart = DateTime.SpecifyKind(GetFirstDateOfWeek(SelectedDate.Date), DateTimeKind.Unspecified);
            DateTime dateTimeEnd = DateTime.SpecifyKind(dateTimeStart.Date.AddDays(7).AddSeconds(-1), DateTimeKind.Unspecified);

            // Providers are identified by UserId and resources by Id. After a retrieve request
            // only one of the two lists holds an entry, and the week-paging commands reuse those
            // lists unchanged.
            DataServiceResult<AppointmentInfo[]> finalResult = await XFApp.dsProvider.GetAppointmentsAsync(SelectedProviders.Select(prov => prov.UserId), SelectedResources.Select(res => res.Id), dateTimeStart, dateTimeEnd);

            // A failure is reported through the same DisplayExceptionAlert message that
            // DisplayError uses.
            if (finalResult.IsError)
            {
                AlertExceptionMessage = finalResult.ErrorMsg;
                MessagingCenter.Send(this, "DisplayExceptionAlert");
            }

            var myNewItems = finalResult.Object;
            foreach (var myModel in myNewItems)
            {
                Models.Add(myModel);
            }

            // The grid is built from Models before the busy flag clears, so the view sees the new
            // rows once the load is marked finished.
            LoadAppointmentsIntoView();
            IsViewModelBusy = false;
            OnPropertyChanged("Models");
        }

        /// <summary>
        /// Rebuilds the grid from Models, sorts the rows by time of day and marks each row that
        /// shares its time with the row above, so the view can tell a follow-on row from the first
        /// row of its slot.
        /// </summary>
        private void LoadAppointmentsIntoView()
        {
            ThisWeeksAppointments.Clear();
            foreach (var appt in Models)
            {
                AddAnAppointment(appt);
            }

            // Enumerable.OrderBy is a stable sort, so rows with the same time keep the order in
            // which AddAnAppointment created them.
            var orderedThisWeeksAppointments = ThisWeeksAppointments.Select(wagItem => wagItem).OrderBy(one => one.StartDateTime.TimeOfDay).ToList();
            // The collection is emptied and refilled in sorted order instead of being reordered in
            // place.
            ThisWeeksAppointments.Clear();

            if (orderedThisWeeksAppointments.Count > 0)
            {
                // The first row never has a predecessor, so it always starts a new time slot.
                orderedThisWeeksAppointments[0].IsPreviousApptTimeTheSame = false;
            }

            // With row times 9:00, 9:00 and 9:30, the flags come out as false, true and false.
            for (int j = 1; j < orderedThisWeeksAppointments.Count; j++)
            {
                if (orderedThisWeeksAppointments[j].StartDateTime.TimeOfDay == orderedThisWeeksAppointments[j - 1].StartDateTime.TimeOfDay)
                {
                    orderedThisWeeksAppointments[j].IsPreviousApptTimeTheSame = true;
                }
                else
                {
                    orderedThisWeeksAppointments[j].IsPreviousApptTimeTheSame = false;
                }
            }

            orderedThisWeeksAppointments.ForEach(appt1 =>
            {
                ThisWeeksAppointments.Add(appt1);
            });
        }

        /// <summary>
        /// Steps back to the Sunday on or before the date; each case subtracts the weekday's
        /// distance from Sunday, so Thursday the 11th gives Sunday the 7th. The time of day passes
        /// through unchanged, which is why callers pass a .Date value. Every DayOfWeek value
        /// already has its own case, so the default only keeps the date.
        /// </summary>
        private DateTime GetFirstDateOfWeek(DateTime myDate)
        {
            DateTime returnDate;
            switch (myDate.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    returnDate = myDate;
                    break;
                case DayOfWeek.Monday:
                    returnDate = myDate.AddDays(-1);
                    break;
                case DayOfWeek.Tuesday:
                    returnDate = myDate.AddDays(-2);
                    break;
                case DayOfWeek.Wednesday:
                    returnDate = myDate.AddDays(-3);
                    break;
                case DayOfWeek.Thursday:
                    returnDate = myDate.AddDays(-4);
                    break;
                case DayOfWeek.Friday:
                    returnDate = myDate.AddDays(-5);
                    break;
                case DayOfWeek.Saturday:
                    returnDate = myDate.AddDays(-6);
                    break;
                default:
                    returnDate = myDate;
                    break;
            }

            return returnDate;
        }

        /// <summary>
        /// Places one appointment into the grid. Its weekday chooses the column (Sunday is Day1
        /// through Saturday Day7) and its hour and minute choose the row. It goes into the first
        /// existing row at that time whose column is still free, or into a new row if none is. For
        /// example, two Monday 9:00 appointments and then a Tuesday 9:00 one: the first creates row
        /// A in Day2, the second finds A's Day2 taken and creates row B, and the third lands in A's
        /// empty Day3.
        /// </summary>
        private void AddAnAppointment(AppointmentInfo appt)
        {
            // Rows match on hour and minute only, so seconds are ignored: appointments at 9:00:00
            // and 9:00:30 share a slot. Rows carry no date, so the same time on different days
            // meets in the same row.
            var weeksAppointmentsWithSameTime = ThisWeeksAppointments.Where(wagItem => (wagItem.StartDateTime.Hour == appt.StartDateTime.Hour) && (wagItem.StartDateTime.Minute == appt.StartDateTime.Minute)).ToList();
            if (weeksAppointmentsWithSameTime.Count == 0)
            {
                switch (appt.StartDateTime.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        // Rows are stamped on DateTime.MinValue's date with zero seconds, so their
                        // StartDateTime stands for a time of day only and sorts purely by time.
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay1 = appt.Id,
                            NameDay1 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Monday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay2 = appt.Id,
                            NameDay2 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Tuesday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay3 = appt.Id,
                            NameDay3 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Wednesday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay4 = appt.Id,
                            NameDay4 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Thursday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay5 = appt.Id,
                            NameDay5 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Friday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay6 = appt.Id,
                            NameDay6 = appt.PatientName
                        });
                        break;
                    case DayOfWeek.Saturday:
                        ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                        {
                            StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                            IdDay7 = appt.Id,
                            NameDay7 = appt.PatientName
                        });
                        break;
                    default:
                        break;
                }
            }
            else
            {
                bool isSuccess = false;
                foreach (var weeksAppt in weeksAppointmentsWithSameTime)
                {
                    switch (appt.StartDateTime.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            // A column counts as free when its name is null or empty, whatever its
                            // Id holds.
                            if (String.IsNullOrEmpty(weeksAppt.NameDay1))
                            {
                                weeksAppt.NameDay1 = appt.PatientName;
                                weeksAppt.IdDay1 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Monday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay2))
                            {
                                weeksAppt.NameDay2 = appt.PatientName;
                                weeksAppt.IdDay2 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Tuesday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay3))
                            {
                                weeksAppt.NameDay3 = appt.PatientName;
                                weeksAppt.IdDay3 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Wednesday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay4))
                            {
                                weeksAppt.NameDay4 = appt.PatientName;
                                weeksAppt.IdDay4 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Thursday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay5))
                            {
                                weeksAppt.NameDay5 = appt.PatientName;
                                weeksAppt.IdDay5 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Friday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay6))
                            {
                                weeksAppt.NameDay6 = appt.PatientName;
                                weeksAppt.IdDay6 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        case DayOfWeek.Saturday:
                            if (String.IsNullOrEmpty(weeksAppt.NameDay7))
                            {
                                weeksAppt.NameDay7 = appt.PatientName;
                                weeksAppt.IdDay7 = appt.Id;
                                isSuccess = true;
                            }
                            break;
                        default:
                            break;
                    }

                    // Stops at the first row that took the appointment, so each appointment fills
                    // exactly one cell.
                    if (isSuccess)
                    {
                        break;
                    }
                }

                // Every row at this time already has this weekday filled, so the appointment opens
                // an extra row for the same slot.
                if (!isSuccess)
                {
                    switch (appt.StartDateTime.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay1 = appt.Id,
                                NameDay1 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Monday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay2 = appt.Id,
                                NameDay2 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Tuesday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay3 = appt.Id,
                                NameDay3 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Wednesday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay4 = appt.Id,
                                NameDay4 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Thursday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay5 = appt.Id,
                                NameDay5 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Friday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay6 = appt.Id,
                                NameDay6 = appt.PatientName
                            });
                            break;
                        case DayOfWeek.Saturday:
                            ThisWeeksAppointments.Add(new WeekAtAGlanceInfo
                            {
                                StartDateTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, appt.StartDateTime.Hour, appt.StartDateTime.Minute, 0),
                                IdDay7 = appt.Id,
                                NameDay7 = appt.PatientName
                            });
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The loaders change this collection in place, so the view relies on ObservableCollection
        /// change events; the setter notifies only when the whole collection is replaced.
        /// </summary>
        public ObservableCollection<WeekAtAGlanceInfo> ThisWeeksAppointments
        {
            get
            {
                return thisWeeksAppointments;
            }
            set
            {
                SetProperty(ref thisWeeksAppointments, value, ThisWeeksAppointmentsPropertyName);
            }
        }

        /// <summary>
        /// Assigning this raises no change notification.
        /// </summary>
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

        public ObservableCollection<ProviderInfo> SelectedProviders
        {
            get
            {
                return selectedProviders;
            }

            set
            {
                SetProperty(ref selectedProviders, value, SelectedProvidersPropertyName);
            }
        }

        public ObservableCollection<ResourceInfo> SelectedResources
        {
            get
            {
                return selectedResources;
            }

            set
            {
                SetProperty(ref selectedResources, value, SelectedResourcesPropertyName);
            }
        }

        /// <summary>
        /// Index into myACVM's provider or resource list, as chosen in the retrieve handler.
        /// </summary>
        public int SelectedPopupIndex
        {
            get
            {
                return selectedPopupIndex;
            }

            set
            {
                SetProperty(ref selectedPopupIndex, value, SelectedPopupIndexPropertyName);
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }

            set
            {
                SetProperty(ref selectedDate, value, SelectedDatePropertyName);
            }
        }

        /// <summary>
        /// Reading this has side effects: CalculateMonthName moves startDateTimeOfWeek to
        /// SelectedDate's week and raises change notifications for all seven headers.
        /// </summary>
        public string CurrentMonth
        {
            get
            {
                return CalculateMonthName(SelectedDate);
            }
        }


        /// <summary>
        /// Names the month or months that the week touches, using month names from the current
        /// culture. A week from Sunday the 28th of January to Saturday the 3rd of February gives
        /// "January - February", and a week wholly inside March gives "March". The year is not
        /// shown, so a week that spans the turn of the year reads "December - January".
        /// </summary>
        private string CalculateMonthName(DateTime dt)
        {
            startDateTimeOfWeek = GetFirstDateOfWeek(dt.Date);

            // Headers are notified before the month text is returned, so the view re-reads them
            // against the freshly set Sunday.
            OnPropertyChanged(Day1ColumnHeaderPropertyName);
            OnPropertyChanged(Day2ColumnHeaderPropertyName);
            OnPropertyChanged(Day3ColumnHeaderPropertyName);
            OnPropertyChanged(Day4ColumnHeaderPropertyName);
            OnPropertyChanged(Day5ColumnHeaderPropertyName);
            OnPropertyChanged(Day6ColumnHeaderPropertyName);
            OnPropertyChanged(Day7ColumnHeaderPropertyName);

            DateTime endDateTimeOfWeek = startDateTimeOfWeek.AddDays(7).AddSeconds(-1);
            if (startDateTimeOfWeek.Month == endDateTimeOfWeek.Month)
            {
                return startDateTimeOfWeek.ToString("MMMM");
            }
            else
            {
                return startDateTimeOfWeek.ToString("MMMM") + " - " + endDateTimeOfWeek.ToString("MMMM");
            }
            
        }

        /// <summary>
        /// The seven headers are notified only when the value actually changes, because the short
        /// or long form is chosen inside each header getter.
        /// </summary>
        public bool UseLongDayNames
        {
            get
            {
                return useLongDayNames;
            }
            set
            {
                if (useLongDayNames != value)
                {
                    useLongDayNames = value;
                    OnPropertyChanged(Day1ColumnHeaderPropertyName);
                    OnPropertyChanged(Day2ColumnHeaderPropertyName);
                    OnPropertyChanged(Day3ColumnHeaderPropertyName);
                    OnPropertyChanged(Day4ColumnHeaderPropertyName);
                    OnPropertyChanged(Day5ColumnHeaderPropertyName);
                    OnPropertyChanged(Day6ColumnHeaderPropertyName);
                    OnPropertyChanged(Day7ColumnHeaderPropertyName);
                }
            }
        }

        /// <summary>
        /// The day number is taken from startDateTimeOfWeek, giving for example "Sunday 7" or "Sun
        /// 7".
        /// </summary>
        public string Day1ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Sunday " + startDateTimeOfWeek.Day.ToString();
                }
                else
                {
                    return "Sun " + startDateTimeOfWeek.Day.ToString();
                }
            }
        }
        /// <summary>
        /// Each later header adds its offset in days to the Sunday, so the numbers roll over month
        /// ends: if Sunday is the 30th of a 31-day month, this header shows 31 and the Tuesday
        /// header shows 1.
        /// </summary>
        public string Day2ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Monday " + startDateTimeOfWeek.AddDays(1).Day.ToString();
                }
                else
                {
                    return "Mon " + startDateTimeOfWeek.AddDays(1).Day.ToString();
                }
            }
        }
        public string Day3ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Tuesday " + startDateTimeOfWeek.AddDays(2).Day.ToString();
                }
                else
                {
                    return "Tue " + startDateTimeOfWeek.AddDays(2).Day.ToString();
                }
            }
        }
        public string Day4ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Wednesday " + startDateTimeOfWeek.AddDays(3).Day.ToString();
                }
                else
                {
                    return "Wed " + startDateTimeOfWeek.AddDays(3).Day.ToString();
                }
            }
        }
        public string Day5ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Thursday " + startDateTimeOfWeek.AddDays(4).Day.ToString();
                }
                else
                {
                    return "Thu " + startDateTimeOfWeek.AddDays(4).Day.ToString();
                }
            }
        }
        public string Day6ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Friday " + startDateTimeOfWeek.AddDays(5).Day.ToString();
                }
                else
                {
                    return "Fri " + startDateTimeOfWeek.AddDays(5).Day.ToString();
                }
            }
        }
        public string Day7ColumnHeader
        {
            get
            {
                if (UseLongDayNames)
                {
                    return "Saturday " + startDateTimeOfWeek.AddDays(6).Day.ToString();
                }
                else
                {
                    return "Sat " + startDateTimeOfWeek.AddDays(6).Day.ToString();
                }
            }
        }

        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings always
        /// receive the same instance.
        /// </summary>
        private Command ignoreGestureCommand;
        public Command IgnoreGestureCommand
        {
            get
            {
                return ignoreGestureCommand ??
                       (ignoreGestureCommand = new Command(ExecuteIgnoreGestureCommand()));
            }
        }

        /// <summary>
        /// Returns an action that does nothing, so a gesture bound to this command is consumed with
        /// no effect.
        /// </summary>
        private Action ExecuteIgnoreGestureCommand()
        {
            return () =>
           {

           };
        }

        private Command doneWAAGCommand;
        public Command DoneWAAGCommand
        {
            get
            {
                return doneWAAGCommand ??
                       (doneWAAGCommand = new Command(ExecuteDoneWAAGCommand()));
            }
        }

        /// <summary>
        /// Closing hands null to the owner, the same signal used for errors and for a pick.
        /// </summary>
        private Action ExecuteDoneWAAGCommand()
        {
            return () =>
            {
                returnCallback(null);
            };
        }

        private Command appointmentSelectedCommand;
        public Command AppointmentSelectedCommand
        {
            get
            {
                return appointmentSelectedCommand ??
                       (appointmentSelectedCommand = new Command(ExecuteAppointmentSelectedCommand));
            }
        }

        /// <summary>
        /// The parameter has to be a boxed int; any other type, such as a string holding digits,
        /// becomes null through the as cast and the command does nothing. An Id that is missing
        /// from Models gives null through FirstOrDefault, and that null is still written to
        /// myACVM.SelectedAppointment before the callback runs.
        /// </summary>
        private void ExecuteAppointmentSelectedCommand(object apptId)
        {
            int? apptID = apptId as int?;
            if (apptID != null)
            {
                AppointmentInfo newSelectedAppt = Models.Where(appt => appt.Id == apptID).FirstOrDefault();
                myACVM.SelectedAppointment = newSelectedAppt;
                returnCallback(null);
            }
        }

        private Command leftDateSelectedCommand;
        public Command LeftDateSelectedCommand
        {
            get
            {
                return leftDateSelectedCommand ??
                       (leftDateSelectedCommand = new Command(ExecuteLeftDateSelectedCommand()));
            }
        }

        /// <summary>
        /// Moves back one week while keeping the weekday of SelectedDate, reloads, and notifies
        /// CurrentMonth so the caption and the headers follow the new week.
        /// </summary>
        private Action ExecuteLeftDateSelectedCommand()
        {
            return () =>
            {
                SelectedDate = SelectedDate.AddDays(-7);
                LoadAppointmentsIntoModel();
                OnPropertyChanged(CurrentMonthPropertyName);
            };
        }

        private Command rightDateSelectedCommand;
        public Command RightDateSelectedCommand
        {
            get
            {
                return rightDateSelectedCommand ??
                       (rightDateSelectedCommand = new Command(ExecuteRightDateSelectedCommand()));
            }
        }

        /// <summary>
        /// Moves forward one week the same way, keeping the weekday and reloading before
        /// CurrentMonth is notified.
        /// </summary>
        private Action ExecuteRightDateSelectedCommand()
        {
            return () =>
            {
                SelectedDate = SelectedDate.AddDays(7);
                LoadAppointmentsIntoModel();
                OnPropertyChanged(CurrentMonthPropertyName);
            };
        }
    }
}
