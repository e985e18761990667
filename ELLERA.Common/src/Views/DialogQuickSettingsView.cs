/*
 * Builds the body of a quick-settings dialog as a two-column table of captions and controls. It
 * shows the app and service versions and edits quick add, auto capitalize, review charges, pull
 * diagnosis, the auto-logout interval and the template. Every control is bound by property name to
 * the view model; the switches and picker selections are two-way, so edits go straight back. The
 * constructor hooks two MessagingCenter messages: one unfocuses both pickers, the other removes
 * both subscriptions. Because the first handler uses the picker fields, LoadContentStack must have
 * built them before that message arrives.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public class DialogQuickSettingsView : DialogBaseView
    {
        /// <summary>
        /// Held as fields, unlike the other controls, so the constructor's message handler can
        /// reach them.
        /// </summary>
        private BindablePicker templatePicker;
        private BindablePicker logoutPicker;

        public DialogQuickSettingsView(string viewModelName) : base(viewModelName, true, true, true)
        {
            // When a navigation page sends this message, both pickers are unfocused so that
            // neither keeps input focus.
            MessagingCenter.Subscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn", (o) => {
                templatePicker.Unfocus();
                logoutPicker.Unfocus();
            });

            // The first such message from any BaseViewModel removes both subscriptions, this one
            // included. The handler therefore runs at most once, and afterwards the view ignores
            // both messages.
            MessagingCenter.Subscribe<BaseViewModel>(this, "UnsubscribeToEvents", (vm) => {
                MessagingCenter.Unsubscribe<BaseViewModel>(this, "UnsubscribeToEvents");
                MessagingCenter.Unsubscribe<NavigationPage>(this, "ShowPinEntryIfUserIsLoggedIn");
            });
        }

        public override void LoadContentStack()
        {
            // There are eight rows, one per setting. Row 2 (quick add) is 0 units high on phones,
            // and row 7 is 76 units high to match the template picker. The columns are: margin,
            // caption (95 on phones, 144 elsewhere), a 5-unit gap, value, margin. The value column
            // is the only star column, so its weight of 96 has no effect and it takes all
            // remaining width. On a 360-wide phone that is 360 - (5+95+5+5) - 4 spacings of 1 =
            // 246.
            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(Device.Idiom == TargetIdiom.Phone ? 0 : 48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(48.0, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(76.0, GridUnitType.Absolute) }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 95 : 144.0, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(5.0, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(96.0, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10, GridUnitType.Absolute) }
                    },
                ColumnSpacing = 1.0,
                RowSpacing = 1.0,
                Padding = 0.0,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // The caption labels share one style and differ only in text. Each is placed in column
            // 1, in the row of the control it describes.
            var versionDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "App. Version"
            };
            var serviceVersionDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Service Version"
            };
            var quickAddDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Quick Add"
            };
            var reviewChargesDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Review Charges"
            };
            var autoLogoutDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Auto-logout (minutes)"
            };
            var templateDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Template"
            };
            var autoCapitalizeDescriptionLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Auto Capitalize"
            };

            var pullDiagnosisLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Pull Diagnosis"
            };

            // The value labels are centered in the star column. Their Text bindings use the
            // default one-way mode, so the versions are display only.
            var appVersionValueLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            appVersionValueLabel.SetBinding(Label.TextProperty, GetPropertyName("AppVersion"));
            var serviceVersionValueLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            serviceVersionValueLabel.SetBinding(Label.TextProperty, GetPropertyName("ServiceVersion"));

            // Created on every device, but added to the grid only when the device is not a phone.
            var quickAddSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // Two-way, so toggling the switch writes QuickAdd back, and a change to QuickAdd in
            // the view model moves the switch.
            quickAddSwitch.SetBinding(Switch.IsToggledProperty, new Binding(GetPropertyName("QuickAdd"), BindingMode.TwoWay));

            var autoCapitalizeSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            autoCapitalizeSwitch.SetBinding(Switch.IsToggledProperty, new Binding(GetPropertyName("AutoCapitalize"), BindingMode.TwoWay));
            var reviewChargesSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            reviewChargesSwitch.SetBinding(Switch.IsToggledProperty, new Binding(GetPropertyName("ReviewCharges"), BindingMode.TwoWay));
            var pullDiagnosisSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            pullDiagnosisSwitch.SetBinding(Switch.IsToggledProperty, new Binding(GetPropertyName("PullDiagnosis"), BindingMode.TwoWay));
            // The auto-logout picker takes its choices from "AvailableLogoutOptions" and tracks
            // the chosen one through "SelectedLogoutOption".
            logoutPicker = new BindablePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            logoutPicker.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(GetPropertyName("AvailableLogoutOptions"), BindingMode.TwoWay));
            logoutPicker.SetBinding(BindablePicker.SelectedItemProperty, new Binding(GetPropertyName("SelectedLogoutOption"), BindingMode.TwoWay));

            templatePicker = new BindablePicker
            {
                HeightRequest = 76.0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White.ToFormsColor()
            };

            templatePicker.SetBinding(BindablePicker.ItemsSourceProperty, new Binding(GetPropertyName("AvailableTemplateOptions"), BindingMode.TwoWay));
            templatePicker.SetBinding(BindablePicker.SelectedItemProperty, new Binding(GetPropertyName("SelectedTemplateOption"), BindingMode.TwoWay));
            // The row indexes pair each caption with its control: 0 app version, 1 service
            // version, 2 quick add, 3 auto capitalize, 4 review charges, 5 pull diagnosis, 6
            // auto-logout, 7 template.
            grid.Children.Add(versionDescriptionLabel, 1, 0);
            grid.Children.Add(serviceVersionDescriptionLabel, 1, 1);
            // On phones nothing is placed in row 2, and its zero height hides the empty slot.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                grid.Children.Add(quickAddDescriptionLabel, 1, 2);
            }
            grid.Children.Add(autoCapitalizeDescriptionLabel, 1, 3);
            grid.Children.Add(reviewChargesDescriptionLabel, 1, 4);
            grid.Children.Add(pullDiagnosisLabel, 1, 5);
            grid.Children.Add(autoLogoutDescriptionLabel, 1, 6);
            grid.Children.Add(templateDescriptionLabel, 1, 7);
            // Column 3 is the star value column; column 2 is only the 5-unit gap.
            grid.Children.Add(appVersionValueLabel, 3, 0);
            grid.Children.Add(serviceVersionValueLabel, 3, 1);

            // Uses the same idiom test as the caption, so the quick-add label and switch appear or
            // disappear together.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                grid.Children.Add(quickAddSwitch, 3, 2);
            }

            grid.Children.Add(autoCapitalizeSwitch, 3, 3);
            grid.Children.Add(reviewChargesSwitch, 3, 4);
            grid.Children.Add(pullDiagnosisSwitch, 3, 5);
            grid.Children.Add(logoutPicker, 3, 6);
            grid.Children.Add(templatePicker, 3, 7);

            // The grid is appended to ContentStack only after every child has been placed.
            ContentStack.Children.Add(grid);
        }
    }
}
