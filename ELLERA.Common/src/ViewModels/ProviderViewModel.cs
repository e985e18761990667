/*
 * Holds the state of a provider picker: whether it is visible, the provider list and the chosen
 * provider. OK hides the view and passes SelectedProvider, which may be null, to the callback
 * given at construction. Cancel only hides the view. Both commands can always execute.
 */
using System;
using System.Windows.Input;
using ELLERA.Common.Models;

using System.Collections.ObjectModel;

namespace ELLERA.Common.ViewModels
{
	public class ProviderViewModel : BaseViewModel
	{
        #region instance var

		private bool _isProviderViewVisible;
        private ObservableCollection<ProviderInfo> _providers = null;
        private System.Action<ProviderInfo> _providerSelectedCallback;


        private ProviderInfo _selectedProvider;

        #endregion instance var
        #region constructor

       public ProviderViewModel(System.Action<ProviderInfo> facilitySelectedCallback)
		{
            _providerSelectedCallback = facilitySelectedCallback;
			// The commands are built once here; their can-execute checks always return true.
			this.CancelCommand = new Xamarin.Forms.Command(this.OnCancelCommandExecuted, this.CanExecuteCancelCommand);
			this.OkCommand = new Xamarin.Forms.Command(this.OnOkCommandExecuted, this.CanExecuteOkCommand);
		}
        #endregion constructor

        #region properties

		public ICommand CancelCommand { get; protected set; }

		public bool IsProviderViewVisible
		{
			get { return _isProviderViewVisible; }
			set
			{
				this.SetProperty(ref _isProviderViewVisible, value, "IsProviderViewVisible");
			}
		}

		public ICommand OkCommand { get; protected set; }

        public ObservableCollection<ProviderInfo> Providers
        {
            get { return _providers; }
            // Replacing the list raises a change for Providers; edits inside the collection are
            // reported by the ObservableCollection itself.
            set { SetProperty(ref _providers, value, nameof(Providers)); }
        }

        public ProviderInfo SelectedProvider
        {
            get { return _selectedProvider; }
            set { SetProperty(ref _selectedProvider, value, nameof(SelectedProvider)); }
        }

        #endregion properties  

        #region methods

        bool CanExecuteCancelCommand()
		{
			return true;
		}

		bool CanExecuteOkCommand()
		{
			return true;
		}

		void OnCancelCommandExecuted()
		{
			// The callback is not called, so the caller gets no notice of a cancel.
			this.IsProviderViewVisible = false;
		}

		void OnOkCommandExecuted()
		{
			// The view is hidden before the callback runs, so the callback sees it already closed.
			this.IsProviderViewVisible = false;
            _providerSelectedCallback(SelectedProvider);
		}

        #endregion methods

    }
}
