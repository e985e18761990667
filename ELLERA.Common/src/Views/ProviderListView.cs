/*
 * Builds a provider picker panel. The constructor binds a new ProviderListViewModel, shows a
 * translucent tappable frame with a "Providers" title, and subscribes to the "Providers Loaded"
 * message. When that message comes from this view's own view model with at least one provider,
 * HandleProvidersLoaded replaces the content with a RelativeLayout holding a fresh tappable frame,
 * a caret image and a white framed ListView of providers. Picking a row toggles IsSelected in
 * multi-select mode; in single-select mode it marks only that row and runs
 * SendBackSelectedProvidersCommand at once. CreateDTForList supplies the row template and is
 * reassigned after every pick.
 */
using System;
using Xamarin.Forms;
using Common.Controls;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;
using System.Collections.ObjectModel;

namespace ELLERA.Common.Views
{
    class ProviderListView : ContentView
    {
        private bool isMultiSelectEnabled;

        /// <summary>
        /// Yields null when the binding context is not a BaseViewModel&lt;ProviderInfo&gt;.
        /// </summary>
        BaseViewModel<ProviderInfo> ViewModel => BindingContext as BaseViewModel<ProviderInfo>;
        bool IsMultiSelectEnabled
        {
            get { return isMultiSelectEnabled; }
            set { isMultiSelectEnabled = value; }
        }


        /// <summary>
        /// The multi-select flag is fixed for the life of the view; callback and shouldLoadModel go
        /// unchanged to the view model.
        /// </summary>
        public ProviderListView(Action<ObservableCollection<ProviderInfo>> callback, Boolean isMultiSelect, bool shouldLoadModel = false)
        {
            IsMultiSelectEnabled = isMultiSelect;
            BindingContext = new ProviderListViewModel(callback, shouldLoadModel);
            // The empty label gives the frame content, so it acts as a translucent tappable
            // backdrop whose tap runs the view model's command.
            var topFrame = new Frame
            {
                Content = new Label { Text = "" },
                OutlineColor = Color.FromRgb(6, 104, 207),
                BackgroundColor = Color.FromRgba(0, 0, 0, .4),
                HasShadow = true,
            };
            topFrame.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = ((ProviderListViewModel)BindingContext).SendBackSelectedProvidersCommand
            });

            var lblTitle = new Label
            {
                Text = "Providers",
                TextColor = Color.White,
                Font = Font.SystemFontOfSize(20, FontAttributes.Bold),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };

            // The first OnPlatform argument is the iOS value, so only iOS gets a top padding of
            // 20; the other platforms get 0.
            Padding = new Thickness(10, Device.OnPlatform<int>(20, 0, 0), 10, 5);

            var tempGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },

                BackgroundColor = Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Both children sit in cell 0,0, so the title is drawn over the frame.
            tempGrid.Children.Add(topFrame, 0, 0);
            tempGrid.Children.Add(lblTitle, 0, 0);

            Content = tempGrid;

            // The subscription accepts messages from any ProviderListViewModel, so the handler
            // must check the sender.
            MessagingCenter.Subscribe<ProviderListViewModel>(this, "Providers Loaded", HandleProvidersLoaded);
        }

        public void HandleProvidersLoaded(ProviderListViewModel vm)
        {
            // Reference comparison ensures that only this view's own view model can rebuild its
            // content.
            if(vm == BindingContext)
            {
                // With an empty provider list the content is left as the title-only grid.
                if (vm.AvailableProviders.Count > 0)
                {
                    // A new frame is built because the first one still belongs to the grid that is
                    // about to be replaced.
                    var topFrame = new Frame
                    {
                        Content = new Label { Text = "" },
                        OutlineColor = Color.FromRgb(6, 104, 207),
                        BackgroundColor = Color.FromRgba(0, 0, 0, .4),
                        HasShadow = true,
                    };
                    topFrame.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = ((ProviderListViewModel)BindingContext).SendBackSelectedProvidersCommand
                    });

                    var lvProviders = new ListView();
                    lvProviders.ItemsSource = vm.AvailableProviders;
                    lvProviders.ItemSelected += (sender1, args) =>
                    {
                        // Clearing SelectedItem below raises ItemSelected again with a null item;
                        // this guard ignores that second event.
                        if (args.SelectedItem != null)
                        {
                            if (IsMultiSelectEnabled)
                            {
                                ((ProviderInfo)args.SelectedItem).IsSelected = !((ProviderInfo)args.SelectedItem).IsSelected;
                                // Reassigning the template makes the list recreate its cells, so
                                // each check image is rebound to the current IsSelected value.
                                lvProviders.ItemTemplate = CreateDTForList();
                                // Clearing the selection lets the same row be tapped again to
                                // toggle it back.
                                lvProviders.SelectedItem = null;
                            }
                            else
                            {
                                ((ProviderInfo)args.SelectedItem).IsSelected = true;

                                // Example: rows A, B and C with A selected; tapping C sets C to
                                // true and A to false, and B stays false.
                                foreach (var provider in lvProviders.ItemsSource)
                                {
                                    if(provider != args.SelectedItem)
                                    {
                                        if (((ProviderInfo)provider).IsSelected)
                                        {
                                            ((ProviderInfo)provider).IsSelected = false;
                                        }
                                    }
                                }

                                lvProviders.ItemTemplate = CreateDTForList();
                                ((ProviderListViewModel)ViewModel).SendBackSelectedProvidersCommand.Execute(null);
                                lvProviders.SelectedItem = null;

                            }


                        }
                    };
                    lvProviders.ItemTemplate = CreateDTForList();

                    // The list sits in a fixed 210 by 170 scrolling box.
                    var providerCloseStack = new ScrollView
                    {
                        HeightRequest = 170,
                        WidthRequest = 210,
                        Orientation = ScrollOrientation.Vertical,
                        Content = lvProviders

                    };

                    // All three platform arguments name the same file.
                    var carat = new Image
                    {
                        Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("CaratTop.png"), ImageSource.FromFile("CaratTop.png"), ImageSource.FromFile("CaratTop.png"))
                    };

                    var providerFrame = new Frame
                    {
                        Padding = 5,
                        OutlineColor = Color.FromRgb(6, 104, 207),
                        Content = providerCloseStack,
                        BackgroundColor = Color.White,
                        HasShadow = true,
                    };

                    var main = new RelativeLayout();
                    // The backdrop fills the whole layout, so any tap outside the popup lands on
                    // it and runs the command.
                    main.Children.Add(
                        topFrame,
                        xConstraint: Constraint.Constant(0),
                        yConstraint: Constraint.Constant(0),
                        widthConstraint: Constraint.RelativeToParent(parent =>
                        {
                            return parent.Width;
                        }),
                        heightConstraint: Constraint.RelativeToParent(parent =>
                        {
                            return parent.Height;
                        })
                    );
                    // The popup's left edge sits 250 units in from the parent's right edge and 145
                    // units from the top.
                    main.Children.Add(
                         providerFrame,
                         xConstraint: Constraint.RelativeToParent(parent =>
                         {
                             return parent.Width - (250);
                         }),
                         yConstraint: Constraint.Constant(145)
                    );
                    // The caret is placed at x 132 and y 122, which is 23 units above the popup's
                    // top edge.
                    main.Children.Add(
                        carat,
                        xConstraint: Constraint.Constant(132),
                        yConstraint: Constraint.Constant(0 + 122)
                    );

                    Content = main;
                }
            }
        }

        /// <summary>
        /// Each call returns a new template; every row is a four-column grid with a 15-unit left
        /// gutter, the name in a star column, the check image in an auto column and a 3-unit right
        /// margin, and the first and last columns stay empty.
        /// </summary>
        private DataTemplate CreateDTForList()
        {
            DataTemplate dt = new DataTemplate(() =>
            {
                Grid g = new Grid
                {
                    RowDefinitions =
                        {
                            new RowDefinition {Height = GridLength.Auto}
                        },
                    ColumnDefinitions =
                        {
                        new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = new GridLength(3, GridUnitType.Absolute)}
                        },

                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0
                };

                var img = new Image
                {
                    Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("bluecheck.png"), ImageSource.FromFile("bluecheck.png"), ImageSource.FromFile("bluecheck.png"))
                };
                // The check image's visibility is bound to IsSelected, so it appears only on
                // selected providers.
                img.SetBinding(Image.IsVisibleProperty, new Binding("IsSelected", BindingMode.TwoWay));

                var label = new Label
                {
                    TextColor = Color.Black,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center
                };
                // Binds the row text to the provider's Name property.
                label.SetBinding(Label.TextProperty, "Name");

                g.Children.Add(label, 1, 0);
                g.Children.Add(img, 2, 0);

                return new ViewCell
                {
                    View = g
                };

            });

            return dt;
        }
    }
}
