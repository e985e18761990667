/*
 * Full-size translucent overlay with a bold label and spinner in a black frame, visible only while
 * the binding context's IsViewModelBusy is true.
 */
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    class PleaseWaitView : StackLayout
    {
        public PleaseWaitView(string optionalPleaseWaitText = "Loading Data")
        {
            InitializeComponent(optionalPleaseWaitText);
        }
        public PleaseWaitView(BaseViewModel viewModel, string optionalPleaseWaitText)
        {
            InitializeComponent(optionalPleaseWaitText);
            this.BindingContext = viewModel;
        }

        private void InitializeComponent(string optionalPleaseWaitText)
        {
            this.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            this.SetBinding(IsVisibleProperty, "IsViewModelBusy");

            #region Setting up underlying UI controls that will be shown to the user
            var pleaseWaitLabel = new Label()
            {
                Text = optionalPleaseWaitText,
                TextColor = Color.White,
                Font = Font.SystemFontOfSize(20, FontAttributes.Bold),
                HorizontalOptions = LayoutOptions.Center
            };

            var iOSSpacerForActivityIndicator = Device.OnPlatform<Color>(Color.White, Color.Default, Color.Default);  // hack since Xamarin.Forms.Activity.Indicator is super-buggy in iOS
            var spinner = new ActivityIndicator
            {
                Color = iOSSpacerForActivityIndicator,  // hack in XF Xamarin.Forms.Activity.Indicator is super-buggy in iOS without positive Color set
                IsRunning = true,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var activityIndicatorAndPleaseWaitLabel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            activityIndicatorAndPleaseWaitLabel.Children.Add(pleaseWaitLabel);
            activityIndicatorAndPleaseWaitLabel.Children.Add(spinner);

            var pleaseWaitVisualElement = new Frame
            {
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Content = activityIndicatorAndPleaseWaitLabel,
            };
            #endregion

            // Attaching the controls to Control the PageView
            this.Children.Add(pleaseWaitVisualElement);
        }
    }
}
