using ELLERA.Common.Models;
using System;
using System.Collections.ObjectModel;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// A pick-one list dialog: the list dialog of DialogSimpleListCaseViewModel without the case
    /// additions. Selecting a row while the dialog is shown confirms it.
    /// </summary>
    public class DialogSimpleListViewModel<T> : DialogSimpleListCaseViewModel<T> where T : class, new()
    {
        public DialogSimpleListViewModel() : base()
        {

        }

        public DialogSimpleListViewModel(string dialogTitle, ObservableCollection<T> itemList, Action<bool, T> completed,
            Func<ObservableCollection<T>, T> selectedItemEvaluator = null)
            : base(dialogTitle, itemList, completed, selectedItemEvaluator)
        {

        }
    }

    /// <summary>
    /// The facility list dialog (DialogFacilityListView).
    /// </summary>
    public class DialogFacilityListViewModel : DialogSimpleListViewModel<FacilityInfo>
    {
    }
}
