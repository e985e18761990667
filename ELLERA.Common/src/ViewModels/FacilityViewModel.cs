/*
 * Backs a facility picker that lists FacilityInfo items and controls whether the picker is
 * visible. Both commands hide the picker, but only OK passes SelectedFacility, which may be null,
 * to the callback given at construction.
 */
using ELLERA.Common.Models;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace ELLERA.Common.ViewModels
{
    public class FacilityViewModel : BaseViewModel
    {
        private ObservableCollection<FacilityInfo> _facilities;
        private Action<FacilityInfo> _facilitySelectedCallback;
        private bool _isFacilityViewVisible;
        private FacilityInfo _selectedFacility;

        /// <summary>
        /// The callback must not be null, since OK invokes it without a check.
        /// </summary>
        public FacilityViewModel(Action<FacilityInfo> facilitySelectedCallback)
        {
            _facilitySelectedCallback = facilitySelectedCallback;

            // Both commands can always execute, because their CanExecute methods return true
            // unconditionally.
            CancelCommand = new Command(OnCancelCommandExecuted, CanExecuteCancelCommand);
            OkCommand = new Command(OnOkCommandExecuted, CanExecuteOkCommand);
        }

        #region Commands

        public ICommand CancelCommand { get; protected set; }

        #endregion Commands

        #region Properties

        public ObservableCollection<FacilityInfo> Facilities
        {
            get
            {
                return _facilities;
            }
            set
            {
                SetProperty(ref _facilities, value, "Facilities");
            }
        }

        public bool IsFacilityViewVisible
        {
            get
            {
                return _isFacilityViewVisible;
            }
            set
            {
                SetProperty(ref _isFacilityViewVisible, value, "IsFacilityViewVisible");
            }
        }
        public ICommand OkCommand { get; protected set; }

        public FacilityInfo SelectedFacility
        {
            get
            {
                return _selectedFacility;
            }
            set
            {
                SetProperty(ref _selectedFacility, value, "SelectedFacility");
            }
        }
        #endregion Properties

        #region Methods

        private bool CanExecuteCancelCommand()
        {
            return true;
        }

        private bool CanExecuteOkCommand()
        {
            return true;
        }

        private void OnCancelCommandExecuted()
        {
            // Cancel only hides the view; the callback is not invoked and SelectedFacility keeps
            // its value.
            IsFacilityViewVisible = false;
        }

        private void OnOkCommandExecuted()
        {
            // The view is hidden before the callback runs, so the callback sees
            // IsFacilityViewVisible already false.
            IsFacilityViewVisible = false;

            _facilitySelectedCallback.Invoke(SelectedFacility);
        }

        #endregion Methods
    }
}
