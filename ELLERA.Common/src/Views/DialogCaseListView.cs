/*
 * Shows a modal case picker: a translucent backdrop holds a framed panel with a toolbar (Cancel,
 * bound title, hidden Done, show-closed switch), a column header and two lists. The first list
 * shows "Items" without a closed column and the second shows "AllItems" with one. Both bind
 * two-way to the same "SelectedItem", and only one is visible at a time. A
 * "HideShowClosedCasesChanged" message swaps the lists to match the switch and scrolls to the case
 * it carries. The bound ItemCount resizes the panel to fit at most five rows.
 */
using System;

using Xamarin.Forms;
using ELLERA.Common.ValueConverters;
using static ELLERA.Common.Pages.HomePage;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Models;

namespace ELLERA.Common.Views
{
    public class DialogCaseListView : ReusableContentView
    {
        #region MEMBERS
        internal LRCToolbarView ActionToolbar;
        internal Button CancelButton;
        internal StackLayout BackgroundStackLayout, MainContentStackLayout;
        internal Frame MainContentFrame;
        internal ListView ItemsListView;
        /// <summary>
        /// Starts hidden, and the closed-cases message makes it visible only while the switch is
        /// on.
        /// </summary>
        internal ListView ItemsListView2;

        internal Button OkButton;
        internal Grid GridHeader;

        /// <summary>
        /// Defaults to 1, and every change runs OnItemCountChanged to resize the panel and both
        /// lists.
        /// </summary>
        public static BindableProperty ItemCountProperty = BindableProperty.Create<DialogCaseListView, int>(o => o.ItemCount, 1, BindingMode.OneWay, null, OnItemCountChanged);

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }



        /// <summary>
        /// Both templates use the same column layout as GridHeader, so the labels line up under the
        /// header text.
        /// </summary>
        private DataTemplate NoClosedColumn;
        private DataTemplate WithClosedColumn;
        #endregion

        #region constructors
        public DialogCaseListView(string viewModelName) : base(viewModelName)
        {
			InitializeComponent();

        }
        #endregion

        #region METHODS
        /// <summary>
        /// The ItemCount binding is set only after the frame, stack and both lists exist, because
        /// its change callback sets their heights. The message handler reads the switch state
        /// directly, so the switch binding must already have updated before the message is handled.
        /// </summary>
        void InitializeComponent()
		{

            SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName("IsDialogVisible"), BindingMode.Default));
            BackgroundStackLayout = new StackLayout() { BackgroundColor = Color.FromRgba(0, 0, 0, 0.4), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            GridHeader = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 15, GridUnitType.Absolute) }, 
                    new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                VerticalOptions = LayoutOptions.Center
            };

            var lblNumberHeader = new Label()
            {
                BackgroundColor = Color.Transparent,
                Text = "Number",
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                Font = Font.SystemFontOfSize(LabelFontSize),
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center,
            };

            var lblDescriptionHeader = new Label()
            {
                BackgroundColor = Color.Transparent,
                Text = "Case Description",
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                Font = Font.SystemFontOfSize(LabelFontSize), 
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center
            };

            var lblClosedHeader = new Label()
            {
                BackgroundColor = Color.Transparent,
                Text = "Closed",
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                Font = Font.SystemFontOfSize(LabelFontSize), 
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                VerticalOptions = LayoutOptions.Center
            };

            lblClosedHeader.SetBinding(View.IsVisibleProperty, new Binding(GetPropertyName("ShowClosedCases"), BindingMode.OneWay));

            
            GridHeader.Children.Add(lblNumberHeader, 1, 1);
            GridHeader.Children.Add(lblDescriptionHeader, 3, 1);
            GridHeader.Children.Add(lblClosedHeader, 5, 1);

            ItemsListView = new ListView()
            {
                WidthRequest = 370,
                HeightRequest = 240,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 48 //This item size has to have the same size 48 that the DataTemplates listed below.

            };

            ItemsListView.SetBinding(ListView.ItemsSourceProperty, GetPropertyName("Items"));
            ItemsListView.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay));

            NoClosedColumn = CreateDTForList(false);
            ItemsListView.ItemTemplate = NoClosedColumn;
            ItemsListView.ItemSelected += (sender, args) =>
            {
                if (args != null && args.SelectedItem != null)
                {
                    ItemsListView.ScrollTo(args.SelectedItem, ScrollToPosition.MakeVisible, false);
                }
            };


            ItemsListView2 = new ListView()
            {
                WidthRequest = 370,
                HeightRequest = 240,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 48 //This item size has to have the same size 48 that the DataTemplates listed below.

            };

            ItemsListView2.SetBinding(ListView.ItemsSourceProperty, GetPropertyName("AllItems"));
            ItemsListView2.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName("SelectedItem"), BindingMode.TwoWay));

            WithClosedColumn = CreateDTForList(true);
            ItemsListView2.ItemTemplate = WithClosedColumn;
            ItemsListView2.ItemSelected += (sender, args) =>
            {
                if (args != null && args.SelectedItem != null)
                {
                    ItemsListView2.ScrollTo(args.SelectedItem, ScrollToPosition.MakeVisible, false);
                }
            };

            ItemsListView2.IsVisible = false;
            

            MainContentStackLayout = new StackLayout() { BackgroundColor = Color.White, WidthRequest = 370, HeightRequest = 288, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            ActionToolbar = new LRCToolbarView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            CancelButton = new Button()
            {
                Text = "Cancel",
            };
            CancelButton.SetBinding(Button.CommandProperty, GetPropertyName("CancelCommand"));
            CancelButton.WidthRequest = 90;

            ActionToolbar.AddToobarView(CancelButton,
                                              LRCPosition.Left);

            var lblTitle = new Label() { XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };

            lblTitle.SetBinding(Label.TextProperty, GetPropertyName("Title"));

            ActionToolbar.AddToobarView(lblTitle, LRCPosition.Center);

            OkButton = new Button() { Text = "Done" };


            OkButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));
            OkButton.IsVisible = false;

            ActionToolbar.AddToobarView(OkButton, LRCPosition.Right);

            //ShowClosedCasesSwitch
            var swrap1 = new StackLayout()
            {
                Orientation = StackOrientation.Vertical


            };

            Label label1 = new Label() { Text = "Show Closed Cases", Font = Font.SystemFontOfSize(NamedSize.Small) };

            Switch swShowClosedCases = new Switch() { HorizontalOptions = LayoutOptions.End };
            swShowClosedCases.SetBinding(Switch.IsToggledProperty, new Binding(GetPropertyName("ShowClosedCases"), BindingMode.TwoWay));

            swrap1.Children.Add(label1);
            swrap1.Children.Add(swShowClosedCases);



            ActionToolbar.AddToobarView(swrap1, LRCPosition.Right);
            swrap1.IsVisible = false;
            swrap1.SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName("ShowClosedCasesSwitch"), BindingMode.OneWay));

            MainContentStackLayout.Children.Add(ActionToolbar);

            MainContentStackLayout.Children.Add(GridHeader);
            MainContentStackLayout.Children.Add(ItemsListView);
            MainContentStackLayout.Children.Add(ItemsListView2);

            MainContentFrame = new Frame()
            {
                OutlineColor = Color.Gray,
                BackgroundColor = Color.White,
                HasShadow = true,
                WidthRequest = 390,
                HeightRequest = 288,
                Padding = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            MainContentFrame.Content = MainContentStackLayout;

            BackgroundStackLayout.Children.Add(MainContentFrame);

            this.Content = BackgroundStackLayout;

            SetBinding(ItemCountProperty, new Binding(GetPropertyName(nameof(ItemCount)), BindingMode.TwoWay));



            MessagingCenter.Subscribe<BaseViewModel, CaseInfo>(this, "HideShowClosedCasesChanged", (o, selectedItem) =>
            {
                if (swShowClosedCases.IsToggled)
                {
                    ItemsListView2.IsVisible = true;
                    ItemsListView.IsVisible = false;
                    ItemsListView2.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
                }
                else
                {
                    ItemsListView.IsVisible = true;
                    ItemsListView2.IsVisible = false;
                    ItemsListView.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
                }
            });
        }

        /// <summary>
        /// Builds one row template with seven columns that mirror GridHeader: a margin, number, a
        /// spacer, description, a spacer, closed, and a margin. The closed label is always created,
        /// but it is placed in column 5 only when the flag is set, so the template without that
        /// column leaves the Auto column empty.
        /// </summary>
        private DataTemplate CreateDTForList(bool bIncludeClosedColumn)
        {
            DataTemplate DescriptionDataTemplate = new DataTemplate(() =>
            {
                var GridRow1 = new Grid()
                {
                    RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                },
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 15, GridUnitType.Absolute) },//Left
					new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },    // case number
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },     // spacer
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },      // case desc
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },      // spacer
					new ColumnDefinition { Width = GridLength.Auto },            // Closed
					new ColumnDefinition { Width = new GridLength(3, GridUnitType.Absolute) }


                },

                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                Label labelNumber = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center

                };

                // Each row's binding context is a CaseInfo, and the case number is shown through a
                // converter.
                labelNumber.SetBinding(Label.TextProperty, nameof(CaseInfo.CaseNumber), BindingMode.Default, new CaseNumberToStringConverter());


                Label labelDescription = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center

                };

                labelDescription.SetBinding(Label.TextProperty, "Description");

                Label labelClosed = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(LabelFontSize),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center

                };
                // The CaseClosed value is turned into display text by a converter.
                Binding binding = new Binding(nameof(CaseInfo.CaseClosed), BindingMode.Default, new CaseClosedToStringConverter());
                labelClosed.SetBinding(Label.TextProperty, binding);


                GridRow1.Children.Add(labelNumber, 1, 0);
                GridRow1.Children.Add(labelDescription, 3, 0);

                if (bIncludeClosedColumn)
                {
                    GridRow1.Children.Add(labelClosed, 5, 0);
                }


                // Rows alternate background colors and have no separators.
                return new global::Common.Controls.CustomViewCell
                {
                    View = GridRow1,
                    AltRowBackgroundColor = Helpers.Color.GridAltRowBackground.ToFormsColor(),
                    BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
                    ShowSeparator = false

                };

            }


            );

            return DescriptionDataTemplate;

        }

        /// <summary>
        /// Gives 50 units per visible row plus fixed space for the header and toolbar. For example,
        /// 3 cases give lists of 150 and a panel of 50×3+48+53 = 251. With 8 cases the value is
        /// capped at 5, giving 250 and 351. With 0 cases the lists collapse to 0 and the panel is
        /// 101.
        /// </summary>
        private static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            DialogCaseListView vm = bindable as DialogCaseListView;
            vm.ItemCount = newvalue;
            
            // Past five rows the height stops growing, and the list scrolls instead.
            if(newvalue > 5)
            {
                //Show only 5 items at a time.
                newvalue = 5;
            }
            vm.MainContentStackLayout.HeightRequest = ((50 * newvalue) + 48 + 53);  //48 is the size of the header line
            vm.MainContentFrame.HeightRequest = ((50 * newvalue) + 48 + 53);  //48 is the size of the header line
            vm.ItemsListView.HeightRequest = (50 * newvalue); //50 is the height or rowHeight of each line that is included in a ListView
            vm.ItemsListView2.HeightRequest = (50 * newvalue); //50 is the height or rowHeight of each line that is included in a ListView
            // Forces a new layout so that the changed height requests take effect at once.
            vm.ForceLayout();

        }


        #endregion
    }

}
