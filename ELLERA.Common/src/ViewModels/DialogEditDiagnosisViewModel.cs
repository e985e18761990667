/*
 * Edits a diagnosis code and description in a dialog. The constructor copies the given
 * DiagnosisCode into bindable properties, so edits change those properties and not the passed
 * object. On done, a new DiagnosisCode built from the current values goes to the callback with the
 * completed flag, and the task result is always true.
 */
using ELLERA.Common.Models;
using System;

namespace ELLERA.Common.ViewModels
{
    public class DialogEditDiagnosisViewModel : DialogBaseViewModel
    {
        public DialogEditDiagnosisViewModel() : base()
        {

        }

        public DialogEditDiagnosisViewModel(DiagnosisCode procedure, Action<bool, DiagnosisCode> callBack) : base("Edit Diagnosis")
        {
            callback = callBack;

            Code = procedure.Code;
            Description = procedure.Description;
        }

        private Action<bool, DiagnosisCode> callback;

        /// <summary>
        /// The callback runs on both completion and cancel, so the receiver must check the flag.
        /// With the parameterless constructor there is no callback, and nothing is reported.
        /// </summary>
        public override System.Threading.Tasks.Task<bool> OnDoneExecutedAsync(bool completed)
        {
            if (callback != null)
            {
                DiagnosisCode procedure = new DiagnosisCode()
                {
                    Code = Code,
                    Description = Description,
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
        #endregion

        #region Private Variables
        private string code = "";
        private string description = "";
        #endregion
    }
}
