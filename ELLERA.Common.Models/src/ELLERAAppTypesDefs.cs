/*
 * Holds the scheduling models that views bind to and that are serialised as plain properties.
 * AppointmentInfo carries one booking and turns its raw times, patient and copay into display
 * strings on each read, so nothing derived is stored. It also defines value equality over its
 * fields and the identities of related objects. AppointmentReason, ResourceInfo, ProviderInfo and
 * PickerOption are selectable list items. Each raises PropertyChanged whenever IsSelected is set,
 * so a bound list can redraw the check state. PickerOption also builds sorted, numbered option
 * sets from plain strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ELLERA.Common.Models
{  
    /// <summary>
    /// One calendar entry. Most setters raise no change notification, so a bound view only learns
    /// of changes to IsSlotInUse, or of names a caller passes to OnPropertyChanged itself.
    /// </summary>
    public class AppointmentInfo : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string Reason { get; set; }
        public PatientInfo Patient { get; set; }

        public AppointmentColor AppointmentColor { get; set; }
        public AppointmentColor AppointmentTextColor { get; set; }
        public string AppointmentDescription { get; set; }
        public string AppointmentPhone { get; set; }
        public string ProviderCode { get; set; }
        public AppointmentStatusEnum AppointmentStatus { get; set; }
        /// <summary>
        /// Starts as None rather than the enum's zero value, so a freshly built or deserialised
        /// appointment with no eligibility data reads as None.
        /// </summary>
        public EligibilityStatusEnum EligibilityStatus { get; set; } = EligibilityStatusEnum.None;
        public bool ChargesSent { get; set; }
        public bool IntakeDone { get; set; }
        public string ResourceId { get; set; }
        public bool IsRepeating { get; set; }
        public decimal? CopayAmount { get; set; }
        public CaseInfo SelectedCase { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check makes raising safe when nothing is subscribed. Within this class only the
        /// IsSlotInUse setter calls it, but callers may raise other names.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }




        /// <summary>
        /// Custom format "h:mmt" gives the hour without padding and the first letter of the AM/PM
        /// designator, lowercased. For example, 9:05 AM becomes "9:05a".
        /// </summary>
        public string Start
        {
            get
            {
                DateTime date = this.StartDateTime;
                return this.StartDateTime.ToString("h:mmt").ToLower();
            }
        }
        /// <summary>
        /// Standard short-time format of the current culture, so unlike Start it keeps the full
        /// designator, for example "9:05 AM" under en-US.
        /// </summary>
        public string End
        {
            get
            {
                DateTime date = this.EndDateTime;
                return this.EndDateTime.ToString("t");
            }
        }
        public int Length
        {
            get
            {
                int returnValue = 0;
                DateTime date;
                date = this.StartDateTime;
                date = this.EndDateTime;

                // Minutes are rebuilt from the Hours and Minutes parts of the span. For example,
                // 9:00 to 10:45 gives 45 + 1 * 60 = 105.
                TimeSpan ts = this.EndDateTime.Subtract(StartDateTime);
                returnValue = ts.Minutes + ts.Hours * 60;

                return returnValue;
            }
        }
        public string Duration
        {
            get
            {
                DateTime date;
                date = this.StartDateTime;
                date = this.EndDateTime;

                TimeSpan ts = this.EndDateTime.Subtract(StartDateTime);
                String hours = ts.TotalHours >= 2 ? " h " : " h ";
                string dur = string.Empty;
                // Whole hours are taken by cutting the TotalHours text at the first '.'. For
                // example, 90 minutes gives TotalHours 1.5, so dur is "1".
                string totalHours = ts.TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (totalHours.IndexOf(".") > -1)
                {
                    dur = totalHours.Substring(0, totalHours.IndexOf("."));
                }
                else
                {
                    dur = totalHours;
                }
                // At an hour or more the result is hours plus minutes, with minutes dropped when
                // zero. For example, 1.5 h gives "1 h 30 m" and 2 h gives "2 h ". Under an hour
                // only minutes show, for example "45 m".
                return ts.TotalHours >= 1 ? dur + hours + (ts.Minutes > 0 ? ts.Minutes.ToString() + " m" : "") : ts.Minutes.ToString() + " m";
            }
        }
        /// <summary>
        /// Needs Patient to be set, because its names are read directly. FirstName and MI are
        /// joined with no space, after a time of day such as "09:30:00".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", this.StartDateTime.TimeOfDay.ToString(), this.Patient.FirstName + this.Patient.MI, this.Patient.LastName);
        }

        /// <summary>
        /// Format is "Last, FirstMI" with no space before the initial. When there is no patient,
        /// the appointment's free-text description stands in, so blocked or note slots still show a
        /// label.
        /// </summary>
        public string PatientName
        {
            get
            {
                if (this.Patient == null)
                {
                    return this.AppointmentDescription;
                }
                return Patient.LastName + ", " + Patient.FirstName + Patient.MI;
            }
        }

        /// <summary>
        /// Any exception inside the try, for example a null Patient, is swallowed and the method
        /// returns an empty string. Otherwise the result is a whole number followed by " YO".
        /// </summary>
        private string getPatientAge(PatientInfo Patient)
        {
            DateTime CurrentDate = DateTime.Today.Date;
            try
            {
                DateTime DateOfBirth = Patient.DOB;

                int Years;
                TimeSpan Span = CurrentDate.Subtract(DateOfBirth);
                Span = Span.Duration();
                Years = Span.Days % 365;
                Span = CurrentDate.AddDays(0 - Years).Subtract(DateOfBirth);
                Span = Span.Duration();
                int Months = Span.Days / 365;
                return Months.ToString() + " YO";
            }
            catch { }
            return "";
        }

        public string LongPatientName
        {
            get
            {
                if (this.Patient == null)
                {
                    return this.AppointmentDescription;
                }
                // The middle name is included only when it has text. An empty or null middle name
                // falls through to "First Last", so no double space appears.
                if (this.Patient.MiddleName != null && this.Patient.MiddleName.Length > 0)
                {
                    return Patient.FirstName + " " + (this.Patient.MiddleName != null ? this.Patient.MiddleName + " " : "") + Patient.LastName;
                }
                
                return Patient.FirstName + " " + Patient.LastName;
            }
        }

        /// <summary>
        /// There are three outcomes. Reason and copay give "Reason, $25.00", and a copay alone
        /// gives "$25.00". Otherwise Reason is returned as is, and string.Format turns a null
        /// Reason into an empty string.
        /// </summary>
        public string AppointmentLine2
        {
            get
            {
                if (this.Reason != null && this.Reason.Trim() != "")
                {
                    if (this.CopayAmount.HasValue)
                    {
                        return string.Format("{0}, ${1}", this.Reason, this.CopayAmount.Value.ToString("0.00"));
                    }
                }
                else
                {
                    if (this.CopayAmount.HasValue)
                    {
                        return string.Format("${0}", this.CopayAmount.Value.ToString("0.00"));
                    }
                }

                return string.Format("{0}", this.Reason);
                
            }
        }
        /// <summary>
        /// True whenever PatientName has non-blank text. That includes a slot with no patient but a
        /// non-blank AppointmentDescription, because PatientName falls back to it.
        /// </summary>
        public bool IsRealAppointment
        {
            get
            {
                bool returnValue = false;
                string patName = this.PatientName;
                if (patName != null && patName.Trim() != "")
                {
                    returnValue = true;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Backing field for IsSlotInUse. The property writes it and raises a notification on every
        /// set, even when the value is unchanged.
        /// </summary>
        private bool _isSlotInUse;

        public bool IsSlotInUse
        {
            get { return this._isSlotInUse; }
            set { this._isSlotInUse = value; this.OnPropertyChanged("IsSlotInUse"); }
        }

        /// <summary>
        /// Copies the persisted fields into a new instance. IsSlotInUse and
        /// IsPreviousApptTimeTheSame are not carried over, so they start false, and the clone
        /// starts with no PropertyChanged subscribers.
        /// </summary>
        public AppointmentInfo Clone()
        {
            AppointmentInfo clonedInfo = new AppointmentInfo
            {
                Id = this.Id,
                StartDateTime = this.StartDateTime,
                EndDateTime = this.EndDateTime,
                Reason = this.Reason,
                Patient = this.Patient,
                AppointmentColor = this.AppointmentColor,
                AppointmentTextColor = this.AppointmentTextColor,
                AppointmentDescription = this.AppointmentDescription,
                AppointmentPhone = this.AppointmentPhone,
                ProviderCode = this.ProviderCode,
                AppointmentStatus = this.AppointmentStatus,
                ChargesSent = this.ChargesSent,
                IntakeDone = this.IntakeDone,
                ResourceId = this.ResourceId,
                CopayAmount = this.CopayAmount,
                EligibilityStatus = this.EligibilityStatus,
                SelectedCase = this.SelectedCase,
                IsRepeating = this.IsRepeating
                
            };

            return clonedInfo;
        }

        public string AppointmentTime
        {
            get
            {
                DateTime dt = this.StartDateTime;
                // ToLocalTime converts Utc and Unspecified values from UTC and leaves Local values
                // unchanged. The result is then formatted with the current culture's default date
                // and time pattern.
                dt = dt.ToLocalTime();
                return dt.ToString(); 
            }
        }

        public bool IsPreviousApptTimeTheSame{get;set;}

        /// <summary>
        /// Scalar fields are compared directly, and related objects by identity key: Patient by Id,
        /// SelectedCase by CaseNumber, and both colours by RGB. A null on both sides counts as a
        /// match. ChargesSent, IsRepeating, IsSlotInUse and IsPreviousApptTimeTheSame play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AppointmentInfo))
                return false;

            AppointmentInfo providedInfo = obj as AppointmentInfo;
            if (
                       this.Id == providedInfo.Id
                    && this.StartDateTime == providedInfo.StartDateTime
                    && this.EndDateTime == providedInfo.EndDateTime
                    && this.Reason == providedInfo.Reason
                    && this.AppointmentDescription == providedInfo.AppointmentDescription
                    && this.AppointmentPhone == providedInfo.AppointmentPhone
                    && this.ProviderCode == providedInfo.ProviderCode
                    && this.AppointmentStatus == providedInfo.AppointmentStatus
                    && this.IntakeDone == providedInfo.IntakeDone
                    && this.ResourceId == providedInfo.ResourceId
                    && this.CopayAmount == providedInfo.CopayAmount
                    && this.EligibilityStatus == providedInfo.EligibilityStatus
                )
            {
                if (
                    this.Patient == null && providedInfo.Patient != null
                    || this.Patient != null && providedInfo.Patient == null
                    || this.Patient != null && providedInfo.Patient != null && this.Patient.Id != providedInfo.Patient.Id
                    )
                {
                    return false;
                }

                if (
                           this.SelectedCase == null && providedInfo.SelectedCase != null
                        || this.SelectedCase != null && providedInfo.SelectedCase == null
                        || this.SelectedCase != null && providedInfo.SelectedCase != null && this.SelectedCase.CaseNumber != providedInfo.SelectedCase.CaseNumber
                    )
                {
                    return false;
                }

                if (
                           this.AppointmentColor == null && providedInfo.AppointmentColor != null
                        || this.AppointmentColor != null && providedInfo.AppointmentColor == null
                        || this.AppointmentColor != null && providedInfo.AppointmentColor != null && this.AppointmentColor.RGB != providedInfo.AppointmentColor.RGB
                    )
                {
                    return false;
                }

                if (
                           this.AppointmentTextColor == null && providedInfo.AppointmentTextColor != null
                        || this.AppointmentTextColor != null && providedInfo.AppointmentTextColor == null
                        || this.AppointmentTextColor != null && providedInfo.AppointmentTextColor != null && this.AppointmentTextColor.RGB != providedInfo.AppointmentTextColor.RGB
                    )
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode() ^ this.StartDateTime.GetHashCode();
        }

        public static bool operator ==(AppointmentInfo x, AppointmentInfo y)
        {
            // The cast to object stops this check from calling the operator again. Two nulls are
            // equal, and a null left side against a non-null right is not. A non-null left side
            // defers to Equals, which returns false for a null argument.
            if ((object)x == null)
                return (object)y == null;

            return x.Equals(y);
        }

        public static bool operator !=(AppointmentInfo x, AppointmentInfo y)
        {
            return !(x == y);
        }
    }

    /// <summary>
    /// Visit reason offered for selection. It carries the colours and default length to apply when
    /// the reason is chosen.
    /// </summary>
    public class AppointmentReason: ISelectable, INotifyPropertyChanged
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public AppointmentColor AppointmentColor { get; set; }
        public AppointmentColor AppointmentTextColor { get; set; }
        public int DefaultAppointmentLengthMinutes { get; set; }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this._isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// Never returns null; a missing or empty Description becomes "", so list bindings and
        /// ToString always get a string.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(Description))
                {
                    return "";
                }

                return this.Description;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", this.Name);
        }
    }

    public class ResourceInfo : ISelectable, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting raises IsSelected every time, even to the same value, so bound check marks
        /// always refresh.
        /// </summary>
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this._isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isSelected;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Id 
        { 
            get; 
            set;
        }
        public string Name 
        { 
            get; 
            set;
        }
        public int DefaultAppointmentLengthMinutes
        {
            get;
            set;
        }
        public TimeSpan StartTime
        {
            get;
            set;
        }
        public TimeSpan EndTime
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Scheduling provider selectable in a list, with its own default length and working-hours
    /// span.
    /// </summary>
    public class ProviderInfo: ISelectable, INotifyPropertyChanged
    {
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this._isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isSelected;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string UserId { get; set; }
        public string FirstName { get; set; }

        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Returns "Last, First", or just LastName when FirstName is null or empty. MiddleName is
        /// not part of it.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(FirstName))
                {
                    return LastName;
                }

                return LastName + ", " + FirstName;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", this.Name);
        }

        public int DefaultAppointmentLengthMinutes
        {
            get;
            set;
        }
        public TimeSpan StartTime
        {
            get;
            set;
        }
        public TimeSpan EndTime
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Generic selectable entry for picker lists, identified by ID and shown by Description.
    /// </summary>
    public class PickerOption : ISelectable, INotifyPropertyChanged
    {
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this._isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isSelected;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs lazily as an iterator. Nothing, including the copy and sort, happens until
        /// enumeration, and each enumeration builds new option objects. Duplicate strings are kept
        /// and get separate IDs.
        /// </summary>
        public static IEnumerable<PickerOption> CreatePickerOptionSet(string[] options)
        {
            // put the options in order in a new (list) object. That's simply to allow us to order them.
            List<string> orderedOptions = new List<string>(options);
            // Sorting the copy leaves the caller's array untouched. The default string comparer is
            // culture-aware.
            orderedOptions.Sort();

            for (int counter = 0; counter < options.Length; counter++)
            {
                // IDs are positions in sorted order, not in the input. For example, { "b", "a" }
                // yields ID "0" for "a" and ID "1" for "b".
                yield return new PickerOption { ID = counter.ToString(), Description = orderedOptions[counter] };
            }
        }

        /// <summary>
        /// Falls back to ID when Description is null or empty, so an option always has some label.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(Description))
                {
                    return this.ID;
                }

                return this.Description;
            }
        }

        public string ID { get; set; }
        public string Description { get; set; }
    }

}
