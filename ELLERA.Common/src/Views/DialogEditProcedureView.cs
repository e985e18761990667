/*
 * Builds the body of an edit dialog for a procedure record as seven captioned rows: code,
 * description, four modifiers and units. The code is shown read-only. The description, modifiers
 * and units are edited through two-way bindings whose paths come from GetPropertyName, so edits
 * reach the bound object. Units also pass through a DecimalConverter between the entry text and
 * the bound value. The grid is wrapped in a vertical ScrollView, and that ScrollView is what gets
 * appended to the inherited ContentStack.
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
using ScrollView = Xamarin.Forms.ScrollView;
using ScrollOrientation = Xamarin.Forms.ScrollOrientation;
using TargetIdiom = Xamarin.Forms.TargetIdiom;
using RowDefinition = Xamarin.Forms.RowDefinition;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using GridLength = Xamarin.Forms.GridLength;
using GridUnitType = Xamarin.Forms.GridUnitType;

namespace ELLERA.Common.Views
{
    public class DialogEditProcedureView : DialogBaseView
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
        public DialogEditProcedureView(string viewModelName)
            : base(viewModelName, true, true, true)
        {
        }

        public override void LoadContentStack()
        {
            // The columns match the diagnosis dialog: margins in 0 and 4, captions in 1, a 5-unit
            // gap in 2 and values in star column 3. That column gets the width minus 114 on a
            // phone and minus 173 elsewhere. Seven 40-unit rows plus six 1-unit spacings give
            // 7*40+6 = 286 units of height. Row i holds the i-th caption and value added below, so
            // a new field needs another RowDefinition here to keep the rows uniform.
            var mainGrid = new Xamarin.Forms.Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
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

            // All seven caption labels share one style and differ only in Text; they are declared
            // in the same order as rows 0 to 6, where they are placed further down.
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

            var label3 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Modifier 1"
            };

            var label4 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Modifier 2"
            };

            var label5 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Modifier 3"
            };

            var label6 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Modifier 4"
            };

            var label7 = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.Black,
                XAlign = TextAlignment.Start,
                YAlign = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor(),
                Text = "Units"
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
            // Label.Text binds one-way by default, so the procedure code is display-only while
            // every other field in this dialog is editable.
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

            var value2 = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // Modifier1 to Modifier4 are bound the same way, each to its own property path, and
            // they go in rows 2 to 5.
            value2.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Modifier1"), BindingMode.TwoWay));

            var value3 = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            value3.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Modifier2"), BindingMode.TwoWay));

            var value4 = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            value4.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Modifier3"), BindingMode.TwoWay));

            var value5 = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            value5.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Modifier4"), BindingMode.TwoWay));

            var value6 = new Xamarin.Forms.Entry
            {
                TextColor = Xamarin.Forms.Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };
            // Units is the only binding with a converter. Because the binding is TwoWay, the
            // DecimalConverter is applied both when the bound value is shown as text and when
            // typed text is written back. How text that is not a number is handled is decided
            // inside that converter.
            value6.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding(GetPropertyName("Units"), BindingMode.TwoWay, new DecimalConverter()));

            // Children.Add takes the column first and then the row. Captions fill column 1 in rows
            // 0 to 6, and the value controls fill column 3 in the same row order, so each caption
            // lines up with its value.
            mainGrid.Children.Add(label, 1, 0);
            mainGrid.Children.Add(label2, 1, 1);
            mainGrid.Children.Add(label3, 1, 2);
            mainGrid.Children.Add(label4, 1, 3);
            mainGrid.Children.Add(label5, 1, 4);
            mainGrid.Children.Add(label6, 1, 5);
            mainGrid.Children.Add(label7, 1, 6);
            mainGrid.Children.Add(valueLabel, 3, 0);
            mainGrid.Children.Add(descEntry, 3, 1);
            mainGrid.Children.Add(value2, 3, 2);
            mainGrid.Children.Add(value3, 3, 3);
            mainGrid.Children.Add(value4, 3, 4);
            mainGrid.Children.Add(value5, 3, 5);
            mainGrid.Children.Add(value6, 3, 6);

            // The 286-unit grid sits inside a vertical ScrollView so all seven rows stay reachable
            // when the dialog area is shorter. IsClippedToBounds keeps the scrolled grid from
            // drawing outside the scroll area.
            var modS = new ScrollView
            {
                BackgroundColor = Xamarin.Forms.Color.White,
                Orientation = ScrollOrientation.Vertical,
                IsClippedToBounds = true,
                Content = mainGrid
            };

            ContentStack.Children.Add(modS);
        }
    }
}
