/*
 * Groups field rows under a titled section that can be expanded and collapsed. Both constructors
 * end in the title constructor. It adopts the passed collection as it is and points each field's
 * Section back to this instance, so the fields' move and delete commands act on this collection.
 * Fields that are added to the collection later are not linked by this code.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// One section of the charge review: a procedure with its modifiers, units and diagnoses, or
    /// the notes (which have no procedure code).
    /// </summary>
    public class ChargeReviewSectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts false; ExpandCommand sets it to true and CollapseCommand sets it to false.
        /// </summary>
        private bool _isCollapseVisible;

        /// <summary>
        /// The title becomes the code and the description joined by " - ", and the code is also
        /// kept on its own in ProcedureCodeValue.
        /// </summary>
        public ChargeReviewSectionViewModel(string procedureCode, string procedureDescription,
            ObservableCollection<ChargeReviewSectionFieldViewModel> fields)
            : this(string.Format("{0} - {1}", procedureCode, procedureDescription), fields)
        {
            ProcedureCodeValue = procedureCode;
        }

        public ChargeReviewSectionViewModel(string title, ObservableCollection<ChargeReviewSectionFieldViewModel> fields)
        {
            Title = title;
            // The collection is kept by reference, so moves and removals made by the fields show
            // up in this property and in its bindings.
            ChargeReviewSectionFields = fields;
            foreach (var field in fields)
            {
                field.Section = this;
            }
            ExpandCommand = new Command(() => IsCollapseVisible = true);
            CollapseCommand = new Command(() => IsCollapseVisible = false);
        }

        public string ProcedureCodeValue { get; }

        public ObservableCollection<ChargeReviewSectionFieldViewModel> ChargeReviewSectionFields { get; }

        public bool IsCollapseVisible
        {
            get { return _isCollapseVisible; }
            set { SetProperty(ref _isCollapseVisible, value); }
        }

        public ICommand ExpandCommand { get; }

        public ICommand CollapseCommand { get; }
    }
}
