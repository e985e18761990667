/*
 * Builds a patient summary panel entirely in code. Each Initialize method creates a plain caption
 * label and a bold value label with a relative binding. InitializePatientSummaryInfoInnerGrid then
 * places these labels into one grid whose shape depends on Device.Idiom, and that grid becomes the
 * view's Content. Every binding resolves against the BindingContext the view inherits from its
 * parent, and nameof keeps only the last identifier, so paths come out as Patient.FullName or
 * ProviderName. Phones show four header fields and hide the rest behind one collapse flag. Tablets
 * show every field in two column pairs and add three tappable arrows that run provider, facility
 * and case commands.
 */
using Xamarin.Forms;
using ELLERA.Common.Pages;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// A ContentView built without XAML. Every field below stays null until the constructor's
    /// initialization chain assigns it, so no member may be used before construction finishes.
    /// </summary>
    public class PatientDetailsView : ContentView
    {
        // Names the binding paths below (nameof); the context is the page's charge view model.
        static class ViewModel { internal static ELLERA.Common.ViewModels.ChargeEntryViewModel PatientDetails => null; }
        /// <summary>
        /// Fields ending in NameLabel, plus FacilityLabel and CaseLabel, hold fixed caption text in
        /// normal weight. Fields ending in ValueLabel are bold and get their text only from
        /// bindings.
        /// </summary>
        internal Label AppointmentReasonNameLabel;
        internal Label AppointmentReasonValueLabel;
        /// <summary>
        /// These arrow labels act as buttons through a TapGestureRecognizer. Only the tablet branch
        /// of the layout adds them to the grid.
        /// </summary>
        internal Label ChangeFacilityButtonLabel;
        internal Label ChangeProviderButtonLabel;
        internal Label DateOfServiceNameLabel;
        internal Label DateOfServiceValueLabel;
        internal Label FacilityLabel;
        internal Label FacilityValueLabel;
        /// <summary>
        /// This is the root layout. It is created inside InitializePatientSummaryInfoInnerGrid and
        /// only then assigned to Content.
        /// </summary>
        public Grid PatientSummaryInfoInnerGrid;
        internal Label PatientAddress1CityNameLabel;
        internal Label PatientAddress1CityValueLabel;
        internal Label PatientAgeNameLabel;
        internal Label PatientAgeValueLabel;
        internal Label PatientBirthdayNameLabel;
        /// <summary>
        /// This horizontal row holds the DOB value, the age caption and value, and the sex caption
        /// and value, so all three fields share a single grid cell.
        /// </summary>
        internal StackLayout PatientBirthdayValueAgeSexLayout;
        internal Label PatientBirthdayValueLabel;
        internal Label PatientCopayNameLabel;
        internal Label PatientCopayValueLabel;
        internal Label PatientFullNameNameLabel;
        internal Label PatientFullNameValueLabel;
        internal Label PatientGuarantorBalanceNameLabel;
        internal Label PatientGuarantorBalanceValueLabel;
        internal Label PatientHomePhoneNameLabel;
        internal Label PatientHomePhoneValueLabel;
        internal Label PatientInsuranceNameLabel;
        internal Label PatientInsuranceValueLabel;
        internal Label PatientPhysicianNameLabel;
        internal Label PatientPhysicianValueLabel;
        internal Label PatientPrimaryStateZipNameLabel;
        internal Label PatientPrimaryStateZipValueLabel;
        internal Label PatientReferringProviderNameLabel;
        internal Label PatientReferringProviderValueLabel;
        internal Label PatientSexNameLabel;
        internal Label PatientSexValueLabel;
        /// <summary>
        /// The visibility of the case row labels follows a view-model flag bound in InitializeCase,
        /// separate from the phone collapse flag.
        /// </summary>
        internal Label CaseLabel;
        internal Label CaseValueLabel;
        internal Label ChangeCaseButtonLabel;

        /// <summary>
        /// The view is built synchronously here. Device.Idiom is read only during construction, so
        /// the phone or tablet arrangement stays fixed for the life of the instance.
        /// </summary>
        public PatientDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters because the grid field is only assigned inside the first call. Setting
        /// Content before that call would assign null.
        /// </summary>
        void InitializeComponent()
        {
            InitializePatientSummaryInfoInnerGrid();
            Content = PatientSummaryInfoInnerGrid;
        }
        /// <summary>
        /// Every label is created first, then the grid, then the labels are placed by idiom. All
        /// Initialize calls must run before any Children.Add below, because each label field is
        /// still null until its own method has assigned it.
        /// </summary>
        void InitializePatientSummaryInfoInnerGrid() {
            InitializeDateOfService();
            InitializePatientFullName();
            InitializePatientAddress1City();
            InitializePatientPrimaryStateZip();
            InitializePatientHomePhone();
            InitializePatientBirthday();
            InitializePatientAge();
            InitializePatientSex();
            InitializePatientInsurance();
            InitializePatientCopay();
            InitializePatientGuarantorBalance();
            InitializePatientReferringProvider();
            InitializePatientPhysician();
            InitializeFacility();
            InitializeAppointmentReason();
            InitializeCase();

            //ROW DEFINITION
            PatientSummaryInfoInnerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                //COLUMN DEFINITION
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                },
                BackgroundColor = Color.White,
                ColumnSpacing = Device.Idiom == TargetIdiom.Phone ? 8 : 10,
                RowSpacing = 1,
                Padding = 5,
            };
            // Seven Auto rows are declared first. Phones get an eighth row (index 7) for the
            // nested grid of billing and provider rows, while tablets get a fifth Auto column
            // (index 4) for the arrow labels instead. The two star columns split whatever width
            // the Auto columns leave at 70:30, so a leftover width of 300 gives 210 to column 1
            // and 90 to column 3.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                PatientSummaryInfoInnerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            else
            {
                PatientSummaryInfoInnerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            // Children of this layout appear left to right in the order they are added below, 5
            // units apart, so DOB, age and sex read as one line.
            PatientBirthdayValueAgeSexLayout = new StackLayout { 
                Spacing = 5, 
                Orientation = StackOrientation.Horizontal
            };
            PatientBirthdayValueAgeSexLayout.Children.Add(PatientBirthdayValueLabel);
            PatientBirthdayValueAgeSexLayout.Children.Add(PatientAgeNameLabel);
            PatientBirthdayValueAgeSexLayout.Children.Add(PatientAgeValueLabel);
            PatientBirthdayValueAgeSexLayout.Children.Add(PatientSexNameLabel);
            PatientBirthdayValueAgeSexLayout.Children.Add(PatientSexValueLabel);

            // Phone layout: in Children.Add(view, column, row) the column comes first. Row 0
            // receives no child here. Row 1 pairs service date with insurance, and row 2 pairs
            // patient name with copay; these two rows are never hidden.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                PatientSummaryInfoInnerGrid.Children.Add(DateOfServiceNameLabel, 0, 1);
                PatientSummaryInfoInnerGrid.Children.Add(DateOfServiceValueLabel, 1, 1);

                PatientSummaryInfoInnerGrid.Children.Add(PatientFullNameNameLabel, 0, 2);
                PatientSummaryInfoInnerGrid.Children.Add(PatientFullNameValueLabel, 1, 2);

                PatientSummaryInfoInnerGrid.Children.Add(PatientInsuranceNameLabel, 2, 1);
                PatientSummaryInfoInnerGrid.Children.Add(PatientInsuranceValueLabel, 3, 1);

                PatientSummaryInfoInnerGrid.Children.Add(PatientCopayNameLabel, 2, 2);
                PatientSummaryInfoInnerGrid.Children.Add(PatientCopayValueLabel, 3, 2);

                PatientSummaryInfoInnerGrid.Children.Add(PatientAddress1CityNameLabel, 0, 3);
                // From row 3 down, every caption and value binds IsVisible to the same collapse
                // flag. One property change therefore shows or hides the address, state/zip, phone
                // and DOB rows and the nested grid together.
                PatientAddress1CityNameLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));
                // The four-index overload reads left, right, top, bottom, with the right and
                // bottom ends excluded. Here the label covers columns 1 to 3 of row 3, so a long
                // address can use the width of the insurance and copay columns too.
                PatientSummaryInfoInnerGrid.Children.Add(PatientAddress1CityValueLabel, 1, 4, 3, 4);
                PatientAddress1CityValueLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));

                PatientSummaryInfoInnerGrid.Children.Add(PatientPrimaryStateZipNameLabel, 0, 4);
                PatientPrimaryStateZipNameLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));
                // As with the address, the value spans columns 1 to 3, here in row 4.
                PatientSummaryInfoInnerGrid.Children.Add(PatientPrimaryStateZipValueLabel, 1, 4, 4, 5);
                PatientPrimaryStateZipValueLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));

                PatientSummaryInfoInnerGrid.Children.Add(PatientHomePhoneNameLabel, 0, 5);
                PatientHomePhoneNameLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));
                // The phone value covers columns 1 to 3 of row 5.
                PatientSummaryInfoInnerGrid.Children.Add(PatientHomePhoneValueLabel, 1, 4, 5, 6);
                PatientHomePhoneValueLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));

                PatientSummaryInfoInnerGrid.Children.Add(PatientBirthdayNameLabel, 0, 6);
                PatientBirthdayNameLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));
                // The DOB, age and sex group covers columns 1 to 3 of row 6 and is hidden by the
                // collapse flag as a single unit.
                PatientSummaryInfoInnerGrid.Children.Add(PatientBirthdayValueAgeSexLayout, 1, 4, 6, 7);
                PatientBirthdayValueAgeSexLayout.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));

                // This nested two-column grid holds the rows that do not fit beside the phone
                // header. Its Auto caption column is as wide as its widest caption, and the star
                // column gives all remaining width to the values.
                var secondPageGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    //COLUMN DEFINITION
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnSpacing = 8,
                    RowSpacing = 1,
                };

                // Captions are right-aligned only in the phone branch, so each one sits against
                // its value across the narrow Auto column. The tablet branch keeps the labels'
                // default alignment.
                PatientGuarantorBalanceNameLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(PatientGuarantorBalanceNameLabel, 0, 0);
                secondPageGrid.Children.Add(PatientGuarantorBalanceValueLabel, 1, 0);

                PatientReferringProviderNameLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(PatientReferringProviderNameLabel, 0, 1);
                secondPageGrid.Children.Add(PatientReferringProviderValueLabel, 1, 1);

                PatientPhysicianNameLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(PatientPhysicianNameLabel, 0, 2);
                secondPageGrid.Children.Add(PatientPhysicianValueLabel, 1, 2);

                FacilityLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(FacilityLabel, 0, 3);
                secondPageGrid.Children.Add(FacilityValueLabel, 1, 3);

                AppointmentReasonNameLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(AppointmentReasonNameLabel, 0, 4);
                secondPageGrid.Children.Add(AppointmentReasonValueLabel, 1, 4);

                // No arrow label is placed anywhere in the phone branch. The tap recognizers built
                // in the Initialize methods therefore have no visible target on phones.
                CaseLabel.HorizontalTextAlignment = TextAlignment.End;
                secondPageGrid.Children.Add(CaseLabel, 0, 5);
                secondPageGrid.Children.Add(CaseValueLabel, 1, 5);

                // The nested grid covers all four columns of row 7, the row added only for phones.
                // Its one IsVisible binding hides all of its rows at once.
                PatientSummaryInfoInnerGrid.Children.Add(secondPageGrid, 0, 4, 7, 8);
                secondPageGrid.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsCollapseVisible));
            }
            else
            {
                // Tablet layout: columns 0 and 1 hold the patient pairs in rows 0 to 6, and
                // columns 2 and 3 hold the billing and provider pairs, so each of the seven rows
                // carries two pairs. Nothing here binds the collapse flag, so only the case row's
                // own bindings can hide anything on tablets.
                PatientSummaryInfoInnerGrid.Children.Add(DateOfServiceNameLabel, 0, 0);
                PatientSummaryInfoInnerGrid.Children.Add(DateOfServiceValueLabel, 1, 0);

                PatientSummaryInfoInnerGrid.Children.Add(PatientFullNameNameLabel, 0, 1);
                PatientSummaryInfoInnerGrid.Children.Add(PatientFullNameValueLabel, 1, 1);

                PatientSummaryInfoInnerGrid.Children.Add(PatientAddress1CityNameLabel, 0, 2);
                PatientSummaryInfoInnerGrid.Children.Add(PatientAddress1CityValueLabel, 1, 2);

                PatientSummaryInfoInnerGrid.Children.Add(PatientPrimaryStateZipNameLabel, 0, 3);
                PatientSummaryInfoInnerGrid.Children.Add(PatientPrimaryStateZipValueLabel, 1, 3);

                PatientSummaryInfoInnerGrid.Children.Add(PatientHomePhoneNameLabel, 0, 4);
                PatientSummaryInfoInnerGrid.Children.Add(PatientHomePhoneValueLabel, 1, 4);

                PatientSummaryInfoInnerGrid.Children.Add(PatientBirthdayNameLabel, 0, 5); 
                // On tablets the DOB, age and sex group takes a single cell, unlike on phones,
                // where it spans three columns.
                PatientSummaryInfoInnerGrid.Children.Add(PatientBirthdayValueAgeSexLayout, 1, 5);

                // On tablets the appointment reason fills the last row of the left half, while on
                // phones it lives in the nested grid.
                PatientSummaryInfoInnerGrid.Children.Add(AppointmentReasonNameLabel, 0, 6); 
                PatientSummaryInfoInnerGrid.Children.Add(AppointmentReasonValueLabel, 1, 6);

                //second column

                PatientSummaryInfoInnerGrid.Children.Add(PatientInsuranceNameLabel, 2, 0);
                PatientSummaryInfoInnerGrid.Children.Add(PatientInsuranceValueLabel, 3, 0);

                PatientSummaryInfoInnerGrid.Children.Add(PatientCopayNameLabel, 2, 1);
                PatientSummaryInfoInnerGrid.Children.Add(PatientCopayValueLabel, 3, 1);

                PatientSummaryInfoInnerGrid.Children.Add(PatientGuarantorBalanceNameLabel, 2, 2);
                PatientSummaryInfoInnerGrid.Children.Add(PatientGuarantorBalanceValueLabel, 3, 2);

                PatientSummaryInfoInnerGrid.Children.Add(PatientReferringProviderNameLabel, 2, 3);
                PatientSummaryInfoInnerGrid.Children.Add(PatientReferringProviderValueLabel, 3, 3);

                PatientSummaryInfoInnerGrid.Children.Add(PatientPhysicianNameLabel, 2, 4);
                PatientSummaryInfoInnerGrid.Children.Add(PatientPhysicianValueLabel, 3, 4);
                // Each arrow goes in the fifth column added for tablets, on the same row as the
                // value it changes.
                PatientSummaryInfoInnerGrid.Children.Add(ChangeProviderButtonLabel, 4, 4);

                PatientSummaryInfoInnerGrid.Children.Add(FacilityLabel, 2, 5);
                PatientSummaryInfoInnerGrid.Children.Add(FacilityValueLabel, 3, 5);
                PatientSummaryInfoInnerGrid.Children.Add(ChangeFacilityButtonLabel, 4, 5);

                PatientSummaryInfoInnerGrid.Children.Add(CaseLabel, 2, 6);
                PatientSummaryInfoInnerGrid.Children.Add(CaseValueLabel, 3, 6);
                PatientSummaryInfoInnerGrid.Children.Add(ChangeCaseButtonLabel, 4, 6);
            }
        }

        /// <summary>
        /// Phones get the shorter caption "SvcDate" to keep Auto column 0 narrow. Its width sets
        /// the start of every value column in the phone grid.
        /// </summary>
        void InitializeDateOfService()
        {
            DateOfServiceNameLabel = new Label
            {
                Text = Device.Idiom == TargetIdiom.Phone ? "SvcDate" : "Date of Service",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,
            };

            DateOfServiceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
            };
            // Because nameof keeps only the final identifier of each qualified name, the
            // interpolation produces the path Patient.StringDateOfServiceMil.
            DateOfServiceValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.StringDateOfServiceMil)}");
        }
        void InitializePatientFullName()
        {
            PatientFullNameNameLabel = new Label
            {
                Text = "Patient",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,
            };
            // Tail truncation keeps the value on one line ending in an ellipsis, so a long name
            // cannot raise the height of its Auto row.
            PatientFullNameValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PatientFullNameValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.FullName)}");
        }
        void InitializePatientAddress1City()
        {
            PatientAddress1CityNameLabel = new Label
            {
                Text = "Address",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,
            };
            PatientAddress1CityValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PatientAddress1CityValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Address1City)}");
        }
        void InitializePatientPrimaryStateZip()
        {
            PatientPrimaryStateZipNameLabel = new Label
            {
                Text = "",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            // Unlike the address value, this label sets no LineBreakMode, so it keeps the default
            // word wrap and can make its Auto row taller.
            PatientPrimaryStateZipValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            PatientPrimaryStateZipValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.PrimaryStateZip)}");
        }
        void InitializePatientHomePhone()
        {
            PatientHomePhoneNameLabel = new Label
            {
                Text = "Phone",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black

            };
            // The phone number is shown as whatever Patient.HomePhone returns, with no formatting
            // added here.
            PatientHomePhoneValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
            };
            PatientHomePhoneValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.HomePhone)}");
        }
        void InitializePatientBirthday()
        {
            PatientBirthdayNameLabel = new Label
            {
                Text = "DOB",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,
            };
            PatientBirthdayValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
            };
            // No StringFormat is given, so the label shows the string conversion of
            // Patient.Birthday as is.
            PatientBirthdayValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Birthday)}");
        }
        void InitializePatientAge()
        {
            PatientAgeNameLabel = new Label
            {
                Text = "Age",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientAgeValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
            };
            // The age appears inside the horizontal DOB group, directly after the "Age" caption
            // created above.
            PatientAgeValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Age)}");
        }
        void InitializePatientSex()
        {
            PatientSexNameLabel = new Label
            {
                Text = "Sex",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientSexValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
            };
            // The sex value is the last child of the DOB group, so a long value grows that row
            // horizontally.
            PatientSexValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Sex)}");
        }
        void InitializePatientInsurance()
        {
            PatientInsuranceNameLabel = new Label
            {
                Text = "Insurance",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,

            };
            // Truncation matters here because, on tablets, this value sits in the narrower star
            // column, which gets 30 parts of the leftover width.
            PatientInsuranceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PatientInsuranceValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Insurance)}");

        }
        void InitializePatientCopay()
        {
            PatientCopayNameLabel = new Label
            {
                Text = "Copay",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black,
            };
            PatientCopayValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // Copay shares column 3 with insurance, so it is truncated the same way.
            PatientCopayValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.Copay)}");
        }
        void InitializePatientGuarantorBalance()
        {
            PatientGuarantorBalanceNameLabel = new Label
            {
                Text = "Guarantor Balance",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            // On phones this value fills the star column of the nested grid. On tablets it sits in
            // the narrow right-hand value column.
            PatientGuarantorBalanceValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            PatientGuarantorBalanceValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.GuarantorBalance)}");
        }
        void InitializePatientReferringProvider()
        {
            PatientReferringProviderNameLabel = new Label
            {
                Text = "Referring Provider",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientReferringProviderValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // The path resolves to Patient.ReferringProvider, under the patient object like the
            // fields above.
            PatientReferringProviderValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.ReferringProvider)}");
        }
        void InitializePatientPhysician()
        {
            PatientPhysicianNameLabel = new Label
            {
                Text = "Provider",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            PatientPhysicianValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // Unlike the patient fields, this binds ProviderName directly on the context rather
            // than under Patient. It updates from change notifications for that property, not from
            // changes to the patient object.
            PatientPhysicianValueLabel.SetBinding(Label.TextProperty, nameof(ViewModel.PatientDetails.ProviderName));
            // A bold Large label with padded arrow text stands in for a button. The surrounding
            // spaces widen the area that takes a tap.
            ChangeProviderButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            // The Command binds by the relative path SelectProviderCommand. A gesture recognizer
            // takes the binding context of the view it is attached to, so the path resolves
            // against the same object as the labels. No CommandParameter is set, so the command
            // runs with a null parameter.
            var providerTapGestureRecognizer = new TapGestureRecognizer();
            providerTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ViewModel.PatientDetails.SelectProviderCommand));
            ChangeProviderButtonLabel.GestureRecognizers.Add(providerTapGestureRecognizer);
        }
        void InitializeFacility()
        {
            FacilityLabel = new Label
            {
                Text = "Facility",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            FacilityValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // Like the provider name, LongFacilityName is read from the context itself rather than
            // from Patient.
            FacilityValueLabel.SetBinding(Label.TextProperty, nameof(ViewModel.PatientDetails.LongFacilityName));
            ChangeFacilityButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            // This follows the same pattern as the provider arrow: a tap runs
            // SelectFacilityCommand from the label's binding context with no parameter.
            var facilityTapGestureRecognizer = new TapGestureRecognizer();
            facilityTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ViewModel.PatientDetails.SelectFacilityCommand));
            ChangeFacilityButtonLabel.GestureRecognizers.Add(facilityTapGestureRecognizer);
        }
        void InitializeAppointmentReason()
        {
            AppointmentReasonNameLabel = new Label
            {
                Text = "Appt Reason",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            // No truncation is set, so a long reason wraps and makes its Auto row taller. On
            // phones that row is inside the nested grid.
            AppointmentReasonValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black
            };
            AppointmentReasonValueLabel.SetBinding(Label.TextProperty, $"{nameof(ViewModel.PatientDetails.Patient)}.{nameof(ViewModel.PatientDetails.Patient.AppointmentReason)}");
        }

        /// <summary>
        /// The case caption, value and arrow all bind IsVisible to one flag, so the case row
        /// appears or disappears as a whole. On phones the nested grid's collapse binding must also
        /// be true for the row to show.
        /// </summary>
        void InitializeCase()
        {
            CaseLabel = new Label
            {
                Text = "Case",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.None),
                TextColor = Color.Black
            };
            CaseLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsOnMedisoft));
            CaseValueLabel = new Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
            };
            // CaseName, like ProviderName and LongFacilityName, is read from the context rather
            // than from Patient.
            CaseValueLabel.SetBinding(Label.TextProperty, nameof(ViewModel.PatientDetails.CaseName));
            CaseValueLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsOnMedisoft));
            ChangeCaseButtonLabel = new Label
            {
                Text = "  ▶  ",
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };
            var caseTapGestureRecognizer = new TapGestureRecognizer();
            // A tap runs SelectCaseCommand from the same binding context, with no parameter.
            caseTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ViewModel.PatientDetails.SelectCaseCommand));
            ChangeCaseButtonLabel.GestureRecognizers.Add(caseTapGestureRecognizer);
            // This arrow is only placed in the tablet grid, so its visibility binding matters
            // there and nowhere else.
            ChangeCaseButtonLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.PatientDetails.IsOnMedisoft));
        }
    }
}
