/*
 * Serves as the base for app pages: it loads shared colour and toolbar layout resources and turns
 * messages from the page's own view model into alerts, message boxes and action sheets. Each
 * handler acts only when the sending view model is this page's current BindingContext, so messages
 * from other pages' view models are ignored. The button picked in an action sheet is sent back
 * under "DisplayActionSheetAnswer". Lifecycle hooks let subclasses react to activation, which also
 * clears the view model's busy flag.
 */
using ELLERA.Common.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



/*
 *	This is a pattern that can be used to provide consistant behavior to ALL ContentPages.  
 *	It basically involves ensuring that all pages inherit functionality from a base class instead of ContentPage.
 */

namespace ELLERA.Common.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]  
	public partial class BaseContentPage : ContentPage
	{
        /// <summary>
        /// Null when the BindingContext is not a BaseViewModel; the handlers' == test then fails
        /// first, so InstanceKey is never read on null.
        /// </summary>
        BaseViewModel baseViewModel { get { return BindingContext as BaseViewModel; } }

        public BaseContentPage() 
		{
			InitializeComponent();

            MessagingCenter.Subscribe<BaseViewModel>(this, "DisplayExceptionAlert", o =>
            {
                if (this.baseViewModel == o && this.baseViewModel.InstanceKey == o.InstanceKey)
                {
                    this.DisplayAlert("Alert", o.AlertExceptionMessage, "OK");
                }
            });


			//  Fixed next two messages to include isntanceKeys 
	        MessagingCenter.Subscribe<BaseViewModel>(this, "DisplayMessageBox", o =>
			{
				if (this.baseViewModel == o  && this.baseViewModel.InstanceKey == o.InstanceKey)
				{
					this.DisplayAlert(o.MessageBox.title, o.MessageBox.message, o.MessageBox.accept, o.MessageBox.cancel);
				}	
			});

			// The list holds the title, the cancel text and the destruction text, then up to three
			// more buttons; a count of 5, for example, gives two extra buttons.
			MessagingCenter.Subscribe<BaseViewModel, List<string>>(this, "DisplayActionSheet", async (o, arg) =>
			{
				if (this.baseViewModel == o && this.baseViewModel.InstanceKey == o.InstanceKey)
				{
					if (arg.Count < 3 || arg.Count > 6)
						{ throw new System.Exception("Invalid argument count to DisplayActionSheet"); }
					switch (arg.Count)
					{
						case 3:
							string ans3 = (string)await this.DisplayActionSheet(arg[0], arg[1], arg[2]);
							// The answer goes out with this page as sender and carries no instance
							// key.
							MessagingCenter.Send<object, string>(this, "DisplayActionSheetAnswer", ans3);
							break;
						case 4:
							string ans4 = (string)await this.DisplayActionSheet(arg[0], arg[1], arg[2], arg[3]);
							MessagingCenter.Send<object, string>(this, "DisplayActionSheetAnswer", ans4);
							break;
						case 5:
							string ans5 = (string)await this.DisplayActionSheet(arg[0], arg[1], arg[2], arg[3], arg[4]);
							MessagingCenter.Send<object, string>(this, "DisplayActionSheetAnswer", ans5);
							break;
						case 6:
							string ans6 = (string)await this.DisplayActionSheet(arg[0], arg[1], arg[2], arg[3], arg[4], arg[5]);
							MessagingCenter.Send<object, string>(this, "DisplayActionSheetAnswer", ans6);
							break;
					}
				}
			});
		}
        // Constructor clause to force loading resources durring application start-up so a BusyPopup in PflegerProApp (which requires FontSizing resources located in this BaseContentPage and does not have 
        // adequate margin to load these resources on request due to Page construction) will not fail with ThemeDictionary.get System.ArgumentException : The given key was not present in the dictionary.
        public BaseContentPage(bool bOnlyInitializeForResourceLoad_UponStartUP)
        {
            // Builds only the resources and makes no message subscriptions, so an instance built
            // this way never shows dialogs.
            InitializeComponent();
        }
        public virtual void OnPageActivated()
        {
            BaseViewModel bvm = this.BindingContext as BaseViewModel;
            // Activating a page ends any busy state left on its view model.
            if (bvm != null && bvm.IsViewModelBusy) { bvm.IsViewModelBusy = false; }
        }
        public virtual void OnPageDeactivated() {}
	}
}
