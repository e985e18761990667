/*
 * Builds the body of a message dialog: a bold red label bound to "Message", above a button whose
 * caption and command come from the view model. The grid gives the label three quarters of its
 * height and the button one quarter. A SizeChanged handler on the label resizes ContentStack so
 * that longer messages still fit.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class DialogMessageView : DialogBaseView
    {
        /// <summary>
        /// Kept as a field so the SizeChanged handler can read the label's measured height after
        /// layout.
        /// </summary>
        private Label keyLabel;

        public DialogMessageView(string viewModelName) : base(viewModelName, false, false, true)
        {
        }

        public override void LoadContentStack()
        {
            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10, GridUnitType.Absolute) }
                    },
                ColumnSpacing = 1.0,
                RowSpacing = 10.0,
                Padding = 10.0
            };

            keyLabel = new Label
            {
                TextColor = Xamarin.Forms.Color.Red,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                XAlign = Xamarin.Forms.TextAlignment.Start,
                YAlign = Xamarin.Forms.TextAlignment.Center,
                Font = Xamarin.Forms.Font.SystemFontOfSize(Xamarin.Forms.NamedSize.Medium, Xamarin.Forms.FontAttributes.Bold)
            };
            keyLabel.SetBinding(Xamarin.Forms.Label.TextProperty, GetPropertyName("Message"));

            // Each time the label's size changes, ContentStack requests the label height plus 96
            // units, which is two 48-unit allowances. For example, a 60-unit label gives a height
            // request of 156.
            keyLabel.SizeChanged += (object sender, System.EventArgs args) => {
                ContentStack.HeightRequest = keyLabel.Height + 48.0 + 48.0;
            };

            var doneButton = new Button
            {
                Text = "Done",
                Font = Xamarin.Forms.Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                WidthRequest = 60.0
            };
            doneButton.SetBinding(Button.TextProperty, GetPropertyName("DismissButtonTitle"));
            doneButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));

            // The label goes in row 0, which has the 0.75 star share. The button goes in row 1
            // below it.
            grid.Children.Add(keyLabel, 1, 0);
            grid.Children.Add(doneButton, 1, 1);
            ContentStack.Children.Add(grid);
        }
    }
}
