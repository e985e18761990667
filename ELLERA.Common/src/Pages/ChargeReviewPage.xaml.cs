/*
 * Builds the charge review screen in code and lays it out one way for tablets and another for
 * phones. The constructor calls InitializeComponent, which runs the header, service-info,
 * billing-list and dialog builders in that order. It then places their results in one
 * RelativeLayout, which becomes the page content. The builders share state only through the
 * internal view fields at the end of the class, and later steps read fields that earlier ones set,
 * so the call order matters. Shown values and taps are wired through bindings to named view-model
 * properties and commands.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace ELLERA.Common.Pages
{
    /// <summary>
    /// Overrides the OnPageActivated hook of BaseContentPage. Every child view is kept in an
    /// internal field so the builder methods can hand views to one another.
    /// </summary>
    public class ChargeReviewPage : BaseContentPage
    {

        #region Constructors

        /// <summary>
        /// On tablets the background is set before any views are built. The colour comes from the
        /// helper's HomePageBorders value, converted to a Forms colour, and shows wherever child
        /// views leave gaps, such as the 2-unit spaces between the tablet rows.
        /// </summary>
        public ChargeReviewPage()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
                BackgroundColor = Helpers.Color.HomePageBorders.ToFormsColor();

            // Builds the whole view tree. Until it returns, the component fields are null and
            // Content is unset.
            InitializeComponent();
        }

        #endregion

        #region Methods




        /// <summary>
        /// Creates the list of charge sections and wraps it in a vertical scroll view.
        /// InitializeComponent later sizes this scroll view to fill whatever height the rows above
        /// it leave.
        /// </summary>
        void InitializeBillingPostDetail()
        {
            BillingPostDetailListLayout = new ListLayout();
            // The list takes its items from the ChargeReviewSections property of the binding
            // context it inherits once it is part of the page.
            BillingPostDetailListLayout.SetBinding(ListLayout.ItemSourceProperty, "ChargeReviewSections");
            
                // With IsClippedToBounds false, list content can draw past the scroll view's own
                // edges instead of being cut off.
                BillingPostScrollView = new ScrollView
                {
                    Orientation = ScrollOrientation.Vertical,
                    Content = BillingPostDetailListLayout,
                    IsClippedToBounds = false
                };

            // On tablets the scroll area gets a Bisque background, which sets it apart from the
            // white rows above it.
            if (Device.Idiom == TargetIdiom.Tablet)
                BillingPostScrollView.BackgroundColor = Color.Bisque;
        }

        /// <summary>
        /// On phones InitializeServiceInfo puts HeaderLayout inside ServiceInfoStackLayout, so the
        /// header must be built first, and every row and dialog must exist before it is placed. On
        /// tablets each view is pinned under the one before it, and the scroll view's height is the
        /// parent height minus the seven views above minus 8. With a parent of 800, header 35,
        /// toolbar 50, details 100 and four 40-unit rows, that is 800 − 345 − 8 = 447. On phones
        /// the scroll view's height is the parent height minus the stack's height. Dialogs are
        /// added last, at full page bounds, so they sit above the content.
        /// </summary>
        void InitializeComponent()
        {
            PageLayout = new RelativeLayout();
            #region Header

            InitializeHeader();

            #endregion

            #region Patient Details

                InitializeServiceInfo();

            #endregion
           
                InitializeBillingPostDetail();
            #region Popups  

                InitializeFacilityPopup();
                InitializeProviderPopup();
                InitializeCasePopup();
                InitializeDateTimePickerDialog();
                InitializeMessagePopup();
                InitializeMoreMenuOptionsPopup();

            #endregion

            if (Device.Idiom == TargetIdiom.Tablet)
                {
                    PageLayout.Children.Add(HeaderLayout, 
                    Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));

                    var pdToolbar = new PatientDetailsToolbarView();
                    PageLayout.Children.Add(pdToolbar,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(HeaderLayout, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));

                    var pdView = new PatientDetailsView();
                    PageLayout.Children.Add(pdView,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(pdToolbar, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));

                    PageLayout.Children.Add(ProviderGrid,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(pdView, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height + 2;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));
                    PageLayout.Children.Add(DateOfServiceGrid,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(ProviderGrid, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height + 2;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));
                    PageLayout.Children.Add(FacilityGrid,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(DateOfServiceGrid, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height + 2;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));
                    PageLayout.Children.Add(CaseGrid,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(FacilityGrid, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height + 2;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));
                    PageLayout.Children.Add(BillingPostScrollView,
                        Constraint.RelativeToView(CaseGrid, (parent, sibling) =>
                        {
                            return sibling.X;
                        }),
                        Constraint.RelativeToView(CaseGrid, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height + 2;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Height - HeaderLayout.Height - pdToolbar.Height - pdView.Height - ProviderGrid.Height - DateOfServiceGrid.Height - FacilityGrid.Height - CaseGrid.Height - 8;
                        }));
            }
            else
            {
                
                PageLayout.Children.Add(ServiceInfoStackLayout,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }));

                PageLayout.Children.Add(BillingPostScrollView,
                        Constraint.RelativeToView(ServiceInfoStackLayout, (parent, sibling) =>
                        {
                            return sibling.X;
                        }),
                        Constraint.RelativeToView(ServiceInfoStackLayout, (parent, sibling) =>
                        {
                            return sibling.Y + sibling.Height;
                        }),
                         Constraint.RelativeToParent((parent) =>
                         {
                             return parent.Width;
                         }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Height - ServiceInfoStackLayout.Height;
                        }));
            }

            PageLayout.Children.Add(DateTimePickerDialogView,
                () => PageLayout.Bounds);

            PageLayout.Children.Add(FacilityListView,
                () => PageLayout.Bounds);

            PageLayout.Children.Add(ProviderListView,
               () => PageLayout.Bounds);

            PageLayout.Children.Add(CaseListView,
               () => PageLayout.Bounds);

            PageLayout.Children.Add(MessageDialogView,
                () => PageLayout.Bounds);

            if (Device.Idiom == TargetIdiom.Tablet)
                PageLayout.Children.Add(MoreMenuOptionsView,
                        Constraint.Constant(0),
                        Constraint.RelativeToView(HeaderLayout, (parent, sibling) =>
                        {
                            return sibling.Bounds.Bottom;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }),
                        Constraint.RelativeToView(HeaderLayout, (parent, sibling) =>
                        {
                            return parent.Height - sibling.Height;
                        }));

            Content = PageLayout;
        }

        /// <summary>
        /// Builds the Date of Service row: a fixed caption, a bound value and a ▶ label that acts
        /// as a button. Phones get DateOfServiceFrame and tablets get DateOfServiceGrid; the field
        /// for the other idiom stays null.
        /// </summary>
        void InitializeDateOfService()
        {
            DateOfServiceNameLabel = new Label
            {
                Text = "Date of Service",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
            };

            // The value text is bold only on tablets, where it sits in a plain white grid instead
            // of an outlined frame.
            DateOfServiceValueLabel = new Label
            {
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, Device.Idiom == TargetIdiom.Tablet ? FontAttributes.Bold : FontAttributes.None)
            };

            DateOfServiceValueLabel.SetBinding(Label.TextProperty, "DateOfServiceAMPM");

          

            ChangeDateOfServiceButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            // The tap recognizer gets its command through a binding, not a handler. The command
            // therefore comes from the binding context once the label is part of the page.
            var changeDateSvcCommandTapGestureRecognizer = new TapGestureRecognizer();
            changeDateSvcCommandTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeDateOfServiceCommand");
            ChangeDateOfServiceButtonLabel.GestureRecognizers.Add(changeDateSvcCommandTapGestureRecognizer);

            // On phones all three labels share one row, each placed by a proportional position and
            // centred vertically.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                // PositionProportional makes the Point values below fractions of the free space
                // rather than units, while each label keeps its measured size.
                AbsoluteLayout.SetLayoutFlags(DateOfServiceNameLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(DateOfServiceValueLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(ChangeDateOfServiceButtonLabel, AbsoluteLayoutFlags.PositionProportional);
                DateOfServiceAbsoluteLayout = new AbsoluteLayout();
                //******ABSOLUTE LEYOUT *******

                DateOfServiceAbsoluteLayout.Children.Add(DateOfServiceNameLabel, new Point(0, 0.5));
                // With proportional X, x = (row width − label width) × 0.925. A 100-wide value in
                // a 300-wide row starts at 185 and ends at 285, near the right edge where x 1 pins
                // the ▶ label.
                DateOfServiceAbsoluteLayout.Children.Add(DateOfServiceValueLabel, new Point(0.925f, 0.5));
                DateOfServiceAbsoluteLayout.Children.Add(ChangeDateOfServiceButtonLabel, new Point(1, 0.5));

                // HeightRequest 30 with Padding 10 on every side sizes each phone row. The gray
                // outline draws the row border, and no shadow is drawn.
                DateOfServiceFrame = new Frame
                {
                    Padding = 10,
                    Content = DateOfServiceAbsoluteLayout,
                    HeightRequest = 30,
                    OutlineColor = Color.Gray,
                    HasShadow = false
                };

            }
            else
            {
                // Tablet rows line their text up with alignment inside the grid cells instead of
                // with proportional positions.
                DateOfServiceNameLabel.VerticalTextAlignment = TextAlignment.Center;
                DateOfServiceValueLabel.HorizontalTextAlignment = TextAlignment.Start;
                DateOfServiceValueLabel.VerticalTextAlignment = TextAlignment.Center;
                ChangeDateOfServiceButtonLabel.VerticalTextAlignment = TextAlignment.Center;
                //******GRID FOR TABLET******
                DateOfServiceGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Each tablet row has one auto-height row. Captions get a fixed 100-unit column,
                // so the values in all four tablet rows start at the same x, and the star column
                // gives the value the remaining width.
                DateOfServiceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                DateOfServiceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                DateOfServiceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                DateOfServiceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                DateOfServiceGrid.BackgroundColor = Color.White;
                DateOfServiceGrid.Padding = new Thickness(5, 5, 5, 5);

                DateOfServiceGrid.Children.Add(DateOfServiceNameLabel, 0, 0);
                DateOfServiceGrid.Children.Add(DateOfServiceValueLabel, 1, 0);
            }

        }

        /// <summary>
        /// Each dialog view gets a view-model name string and is clipped to its bounds;
        /// InitializeComponent later adds it over the full page area.
        /// </summary>
        void InitializeDateTimePickerDialog()
        {
            DateTimePickerDialogView = new DialogDateTimePickerView("DateTimePickerDialogViewModel");
            DateTimePickerDialogView.IsClippedToBounds = true;
        }

        /// <summary>
        /// Builds the facility row the same way as the date row. The trailing spaces in the caption
        /// add to its measured text width.
        /// </summary>
        void InitializeFacility()
        {
            FacilityNameLabel = new Label
            {
                Text = "Facility       ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
            };

            FacilityValueLabel = new Label
            {
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, Device.Idiom == TargetIdiom.Tablet ? FontAttributes.Bold : FontAttributes.None)
            };

            // The value shows LongFacilityName, and a tap on the ▶ label runs
            // ChangeFacilityCommand.
            FacilityValueLabel.SetBinding(Label.TextProperty, "LongFacilityName");

            ChangeFacilityButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            var changeFacilityCommandTapGestureRecognizer = new TapGestureRecognizer();
            changeFacilityCommandTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeFacilityCommand");
            ChangeFacilityButtonLabel.GestureRecognizers.Add(changeFacilityCommandTapGestureRecognizer);

            // The phone and tablet branches mirror the date row, with the same 0.925 value
            // position and 100-unit caption column.
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                AbsoluteLayout.SetLayoutFlags(FacilityNameLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(FacilityValueLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(ChangeFacilityButtonLabel, AbsoluteLayoutFlags.PositionProportional);
                FacilityAbsoluteLayout = new AbsoluteLayout();
                //******ABSOLUTE LEYOUT *******

                FacilityAbsoluteLayout.Children.Add(FacilityNameLabel, new Point(0, 0.5));
                FacilityAbsoluteLayout.Children.Add(FacilityValueLabel, new Point(0.925f, 0.5));
                FacilityAbsoluteLayout.Children.Add(ChangeFacilityButtonLabel, new Point(1, 0.5));

                FacilityFrame = new Frame
                {
                    Padding = 10,
                    Content = FacilityAbsoluteLayout,
                    HeightRequest = 30,
                    OutlineColor = Color.Gray,
                    HasShadow = false
                };

            }
            else
            {
                FacilityNameLabel.VerticalTextAlignment = TextAlignment.Center;
                FacilityValueLabel.HorizontalTextAlignment = TextAlignment.Start;
                FacilityValueLabel.VerticalTextAlignment = TextAlignment.Center;
                ChangeFacilityButtonLabel.VerticalTextAlignment = TextAlignment.Center;

                //******GRID FOR TABLET******
                FacilityGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                FacilityGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                FacilityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                FacilityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                FacilityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                FacilityGrid.BackgroundColor = Color.White;
                FacilityGrid.Padding = new Thickness(5, 5, 5, 5);

                FacilityGrid.Children.Add(FacilityNameLabel, 0, 0);
                FacilityGrid.Children.Add(FacilityValueLabel, 1, 0);
            }
        }

        /// <summary>
        /// Facility choices use their own dialog type, unlike providers, which use the simple list
        /// dialog.
        /// </summary>
        void InitializeFacilityPopup()
        {
            FacilityListView = new DialogFacilityListView("FacilityListDialogViewModel");
            FacilityListView.IsClippedToBounds = true;
        }

        /// <summary>
        /// Builds the top bar. Tablets get a back arrow, the title, Submit and a more icon; phones
        /// get Cancel, the title and Submit. The back arrow and Cancel both run CancelCommand, so
        /// each idiom has one way to leave the page.
        /// </summary>
        void InitializeHeader()
        {
            CancelButton = new Button
            {
                Text = "Cancel",
                Font = Font.SystemFontOfSize(NamedSize.Small),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            CancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            // OnPlatform is given the same file for all three platforms, so the arrow image is the
            // same everywhere. Its height follows HomePage.TbIconSize.
            Image headerBack = new Image
            {
                Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("left_arrow_595959.png"), ImageSource.FromFile("left_arrow_595959.png"), ImageSource.FromFile("left_arrow_595959.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = HomePage.TbIconSize
            };
            var headerBackCmdTapGestureRecognizer = new TapGestureRecognizer();
            headerBackCmdTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "CancelCommand");
            headerBack.GestureRecognizers.Add(headerBackCmdTapGestureRecognizer);

            HeaderLabel = new Label
            {
                Text = "Review Charges",
                TextColor = Color.Black
            };
            // The title is Medium on tablets and Large on phones. CenterAndExpand, set next, lets
            // it take the spare width and pushes Submit and the icon to the far end of the bar.
            HeaderLabel.Font = Font.SystemFontOfSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Medium : NamedSize.Large, FontAttributes.Bold);
            HeaderLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            HeaderLabel.VerticalOptions = LayoutOptions.Center;

            SubmitButton = new Button
            {
                Text = " Submit ",
                Font = Font.SystemFontOfSize(NamedSize.Small),
            };
            // Only iOS gets a 1-unit border on Submit; the other platforms keep the default button
            // look.
            if (Device.RuntimePlatform == Device.iOS)
                SubmitButton.BorderWidth = 1;

            SubmitButton.SetBinding(Button.CommandProperty, "SubmitCommand");

            Image headerMore = new Image
            {
                Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("more_vert_black.png"), ImageSource.FromFile("more_vert_black.png"), ImageSource.FromFile("more_vert_black.png")),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = HomePage.TbIconSize
            };
            // The more icon runs MoreMenuOptionsCommand. It is only added to the tablet header,
            // and the menu dialog is likewise only placed on tablets.
            var headerMoreTapGestureRecognizer = new TapGestureRecognizer();
            headerMoreTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "MoreMenuOptionsCommand");
            headerMore.GestureRecognizers.Add(headerMoreTapGestureRecognizer);

            // HeightRequest 35 sets the bar's height. On tablets the scroll-view and menu-dialog
            // formulas subtract it through HeaderLayout.Height.
            HeaderLayout = new StackLayout
            {
                HeightRequest = 35,
                Orientation = StackOrientation.Horizontal,
            };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                HeaderLayout.Padding = new Thickness(5, 5, 5, 5);
                HeaderLayout.BackgroundColor = Color.White;
                HeaderLayout.Children.Add(headerBack);
                HeaderLayout.Children.Add(HeaderLabel);
                HeaderLayout.Children.Add(SubmitButton);
                HeaderLayout.Children.Add(headerMore);
            }
            else
            {
                HeaderLayout.Children.Add(CancelButton);
                HeaderLayout.Children.Add(HeaderLabel);
                HeaderLayout.Children.Add(SubmitButton);
            }
        }

        void InitializeMessagePopup()
        {
            MessageDialogView = new DialogMessageView("MessageDialogViewModel");
            MessageDialogView.IsClippedToBounds = true;
        }

        /// <summary>
        /// On tablets InitializeComponent stretches this dialog to the full page width below the
        /// header.
        /// </summary>
        void InitializeMoreMenuOptionsPopup()
        {
            MoreMenuOptionsView = new DialogMenuOptionsView("MenuOptionDialogViewModel");
            MoreMenuOptionsView.IsClippedToBounds = true;
            // Only the dialog's item list gets the 180-unit width request.
            MoreMenuOptionsView.ItemsListView.WidthRequest = 180;
        }

        /// <summary>
        /// Builds the provider row with the same phone and tablet pattern as the other rows. The
        /// value shows ProviderName, and the ▶ label runs ChangeProviderCommand.
        /// </summary>
        void InitializeProvider()
        {
            ProviderNameLabel = new Label
            {
                Text = "Provider      ",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.Black,
            };

            ProviderValueLabel = new Label
            {
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, Device.Idiom == TargetIdiom.Tablet ? FontAttributes.Bold : FontAttributes.None)

            };

            ProviderValueLabel.SetBinding(Label.TextProperty, "ProviderName");


          ChangeProviderButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            var changeProviderCommandTapGestureRecognizer = new TapGestureRecognizer();
            changeProviderCommandTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeProviderCommand");
            ChangeProviderButtonLabel.GestureRecognizers.Add(changeProviderCommandTapGestureRecognizer);

            if (Device.Idiom != TargetIdiom.Tablet)
            {
                AbsoluteLayout.SetLayoutFlags(ProviderNameLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(ProviderValueLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(ChangeProviderButtonLabel, AbsoluteLayoutFlags.PositionProportional);
                ProviderAbsoluteLayout = new AbsoluteLayout();
                //******ABSOLUTE LEYOUT *******

                ProviderAbsoluteLayout.Children.Add(ProviderNameLabel, new Point(0, 0.5));
                ProviderAbsoluteLayout.Children.Add(ProviderValueLabel, new Point(0.925f, 0.5));
                ProviderAbsoluteLayout.Children.Add(ChangeProviderButtonLabel, new Point(1, 0.5));

                ProviderFrame = new Frame
                {
                    Padding = 10,
                    Content = ProviderAbsoluteLayout,
                    HeightRequest = 30,
                    OutlineColor = Color.Gray,
                    HasShadow = false
                };

            }
            else
            {
                ProviderNameLabel.VerticalTextAlignment = TextAlignment.Center;
                ProviderValueLabel.HorizontalTextAlignment = TextAlignment.Start;
                ProviderValueLabel.VerticalTextAlignment = TextAlignment.Center;
                ChangeProviderButtonLabel.VerticalTextAlignment = TextAlignment.Center;
                //******GRID FOR TABLET******
                ProviderGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                ProviderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ProviderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                ProviderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ProviderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                ProviderGrid.BackgroundColor = Color.White;
                ProviderGrid.Padding = new Thickness(5, 5, 5, 5);

                ProviderGrid.Children.Add(ProviderNameLabel, 0, 0);
                ProviderGrid.Children.Add(ProviderValueLabel, 1, 0);
            }
        }

        /// <summary>
        /// Providers are picked from the simple list dialog.
        /// </summary>
        void InitializeProviderPopup()
        {
            ProviderListView = new DialogSimpleListView("ProviderListDialogViewModel");
            ProviderListView.IsClippedToBounds = true;
        }

         /// <summary>
         /// Builds the case row like the others, but binds its visibility. The caption, value, ▶
         /// label and the phone frame or tablet grid all follow the same boolean view-model flag,
         /// so the whole row hides when the flag is false.
         /// </summary>
         void InitializeCase()
        {
            CaseLabel = new Label
            {
                Text = "Case",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.Black,
            };
            CaseLabel.SetBinding(Label.IsVisibleProperty, "IsOnMedisoft");


            // TailTruncation cuts a long case name with an ellipsis at its end instead of wrapping
            // it onto a second line.
            CaseValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, Device.Idiom == TargetIdiom.Tablet ? FontAttributes.Bold : FontAttributes.None),
                TextColor = Color.Black,
                LineBreakMode = Xamarin.Forms.LineBreakMode.TailTruncation
                
            };
            CaseValueLabel.SetBinding(Label.IsVisibleProperty, "IsOnMedisoft");

            // The value text comes from CaseName. On this row the ▶ label runs SelectCaseCommand.
            CaseValueLabel.SetBinding(Label.TextProperty, "CaseName");

            ChangeCaseButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)

            };
            var selectCaseCommandTapGestureRecognizer = new TapGestureRecognizer();
            selectCaseCommandTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "SelectCaseCommand");
            ChangeCaseButtonLabel.GestureRecognizers.Add(selectCaseCommandTapGestureRecognizer);
            ChangeCaseButtonLabel.SetBinding(Label.IsVisibleProperty, "IsOnMedisoft");


            if (Device.Idiom != TargetIdiom.Tablet)
            {
                AbsoluteLayout.SetLayoutFlags(CaseLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(CaseValueLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutFlags(ChangeCaseButtonLabel, AbsoluteLayoutFlags.PositionProportional);
                CaseAbsoluteLayout = new AbsoluteLayout();
                //******ABSOLUTE LEYOUT *******

                CaseAbsoluteLayout.Children.Add(CaseLabel, new Point(0, 0.5));
                CaseAbsoluteLayout.Children.Add(CaseValueLabel, new Point(0.925f, 0.5));
                CaseAbsoluteLayout.Children.Add(ChangeCaseButtonLabel, new Point(1, 0.5));

                CaseFrame = new Frame
                {
                    Padding = 10,
                    Content = CaseAbsoluteLayout,
                    HeightRequest = 30,
                    OutlineColor = Color.Gray,
                    HasShadow = false
                };
                // An invisible child takes no space in a StackLayout. When the frame hides,
                // ServiceInfoStackLayout gets shorter, and the phone scroll view, which is pinned
                // under it, moves up and gains that height.
                CaseFrame.SetBinding(Frame.IsVisibleProperty, "IsOnMedisoft");


            }
            else
            {
                CaseLabel.VerticalTextAlignment = TextAlignment.Center;
                CaseValueLabel.HorizontalTextAlignment = TextAlignment.Start;
                CaseValueLabel.VerticalTextAlignment = TextAlignment.Center;
                ChangeCaseButtonLabel.VerticalTextAlignment = TextAlignment.Center;
                //******GRID FOR TABLET******
                CaseGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                CaseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                CaseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                CaseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                CaseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                CaseGrid.BackgroundColor = Color.White;
                CaseGrid.Padding = new Thickness(5, 5, 5, 5);

                CaseGrid.Children.Add(CaseLabel, 0, 0);
                CaseGrid.Children.Add(CaseValueLabel, 1, 0);
                CaseGrid.SetBinding(Grid.IsVisibleProperty, "IsOnMedisoft");




            }
            
        }


        /// <summary>
        /// Cases use their own dialog type, created with the CaseListDialogViewModel name.
        /// </summary>
        void InitializeCasePopup()
        {
            CaseListView = new DialogCaseListView("CaseListDialogViewModel");
            CaseListView.IsClippedToBounds = true;
        }

        /// <summary>
        /// Builds the four rows first, because the stack layout below adds the frames or grids they
        /// create. The stack has 20 units of padding left, right and bottom, none on top, and 10
        /// units between rows.
        /// </summary>
        void InitializeServiceInfo()
        {
            
            InitializeProvider();
            InitializeDateOfService();
            InitializeFacility();
            InitializeCase();
            ServiceInfoStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 0, 20, 20),
                Spacing = 10
            };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                ServiceInfoStackLayout.Children.Add(ProviderGrid);
                ServiceInfoStackLayout.Children.Add(DateOfServiceGrid);
                ServiceInfoStackLayout.Children.Add(FacilityGrid);
                ServiceInfoStackLayout.Children.Add(CaseGrid);
            }
            else
            {
                // On phones the header is the stack's first child. It therefore sits inside the
                // 20-unit side padding, and the stack's height includes it.
                ServiceInfoStackLayout.Children.Add(HeaderLayout);
                ServiceInfoStackLayout.Children.Add(ProviderFrame);
                ServiceInfoStackLayout.Children.Add(DateOfServiceFrame);
                ServiceInfoStackLayout.Children.Add(FacilityFrame);
                ServiceInfoStackLayout.Children.Add(CaseFrame);
            }
        }

        /// <summary>
        /// Calls the base hook first. Then it sets the current Android activity's window to
        /// AdjustResize, so an on-screen keyboard shrinks the window rather than panning it. The
        /// RelativeLayout constraints then recompute with the smaller parent height, and the scroll
        /// view gets shorter.
        /// </summary>
        public override void OnPageActivated()
        {
            base.OnPageActivated();
            PlatformUtil.CurrentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
        }

        #endregion

        #region Components
        internal ListLayout BillingPostDetailListLayout;
        internal ScrollView BillingPostScrollView;
        internal Button CancelButton;
        internal Label ChangeDateOfServiceButtonLabel;
        internal Label ChangeFacilityButtonLabel;
        internal Label ChangeProviderButtonLabel;
        /// <summary>
        /// Each of the four rows has an AbsoluteLayout and a Frame used on phones and a Grid used
        /// on tablets. Only one of these sets is created per device; the fields of the other set
        /// stay null.
        /// </summary>
        internal AbsoluteLayout DateOfServiceAbsoluteLayout;
        internal Frame DateOfServiceFrame;
        internal Grid DateOfServiceGrid;
        internal Label DateOfServiceNameLabel;
        internal Label DateOfServiceValueLabel;
        internal DialogDateTimePickerView DateTimePickerDialogView;
        internal AbsoluteLayout FacilityAbsoluteLayout;
        internal Frame FacilityFrame;
        internal Grid FacilityGrid;
        internal DialogFacilityListView FacilityListView;
        internal Label FacilityNameLabel;
        internal Label FacilityValueLabel;
        internal StackLayout HeaderLayout;
        internal Label HeaderLabel;
        internal DialogMessageView MessageDialogView;
        /// <summary>
        /// Root of the view tree; InitializeComponent assigns it to Content as its last step.
        /// </summary>
        internal RelativeLayout PageLayout;
        internal AbsoluteLayout ProviderAbsoluteLayout;
        internal Frame ProviderFrame;
        internal Grid ProviderGrid;
        internal DialogSimpleListView ProviderListView;
        internal Label ProviderNameLabel;
        internal Label ProviderValueLabel;
        /// <summary>
        /// On phones this holds the header and the four framed rows and is pinned to the top of
        /// PageLayout.
        /// </summary>
        internal StackLayout ServiceInfoStackLayout;
        internal Button SubmitButton;
        internal DialogMenuOptionsView MoreMenuOptionsView;
        internal Frame CaseFrame;
        internal Grid CaseGrid;
        internal DialogCaseListView CaseListView;
        internal Label CaseLabel;
        internal Label CaseValueLabel;
        internal Label ChangeCaseButtonLabel;
        internal AbsoluteLayout CaseAbsoluteLayout;
        #endregion
    }
}
