/*
 * Holds text the user types as a charge section field and builds a SuperbillField of the free-text
 * kind from it. Code is fixed as empty and writes to it are dropped, so only the text and the
 * selection flag reach the output.
 */
using ELLERA.Common.Models;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldFreeTextViewModel : ChargeSectionFieldBaseViewModel
    {
        private string _text;

        public ChargeSectionFieldFreeTextViewModel(bool isSettingMode) : base(ChargeSectionFieldType.FreeText, isSettingMode)
        {
        }

        public override string Code
        {
            get => "";
            set { }
        }
        public override string DisplayText
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        /// <summary>
        /// Sequence is always written as 0 rather than taken from any state of this field.
        /// </summary>
        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.FreeText,
                Code = "",
                DisplayText = DisplayText,
                Modifiers = null,
                Sequence = 0,
                Units = 0,
                IsSelected = IsSelected
            };
        }


    }
}
