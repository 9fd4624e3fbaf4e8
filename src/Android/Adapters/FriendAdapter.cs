/*
 * Supplies list rows for FriendItem entries; each row shows a name and an avatar cropped to a
 * 50x50 circle by GetRoundedShape. A row is inflated from PopupLayout only when no recycled view
 * is passed in. GetItem always returns null, and an item's id is just its position.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using GARRITIX.Android.Activities;
using System.Linq;

namespace  GARRITIX.Android.Adapters
{
	public class FriendAdapter: BaseAdapter
	{
		List<FriendItem> friends;
		Activity activity;
		LayoutInflater inflater;

		public FriendAdapter (Activity activity, List<FriendItem> friends) 
		{
			this.activity = activity;
			this.friends = friends;
			// The inflater is created once from the activity's base context and reused for every
			// row.
			inflater = LayoutInflater.From(activity.BaseContext);
		}

		public override int Count 
		{ 
			get { return friends.Count; }  
		}

		public override Java.Lang.Object GetItem (int position) 
		{
			return null;
		}

		public override long GetItemId (int position) 
		{
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			FriendItem item = friends.ElementAt(position);

			// A recycled row keeps its views; only its text and image are overwritten below.
			if(convertView == null) {
				convertView = inflater.Inflate(Resource.Layout.PopupLayout, parent, false);
			}

			TextView tvName = convertView.FindViewById<TextView>(Resource.Id.tvFirend_bottom);
			tvName.Text = item.itemName;
			ImageView ivAvatar = convertView.FindViewById<ImageView>(Resource.Id.imFriend_bottom);
			ivAvatar.SetImageBitmap(GetRoundedShape(item.image));
			return convertView;
		}
		/// <summary>
		/// Scales the whole source into a 50x50 bitmap clipped to a circle centered at (24.5, 24.5)
		/// with radius 25; a null source yields null.
		/// </summary>
		public Bitmap GetRoundedShape(Bitmap sourceBitmap) {
			if(sourceBitmap == null) return null;
			int targetWidth = 50;
			int targetHeight = 50;
			Bitmap targetBitmap = Bitmap.CreateBitmap(targetWidth, 
				targetHeight,Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(targetBitmap);
			Path path = new Path();
			path.AddCircle(((float) targetWidth - 1) / 2,
				((float) targetHeight - 1) / 2,
				(Math.Min(((float) targetWidth), 
					((float) targetHeight)) / 2),
				Path.Direction.Ccw);
			
			canvas.ClipPath(path);
			canvas.DrawBitmap(sourceBitmap, 
				new Rect(0, 0, sourceBitmap.Width,
					sourceBitmap.Height), 
				new Rect(0, 0, targetWidth, targetHeight), 
				null);
			return targetBitmap;
		}
	}
}
