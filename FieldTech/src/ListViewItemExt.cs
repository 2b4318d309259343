/*
 * Replaces the content of each data row's AbsoluteLayout with two images bound to the Image and
 * Overlay properties of the row's binding context; the 50x50 overlay is added after, and so drawn
 * above, the 100x100 image at the top-left corner.
 */
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace FieldTech
{
	public class ListViewItemExt : ListViewItem
	{
		private SfListView listView;
		private object data;
		public ListViewItemExt(SfListView listView, object data)
		{
			this.listView = listView;
			this.data = data;
		}

		protected override void OnChildAdded(Element child)
		{
			if (child is AbsoluteLayout)
			{
				Image resultImage = new Image
				{
					WidthRequest = 100,
					HeightRequest = 100,
					Aspect = Aspect.Fill
				};

				resultImage.SetBinding (Image.SourceProperty, "Image");
				Image overlayImage = new Image {
					Aspect = Aspect.Fill,
					HeightRequest = 50, 
					WidthRequest = 50 
				}; 
				overlayImage.SetBinding (Image.SourceProperty, "Overlay");

				var layout = child as AbsoluteLayout;
				// Clearing first drops the layout's existing children, so only the two bound
				// images remain in the row.
				layout.Children.Clear ();
				layout.Children.Add (resultImage);
				layout.Children.Add (overlayImage);

				AbsoluteLayout.SetLayoutBounds (resultImage, 
					new Rectangle (0, 0, resultImage.Width, resultImage.Height));

				overlayImage.VerticalOptions = LayoutOptions.End;
				AbsoluteLayout.SetLayoutBounds (overlayImage,
					new Rectangle (0, 0, 50, 50));
			}
			// Children that are not an AbsoluteLayout go straight to the base handling.
			base.OnChildAdded(child);
		}
	}
}
