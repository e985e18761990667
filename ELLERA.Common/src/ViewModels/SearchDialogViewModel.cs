/*
 * Drives a search dialog: the supplied search delegate is called with the typed criteria, and the
 * rows it returns fill AvailableItems, where the user ticks them through ISelectable. Done hides
 * the dialog and passes the ticked rows to the completion callback with true; Cancel hides it and
 * passes false and null. A failed search leaves the list as it was and reports the error message
 * through the virtual SendExceptionAlert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Search dialog over the server's code lists: the rows found can be ticked, and Done hands
    /// the ticked rows back.
    /// </summary>
    public class SearchDialogViewModel<T> : BaseViewModel<T> where T : class, ISelectable, new()
    {
        /// <summary>
        /// Supplied by the caller; takes the criteria text and returns a result whose Object holds
        /// the rows, or IsError with ErrorMsg.
        /// </summary>
        private readonly Func<string, Task<DataServiceResult<T[]>>> search;
        /// <summary>
        /// Set only by the four-argument constructor; with the one-argument constructor, Done and
        /// Cancel just hide the dialog.
        /// </summary>
        private Action<bool, ObservableCollection<T>> returnCallback;

        public SearchDialogViewModel(Func<string, Task<DataServiceResult<T[]>>> search)
        {
            this.search = search;
            PerformSearchCommand = new Command(LoadItemsIntoModel);
            PerformClearCommand = new Command(() =>
            {
                SearchCriteria = string.Empty;
                AvailableItems.Clear();
                IsResultItemsCountVisible = false;
            });
            SendBackSelectedItemsCommand = new Command(() =>
            {
                IsDialogVisible = false;
                returnCallback?.Invoke(true, new ObservableCollection<T>(AvailableItems.Where(item => item.IsSelected)));
            });
            CancelSelectedItemsCommand = new Command(() =>
            {
                IsDialogVisible = false;
                returnCallback?.Invoke(false, null);
            });
        }

        /// <summary>
        /// Chains to the first constructor so the commands exist, then sets the captions and
        /// callback and shows the dialog at once.
        /// </summary>
        public SearchDialogViewModel(Func<string, Task<DataServiceResult<T[]>>> search, string title,
            string searchCriteriaPlaceHolder, Action<bool, ObservableCollection<T>> completed) : this(search)
        {
            Title = title;
            SearchCriteriaPlaceHolder = searchCriteriaPlaceHolder;
            returnCallback = completed;
            IsDialogVisible = true;
        }

        private bool isDialogVisible;
        public bool IsDialogVisible
        {
            get { return isDialogVisible; }
            set { SetProperty(ref isDialogVisible, value); }
        }

        private string searchCriteriaPlaceHolder = string.Empty;
        public string SearchCriteriaPlaceHolder
        {
            get { return searchCriteriaPlaceHolder; }
            set { SetProperty(ref searchCriteriaPlaceHolder, value); }
        }

        private string searchCriteria = string.Empty;
        public string SearchCriteria
        {
            get { return searchCriteria; }
            set { SetProperty(ref searchCriteria, value); }
        }

        private string resultItemsCount = string.Empty;
        public string ResultItemsCount
        {
            get { return resultItemsCount; }
            set { SetProperty(ref resultItemsCount, value); }
        }

        private bool isResultItemsCountVisible;
        public bool IsResultItemsCountVisible
        {
            get { return isResultItemsCountVisible; }
            set { SetProperty(ref isResultItemsCountVisible, value); }
        }

        public ObservableCollection<T> AvailableItems { get; } = new ObservableCollection<T>();

        public Command PerformSearchCommand { get; }
        public Command PerformClearCommand { get; }
        public Command SendBackSelectedItemsCommand { get; }
        public Command CancelSelectedItemsCommand { get; }

        /// <summary>
        /// Runs on the search command, passing empty text for null criteria. On error the previous
        /// rows stay and only the alert is raised. On success both Models and AvailableItems are
        /// cleared and refilled, and a null Object counts as no rows. For 3 rows the count text
        /// becomes "3 items found", and no rows give "0 items found".
        /// </summary>
        private async void LoadItemsIntoModel()
        {
            IsViewModelBusy = true;
            var result = await search(SearchCriteria ?? string.Empty);
            IsViewModelBusy = false;
            if (result.IsError)
            {
                AlertExceptionMessage = result.ErrorMsg;
                SendExceptionAlert();
                return;
            }
            Models.Clear();
            AvailableItems.Clear();
            foreach (var item in result.Object ?? new T[0])
            {
                Models.Add(item);
                AvailableItems.Add(item);
            }
            ResultItemsCount = AvailableItems.Count + " items found";
            IsResultItemsCountVisible = true;
        }

        /// <summary>
        /// Virtual because MessagingCenter matches messages on the sender's compile-time type,
        /// which is SearchDialogViewModel&lt;T&gt; here; derived dialogs override it so the alert
        /// goes out under their own type.
        /// </summary>
        protected virtual void SendExceptionAlert()
        {
            MessagingCenter.Send(this, "DisplayExceptionAlert");
        }
    }
}
