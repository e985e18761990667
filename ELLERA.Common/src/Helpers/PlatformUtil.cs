/*
 * Android-side helpers for shared pages: the installed app's version, tappable image controls
 * bound to a command, opening a link in another app, and the system proxy settings. The
 * activity-dependent helpers use the static CurrentActivity and return a placeholder or do nothing
 * while it is null.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.Helpers
{
    public static class PlatformUtil
    {
        #region Methods

        public static string GetApplicationVersion()
        {
            // Returns "?" while no activity is set; otherwise it reads the version name from the
            // installed package's info.
            if (null != CurrentActivity)
            {
                return CurrentActivity.PackageManager.GetPackageInfo(CurrentActivity.PackageName, 0).VersionName;
            }

            return "?";
        }

        public static Android.App.Activity CurrentActivity;

        public static Xamarin.Forms.Image CreatePictureButton(string picName, int heightRequest, string clickCommand, NamedSize iconFontSize = NamedSize.Small, double borderWidth = 0, int borderRadius = 10)
        {
            var image = new Xamarin.Forms.Image
            {
                Source = Device.OnPlatform(
                    ImageSource.FromFile(picName),
                    ImageSource.FromFile(picName),
                    ImageSource.FromFile(picName)),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = heightRequest
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // clickCommand is a binding path, resolved against the image's BindingContext when the
            // image is tapped.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, clickCommand);
            image.GestureRecognizers.Add(tapGestureRecognizer);

            return image;
        }

        public static global::Common.Controls.ImageButton CreatePictureButton(string picName, int heightRequest, string clickCommand,
            NamedSize iconFontSize, string text, double borderWidth = 0, int borderRadius = 10)
        {
            // The image is square, and the width adds 10 per text character: with heightRequest 30
            // and a two-character text, WidthRequest is 30 + 20 = 50.
            var button = new global::Common.Controls.ImageButton()
            {
                Source = Device.OnPlatform(
                   ImageSource.FromFile(picName),
                   ImageSource.FromFile(picName),
                   ImageSource.FromFile(picName)),
                Text = text,
                Font = Font.SystemFontOfSize(iconFontSize, FontAttributes.Bold),
                Orientation = global::Common.Controls.Enums.ImageOrientation.Left,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderWidth = borderWidth,
                BorderRadius = borderRadius,
                BorderColor = Xamarin.Forms.Color.Black,
                ImageHeightRequest = heightRequest,
                ImageWidthRequest = heightRequest,
                HeightRequest = heightRequest,
                // Add about 10 per number in text (to account for scaling) 
                WidthRequest = heightRequest + (10 * text.Length),
            };

            // The command is bound by path on the button's BindingContext.
            button.SetBinding(Button.CommandProperty, clickCommand);
            return button;
        }

        public static void LaunchURL(string url)
        {
            if (null != CurrentActivity)
            {
                var uri = Android.Net.Uri.Parse(url);
                // ActionView lets Android choose an app for the URI, such as a browser for an http
                // link.
                var intent = new Intent(Intent.ActionView, uri);
                CurrentActivity.StartActivity(intent);
            }
        }

        public static string GetProxyAddress()
        {
            // Reads the JVM proxy host property, with an empty string meaning none is set.
            return Java.Lang.JavaSystem.GetProperty("http.proxyHost") ?? "";
        }

        public static int GetProxyPort()
        {
            var portString = Java.Lang.JavaSystem.GetProperty("http.proxyPort");
            int port = 0;
            // A missing or non-numeric value gives port 0, because TryParse sets 0 on failure.
            if (null != portString)
                int.TryParse(portString, out port);

            return port;
        }

        #endregion
    }
}
