/*
 * A dialog with one text entry. On Done, an optional async validator runs first, and if it answers
 * false the dialog stays open and the callback is not called.
 */
using System;
using System.Threading.Tasks;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with one labelled text entry; an optional validator can keep it open on Done.
    /// </summary>
    public class DialogTextEntryViewModel : DialogBaseViewModel
    {
        private Action<bool, string> callback;
        private Func<string, Task<bool>> validateAsync;

        public DialogTextEntryViewModel() : base()
        {

        }

        public DialogTextEntryViewModel(string title, string itemTitle, string itemText, Action<bool, string> callBack,
            Func<string, Task<bool>> validateAsync = null) : base(title)
        {
            callback = callBack;
            this.validateAsync = validateAsync;

            ItemTitle = itemTitle;
            ItemText = itemText;
        }

        public override async Task<bool> OnDoneExecutedAsync(bool completed)
        {
            // Only Done runs the validator; Cancel skips it. A null text reaches the validator as
            // an empty string, while the callback still gets ItemText unchanged.
            if (completed && validateAsync != null && !await validateAsync(ItemText ?? ""))
            {
                return false;
            }

            if (callback != null)
            {
                // Cancel also calls this, with completed false, so callers have to check the flag
                // before using the text.
                callback.Invoke(completed, ItemText);
            }

            return true;
        }

        public string ItemTitle
        {
            get { return itemTitle; }
            set { SetProperty(ref itemTitle, value); }
        }

        public string ItemText
        {
            get { return itemText; }
            set { SetProperty(ref itemText, value); }
        }

        /// <summary>
        /// Both start empty, so bindings do not see null until a caller sets them.
        /// </summary>
        private string itemTitle = "";
        private string itemText = "";
    }
}
