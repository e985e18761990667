/*
 * A patient's intake record as the intake screens fill it in and the server stores it:
 * demographics (PatientCase), employer, guarantor, up to three insurances, the emergency contact
 * the name of the person who signs the forms, the choices made in the intake pick lists, the
 * answered medical history and the forms accepted. The typed fields are text, as typed.
 */
namespace ELLERA.Common.Models
{
    /// <summary>
    /// The patient's own demographics, the first part of an intake record.
    /// </summary>
    public class PatientCase
    {
        /// <summary>
        /// The patient's own name; the guarantor, each insured and the signer below each have their
        /// own separate name fields, and nothing here copies one into another.
        /// </summary>
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string HomePhone { get; set; }
        public string CellPhone { get; set; }
        public string WorkPhone { get; set; }
        /// <summary>
        /// Text, unlike PatientInfo.DOB which is a DateTime; nothing in this class parses it, so
        /// reading it as a date is left to the code that uses it.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string EMail { get; set; }
        public string ReferringProvider { get; set; }
        public string ReferralSource { get; set; }
    }

    /// <summary>
    /// Inherits every PatientCase field, so the demographics sit directly on the intake record and
    /// a PatientIntake can be passed wherever a PatientCase is expected.
    /// </summary>
    public class PatientIntake : PatientCase
    {
        /// <summary>
        /// The employer address has the same street, city, state, zip and country shape as the
        /// patient's, without phones.
        /// </summary>
        public string Employer { get; set; }
        public string EmpStreet1 { get; set; }
        public string EmpStreet2 { get; set; }
        public string EmpCity { get; set; }
        public string EmpState { get; set; }
        public string EmpZipCode { get; set; }
        public string EmpCountry { get; set; }

        /// <summary>
        /// Guarantor fields are kept whatever GuarantorIsPatient says; this class does not tie the
        /// flag to them.
        /// </summary>
        public string GuarFirstName { get; set; }
        public string GuarMiddleName { get; set; }
        public string GuarLastName { get; set; }
        public string GuarStreet1 { get; set; }
        public string GuarStreet2 { get; set; }
        public string GuarCity { get; set; }
        public string GuarState { get; set; }
        public string GuarZipCode { get; set; }
        public string GuarCountry { get; set; }
        public string GuarHomePhone { get; set; }
        public string GuarCellPhone { get; set; }
        public string GuarWorkPhone { get; set; }

        /// <summary>
        /// The three insurance blocks share one shape under the prefixes Ins1, Ins2 and Ins3, each
        /// with its matching relationship field further down.
        /// </summary>
        public string Ins1Name { get; set; }
        public string Ins1FirstName { get; set; }
        public string Ins1MiddleName { get; set; }
        public string Ins1LastName { get; set; }
        public string Ins1Street1 { get; set; }
        public string Ins1Street2 { get; set; }
        public string Ins1City { get; set; }
        public string Ins1State { get; set; }
        public string Ins1ZipCode { get; set; }
        public string Ins1Country { get; set; }

        public string Ins2Name { get; set; }
        public string Ins2FirstName { get; set; }
        public string Ins2MiddleName { get; set; }
        public string Ins2LastName { get; set; }
        public string Ins2Street1 { get; set; }
        public string Ins2Street2 { get; set; }
        public string Ins2City { get; set; }
        public string Ins2State { get; set; }
        public string Ins2ZipCode { get; set; }
        public string Ins2Country { get; set; }

        public string Ins3Name { get; set; }
        public string Ins3FirstName { get; set; }
        public string Ins3MiddleName { get; set; }
        public string Ins3LastName { get; set; }
        public string Ins3Street1 { get; set; }
        public string Ins3Street2 { get; set; }
        public string Ins3City { get; set; }
        public string Ins3State { get; set; }
        public string Ins3ZipCode { get; set; }
        public string Ins3Country { get; set; }

        /// <summary>
        /// The emergency contact is just a name and a phone number, with no address.
        /// </summary>
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }

        /// <summary>
        /// Only a first and last name are kept for the signer, no middle name.
        /// </summary>
        public string PatientSignatureFirstName { get; set; }
        public string PatientSignatureLastName { get; set; }

        public string Gender { get; set; }
        public string MaritalStatus { get; set; }
        public string Ethnicity { get; set; }
        /// <summary>
        /// Race takes two slots where each other choice takes one.
        /// </summary>
        public string Race1 { get; set; }
        public string Race2 { get; set; }
        public string Language { get; set; }
        public string EmploymentStatus { get; set; }
        /// <summary>
        /// The only yes/no choice here; it is false until set.
        /// </summary>
        public bool GuarantorIsPatient { get; set; }
        public string Ins1Relationship { get; set; }
        public string Ins2Relationship { get; set; }
        public string Ins3Relationship { get; set; }

        /// <summary>
        /// The practice's questionnaire with the patient's answers in its answer blocks.
        /// </summary>
        public MedHistoryTemplate MedHistory { get; set; }
        /// <summary>
        /// Starts null, as no constructor creates it, unlike the lists of MedHistoryTemplate.
        /// </summary>
        public string[] AcceptedForms { get; set; }
    }
}
