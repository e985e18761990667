/*
 * Code catalog entries offered in the charge screens: facilities, diagnosis and procedure codes,
 * multi-link items and plain named items. The three code kinds share SelectableCode, which raises
 * PropertyChanged when IsSelected is set, so a bound search list redraws its check marks.
 */
using System;
using System.ComponentModel;

namespace ELLERA.Common.Models
{
    public class FacilityInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A plain entry of a simple pick list.
    /// </summary>
    public class ItemInfo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// What the code kinds share: code, description, and a selection that raises PropertyChanged.
    /// </summary>
    public class SelectableCode : ISelectable, INotifyPropertyChanged
    {
        public string Code { get; set; }
        public string Description { get; set; }

        public virtual bool IsSelected
        {
            get { return this._isSelected; }
            set { this._isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }

        public string Name
        {
            get { return String.IsNullOrEmpty(Description) ? (this.Code ?? "") : this.Description; }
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
    }

    public class DiagnosisCode : SelectableCode
    {
        /// <summary>
        /// The row number shown in front of the code in the appointment's diagnosis list.
        /// </summary>
        public string Number
        {
            get { return this._number; }
            set { this._number = value; this.OnPropertyChanged("Number"); }
        }

        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set { base.IsSelected = value; this.OnPropertyChanged("IsSelectedStatus"); }
        }

        /// <summary>
        /// A check mark while the code is selected, else empty.
        /// </summary>
        public string IsSelectedStatus
        {
            get { return this.IsSelected ? "\u2713" : ""; }
        }

        private string _number;
    }

    public class ProcedureCode : SelectableCode
    {
        public string Modifier1 { get; set; }
        public string Modifier2 { get; set; }
        public string Modifier3 { get; set; }
        public string Modifier4 { get; set; }
        public decimal Units { get; set; }
    }

    /// <summary>
    /// A multi-link (linked transaction) item: a code that stands for a set of procedures.
    /// </summary>
    public class MultiItem : SelectableCode
    {
    }
}
