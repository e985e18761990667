/*
 * Builds an appointments screen as a stack of dark-blue rows in one RelativeLayout: a title, a
 * date carousel and a provider/resource carousel, with a day view below them. The view creates its
 * own AppointmentControlViewModel as binding context. Each tap gesture is wired to a command on
 * that view model, while label text and visibility come from string-named bindings. On phones, one
 * compact header takes the place of the three rows; it holds the provider and date labels plus
 * expand/collapse icons. On every idiom except tablet, full-size provider and resource pick lists
 * are layered over the day view, and a busy overlay is added last.
 */
using ELLERA.Common.Helpers;
using ELLERA.Common.Models;
using ELLERA.Common.Pages;
using ELLERA.Common.ValueConverters;
using ELLERA.Common.ViewModels;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    class AppointmentControlView : ContentView
    {
        /// <summary>
        /// Shared by every row and by the labels inside them, so the toolbars and their labels form
        /// one unbroken colour band.
        /// </summary>
        static Xamarin.Forms.Color BlueBackgroundColor = Helpers.Color.DarkBlueBackground.ToFormsColor();
        static Xamarin.Forms.Color HyperlinkColor = Helpers.Color.White.ToFormsColor();

        /// <summary>
        /// Created on every idiom but placed in the layout only outside phones; on phones it stays
        /// empty and unplaced, yet the day view height constraint still subtracts its Height.
        /// </summary>
        public LRCToolbarView<AppointmentControlViewModel> titleTb;
        /// <summary>
        /// Created on every idiom so the day view constraints can refer to it, but filled and
        /// placed only on phones.
        /// </summary>
        public LRCToolbarView<AppointmentControlViewModel> lcrPhoneHeader;

        /// <summary>
        /// Yields null if BindingContext is later set to another type; the constructor assigns the
        /// context before any read of this property.
        /// </summary>
        AppointmentControlViewModel ViewModel => BindingContext as AppointmentControlViewModel;

        /// <summary>
        /// Font size depends on idiom: phones get HomePage.IconFontSize, other idioms
        /// HomePage.LabelFontSize. Being static, it needs no instance of the view.
        /// </summary>
        public static Label MakeTitleLabel()
        {
            return new Label
            {
                Text = "Appointments",
                BackgroundColor = BlueBackgroundColor,
                Font = Font.SystemFontOfSize(Device.Idiom == TargetIdiom.Phone ? HomePage.IconFontSize : HomePage.LabelFontSize, FontAttributes.Bold),
                TextColor = Helpers.Color.White.ToFormsColor(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        public AppointmentControlView()
        {
            // Must come first, because every toolbar, gesture command and the day view below read
            // this instance. Commands are fetched once here, so a later change of BindingContext
            // would leave taps bound to the old view model while string bindings follow the new
            // one.
            BindingContext = new AppointmentControlViewModel();
            var mainRelativeLayout = new RelativeLayout();

            // Title row
            titleTb = new LRCToolbarView<AppointmentControlViewModel>(BindingContext as AppointmentControlViewModel, true, false, true);

            if (Device.Idiom != TargetIdiom.Phone)
            {
                titleTb.AddToobarView(MakeTitleLabel(), LRCPosition.Center);

                // The top inset is chosen per platform with Device.OnPlatform, whose arguments are
                // in iOS, Android, Windows Phone order.
                titleTb.Padding = Device.Idiom == TargetIdiom.Phone
                    ? new Thickness(10, Device.OnPlatform(25, 5, 5), 10, 5)
                    : new Thickness(10, Device.OnPlatform(30, 10, 10), 10, 13);

                titleTb.BackgroundColor = BlueBackgroundColor;

                // Pinned at 0,0 and stretched to the parent width; the null height lets the
                // toolbar size itself, and the rows below chain off its Y plus Height.
                mainRelativeLayout.Children.Add(titleTb, 
                    Constraint.Constant(0), 
                    Constraint.Constant(0), 
                    Constraint.RelativeToParent((parent) => { return parent.Width; }), 
                    null);
            }

            // Shared height for all four carousel arrows.
            var imageHeight = 24;

            // Date row
            var leftDateImage = new Image { Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("left_arrow_E5EEF3.png"), ImageSource.FromFile("left_arrow_E5EEF3.png"), ImageSource.FromFile("left_arrow_E5EEF3.png")), VerticalOptions = LayoutOptions.CenterAndExpand };
            leftDateImage.HeightRequest = imageHeight;
            leftDateImage.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).LeftDateSelectedCommand });

			var dateLabel = new Label { TextColor = HyperlinkColor };
			dateLabel.BackgroundColor = BlueBackgroundColor;
            dateLabel.Font = Font.SystemFontOfSize(HomePage.LabelFontSize);
            dateLabel.XAlign = TextAlignment.Center;
            dateLabel.YAlign = TextAlignment.End;
            
            // The text follows the view model property named SelectedDateOrRange. The string must
            // match that name exactly, because a wrong path fails silently and leaves the label
            // empty.
            dateLabel.SetBinding(Label.TextProperty, "SelectedDateOrRange");
            dateLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).SelectDateCommand });

            var rightDateImage = new Image { Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("right_arrow_E5EEF3.png"), ImageSource.FromFile("right_arrow_E5EEF3.png"), ImageSource.FromFile("right_arrow_E5EEF3.png")), VerticalOptions = LayoutOptions.CenterAndExpand };
            rightDateImage.HeightRequest = imageHeight;
            rightDateImage.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).RightDateSelectedCommand });

            // Built on every idiom; on phones its date label is also added to lcrPhoneHeader.
            var dateTb = new LRCToolbarView<AppointmentControlViewModel>(BindingContext as AppointmentControlViewModel, true, false, true);

            dateTb.AddToobarView(leftDateImage, LRCPosition.Left);
            dateTb.AddToobarView(dateLabel, LRCPosition.Center);
            dateTb.AddToobarView(rightDateImage, LRCPosition.Right);
            dateTb.Padding = Device.Idiom == TargetIdiom.Phone ? new Thickness(10, 0, 10, 10) : new Thickness(20, 10, 20, 10);
            dateTb.BackgroundColor = BlueBackgroundColor;

            if (Device.Idiom != TargetIdiom.Phone)
            {
                // Chained under the title row: same X, with Y at the title's bottom edge.
                mainRelativeLayout.Children.Add(dateTb,
                    Constraint.RelativeToView(titleTb, (parent, sibling) => { return sibling.X; }),
                    Constraint.RelativeToView(titleTb, (parent, sibling) => { return sibling.Y + sibling.Height; }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    null);
            }

            // Providers row
            var leftResourceImage = new Image { Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("left_arrow_E5EEF3.png"), ImageSource.FromFile("left_arrow_E5EEF3.png"), ImageSource.FromFile("left_arrow_E5EEF3.png")), VerticalOptions = LayoutOptions.CenterAndExpand };
            leftResourceImage.HeightRequest = imageHeight;
            leftResourceImage.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).LeftProviderSelectedCommand });
            // Both provider arrows show only while the property named by
            // IsProviderCarouselActivePropertyName is true; the label in between stays visible
            // either way.
            leftResourceImage.SetBinding(Image.IsVisibleProperty, AppointmentControlViewModel.IsProviderCarouselActivePropertyName);

            var providerLabel = new Label { TextColor = HyperlinkColor };
            providerLabel.BackgroundColor = BlueBackgroundColor;
            providerLabel.Font = Font.SystemFontOfSize(HomePage.LabelFontSize);
            providerLabel.XAlign = TextAlignment.Center;
            providerLabel.YAlign = TextAlignment.End;
            // Word wrapping lets a long provider or resource name grow the row in height instead
            // of being cut off.
            providerLabel.LineBreakMode = LineBreakMode.WordWrap;
            providerLabel.SetBinding(Label.TextProperty, "SelectedProviderOrResource");
            providerLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).SelectProviderOrResourceCommand });

            var rightResourceImage = new Image { Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("right_arrow_E5EEF3.png"), ImageSource.FromFile("right_arrow_E5EEF3.png"), ImageSource.FromFile("right_arrow_E5EEF3.png")), VerticalOptions = LayoutOptions.CenterAndExpand };
            rightResourceImage.HeightRequest = imageHeight;
            rightResourceImage.GestureRecognizers.Add(new TapGestureRecognizer() { Command = (BindingContext as AppointmentControlViewModel).RightProviderSelectedCommand });
            rightResourceImage.SetBinding(Image.IsVisibleProperty, AppointmentControlViewModel.IsProviderCarouselActivePropertyName);

            var providerResourceTb = new LRCToolbarView<AppointmentControlViewModel>(BindingContext as AppointmentControlViewModel, true, false, true);

            providerResourceTb.AddToobarView(leftResourceImage, LRCPosition.Left);
            providerResourceTb.AddToobarView(providerLabel, LRCPosition.Center);
            providerResourceTb.AddToobarView(rightResourceImage, LRCPosition.Right);
            providerResourceTb.Padding = Device.Idiom == TargetIdiom.Phone ? new Thickness(10, 10, 10, 20) : new Thickness(20, 10, 20, 10);
            providerResourceTb.BackgroundColor = BlueBackgroundColor;

            if (Device.Idiom != TargetIdiom.Phone)
            {
                // Chained under the date row, so the three rows stack in order: title, date,
                // providers.
                mainRelativeLayout.Children.Add(providerResourceTb,
                    Constraint.RelativeToView(dateTb, (parent, sibling) => { return sibling.X; }),
                    Constraint.RelativeToView(dateTb, (parent, sibling) => { return sibling.Y + sibling.Height; }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    null);
            }

            lcrPhoneHeader = new LRCToolbarView<AppointmentControlViewModel>(BindingContext as AppointmentControlViewModel, true, false, true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Device.OnPlatform returns 26 on iOS and 24 on Android and Windows Phone; the
                // value is used as the icon height.
                var arrowWidth = Device.OnPlatform<int>(26, 24, 24);
                // The same label instances that the date and provider toolbars received are added
                // here, so phones show them in a single header.
                lcrPhoneHeader.AddToobarView(providerLabel, LRCPosition.Left);
                lcrPhoneHeader.AddToobarView(dateLabel, LRCPosition.Center);

                var pcOpen = new Image
                {
                    Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("pc_open.png"), ImageSource.FromFile("pc_open.png"), ImageSource.FromFile("pc_open.png")),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = arrowWidth,
                    GestureRecognizers = { new TapGestureRecognizer() { Command = ViewModel.CollapseCommand } }
                };
                // Shown while IsCollapseVisible is true; tapping it runs CollapseCommand.
                pcOpen.SetBinding(Image.IsVisibleProperty, "IsCollapseVisible");
                lcrPhoneHeader.AddToobarView(pcOpen, LRCPosition.Right);

                var pcClosed = new Image
                {
                    Source = Device.OnPlatform(ImageSource.FromFile("pc_closed.png"), ImageSource.FromFile("pc_closed.png"), ImageSource.FromFile("pc_closed.png")),
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = arrowWidth,
                    GestureRecognizers = { new TapGestureRecognizer() { Command = ViewModel.ExpandCommand } }
                };
                // The reverse converter shows this icon exactly when pcOpen is hidden, so only one
                // of the two images occupies the Right slot at a time.
                pcClosed.SetBinding(Image.IsVisibleProperty, new Binding("IsCollapseVisible", converter: new ReverseBooleanConverter()));
                lcrPhoneHeader.AddToobarView(pcClosed, LRCPosition.Right);

                lcrPhoneHeader.Padding = new Thickness(5, 5, 5, 10);
                lcrPhoneHeader.BackgroundColor = BlueBackgroundColor;

                // Takes the top position that titleTb holds on other idioms.
                mainRelativeLayout.Children.Add(lcrPhoneHeader,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    null);
            }

            // The day view receives both the parent view model and its OneDayViewModel.
            var dayView = new DayView(BindingContext as AppointmentControlViewModel, ViewModel.OneDayViewModel);
            var dayViewContainer = new ContentView { Content = dayView };
            // Shown and hidden by the same IsCollapseVisible flag that switches the phone header
            // icons.
            dayViewContainer.SetBinding(ContentView.IsVisibleProperty, "IsCollapseVisible");

            // Anchored to the last header row for the idiom and kept 2 units below it. Outside
            // phones, with a parent of 800, a title of 60, a date row of 50 and a provider row of
            // 50, Y is 110 + 50 + 2 = 162. The height is 800 − 50 − 50 − 60 − 2 = 638, so the
            // bottom lands exactly at 800. On phones the anchor is lcrPhoneHeader, but the heights
            // of dateTb and titleTb are still subtracted.
            mainRelativeLayout.Children.Add(dayViewContainer,
                Constraint.RelativeToView(Device.Idiom == TargetIdiom.Phone ? lcrPhoneHeader : providerResourceTb, (parent, sibling) => { return sibling.X + 0; }),
                Constraint.RelativeToView(Device.Idiom == TargetIdiom.Phone ? lcrPhoneHeader : providerResourceTb, (parent, sibling) => { return sibling.Y + sibling.Height + 2; }),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToView(Device.Idiom == TargetIdiom.Phone ? lcrPhoneHeader : providerResourceTb, (parent, sibling) => { return parent.Height - sibling.Height - dateTb.Height - titleTb.Height - 2; }));


            // Popup elements
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                // Runs on every idiom except tablet. Later children draw over earlier ones, so
                // this list, sized to the whole parent, covers the headers and the day view
                // whenever IsProviderListVisible is true. The view model's
                // ProcessSelectedProvidersAsync is passed in as the handler for the selection.
                var providerList = new PopupListView<ProviderInfo>(ViewModel.ProcessSelectedProvidersAsync);
                var providerListContainer = new ContentView { Content = providerList };
                providerListContainer.SetBinding(ContentView.IsVisibleProperty, "IsProviderListVisible");
                mainRelativeLayout.Children.Add(providerListContainer, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

                // Works like the provider list, but is shown by IsResourceListVisible and passes
                // selected resources to ProcessSelectedResourcesAstync.
                var resourceList = new PopupListView<ResourceInfo>(ViewModel.ProcessSelectedResourcesAstync);
                var resourceListContainer = new ContentView { Content = resourceList };
                resourceListContainer.SetBinding(ContentView.IsVisibleProperty, "IsResourceListVisible");
                mainRelativeLayout.Children.Add(resourceListContainer, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

            }


            // The busy indicator, on top of everything else.
            var pleaseWaitView = new PleaseWaitView(BindingContext as BaseViewModel, "Loading Data");
            // It covers the whole parent, and because it is the last child added, it draws above
            // the popup lists as well.
            mainRelativeLayout.Children.Add(pleaseWaitView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Every row, popup and overlay above is a child of this single RelativeLayout, which
            // becomes the view's only content.
            Content = mainRelativeLayout;
        }
    }
}
