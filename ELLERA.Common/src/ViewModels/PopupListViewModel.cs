/*
 * Loads either providers or resources, chosen by T, then shows sorted copies and returns the items
 * the user checked through a callback. The constructor subscribes to "LoginComplete" and "Models
 * Loaded" and runs the inherited LoadModelsCommand at once. LoadItemsIntoModel calls the matching
 * data service, fills Models, and broadcasts "Models Loaded". ModelsLoaded receives that message
 * and, if it came from this instance, rebuilds AvailableItems as sorted copies and sends
 * "PopupItems Loaded". Any T other than ProviderInfo or ResourceInfo makes LoadItemsIntoModel
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELLERA.Common.Helpers;
using ELLERA.Common.Services;
using System.Linq;
using Xamarin.Forms;
using ELLERA.Common.Models;
using Xamarin.Essentials;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// class allows the as casts, ISelectable supplies IsSelected for the selection commands, and
    /// new() lets ModelsLoaded create fresh copies.
    /// </summary>
    public class PopupListViewModel<T> : BaseViewModel<T> where T : class , ISelectable, new()
    {
        #region private members         

        private System.Action<ObservableCollection<T>> returnCallback;
        private ObservableCollection<T> selectedItems;
        private ObservableCollection<T> availableItems;
        public ObservableCollection<T> SelectedItems
        {
            get { return selectedItems; }
            set { selectedItems = value; }
        }
        public ObservableCollection<T> AvailableItems
        {
            get { return availableItems; }
            set { availableItems = value; }
        }
        /// <summary>
        /// Held while Models is filled and while AvailableItems is rebuilt, within this instance.
        /// </summary>
        private readonly object syncLock = new object();
        #endregion private members

        public PopupListViewModel(System.Action<ObservableCollection<T>> callback)
        {
            AvailableItems = new ObservableCollection<T>();
            SelectedItems = new ObservableCollection<T>();
            returnCallback = callback;
            // Handling messages.
            MessagingCenter.Subscribe<BaseViewModel>(this, "LoginComplete", (o) =>
            {
                // Calls LoadItemsIntoModel directly; as an async void method it runs up to its
                // first await and then returns.
                new Action(LoadItemsIntoModel).Invoke();
            });
            MessagingCenter.Subscribe<BaseViewModel>(this, "Models Loaded", ModelsLoaded);

            LoadModelsCommand.Execute(null);
        }

        /// <summary>
        /// On a service error it prefixes the message and raises the alert, but still finishes
        /// normally. Models stays empty and "Models Loaded" is still sent, which ModelsLoaded
        /// ignores for an empty list.
        /// </summary>
        protected async void LoadItemsIntoModel()
        {
            IsViewModelBusy = true;
            this.Models.Clear();
            this.OnPropertyChanged("Models");

            string errMsg = null;

            // T is exactly ProviderInfo here, so p as T is never null for a non-null p.
            if (typeof(T) == typeof(ProviderInfo))
            {
                DataServiceResult<ProviderInfo[]> providersResult = await XFApp.dsProvider.GetProvidersAsync();
                if (providersResult.IsError)
                {
                    errMsg = "Error loading provider list: " + providersResult.ErrorMsg;
                }
                else
                {
                    lock (syncLock)
                    {
                        foreach (var p in providersResult.Object)
                        {
                            this.Models.Add(p as T);
                        }
                    }
                }
            }
            else if (typeof(T) == typeof(ResourceInfo))
            {
                DataServiceResult<ResourceInfo[]> resourceResult = await XFApp.dsProvider.GetResourcesAsync();
                if (resourceResult.IsError)
                {
                    errMsg = "Error loading resource list: " + resourceResult.ErrorMsg;
                }
                else
                {
                    lock (syncLock)
                    {
                        foreach (var p in resourceResult.Object)
                        {
                            this.Models.Add(p as T);
                        }
                    }
                }
            }
            else
            {
                // Thrown after Models has been cleared and before any message is sent.
                throw new NotSupportedException("Unsupported item type: " + typeof(T).Name);
            }
            if (errMsg != null)
            {
                AlertExceptionMessage = errMsg;
                MessagingCenter.Send(this, "DisplayExceptionAlert");
            }
            IsViewModelBusy = false;
            this.OnPropertyChanged("Models");
            // Sent typed as BaseViewModel, so every instance of any T that subscribed receives it;
            // ModelsLoaded filters by type and key.
            MessagingCenter.Send<BaseViewModel>(this, "Models Loaded");
        }

        private void ModelsLoaded(BaseViewModel bvm)
        {
            // Ignores messages from other instances and other T. An empty load leaves the previous
            // AvailableItems in place and sends no "PopupItems Loaded".
            if (bvm is PopupListViewModel<T> && bvm.InstanceKey == InstanceKey)
            {
                if (((PopupListViewModel<T>)bvm).Models.Count > 0)
                {
                    lock (syncLock)
                    {
                        AvailableItems.Clear();

                        if (typeof(T) == typeof(ProviderInfo))
                        {
                            // Sorts by LastName, so "Adams" comes before "Brown". It copies only
                            // the name fields, UserId and Phone into new objects, so checking
                            // items in AvailableItems never changes the objects in Models.
                            List<ProviderInfo> providers = ((PopupListViewModel<T>)bvm).Models.Select(item => item as ProviderInfo).OrderBy(one => one.LastName).ToList<ProviderInfo>();
                            foreach (ProviderInfo p in providers)
                            {
                                T temp = new T();
                                ProviderInfo pi = temp as ProviderInfo;
                                pi.FirstName = p.FirstName;
                                pi.MiddleName = p.MiddleName;
                                pi.LastName = p.LastName;
                                pi.UserId = p.UserId;
                                pi.Phone = p.Phone;
                                AvailableItems.Add(temp);
                            }
                        }
                        else if (typeof(T) == typeof(ResourceInfo))
                        {
                            // Resources are sorted by Name and copied with only Id and Name.
                            List<ResourceInfo> resources = ((PopupListViewModel<T>)bvm).Models.Select(item => item as ResourceInfo).OrderBy(one => one.Name).ToList<ResourceInfo>();
                            foreach (ResourceInfo r in resources)
                            {
                                T temp = new T();
                                ResourceInfo ri = temp as ResourceInfo;
                                ri.Id = r.Id;
                                ri.Name = r.Name;
                                AvailableItems.Add(temp);
                            }
                        }
                    }
                    MessagingCenter.Send(this, "PopupItems Loaded");
                }
            }
        }

        #region commands

        private Command processSelectedItemsCommand;
        public const string ProcessSelectedItemsCommandPropertyName = "ProcessSelectedItemsCommand";
        public Command ProcessSelectedItemsCommand
        {
            get
            {
                return processSelectedItemsCommand
                    ?? (processSelectedItemsCommand = new Command(ExecuteProcessSelectedItemsCommand()));
            }
        }

        /// <summary>
        /// Rebuilds SelectedItems from the IsSelected flags, in AvailableItems order.
        /// </summary>
        protected System.Action ExecuteProcessSelectedItemsCommand()
        {
            return new System.Action(() =>
            {
                SelectedItems.Clear();
                foreach (T item in AvailableItems)
                {
                    if (item.IsSelected == true)
                    {
                        SelectedItems.Add(item);
                    }
                }
            });
        }
        private Command sendBackSelectedItemsCommand;
        public const string SendBackSelectedItemsCommandPropertyName = "SendBackSelectedItemsCommand";
        public Command SendBackSelectedItemsCommand
        {
            get
            {
                return sendBackSelectedItemsCommand
                    ?? (sendBackSelectedItemsCommand = new Command(ExecuteSendBackSelectedItemsCommand()));
            }
        }

        protected System.Action ExecuteSendBackSelectedItemsCommand()
        {
            return new System.Action(() =>
            {
                SelectedItems.Clear();
                foreach (T item in AvailableItems)
                {
                    if (item.IsSelected == true)
                    {
                        SelectedItems.Add(item);
                    }
                }

                // Passes this instance's own SelectedItems collection, not a copy, so a later
                // rebuild clears what the caller received.
                returnCallback(this.SelectedItems);
            });
        }

        public const string AllItemsPropertyName = "AllItems";
        public ObservableCollection<T> AllItems
        {
            get { return this.Models; }
        }

        #endregion commands

    }
}
