/*
 * Edits a procedure code, its description, four modifiers and a unit count in a dialog. The
 * constructor copies the values from the given ProcedureCode into bindable properties, so the edit
 * works on the dialog's own fields. On done, those fields are packed into a fresh ProcedureCode
 * and passed to the callback with the completed flag. The task result is always true.
 */
using ELLERA.Common.Models;
using System;

namespace ELLERA.Common.ViewModels
{
    public class DialogEditProcedureViewModel : DialogBaseViewModel
    {
        /// <summary>
        /// This constructor leaves the callback null and all fields at empty strings and zero, so
        /// finishing the dialog reports nothing.
        /// </summary>
        public DialogEditProcedureViewModel() : base()
        {

        }

        /// <summary>
        /// procedure is dereferenced straight away, so it must not be null. Its values are copied
        /// into the properties, so no change here touches that object.
        /// </summary>
        public DialogEditProcedureViewModel(ProcedureCode procedure, Action<bool, ProcedureCode> callBack) : base("Edit Procedure")
        {
            callback = callBack;

            Code = procedure.Code;
            Description = procedure.Description;
            Modifier1 = procedure.Modifier1;
            Modifier2 = procedure.Modifier2;
            Modifier3 = procedure.Modifier3;
            Modifier4 = procedure.Modifier4;
            Units = procedure.Units;
        }

        private Action<bool, ProcedureCode> callback;

        /// <summary>
        /// A new ProcedureCode is sent even when completed is false. The caller decides by the flag
        /// whether to keep the edited values or drop them.
        /// </summary>
        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                ProcedureCode procedure = new ProcedureCode()
                {
                    Code = Code,
                    Description = Description,
                    Modifier1 = Modifier1,
                    Modifier2 = Modifier2,
                    Modifier3 = Modifier3,
                    Modifier4 = Modifier4,
                    Units = Units,
                };

                callback.Invoke(completed, procedure);
            }

            return System.Threading.Tasks.Task.FromResult(true);
        }

        #region Public Properties
        public string Code
        {
            get { return code; }
            set
            {
                SetProperty(ref code, value);
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public string Modifier1
        {
            get { return modifier1; }
            set
            {
                SetProperty(ref modifier1, value);
            }
        }

        public string Modifier2
        {
            get { return modifier2; }
            set
            {
                SetProperty(ref modifier2, value);
            }
        }

        public string Modifier3
        {
            get { return modifier3; }
            set
            {
                SetProperty(ref modifier3, value);
            }
        }

        public string Modifier4
        {
            get { return modifier4; }
            set
            {
                SetProperty(ref modifier4, value);
            }
        }

        /// <summary>
        /// Units is a decimal, so a fractional count such as 1.5 comes back exactly as entered.
        /// </summary>
        public decimal Units
        {
            get { return units; }
            set
            {
                SetProperty(ref units, value);
            }
        }
        #endregion

        #region Private Variables
        private string code = "";
        private string description = "";
        private string modifier1 = "";
        private string modifier2 = "";
        private string modifier3 = "";
        private string modifier4 = "";
        private decimal units = 0;
        #endregion
    }
}
