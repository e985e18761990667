/*
 * Loads the charge review page's XAML, then restyles its header and buttons for tablets, adding a
 * submit-button border on iOS tablets only.
 */
using Xamarin.Forms;

namespace ELLERA.Common.Pages
{
    public partial class NewChargeReviewPage : BaseContentPage
    {
        public NewChargeReviewPage()
        {
            // Runs before the tablet tweaks because the named controls are not set until the XAML
            // loads.
            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                HeaderLayout.Padding = new Thickness(5, 5, 5, 5);
                HeaderLayout.BackgroundColor = Color.White;
                BackToChargesButton.HeightRequest = HomePage.TbIconSize;
                MoreVerticalButton.HeightRequest = HomePage.TbIconSize;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    SubmitButton.BorderWidth = 1;
                }
            }
        }
    }
}
