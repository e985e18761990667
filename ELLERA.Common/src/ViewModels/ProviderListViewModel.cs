/*
 * Specializes the generic popup list for providers. It exposes the base list and send-back command
 * under provider names, and turns the base class's "PopupItems Loaded" message into a "Providers
 * Loaded" message sent with this view model as sender.
 */
using System;
using System.Collections.ObjectModel;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// The provider popup list (ProviderListView): PopupListViewModel over providers, announcing
    /// "Providers Loaded" when its list is filled.
    /// </summary>
    public class ProviderListViewModel : PopupListViewModel<ProviderInfo>
    {
        public ProviderListViewModel(Action<ObservableCollection<ProviderInfo>> callback, bool shouldLoadModel) : base(callback)
        {
            // Every instance subscribes to the same message, so the equality check stops one
            // list's load from announcing another list.
            MessagingCenter.Subscribe<PopupListViewModel<ProviderInfo>>(this, "PopupItems Loaded", (o) =>
            {
                if (o == this)
                    MessagingCenter.Send(this, "Providers Loaded");
            });
            if (shouldLoadModel)
                LoadItemsIntoModel();
        }

        public ObservableCollection<ProviderInfo> AvailableProviders => AvailableItems;

        public Command SendBackSelectedProvidersCommand => SendBackSelectedItemsCommand;
    }
}
