using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with a labelled text entry (A) and a second labelled item (B) of type TB; Done hands
    /// both to the callback. The subclasses name item B's value for their views.
    /// </summary>
    public class DialogTwoItemViewModel<TB> : DialogBaseViewModel
    {
        private Action<bool, string, TB> callback;

        public DialogTwoItemViewModel() : base()
        {

        }

        public DialogTwoItemViewModel(string title, Action<bool, string, TB> callBack) : base(title)
        {
            callback = callBack;
        }

        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                callback.Invoke(completed, ItemTextA, itemB);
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

        private string itemTitleA = "";
        private string itemTextA = "";
        private string itemTitleB = "";
        protected TB itemB;
    }
}
