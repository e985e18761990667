/*
 * Base class for the rows of a charge section; subclasses supply the code, the display text and
 * the SuperbillField the row maps to. Selecting a row updates its check mark and background
 * colour. In entry mode (not setting mode), selecting a free-text row also raises FreeTextEditing,
 * so a listener can collect its text.
 */
using ELLERA.Common.Models;
using System;

namespace ELLERA.Common.ViewModels
{
    /// <summary>
    /// A field (row) of a charge section. In entry mode, selecting a free-text field asks for its
    /// text through FreeTextEditing.
    /// </summary>
    public abstract class ChargeSectionFieldBaseViewModel : BaseViewModel
    {
        private readonly ChargeSectionFieldType _fieldType;
        private readonly bool _isSettingMode;
        private bool _isSelected;

        protected ChargeSectionFieldBaseViewModel(ChargeSectionFieldType fieldType, bool isSettingMode)
        {
            _fieldType = fieldType;
            _isSettingMode = isSettingMode;
        }

        public event EventHandler<FreeTextEditingEventArgs> FreeTextEditing;

        public abstract string Code { get; set; }

        public abstract string DisplayText { get; set; }

        public abstract SuperbillField GetSectionField();

        public ChargeSectionFieldType FieldType => _fieldType;

        public bool IsSettingMode => _isSettingMode;

        public bool IsDiagnosisOrProcedure =>
            _fieldType == ChargeSectionFieldType.Diagnosis || _fieldType == ChargeSectionFieldType.Procedure;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the value a row already has returns here, so the derived properties and
                // FreeTextEditing do not fire again for a row that stays selected.
                if (!SetProperty(ref _isSelected, value))
                    return;
                OnPropertyChanged(nameof(IsSelectedStatus));
                OnPropertyChanged(nameof(BkColor));
                if (value && !_isSettingMode && _fieldType == ChargeSectionFieldType.FreeText)
                {
                    // The cast gives null for a FreeText row that is not a
                    // ChargeSectionFieldFreeTextViewModel, and the event args then carry null.
                    FreeTextEditing?.Invoke(this, new FreeTextEditingEventArgs(this as ChargeSectionFieldFreeTextViewModel));
                }
            }
        }

        /// <summary>
        /// Shows a check mark for a selected row and an empty string otherwise.
        /// </summary>
        public string IsSelectedStatus => _isSelected ? "✓" : "";

        /// <summary>
        /// Worked out on each read from the selection; the IsSelected setter raises its change.
        /// </summary>
        public Xamarin.Forms.Color BkColor =>
            (_isSelected ? Helpers.Color.LightBlue : Helpers.Color.White).ToFormsColor();
    }

    /// <summary>
    /// Passes the free-text row whose text is to be entered to FreeTextEditing handlers.
    /// </summary>
    public class FreeTextEditingEventArgs : EventArgs
    {
        public FreeTextEditingEventArgs(ChargeSectionFieldFreeTextViewModel editingFreeText)
        {
            EditingFreeText = editingFreeText;
        }

        public ChargeSectionFieldFreeTextViewModel EditingFreeText { get; private set; }
    }
}
