/*
 * Gives the SfListView a custom item factory so that rows built for data items use
 * ListViewItemExt.
 */
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.ListView.XForms;

namespace FieldTech
{
	public class ItemGeneratorExt : ItemGenerator
	{
		public SfListView listView;
		public ItemGeneratorExt(SfListView listView) : base(listView)
		{
			this.listView = listView;
		}

		protected override ListViewItem OnCreateListViewItem(int itemIndex, ItemType type, object data = null)
		{
			// Only data rows get the custom item; other item types use the base generator.
			if (type == ItemType.Item)
				return new ListViewItemExt(listView, data); 
			else
				return base.OnCreateListViewItem(itemIndex, type, data);
		}
	}
}
