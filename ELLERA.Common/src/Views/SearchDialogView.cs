/*
 * Builds a modal search-and-pick dialog whose labels, commands and item list are all bound to view
 * model properties named through GetPropertyName. The constructor stacks three layers in a
 * RelativeLayout: a translucent full-screen backdrop, a framed panel (toolbar, search bar, column
 * headers, item list), and a loading view of the same size drawn over the panel. Tapping a list
 * item flips its IsSelected flag, and resetting the item template redraws the checkmarks. The
 * loading view gets its binding context only from a MessagingCenter message matching the view
 * model name passed to the constructor. Done and Cancel run their bound commands and also request
 * focus for the search icon.
 */
using System;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Pages;
using Xamarin.Forms;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Models;
using ELLERA.Common.Helpers;
using ListView = Xamarin.Forms.ListView;
using Color = Xamarin.Forms.Color;
using Button = Xamarin.Forms.Button;

namespace ELLERA.Common.Views
{
    public class SearchDialogView : ReusableContentView
    {

        /// <summary>
        /// Kept as a field for reference beyond the constructor; its text is two-way data for the
        /// view model's SearchCriteria through the binding below.
        /// </summary>
        Entry searchCriteria;
        /// <summary>
        /// Held as a field because both toolbar button handlers request focus for it after their
        /// commands are wired.
        /// </summary>
        Image searchIcon;
        /// <summary>
        /// Kept so the ItemTapped handler can put the same template back after clearing it, which
        /// forces the list to rebuild its cells.
        /// </summary>
        DataTemplate dtSearchTemplate;

        /// <summary>
        /// Yields null whenever the binding context is not a BaseViewModel, so callers must check
        /// before use.
        /// </summary>
        BaseViewModel ViewModel
        {
            get
            {
                return BindingContext as BaseViewModel;
            }
        }

        /// <summary>
        /// The view model name is handed to the base class, which uses it in GetPropertyName to
        /// build every binding path in this constructor; the same name later picks which
        /// MessagingCenter message feeds the loading view.
        /// </summary>
        public SearchDialogView(string viewModelName) : base(viewModelName)
        {
            // The whole dialog appears and disappears with the view model's IsDialogVisible value,
            // so callers open or close it by changing that property.
            SetBinding(
                IsVisibleProperty,
                new Binding(GetPropertyName("IsDialogVisible")));

            // Translucent black backdrop (alpha 0.4) that is stretched over the whole layout
            // below, dimming whatever sits behind the dialog.
            var dialogFrameContainer = new Frame
            {
                Content = new Label() { Text = "" },
                OutlineColor = Color.FromRgb(6, 104, 207),
                BackgroundColor = Color.FromRgba(0,0,0,0.4),
                HasShadow = true,
            };

            dialogFrameContainer.GestureRecognizers.Add(new TapGestureRecognizer());

            // Outer panel grid: the 10-unit first and last rows and columns form a margin, and
            // content goes in column 1 of rows 1 to 4. Those rows hold the toolbar, search bar,
            // column headers and list, and the star row gives the list all leftover height.
            var grdContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { 
                    new RowDefinition() { Height = 10 }, 
                    new RowDefinition() { Height = GridLength.Auto }, 
                    new RowDefinition() { Height = GridLength.Auto }, 
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = new GridLength(1,GridUnitType.Star) }, 
                    new RowDefinition() { Height = 10 } },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = 10 }, 
                    new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Star) }, 
                    new ColumnDefinition() {Width = 10 }},
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
            };

            var topToolBar = new LRCToolbarView()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            // Each toolbar button both runs its bound command and fires a Clicked handler that
            // requests focus for the search icon.
            var cancelButton = new Button() { Text = "Cancel" };
            cancelButton.SetBinding(
                Button.CommandProperty,
                GetPropertyName("CancelSelectedItemsCommand"));
            cancelButton.Clicked += cancelButton_Clicked;
            topToolBar.AddToobarView(cancelButton, LRCPosition.Left);

            // The title comes from the view model's Title property, centred between Cancel on the
            // left and Done on the right.
            var titleLabel = new Label() { XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
            titleLabel.SetBinding(Label.TextProperty, GetPropertyName("Title"));
            topToolBar.AddToobarView(titleLabel, LRCPosition.Center);

            var datedButton = new Button() { Text = "Done" };
            datedButton.SetBinding(
                 Button.CommandProperty,
                 GetPropertyName("SendBackSelectedItemsCommand"));
            datedButton.Clicked += addButton_Clicked;
            topToolBar.AddToobarView(datedButton, LRCPosition.Right);
           
            grdContainer.Children.Add(topToolBar, 1, 1);

            // Search bar columns: 5-unit margins at each end, the search icon and the clear icon
            // sized to their content, and the entry filling the remaining width between them.
            var searchBarContainer = new Grid()
            {

                RowDefinitions = { 
                    new RowDefinition() { Height = GridLength.Auto } },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = 5 },
                    new ColumnDefinition() { Width = GridLength.Auto }, 
                    new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition() { Width = GridLength.Auto }, 
                    new ColumnDefinition() { Width = 5 }},
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
            };

            // The same image file is supplied for all three platform arguments of
            // Device.OnPlatform.
            searchIcon = new Image()
            {
                Source = Device.OnPlatform(
                    ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png"),
                    ImageSource.FromFile("search_icon.png")),
            };
            // A tap on the search icon runs the view model's PerformSearchCommand, and this
            // recognizer is the only search trigger in this view.
            var searchIconTapped = new TapGestureRecognizer();
            searchIconTapped.SetBinding(
                TapGestureRecognizer.CommandProperty,
                GetPropertyName("PerformSearchCommand"));
            searchIcon.GestureRecognizers.Add(searchIconTapped);

            searchBarContainer.Children.Add(searchIcon, 1, 0);

            searchCriteria = new Entry();
            searchCriteria.SetBinding(
                Entry.PlaceholderProperty,
                GetPropertyName("SearchCriteriaPlaceHolder"));
            searchCriteria.SetBinding(
               Entry.TextProperty,
               GetPropertyName("SearchCriteria"));

            searchBarContainer.Children.Add(searchCriteria, 2, 0);

            var clearIcon = new Image()
            {
                Source = Device.OnPlatform(
                    ImageSource.FromFile("clear_icon.png"),
                    ImageSource.FromFile("clear_icon.png"),
                    ImageSource.FromFile("clear_icon.png")),
            };
            // A tap on the clear icon runs PerformClearCommand; any clearing of the entry text has
            // to come back through the SearchCriteria binding.
            var clearIconTapped = new TapGestureRecognizer();
            clearIconTapped.SetBinding(
                TapGestureRecognizer.CommandProperty,
                GetPropertyName("PerformClearCommand"));
            clearIcon.GestureRecognizers.Add(clearIconTapped);

            searchBarContainer.Children.Add(clearIcon, 3, 0);

            // White frame around the search bar so the entry stands out against the panel's search
            // background colour.
            var frmSearchBarContainer = new Frame
            {
                Content = searchBarContainer,
                Padding = 5,
                OutlineColor = Color.Transparent,
                BackgroundColor = Color.White,
                HasShadow = false
            };

            grdContainer.Children.Add(frmSearchBarContainer, 1, 2);

            // Header block: a 20-unit spacer row, the result count in row 1, a 5-unit gap, the
            // column titles in row 3, then a 10-unit bottom spacer. The 96-unit column 1 holds the
            // Code title and the star column 3 holds Description.
            var rowGrid = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition{Height=new GridLength(20, GridUnitType.Absolute)}, 
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition{Height=new GridLength(5, GridUnitType.Absolute)}, 
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition{Height=new GridLength(10, GridUnitType.Absolute)}
                },

                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(96, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                },

                BackgroundColor = Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                VerticalOptions = LayoutOptions.Center
            };

            // The "#" text is only a placeholder until the ResultItemsCount binding supplies a
            // value, and IsResultItemsCountVisible can hide the label entirely.
            var lblResultItemsCount = new Label
            {
                Text = "#",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                BackgroundColor = Color.Transparent,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            lblResultItemsCount.SetBinding(
                Label.TextProperty,
                GetPropertyName("ResultItemsCount"));
            lblResultItemsCount.SetBinding(
                Label.IsVisibleProperty,
                GetPropertyName("IsResultItemsCountVisible"));
            var lblCodeHeader = new Label
            {
                Text = "Code",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                BackgroundColor = Color.Transparent,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            var lblDescriptionHeader = new Label
            {
                Text = "Description",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Helpers.Color.GridHeaderTextColor.ToFormsColor(),
                BackgroundColor = Color.Transparent,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // This overload takes left, right (exclusive), top and bottom (exclusive), so the
            // count starts at column 1 and spans rightward within row 1 alone.
            rowGrid.Children.Add(lblResultItemsCount, 1, 6, 1, 2);
            rowGrid.Children.Add(lblCodeHeader, 1, 3);
            rowGrid.Children.Add(lblDescriptionHeader, 3, 3);

            grdContainer.Children.Add(rowGrid, 1, 3);

            // The row height of 48 matches the single 48-unit row built in CreateDTForList.
            var lItems = new ListView()
            {
                HeightRequest = 270,
                WidthRequest = 250,
                RowHeight = 48,
                HasUnevenRows=true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var spContainer = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                    };

                    var lblCode = new Label
                    {
                        Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    };
                    lblCode.SetBinding(Label.TextProperty, "Code");
                    var lblDescription = new Label
                    {
                        Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    };
                    lblDescription.SetBinding(Label.TextProperty, "Description");

                    spContainer.Children.Add(lblCode);
                    spContainer.Children.Add(lblDescription);

                    return new ViewCell { View = spContainer };
                })
            };

            // The template built inline above is replaced here, so rows are rendered by
            // CreateDTForList; the result is kept in dtSearchTemplate for the tap handler.
            var lvItems = lItems;
            dtSearchTemplate = CreateDTForList();
            lvItems.ItemTemplate = dtSearchTemplate;

            // OneWay binding: the list only reflects AvailableItems from the view model and never
            // writes back to it.
            lvItems.SetBinding(
                ListView.ItemsSourceProperty,
                new Binding(GetPropertyName("AvailableItems"),
                             mode: BindingMode.OneWay));

            // Items that are not ISelectable are ignored. For a selectable item, IsSelected is
            // toggled, for example from false to true. Setting the template to null and back then
            // makes the ListView rebuild its cells, so the checkmark bound to IsSelected is
            // re-read and shows for that row.
            lvItems.ItemTapped += (sender, e) =>
            {
                ISelectable search = e.Item as ISelectable;
                if (search != null)
                {
                    search.IsSelected = !search.IsSelected;

                    lvItems.ItemTemplate = null;
                    lvItems.ItemTemplate = dtSearchTemplate;
                }
            };

            var scrollView = new ScrollView()
            {
                HeightRequest = 270,
                WidthRequest = 250,
                Orientation = ScrollOrientation.Vertical,
                Content = lvItems
            };

            // The list goes straight into grid row 4, the star-height row.
            grdContainer.Children.Add(lvItems, 1, 4);

            var frmSearchContainer = new Frame
            {
                Content = grdContainer,
                Padding = 5,
                OutlineColor = Helpers.Color.GridAltRowBackground.ToFormsColor(),
                BackgroundColor = Helpers.Color.SearchBackground.ToFormsColor(),
                HasShadow = true
            };

            // All three layers are placed in this layout, and later children draw over earlier
            // ones: backdrop first, then the panel, then the loading view.
            var x = new RelativeLayout();

            // The backdrop is pinned at the origin with the parent's full width and height.
            x.Children.Add(dialogFrameContainer,
Constraint.Constant(0),
Constraint.Constant(0),
Constraint.RelativeToParent((parent) =>
{
    return parent.Width;
}),
Constraint.RelativeToParent((parent) =>
           {
               return parent.Height;
           }));

            // The panel is placed by device type. On a phone of width 360 it sits at x 10 with
            // width 340, leaving a 10-unit margin on each side. Elsewhere, at width 1000 it sits
            // at x 225 with width 550, which centres it. The top is 60 on iOS and 40 on Android
            // and Windows Phone, and the null height leaves the panel at its natural height.
            x.Children.Add(frmSearchContainer,
            Constraint.RelativeToParent((parent) =>
            {
                return Device.Idiom == TargetIdiom.Phone ? 10 : (parent.Width * 0.45) / 2;
            }),
            Constraint.Constant(Device.OnPlatform(60, 40, 40)),
            Constraint.RelativeToParent((parent) =>
            {
                return Device.Idiom == TargetIdiom.Phone ? parent.Width - 20 : parent.Width * 0.55;
            }),
            null);

            // The loading view uses the same x, y and width as the panel and takes its height from
            // the panel's rendered height, so it covers the panel exactly.
            StackLayout spPleaseWait = new PleaseWaitView("Loading Data");

            x.Children.Add(spPleaseWait,
               Constraint.RelativeToParent((parent) =>
               {
                   return Device.Idiom == TargetIdiom.Phone ? 10 : (parent.Width * 0.45) / 2;
               }),
               Constraint.Constant(Device.OnPlatform(60, 40, 40)),
               Constraint.RelativeToParent((parent) =>
               {
                   return Device.Idiom == TargetIdiom.Phone ? parent.Width - 20 : parent.Width * 0.55;
               }),
               Constraint.RelativeToView(frmSearchContainer, (parent, sibling) =>
               {
                   return sibling.Height;
               }));

            // Only the subscription whose name matches viewModelName is made. Any other name
            // leaves the loading view without a binding context set here. In each case the sender
            // of the message becomes the loading view's binding context.
            if (this.viewModelName == "DiagnosisCodeSearchViewModel")
            {
                MessagingCenter.Subscribe<SearchDialogViewModel<DiagnosisCode>>(this, "DiagnosisCodeSearchVMSet", (o) =>
                {
                    spPleaseWait.BindingContext = o as SearchDialogViewModel<DiagnosisCode>;
                });

            }

            if (this.viewModelName == "ProcedureCodeSearchViewModel")
            {
                MessagingCenter.Subscribe<SearchDialogViewModel<ProcedureCode>>(this, "ProcedureCodeSearchVMSet", (o) =>
                {
                    spPleaseWait.BindingContext = o as SearchDialogViewModel<ProcedureCode>;
                });
            }

            if (this.viewModelName == "MultiItemSearchViewModel")
            {
                MessagingCenter.Subscribe<SearchMultiItemViewModel<MultiItem>>(this, "MultiItemsSearchVMSet", (o) =>
                {
                    spPleaseWait.BindingContext = o;
                });
            }

            // Setting Content last shows the fully assembled layout.
            Content = x;
        }

        /// <summary>
        /// Handles Done; runs alongside the SendBackSelectedItemsCommand binding and only requests
        /// focus for the search icon.
        /// </summary>
        void addButton_Clicked(object sender, EventArgs e)
        {
            searchIcon.Focus();
        }

        /// <summary>
        /// Handles Cancel; like Done, it adds only a focus request for the search icon to the bound
        /// CancelSelectedItemsCommand.
        /// </summary>
        void cancelButton_Clicked(object sender, EventArgs e)
        {
            searchIcon.Focus();
        }

        /// <summary>
        /// Builds the row template used by the list. Each cell binds to the item's Code,
        /// Description and IsSelected properties. The code column is 85 units wide on phones and
        /// 120 elsewhere, the description fills the star column, and a 24-unit column holds the
        /// checkmark.
        /// </summary>
        DataTemplate CreateDTForList()
        {
            DataTemplate dt = new DataTemplate(() =>
            {
                var rowGrid = new Grid()
                {
                    RowDefinitions = {
                    new RowDefinition{Height=new GridLength(48, GridUnitType.Absolute)}, 
                    },
                    ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 85 : 120, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) }
                    },
                    ColumnSpacing = 1,
                    RowSpacing = 1,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Helpers.Color.White.ToFormsColor()
                };


                var lblCode = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                lblCode.SetBinding(Label.TextProperty, "Code");

                var lblDescription = new Label
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                    XAlign = TextAlignment.Start,
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                lblDescription.SetBinding(Label.TextProperty, "Description");

                var marketIcon = new Image()
                {
                    Source = Device.OnPlatform(
                        ImageSource.FromFile("checkmark_blue.png"),
                        ImageSource.FromFile("checkmark_blue.png"),
                        ImageSource.FromFile("checkmark_blue.png")),
                };
                // The checkmark is visible only while IsSelected is true. Because the binding is
                // OneWay, a cell shows the new state once the ItemTapped handler rebuilds the
                // cells.
                marketIcon.SetBinding(Image.IsVisibleProperty, new Binding("IsSelected", BindingMode.OneWay));

                // Columns 1, 3 and 5 hold content, while columns 0, 2, 4 and 6 are fixed spacers.
                rowGrid.Children.Add(lblCode, 1, 0);
                rowGrid.Children.Add(lblDescription, 3, 0);
                rowGrid.Children.Add(marketIcon, 5, 0);

                return new ViewCell { View = rowGrid };
            });
            return dt;
        }
    }
}
