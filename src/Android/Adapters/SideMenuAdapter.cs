/*
 * Binds a list of side menu items to rows that show each item's name and image. The first row's
 * image is cropped to a 50×50 circle; every other image is shown as given. GetItem returns null,
 * so callers work with positions and the item ids, which equal the positions.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.Res;
using System.Linq;

namespace GARRITIX.Android.Adapters
{
	public class SideMenuAdapter:BaseAdapter
	{
		List<Activities.Base.SideMenuItem> items;
		Activity activity;
		public SideMenuAdapter(Activity activity, List<Activities.Base.SideMenuItem> items)
		{
			this.items = items;
			this.activity = activity;
		}

		public override int Count {
			get {
				return items.Count;
			}
		}

		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position) {
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = items.ElementAt (position);
			var view = convertView;
			// A recycled convertView is reused, and only a missing one is inflated; both cases are
			// then filled the same way.
			if (view == null) {
				System.Console.WriteLine ("SideMenuAdapter view==null");
				view = activity.LayoutInflater.Inflate (Resource.Layout.listview_side_menu_item, parent, false);
			}
			var tvItemName = view.FindViewById<TextView> (Resource.Id.tvItemName);
			var ivItem = view.FindViewById<ImageView> (Resource.Id.ivItem);
			tvItemName.Text = item.itemName;
			// Only position 0 is rounded, so a name-only item at that position passes a null
			// bitmap through GetRoundedShape unchanged.
			if (position == 0) {
				// Make rounded image
				ivItem.SetImageBitmap (GetRoundedShape(item.image));
			} else {
				ivItem.SetImageBitmap (item.image);
			}

			return view;
		}

		public Bitmap GetRoundedShape(Bitmap sourceBitmap) {
			if (sourceBitmap == null)
				return null;
			int targetWidth = 50;
			int targetHeight = 50;
			Bitmap targetBitmap = Bitmap.CreateBitmap(targetWidth, 
				targetHeight,Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(targetBitmap);
			Path path = new Path();
			// The circle is centred at (24.5, 24.5) with radius 25, so it spans the whole 50×50
			// target.
			path.AddCircle(((float) targetWidth - 1) / 2,
				((float) targetHeight - 1) / 2,
				(Math.Min(((float) targetWidth), 
					((float) targetHeight)) / 2),
				Path.Direction.Ccw);

			// The clip must be set before drawing, so that pixels outside the circle stay
			// transparent in the ARGB bitmap.
			canvas.ClipPath(path);
			// The whole source is scaled into the 50×50 rectangle without keeping its aspect
			// ratio; a 200×100 image is squeezed to half its width and a quarter of its height.
			canvas.DrawBitmap(sourceBitmap, 
				new Rect(0, 0, sourceBitmap.Width,
					sourceBitmap.Height), 
				new Rect(0, 0, targetWidth,
					targetHeight), null);
			return targetBitmap;
		}

	}
}
