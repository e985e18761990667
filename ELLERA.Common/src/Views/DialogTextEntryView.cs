/*
 * Gives a dialog with a single row where a bound caption sits beside a text entry. The row is
 * built in LoadContentStack, which the base constructor calls, so the entry exists once
 * construction ends. The entry binds two-way to ItemText, so the view model sees what is typed,
 * and the Cancel and Done buttons from the base view act on that value.
 */
using Xamarin.Forms;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Helpers;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public class DialogTextEntryView : DialogBaseView
    {
        /// <summary>
        /// Assigned inside LoadContentStack during base construction, not in this class's
        /// constructor.
        /// </summary>
        Entry textEntry;

        /// <summary>
        /// Uses the base defaults, so the Cancel button, title and Done button are all shown.
        /// </summary>
        public DialogTextEntryView(string viewModelName) : base(viewModelName)
        {

        }

        public override void LoadContentStack()
        {
            // Columns are margin, caption, a 5-unit gap, entry taking the remaining width, and
            // margin: 5|50|5|*|5 on phones and 10|144|5|*|10 elsewhere.
            Grid mainGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(48, GridUnitType.Absolute) },
                },

                ColumnDefinitions =
                {
                   new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 5 : 10, GridUnitType.Absolute) },
                   new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 50 : 144, GridUnitType.Absolute) },
                   new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) },
                   new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                   new ColumnDefinition { Width = new GridLength((Device.Idiom == TargetIdiom.Phone) ? 5 : 10, GridUnitType.Absolute) }
                },

                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.White.ToFormsColor()
            
        };

            Label label = new Label()
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = Xamarin.Forms.TextAlignment.Start,
                YAlign = Xamarin.Forms.TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            label.SetBinding(Label.TextProperty, GetPropertyName("ItemTitle"));

            this.textEntry = new Entry()
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // Two-way, so typing updates ItemText and a new ItemText value refills the entry.
            this.textEntry.SetBinding(Entry.TextProperty, new Binding(GetPropertyName("ItemText"), BindingMode.TwoWay));

            mainGrid.Children.Add(label, 1, 0);
            mainGrid.Children.Add(this.textEntry, 3, 0);
            // The grid goes into the base view's horizontal content stack, which the base
            // constructor then places in the dialog's content row.
            this.ContentStack.Children.Add(mainGrid);
            
        }
    }
}
