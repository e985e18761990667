using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with two labelled text entries; the caller sets the titles and texts.
    /// </summary>
    public class Dialog2TextEntryViewModel : DialogTwoItemViewModel<string>
    {
        public Dialog2TextEntryViewModel() : base()
        {
            itemB = "";
        }

        public Dialog2TextEntryViewModel(string title, Action<bool, string, string> callBack) : base(title, callBack)
        {
            itemB = "";
        }

        public string ItemTextB
        {
            get { return itemB; }
            set { SetProperty(ref itemB, value); }
        }
    }
}
