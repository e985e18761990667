/*
 * Lets page markup look up a resource by key in the static page s_ContentPageWithResources rather
 * than in the current page's own resources. The lookup runs when the markup is loaded, so that
 * page must already be assigned by then.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ELLERA.Common.Extensions
{
    [ContentProperty(nameof(Key))]
    public class BaseResourceExtension : IMarkupExtension
    {
        public static ContentPage s_ContentPageWithResources;
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new InvalidOperationException($"you must specify a key in {{BaseResource}}");

            if (serviceProvider == null)
                throw new ArgumentNullException(nameof(serviceProvider));

            if (s_ContentPageWithResources != null)
            {
                object value;
                var gotResource = s_ContentPageWithResources.Resources.TryGetValue(Key, out value);
                if (gotResource == true)
                    return value;
            }

            // A missing page or an unknown key throws rather than returning null.
            throw new ArgumentNullException($"Can't find a ContentPageWithResources for key {Key}");
        }
    }
}
