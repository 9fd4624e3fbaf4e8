/*
 * Holds one side menu entry's label and bitmap; the name-only constructor leaves the image null.
 */
using Android.Graphics;

namespace GARRITIX.Android.Activities.Base
{
	public class SideMenuItem
	{
		public string itemName;
		public Bitmap image;

		public SideMenuItem(string name, Bitmap img)
		{
			itemName = name;
			image = img;
		}

		public SideMenuItem(string name)
		{
			itemName = name;
		}
	}
}
