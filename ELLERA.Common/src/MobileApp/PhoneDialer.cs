using System;
using Android.Content;
using Common.Controls.DependencyServices;
using ELLERA.Common.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(MobileApp.PhoneDialer))]

namespace MobileApp
{
    /// <summary>
    /// Opens the phone app with the number filled in; a failure is sent as "DisplayDialerError".
    /// </summary>
    public class PhoneDialer : IDialerService
    {
        public void Call(string number)
        {
            try
            {
                var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number));
                PlatformUtil.CurrentActivity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<IDialerService, string>(this, "DisplayDialerError", ex.Message);
            }
        }
    }
}
