/*
 * Holds a fixed block of text as one charge section field and builds a SuperbillField of the
 * canned-text kind from it. Only the text and the inherited selection flag are carried over.
 */
using ELLERA.Common.Models;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldCannedTextViewModel : ChargeSectionFieldBaseViewModel
    {
        private string _text;

        public ChargeSectionFieldCannedTextViewModel(bool isSettingMode) : base(ChargeSectionFieldType.CannedText, isSettingMode)
        {
        }

        public override string DisplayText
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        /// <summary>
        /// Code always reads as empty and drops any write, so a binding to it cannot change the
        /// field that is built.
        /// </summary>
        public override string Code
        {
            get => "";
            set { }
        }

        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.CannedText,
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
