/*
 * Shows a titled message with one dismiss button, whose label defaults to "OK". Closing the dialog
 * runs the optional parameterless callback once and always yields true.
 */
using System;

namespace ELLERA.Common.ViewModels
{
    public class DialogMessageViewModel : DialogBaseViewModel
    {
        public DialogMessageViewModel() : base()
        {

        }

        public DialogMessageViewModel(string title, string message, Action callBack, string dismissTitle = "OK") : base(title)
        {
            callback = callBack;

            DismissButtonTitle = dismissTitle;

            Message = message;
        }

        private Action callback;

        public string DismissButtonTitle
        {
            get { return dismissButtonTitle; }
            set
            {
                SetProperty(ref dismissButtonTitle, value);
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                SetProperty(ref message, value);
            }
        }

        /// <summary>
        /// The completed flag is ignored and the callback gets no result, so the caller sees
        /// dismiss and cancel the same way.
        /// </summary>
        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                callback.Invoke();
            }

            return System.Threading.Tasks.Task.FromResult(true);
        }

        #region Private Variables
        private string dismissButtonTitle = "";
        private string message = "";
        #endregion
    }
}
