/*
 * Builds a popup over a translucent backdrop: a framed white panel holds a toolbar with the bound
 * title and a Close button, a column header, the bound item list and a footer with the guarantor
 * total. Every binding path is resolved through GetPropertyName, and IsDialogVisible shows or
 * hides the whole view. The view model's ItemCount flows in through a two-way binding, and
 * OnItemCountChanged resizes the list, stack and frame to fit up to five rows. SizeChanged keeps
 * the frame's width tied to the view's width.
 */
using ELLERA.Common.Pages;
using System;
using Xamarin.Forms;
using Common.Controls;

namespace ELLERA.Common.Views
{
    public class DialogGuarantorListView : ReusableContentView
    {
        //used in the listView ctrl 
        public static BindableProperty ItemCountProperty = BindableProperty.Create<DialogGuarantorListView, int>(bindable => bindable.ItemCount, 5, propertyChanged: OnItemCountChanged);

        /// <summary>
        /// Built once in InitializeComponent by CreateDTForList and reused for every list row.
        /// </summary>
        private DataTemplate ThreeColumn;

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        public DialogGuarantorListView(string viewModelName) : base(viewModelName)
        {
            // Must run before the SizeChanged handler is attached, because that handler writes to
            // MainContentFrame, which is only created here.
            InitializeComponent();

            this.SizeChanged += DialogGuarantorListView_SizeChanged;
        }

        void DialogGuarantorListView_SizeChanged(object sender, EventArgs e)
        {
            // BUGFIX: For Xamarin.Forms bug where Frame displayed after the first shows on top of the right pane
            if (sender != null)
            {
                var reusableView = sender as DialogGuarantorListView;
                // The 20 check keeps the width request positive; for example, a view 400 wide
                // gives a frame 380 wide.
                if (reusableView != null && reusableView.Width > 20)
                    MainContentFrame.WidthRequest = reusableView.Width - 20;
            }
        }

        internal LRCToolbarView ActionToolbar;
        internal Button CancelButton;
        internal StackLayout BackgroundStackLayout;
        internal Frame MainContentFrame;
        internal StackLayout MainContentStackLayout;
        internal Grid MainContentGrid;
        internal ListView ItemsListView;
        internal Button OkButton;
        internal Grid GridHeader;
        internal Grid GridFooter;
        /// <summary>
        /// The header grid and the row template use the same seven column widths, with labels in
        /// columns 1, 3 and 5, so the headers line up with the cell values. The ItemCount binding
        /// is set last because applying a bound value can fire OnItemCountChanged, which reads the
        /// list, stack and frame fields.
        /// </summary>
        void InitializeComponent()
        {

            this.SetBinding(IsVisibleProperty, new Binding(GetPropertyName("IsDialogVisible")));

            this.BackgroundStackLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            this.GridHeader = new Grid
            {
                RowDefinitions = 
                    {
                        new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 10, GridUnitType.Absolute) },
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 10, GridUnitType.Absolute) },
                    },
                ColumnDefinitions = 
                    {
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 15, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) }
                    },
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
            };

            var labelDate = new Label
            {
                Text = "Chart Number",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ELLERA.Common.Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center
            };

            var labelProcedureCode = new Label
            {
                Text = "Patient Name",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = ELLERA.Common.Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center
            };

            var labelAmount = new Label
            {
                Text = "Amount",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = ELLERA.Common.Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center
            };

            GridHeader.Children.Add(labelDate, 1, 1);
            GridHeader.Children.Add(labelProcedureCode, 3, 1);
            GridHeader.Children.Add(labelAmount, 5, 1);

            this.ItemsListView = new ListView
                {
                    HeightRequest = 240.0,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowHeight = Device.Idiom == TargetIdiom.Phone ? 25 : 48
                };
                ItemsListView.SetBinding(ListView.ItemsSourceProperty, GetPropertyName("Items"));
                ItemsListView.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay));

                this.ThreeColumn = CreateDTForList();
                this.ItemsListView.ItemTemplate = ThreeColumn;

                ItemsListView.ItemSelected += (sender, args) =>
                {
                    if (args.SelectedItem != null)
                    {
                        ItemsListView.ScrollTo(args.SelectedItem, ScrollToPosition.MakeVisible, false);
                    }
                };

                this.GridFooter = new Grid
                {
                    RowDefinitions = 
                    {
                        new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 10, GridUnitType.Absolute) },
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 3 : 10, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions = 
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) },
                    },
                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                };

                var totalLabel = new Label
                {
                    Text = "Guarantor Remainder Total",
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    BackgroundColor = Color.Transparent,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    TextColor = ELLERA.Common.Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                    VerticalOptions = LayoutOptions.Center
                };

                var totalValueLabel = new Label
                {
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    BackgroundColor = Color.Transparent,
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    TextColor = ELLERA.Common.Helpers.Color.PrimaryTextColor.ToFormsColor(),
                    VerticalOptions = LayoutOptions.Center
                };

                totalValueLabel.SetBinding(Label.TextProperty, new Binding(GetPropertyName("GuarantorTotal"), BindingMode.TwoWay));

                var totalLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Spacing = 5
                };

                totalLayout.Children.Add(totalLabel);
                totalLayout.Children.Add(totalValueLabel);

                GridFooter.Children.Add(totalLayout, 0, 1);

            

            this.MainContentStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 288,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            ActionToolbar = new LRCToolbarView
            {
                HeightRequest = 25,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            CancelButton = new Button
            {
                Text = "Cancel",
            };
            CancelButton.SetBinding(Button.CommandProperty, GetPropertyName("CancelCommand"));

            var labelPatientName = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
            };
            labelPatientName.SetBinding(Label.TextProperty, GetPropertyName("Title"));
            ActionToolbar.AddToobarView(labelPatientName, LRCPosition.Left);

            OkButton = new Button
            {
                Text = " Close ",
                Font = Font.SystemFontOfSize(NamedSize.Small),
                // Padding setting is the work around for Android for the autosize to work.
                Padding = 1
            };
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                OkButton.BorderWidth = 1;
                OkButton.HeightRequest = 23;
            }
            OkButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));
            ActionToolbar.AddToobarView(OkButton, LRCPosition.Right);

            MainContentStackLayout.Children.Add(ActionToolbar);
            MainContentStackLayout.Children.Add(GridHeader);
            MainContentStackLayout.Children.Add(ItemsListView);
            MainContentStackLayout.Children.Add(GridFooter);

            MainContentFrame = new Frame
            {
                OutlineColor = Color.Gray,
                BackgroundColor = Color.White,
                HasShadow = true,
                WidthRequest = 370,
                HeightRequest = 288,
                Padding = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            MainContentFrame.Content = MainContentStackLayout;
            BackgroundStackLayout.Children.Add(MainContentFrame);

            this.Content = BackgroundStackLayout;

            this.SetBinding(DialogGuarantorListView.ItemCountProperty, new Binding(GetPropertyName("ItemCount"), BindingMode.TwoWay));

        }

        /// <summary>
        /// The template's factory runs once for each cell the list creates, so each row gets its
        /// own grid and labels.
        /// </summary>
        private DataTemplate CreateDTForList()
        {
            DataTemplate cell = new DataTemplate(() => // A DataTemplate containing a ViewCell
            {
                var dataGridRow = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 15, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) }
                    },
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                };

                var dateLabel = new Label
                {
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                dateLabel.SetBinding(Label.TextProperty, "ChartNumber");

                var pctNameLabel = new Label
                {
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                pctNameLabel.SetBinding(Label.TextProperty, "Name");

                var amtLabel = new Label
                {
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                amtLabel.SetBinding(Label.TextProperty, "StringAmount");

                // These column indexes must stay in step with the header's columns 1, 3 and 5.
                dataGridRow.Children.Add(dateLabel, 1, 0);
                dataGridRow.Children.Add(pctNameLabel, 3, 0);
                dataGridRow.Children.Add(amtLabel, 5, 0);

                return new global::Common.Controls.CustomViewCell { View = dataGridRow, AltRowBackgroundColor = ELLERA.Common.Helpers.Color.GridAltRowBackground.ToFormsColor(), BackgroundColor = ELLERA.Common.Helpers.Color.SearchBackground.ToFormsColor(), ShowSeparator = false };
            });

            return cell;
        }

        //user the listview's row height to size the dialog
        private static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            // The property is registered on this type, so the bindable object is expected to be
            // this view.
            var ctrl = bindable as DialogGuarantorListView;

            ctrl.ItemCount = newvalue;

            // To cap the widget, even for the hard coded # of rows, use a maximum
            if (newvalue > 5)
            {
                // With more than five items the dialog stops growing and the list scrolls instead;
                // the default ItemCount of 5 also matches this cap.
                newvalue = 5;
            }

            int TopRow = 25;
            int FooterRow = Device.Idiom == TargetIdiom.Phone ? 27 : 41;
            // These row heights equal the list's RowHeight, 25 on phone and 48 otherwise, so
            // changing one needs the other changed too.
            int rowHeight = Device.Idiom == TargetIdiom.Phone ? 25 : 48;
            int rowPadding = Device.Idiom == TargetIdiom.Phone ? 5 : 10;
            int bottomRow = Device.Idiom == TargetIdiom.Phone ? 27 : 41;

            // On a phone with 3 items, the list is 25*3 + 5*3 = 90 and the panel is 25 + 27 + 90 +
            // 27 + 10 = 179. On a tablet with 8 items, the count is capped to 5, giving a list of
            // 290 and a panel of 407. With zero items the list height is 0, but the toolbar,
            // header and footer space remains.
            ctrl.MainContentStackLayout.HeightRequest = TopRow + FooterRow + (rowHeight * newvalue) + (rowPadding * newvalue) + bottomRow + 10;
            ctrl.MainContentFrame.HeightRequest = TopRow + FooterRow + (rowHeight * newvalue) + (rowPadding * newvalue) + bottomRow + 10;
            ctrl.ItemsListView.HeightRequest = (rowHeight * newvalue) + (rowPadding * newvalue);

            // Requests a new layout so the changed height requests take effect right away.
            ctrl.ForceLayout();
        }
    }
}
