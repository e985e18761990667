/*
 * Builds two dialog views on DialogBaseView. Each overrides LoadContentStack to build a white Grid
 * of labelled input rows and append it to the inherited ContentStack. Label texts and input values
 * are bound to view-model properties whose paths come from GetPropertyName.
 * DialogTextEntrySwitchView pairs a text entry with a switch held in a nested grid.
 * Dialog2TextEntryView puts two text entries in two fixed-height rows. The Entry and Switch
 * controls are kept in fields, while the labels stay local to the method.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Services;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Views;
using Xamarin.Forms;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    /// <summary>
    /// Dialog with one text entry row and one on/off switch row.
    /// </summary>
    public class DialogTextEntrySwitchView : DialogBaseView
    {
        Entry textEntryA;
        Switch switchEntryB;

        /// <summary>
        /// Passes the view-model name and three true flags to DialogBaseView and adds nothing of
        /// its own.
        /// </summary>
        public DialogTextEntrySwitchView(string viewModelName) : base(viewModelName, true, true, true)
        {
        }

        /// <summary>
        /// Row 0 of the outer grid holds titleA and textEntryA. Row 1 holds section2, which holds
        /// titleB and the switch.
        /// </summary>
        public override void LoadContentStack()
        {
            // Columns run margin, label, 5-unit gap, star-sized input, margin. On a phone the
            // label column is 55 and the margins 5, elsewhere 144 and 10. Row 0 is fixed at 48,
            // and row 1 is Auto so it takes section2's height.
            var contentStack = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(48) },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 55 : 144) },
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // Repeats the outer column pattern, but the label column stays 144 on every idiom. On
            // a phone titleB's column is therefore 144 against titleA's 55, so the switch starts
            // further right than the entry above it.
            var section2 = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) },
                    new ColumnDefinition { Width = new GridLength(144) },
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.White.ToFormsColor()
            };

            var titleA = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                YAlign = TextAlignment.Center
            };
            // Uses the default binding mode, so the label only displays ItemTitleA.
            titleA.SetBinding(Label.TextProperty, GetPropertyName("ItemTitleA"));

            textEntryA = new Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // TwoWay so that text typed into the entry is written back to ItemTextA.
            textEntryA.SetBinding(Entry.TextProperty, new Binding(GetPropertyName("ItemTextA"), BindingMode.TwoWay));

            var titleB = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                YAlign = TextAlignment.Center
            };
            // Label text for the switch row, read from ItemTitleB.
            titleB.SetBinding(Label.TextProperty, GetPropertyName("ItemTitleB"));

            switchEntryB = new Switch
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // Unlike the entries, no mode is passed here, so the direction follows the default
            // binding mode of IsToggledProperty.
            switchEntryB.SetBinding(Switch.IsToggledProperty, GetPropertyName("ItemBoolB"));

            // Children.Add(view, column, row): column 1 is the label column and column 3 the
            // star-sized input column.
            contentStack.Children.Add(titleA, 1, 0);
            contentStack.Children.Add(textEntryA, 3, 0);

            // These coordinates refer to section2's own columns, not the outer grid's.
            section2.Children.Add(titleB, 1, 0);
            section2.Children.Add(switchEntryB, 3, 0);

            // Add(view, left, right, top, bottom) spans columns 0 up to but not including 5, and
            // row 1 only. So section2 covers the full width and supplies its own margins.
            contentStack.Children.Add(section2, 0, 5, 1, 2);

            // The grid is not shown until it is appended to the inherited ContentStack.
            ContentStack.Children.Add(contentStack);
        }
    }

    /// <summary>
    /// Dialog with two labelled text entries in consecutive rows.
    /// </summary>
    public class Dialog2TextEntryView : DialogBaseView
    {
        Entry textEntryA;
        Entry textEntryB;

        /// <summary>
        /// Same base-constructor arguments as DialogTextEntrySwitchView.
        /// </summary>
        public Dialog2TextEntryView(string viewModelName) : base(viewModelName, true, true, true)
        {
        }

        /// <summary>
        /// Both labelled rows go straight into one grid, with no nested section.
        /// </summary>
        public override void LoadContentStack()
        {
            // Both rows are fixed at 48. On a phone the label column is 50 here, against 55 in the
            // switch dialog.
            var contentStack = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(48) },
                    new RowDefinition { Height = new GridLength(48) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 50 : 144) },
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) }
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.White.ToFormsColor()
            };

            var titleA = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                YAlign = TextAlignment.Center
            };
            titleA.SetBinding(Label.TextProperty, GetPropertyName("ItemTitleA"));

            textEntryA = new Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // TwoWay so that edits update ItemTextA.
            textEntryA.SetBinding(Entry.TextProperty, new Binding(GetPropertyName("ItemTextA"), BindingMode.TwoWay));

            var titleB = new Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                YAlign = TextAlignment.Center
            };
            titleB.SetBinding(Label.TextProperty, GetPropertyName("ItemTitleB"));

            textEntryB = new Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // TwoWay so that edits update ItemTextB.
            textEntryB.SetBinding(Entry.TextProperty, new Binding(GetPropertyName("ItemTextB"), BindingMode.TwoWay));

            contentStack.Children.Add(titleA, 1, 0);
            contentStack.Children.Add(textEntryA, 3, 0);

            // Second row: label in column 1, entry in the star column 3.
            contentStack.Children.Add(titleB, 1, 1);
            contentStack.Children.Add(textEntryB, 3, 1);

            // Appending to the inherited ContentStack is what makes the grid part of the dialog.
            ContentStack.Children.Add(contentStack);
        }
    }
}
