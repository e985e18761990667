/*
 * Shows a generic pick-one list dialog. When T is CaseInfo, it also sorts the cases by CaseNumber
 * in descending order and splits off the closed cases. AllItems holds every entry, Items the
 * visible open ones and ClosedItems the closed ones. ShowClosedCases switches ItemCount between
 * the two lists and broadcasts HideShowClosedCasesChanged through MessagingCenter. Choosing a new
 * item while the dialog is visible runs OkCommand, which hides the dialog and calls back with true
 * and the item. Cancel calls back with false and null. An optional delegate picks a default from
 * AllItems at construction and again in ResetSelectedDefault.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    public class DialogSimpleListCaseViewModel<T> : BaseViewModel where T : class, new()
    {
        Action<bool, T> callback = null;

        bool _isDialogVisible = false;
        ObservableCollection<T> _items = null;
        ObservableCollection<T> _allItems = null;
        ObservableCollection<T> _closedItems = null;
        
        T _selectedItem = null;
        private Func<ObservableCollection<T>, T> SetDefaultDelegate = null;

        bool _showClosedCases = false;
        int itemCount = 1;
        bool _showClosedCasesSwitch = false;

        public DialogSimpleListCaseViewModel() : base()
        {

        }

        public DialogSimpleListCaseViewModel(string title, ObservableCollection<T> items, 
            Action<bool, T> selectedItemCallback, 
            Func<ObservableCollection<T>, T> setDefaultDelegate = null,
            bool bEnableShowClosedCases = false)
        {
            // Visibility stays false until the end of the constructor. Assigning the default
            // selection below therefore does not trigger the automatic confirm in SelectedItem.
            IsDialogVisible = false;
            ShowClosedCasesSwitch = bEnableShowClosedCases;
            this.Title = title;
            callback = selectedItemCallback;

            CancelCommand = new Command(OnCancelCommandExecuted);
            OkCommand = new Command(OnOkCommandExecuted);
            DoneCommand = new Command(OnDoneCommandExecuted);

            //we need to sort CaseInfo objects by case number:
            List<CaseInfo> CaseInfoItems = GetListOfCaseInfo(items);
            // Sorting is done only for CaseInfo. For any other T, the list from GetListOfCaseInfo
            // holds only nulls and is not used.
            if (typeof(T) == typeof(CaseInfo)) CaseInfoItems.Sort(new GenericComparer<CaseInfo>("CaseNumber", GenericComparer<CaseInfo>.SortOrder.Descending));
            // For any other T, Items and AllItems are the very collection passed in, and no
            // entries are set aside as closed.
            Items = AllItems = items;
            ClosedItems = new ObservableCollection<T>();
            if (typeof(T) == typeof(CaseInfo))
            {
                // Fresh collections are filled in sorted order. Closed cases are first gathered
                // and then removed in a separate loop, because removing from Items while
                // enumerating it would throw.
                Items = new ObservableCollection<T>();
                AllItems = new ObservableCollection<T>();
                foreach (CaseInfo caseInfo in CaseInfoItems)
                {
                    Items.Add(caseInfo as T);
                    AllItems.Add(caseInfo as T);
                }

                foreach (var s in Items)
                {
                    var info = s as CaseInfo;
                    if (info.CaseClosed)
                    {
                        ClosedItems.Add(s);
                    }
                }

                foreach (var s in ClosedItems)
                {
                    Items.Remove(s);
                }
            }
            if (setDefaultDelegate != null)
            {
                SetDefaultDelegate = setDefaultDelegate;
                SelectedItem = setDefaultDelegate.Invoke(AllItems);
                // If the default is a closed case and the switch is enabled, closed cases are
                // shown. The count then covers AllItems, which holds the default.
                var x = SelectedItem as CaseInfo;
                if (x != null)
                {
                    if (x.CaseClosed)
                    {
                        if (ShowClosedCasesSwitch)
                            ShowClosedCases = true;
                    }
                }
            }
            // For example, five cases with two closed give an ItemCount of 5 when closed cases are
            // shown and 3 when they are hidden.
            if (ShowClosedCases && AllItems != null)
            {
                ItemCount = AllItems.Count;
            }
            else if (Items != null)
            {
                ItemCount = Items.Count;
            }

            IsDialogVisible = true;
        }
        /// <summary>
        /// Waits 100 ms, then reapplies the default. If the default equals the current selection,
        /// the setter returns early. If it differs while the dialog is visible, the dialog is
        /// confirmed at once.
        /// </summary>
        public async void ResetSelectedDefault()
        {
            if (SetDefaultDelegate != null)
            {
                await Task.Delay(100);
                SelectedItem = SetDefaultDelegate.Invoke(AllItems);
            }
        }
        /// <summary>
        /// An item that is not a CaseInfo adds a null, so the result always has the same count as
        /// items.
        /// </summary>
        private List<CaseInfo> GetListOfCaseInfo(ObservableCollection<T> items)
        {
            List<CaseInfo> CaseInfoItems = new List<CaseInfo>();
            foreach (T item in items)
            {
                var caseInfo = item as CaseInfo;
                CaseInfoItems.Add(caseInfo);
            }
            return CaseInfoItems;
        }

        public ICommand CancelCommand { get; protected set; }
        public ICommand DoneCommand { get; protected set; }

        public bool IsDialogVisible
        {
            get { return _isDialogVisible; }
            set
            {
                SetProperty(ref _isDialogVisible, value);
            }
        }

        public int ItemCount
        {
            get { return itemCount; }
            set
            {
                SetProperty(ref itemCount, value);
            }
        }

        public ObservableCollection<T> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }

        public ObservableCollection<T> AllItems
        {
            get { return _allItems; }
            set
            {
                SetProperty(ref _allItems, value);
            }
        }

        public ObservableCollection<T> ClosedItems
        {
            get { return _closedItems; }
            set
            {
                SetProperty(ref _closedItems, value);
            }
        }

        public ICommand OkCommand { get; protected set; }

        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Because T is a class, == compares references. Picking the item that is already
                // selected neither notifies nor confirms.
                if (_selectedItem == value)
                    return;
                SetProperty(ref _selectedItem, value);
                
                //Selecting an item confirms the dialog without tapping OK
                if (value != null && _isDialogVisible)
                {
                    OkCommand.Execute(null);
                }
            }
        }

        public bool ShowClosedCases
        {
            get { return _showClosedCases; }
            set
            {
                SetProperty(ref _showClosedCases, value);
                // The message is sent in both branches with the current SelectedItem. It is
                // skipped only when the needed list is null.
                if (value && AllItems != null)
                {
                    ItemCount = AllItems.Count;
                    MessagingCenter.Send<BaseViewModel, T>(this, "HideShowClosedCasesChanged",SelectedItem);
                }
                else if (Items != null)
                {
                    ItemCount = Items.Count;
                    MessagingCenter.Send<BaseViewModel, T>(this, "HideShowClosedCasesChanged", SelectedItem);
                }
            }
        }

        public bool ShowClosedCasesSwitch
        {
            get { return _showClosedCasesSwitch; }
            set
            {
                SetProperty(ref _showClosedCasesSwitch, value);
            }
        }

        protected T GetObject()
        {
            return new T();
        }

        /// <summary>
        /// The dialog is hidden before the callback runs, and the callback receives no item.
        /// </summary>
        void OnCancelCommandExecuted()
        {
            IsDialogVisible = false;
            callback(false, null);
        }

        void OnDoneCommandExecuted()
        {
        }

        /// <summary>
        /// The dialog is hidden first and then reports the current SelectedItem. This may be null
        /// when OK is tapped with nothing chosen.
        /// </summary>
        void OnOkCommandExecuted()
        {
            IsDialogVisible = false;
            callback(true, SelectedItem);
        }

    }
}
