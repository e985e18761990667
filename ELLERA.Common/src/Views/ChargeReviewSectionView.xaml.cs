/*
 * Builds a framed card in code: a two-row grid holding a bound title in the top row and, in the
 * second row, a list of field rows, each with a name, an editable value and up, down and delete
 * glyphs wired to the row's own commands. A "please wait" view spanning both rows is added last,
 * so it sits above the header and list. When the bound field collection raises change events, or a
 * "ReselectSelectedItem" message names a field of the current section, the list is taken out of
 * the grid and put back at the same index to force a redraw. The message handler then clears the
 * section's busy flag. InitializeComponent creates MainLayout before calling the helpers, because
 * each of them adds children to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Common.Controls;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class ChargeReviewSectionView : Frame
    {
        internal ListView BillingPostDetailFieldListView;
        internal AbsoluteLayout HeaderAbsoluteLayout;
        internal Grid MainLayout;
        internal Label TitleLabel;

        /// <summary>
        /// Cast of the binding context; it yields null when the context is some other type.
        /// </summary>
        private BaseViewModel baseViewModel => BindingContext as BaseViewModel;

        public ChargeReviewSectionView() => InitializeComponent();

        /// <summary>
        /// Builds the row template and the list, hooks refresh, selection and message handling, and
        /// places the list in grid row 1.
        /// </summary>
        private void InitializeBillingPostDetailFieldListView()
        {
            //Stuff on the left - name and value
            DataTemplate billingPostDetailFieldTemplate = new DataTemplate(() =>
            {
                Label nameLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                // Row bindings resolve against each item of ChargeReviewSectionFields, not against
                // the section's own binding context.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                ExtendedEntry valueEntry = new ExtendedEntry
                {
                    TextColor = Color.Black,
                    WidthRequest = 120,
                    SelectOnFocus = true,
                    HorizontalOptions = LayoutOptions.End
                };


                valueEntry.SetBinding(Entry.TextProperty, "Value");
                valueEntry.SetBinding(IsEnabledProperty, "IsValueEditable");
                valueEntry.SetBinding(IsVisibleProperty, "IsValueVisible");
                // Every generated entry shares the same handler, which finds its row through the
                // entry's own binding context.
                valueEntry.TextChanged += OnTextChanged;

                //Stuff on the right - up, down, delete
                //Up
                Label upLabel = new Label
                {
                    Text = "▲",
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40
                };

                upLabel.SetBinding(OpacityProperty, "IsDiagnosisRowSelected");
                // Up and down arrows show only while the row's IsDiagnosisRowSelected is true.
                upLabel.SetBinding(IsVisibleProperty, "IsDiagnosisRowSelected");
                TapGestureRecognizer upTapGestureRecognizer = new TapGestureRecognizer();
                upTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "UpFieldCommand");
                upLabel.GestureRecognizers.Add(upTapGestureRecognizer);
                //Down
                Label downLabel = new Label
                {
                    Text = "▼",
                    TextColor = Color.Black,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };

                downLabel.SetBinding(OpacityProperty, "IsDiagnosisRowSelected");
                downLabel.SetBinding(IsVisibleProperty, "IsDiagnosisRowSelected");
                TapGestureRecognizer downTapGestureRecognizer = new TapGestureRecognizer();
                downTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "DownFieldCommand");
                downLabel.GestureRecognizers.Add(downTapGestureRecognizer);
                //Delete
                Label deleteLabel = new Label
                {
                    Text = "✗",
                    TextColor = Color.Red,
                    Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30
                };

                deleteLabel.SetBinding(OpacityProperty, "IsDiagnosisCodeOrBillingNote");
                // The delete glyph shows only for rows whose IsDiagnosisCodeOrBillingNote is true.
                deleteLabel.SetBinding(IsVisibleProperty, "IsDiagnosisCodeOrBillingNote");
                TapGestureRecognizer deleteTapGestureRecognizer = new TapGestureRecognizer();
                deleteTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteFieldCommand");
                deleteLabel.GestureRecognizers.Add(deleteTapGestureRecognizer);


                StackLayout valueStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 2)
                };
                // Children are laid out left to right in this order: name, value, up, down,
                // delete.
                valueStackLayout.Children.Add(nameLabel);
                valueStackLayout.Children.Add(valueEntry);
                valueStackLayout.Children.Add(upLabel);
                valueStackLayout.Children.Add(downLabel);
                valueStackLayout.Children.Add(deleteLabel);

                ViewCell viewCell = new ViewCell { View = valueStackLayout };

                return viewCell;
            });

            BillingPostDetailFieldListView = new FixedListView { ItemTemplate = billingPostDetailFieldTemplate, RowHeight = 45 };
            BillingPostDetailFieldListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ChargeReviewSectionFields");

            // ItemsSource can be replaced after the binding is set up, so each new collection gets
            // its change handler at the moment it arrives rather than once here.
            BillingPostDetailFieldListView.PropertyChanged += (o1, e1) =>
            {
                if (e1.PropertyName == nameof(BillingPostDetailFieldListView.ItemsSource))
                {
                    // A plain enumerable raises no change events, so such a source gets no refresh
                    // hook.
                    if (BillingPostDetailFieldListView.ItemsSource is INotifyCollectionChanged observableCollection)
                    {
                        observableCollection.CollectionChanged += (object o, NotifyCollectionChangedEventArgs e) =>
                        {
                            //Removing and re-inserting the ListView fixes some refresh issues
                            this.InvalidateLayout();

                            // Removing and reinserting at the same index keeps the list in its
                            // row; in Grid.Children.Add(view, 0, 1) the row is an attached
                            // property of the view, so reinsertion keeps row 1.
                            int i = MainLayout.Children.IndexOf(BillingPostDetailFieldListView);
                            MainLayout.Children.RemoveAt(i);
                            MainLayout.Children.Insert(i, BillingPostDetailFieldListView);
                        };
                    }
                }
            };

            // Captured by the ItemSelected lambda below, so it persists across selections for the
            // life of this view.
            ChargeReviewSectionFieldViewModel previouslySelectedItem = null;

            //Handle selection
            BillingPostDetailFieldListView.ItemSelected += (o2, e2) =>
            {
                // Example: select A, then B; A.IsSelected becomes false, B.IsSelected becomes
                // true, and B is remembered. Selecting B again leaves it selected.
                if (e2.SelectedItem is ChargeReviewSectionFieldViewModel chargeReviewSectionField)
                {
                    //Only one row is allowed to be selected at a time
                    if (previouslySelectedItem != null && previouslySelectedItem != chargeReviewSectionField)
                        previouslySelectedItem.IsSelected = false;

                    chargeReviewSectionField.IsSelected = true;
                    previouslySelectedItem = chargeReviewSectionField;
                }
            };

            // Subscribes with this view as subscriber and a null source, so the message is
            // accepted from any sender carrying a ChargeReviewSectionFieldViewModel.
            Xamarin.Forms.MessagingCenter.Subscribe(this, "ReselectSelectedItem", async (ChargeReviewSectionFieldViewModel o) =>
            {
                if(BindingContext is ChargeReviewSectionViewModel chargeReviewSectionViewModel)
                {
                    ObservableCollection<ChargeReviewSectionFieldViewModel> chargeReviewSectionFields = chargeReviewSectionViewModel.ChargeReviewSectionFields;

                    // Matching is by reference, so a different object with equal values does not
                    // count as present.
                    ChargeReviewSectionFieldViewModel chargeReviewSectionFieldViewModel = chargeReviewSectionFields.Where(p => p == o).FirstOrDefault();

                    // A field named "dummy" forces the refresh even when it is not in the current
                    // collection.
                    if(chargeReviewSectionFieldViewModel != null || o.Name == "dummy")
                    {
                        this.InvalidateLayout();

                        int i = MainLayout.Children.IndexOf(BillingPostDetailFieldListView);
                        MainLayout.Children.RemoveAt(i);
                        MainLayout.Children.Insert(i, BillingPostDetailFieldListView);

                        //Must wait a little for the above to complete.
                        await Task.Delay(100);

                        chargeReviewSectionViewModel.IsViewModelBusy = false;

                    }
                }

            }, null);

            // Row 1, column 0, below the header added in row 0.
            MainLayout.Children.Add(BillingPostDetailFieldListView, 0, 1);
        }

        /// <summary>
        /// Limits the four procedure modifier fields to two uppercase characters; other field types
        /// pass through unchanged.
        /// </summary>
        async void OnTextChanged(object sender, EventArgs e)
        {
            if (sender is ExtendedEntry entry)
            {
                if (entry.BindingContext is ChargeReviewSectionFieldViewModel chargeReviewSectionField)
                {
                    string text = entry.Text;

                    // A null text ends the handler early, so the Length and Substring calls below
                    // never see null.
                    if (text == null)
                        return;

                    if (chargeReviewSectionField.FieldType == ChargeReviewSectionFieldType.ProcedureModifier1
                        || chargeReviewSectionField.FieldType == ChargeReviewSectionFieldType.ProcedureModifier2
                        || chargeReviewSectionField.FieldType == ChargeReviewSectionFieldType.ProcedureModifier3
                        || chargeReviewSectionField.FieldType == ChargeReviewSectionFieldType.ProcedureModifier4
                        )
                    {
                        //cannot be more than 2 characters
                        if (text.Length > 2)
                            text = text.Substring(0, 2);
                        // Assigning Text here raises TextChanged again, but the second pass finds
                        // text already at most two uppercase characters and writes the same value.
                        // Example: typing "abc" gives "ab", then "AB", then it stays "AB".
                        entry.Text = text.ToUpper();
                    }
                }
            }
        }

        void InitializePleaseWaitMessage()
        {
            PleaseWaitView pleaseWaitView = new PleaseWaitView("Updating...")
            {
                IsClippedToBounds = true
            };

            // Spans column 0 to 1 and rows 0 to 2, covering both header and list. Being added
            // after them, it is drawn on top.
            MainLayout.Children.Add(pleaseWaitView, 0, 1, 0, 2);
        }

        void InitializeComponent()
        {
            Padding = 10;
            OutlineColor = Color.Gray;
            HasShadow = false;

            MainLayout = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto}
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                Padding = 0
            };

            InitializeHeader();
            InitializeBillingPostDetailFieldListView();

            InitializePleaseWaitMessage();


            Content = MainLayout;
        }

        /// <summary>
        /// The header has a fixed height of 30 and holds only the title.
        /// </summary>
        void InitializeHeader()
        {
            InitializeTitleLabel();

            HeaderAbsoluteLayout = new AbsoluteLayout { HeightRequest = 30 };
            // With proportional positioning, x 0 puts the title at the left and y 0.5 centers it
            // vertically within the 30-unit height.
            HeaderAbsoluteLayout.Children.Add(TitleLabel, new Point(0, .5));

            MainLayout.Children.Add(HeaderAbsoluteLayout, 0, 0);
        }

        void InitializeTitleLabel()
        {
            TitleLabel = new Label
            {
                TextColor = Color.Gray,
                Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold)
            };
            TitleLabel.SetBinding(Label.TextProperty, "Title");
            // The flag is set before the label is added in InitializeHeader, so the point given
            // there is read as proportions rather than device units.
            AbsoluteLayout.SetLayoutFlags(TitleLabel, AbsoluteLayoutFlags.PositionProportional);
        }
    }
}
