/*
 * Builds a framed card for one charge section: a header with a bound title and action buttons,
 * above a list of fields. Every value and command is bound by property name to the BindingContext,
 * so the view holds no section data of its own. The flag given to the constructor chooses the
 * header layout. Outside setting mode there is only a title and an add button. In setting mode a
 * second toolbar adds remove, edit, move and reorder buttons. The list tracks its bound
 * collection, and every change to that collection makes the view re-layout and asks the parent
 * WrapLayout to re-flow.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Layouts;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Color = ELLERA.Common.Helpers.Color;
using Color2 = Xamarin.Forms.Color;

namespace ELLERA.Common.Views {
    public class ChargeSectionView : Frame {
        /// <summary>
        /// Set once in the constructor and read only by InitializeHeaderLayout to choose between
        /// the two header arrangements.
        /// </summary>
        private readonly bool _isSettingMode;
        /// <summary>
        /// Padding of the frame itself, applied in InitializeComponent.
        /// </summary>
        public const int DefaultPadding = 5;
        /// <summary>
        /// All of these controls are created during construction, so they are non-null once the
        /// constructor returns; other classes in the assembly can reach them.
        /// </summary>
        internal Button AddNewFieldButton;
        internal Button EditButton;
        internal MultiSelectListView FieldsListView;
        internal Label HeaderLabel;
        internal LRCToolbarViewSL HeaderToolbar;
        internal LRCToolbarView ActionToolbar;
        internal StackLayout MainLayout;
        internal Button ReorderFieldsButton;
        internal Button MoveBackwardButton;
        internal Button MoveForwardButton;
        internal Button RemoveButton;
        /// <summary>
        /// Holds the collection this view is currently subscribed to, so the handler can be
        /// detached when ItemsSource is replaced; null when the bound source does not raise
        /// collection changes.
        /// </summary>
        private System.Collections.Specialized.INotifyCollectionChanged _observedItemsSource;

        /// <summary>
        /// The flag must be stored before InitializeComponent runs, because the header layout built
        /// there branches on it.
        /// </summary>
        public ChargeSectionView(bool isSettingMode) {
            _isSettingMode = isSettingMode;
            InitializeComponent();
        }

        /// <summary>
        /// On phones the button is black text on HomePageBorders; on other idioms it is white text
        /// on the fixed hex colour, matching the frame background set in InitializeComponent.
        /// </summary>
        void InitializeAddNewFieldButton() {
            AddNewFieldButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "╋"
            };
            // Replaces the Medium bold font from the initializer with a Large regular one, so only
            // this font takes effect.
            AddNewFieldButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.None);
            // Binds to AddNewFieldCommand on whatever BindingContext the view later receives;
            // until then the button has no command.
            AddNewFieldButton.SetBinding(Button.CommandProperty, "AddNewFieldCommand");
        }

        /// <summary>
        /// MainLayout must exist before the two initializers below, since both add children to it;
        /// the header is added first so it sits above the list.
        /// </summary>
        void InitializeComponent() {
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            BackgroundColor = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor();
            Padding = DefaultPadding;
            OutlineColor = Color2.Gray;
            HasShadow = false;

            MainLayout = new StackLayout {
                Orientation = StackOrientation.Vertical
            };
            InitializeHeaderLayout();
            InitializeFieldListView();
            Content = MainLayout;
        }

        /// <summary>
        /// Built like the add button, but it keeps a bold font and binds to EditCommand.
        /// </summary>
        void InitializeEditButton() {
            EditButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "✎"

            };
            EditButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
            EditButton.SetBinding(Button.CommandProperty,"EditCommand");
        }

        /// <summary>
        /// Each row is a one-row grid: a star column for the display text takes the remaining
        /// width, then auto-sized columns for the code and the selection status.
        /// </summary>
        void InitializeFieldListView() {
            var template = new DataTemplate(() => {
                var grid = new Grid {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = GridLength.Auto}
                        
                    },
                    ColumnSpacing= Device.Idiom == TargetIdiom.Phone ? 8 : 10,
                    RowSpacing   = 1,
                    Padding      = 5
                };
                var labelDisplayText = new Label {
                    
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Phones use the small named size so long text fits the narrower row before being
                // tail-truncated.
                if (Device.Idiom == TargetIdiom.Phone) {
                    labelDisplayText.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                labelDisplayText.SetBinding(Label.TextProperty, "DisplayText");

                grid.Children.Add(labelDisplayText, 0, 0);
                var label = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    XAlign = TextAlignment.End

                };
                if (Device.Idiom == TargetIdiom.Phone) {
                    label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                label.SetBinding(Label.TextProperty, "Code");
                // The code column appears only for rows whose IsDiagnosisOrProcedure is true;
                // otherwise only the display text and status show.
                label.SetBinding(IsVisibleProperty, "IsDiagnosisOrProcedure");
                grid.Children.Add(label, 1, 0);

                // Fixed 20-unit width, so the status column keeps the same width whether
                // IsSelectedStatus is empty or not.
                var statusLabel = new Label {
                    WidthRequest = 20,
                    TextColor = Color2.Blue,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center
                };
                statusLabel.SetBinding(Label.TextProperty, "IsSelectedStatus");
                grid.Children.Add(statusLabel, 2, 0);
                return new ViewCell {
                    View = grid
                };
                
            });

            // RowHeight is fixed at 45, the same height the toolbar buttons use.
            FieldsListView = new MultiSelectListView {
                BackgroundColor = Color2.White,
                RowHeight = 45,
                ItemTemplate = template
            };
            FieldsListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ChargeSectionFields");
            FieldsListView.SetBinding(MultiSelectListView.ItemTappedCommandProperty, "ChargeSectionFieldTappedCommand");
            // On each ItemsSource change the old collection is unsubscribed before the new one is
            // subscribed. Without the detach, a replaced collection would keep raising layout
            // updates in this view. A source that is not an INotifyCollectionChanged leaves
            // _observedItemsSource null, so later edits to it trigger no re-layout.
            FieldsListView.PropertyChanged += (o1, e1) => {
                if (e1.PropertyName == "ItemsSource") {
                    if (_observedItemsSource != null) {
                        _observedItemsSource.CollectionChanged -= OnFieldsCollectionChanged;
                    }
                    _observedItemsSource = FieldsListView.ItemsSource as System.Collections.Specialized.INotifyCollectionChanged;
                    if (_observedItemsSource != null) {
                        _observedItemsSource.CollectionChanged += OnFieldsCollectionChanged;
                    }
                }
            };
            // On phones the list follows IsCollapseVisible, so the header's expand/collapse icon
            // can hide the fields.
            if (Device.Idiom == TargetIdiom.Phone) {
                FieldsListView.SetBinding(IsVisibleProperty, "IsCollapseVisible");
            }
            
            // Added after the header (and after the action toolbar in setting mode), so the list
            // is always the last child.
            MainLayout.Children.Add(FieldsListView);
        }

        /// <summary>
        /// The card's height changes with the number of rows, so the layout is invalidated and the
        /// parent is asked to re-flow. The parent is cast to WrapLayout, so while attached this
        /// view must sit directly inside one.
        /// </summary>
        private void OnFieldsCollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            InvalidateLayout();
            if (Parent != null) {
                ((WrapLayout)Parent).OnItemsSourceChanged();
            }
        }

        /// <summary>
        /// Uses HomePage.LabelFontSize instead of a named size, so header text tracks that shared
        /// setting.
        /// </summary>
        void InitializeHeaderLabel() {
            HeaderLabel = new Label {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            HeaderLabel.SetBinding(Label.TextProperty, "Header");
        }

        /// <summary>
        /// Two toolbars are built here, but ActionToolbar is only placed in setting mode.
        /// </summary>
        void InitializeHeaderLayout() {
            HeaderToolbar = new LRCToolbarViewSL(true, false, true) {
                HeightRequest = 35,
                BackgroundColor = Color2.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ActionToolbar = new LRCToolbarView {
                HeightRequest = 35,
                BackgroundColor = Color2.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Every button is created before the branch, including those placed only in setting
            // mode, so none of the fields stays null.
            InitializeHeaderLabel();
            InitializeAddNewFieldButton();
            InitializeEditButton();
            InitializeReorderFieldsButton();
            InitializeRemoveButton();
            InitializeMoveForwardButton();
            InitializeMoveBackwardButton();
            if (!_isSettingMode) {
                HeaderToolbar.AddToobarView(HeaderLabel, LRCPosition.Left);
                // Outside setting mode the add button shows only when AllowEditDuringChargeEntry
                // is true; in setting mode it has no such binding.
                AddNewFieldButton.SetBinding(IsVisibleProperty, "AllowEditDuringChargeEntry");
                HeaderToolbar.AddToobarView(AddNewFieldButton, LRCPosition.Right);
                if (Device.Idiom == TargetIdiom.Phone) {
                    HeaderToolbar.AddToobarView(new ExpandCollapseIconView(), LRCPosition.Right);
                    // On phones the header toolbar is wrapped in a one-row grid whose single star
                    // column makes it span the full width, next to the expand/collapse icon added
                    // above.
                    Grid grid = new Grid {
                        RowDefinitions = {
                            new RowDefinition() {
                                Height = GridLength.Auto
                            }
                        },
                        ColumnDefinitions = {
                            new ColumnDefinition {
                                Width = new GridLength(1, GridUnitType.Star)
                            },
                        }
                    };
                    grid.Children.Add(HeaderToolbar);
                    MainLayout.Children.Add(grid);
                } else {
                    MainLayout.Children.Add(HeaderToolbar);
                }
            } else {
                // In setting mode the title is centred, because the action buttons move to their
                // own toolbar.
                HeaderToolbar.AddToobarView(HeaderLabel, LRCPosition.Center);
                // Buttons are added to the left group in this sequence: add, remove, edit, move
                // forward, move backward, reorder.
                ActionToolbar.AddToobarView(AddNewFieldButton, LRCPosition.Left);
                ActionToolbar.AddToobarView(RemoveButton, LRCPosition.Left);
                ActionToolbar.AddToobarView(EditButton, LRCPosition.Left);
                ActionToolbar.AddToobarView(MoveForwardButton, LRCPosition.Left);
                ActionToolbar.AddToobarView(MoveBackwardButton, LRCPosition.Left);
                ActionToolbar.AddToobarView(ReorderFieldsButton, LRCPosition.Left);
                if (Device.Idiom == TargetIdiom.Phone) {
                    // On phones the action toolbar collapses together with the list, since both
                    // bind to IsCollapseVisible.
                    ActionToolbar.SetBinding(IsVisibleProperty, "IsCollapseVisible");
                    HeaderToolbar.AddToobarView(new ExpandCollapseIconView(), LRCPosition.Right);
                    Grid grid = new Grid {
                        RowDefinitions = {
                            new RowDefinition() {
                                Height = GridLength.Auto
                            }
                        },
                        ColumnDefinitions = {
                            new ColumnDefinition {
                                Width = new GridLength(1, GridUnitType.Star)
                            },
                        }
                    };
                    grid.Children.Add(HeaderToolbar);
                    MainLayout.Children.Add(grid);
                } else {
                    MainLayout.Children.Add(HeaderToolbar);
                }
                // Placed after the header and before the list, which InitializeFieldListView
                // appends later.
                MainLayout.Children.Add(ActionToolbar);
            }
        }

        /// <summary>
        /// Binds to ReorderFieldsCommand and is placed only on the setting-mode action toolbar.
        /// </summary>
        void InitializeReorderFieldsButton() {
            ReorderFieldsButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "▤"
            };
            ReorderFieldsButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
            ReorderFieldsButton.SetBinding(Button.CommandProperty, "ReorderFieldsCommand");
        }

        /// <summary>
        /// The tablet glyph is a side-pointing triangle; on phones the text becomes a down arrow
        /// with padding spaces.
        /// </summary>
        void InitializeMoveBackwardButton() {
            MoveBackwardButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "▷"
            };
            MoveBackwardButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
            if (Device.Idiom == TargetIdiom.Phone) {
                MoveBackwardButton.Text = "  ▼  ";
            }
            MoveBackwardButton.SetBinding(Button.CommandProperty, "MoveBackwardCommand");
        }

        /// <summary>
        /// Mirrors the backward button: a side-pointing triangle on tablets, an up arrow on phones,
        /// bound to MoveForwardCommand.
        /// </summary>
        void InitializeMoveForwardButton() {
            MoveForwardButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "◁"
            };
            MoveForwardButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
            if (Device.Idiom == TargetIdiom.Phone) {
                MoveForwardButton.Text = "  ▲  ";
            }
            MoveForwardButton.SetBinding(Button.CommandProperty, "MoveForwardCommand");
        }

        /// <summary>
        /// Binds to RemoveCommand; like the move and edit buttons, it appears only in setting mode.
        /// </summary>
        void InitializeRemoveButton() {
            RemoveButton = new Button {
                Font             = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                TextColor        = Device.Idiom == TargetIdiom.Phone ? Color2.Black : Color2.White,
                BackgroundColor  = Device.Idiom == TargetIdiom.Phone ? Color.HomePageBorders.ToFormsColor() : Color.FromHex(0x464648).ToFormsColor(),
                VerticalOptions  = LayoutOptions.Center,
                WidthRequest     = 45,
                HeightRequest    = 35,
                Padding          = new Thickness(0),
                Text             = "✗"
            };
            RemoveButton.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
            RemoveButton.SetBinding(Button.CommandProperty, "RemoveCommand");
        }
    }
}
