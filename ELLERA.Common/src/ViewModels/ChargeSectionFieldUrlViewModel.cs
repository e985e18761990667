/*
 * Holds a named link as a charge section field, with DisplayText as the name and Url as the
 * address. The built SuperbillField carries the address in its Code slot, while this view model's
 * own Code reads empty and ignores writes.
 */
using ELLERA.Common.Models;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldUrlViewModel : ChargeSectionFieldBaseViewModel
    {
        private string _name, _url;

        public ChargeSectionFieldUrlViewModel(bool isSettingMode) : base(ChargeSectionFieldType.Url, isSettingMode)
        {
        }
        public override string DisplayText
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }
        public override string Code
        {
            get => "";
            set { }
        }
 
        /// <summary>
        /// Code is filled from Url, not from the Code property, so a reader of the SuperbillField
        /// takes the link from Code. A null Url yields a null Code.
        /// </summary>
        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.Url,
                Code = Url,
                DisplayText = DisplayText,
                Modifiers = null,
                Sequence = 0,
                Units = 0,
                IsSelected = IsSelected
            };
        }
    }
}
