/*
 * Builds a section view in code: a header with a bound title and an expand/collapse icon, a list
 * of editable field rows below it, and a "please wait" overlay, all placed in a two-row main grid.
 * The constructor calls InitializeComponent, which creates the main grid first and then adds the
 * header, the list and the overlay in that order. Each list row shows a field name, an entry for
 * its value, and up, down and delete tap targets bound to commands on that row's view model. The
 * view tracks the selected row itself and listens for a messaging-center message that re-inserts
 * the list into the grid and then clears the view model's busy flag.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Pages;
using ELLERA.Common.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Views
{
    public class ChargeReviewSectionPhoneView : ContentView
    {

        public ChargeReviewSectionPhoneView()
        {
            this.BackgroundColor = Color.SteelBlue;
            InitializeComponent();
        }

        /// <summary>
        /// Yields null whenever the binding context is not a BaseViewModel.
        /// </summary>
        private BaseViewModel baseViewModel { get => (this.BindingContext as BaseViewModel); }

        #region Page Initialization

        /// <summary>
        /// Must run after MainLayout exists, because it ends by adding the list to row 1 of that
        /// grid.
        /// </summary>
        void InitializeBillingPostDetailFieldListView()
        {
            var dataTemplate = new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.FontAttributes = FontAttributes.Bold;

                var valueEntry = new global::Common.Controls.ExtendedEntry
                {
                    TextColor = Color.Black,
                    SelectOnFocus = true,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    MinimumWidthRequest = 70
                };
                // If the rendered width comes out under 70, for example 52, WidthRequest is raised
                // to 70, which prompts another layout pass; at 70 or more the handler does
                // nothing.
                valueEntry.SizeChanged += (sender, args) =>
                {
                    if (valueEntry.Width < 70)
                    {
                        valueEntry.WidthRequest = 70;
                    }
                };
                valueEntry.SetBinding(Entry.TextProperty, "Value");
                valueEntry.SetBinding(Entry.IsEnabledProperty, "IsValueEditable");
                valueEntry.SetBinding(Entry.IsVisibleProperty, "IsValueVisible");
                // Only procedure modifier fields are reformatted here; see OnTextChanged.
                valueEntry.TextChanged += OnTextChanged;

                var upIconLabel = new Label
                {
                    Text = "▲",
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40
                };
                // The up and down arrows are bound to IsDiagnosisRowSelected, while the delete
                // label has no visibility binding and appears on every row.
                upIconLabel.SetBinding(VisualElement.OpacityProperty, "IsDiagnosisRowSelected");
                upIconLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDiagnosisRowSelected");
                var upFieldRR = new TapGestureRecognizer();
                upFieldRR.SetBinding(TapGestureRecognizer.CommandProperty, "UpFieldCommand");
                upIconLabel.GestureRecognizers.Add(upFieldRR);

                var downIconLabel = new Label
                {
                    Text = "▼",
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40
                };
                downIconLabel.SetBinding(VisualElement.OpacityProperty, "IsDiagnosisRowSelected");
                downIconLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDiagnosisRowSelected");
                var downFieldRR = new TapGestureRecognizer();
                downFieldRR.SetBinding(TapGestureRecognizer.CommandProperty, "DownFieldCommand");
                downIconLabel.GestureRecognizers.Add(downFieldRR);

                var deleteIconLabel = new Label
                {
                    Text = "✗",
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40
                };
                var deleteFieldRR = new TapGestureRecognizer();
                deleteFieldRR.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteFieldCommand");
                deleteIconLabel.GestureRecognizers.Add(deleteFieldRR);

                // Column 0 is star-sized, so the name takes the leftover width and is truncated at
                // the tail; the value entry and the three icons get auto-sized columns to its
                // right.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition{ Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Padding = new Thickness(5, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                grid.Children.Add(nameLabel, 0, 0);
                grid.Children.Add(valueEntry, 1, 0);
                grid.Children.Add(upIconLabel, 2, 0);
                grid.Children.Add(downIconLabel, 3, 0);
                grid.Children.Add(deleteIconLabel, 4, 0);

                return new ViewCell { View = grid };
            });

            BillingPostDetailFieldListView = new global::Common.Controls.FixedListView
            {
                ItemTemplate = dataTemplate,
                BackgroundColor = Color.White,
                RowHeight = 45
            };
            // The list's visibility follows IsCollapseVisible on the section's binding context, so
            // the whole list is hidden or shown at once.
            BillingPostDetailFieldListView.SetBinding(ListView.ItemsSourceProperty, "ChargeReviewSectionFields");
            BillingPostDetailFieldListView.SetBinding(ListView.IsVisibleProperty, "IsCollapseVisible");

            // Captured by the ItemSelected handler below and kept for the life of the view; it
            // holds the last row marked as selected.
            ChargeReviewSectionFieldViewModel previouslySelectedItem = null;

            // Clears IsSelected on the previous row only when a different row is chosen, then
            // marks the new one. Picking the same row again leaves it selected, and a null
            // SelectedItem fails the type check and changes nothing.
            this.BillingPostDetailFieldListView.ItemSelected += (o2, e2) =>
            {
                if (e2.SelectedItem is ChargeReviewSectionFieldViewModel selectedItem)
                {
                    if (previouslySelectedItem != null)
                    {
                        if (previouslySelectedItem != selectedItem)
                        {
                            previouslySelectedItem.IsSelected = false;
                        }
                    }

                    selectedItem.IsSelected = true;
                    previouslySelectedItem = selectedItem;
                }
            };

            // Any ChargeReviewSectionFieldViewModel may send this message, because the source
            // filter is null. The handler acts only when the binding context is a
            // ChargeReviewSectionViewModel and the sender is, by reference, one of its fields or
            // is named "dummy".
            MessagingCenter.Subscribe<ChargeReviewSectionFieldViewModel>(this, "ReselectSelectedItem", async (ChargeReviewSectionFieldViewModel o) =>
            {
                var viewModel = this.BindingContext as ChargeReviewSectionViewModel;

                if (viewModel != null)
                {
                    var chargeReviewSectionFields = viewModel.ChargeReviewSectionFields;

                    var matchingField =
                        chargeReviewSectionFields.Where(p => p == o).FirstOrDefault();

                    if (matchingField != null || o.Name == "dummy")
                    {
                        this.InvalidateLayout();

                        // Remove and add the view to update the UI
                        var listIndex = this.MainLayout.Children.IndexOf(this.BillingPostDetailFieldListView);
                        // Removing and re-inserting at the same index keeps the list's place among
                        // MainLayout's children, and its grid row and column stay attached to the
                        // view, so it returns to row 1.
                        this.MainLayout.Children.RemoveAt(listIndex);
                        this.MainLayout.Children.Insert(listIndex, this.BillingPostDetailFieldListView);

                        // The busy flag is cleared only after a 100 ms pause that follows the
                        // re-insertion.
                        await Task.Delay(100);
                        viewModel.IsViewModelBusy = false;
                    }
                }

            }, null);
            // Column 0, row 1: directly below the header.
            this.MainLayout.Children.Add(this.BillingPostDetailFieldListView, 0, 1);
        }

        /// <summary>
        /// For the four procedure modifier field types, keeps only the first two characters and
        /// upper-cases them, so "abc" becomes "AB". Setting entry.Text can raise TextChanged again,
        /// but that pass sees "AB" and writes the same value. Text for other field types is left as
        /// typed, and null text is ignored.
        /// </summary>
        private async void OnTextChanged(object sender, EventArgs e)
        {
            if (sender is global::Common.Controls.ExtendedEntry entry)
            {
                if (entry.BindingContext is ChargeReviewSectionFieldViewModel field)
                {
                    var text = entry.Text as string;
                    if (text == null) return;

                    switch (field.FieldType)
                    {
                        case ChargeReviewSectionFieldType.ProcedureModifier1:
                        case ChargeReviewSectionFieldType.ProcedureModifier2:
                        case ChargeReviewSectionFieldType.ProcedureModifier3:
                        case ChargeReviewSectionFieldType.ProcedureModifier4:
                            if (text.Length > 2)
                            {
                                text = text.Substring(0, 2);
                            }
                            entry.Text = text.ToUpper();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Added last, so it lies over both the header and the list in the grid.
        /// </summary>
        void InitializePleaseWaitMessage()
        {
            var pleaseWaitView = new PleaseWaitView("Updating...")
            {
                IsClippedToBounds = true,
            };

            // Spans columns 0 to 1 and rows 0 to 2, covering both rows of MainLayout.
            this.MainLayout.Children.Add(pleaseWaitView, 0, 1, 0, 2);
        }

        /// <summary>
        /// MainLayout is built first because each Initialize call adds its part to it; the call
        /// order also sets drawing order, with the overlay on top.
        /// </summary>
        void InitializeComponent()
        {
            this.Padding = 0;

            this.MainLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Padding = 0
            };

            InitializeHeader();
            InitializeBillingPostDetailFieldListView();
            InitializePleaseWaitMessage();
            

            this.Content = this.MainLayout;
        }

        /// <summary>
        /// InitializeTitleLabel runs first because the header grid needs TitleLabel when it adds it
        /// to column 0.
        /// </summary>
        void InitializeHeader()
        {
            InitializeTitleLabel();
            this.HeaderAbsoluteLayout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                BackgroundColor = Helpers.Color.HomePageBorders.ToFormsColor(),
                Padding = 5,
            };
            this.HeaderAbsoluteLayout.Children.Add(this.TitleLabel, 0, 0);

            // The icon sits in the auto-sized right column, with the title taking the rest of the
            // width.
            var expandCollapseIconView = new ExpandCollapseIconView();
            expandCollapseIconView.VerticalOptions = LayoutOptions.Center;
            this.HeaderAbsoluteLayout.Children.Add(expandCollapseIconView, 1, 0);

            this.MainLayout.Children.Add(this.HeaderAbsoluteLayout, 0, 0);
        }

        void InitializeTitleLabel()
        {
            this.TitleLabel = new Label
            {
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                Margin = 5
            };

            this.TitleLabel.SetBinding(Label.TextProperty, "Title");
            AbsoluteLayout.SetLayoutFlags(TitleLabel, AbsoluteLayoutFlags.PositionProportional);
        }

        /// <summary>
        /// These fields are assigned during InitializeComponent and are null until the constructor
        /// has called it.
        /// </summary>
        internal Grid HeaderAbsoluteLayout;
        internal Grid MainLayout;
        internal Label TitleLabel;
        internal Xamarin.Forms.ListView BillingPostDetailFieldListView; 

        #endregion
    }
}
