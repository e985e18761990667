/*
 * Builds a modal dialog that covers its parent with a translucent dimming layer and centres a
 * framed panel over it. The panel holds an optional toolbar (Cancel, title, Done) above a content
 * row that each subclass fills by overriding LoadContentStack. The constructor calls that override
 * before it places contentStack in the grid, so subclasses fill it during base construction.
 * Cancel and Done run their bound commands and also move focus to a hidden image through
 * DismissKeyboardHack.
 */
using Xamarin.Forms;
using ELLERA.Common.ViewModels;
using ELLERA.Common.Helpers;
using Color = ELLERA.Common.Helpers.Color;

namespace ELLERA.Common.Views
{
    public abstract class DialogBaseView : ReusableContentView
    {
        public const int GOOD_ROW_HEIGHT = 48;
        /// <summary>
        /// Sits in the top-left spacer cell and only serves as a focus target that
        /// DismissKeyboardHack can pull focus onto.
        /// </summary>
        public Xamarin.Forms.Image HiddenImage = new Xamarin.Forms.Image();
        public StackLayout contentStack = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
        /// <summary>
        /// Called from the base constructor, so an override runs before the subclass constructor
        /// body and must not rely on anything that body sets.
        /// </summary>
        public abstract void LoadContentStack();

        /// <summary>
        /// Replacing the stack after construction does not change what the dialog shows, because
        /// the grid already holds the earlier instance.
        /// </summary>
        public StackLayout ContentStack
        {
            get
            {
                return this.contentStack;
            }
            set
            {
                this.contentStack = value;
            }
        }

        /// <summary>
        /// Null when the binding context is not a BaseViewModel.
        /// </summary>
        public BaseViewModel ViewModel
        {
            get
            {
                return this.BindingContext as BaseViewModel;
            }
        }

        public DialogBaseView(string viewModelName, bool showDoneButton = true, bool showCancelButton = true, bool showLabel = true) : base(viewModelName)
        {
            // The whole dialog is shown or hidden by the view model's IsDialogVisible value; the
            // view never writes it back.
            this.SetBinding(IsVisibleProperty, new Binding(GetPropertyName("IsDialogVisible"), BindingMode.OneWay));

            Frame transparentFrameLayer = new Frame()
            {
                Content = new Label { Text = "" },
                BackgroundColor = Xamarin.Forms.Color.FromRgba(0.0, 0.0, 0.0, 0.4),
                OutlineColor = Xamarin.Forms.Color.FromRgb(6, 104, 207),
                HasShadow = true
            };

            // The recognizer has no command or handler, so a tap on the dimmed area does nothing
            // and the dialog stays open.
            transparentFrameLayer.GestureRecognizers.Add(new TapGestureRecognizer());

            // Rows are a 5-unit spacer, the auto-height toolbar, a spacer, the content row of one
            // SingleRowHeight, and a final spacer; side columns are 1 unit on phones and 10
            // elsewhere.
            Grid mainGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1 * BaseUtilities.SingleRowHeight, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) }
                },

                ColumnDefinitions =
                {
                   new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 1 : 10, GridUnitType.Absolute) },
                   new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                   new ColumnDefinition { Width = new GridLength(Device.Idiom == TargetIdiom.Phone ? 1 : 10, GridUnitType.Absolute) }
                },

                ColumnSpacing = 1,
                RowSpacing = 1,
                Padding = 0,
                BackgroundColor = Color.SearchBackground.ToFormsColor()
            };

            TapGestureRecognizer hiddenImageCoverControlRecognizer = new TapGestureRecognizer();
            HiddenImage.GestureRecognizers.Add(hiddenImageCoverControlRecognizer);
            mainGrid.Children.Add(HiddenImage, 0, 0);

            LRCToolbarView toolbarGrid = new LRCToolbarView()
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
        };

            if (showCancelButton)
            {
                Button cancelButton = new Button() { Text = GBREnums.ActionStatus.Cancel.ToString() };
                cancelButton.Clicked += continueFlowButtonsClicked;
                cancelButton.SetBinding(Button.CommandProperty, GetPropertyName("CancelCommand"));
                cancelButton.WidthRequest = 90;

                toolbarGrid.AddToobarView(cancelButton, LRCPosition.Left);
            }

            Label titleLabel = new Label()
            {
                XAlign = Xamarin.Forms.TextAlignment.Center,
                YAlign = Xamarin.Forms.TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, GetPropertyName("Title"));

            if (showLabel)
            {
                toolbarGrid.AddToobarView(titleLabel, LRCPosition.Center);
            }

            if (showDoneButton)
            {
                Button doneButton = new Button() { Text = GBREnums.ActionStatus.Done.ToString() };
                doneButton.Clicked += continueFlowButtonsClicked;
                doneButton.SetBinding(Button.CommandProperty, GetPropertyName("DoneCommand"));

                toolbarGrid.AddToobarView(doneButton, LRCPosition.Right);
            }

            // The toolbar row is added only when at least one of its three parts is shown, leaving
            // the auto row empty otherwise.
            if (showCancelButton || showDoneButton || showLabel)
                mainGrid.Children.Add(toolbarGrid, 1, 1);

            LoadContentStack();

            mainGrid.Children.Add(contentStack, 1, 3);

            Frame contentFrame = new Frame()
            {
                Content = mainGrid,
                Padding = Device.Idiom == TargetIdiom.Phone ? 1 : 5,
                OutlineColor = Color.GridAltRowBackground.ToFormsColor(),
                BackgroundColor = Color.SearchBackground.ToFormsColor(),
                HasShadow = true
            };

             RelativeLayout relativeLayout = new RelativeLayout();

            relativeLayout.Children.Add(transparentFrameLayer,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => {        return parent.Height;   }));
            
            // On phones the panel sits 10 from the left and is parent width minus 20, giving equal
            // margins. Elsewhere it is ScreenPercentageDialogPopUps percent wide and centred: with
            // a parent width of 1000 and 80 percent, x is 1000 × 0.2 / 2 = 100 and the width is
            // 800. The top is 60 on iOS and 40 on Android and Windows Phone; no height is given,
            // so the frame takes its content's height.
            relativeLayout.Children.Add(contentFrame,
                Device.Idiom == TargetIdiom.Phone ? Constraint.Constant(10) : Constraint.RelativeToParent((parent) => {        return ((parent.Width * ((100 - Common.Helpers.Settings.ScreenPercentageDialogPopUps) / 100.00)) / 2);   }),
         Constraint.Constant(Device.OnPlatform<int>(60,40,40)),
        Constraint.RelativeToParent((parent) => { return (Device.Idiom == TargetIdiom.Phone ? parent.Width - 20 :parent.Width * ( Common.Helpers.Settings.ScreenPercentageDialogPopUps/100.00)); }));
        this.Content = relativeLayout;
        }
        
        /// <summary>
        /// Runs next to the button's bound command so that the keyboard is dismissed whichever
        /// button is pressed.
        /// </summary>
        void continueFlowButtonsClicked(object sender, System.EventArgs e)
        {
             DismissKeyboardHack();
        }

        public virtual void DismissKeyboardHack()
        {
            // Moving focus onto the hidden image takes it away from any text entry that holds it.
            HiddenImage.Focus();
        }
    }
}
