using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Models.DAL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPatientIntakePage : BaseContentPage
    {
        enum ControlTypes
        {
            ExtendedEntry = 1,
            BindablePicker = 2,
            EntryControl = 3,
            PickerControl = 4,
            SwitchControl = 5,
            None = 6,
        }
    }
}
