using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with a labelled text entry and a labelled switch.
    /// </summary>
    public class DialogTextEntrySwitchViewModel : DialogBaseViewModel
    {
        private Action<bool, string, bool> callback;

        public DialogTextEntrySwitchViewModel() : base()
        {

        }

        public DialogTextEntrySwitchViewModel(string title, string itemTitleA, string itemTextA, string itemTitleB, bool itemBoolB,
            Action<bool, string, bool> callBack) : base(title)
        {
            callback = callBack;

            ItemTitleA = itemTitleA;
            ItemTextA = itemTextA;
            ItemTitleB = itemTitleB;
            ItemBoolB = itemBoolB;
        }

        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                callback.Invoke(completed, ItemTextA, ItemBoolB);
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

        public bool ItemBoolB
        {
            get { return itemBoolB; }
            set { SetProperty(ref itemBoolB, value); }
        }

        private string itemTitleA = "";
        private string itemTextA = "";
        private string itemTitleB = "";
        private bool itemBoolB = false;
    }
}
