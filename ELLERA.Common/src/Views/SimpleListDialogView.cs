/*
 * Shows a modal list picker: a translucent backdrop over the whole view, with a centered framed
 * panel near the top that holds a Cancel / title / Done toolbar above a list of items. All of its
 * state lives in the view model, reached through paths built by GetPropertyName, so the same view
 * can serve any view model exposed under a named property of the binding context. Visibility,
 * title, items, selection and both commands are bound. The item count flows into ItemCount, whose
 * change handler resizes the list to at most eight rows.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.ViewModels;
using Common.Controls;
using Common.Controls.Enums;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    public class SimpleListDialogView : ReusableContentView
    {
        /// <summary>
        /// Used only inside nameof, which yields just the member name at compile time, so a null or
        /// mismatched binding context has no effect here.
        /// </summary>
        private dynamic ViewModel => BindingContext as BaseViewModel;
        private const int ROW_HEIGHT = 48;
        Xamarin.Forms.ListView lvItems = new Xamarin.Forms.ListView { RowHeight = ROW_HEIGHT };
        Xamarin.Forms.ScrollView sv1 = new Xamarin.Forms.ScrollView();
        /// <summary>
        /// Defaults to 1 and is bound two-way to the view model's ItemCount; every change runs
        /// OnItemCountChanged to resize the list.
        /// </summary>
        public static BindableProperty ItemCountProperty = BindableProperty.Create<SimpleListDialogView, int>(o => o.ItemCount, 1, BindingMode.OneWay, propertyChanged: OnItemCountChanged);
        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }
        public SimpleListDialogView(string viewModelName, TextAlignment itemAlignment = TextAlignment.Start) : base(viewModelName)
        { 
            // The whole dialog, backdrop included, is shown or hidden by the view model's
            // IsDialogVisible.
            SetBinding(VisualElement.IsVisibleProperty, new Binding(GetPropertyName(nameof(ViewModel.IsDialogVisible))));
            SetBinding(ItemCountProperty, new Binding(GetPropertyName(nameof(ViewModel.ItemCount)), BindingMode.TwoWay));
            var background1 = new Frame()
            {
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, .4),
                HasShadow = true,
                Content = new Xamarin.Forms.Label() { Text = "" },
                OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
            };
            background1.GestureRecognizers.Add(new TapGestureRecognizer());
            // Five rows and three columns: 10-unit margins surround a middle column. The toolbar
            // sits in row 1, a 5-unit gap follows, the list fills the star-sized row 3, and a
            // 10-unit bottom margin closes it.
            var dialogContent = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                            new RowDefinition(){Height=new GridLength(10,GridUnitType.Absolute) },
                            new RowDefinition{Height=GridLength.Auto},
                            new RowDefinition{Height = new GridLength(5,GridUnitType.Absolute)},
                            new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                            new RowDefinition{Height=new GridLength(10,GridUnitType.Absolute)}
                            },
                ColumnDefinitions = {
                            new ColumnDefinition(){ Width=new GridLength(10,GridUnitType.Absolute)},
                            new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition(){ Width=new GridLength(10,GridUnitType.Absolute)}
                    },
                ColumnSpacing = 1.0,
                RowSpacing = 1.0,
                BackgroundColor = ELLERA.Common.Helpers.Color.SearchBackground.ToFormsColor(),
                Padding = 0
            };
            
            
            var toolbar = new LRCToolbarView() { BackgroundColor = Xamarin.Forms.Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            var CancelButton = new Xamarin.Forms.Button()
            {
                Text = "Cancel"
            };
            CancelButton.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ViewModel.CancelCommand)));
            toolbar.AddToobarView(CancelButton, LRCPosition.Left);

            var dialogTitle = new Xamarin.Forms.Label() { XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
            dialogTitle.SetBinding(Label.TextProperty, GetPropertyName(nameof(ViewModel.Title)));
            toolbar.AddToobarView(dialogTitle, LRCPosition.Center);
            var DoneButton = new Xamarin.Forms.Button()
            {
                Text = "Done"
            };
            DoneButton.SetBinding(Button.CommandProperty, GetPropertyName(nameof(ViewModel.DoneCommand)));
            toolbar.AddToobarView(DoneButton, LRCPosition.Right);
            // Grid.Children.Add takes the column and then the row, so this places the toolbar in
            // the middle column of the second row.
            dialogContent.Children.Add(toolbar, 1, 1);
            // Replaces the list created by the field initializer; the ItemCount handler sizes
            // whichever list this field holds when it runs.
            lvItems = new Xamarin.Forms.ListView { RowHeight = ROW_HEIGHT, HasUnevenRows = true };
            lvItems.SetBinding(ListView.ItemsSourceProperty, GetPropertyName(nameof(ViewModel.AvailableItems)));
            // Two-way, so a tapped row writes SelectedItem back to the view model and a selection
            // set by the view model shows in the list.
            lvItems.SetBinding(ListView.SelectedItemProperty, new Binding(GetPropertyName(nameof(ViewModel.SelectedItem)), BindingMode.TwoWay));
            lvItems.ItemTemplate = CreateDTForList(itemAlignment);

            sv1 = new ScrollView() { MinimumHeightRequest = ROW_HEIGHT, HeightRequest = ROW_HEIGHT, Orientation = ScrollOrientation.Vertical, Content = lvItems };
            dialogContent.Children.Add(lvItems, 1, 3);
            var formcontent1 = new Frame { Content = dialogContent, Padding = 5, OutlineColor = ELLERA.Common.Helpers.Color.GridAltRowBackground.ToFormsColor(), BackgroundColor = ELLERA.Common.Helpers.Color.SearchBackground.ToFormsColor(), HasShadow = true };
            var RelativeLayout = new RelativeLayout();
            RelativeLayout.Children.Add(background1
                , Constraint.Constant(0)
                , Constraint.Constant(0)
                , Constraint.RelativeToParent((parent) => { return parent.Width; })
                , Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // X is 22.5% of the parent width and the width is 55%, which leaves equal 22.5%
            // margins; an 800-wide parent puts the panel at 180 with a width of 440. The top is
            // fixed at 60 on iOS and 40 elsewhere, and no height constraint is given, so the panel
            // takes the height of its content.
            RelativeLayout.Children.Add(formcontent1
                , Constraint.RelativeToParent((parent) => { return parent.Width * .45 / 2; })
                , Constraint.Constant(Xamarin.Forms.Device.OnPlatform<int>(60, 40, 40))
                , Constraint.RelativeToParent((parent) => { return parent.Width * .55; }));
            Content = RelativeLayout;

        }

        /// <summary>
        /// Sets ItemCount to the value it already holds, then caps the row count at 8 without
        /// changing ItemCount itself. For example, 12 items keep ItemCount at 12 but get 8 × 48 =
        /// 384 units of list height, while 3 items get 144. ForceLayout then lays the view out
        /// again with the new height.
        /// </summary>
        private static void OnItemCountChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            var control = bindable as SimpleListDialogView;
            control.ItemCount = newvalue;
            
            if (newvalue> 8)
            {
                newvalue=8;
            }
            control.lvItems.HeightRequest = (double)(ROW_HEIGHT * newvalue);
            control.sv1.HeightRequest = (double)(ROW_HEIGHT * newvalue);
            control.ForceLayout();
        }
        private DataTemplate CreateDTForList(TextAlignment textAlignment = TextAlignment.Start)
        {
            // Each row is a 48-high grid whose middle column holds a black label bound to the
            // item's Name property. The label is aligned horizontally as passed to the
            // constructor, and 10-unit columns pad both sides.
            var dt = new DataTemplate(() =>
            {
                var rowContent = new Grid()
                {
                    RowDefinitions = {
                            new RowDefinition(){Height=48 },
                        },
                    ColumnDefinitions = {
                            new ColumnDefinition(){Width=new GridLength(10,GridUnitType.Absolute) },
                            new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                            new ColumnDefinition(){Width=new GridLength(10,GridUnitType.Absolute)}
                    },
                    ColumnSpacing = 1.0,
                    RowSpacing = 1.0,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = ELLERA.Common.Helpers.Color.White.ToFormsColor()
                };
                var cellLabel = new Xamarin.Forms.Label()
                {
                    TextColor = Xamarin.Forms.Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    XAlign = textAlignment,
                    YAlign = TextAlignment.Center
                };
                cellLabel.SetBinding(Label.TextProperty, "Name");
                rowContent.Children.Add(cellLabel, 1, 0);

                var cell = new CustomViewCell
                {
                    View = rowContent,
                    AltRowBackgroundColor = ELLERA.Common.Helpers.Color.GridAltRowBackground.ToFormsColor(),
                    BackgroundColor = ELLERA.Common.Helpers.Color.SearchBackground.ToFormsColor(),
                    ShowSeparator = false
                };
                return cell;
            });
            return dt;
        }
    }
}
