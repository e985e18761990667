/*
 * Reuses the search dialog unchanged except for its error alert, which is sent with
 * SearchMultiItemViewModel<T> as the MessagingCenter sender type.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// Search dialog for MultiLink / Linked Transaction items.
    /// </summary>
    public class SearchMultiItemViewModel<T> : SearchDialogViewModel<T> where T : class, ISelectable, new()
    {
        public SearchMultiItemViewModel(Func<string, Task<DataServiceResult<T[]>>> search) : base(search)
        {
        }

        public SearchMultiItemViewModel(Func<string, Task<DataServiceResult<T[]>>> search, string title,
            string searchCriteriaPlaceHolder, Action<bool, ObservableCollection<T>> completed)
            : base(search, title, searchCriteriaPlaceHolder, completed)
        {
        }

        /// <summary>
        /// Subscribers registered for SearchMultiItemViewModel&lt;T&gt; receive this alert; those
        /// registered only for the base dialog type do not.
        /// </summary>
        protected override void SendExceptionAlert()
        {
            MessagingCenter.Send(this, "DisplayExceptionAlert");
        }
    }
}
