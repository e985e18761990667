/*
 * Drives a four-digit keypad that either creates an unlock code, entered twice, or checks a code
 * to unlock the session. Whether the constructor gets a callback picks the mode for the object's
 * life. Each digit command appends to Field_Pin and calls DoSomethingWhenPinIsEntered. Once four
 * digits are in, that method stores the first entry, compares the second, or asks XFApp.dsProvider
 * to set or validate the code. Success unlocks LoggedInUserContext and pops the modal. Service
 * errors, five failed attempts, or Cancel pop the modal and send the logout messages through
 * MessagingCenter.
 */
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using ELLERA.Common.Views;
using System;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    public class PinEntryViewModel : BaseViewModel<UserContext>
    {
        /// <summary>
        /// A non-null callback means create mode and a null one means enter mode; this nullness is
        /// tested at every branch point. In create mode the callback gets true after the code is
        /// saved, and false on cancel or failure.
        /// </summary>
        private System.Action<bool> CreatePinAction;
        /// <summary>
        /// Holds the first four-digit entry in create mode; it stays empty until then. It is kept
        /// after a mismatch, so each later entry is compared against this same first entry.
        /// </summary>
        private string sCreatePin1 = string.Empty;
        private const int MAX_PIN_LENGTH = 4;
        private const int MAX_NUM_OF_PIN_RETRIES = 5;
        /// <summary>
        /// Counts mismatches or rejected codes in either mode. Only the increments below change it,
        /// so failures add up over the life of the view model.
        /// </summary>
        private int nPinRetries;

        private bool _bShowCancelBtn = true;
        public bool bShowCancelBtn
        {
            get => _bShowCancelBtn;
            set { _bShowCancelBtn = value; OnPropertyChanged("bShowCancelBtn"); }
        }

        private bool _bShowDeleteBtn = false;
        public bool bShowDeleteBtn
        {
            get => _bShowDeleteBtn;
            set { _bShowDeleteBtn = value; OnPropertyChanged("bShowDeleteBtn"); }
        }


        /// <summary>
        /// Keeps the Delete and Cancel buttons mutually exclusive. With digits entered the view
        /// shows Delete; with none it shows Cancel.
        /// </summary>
        private void ShowDeleteButton(bool bShowDeleteButtonInsteadOfCancel)
        {
            bShowDeleteBtn = bShowDeleteButtonInsteadOfCancel;
            bShowCancelBtn = !bShowDeleteButtonInsteadOfCancel;
        }

        /// <summary>
        /// Black for prompts and red for the invalid-attempt message.
        /// </summary>
        private Color _Field_Pin_Text_Color = Color.Black;
        public Color Field_Pin_Text_Color
        {
            get => _Field_Pin_Text_Color;
            set { _Field_Pin_Text_Color = value; OnPropertyChanged("Field_Pin_Text_Color"); }
        }



        /// <summary>
        /// Prompt text above the keypad, set by the SetTextTo helpers.
        /// </summary>
        private string _Field_Pin_Text = string.Empty;
        public string Field_Pin_Text
        {
            get => _Field_Pin_Text;
            set { _Field_Pin_Text = value; OnPropertyChanged("Field_Pin_Text"); }
        }


        /// <summary>
        /// Digits typed so far, at most four. DoSomethingWhenPinIsEntered clears it after each full
        /// entry.
        /// </summary>
        private string _Field_Pin = string.Empty;
        public string Field_Pin
        {
            get => _Field_Pin;
            set { _Field_Pin = value; OnPropertyChanged("Field_Pin"); }
        }


        /// <summary>
        /// Sets the opening prompt: "Create Pin" when a callback is given, otherwise "Enter Pin".
        /// </summary>
        public PinEntryViewModel(Action<bool> createPinAction)
        {
            this.CreatePinAction = createPinAction;
            if (CreatePinAction != null)
            {
                SetTextToPinCreate();
            }
            else
            {
                SetTextToPinEnter();
            }
        }



        private void SetTextToPinCreate()
        {
            Field_Pin_Text_Color = Color.Black;
            Field_Pin_Text = "Create Pin";
        }

        private void SetTextToPinEnter()
        {
            Field_Pin_Text_Color = Color.Black;
            Field_Pin_Text = "Enter Pin";
        }

        private void SetTextToPinReEnter()
        {
            Field_Pin_Text_Color = Color.Black;
            Field_Pin_Text = "Re-Enter Pin";
        }

        /// <summary>
        /// Shows the running count after it has been incremented, so the first failure reads "Try
        /// again 1/5".
        /// </summary>
        private void SetTextToPinInvalidTryAgain()
        {
            Field_Pin_Text_Color = Color.Red;
            Field_Pin_Text = string.Format("Pin Invalid. Try again {0}/{1}", nPinRetries, MAX_NUM_OF_PIN_RETRIES);
        }

        #region colsBtn1 + colsBtn2 + colsBtn3

        private Command btn1Command;
        public Command Btn1Command
        {
            get { return btn1Command ?? (btn1Command = new Command(() => ExecuteBtn1CommandCommand())); }
        }

        /// <summary>
        /// The guard ignores presses once four digits are present. This also blocks extra digits
        /// while the four-digit entry is being sent to the service. All ten digit commands follow
        /// this same pattern.
        /// </summary>
        public void ExecuteBtn1CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "1";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn2Command;
        public Command Btn2Command
        {
            get { return btn2Command ?? (btn2Command = new Command(() => ExecuteBtn2CommandCommand())); }
        }

        public void ExecuteBtn2CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "2";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn3Command;
        public Command Btn3Command
        {
            get { return btn3Command ?? (btn3Command = new Command(() => ExecuteBtn3CommandCommand())); }
        }

        public void ExecuteBtn3CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "3";
            DoSomethingWhenPinIsEntered();
        }
        #endregion

        #region cols 4

        private Command btn4Command;
        public Command Btn4Command
        {
            get { return btn4Command ?? (btn4Command = new Command(() => ExecuteBtn4CommandCommand())); }
        }

        public void ExecuteBtn4CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "4";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn5Command;
        public Command Btn5Command
        {
            get { return btn5Command ?? (btn5Command = new Command(() => ExecuteBtn5CommandCommand())); }
        }

        public void ExecuteBtn5CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "5";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn6Command;
        public Command Btn6Command
        {
            get { return btn6Command ?? (btn6Command = new Command(() => ExecuteBtn6CommandCommand())); }
        }

        public void ExecuteBtn6CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "6";
            DoSomethingWhenPinIsEntered();
        }
        #endregion

        #region cols 7


        private Command btn7Command;
        public Command Btn7Command
        {
            get { return btn7Command ?? (btn7Command = new Command(() => ExecuteBtn7CommandCommand())); }
        }

        public void ExecuteBtn7CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "7";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn8Command;
        public Command Btn8Command
        {
            get { return btn8Command ?? (btn8Command = new Command(() => ExecuteBtn8CommandCommand())); }
        }

        public void ExecuteBtn8CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "8";
            DoSomethingWhenPinIsEntered();
        }

        private Command btn9Command;
        public Command Btn9Command
        {
            get { return btn9Command ?? (btn9Command = new Command(() => ExecuteBtn9CommandCommand())); }
        }

        public void ExecuteBtn9CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "9";
            DoSomethingWhenPinIsEntered();
        }
        #endregion

        #region cols 0

        private Command btn0Command;
        public Command Btn0Command
        {
            get { return btn0Command ?? (btn0Command = new Command(() => ExecuteBtn0CommandCommand())); }
        }

        public void ExecuteBtn0CommandCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length >= 4)
            {
                return;
            }

            Field_Pin += "0";
            DoSomethingWhenPinIsEntered();
        }
        #endregion



        /// <summary>
        /// async void lets the synchronous digit commands start it without waiting. Field_Pin stays
        /// four long during the awaits, and the digit guard keeps new presses out. Lengths 1 to 3
        /// only switch Cancel to Delete; length 4 picks one of three paths: first create entry,
        /// confirming create entry, or unlock check.
        /// </summary>
        private async void DoSomethingWhenPinIsEntered()
        {
            if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length > 0 && Field_Pin.Length < MAX_PIN_LENGTH)
            {
                ShowDeleteButton(true);
            }
            else if (!string.IsNullOrEmpty(Field_Pin) && Field_Pin.Length > 0 && Field_Pin.Length == MAX_PIN_LENGTH)
            {
                // First full entry in create mode: store it, clear the field and ask for the same
                // code again.
                if (CreatePinAction != null && string.IsNullOrEmpty(sCreatePin1))
                {
                    sCreatePin1 = Field_Pin;
                    Field_Pin = string.Empty;
                    ShowDeleteButton(false);
                    SetTextToPinReEnter();
                }
                else if (CreatePinAction != null && !string.IsNullOrEmpty(sCreatePin1))
                {
                    // For example, an entry of 1234 and then 1234 goes to the service. An entry of
                    // 1234 and then 1243 counts as a failure and keeps 1234 as the target.
                    if (Field_Pin == sCreatePin1)
                    {
                        // Saves the code for the signed-in user's UserName. The result carries an
                        // error flag and message plus a bool success value.
                        var result = await XFApp.dsProvider.SetAppPINAsync(HomePageViewModel.LoggedInUserContext.LoggedInUser.UserName, Field_Pin);

                        if (result.IsError)
                        {
                            AlertExceptionMessage = result.ErrorMsg;
                            MessagingCenter.Send((BaseViewModel)this, "DisplayExceptionAlert");
                            // Any service error ends the session the same way as pressing Cancel.
                            ExecuteCancelCommand();
                        }
                        else if (result.Object)
                        {
                            // Records the code on the in-memory user and clears the lock before
                            // closing the modal, then reports success to the creator.
                            HomePageViewModel.LoggedInUserContext.LoggedInUser.FourDigitUnlockCode = Field_Pin;
                            HomePageViewModel.LoggedInUserContext.IsLocked = false;
                            await XFApp.PopModalAsync();
                            CreatePinAction(true);
                        }
                        else
                        {
                            // The service answered without error but refused the code, so a fixed
                            // message is shown and the session ends.
                            AlertExceptionMessage = "Create Pin Failed. See your Administrator.";
                            MessagingCenter.Send((BaseViewModel)this, "DisplayExceptionAlert");
                            ExecuteCancelCommand();
                        }
                    }
                    else
                    {
                        nPinRetries++;
                        Field_Pin = string.Empty;
                        ShowDeleteButton(false);
                        // With a limit of 5, failures 1 to 4 show the red retry prompt, and the
                        // fifth failure (nPinRetries = 5) logs the user out.
                        if (nPinRetries < MAX_NUM_OF_PIN_RETRIES)
                            SetTextToPinInvalidTryAgain();
                        else
                            ExecuteCancelCommand();
                    }
                }
                else
                {
                    // Enter mode: the service decides whether the four digits match the user's
                    // code; no local comparison is made.
                    var result = await XFApp.dsProvider.ValidateAppPINAsync(HomePageViewModel.LoggedInUserContext.LoggedInUser.UserName, Field_Pin);
                    if (result.IsError)
                    {
                        AlertExceptionMessage = result.ErrorMsg;
                        MessagingCenter.Send((BaseViewModel)this, "DisplayExceptionAlert");
                        ExecuteCancelCommand();
                    }
                    else if (result.Object)
                    {
                        // On a valid code, the user record and lock flag are updated the same way
                        // as after creating a code, but no callback runs because none exists in
                        // this mode.
                        HomePageViewModel.LoggedInUserContext.LoggedInUser.FourDigitUnlockCode = Field_Pin;
                        HomePageViewModel.LoggedInUserContext.IsLocked = false;
                        await XFApp.PopModalAsync();
                    }
                    else
                    {
                        // A rejected code clears the field and follows the same five-attempt rule
                        // as a create mismatch.
                        nPinRetries++;
                        Field_Pin = string.Empty;
                        ShowDeleteButton(false);
                        if (nPinRetries < MAX_NUM_OF_PIN_RETRIES)
                            SetTextToPinInvalidTryAgain();
                        else
                            ExecuteCancelCommand();
                    }
                }
            }
        }

        #region colsCancelDelete

        public Command CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new Command(() => ExecuteCancelCommand())); }
        }

        /// <summary>
        /// Closes the modal first, then tells a creating caller it failed. Both logout messages are
        /// always sent, so cancel, service errors and running out of attempts all end the session.
        /// </summary>
        protected async void ExecuteCancelCommand()
        {
            await XFApp.PopModalAsync();
            if (CreatePinAction != null)
                CreatePinAction(false);
            MessagingCenter.Send((BaseViewModel)this, "Logout");
            MessagingCenter.Send((BaseViewModel)this, "LogoutComplete");
        }

        public Command DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new Command(() => ExecuteDeleteCommand())); }
        }

        /// <summary>
        /// Removes the last digit, e.g. "123" becomes "12". When the field becomes empty, or
        /// already was, Cancel returns in place of Delete.
        /// </summary>
        protected void ExecuteDeleteCommand()
        {
            if (!string.IsNullOrEmpty(Field_Pin))
            {
                Field_Pin = Field_Pin.Substring(0, Field_Pin.Length - 1);
                if (string.IsNullOrEmpty(Field_Pin))
                {
                    ShowDeleteButton(false);
                }
            }
            else
            {
                ShowDeleteButton(false);
            }
        }

        private Command cancelCommand;
        private Command deleteCommand;
        #endregion
    }

}
