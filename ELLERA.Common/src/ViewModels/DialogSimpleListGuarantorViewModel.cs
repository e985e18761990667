/*
 * Adds a guarantor total to the simple list dialog and replaces two of its commands after the base
 * constructor has built them. OK confirms through the base command only when confirmOnSelect is
 * set, and Done only hides the dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// The guarantor's accounts with the guarantor's total. Close (Done) hides the list; a
    /// selected row confirms only when confirmOnSelect is set.
    /// </summary>
    public class DialogSimpleListGuarantorViewModel<T> : DialogSimpleListViewModel<T> where T : class, new()
    {
        string _guarantorTotal = "";

        public DialogSimpleListGuarantorViewModel() : base()
        {

        }

        public DialogSimpleListGuarantorViewModel(string title, string guarantorTotal, ObservableCollection<T> items,
            Action<bool, T> selectedItemCallback, Func<ObservableCollection<T>, T> setDefaultDelegate, bool confirmOnSelect)
            : base(title, items, selectedItemCallback, setDefaultDelegate)
        {
            GuarantorTotal = guarantorTotal;
            // The base OkCommand is kept so that the replacement can still pass the call on to it.
            ICommand confirm = OkCommand;
            // When confirmOnSelect is false, OK does nothing.
            OkCommand = new Command(() => { if (confirmOnSelect) confirm.Execute(null); });
            // This replacement skips OnDoneExecutedAsync, so Done does not call the selected-item
            // callback.
            DoneCommand = new Command(() => IsDialogVisible = false);
        }

        public string GuarantorTotal
        {
            get { return _guarantorTotal; }
            set { SetProperty(ref _guarantorTotal, value); }
        }
    }
}
