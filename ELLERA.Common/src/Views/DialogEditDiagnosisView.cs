/*
 * Builds the body of an edit dialog for a diagnosis record as a two-row grid, with a caption
 * column on the left and a value column on the right. The code is shown read-only, and the
 * description can be edited. Both values are bound through property paths returned by
 * GetPropertyName, so what is displayed follows the object the base view binds against. Edits to
 * the description flow back to that object. The finished grid is appended to the ContentStack
 * inherited from DialogBaseView.
 */
using Xamarin.Forms;
using ELLERA.Common.Helpers;
using ELLERA.Common.ValueConverters;
using Color = ELLERA.Common.Helpers.Color;
using Grid = Xamarin.Forms.Grid;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Binding = Xamarin.Forms.Binding;
using BindingMode = Xamarin.Forms.BindingMode;
using Device = Xamarin.Forms.Device;
using LayoutOptions = Xamarin.Forms.LayoutOptions;
using TargetIdiom = Xamarin.Forms.TargetIdiom;
using RowDefinition = Xamarin.Forms.RowDefinition;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using GridLength = Xamarin.Forms.GridLength;
using GridUnitType = Xamarin.Forms.GridUnitType;

namespace ELLERA.Common.Views
{
    public class DialogEditDiagnosisView : DialogBaseView
    {
        /// <summary>
        /// Description editor, held on the instance rather than as a local; it is assigned only
        /// inside LoadContentStack, so it is null until that method has run.
        /// </summary>
        private Xamarin.Forms.Entry descEntry;

        /// <summary>
        /// Passes the view-model name through with three flags all set to true; what those flags
        /// control is defined by DialogBaseView.
        /// </summary>
        public DialogEditDiagnosisView(string viewModelName)
            : base(viewModelName, true, true, true)
        {
        }

        public override void LoadContentStack()
        {
            // Five columns: margins in 0 and 4, captions in 1, a 5-unit gap in 2 and values in the
            // star column 3. On a phone the fixed columns total 5+95+5+5 = 110, plus four 1-unit
            // spacings, so column 3 gets the grid width minus 114; on other idioms it gets the
            // width minus 10+144+5+10+4 = 173. Two 48-unit rows plus one spacing make the grid 97
            // units tall.
            var mainGrid = new Xamarin.Forms.Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(48) },
                    new RowDefinition { Height = new GridLength(48) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 95 : 144) },
                    new ColumnDefinition { Width = new GridLength(5) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 5 : 10) },
                },
                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Helpers.Color.White.ToFormsColor(),
            };

            var label = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Code"
            };

            var label2 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Description"
            };

            var valueLabel = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // Label.Text binds one-way by default, so the code is only displayed and cannot be
            // changed from this dialog.
            valueLabel.SetBinding(Xamarin.Forms.Label.TextProperty, GetPropertyName("Code"));

            descEntry = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            // TwoWay makes typing in the entry write the description back to the bound property
            // instead of only showing it.
            descEntry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Description"), BindingMode.TwoWay));

            // Grid.Children.Add takes the column first and then the row, so captions land in
            // column 1 and values in column 3, with row 0 for the code and row 1 for the
            // description.
            mainGrid.Children.Add(label, 1, 0);
            mainGrid.Children.Add(label2, 1, 1);
            mainGrid.Children.Add(valueLabel, 3, 0);
            mainGrid.Children.Add(descEntry, 3, 1);

            ContentStack.Children.Add(mainGrid);
        }
    }
}
