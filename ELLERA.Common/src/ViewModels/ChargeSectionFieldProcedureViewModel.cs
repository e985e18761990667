/*
 * Holds a procedure line of a charge section: code, description, modifier list and units, each
 * raised through SetProperty for binding. GetSectionField copies all of them into a SuperbillField
 * of the procedure kind, with modifiers and units filled in.
 */
using ELLERA.Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldProcedureViewModel : ChargeSectionFieldBaseViewModel
    {
        private string _code, _description;
        private ObservableCollection<string> _modifiers;
        /// <summary>
        /// Units is a decimal, so a fractional amount such as 1.5 passes unchanged into the
        /// SuperbillField.
        /// </summary>
        decimal _units;

        public ChargeSectionFieldProcedureViewModel(bool isSettingMode) : base(ChargeSectionFieldType.Procedure, isSettingMode)
        {
        }

        public override string Code
        {
            get => _code;
            set => SetProperty(ref _code , value );
        }
        public override string DisplayText
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        public ObservableCollection<string> Modifiers
        {
            get => _modifiers;
            set => SetProperty(ref _modifiers, value);
        }

        public decimal Units
        {
            get => _units;
            set => SetProperty(ref _units, value);
        }

        /// <summary>
        /// The modifier collection is copied into a new List, so later edits to the bound
        /// collection do not alter a field that was already built. A null collection stays null.
        /// </summary>
        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.Procedure,
                Code = Code,
                DisplayText = DisplayText,
                Modifiers = Modifiers == null ? null : new List<string>(Modifiers),
                Sequence = 0,
                Units = Units,
                IsSelected = IsSelected
            };       
        }
   
    }
}
