using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Base of the dialogs shown over a page. Done asks OnDoneExecutedAsync(true) and closes the
    /// dialog when it answers true; Cancel closes it and calls OnDoneExecutedAsync(false).
    /// </summary>
    public class DialogBaseViewModel : BaseViewModel
    {
        bool _isDialogVisible = false;

        public DialogBaseViewModel() : base()
        {
            DoneCommand = new Command(OnDoneCommandExecuted);
            CancelCommand = new Command(OnCancelCommandExecuted);
        }

        public DialogBaseViewModel(string title, bool isDialogVisible = true) : this()
        {
            Title = title;
            IsDialogVisible = isDialogVisible;
        }

        public bool IsDialogVisible
        {
            get { return _isDialogVisible; }
            set { SetProperty(ref _isDialogVisible, value); }
        }

        public ICommand DoneCommand { get; protected set; }

        public ICommand CancelCommand { get; protected set; }

        /// <summary>
        /// Hands the result to the caller; returning false keeps the dialog open.
        /// </summary>
        public virtual Task<bool> OnDoneExecutedAsync(bool completed)
        {
            return Task.FromResult(true);
        }

        async void OnDoneCommandExecuted()
        {
            if (await OnDoneExecutedAsync(true))
            {
                IsDialogVisible = false;
            }
        }

        async void OnCancelCommandExecuted()
        {
            IsDialogVisible = false;
            await OnDoneExecutedAsync(false);
        }
    }
}
