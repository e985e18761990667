/*
 * A superbill template: named sections of fields (diagnoses, procedures, texts, links, timers)
 * that the charge screens offer. Templates travel as XmlSerializer text, so every member is a
 * public read/write property, and the constructors create the lists that callers add to.
 */
using System.Collections.Generic;

namespace ELLERA.Common.Models
{
    public class SuperbillTemplate
    {
        public SuperbillTemplate()
        {
            this.Sections = new List<SuperbillSection>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public List<SuperbillSection> Sections { get; set; }
    }

    public class SuperbillSection
    {
        public SuperbillSection()
        {
            this.Fields = new List<SuperbillField>();
        }

        public string Title { get; set; }
        public int Sequence { get; set; }
        public bool AllowEditDuringChargeEntry { get; set; }
        public List<SuperbillField> Fields { get; set; }
    }

    /// <summary>
    /// For a Url field Code holds the address; Modifiers may be null.
    /// </summary>
    public class SuperbillField
    {
        public SuperbillFieldType FieldType { get; set; }
        public string Code { get; set; }
        public string DisplayText { get; set; }
        public decimal Units { get; set; }
        public List<string> Modifiers { get; set; }
        public int Sequence { get; set; }
        public bool IsSelected { get; set; }
    }
}
