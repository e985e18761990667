/*
 * Builds in code a dimmed full-screen overlay that frames a provider list with Cancel and Ok
 * buttons, all bound through the inherited binding context.
 */
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class ProviderView : ContentView
    {
        public ProviderView()
        {
            // Builds the whole visual tree and its bindings in code; because visibility is bound
            // too, the view shows or hides as the view model's IsProviderViewVisible changes.
            InitializeComponent();
        }

        /// <summary>
        /// Every binding path starts with ProviderViewModel, so the binding context must expose
        /// that property.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(ProviderView.IsVisibleProperty, "ProviderViewModel.IsProviderViewVisible");

            StackLayout stackLayout = new StackLayout();
            stackLayout.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.4);
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout.GestureRecognizers.Add(new TapGestureRecognizer());
            ProviderBackgroundStackLayout = stackLayout;
            ListView listView = new ListView();
            listView.WidthRequest = 320.0;
            listView.HeightRequest = 180.0;
            listView.HorizontalOptions = LayoutOptions.CenterAndExpand;
            listView.VerticalOptions = LayoutOptions.CenterAndExpand;
            listView.ItemTemplate = new DataTemplate(() => {
                TextCell textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, "Name");
                return textCell;
            });
            ProviderListView = listView;
            ProviderListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ProviderViewModel.Providers");
            ProviderListView.SetBinding(ListView.SelectedItemProperty, "ProviderViewModel.SelectedProvider");

            StackLayout stackLayout2 = new StackLayout();
            stackLayout2.BackgroundColor = Color.Gray;
            stackLayout2.WidthRequest = 360.0;
            stackLayout2.HeightRequest = 220.0;
            stackLayout2.Padding = new Thickness(0.0, 20.0, 0.0, 0.0);
            stackLayout2.Orientation = StackOrientation.Vertical;
            stackLayout2.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stackLayout2.VerticalOptions = LayoutOptions.CenterAndExpand;
            ProviderContentStackLayout = stackLayout2;
            StackLayout stackLayout3 = new StackLayout();
            stackLayout3.WidthRequest = 360.0;
            stackLayout3.HeightRequest = 50.0;
            stackLayout3.Orientation = StackOrientation.Horizontal;
            stackLayout3.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stackLayout3.VerticalOptions = LayoutOptions.CenterAndExpand;
            ButtonStackLayout = stackLayout3;
            Button button = new Button();
            button.Text = "Cancel";
            button.TextColor = Color.Black;
            button.WidthRequest = 60.0;
            button.HeightRequest = 35.0;
            button.Font = Font.SystemFontOfSize(10.0);
            button.HorizontalOptions = LayoutOptions.CenterAndExpand;
            button.VerticalOptions = LayoutOptions.CenterAndExpand;
            CancelButton = button;
            CancelButton.SetBinding(Button.CommandProperty, "ProviderViewModel.CancelCommand");

            Button button2 = new Button();
            button2.Text = "Ok";
            button2.TextColor = Color.Black;
            button2.WidthRequest = 60.0;
            button2.HeightRequest = 35.0;
            button2.Font = Font.SystemFontOfSize(10.0);
            button2.HorizontalOptions = LayoutOptions.CenterAndExpand;
            button2.VerticalOptions = LayoutOptions.CenterAndExpand;
            OkButton = button2;
            OkButton.SetBinding(Button.CommandProperty, "ProviderViewModel.OkCommand");

            ProviderContentStackLayout.Children.Add(ProviderListView);
            ButtonStackLayout.Children.Add(CancelButton);
            ButtonStackLayout.Children.Add(OkButton);
            ProviderContentStackLayout.Children.Add(ButtonStackLayout);
            Frame frame = new Frame();
            frame.OutlineColor = Color.White;
            frame.BackgroundColor = Color.Gray;
            frame.HasShadow = true;
            frame.WidthRequest = 380.0;
            frame.HeightRequest = 240.0;
            frame.Padding = 10.0;
            frame.HorizontalOptions = LayoutOptions.CenterAndExpand;
            frame.VerticalOptions = LayoutOptions.CenterAndExpand;
            ProviderContentFrame = frame;
            ProviderContentFrame.Content = ProviderContentStackLayout;
            ProviderBackgroundStackLayout.Children.Add(ProviderContentFrame);
            Content = ProviderBackgroundStackLayout;

        }

        internal StackLayout ButtonStackLayout;

        internal Button CancelButton;

        internal Button OkButton;

        internal StackLayout ProviderBackgroundStackLayout;

        /// <summary>
        /// Requested 380 wide; its 10-unit padding on each side leaves 360, the content stack's
        /// requested width.
        /// </summary>
        internal Frame ProviderContentFrame;

        internal StackLayout ProviderContentStackLayout;

        internal ListView ProviderListView;
    }
}
