/*
 * Holds the intake page's shared state: the section shown, whether Continue started the move,
 * load-once flags, the last focused control and its kind, the auto-capitalize setting and the
 * back-end system.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Pages
{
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

        bool bContinueButtonClicked = false;
        bool medHistoryLoaded = false;
        bool formInfoLoaded = false;
        /// <summary>
        /// Lets OnTextChanged show one length alert at a time.
        /// </summary>
        bool InAlert = false;
        bool Loaded = false;
        object currentControl;
        ControlTypes currentControlType = ControlTypes.None;
        ViewModels.PatientIntakeViewModel.PatientIntakeSection currentPatientIntakeSection;
        bool autoCapitalizeSetting = false;
        SystemEnum Sys;
    }
}
