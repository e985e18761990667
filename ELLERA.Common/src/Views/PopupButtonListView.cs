/*
 * Builds a content view whose only content is a single-cell grid holding an outlined, translucent
 * black frame with an empty label, so the view can cover whatever page it is laid over.
 */
using ELLERA.Common.Models;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
    class PopupButtonListView : ContentView
    {
        public PopupButtonListView()
        {
            //  We need to ensure we can completely cover underlying page.  So placing the popup listview inside a grid with one enry.

            var listViewHolder = new Frame
            {
                Content = new Label { Text = "" },
                OutlineColor = Color.FromRgb(6, 104, 207),
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.4),
                HasShadow = true,
            };

            var someGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            someGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            someGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            someGrid.BackgroundColor = Color.Transparent;
            someGrid.ColumnSpacing = 1;
            someGrid.RowSpacing = 1;
            someGrid.Padding = 0;
            // One star-sized row and column make the frame fill the whole grid; no list or buttons
            // are added here.
            someGrid.Children.Add(listViewHolder, 0, 0);

            this.Content = someGrid;
        }
    }
}
