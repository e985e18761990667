/*
 * Forwards a form name and an accept flag to an inner IPracticeForm, raising PropertyChanged after
 * each write so bound screens refresh. Without an inner record, a nested plain holder stores the
 * values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ELLERA.Common.Models
{
    public class PracticeForm : IPracticeForm, INotifyPropertyChanged
    {
        readonly IPracticeForm innerPracticeForm;

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public PracticeForm() : this(null) { }

        public PracticeForm(IPracticeForm practiceForm = null)
        {
            // A null argument, including from the parameterless constructor, falls back to a new
            // DefaultPracticeForm, so InnerPracticeForm is never null.
            this.innerPracticeForm = practiceForm ?? new DefaultPracticeForm();
        }

        protected IPracticeForm InnerPracticeForm
        {
            get { return this.innerPracticeForm; }
        }

        public string FormName
        {
            get { return this.InnerPracticeForm.FormName; }
            set
            {
                this.InnerPracticeForm.FormName = value;
                // Raised on every set, even when the value is unchanged; CallerMemberName supplies
                // "FormName".
                this.NotifyPropertyChanged();
            }
        }

        public bool AcceptForm
        {
            get { return this.InnerPracticeForm.AcceptForm; }
            set
            {
                this.InnerPracticeForm.AcceptForm = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Plain storage with no notification; FormName starts null and AcceptForm starts false.
        /// </summary>
        public class DefaultPracticeForm : IPracticeForm
        {
            public string FormName { get; set; }

            public bool AcceptForm { get; set; }
        }
    }
}
