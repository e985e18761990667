/*
 * Shows practice-form HTML in a WebView above a row of Accept and Decline buttons, with visibility
 * following the view model's DisplayPracticeFormView flag. The constructor registers the view on
 * the view model as FormView, which lets the view model push HTML through SetHtml. The buttons
 * invoke the view model's accept and decline commands.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;
using StyleHelper = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public class PatientIntakePracticeFormView : ContentView
	{
		/// <summary>
		/// Replaces the browser's source with a new HtmlWebViewSource on each call, so the WebView
		/// shows the given markup. It depends on Browser, which the constructor creates.
		/// </summary>
		internal void SetHtml(string html)
		{
			Browser.Source = new HtmlWebViewSource()
			{
				Html = html
			};
		}

		PatientIntakeViewModel _patientIntakeViewModel;
		WebView Browser;
		public PatientIntakePracticeFormView(PatientIntakeViewModel viewModel)
		{
			viewModel.FormView = this;
			BindingContext = viewModel;
			_patientIntakeViewModel = viewModel;

			BackgroundColor = StyleHelper.PatientIntakeBackground.ToFormsColor();
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
			BindingContext = viewModel;

            SetBinding(IsVisibleProperty, new Binding(nameof(PatientIntakeViewModel.DisplayPracticeFormView), BindingMode.OneWay));

            Browser = new WebView
			{
				BindingContext = BindingContext
			};


			// The browser starts with an empty HTML source until SetHtml supplies content.
			HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();

			Browser.Source = htmlWebViewSource;

			StackLayout buttonsl = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};

			var acceptButton = new Button { Text = "Accept", BorderWidth = 1, TextColor = StyleHelper.ButtonDarkText.ToFormsColor()};
			acceptButton.BackgroundColor = StyleHelper.LightGreyBackground.ToFormsColor();
			acceptButton.WidthRequest = 200;
			var declineButton =  new Button { Text = "Decline", BorderWidth = 1, TextColor = StyleHelper.ButtonDarkText.ToFormsColor() };
			declineButton.BackgroundColor = StyleHelper.LightGreyBackground.ToFormsColor();
			declineButton.WidthRequest = 200;

			// The commands are assigned directly, not bound, so the buttons keep whichever
			// commands the view model held at construction.
			acceptButton.Command = _patientIntakeViewModel.PracticeFormAcceptCommand;
			declineButton.Command = _patientIntakeViewModel.PracticeFormDeclineCommand;

			buttonsl.Children.Add(acceptButton);
			buttonsl.Children.Add(declineButton);

			var buttonFrame = new Frame
			{
				BackgroundColor = StyleHelper.PatientIntakeBackground.ToFormsColor(),
				HorizontalOptions = LayoutOptions.Center,
				Padding = 0,
				HasShadow = false,
				Content = buttonsl
			};

			// The star row gives the browser all the height left after the fixed 40-unit button
			// row and the 15-unit row spacing.
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
                RowSpacing = 15,
                Padding = 20
            };

			grid.Children.Add(Browser, 0, 0);
			grid.Children.Add(buttonFrame, 0, 1);

			Content = grid;
		}
	}
}
