/*
 * Lets a view that is built once address its bindings through a chosen view model property by
 * prefixing every binding path.
 */
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// A content view whose bindings address the view model held in the binding context property named by viewModelName.
    /// If the name is null or empty, bindings address the binding context directly.
    /// </summary>
    public class ReusableContentView:ContentView
    {
        protected internal readonly string viewModelName;
        public ReusableContentView(string viewModelName)
        {
            this.viewModelName = viewModelName;
        }
        /// <summary>
        /// Prepends the view model name if we are binding to a bindingcontext property to get the appropriate sub property
        /// </summary>
        public string GetPropertyName(string propertyName)
        {
            // For example, viewModelName "Picker" with "Title" gives "Picker.Title"; a null or
            // empty name returns "Title" unchanged.
            if (string.IsNullOrEmpty(viewModelName))
            {
                return propertyName;
            }
            return viewModelName + "." + propertyName;
        }

    }
}
