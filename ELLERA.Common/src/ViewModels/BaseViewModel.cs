using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Title, text and button captions of the message box a view model asks its page to show.
    /// </summary>
    public class MessageBoxText
    {
        public string title;
        public string message;
        public string accept;
        public string cancel;
    }

    /// <summary>
    /// Base of every view model: change notification, the busy flag, alert text and message boxes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public const string PlatformBackgroundPropertyName = "PlatformBackground";

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Identifies this instance in messages sent to pages.
        /// </summary>
        public Guid InstanceKey { get; } = Guid.NewGuid();

        public MessageBoxText MessageBox { get; } = new MessageBoxText();

        public string AlertExceptionMessage { get; set; }

        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isViewModelBusy;
        public bool IsViewModelBusy
        {
            get { return _isViewModelBusy; }
            set { SetProperty(ref _isViewModelBusy, value); }
        }

        protected bool SetProperty<T>(ref T store, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(store, value))
                return false;
            store = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shows an alert on the top page and returns true when the user picks accept. With no
        /// cancel text the alert has the one accept button.
        /// </summary>
        public Task<bool> MessageBoxAsync(string title, string message, string accept, string cancel = null)
        {
            MessageBox.title = title;
            MessageBox.message = message;
            MessageBox.accept = accept;
            MessageBox.cancel = cancel;

            var answer = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Page page = TopPage();
                    if (cancel == null)
                    {
                        await page.DisplayAlert(title, message, accept);
                        answer.SetResult(true);
                    }
                    else
                    {
                        answer.SetResult(await page.DisplayAlert(title, message, accept, cancel));
                    }
                }
                catch (Exception ex)
                {
                    answer.SetException(ex);
                }
            });
            return answer.Task;
        }

        static Page TopPage()
        {
            Page page = Application.Current.MainPage;
            if (page.Navigation.ModalStack.Count > 0)
                page = page.Navigation.ModalStack[page.Navigation.ModalStack.Count - 1];
            return (page as NavigationPage)?.CurrentPage ?? page;
        }

        /// <summary>
        /// The exception's message followed by the messages of its inner exceptions.
        /// </summary>
        protected string ProcessExceptionMessage(Exception ex)
        {
            var text = new StringBuilder(ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                text.Append("\r\n").Append(inner.Message);
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// A view model over a collection of models.
    /// </summary>
    public class BaseViewModel<T> : BaseViewModel where T : class
    {
        public BaseViewModel() : base()
        {
            LoadModelsCommand = new Command(() => MessagingCenter.Send<BaseViewModel>(this, "Models Loaded"));
        }

        public ObservableCollection<T> Models { get; } = new ObservableCollection<T>();

        public ICommand LoadModelsCommand { get; protected set; }
    }
}
