/*
 * A patient as the server knows it, and the parts of the patient's record that the detail screens
 * show. The display strings on PatientInfo (Name, DateOfBirth, FN_LN, MI, Age) are worked out from
 * the stored names and DOB on each read, so a list bound to a locally built patient shows what was
 * set on it.
 */
using System;

namespace ELLERA.Common.Models
{
    public class PatientInfo
    {
        public string Id { get; set; }
        public string ChartId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// new DateTime(1, 1, 1) stands for "not known".
        /// </summary>
        public DateTime DOB { get; set; }
        public string Gender { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string PrimaryPhone { get; set; }
        public string SocialSecurity { get; set; }
        public AddressInfo PrimaryAddress { get; set; }

        /// <summary>
        /// Middle initial with a leading space, so FirstName + MI reads "John Q"; empty without a
        /// middle name.
        /// </summary>
        public string MI
        {
            get { return String.IsNullOrEmpty(MiddleName) ? "" : " " + MiddleName.Substring(0, 1); }
        }

        /// <summary>
        /// "Last, First" as in the patient lists; LastName alone when there is no first name.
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

        public string FN_LN
        {
            get { return (FirstName + " " + LastName).Trim(); }
        }

        public string DateOfBirth
        {
            get { return DOB == new DateTime(1, 1, 1) ? "" : DOB.ToShortDateString(); }
        }

        /// <summary>
        /// Whole years from DOB to today; empty when DOB is not known.
        /// </summary>
        public string Age
        {
            get
            {
                if (DOB == new DateTime(1, 1, 1))
                {
                    return "";
                }

                DateTime today = DateTime.Today;
                int years = today.Year - DOB.Year;
                if (DOB.Date > today.AddYears(-years))
                {
                    years--;
                }

                return years.ToString();
            }
        }
    }

    public class AddressInfo
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}
