/*
 * Pairs a friend's display name with an avatar bitmap for rows built by FriendAdapter.
 */
using Android.Graphics;

namespace GARRITIX.Android.Activities
{
	public class FriendItem
	{
		public Bitmap image;
		public string itemName;

		public FriendItem (string name, Bitmap img) 
		{
			itemName = name;
			image = img;
		}
	}
}
