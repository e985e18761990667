/*
 * Holds a diagnosis entry as a charge section field: a code, plus its description stored as
 * DisplayText. Both go through SetProperty, so bound views see changes. GetSectionField copies
 * them and the inherited selection flag into a SuperbillField of the diagnosis kind.
 */
using ELLERA.Common.Models;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldDiagnosisViewModel : ChargeSectionFieldBaseViewModel
    {
        private string _code, _description;

        public ChargeSectionFieldDiagnosisViewModel(bool isSettingMode) : base(ChargeSectionFieldType.Diagnosis, isSettingMode)
        {
        }

        public override string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }
        public override string DisplayText
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// Modifiers are left null and units zero, as in the other non-procedure field kinds shown
        /// here.
        /// </summary>
        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.Diagnosis,
                Code = Code,
                DisplayText = DisplayText,
                Modifiers = null,
                Sequence = 0,
                Units = 0,
                IsSelected = IsSelected
            };
        }

    }
}
