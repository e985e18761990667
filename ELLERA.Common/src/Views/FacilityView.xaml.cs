/*
 * Code-behind that only loads the markup; behaviour comes from bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Views
{
    public partial class FacilityView : ContentView
    {
        public FacilityView()
        {
            // No BindingContext is set here, so bindings use the parent's.
            InitializeComponent();
        }
    }
}
