using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with two labelled text entries; the caller sets the titles and texts.
    /// </summary>
    public class Dialog2TextEntryViewModel : DialogBaseViewModel
    {
        private Action<bool, string, string> callback;

        public Dialog2TextEntryViewModel() : base()
        {

        }

        public Dialog2TextEntryViewModel(string title, Action<bool, string, string> callBack) : base(title)
        {
            callback = callBack;
        }

        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                callback.Invoke(completed, ItemTextA, ItemTextB);
            }

            return System.Threading.Tasks.Task.FromResult(true);
        }

        public string ItemTitleA
        {
            get { return itemTitleA; }
            set { SetProperty(ref itemTitleA, value); }
        }

        public string ItemTextA
        {
            get { return itemTextA; }
            set { SetProperty(ref itemTextA, value); }
        }

        public string ItemTitleB
        {
            get { return itemTitleB; }
            set { SetProperty(ref itemTitleB, value); }
        }

        public string ItemTextB
        {
            get { return itemTextB; }
            set { SetProperty(ref itemTextB, value); }
        }

        private string itemTitleA = "";
        private string itemTextA = "";
        private string itemTitleB = "";
        private string itemTextB = "";
    }
}
