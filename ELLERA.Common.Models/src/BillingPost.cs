/*
 * The charges of one visit as they are posted to the practice system: who, when, where, by whom,
 * and one detail per procedure or billing note.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLERA.Common.Models
{
    public class BillingPost
    {
        public int AppointmentId { get; set; }
        public string ChartID { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        public string PatientSocialSecurity { get; set; }
        public DateTime BirthDate { get; set; }
        public DateTime DateFrom { get; set; }
        public string ProviderID { get; set; }
        public string Facility { get; set; }
        /// <summary>
        /// -1 stands for "no case".
        /// </summary>
        public int CaseNumber { get; set; }
        public BillingPostDetail[] Details { get; set; }

        /// <summary>
        /// The reasons the post can't be sent, one message each; empty when it can.
        /// </summary>
        public IEnumerable<string> Validate()
        {
            var errors = new List<string>();
            if (String.IsNullOrEmpty(ChartID))
            {
                errors.Add("No patient is selected.");
            }
            if (String.IsNullOrEmpty(ProviderID))
            {
                errors.Add("No provider is selected.");
            }
            var procedures = (Details ?? new BillingPostDetail[0]).Where(d => !String.IsNullOrEmpty(d.ProcedureCode)).ToList();
            if (procedures.Count == 0)
            {
                errors.Add("At least one procedure must be selected.");
            }
            foreach (var detail in procedures)
            {
                if (detail.DiagnosisCodes == null || detail.DiagnosisCodes.Length == 0)
                {
                    errors.Add("Procedure " + detail.ProcedureCode + " has no diagnosis.");
                }
                if (detail.Units <= 0)
                {
                    errors.Add("Procedure " + detail.ProcedureCode + " needs more than 0 units.");
                }
            }
            return errors;
        }
    }

    /// <summary>
    /// One line of a post: a procedure with its modifiers, units and diagnoses, or a billing note.
    /// </summary>
    public class BillingPostDetail
    {
        public string ProcedureCode { get; set; }
        public string ProcedureModifier1 { get; set; }
        public string ProcedureModifier2 { get; set; }
        public string ProcedureModifier3 { get; set; }
        public string ProcedureModifier4 { get; set; }
        public decimal Units { get; set; }
        public string[] DiagnosisCodes { get; set; }
        public string BillingNote { get; set; }
    }
}
