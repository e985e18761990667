/*
 * The patient's record as the appointment and charge screens show it: the patient, the billing
 * side (insurance, copay, balances, default case) and the patient's cases.
 */
using System;

namespace ELLERA.Common.Models
{
    public class PatientDetail
    {
        public PatientInfo Patient { get; set; }
        public PatientBillingInfo PatientBilling { get; set; }
    }

    public class PatientBillingInfo
    {
        public decimal CopayAmount { get; set; }
        public decimal AccountBalance { get; set; }
        public string PrimaryInsCarrier { get; set; }
        public string PrimaryPolicyNo { get; set; }
        public string SecondaryInsCarrier { get; set; }
        public string SecondaryPolicyNo { get; set; }
        public string TertiaryInsCarrier { get; set; }
        public string TertiaryPolicyNo { get; set; }
        public CaseInfo DefaultCase { get; set; }
        public string RefProvider { get; set; }
        public string RefProviderPhone { get; set; }
        public AccountBalanceDetail[] AccountBalanceDetails { get; set; }
    }

    /// <summary>
    /// One account that makes up a guarantor's balance.
    /// </summary>
    public class AccountBalanceDetail
    {
        public string ChartNumber { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }

        public string StringAmount
        {
            get { return Amount.ToString("C"); }
        }
    }

    public class CaseInfo
    {
        /// <summary>
        /// -1 stands for "no case".
        /// </summary>
        public int CaseNumber { get; set; }
        public string Description { get; set; }
        public bool CaseClosed { get; set; }
        public string Insurance1Code { get; set; }
        public string Insurance1PolicyNumber { get; set; }
        public string Insurance2Code { get; set; }
        public string Insurance2PolicyNumber { get; set; }
        public string Insurance3Code { get; set; }
        public string Insurance3PolicyNumber { get; set; }
        public string Guarantor { get; set; }
        public string GuarantorName { get; set; }
    }

    /// <summary>
    /// The choice lists of the intake screens, as plain strings (PickerOption.CreatePickerOptionSet
    /// turns each into picker options). The server fills it; the intake pages hand it on.
    /// </summary>
    public class PatientDropDownLists
    {
        public string[] GenderList { get; set; }
        public string[] MaritalStatusList { get; set; }
        public string[] EthnicityList { get; set; }
        public string[] RaceList { get; set; }
        public string[] LanguageList { get; set; }
        public string[] EmploymentStatusList { get; set; }
        public string[] RelationshipList { get; set; }
    }
}
