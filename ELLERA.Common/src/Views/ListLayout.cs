/*
 * Shows one generated view per item of a bound collection, stacked top to bottom. Setting
 * ItemSource clears and rebuilds the children: phones get ChargeReviewSectionPhoneView items,
 * other idioms get ChargeReviewSectionView items. Each item's BindingContext is set to its source
 * element. The layout pass then places the visible children and sets HeightRequest to fit them.
 */
using System.Linq;
using System.Collections;
using Xamarin.Forms;

namespace ELLERA.Common.Views
{
	public class ListLayout : Layout<View>
	{
		public ListLayout()
		{
			Padding = (Device.Idiom == TargetIdiom.Phone) ? new Thickness(0, 0, 0, 0) : new Thickness(20, 0, 20, 20);
		}

		public static readonly BindableProperty ItemSourceProperty =
			BindableProperty.Create(
				"ItemSource",
				typeof(IEnumerable),
				typeof(ListLayout),
				null,
				BindingMode.OneWay,
				null,
				(bindable, oldvalue, newvalue) => ((ListLayout)bindable).OnItemSourceChanged(),
				null,
				null
			);

		public IEnumerable ItemSource
		{
			get
			{ return (IEnumerable)GetValue(ItemSourceProperty); }
			set { SetValue(ItemSourceProperty, value); }
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			var yRequested = 0.0;
			var currentY = y;
			var currentX = x;

			var visibleChildren = Children.Where(c => c.IsVisible);

			// Each visible child is given the full width and its requested height, then 20 units
			// of spacing follow, even after the last child. For example, children requesting 100
			// and 50 go at y and y + 120, giving a total of 190.
			foreach (var c in visibleChildren)
			{
				var size = c.GetSizeRequest(width, height);
				var elementRequestedW = size.Request.Width;
				var elementRequestedH = size.Request.Height;

				var itemRegion = new Rectangle(currentX, currentY, width, elementRequestedH);
				LayoutChildIntoBoundingRegion(c, itemRegion);

				currentY += elementRequestedH + 20;
				yRequested += elementRequestedH + 20;
			}

			// The total starts from 0 rather than y, so it counts only content height.
			HeightRequest = yRequested;
		}

		void OnItemSourceChanged()
		{
			// Children are cleared first, so a null source leaves the layout empty.
			Children.Clear();

			if (ItemSource == null)
				return;

			foreach (var item in ItemSource)
			{
				if (Device.Idiom == TargetIdiom.Phone)
				{
					var itemPhoneTemplate = new ChargeReviewSectionPhoneView();
					itemPhoneTemplate.BindingContext = item;
					Children.Add(itemPhoneTemplate);
				}
				else
				{
					var itemTemplate = new ChargeReviewSectionView();
					itemTemplate.BindingContext = item;
					Children.Add(itemTemplate);
				}
			}
		}
	}
}
