/*
 * Pairs a text entry (item A) with a switch whose state is item B of the two-item dialog. Done
 * passes the text and the switch state to the callback.
 */
using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Dialog with a labelled text entry and a labelled switch.
    /// </summary>
    public class DialogTextEntrySwitchViewModel : DialogTwoItemViewModel<bool>
    {
        public DialogTextEntrySwitchViewModel() : base()
        {

        }

        public DialogTextEntrySwitchViewModel(string title, string itemTitleA, string itemTextA, string itemTitleB, bool itemBoolB,
            Action<bool, string, bool> callBack) : base(title, callBack)
        {
            ItemTitleA = itemTitleA;
            ItemTextA = itemTextA;
            ItemTitleB = itemTitleB;
            ItemBoolB = itemBoolB;
        }

        /// <summary>
        /// Exposes the inherited itemB under a bool name so the switch can bind to it; this is the
        /// value the callback receives.
        /// </summary>
        public bool ItemBoolB
        {
            get { return itemB; }
            set { SetProperty(ref itemB, value); }
        }
    }
}
