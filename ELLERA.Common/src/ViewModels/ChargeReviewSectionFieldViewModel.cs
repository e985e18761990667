/*
 * Models one row of a charge review section and links back to its owning section through Section.
 * The row's type decides what the view shows: modifiers, units and ICD codes have editable values,
 * diagnosis codes show a value that cannot be edited, and billing notes hide the value. The up,
 * down and delete commands change the section's shared ChargeReviewSectionFields collection and
 * set the section busy. They then send "ReselectSelectedItem" so that a subscribed page can
 * restore its selection.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// The kind of row; it picks the default label in DefaultName and decides which value and
    /// selection flags are true.
    /// </summary>
    public enum ChargeReviewSectionFieldType
    {
        ProcedureModifier1,
        ProcedureModifier2,
        ProcedureModifier3,
        ProcedureModifier4,
        Units,
        DiagnosisCode,
        BillingNote,
        ICDCode
    }

    /// <summary>
    /// A row of a charge review section. Diagnosis rows can be moved among the diagnoses, and
    /// diagnosis and note rows can be deleted.
    /// </summary>
    public class ChargeReviewSectionFieldViewModel : BaseViewModel
    {
        private string _value;
        private bool _isSelected;

        public ChargeReviewSectionFieldViewModel(ChargeReviewSectionFieldType fieldType, string value, string name = null)
        {
            FieldType = fieldType;
            _value = value;
            // A name passed by the caller wins; otherwise DefaultName gives a label for modifiers
            // and units and an empty string for every other type.
            Name = name ?? DefaultName(fieldType);
            UpFieldCommand = new Command(() => MoveField(-1));
            DownFieldCommand = new Command(() => MoveField(1));
            DeleteFieldCommand = new Command(DeleteField);
        }

        /// <summary>
        /// ChargeReviewSectionViewModel's constructor sets this for each field it receives; the
        /// move and delete commands use it, so it must be set before they run.
        /// </summary>
        internal ChargeReviewSectionViewModel Section { get; set; }

        public ChargeReviewSectionFieldType FieldType { get; }

        public string Name { get; }

        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // IsDiagnosisRowSelected is derived from IsSelected, so its change is raised only
                // when the selection actually changed.
                if (SetProperty(ref _isSelected, value))
                    OnPropertyChanged(nameof(IsDiagnosisRowSelected));
            }
        }

        /// <summary>
        /// This is true only for modifiers, units and ICD codes, because diagnosis codes are
        /// read-only and billing notes have no visible value.
        /// </summary>
        public bool IsValueEditable => FieldType != ChargeReviewSectionFieldType.DiagnosisCode && IsValueVisible;

        public bool IsValueVisible => FieldType != ChargeReviewSectionFieldType.BillingNote;

        public bool IsDiagnosisRowSelected => FieldType == ChargeReviewSectionFieldType.DiagnosisCode && IsSelected;

        public bool IsDiagnosisCodeOrBillingNote =>
            FieldType == ChargeReviewSectionFieldType.DiagnosisCode || FieldType == ChargeReviewSectionFieldType.BillingNote;

        public ICommand UpFieldCommand { get; }

        public ICommand DownFieldCommand { get; }

        public ICommand DeleteFieldCommand { get; }

        static string DefaultName(ChargeReviewSectionFieldType fieldType)
        {
            switch (fieldType)
            {
                case ChargeReviewSectionFieldType.ProcedureModifier1: return "Modifier 1";
                case ChargeReviewSectionFieldType.ProcedureModifier2: return "Modifier 2";
                case ChargeReviewSectionFieldType.ProcedureModifier3: return "Modifier 3";
                case ChargeReviewSectionFieldType.ProcedureModifier4: return "Modifier 4";
                case ChargeReviewSectionFieldType.Units: return "Units";
                default: return "";
            }
        }

        // Moves a diagnosis row past its neighbour, staying among the diagnosis rows.
        void MoveField(int step)
        {
            // Example: with fields [Modifier 1, Dx A, Dx B], moving Dx B up (step -1) targets
            // index 1, which is a diagnosis row, so the rows swap to give [Modifier 1, Dx B, Dx
            // A]. Moving Dx B up again targets index 0, which is a modifier, so nothing moves.
            var fields = Section.ChargeReviewSectionFields;
            // The busy flag is set on the section rather than on the row, and nothing in this
            // method clears it.
            Section.IsViewModelBusy = true;
            int index = fields.IndexOf(this);
            int target = index + step;
            if (target >= 0 && target < fields.Count && fields[target].FieldType == ChargeReviewSectionFieldType.DiagnosisCode)
            {
                fields.Move(index, target);
            }
            // This is sent even when the target was out of range and nothing moved.
            MessagingCenter.Send(this, "ReselectSelectedItem");
        }

        void DeleteField()
        {
            Section.IsViewModelBusy = true;
            Section.ChargeReviewSectionFields.Remove(this);
            // The removed row is no longer in the list, so a new placeholder row of the same type
            // is sent in its place.
            MessagingCenter.Send(new ChargeReviewSectionFieldViewModel(FieldType, null, "dummy"), "ReselectSelectedItem");
        }
    }
}
