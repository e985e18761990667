/*
 * Builds the phone-sized detail panel for one selected appointment entirely in code: a framed
 * header with the patient name and two appointment lines, a scrolling two-column grid of labelled
 * fields, and two overlays. The constructor creates a SelectedAppointmentViewModel from the page
 * view model and sets it as BindingContext first. It then binds every label, button and list to
 * that view model's properties by name, so all shown values and all visibility come from it at run
 * time. Several grid rows hold two alternative sets of views in the same cells, and boolean flags
 * on the view model decide which set is visible. A RelativeLayout stacks the main frame, a
 * guarantor list dialog and a loading view, in that order, each covering the whole control.
 */
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using ELLERA.Common.Pages;
using ELLERA.Common.ViewModels;
using ELLERA.Common.ValueConverters;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// All wiring happens in the constructor; after it returns, the view changes only through its
    /// data bindings and the commands it binds to. Inside this class an unqualified Color means the
    /// helper type from the using alias, so Xamarin's own colors are always written as
    /// Xamarin.Forms.Color.
    /// </summary>
    class SelectedAppointmentPhoneView : ContentView
    {
        /// <summary>
        /// Public so code that holds this view can reach the header grid. It is assigned in the
        /// constructor and then placed as the top row of the framed content.
        /// </summary>
        public Xamarin.Forms.Grid headerGrid;

        /// <summary>
        /// Yields null if BindingContext is ever replaced by something that is not a
        /// SelectedAppointmentViewModel. Inside nameof(...) it is never evaluated, so each binding
        /// path below is a property-name string fixed at compile time: renaming a view model
        /// property carries through, and removing one stops the build.
        /// </summary>
        SelectedAppointmentViewModel ViewModel => BindingContext as SelectedAppointmentViewModel;

        /// <summary>
        /// pageModel goes straight into the new view model; this view keeps no reference of its own
        /// to it.
        /// </summary>
        public SelectedAppointmentPhoneView(HomePageViewModel pageModel)
        {
            // Must come before the toolbar is built, because the toolbar constructor receives
            // ViewModel, which reads BindingContext and would be null before this assignment.
            // Every child created below picks this context up by inheritance once the tree is
            // attached through Content.
            BindingContext = new SelectedAppointmentViewModel(pageModel);

            // ToFormsColor turns the helper color into a Xamarin color; the same conversion is
            // used for every themed color in this view.
            BackgroundColor = Color.SelectedAppointmentBackground.ToFormsColor();

            // Root container. Children added later are drawn above earlier ones, so adding the
            // main frame, then the guarantor dialog, then the wait view sets their stacking order.
            var rl = new RelativeLayout();

            // ***************** Main layout *****************
            var mainFrame = new Frame
            {
                BorderColor = Xamarin.Forms.Color.Black,
                BackgroundColor = Xamarin.Forms.Color.White,
                HasShadow = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = 5,
            };

            // The middle Auto column takes the width its content needs, and whatever is left after
            // it and the two 5-unit gaps is split 1.75 to 1.5 between the name and time columns.
            // For example, with 325 units left, the name column gets 325 × 1.75 / 3.25 = 175 and
            // the time column 325 × 1.5 / 3.25 = 150.
            headerGrid = new Xamarin.Forms.Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.75, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 5,
                RowSpacing = 1,
                Padding = 5,
            };

            // The three boolean arguments pass straight to LRCToolbarView; their meaning lives in
            // that type. Each header label below is registered with it at a left, center or right
            // position.
            var toolBar = new LRCToolbarView<SelectedAppointmentViewModel>(ViewModel, true, false, true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.LightBackground.ToFormsColor()
            };

            // Tail truncation keeps a long patient name on one line, cut with an ellipsis inside
            // its column, instead of wrapping and making the header row taller.
            var patientNameTitle = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Blue.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            patientNameTitle.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PatientName));
            // The same label is also placed into headerGrid further down.
            toolBar.AddToobarView(patientNameTitle, LRCPosition.Left);

            // This label sets no truncation and sits in the Auto column, so the header's middle
            // column is measured from its text width.
            var dayTitle = new Xamarin.Forms.Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Blue.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // ApptDetail supplies the centre header text.
            dayTitle.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptDetail));
            toolBar.AddToobarView(dayTitle, LRCPosition.Center);

            // Right-hand header text is end-aligned and truncated at its tail, so it hugs the
            // right edge and stays on one line.
            var timeAndCountTitle = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.Blue.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            // ApptDetail2 supplies the right header text.
            timeAndCountTitle.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptDetail2));
            toolBar.AddToobarView(timeAndCountTitle, LRCPosition.Right);

            // Puts the three header labels into row 0 of headerGrid at columns 0, 1 and 2,
            // matching the left, centre and right positions given to the toolbar.
            headerGrid.Children.Add(patientNameTitle, 0, 0);
            headerGrid.Children.Add(dayTitle, 1, 0);
            headerGrid.Children.Add(timeAndCountTitle, 2, 0);


            // ***************** Body Layout ***********************
            var bodyGrid = new Xamarin.Forms.Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 5,
                RowSpacing = 1,
                Padding = 5,
            };

            //Appt Reason
            var labelApptReasonKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Appointment Reason:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Every body row follows one pattern: a grey, end-aligned key label in column 0, whose
            // Auto width is set by the widest visible key, and a bold value label in column 1,
            // which takes the remaining star width and is bound to one view model property.
            var labelApptReasonField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            // ApptReason fills the first row; no converter, so the property's string is shown as
            // is.
            labelApptReasonField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptReason));

            // Rows 0 to 9 carry no IsVisible binding on their key or value, so they show in every
            // host state; flag-driven switching starts at row 10.
            bodyGrid.Children.Add(labelApptReasonKeyField, 0, 0);
            bodyGrid.Children.Add(labelApptReasonField, 1, 0);


            //Appt Status
            var labelApptStatusKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Appointment Status:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Same value-label style as the row above: bold, tail-truncated, start-aligned.
            var labelApptStatusField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            // ApptStatus is bound as plain text.
            labelApptStatusField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptStatus));

            bodyGrid.Children.Add(labelApptStatusKeyField, 0, 1);
            // Row 1, directly under the reason.
            bodyGrid.Children.Add(labelApptStatusField, 1, 1);

            // ResourceName
            var labelResourceKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Resource:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Resource value label, same style as the others.
            var labelResourceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            // ResourceName feeds the Resource row.
            labelResourceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ResourceName));

            // Row 2 of the body grid.
            bodyGrid.Children.Add(labelResourceKeyField, 0, 2);
            bodyGrid.Children.Add(labelResourceField, 1, 2);

            // Provider
            var labelProviderKeyField = new Xamarin.Forms.Label
            {
                Text = "Provider:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // The Provider key above sets no truncation, so it keeps Label's default line breaking
            // while this value truncates at its tail.
            var labelProviderField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // ProviderName feeds the Provider row.
            labelProviderField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ProviderName));

            bodyGrid.Children.Add(labelProviderKeyField, 0, 3);
            // Row 3 of the body grid.
            bodyGrid.Children.Add(labelProviderField, 1, 3);

            // ReferringProvider
            var labelReferringProviderKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Referring Provider:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Referring provider value label, same style as the rows above.
            var labelReferringProviderField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // ReferringProviderName feeds this row.
            labelReferringProviderField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ReferringProviderName));

            // Row 4 of the body grid.
            bodyGrid.Children.Add(labelReferringProviderKeyField, 0, 4);
            bodyGrid.Children.Add(labelReferringProviderField, 1, 4);

            //DOB
            var labelDobKeyField = new Xamarin.Forms.Label
            {
                XAlign = TextAlignment.End,
                Text = "DOB:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // With no HorizontalOptions, this label fills column 1, and the start text alignment
            // keeps the date at the left of that space.
            var labelDobField = new Xamarin.Forms.Label
            {
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // DOB is shown as whatever string the view model gives; no formatting happens here.
            labelDobField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.DOB));

            // Row 5 of the body grid.
            bodyGrid.Children.Add(labelDobKeyField, 0, 5);
            bodyGrid.Children.Add(labelDobField, 1, 5);

            //Address
            var labelAddressKey = new Xamarin.Forms.Label
            {
                Text = "Address:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Holds up to four address lines stacked in the single value cell of row 6; because
            // that row is Auto height, it grows or shrinks with the number of visible lines.
            var addressStackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };
            var labelAddressField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // Address1 is the first line and has no visibility binding, so it always keeps its
            // place in the stack.
            labelAddressField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Address1));

            var labelAddress2Field = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            labelAddress2Field.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Address2));
            // Address2 drives both the text and the visibility of the second line through
            // EmptyStringToBooleanConverter, so the line can drop out of the stack instead of
            // leaving a blank gap.
            labelAddress2Field.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, nameof(ViewModel.Address2), converter: new EmptyStringToBooleanConverter());

            var cityStateField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // CityState has no visibility binding, so its line is always part of the stack.
            cityStateField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.CityState));

            var zipCodeField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            zipCodeField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Zip));
            // Zip uses the same converter pattern as Address2, so the postcode line can be hidden
            // independently of the others.
            zipCodeField.SetBinding(Xamarin.Forms.Label.IsVisibleProperty, nameof(ViewModel.Zip), converter: new EmptyStringToBooleanConverter());

            addressStackLayout.Children.Add(labelAddressField);
            addressStackLayout.Children.Add(labelAddress2Field);
            addressStackLayout.Children.Add(cityStateField);
            addressStackLayout.Children.Add(zipCodeField);

            bodyGrid.Children.Add(labelAddressKey, 0, 6);
            // The key sits in column 0 and the whole stack in column 1 of row 6.
            bodyGrid.Children.Add(addressStackLayout, 1, 6);

            //Home Phone
            var labelHomeKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Home Phone:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelHomeField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // The Home Phone row is bound to the Phone property.
            labelHomeField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Phone));

            bodyGrid.Children.Add(labelHomeKeyField, 0, 7);
            // Row 7 of the body grid.
            bodyGrid.Children.Add(labelHomeField, 1, 7);

            //Mobile
            var labelMobileKeyField = new Xamarin.Forms.Label
            {
                Text = "Mobile:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelMobileField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // The Mobile row is bound to the Cell property.
            labelMobileField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Cell));

            bodyGrid.Children.Add(labelMobileKeyField, 0, 8);
            // Row 8 of the body grid.
            bodyGrid.Children.Add(labelMobileField, 1, 8);

            //Gender
            var labelGenderKeyField = new Xamarin.Forms.Label
            {
                Text = "Gender:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelGenderField = new Xamarin.Forms.Label
            {
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // Gender is shown as the bound string without conversion.
            labelGenderField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Gender));

            bodyGrid.Children.Add(labelGenderKeyField, 0, 9);
            // Row 9, the last row that is visible for every host state.
            bodyGrid.Children.Add(labelGenderField, 1, 9);

            //Case No
            var caseNoKeyField = new Xamarin.Forms.Label
            {
                Text = "Case Number:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var caseNoField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // CaseNo feeds the case number value.
            caseNoField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.CaseNo));

            // Row 10 is shared: this Case Number pair and the Insurance pair added later into the
            // same two cells both live here. Their IsVisible bindings use different view model
            // flags, so those flags alone decide which text shows in the row.
            bodyGrid.Children.Add(caseNoKeyField, 0, 10);
            bodyGrid.Children.Add(caseNoField, 1, 10);
            // Key and value follow the same flag so they appear and disappear together; when every
            // view in an Auto row is hidden, that row takes no height.
            caseNoKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoft24Plus));
            caseNoField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoft24Plus));


            //Case Desc
            var caseDescKeyField = new Xamarin.Forms.Label
            {
                Text = "Case Description:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var caseDescField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // CaseDesc feeds the case description value.
            caseDescField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.CaseDesc));

            // Row 11 is shared with the Copay pair added later, which follows IsNotHostOn2024
            // instead of IsOnMedisoft24Plus.
            bodyGrid.Children.Add(caseDescKeyField, 0, 11);
            bodyGrid.Children.Add(caseDescField, 1, 11);
            caseDescKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoft24Plus));
            caseDescField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoft24Plus));

            //Primary Insurance
            var primaryInsuranceKeyField = new Xamarin.Forms.Label
            {
                Text = "Primary Insurance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var primaryInsuranceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // PrimaryInsurance is also bound by the Insurance pair in row 10, so the same value
            // shows in whichever of the two rows is visible.
            primaryInsuranceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PrimaryInsurance));

            // Row 12 is shared with the second guarantor-balance set added later; from here to the
            // notes, the first set follows IsHostOn2024.
            bodyGrid.Children.Add(primaryInsuranceKeyField, 0, 12);
            bodyGrid.Children.Add(primaryInsuranceField, 1, 12);
            primaryInsuranceKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            primaryInsuranceField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Primary Policy
            var primaryPolicyKeyField = new Xamarin.Forms.Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };
            // The key text itself comes from PolicyLabel; the primary, secondary and tertiary
            // policy keys all bind to it, so one change relabels all three rows.
            primaryPolicyKeyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PolicyLabel));

            var primaryPolicyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // PrimaryPolicyNo feeds the primary policy value.
            primaryPolicyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PrimaryPolicyNo));

            // Row 13 is shared with the second Notes pair, which shows under IsNotHostOn2024.
            bodyGrid.Children.Add(primaryPolicyKeyField, 0, 13);
            bodyGrid.Children.Add(primaryPolicyField, 1, 13);
            primaryPolicyKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            primaryPolicyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Secondary Insurance
            var secondaryInsuranceKeyField = new Xamarin.Forms.Label
            {
                Text = "Secondary Insurance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var secondaryInsuranceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // SecondaryInsurance feeds this row; rows 14 to 19 are used only by the IsHostOn2024
            // set.
            secondaryInsuranceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.SecondaryInsurance));

            bodyGrid.Children.Add(secondaryInsuranceKeyField, 0, 14);
            // Row 14 of the body grid.
            bodyGrid.Children.Add(secondaryInsuranceField, 1, 14);
            secondaryInsuranceKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            secondaryInsuranceField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Secondary Policy
            var secondaryPolicyKeyField = new Xamarin.Forms.Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };
            secondaryPolicyKeyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PolicyLabel));

            var secondaryPolicyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // SecondaryPolicyNo feeds the secondary policy value, under the shared PolicyLabel
            // key.
            secondaryPolicyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.SecondaryPolicyNo));

            bodyGrid.Children.Add(secondaryPolicyKeyField, 0, 15);
            // Row 15 of the body grid.
            bodyGrid.Children.Add(secondaryPolicyField, 1, 15);
            secondaryPolicyKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            secondaryPolicyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Tertiary Insurance
            var tertiaryInsuranceKeyField = new Xamarin.Forms.Label
            {
                Text = "Tertiary Insurance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var tertiaryInsuranceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // TertiaryInsurance feeds this row.
            tertiaryInsuranceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.TertiaryInsurance));

            bodyGrid.Children.Add(tertiaryInsuranceKeyField, 0, 16);
            // Row 16 of the body grid.
            bodyGrid.Children.Add(tertiaryInsuranceField, 1, 16);
            tertiaryInsuranceKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            tertiaryInsuranceField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Tertiay Policy
            var tertiaryPolicyKeyField = new Xamarin.Forms.Label
            {
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };
            tertiaryPolicyKeyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PolicyLabel));

            var tertiaryPolicyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // TertiaryPolicyNo feeds the tertiary policy value, again under the shared PolicyLabel
            // key.
            tertiaryPolicyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.TertiaryPolicyNo));

            bodyGrid.Children.Add(tertiaryPolicyKeyField, 0, 17);
            // Row 17 of the body grid.
            bodyGrid.Children.Add(tertiaryPolicyField, 1, 17);
            tertiaryPolicyKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            tertiaryPolicyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Copay
            var copayPolicyKeyField = new Xamarin.Forms.Label
            {
                Text = "Copay:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var copayPolicyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // CoPay is bound here and by the Copay pair in row 11, so the same amount appears in
            // whichever copay row the flags show.
            copayPolicyField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.CoPay));

            bodyGrid.Children.Add(copayPolicyKeyField, 0, 18);
            // Row 18 of the body grid.
            bodyGrid.Children.Add(copayPolicyField, 1, 18);
            copayPolicyKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            copayPolicyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Balance
            var labelBalanceKeyField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Guarantor Balance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelBalanceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // The plain-text balance; the button below shows the same Balance string but can be
            // tapped.
            labelBalanceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Balance));

            //Balance Access Button
            var balanceAccessButton = new Button
            {
                HeightRequest = 35,
                Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None),
            };

            // Only on iOS does the button get a one-unit border; on other platforms BorderWidth
            // keeps its default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                balanceAccessButton.BorderWidth = 1;
            }

            // Text and command both come from the view model: the button shows Balance and a tap
            // runs GuarantorDetailsSelectionCommand.
            balanceAccessButton.SetBinding(Button.TextProperty, nameof(ViewModel.Balance));
            balanceAccessButton.SetBinding(Button.CommandProperty, nameof(ViewModel.GuarantorDetailsSelectionCommand));

            // The plain label and the button share cell (1,19), so the flags choose between them:
            // IsOn24PlusNotMedisoft shows the read-only text and IsOnMedisoft24Plus shows the
            // tappable button. The key in column 0 follows the wider IsHostOn2024 flag.
            bodyGrid.Children.Add(labelBalanceKeyField, 0, 19);
            bodyGrid.Children.Add(labelBalanceField, 1, 19);
            bodyGrid.Children.Add(balanceAccessButton, 1, 19);
            labelBalanceKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            labelBalanceField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOn24PlusNotMedisoft));
            balanceAccessButton.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoft24Plus));

            //Notes.
            var notesKeyLayout = new StackLayout()
            { 
                Orientation  = StackOrientation.Vertical
            };
            // Notes key, the top item in the notes stack of the key column.
            var notesKeyField = new Xamarin.Forms.Label
            {
                Text = "Notes:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };
            // Despite its text, the button is wired to the save command below; its enabled state
            // and command both come from the view model.
            var notesKeyButton = new Xamarin.Forms.Button
            {
                Text = "Edit Note",
                HeightRequest = 35,
                Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None),
            };
            // IsNotesSaveEnabled drives whether the button can be pressed.
            notesKeyButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ViewModel.IsNotesSaveEnabled));
            notesKeyButton.SetBinding(Button.CommandProperty, nameof(ViewModel.NotesSaveCommand));
            // Same iOS-only one-unit border as the balance buttons.
            if (Device.RuntimePlatform == Device.iOS)
            {
                notesKeyButton.BorderWidth = 1;
            }

            // Red message under the button. Word wrap within a 100-unit width lets long messages
            // run over several lines inside the key column instead of stretching that Auto column;
            // this label has no visibility binding of its own.
            var unableToSaveReason = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.RedInformation.ToFormsColor(),
                WidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // UnableToSaveReason supplies the message text.
            unableToSaveReason.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.UnableToSaveReason));

            // Stacks key, button and message top to bottom in the single key cell of row 20.
            notesKeyLayout.Children.Add(notesKeyField);
            notesKeyLayout.Children.Add(notesKeyButton);
            notesKeyLayout.Children.Add(unableToSaveReason);

            // Word wrap lets the note run over several lines, and the Auto row 20 grows with the
            // note's length.
            var noteText = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            // ApptNotes is also bound by the second Notes pair in row 13, so the same note shows
            // in whichever notes row is visible.
            noteText.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptNotes));

            bodyGrid.Children.Add(notesKeyLayout, 0, 20);
            // The stack goes in column 0 and the note text in column 1 of row 20.
            bodyGrid.Children.Add(noteText, 1, 20);
            // Key, button and note follow IsHostOn2024; the stack holding them and the red message
            // are not bound to that flag.
            notesKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            notesKeyButton.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));
            noteText.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //Diagnosis.
            var diagnosisKey = new Xamarin.Forms.Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "Diagnosis:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
            };

            // Diagnosis key in row 21; unlike the other keys it is start-aligned, and the list
            // itself takes the full-width row under it.
            bodyGrid.Children.Add(diagnosisKey, 0, 21);
            // Shown only under IsHostOn2024, like the list it heads.
            diagnosisKey.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            // The ItemTemplate factory builds a fresh grid of bound labels for each cell the list
            // creates, and each label binds to a DiagnosisCode property by name.
            var diagnosisList = new MultiSelectListView
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                RowHeight = 20,
                MinimumWidthRequest = 40,
                ItemTemplate = new DataTemplate(() =>
                {
                    // One 20-unit row, matching the list's RowHeight of 20, and columns of 18, 75,
                    // star and 1 unit. With the 440-unit list width and three 8-unit gaps on a
                    // phone, the star column gets about 440 − 94 − 24 = 322 units for the
                    // description.
                    Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                    {
                        new RowDefinition { Height = 20 },
                    },
                        ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 18 },
                        new ColumnDefinition { Width =  75},
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) },
                    },
                        ColumnSpacing = Device.Idiom == TargetIdiom.Phone ? 8 : 10,
                        RowSpacing = 1,
                        Padding = 0,
                    };

                    // Right-aligned without wrapping in the 18-unit first column. The font is
                    // Medium on Android and Micro elsewhere, the same rule the other text labels
                    // in the row use.
                    Xamarin.Forms.Label testCodeField = new Xamarin.Forms.Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        LineBreakMode = LineBreakMode.NoWrap,
                        HorizontalTextAlignment = TextAlignment.End,
                        Font = Font.SystemFontOfSize(Device.OS == TargetPlatform.Android ? NamedSize.Medium : NamedSize.Micro, FontAttributes.Bold),
                    };
                    // Binds to DiagnosisCode.Number.
                    testCodeField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ELLERA.Common.Models.DiagnosisCode.Number));
                    grid.Children.Add(testCodeField, 0, 0);

                    // Second column, 75 units wide, start-aligned without wrapping.
                    Xamarin.Forms.Label patientNameField = new Xamarin.Forms.Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.NoWrap,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Font = Font.SystemFontOfSize(Device.OS == TargetPlatform.Android ? NamedSize.Medium : NamedSize.Micro, FontAttributes.Bold),
                    };
                    // Binds to DiagnosisCode.Code despite the variable name.
                    patientNameField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ELLERA.Common.Models.DiagnosisCode.Code));
                    grid.Children.Add(patientNameField, 1, 0);

                    // The description takes the star column and truncates at its tail, so each
                    // item stays on its single 20-unit row.
                    var descriptionField = new Xamarin.Forms.Label
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Font = Font.SystemFontOfSize(Device.OS == TargetPlatform.Android ? NamedSize.Medium : NamedSize.Micro, FontAttributes.Bold),
                    };
                    // Binds to DiagnosisCode.Description.
                    descriptionField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ELLERA.Common.Models.DiagnosisCode.Description));
                    grid.Children.Add(descriptionField, 2, 0);

                    // Large blue status text, given a requested width of 20.
                    var selectedStatus = new Xamarin.Forms.Label
                    {
                        WidthRequest = 20,
                        TextColor = Xamarin.Forms.Color.Blue,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label)),
                        VerticalOptions = LayoutOptions.Center
                    };
                    selectedStatus.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ELLERA.Common.Models.DiagnosisCode.IsSelectedStatus));
                    // Added to column 2, the same cell as the description, so the two overlap
                    // rather than taking separate columns.
                    grid.Children.Add(selectedStatus, 2, 0);

                    // Each item's grid is wrapped in a ViewCell so the list can host it.
                    return new ViewCell
                    {
                        View = grid
                    };
                })
            };

            // DiagnosesList supplies the items; each is expected to expose Number, Code,
            // Description and IsSelectedStatus, the names the template binds to.
            diagnosisList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ViewModel.DiagnosesList));
            // Disabled, so the list only displays the codes and takes no taps or selection changes
            // here.
            diagnosisList.IsEnabled = false;
            // A fixed 250-unit height shows about 250 / 20 = 12.5 rows at once; longer lists need
            // scrolling inside the list.
            diagnosisList.HeightRequest =  250;
            diagnosisList.WidthRequest = 440;

            // This overload takes left, right, top and bottom edges: columns 0 up to 2 and row 22
            // up to 23, so the list spans both columns of row 22 only.
            bodyGrid.Children.Add(diagnosisList, 0, 2, 22, 23);
            // Hidden along with its key whenever IsHostOn2024 is false.
            diagnosisList.SetBinding(IsVisibleProperty, nameof(ViewModel.IsHostOn2024));

            //2023 insurance
            var labelInsuranceKeyField = new Xamarin.Forms.Label
            {
                Text = "Insurance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // The second field set, shown under IsNotHostOn2024, starts here and reuses cells in
            // rows 10 to 13.
            var labelInsuranceField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
            };
            // PrimaryInsurance, the same value the Primary Insurance row shows under the other
            // flag.
            labelInsuranceField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.PrimaryInsurance));

            // Placed in row 10, the cells the Case Number pair also occupies.
            bodyGrid.Children.Add(labelInsuranceKeyField, 0, 10);
            bodyGrid.Children.Add(labelInsuranceField, 1, 10);
            // Both key and value follow IsNotHostOn2024.
            labelInsuranceKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));
            labelInsuranceField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));


            // Copay key for the second set.
            var labelCopayKeyField = new Xamarin.Forms.Label
            {
                Text = "Copay:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelCopayField = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // CoPay, the same value as the Copay row in row 18.
            labelCopayField.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.CoPay));

            // Placed in row 11, the cells the Case Description pair also occupies.
            bodyGrid.Children.Add(labelCopayKeyField, 0, 11);
            bodyGrid.Children.Add(labelCopayField, 1, 11);
            labelCopayKeyField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));
            labelCopayField.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));

            // Second guarantor-balance key; it mirrors the row 19 set but for the other host
            // state.
            var labelBalanceKeyField2 = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Guarantor Balance:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            var labelBalanceField2 = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                XAlign = TextAlignment.Start,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
            };
            // Balance as plain text for this set.
            labelBalanceField2.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.Balance));

            //Balance Access Button
            var balanceAccessButton2 = new Button
            {
                HeightRequest = 35,
                Font = Font.SystemFontOfSize(NamedSize.Small, FontAttributes.None),
            };

            // iOS-only border, as on the other buttons.
            if (Device.RuntimePlatform == Device.iOS)
            {
                balanceAccessButton2.BorderWidth = 1;
            }

            // Same Balance text as the plain label beside it.
            balanceAccessButton2.SetBinding(Button.TextProperty, nameof(ViewModel.Balance));
            // Runs GuarantorDetailsSelection1Command, not the command the row 19 button uses.
            balanceAccessButton2.SetBinding(Button.CommandProperty, nameof(ViewModel.GuarantorDetailsSelection1Command));

            // Label and button share cell (1,12), and the row also holds the Primary Insurance
            // pair from the first set.
            bodyGrid.Children.Add(labelBalanceKeyField2, 0, 12);
            bodyGrid.Children.Add(labelBalanceField2, 1, 12);
            bodyGrid.Children.Add(balanceAccessButton2, 1, 12);
            // The key follows IsNotHostOn2024, while IsOnPre24NotMedisoft and IsOnMedisoftPre24
            // choose between the read-only text and the tappable button.
            labelBalanceKeyField2.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));
            labelBalanceField2.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnPre24NotMedisoft));
            balanceAccessButton2.SetBinding(IsVisibleProperty, nameof(ViewModel.IsOnMedisoftPre24));

            // Second Notes key, a plain label without the edit button or the save message.
            var labelNotesKeyField2 = new Xamarin.Forms.Label
            {
                Text = "Notes:",
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize),
                TextColor = Color.GreyTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.End,
            };

            // Wraps across lines, so row 13 grows with the note.
            var labelNotesField2 = new Xamarin.Forms.Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Font = Font.SystemFontOfSize(HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Color.PrimaryTextColor.ToFormsColor(),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            // ApptNotes, shared with the notes row 20.
            labelNotesField2.SetBinding(Xamarin.Forms.Label.TextProperty, nameof(ViewModel.ApptNotes));

            // Placed in row 13, the cells the Primary Policy pair also occupies.
            bodyGrid.Children.Add(labelNotesKeyField2, 0, 13);
            bodyGrid.Children.Add(labelNotesField2, 1, 13);
            // Both follow IsNotHostOn2024.
            labelNotesKeyField2.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));
            labelNotesField2.SetBinding(IsVisibleProperty, nameof(ViewModel.IsNotHostOn2024));

            // Only the body grid scrolls; the header stays fixed above it. Clipping keeps scrolled
            // content from being drawn outside the scroll area.
            var scrollView = new ScrollView()
            {
                Content = bodyGrid,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            // Two rows: an Auto row sized to the header, and a star row that gives the scroll view
            // all remaining height.
            var patientStateGrid = new Xamarin.Forms.Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                BackgroundColor = Color.LightBackground.ToFormsColor(),
                ColumnSpacing = 10,
                RowSpacing = 1,
                Padding = 1,
            };

            // Header in row 0, scrolling body in row 1.
            patientStateGrid.Children.Add(headerGrid, 0, 0);
            patientStateGrid.Children.Add(scrollView, 0, 1);

            // The frame draws a black border with a shadow around the header and body.
            mainFrame.Content = patientStateGrid;
            // Pins the frame at the layout's origin with the parent's full width and height, so it
            // fills the whole control.
            rl.Children.Add(mainFrame
                    , Constraint.Constant(0)
                    , Constraint.Constant(0)
                    , Constraint.RelativeToParent((parent) => { return parent.Width; })
                    , Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // ***************** Guarantor Layout *********************
            var guarantorLayoutView = new DialogGuarantorListView("GuarantorListDialogViewModel")
            {
                IsClippedToBounds=true,
            };

            // This overload takes a bounds expression returning rl.Bounds, so the dialog is laid
            // out over the root layout's full rectangle and, being added after the frame, draws
            // above it.
            rl.Children.Add(guarantorLayoutView,
                            () => rl.Bounds);

            // ***************** Holding page. ***********************
            var waitForDates = new PleaseWaitView(BindingContext as BaseViewModel, "Loading Data");
            // Added last so it draws above both the frame and the dialog while covering the whole
            // control; it gets the same view model cast to BaseViewModel.
            rl.Children.Add(waitForDates, 
                            Constraint.Constant(0), 
                            Constraint.Constant(0), 
                            Constraint.RelativeToParent((parent) => { return parent.Width; }), 
                            Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Attaching the root layout as Content places the whole tree under this view, so every
            // child inherits the view model and its bindings resolve.
            Content = rl;
        }
    }
}
