using Android.Views;
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using APIHost = Pluto.Core.APIHost;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;

namespace ELLERA.Common.Pages
{
    public partial class NewLoginPage : BaseContentPage
    {
        public NewLoginPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = new NewLoginPageViewModel();
            var ViewModel = BindingContext as NewLoginPageViewModel;
            ViewModel._LoginPage = this;

            ViewModel.LoadAppVersion();

            ClearAndReloadPracticePicker(ViewModel, false);
            // if we have no practice to select, start in the adding mode
            if (PracticePicker.Items.Count > 0)
                ViewModel.IsInLoginMode = true;
            else
                ViewModel.IsInAddMode = true;

            StackLayout plootView = new PleaseWaitView(BindingContext as BaseViewModel, "Authentication In Progress");
            r1.Children.Add(plootView, Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

            RightButton.Clicked += async (sender, e) =>
            {
                if (ViewModel.Button_IsDeleteEnabled == false)
                    return;

                if (ViewModel.SelectedPracticeIndex < 0)
                    return;

                ViewModel.ExecuteDeleteCommand();

                bool b = await DisplayAlert(ViewModel.MessageBox.title, ViewModel.MessageBox.message,
                    ViewModel.MessageBox.accept, ViewModel.MessageBox.cancel);
                if (b)
                    ViewModel.ExecuteDeleteCommandConfirmed();
            };

            EntryApiKey.TextChanged += ApiKey_Textchanged;

            // force a max length of 6 
            EntryApiCode.TextChanged += (o, e) =>
            {
                int oldCount = e.OldTextValue == null ? 0 : e.OldTextValue.Length;
                int newCount = e.NewTextValue == null ? 0 : e.NewTextValue.Length;

                if (newCount <= oldCount)
                    return;  // we are pressing the backspace key.  This allows us to edit the middle of the entered text

                string rhs = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                char theKeyPress = Char.Parse(rhs);
                bool isDigit = Char.IsDigit(theKeyPress);
                if (isDigit == false) // digit only
                {
                    if (string.IsNullOrEmpty(e.OldTextValue) == false)
                        EntryApiCode.Text = e.OldTextValue;
                    else
                        EntryApiCode.Text = string.Empty;
                    return;
                }

                if (newCount > 6)  // we are at maximum size now
                {
                    EntryApiCode.Text = e.OldTextValue;
                    return;
                }
            };

            logonButton.Clicked += (s, a) =>
            {
                this.EntryPassword.Unfocus();
            };

        }

        /// <summary>
        /// write this method to clear and reload all data for the picker
        /// </summary>
        public void ClearAndReloadPracticePicker(NewLoginPageViewModel model, bool bSelectLast)
        {
            if (PracticePicker.Items.Count > 0)
            {
                if (PracticePicker.SelectedIndex >= 0)
                    GlobalSettings.Singleton.SaveAppSetting(GlobalSettings.LastPracticeSelectedIndexName, PracticePicker.SelectedIndex.ToString() );
            }

            // clearing from the component and loading from the INTERFACE - while in LoginPage.xaml.cs
            PracticePicker.Items.Clear();

            //clearing the memory and then reading from memory storage - this is in LoginPageViewModel
            model.RetrieveSavedPracticeList();

            // after the clear, reload from source.
            foreach (APIHost oItem in model.SavedPracticesInDB)
            {
                PracticePicker.Items.Add(oItem.PracticeName);
            }

            if (PracticePicker.Items.Count > 0)
            {
                int iPracticeIndexSelected = GlobalSettings.Singleton.GetAppSetting<int>(GlobalSettings.LastPracticeSelectedIndexName, -1);

                if (bSelectLast)
                    PracticePicker.SelectedIndex = PracticePicker.Items.Count - 1;
                else if (iPracticeIndexSelected > -1 && iPracticeIndexSelected < PracticePicker.Items.Count)
                    PracticePicker.SelectedIndex = iPracticeIndexSelected;
                else
                    PracticePicker.SelectedIndex = 0;
            }
        }

        void ApiKey_Textchanged(object o, TextChangedEventArgs e)
        {
            int oldCount = e.OldTextValue == null ? 0 : e.OldTextValue.Length;
            int newCount = e.NewTextValue == null ? 0 : e.NewTextValue.Length;

            if (newCount <= oldCount)
                return;  // we are pressing the backspace key.  This allows us to edit the middle of the entered text

            // newly added element validations
            string rhs = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            char theKeyPress = Char.Parse(rhs);
            bool isDigit = Char.IsLetterOrDigit(theKeyPress) || (theKeyPress == '-' && (newCount == 10 || newCount == 15));
            if (isDigit == false)
            {
                if (string.IsNullOrEmpty(e.OldTextValue) == false)
                    EntryApiKey.Text = e.OldTextValue.ToUpper();
                else
                    EntryApiKey.Text = string.Empty;
                return;
            }

            if (newCount == 9) // closing entry for first element: XXXXXXXX-
            {
                EntryApiKey.Text = $"{EntryApiKey.Text.ToUpper()}-";
                return;
            }
            if (newCount == 10 && theKeyPress != '-')  // close out the control string 01XXXXXXXX) -> 01XXXXXXXX-X (if they don't type the hyphen)
            {
                if (string.IsNullOrEmpty(e.OldTextValue))  // paste event, happens in major scopes of time clipping
                {
                    // assume a paste, insert the hyphen at 8 character position
                    EntryApiKey.Text = e.NewTextValue.Insert(9, "-");
                }
                else
                    // assume a type, just assume a hyphen where they didn't press it.
                    EntryApiKey.Text = $"{e.OldTextValue}-{char.ToUpper(theKeyPress).ToString()}";

                return;
            }
            if (newCount == 14) // closing entry for third element: XXXXXXXX-XXXX-
            {
                EntryApiKey.Text = $"{EntryApiKey.Text.ToUpper()}-";
                return;
            }

            // control hyphen entry for XXXXXXXX-XXXX-XXXX)
            if (newCount == 15 && theKeyPress != '-')
            {
                if (e.OldTextValue == null || e.OldTextValue.Length < 13)  // part of the fix for rapidly typed characters, gets around some problematic code logic
                {                               //regarding the problem with IsLetterOrDigit and UPPER CASE ORDINAL VALUES. 

                    EntryApiKey.Text = e.NewTextValue.Insert(14, "-");
                }
                else
                {
                    EntryApiKey.Text = $"{e.OldTextValue}-{char.ToUpper(theKeyPress).ToString()}";
                }
                return;
            }

            if (newCount > "F7G4B88BF-4005-13BBM".Length)
            {
                EntryApiKey.Text = e.OldTextValue;
                return;
            }

            /*
             * Here we attempt to handle the case where the control logic works incorrectly.  Understand that
             * NONE of the entries can be capitalized during the life of this code test.  AFTER the base 
             * segment (controlled above) has been populated, it is possible to make the entire entry a 
             * changable item.  This can result from a "QUICK INPUT" from the python scanner, which may run very
             * quickly and in a manner that the processor of the OS will take longer to pass through the
             * controls above.
             */
            if (char.IsLetterOrDigit(theKeyPress) && char.IsLower(theKeyPress))
                EntryApiKey.Text = e.NewTextValue.ToUpper();
        }

        /// <summary>
        /// set window state for login - the window is resized when the keyboard
        /// is shown, so the fields stay reachable.
        /// </summary>
        public override void OnPageActivated()
        {
            base.OnPageActivated();
            // resize the page when the keyboard is shown
            Android.Views.Window window = PlatformUtil.CurrentActivity.Window;
            window.SetSoftInputMode(SoftInput.AdjustResize);
        }
    }
}
