/*
 * Builds a login panel for patient intake: a translucent dark overlay fills the whole view, and a
 * content frame sits on top of it, centered horizontally at three quarters of the width.
 * Visibility follows the view model's DisplayLoginView flag. The username and password entries and
 * the save-intake switch write back to the view model through two-way bindings. The Login button
 * runs the view model's LoginCommand, found through the binding context, so the entered values are
 * already in the view model when the command runs.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using StyleHelper = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public class PatientIntakeLoginView : ContentView
	{
        PatientIntakeViewModel _patientIntakeViewModel;
        public PatientIntakeLoginView(PatientIntakeViewModel viewModel)
        {
            BindingContext = viewModel;
            _patientIntakeViewModel = viewModel;
            BindingContext = viewModel;

            // One-way binding: the view model shows or hides the panel, and nothing in this view
            // changes the flag.
            SetBinding(IsVisibleProperty, new Binding (nameof (PatientIntakeViewModel.DisplayLoginView), BindingMode.OneWay));


            var framesl = new StackLayout{
                Orientation = StackOrientation.Vertical};

            var headersl = new StackLayout { Orientation = StackOrientation.Horizontal };

            var lbl1 = new Label() { Text = "Patient:", Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), WidthRequest = 80};
            headersl.Children.Add(lbl1);
            headersl.Children.Add( new Label() { Text = "Please return this device to the front desk." });
            framesl.Children.Add(headersl);

            // A long run of underscores in a no-wrap label acts as a horizontal rule under the
            // header, and any text wider than the frame does not wrap onto a second line.
            string line = "_______________________________________________________________________________________________________________________________________________________________________________";
            Label ll1 = new Label { LineBreakMode = LineBreakMode.NoWrap, TextColor = StyleHelper.GridHeaderTextColor.ToFormsColor() };
            ll1.Text = line;
            framesl.Children.Add(ll1);


            var labelsl = new StackLayout { Orientation = StackOrientation.Horizontal };

            var lbl2 = new Label() { Text = "Practice:", MinimumWidthRequest = 92, Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold), WidthRequest = 94 };
            labelsl.Children.Add(lbl2);
            labelsl.Children.Add(new Label{ Text = "Enter Username and Password.  If you do not want to save the intake information, turn off the 'Save Patient Intake' option." });
            framesl.Children.Add(labelsl);

            // Three fixed 40-unit rows hold the username, the password and the save switch. The
            // first column fits the labels in 100 units, and the second holds the 250-wide entries
            // within its 300 units. Padding is 50 on the left, 30 on top, 0 on the right and 30 at
            // the bottom.
            var gridl = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(300, GridUnitType.Absolute) }
                },
                ColumnSpacing = -1d,
                RowSpacing = 10,
                Padding = new Thickness(50, 30, 0, 30)
            };

            var lbl3 = new Label
            {
                Text = "Username:",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var userEntry = new Entry { Keyboard = Keyboard.Default, WidthRequest = 250 };
            userEntry.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.UserName), BindingMode.TwoWay));

            gridl.Children.Add(lbl3, 0, 0);
            gridl.Children.Add(userEntry, 1, 0);

            var lbl4 = new Label
            {
                Text = "Password:",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var passwordEntry = new Entry { Keyboard = Keyboard.Default,  WidthRequest = 250, IsPassword = true };
            passwordEntry.SetBinding(Entry.TextProperty, new Binding(nameof(PatientIntakeViewModel.Password), BindingMode.TwoWay));

            gridl.Children.Add(lbl4, 0, 1);
            gridl.Children.Add(passwordEntry, 1, 1);

            var submitSwitchLabel = new Label
            {
                Text = "Save Patient Intake:",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 200
            };

            StackLayout customSL5 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var aSwitch = new Switch();
            aSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(PatientIntakeViewModel.SubmitIntake), BindingMode.TwoWay));

            customSL5.Children.Add(submitSwitchLabel);
            customSL5.Children.Add(aSwitch);

            // The switch row spans both columns, so the 200-wide label and the switch are not
            // squeezed into the 100-wide first column.
            gridl.Children.Add(customSL5, 0, 2);
            Grid.SetColumnSpan(customSL5, 2);

            framesl.Children.Add(gridl);

            var buttonsl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 10
            };


            var loginButton = new Button { Text = "Login", WidthRequest = 75, BorderWidth = 1};

            // The command is bound by path against the inherited binding context, so it is looked
            // up on the view model rather than captured here.
            loginButton.SetBinding(Button.CommandProperty, "LoginCommand");

            buttonsl.Children.Add(loginButton);

            framesl.Children.Add(buttonsl);

            // Black at 40% alpha dims whatever lies behind the panel. The empty label gives the
            // frame some content.
            var invisibleFrame = new Frame
            {
                Content = new Label { Text = "" },
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0.0, 0.0, 0.0, 0.4),
                OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
                HasShadow = true,
            };

            var realContentFrame = new Frame
            {
                BackgroundColor = StyleHelper.SearchBackground.ToFormsColor(),
                OutlineColor = StyleHelper.GridAltRowBackground.ToFormsColor(),
                Content = framesl,
                HasShadow = true
            };

            var relativeLayout = new RelativeLayout();

            // Added first so it is drawn beneath the content frame. Its position of 0,0 and a size
            // equal to the parent's width and height make it cover the whole layout.
            relativeLayout.Children.Add(
                invisibleFrame,

                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => {
                    return parent.Width;
                }),
                Constraint.RelativeToParent(parent => {
                    return parent.Height;
                })
            );

            relativeLayout.Children.Add(
                realContentFrame,
                Constraint.RelativeToParent(parent =>
                {
                    // The left offset is one eighth of the width and the frame is three quarters
                    // wide, which leaves an equal eighth on each side. For a parent 800 wide, x is
                    // 100 and the width is 600, so the frame ends at 700.
                    return parent.Width * (1.0 / 4) / 2;
                }),
                Constraint.Constant(Device.OnPlatform(60, 40, 40)),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width * (3.0 / 4);
                }));


            Content = relativeLayout;
        }
    }
}
