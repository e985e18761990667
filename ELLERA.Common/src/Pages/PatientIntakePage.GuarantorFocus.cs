/*
 * When a guarantor entry on the intake page loses focus, its background is rebound and its text is
 * replaced with the result of PerformCapitalization.
 */
using System;
using Common.Controls;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Pages
{
	partial class PatientIntakePage : BaseContentPage
	{
        /// <summary>
        /// The one-way background binding reads SelectedSelfGuarantorBackground from the entry's
        /// binding context through ReverseBooleanConverter, and the entry's placeholder is passed
        /// to PerformCapitalization along with its text.
        /// </summary>
        void OnGurarnatorControlLoseFocus(object sender, EventArgs e)
        {
            (sender as ExtendedEntry).SetBinding(
                                           Entry.BackgroundColorProperty,
                                           new Binding("SelectedSelfGuarantorBackground",
                                                        mode: BindingMode.OneWay,
                                                        converter: new ValueConverters.ReverseBooleanConverter()));
            (sender as ExtendedEntry).Text = PerformCapitalization((sender as ExtendedEntry).Text, (sender as ExtendedEntry).Placeholder);
        }
	}
}
