/*
 * Shows one patient's details and billing on the charge-entry screen. The constructor starts an
 * asynchronous load that looks up the patient by the appointment's chart id and then fills the
 * read-only properties from the patient, address and billing records. Money values are stored as
 * raw strings and formatted as currency when read. DateOfService also drives two formatted text
 * properties. Until the load finishes, or if it fails, the properties keep their default values.
 */
using System;
using ELLERA.Common.Models;

namespace ELLERA.Common.ViewModels
{
    public class ChargeEntryPatientViewModel : BaseViewModel
    {
        private string _address1City;

        private string _age;

        private string _appointmentReason;

        private string _birthday;

        private string _chartId;

        private string _copay;

        private DateTime _dateOfService;

        private string _firstName;

        private string _fullName;

        private string _guarantorBalance;

        private string _homePhone;

        private string _insurance;

        private string _lastName;

        private string _physician;

        private string _primaryStateZip;

        private string _referringProvider;

        private string _sex;

        private string _socialSecurityNumber;

        /// <summary>
        /// InitializeDataAsync is not awaited, so the object exists and can be bound before any
        /// field is filled in.
        /// </summary>
        public ChargeEntryPatientViewModel(AppointmentInfo appointment, string providerName)
        {
            InitializeDataAsync(appointment, providerName);
        }

        public string Address1City
        {
            get
            {
                return this._address1City;
            }

            private set
            {
                this.SetProperty(ref this._address1City, value, "Address1City");
            }
        }

        public string Age
        {
            get
            {
                return this._age;
            }

            private set
            {
                this.SetProperty(ref this._age, value, "Age");
            }
        }

        public string AppointmentReason
        {
            get
            {
                return this._appointmentReason;
            }

            private set
            {
                this.SetProperty(ref this._appointmentReason, value, "AppointmentReason");
            }
        }

        public string Birthday
        {
            get
            {
                return this._birthday;
            }

            private set
            {
                this.SetProperty(ref this._birthday, value, "Birthday");
            }
        }

        public string ChartId
        {
            get
            {
                return this._chartId;
            }

            private set
            {
                this.SetProperty(ref this._chartId, value, "ChartId");
            }
        }

        public string Copay
        {
            get
            {
                // A null value is read as "0". The text is parsed with Convert.ToDecimal and shown
                // with two decimals in the current culture, so "12.5" shows as "$12.50" under US
                // settings and a null shows as "$0.00".
                return Convert.ToDecimal(this._copay ?? "0").ToString("C2");
            }

            private set
            {
                this.SetProperty(ref this._copay, value, "Copay");
            }
        }

        public DateTime DateOfService
        {
            get
            {
                return this._dateOfService;
            }
            set
            {
                // Both formatted strings are built from _dateOfService, so they get explicit
                // change notices here; otherwise bound views would keep the old text.
                this.SetProperty(ref this._dateOfService, value, "DateOfService");
                OnPropertyChanged("StringDateOfServiceMil");
                OnPropertyChanged("StringDateOfServiceAMPM");
            }
        }

        public string StringDateOfServiceMil
        {
            // This is the 24-hour form: an afternoon time of 14:05 shows as "14:05", while
            // StringDateOfServiceAMPM shows "02:05 PM".
            get { return this._dateOfService.ToString("MM/dd/yyyy HH:mm"); }
        }

        public string StringDateOfServiceAMPM
        {
            get { return this._dateOfService.ToString("MM/dd/yyyy hh:mm tt"); }
        }

        public string FirstName
        {
            get
            {
                return this._firstName;
            }
            set
            {
                this.SetProperty(ref this._firstName, value, "FirstName");
            }
        }

        public string FullName
        {
            get
            {
                return this._fullName;
            }

            private set
            {
                this.SetProperty(ref this._fullName, value, "FullName");
            }
        }

        public string GuarantorBalance
        {
            get
            {
                // This works like Copay: a null value becomes "$0.00", and otherwise the stored
                // account balance string is parsed and shown as currency.
                return Convert.ToDecimal(this._guarantorBalance ?? "0").ToString("C2");
            }

            private set
            {
                this.SetProperty(ref this._guarantorBalance, value, "GuarantorBalance");
            }
        }

        public string HomePhone
        {
            get
            {
                return this._homePhone;
            }

            private set
            {
                this.SetProperty(ref this._homePhone, value, "HomePhone");
            }
        }

        public string Insurance
        {
            get
            {
                return this._insurance;
            }

            private set
            {
                this.SetProperty(ref this._insurance, value, "Insurance");
            }
        }

        public string LastName
        {
            get
            {
                return this._lastName;
            }
            set
            {
                this.SetProperty(ref this._lastName, value, "LastName");
            }
        }

        public string Physician
        {
            get
            {
                return this._physician;
            }

            private set
            {
                this.SetProperty(ref this._physician, value, "Physician");
            }
        }

        public string PrimaryStateZip
        {
            get
            {
                return this._primaryStateZip;
            }

            private set
            {
                this.SetProperty(ref this._primaryStateZip, value, "PrimaryStateZip");
            }
        }

        public string ReferringProvider
        {
            get
            {
                return this._referringProvider;
            }

            private set
            {
                this.SetProperty(ref this._referringProvider, value, "ReferringProvider");
            }
        }

        public string Sex
        {
            get
            {
                return this._sex;
            }

            private set
            {
                this.SetProperty(ref this._sex, value, "Sex");
            }
        }

        public string SocialSecurityNumber
        {
            get
            {
                return this._socialSecurityNumber;
            }

            private set
            {
                this.SetProperty(ref this._socialSecurityNumber, value, "SocialSecurityNumber");
            }
        }

        /// <summary>
        /// Loads the patient details and billing info for the charge entry.
        /// </summary>
        private async void InitializeDataAsync(AppointmentInfo appointment, string providerName)
        {
            // The chart id comes from the appointment's own patient record, not from the fetched
            // details.
            var result = await XFApp.dsProvider.GetPatientDetailAsync(appointment.Patient.ChartId);
            // If no object comes back, an error box with the provider's message is shown and the
            // method returns before any property is set.
            if (result.Object == null)
            {
                await MessageBoxAsync("Error Getting Patient Details", result.ErrorMsg, "OK");
                return;
            }

            PatientInfo patient = result.Object.Patient;
            AddressInfo address = patient.PrimaryAddress;
            PatientBillingInfo patientInfo = result.Object.PatientBilling;

            this.ChartId = patient.ChartId;
            // A missing primary address leaves Address1City null, and PrimaryStateZip becomes an
            // empty string below.
            this.Address1City = address?.Address1;
            this.Age = patient.Age;
            this.AppointmentReason = appointment.Reason;

            this.Birthday = patient.DOB.ToString("MM/dd/yyyy");
            // The copay and the balance are stored as text from ToString and parsed back into
            // decimals by their getters.
            this.Copay = patientInfo.CopayAmount.ToString();
            // An appointment with Id 0 uses the current time as the date of service; any other Id
            // uses the appointment's start time.
            this.DateOfService = appointment.Id == 0 ? DateTime.Now : appointment.StartDateTime;
            this.LastName = patient.LastName;
            this.FirstName = patient.FirstName;
            // The first name and middle initial are joined with no separator. For example, last
            // name "Lee", first name "Ann" and MI "B" give "Lee, AnnB".
            this.FullName = string.Format("{0}, {1}", patient.LastName, (patient.FirstName + patient.MI));
            this.SocialSecurityNumber = patient.SocialSecurity;
            this.GuarantorBalance = patientInfo.AccountBalance.ToString();
            this.HomePhone = patient.HomePhone;
            this.Insurance = patientInfo.PrimaryInsCarrier;
            this.Physician = providerName;
            // For example, a city, state and zip of "Austin", "TX" and "78701" give "Austin, TX
            // 78701".
            this.PrimaryStateZip = address == null ? "" : $"{address.City}, {address.State} {address.Zip}";
            this.ReferringProvider = patientInfo.RefProvider;
            this.Sex = patient.Gender;
        }
    }
}
