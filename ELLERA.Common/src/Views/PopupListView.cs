/*
 * Generic popup that lets the user toggle IsSelected on a list of items. The constructor makes a
 * PopupListViewModel from the callback, sets it as binding context, shows a translucent backdrop
 * whose tap runs SendBackSelectedItemsCommand, and subscribes to the "PopupItems Load Completed"
 * message. When that message comes from this popup's own view model with a non-empty
 * AvailableItems, HandlePopupItemsLoaded replaces the content with a RelativeLayout of backdrop,
 * white-framed ListView and caret image. Row templates come from CreateDTForList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ELLERA.Common.Models;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class PopupListView<T> : ContentView where T : class, ISelectable, new()
    {
        BaseViewModel<T> ViewModel
        {
            get
            {
                return this.BindingContext as BaseViewModel<T>;
            }
        }

        public PopupListView(Action<ObservableCollection<T>> callback)
        {
            this.BindingContext = new PopupListViewModel<T>(callback);

            //  We need to ensure we can completely cover underlying page.  So placing the popup listview inside a grid with one enry.

            var listViewHolder = new Frame
            {
                Content = new Label { Text = "" },
                OutlineColor = Color.FromRgb(6, 104, 207),
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
                HasShadow = true,
            };
            // Tapping anywhere on the backdrop frame executes the view model's
            // SendBackSelectedItemsCommand.
            listViewHolder.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ((PopupListViewModel<T>)(this.BindingContext)).SendBackSelectedItemsCommand });

            // Title comes from T's full type name, cut at the first "Info" with "s" appended:
            // "A.BookInfo" becomes "A.Books"; names without Info stay as they are.
            string titleString = (new T()).GetType().ToString();
            if (titleString.Contains("Info"))
            {
                titleString = titleString.Substring(0, titleString.IndexOf("Info")) + "s";
            }

            var pleaseWaitLabel = new Label
            {
                Text = titleString,
                TextColor = Color.White,
                Font = Font.SystemFontOfSize(20, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.Center
            };

            // Only iOS gets 20 units of top padding; Android and WinPhone get 0.
            this.Padding = new Thickness(0, Device.OnPlatform<int>(20, 0, 0), 0, 0);

            var someGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            someGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            someGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            someGrid.BackgroundColor = Color.Transparent;
            someGrid.ColumnSpacing = 1;
            someGrid.RowSpacing = 1;
            someGrid.Padding = 0;
            someGrid.Children.Add(listViewHolder, 0, 0);

            this.Content = someGrid;

            // Any PopupListViewModel<T> sending this message reaches every subscribed popup, so
            // the handler must filter by its own binding context.
            MessagingCenter.Subscribe<PopupListViewModel<T>>(this, "PopupItems Load Completed", (s) =>
            {
                HandlePopupItemsLoaded(s);
            });
        }

        public void HandlePopupItemsLoaded(PopupListViewModel<T> vm)
        {
            // Reference comparison makes only this popup's view model rebuild it; an empty
            // AvailableItems leaves the plain backdrop in place.
            if (vm == this.BindingContext && vm.AvailableItems.Count > 0)
            {
                // A fresh backdrop with the same tap command is needed, because setting Content
                // below discards the grid and its original frame.
                var listViewHolder = new Frame
                {
                    Content = new Label { Text = "" },
                    OutlineColor = Color.FromRgb(6, 104, 207),
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
                    HasShadow = true,
                };
                listViewHolder.GestureRecognizers.Add(new TapGestureRecognizer() { Command = ((PopupListViewModel<T>)(this.BindingContext)).SendBackSelectedItemsCommand });

                // The 210 width matters for placement below: 105 is half of it, used to centre the
                // wrapper on non-phone idioms.
                var lvItems = new ListView
                {
                    HasUnevenRows = true,
                    HeightRequest = 170,
                    WidthRequest = 210,
                };

                lvItems.ItemsSource = vm.AvailableItems;
                lvItems.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>((object sender1, SelectedItemChangedEventArgs args) =>
                {
                    // Clearing SelectedItem re-raises ItemSelected with null, which this guard
                    // ignores; clearing also lets the same row be tapped again to undo its toggle.
                    if (args.SelectedItem != null)
                    {
                        lvItems.SelectedItem = null;
                        ((T)args.SelectedItem).IsSelected = !(((T)args.SelectedItem).IsSelected);
                    }
                });
                lvItems.ItemTemplate = CreateDTForList();

                var caratTop = new Image
                {
                    Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("CaratTop.png"),
                        Android: ImageSource.FromFile("CaratTop.png"),
                        WinPhone: ImageSource.FromFile("CaratTop.png")),
                };

                var listViewWrapper = new Frame()
                {
                    Content = lvItems,
                    Padding = 5,

                    OutlineColor = Color.FromRgb(6, 104, 207),
                    BackgroundColor = Color.White,
                    HasShadow = true,
                };

                // https://blog.xamarin.com/centering-and-rotating-elements-using-relativechildconstraints/

                var relativeLayout = new RelativeLayout();

                // The backdrop spans the whole layout, so taps outside the list land on it and
                // trigger its command.
                relativeLayout.Children.Add(listViewHolder,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                    );

                // On phones the list sits at x 20, y 166; elsewhere it is centred, e.g. an
                // 768-wide backdrop gives x = 384 - 105 = 279, with y 145.
                relativeLayout.Children.Add(listViewWrapper,
                    Constraint.RelativeToView(listViewHolder, (parent, sibling) => { return (Device.Idiom == TargetIdiom.Phone) ? 20 : sibling.Width / 2 - 105; }),
                    Constraint.Constant((Device.Idiom == TargetIdiom.Phone) ? 166 : 145)
                    );

                // The caret sits 23 units above the list on both idioms (143 vs 166, 122 vs 145),
                // at x 50 on phones or centred on its own width elsewhere.
                relativeLayout.Children.Add(caratTop,
                    Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone) ? 50 : (parent.Width / 2 - caratTop.Width / 2); }),
                    Constraint.Constant((Device.Idiom == TargetIdiom.Phone) ? 143 : 122)
                    );

                this.Content = relativeLayout;
            }
        }

        DataTemplate CreateDTForList()
        {

            // Each cell is a four-column grid: 15-unit left gutter, star-width name, auto-width
            // checkmark and 3-unit right margin; only columns 1 and 2 hold views.
            DataTemplate cellDataTemplate = new DataTemplate(() =>
           {
               var gridForList = new Grid();

               gridForList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
               gridForList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
               gridForList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
               gridForList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
               gridForList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) });

               gridForList.BackgroundColor = Color.Transparent;
               gridForList.ColumnSpacing = 1;
               gridForList.RowSpacing = 1;
               gridForList.Padding = 0;

               var nameLabel = new Label()
               {
                   TextColor = Color.Black,
                   XAlign = TextAlignment.Start,
                   YAlign = TextAlignment.Center,
                   LineBreakMode = LineBreakMode.WordWrap
               };
               // Binds to each item's Name property; if the item has none, the label stays empty.
               nameLabel.SetBinding(Label.TextProperty, "Name");

               var checkMarkIndicator = new Image
               {
                   Source = Device.OnPlatform(
                        iOS: ImageSource.FromFile("checkmark_blue.png"),
                        Android: ImageSource.FromFile("checkmark_blue.png"),
                        WinPhone: ImageSource.FromFile("checkmark_blue.png")),
                   Scale = 0.50,
                   VerticalOptions = LayoutOptions.Center,
               };
               // Opacity follows IsSelected one way; it refreshes after the tap handler flips the
               // flag only if the item raises property change notifications.
               checkMarkIndicator.SetBinding(Image.OpacityProperty, new Binding("IsSelected", BindingMode.OneWay));

               gridForList.Children.Add(nameLabel, 1, 0);
               gridForList.Children.Add(checkMarkIndicator, 2, 0);

               return new ViewCell { View = gridForList };
           });

            return cellDataTemplate;
        }
    }
}
