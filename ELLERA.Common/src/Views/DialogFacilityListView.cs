/*
 * Builds, entirely in code, a modal overlay that dims the screen and centres a framed white panel.
 * The panel holds a toolbar (Cancel, a bound title, and a hidden Done) above a list of code/name
 * rows. Visibility, items, selection, commands and item count are all bound to view-model
 * properties resolved through GetPropertyName. The item-count binding is applied last because its
 * change callback resizes controls that must already exist.
 */
using Xamarin.Forms;

using ELLERA.Common.Pages;
using ELLERA.Common.Helpers;

using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Views
{
    public class DialogFacilityListView : ReusableContentView
    {
        #region Controls
        internal LRCToolbarView ActionToolbar;
        internal Button CancelButton;
        internal StackLayout FacilityBackgroundStackLayout;
        internal Frame MainContentFrame;
        internal StackLayout MainContentStackLayout;
        internal ListView ItemsListView;
        internal Button OkButton;
        private DataTemplate TwoColumn;
        #endregion

        #region Public Properties

        /// <summary>
        /// Defaults to 1. OnItemCountChanged reacts to each change by resizing the list, panel and
        /// frame, and the view model's count reaches it through the two-way binding set at the end
        /// of InitializeComponent.
        /// </summary>
        public static BindableProperty ItemCountProperty = BindableProperty.Create<DialogFacilityListView, int>(o => o.ItemCount, 1, BindingMode.OneWay, null, OnItemCountChanged);

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }
        #endregion


        public DialogFacilityListView(string viewModelName) : base (viewModelName)
		{
			InitializeComponent ();
		}


        #region Private Methods
        /// <summary>
        /// The Done button starts hidden. Selecting a non-null item scrolls that row to the top
        /// without animation, so a selection set from the view model also becomes visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.IsDialogVisible))));
            FacilityBackgroundStackLayout = new StackLayout()
            {
                BackgroundColor = new Color(0, 0, 0, 0.4),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            ItemsListView = new ListView()
            {
                WidthRequest = 370,
                HeightRequest = 240,
                BackgroundColor = Xamarin.Forms.Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 48
            };
            ItemsListView.SetBinding(ListView.ItemsSourceProperty, GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.Items)));
            
            ItemsListView.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.SelectedItem)),BindingMode.TwoWay));
            TwoColumn = CreateDTForList();
            ItemsListView.ItemTemplate = TwoColumn;
            
            ItemsListView.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem != null)
                {
                    ItemsListView.ScrollTo(args.SelectedItem, ScrollToPosition.Start, false);
                }
            };
            //Stack Layout
            MainContentStackLayout = new StackLayout() {BackgroundColor = Color.White,WidthRequest = 370,HeightRequest = 288, Orientation = StackOrientation.Vertical,HorizontalOptions = LayoutOptions.CenterAndExpand,VerticalOptions = LayoutOptions.FillAndExpand };
            //Control
            ActionToolbar = new LRCToolbarView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            CancelButton = new Button() { Text = "Cancel" };
            CancelButton.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.CancelCommand)));
            CancelButton.WidthRequest = 90;
            ActionToolbar.AddToobarView(CancelButton, LRCPosition.Left);

            var TitleLabel = new Label() { XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
            TitleLabel.SetBinding(Label.TextProperty, GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.Title)));
            ActionToolbar.AddToobarView(TitleLabel, LRCPosition.Center);

            OkButton = new Button() { Text = "Done" };
            OkButton.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.DoneCommand)));
            OkButton.IsVisible = false;
            ActionToolbar.AddToobarView(OkButton, LRCPosition.Right);

            //Add more objects
            MainContentStackLayout.Children.Add(ActionToolbar);
            MainContentStackLayout.Children.Add(ItemsListView);

            MainContentFrame = new Frame() { OutlineColor = Color.Gray, BackgroundColor = Color.White, HasShadow = true, WidthRequest = 390, HeightRequest = 288,Padding= new Thickness(5, 5, 5, 5),HorizontalOptions = LayoutOptions.CenterAndExpand,VerticalOptions = LayoutOptions.CenterAndExpand };
            MainContentFrame.Content = MainContentStackLayout;
            FacilityBackgroundStackLayout.Children.Add(MainContentFrame);
            Content = FacilityBackgroundStackLayout;
            // Note - Keep this at the END of the method. This allows us to fire events for propertyChanged. All fields have been initialized at this point.
            SetBinding(ItemCountProperty, new Binding(GetPropertyName(nameof(ELLERA.Common.ViewModels.DialogFacilityListViewModel.ItemCount)), BindingMode.TwoWay));
        }

        DataTemplate CreateDTForList()
        {
            // The factory runs once per cell. Its five columns are a left gutter (5 on tablets, 15
            // otherwise), 110 for the code, a 1-unit spacer, the name taking the remaining width,
            // and a 3-unit right margin.
            DataTemplate template = new DataTemplate(() =>
            {
                //Grid layout to handle two columns
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength( (Device.Idiom == TargetIdiom.Tablet) ? 5:15, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength( 110, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength( 3, GridUnitType.Absolute) }
                    },
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                };

                var itemLabel = new Label()
                {
                    TextColor =Color.Black,
                    Font = Font.SystemFontOfSize(ELLERA.Common.Pages.HomePage.LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Code and Name are looked up by name on each item in Items when the cell binds.
                itemLabel.SetBinding(Label.TextProperty, "Code");

                var dispLabel = new Label()
                {
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(ELLERA.Common.Pages.HomePage.LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                dispLabel.SetBinding(Label.TextProperty, "Name");

                // Columns 0, 2 and 4 stay empty and serve only as spacing.
                grid.Children.Add(itemLabel, 1 , 0);
                grid.Children.Add(dispLabel, 3 , 0);

                // Rows use alternating background colours and no separators.
                return new global::Common.Controls.CustomViewCell
                {
                    View = grid,
                    AltRowBackgroundColor = ELLERA.Common.Helpers.Color.GridAltRowBackground.ToFormsColor(),
                    BackgroundColor = ELLERA.Common.Helpers.Color.SearchBackground.ToFormsColor(),
                    ShowSeparator = false
                };
            });

            return template;
        }

        //If we change the record count programmitically it has to be reflected on the UI
        private static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            var itemCntTemp = bindable as DialogFacilityListView;
            itemCntTemp.ItemCount = newvalue;
            // Heights use the 48-unit row height plus one extra 48 for the toolbar. For example, 3
            // items give a list of 144 and a panel and frame of 192. A count of 8 is capped to 5,
            // giving 240 and 288, which are the initial sizes. A count of 0 leaves only the
            // 48-unit toolbar.
            if (newvalue > 5)
                newvalue = 5;
            itemCntTemp.MainContentStackLayout.HeightRequest = 48 * newvalue + 48;
            itemCntTemp.MainContentFrame.HeightRequest = 48 * newvalue + 48;
            itemCntTemp.ItemsListView.HeightRequest = 48 * newvalue;
            // Forces the container to lay out again so the new height requests take effect.
            itemCntTemp.ForceLayout();
        }
        #endregion
    }
}
