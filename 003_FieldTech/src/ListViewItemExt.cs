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
				Image ResultImage = new Image
				{
					WidthRequest = 100,
					HeightRequest = 100,
					Aspect = Aspect.Fill
				};

				ResultImage.SetBinding (Image.SourceProperty, "Image");
				Image overlayText = new Image {
					Aspect = Aspect.Fill,
					HeightRequest = 50, 
					WidthRequest = 50 
				}; 
				overlayText.SetBinding (Image.SourceProperty, "Overlay");

				var xe = (child as AbsoluteLayout);
				// Whatever the item template put in this layout is discarded, so only the photo
				// and overlay are shown.
				xe.Children.Clear ();
				xe.Children.Add (ResultImage);
				// Added after the photo so the overlay is drawn on top of it.
				xe.Children.Add (overlayText);

				// Width and Height are still -1 before layout runs, so these bounds rely on the
				// size requests rather than real sizes.
				AbsoluteLayout.SetLayoutBounds (ResultImage, 
					new Rectangle (0, 0, ResultImage.Width, ResultImage.Height));

				overlayText.VerticalOptions = LayoutOptions.End;
				AbsoluteLayout.SetLayoutBounds (overlayText,
					new Rectangle (0, 0, 50, 50));
			}
			base.OnChildAdded(child);
		}
	}
}
