/*
 * Restyles the platform SearchView when it is constructed. Both constructors call
 * CustomizeSearchView, which finds the framework's inner plate, text and magnifier views by
 * resource name and recolors them. It also sets a Roboto Light font from the assets and swaps in
 * the app's search icon.
 */
using Android.Content;
using Android.Gestures;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace GARRITIX.Android.Views
{
	public class CustomSearchView: SearchView
	{

		ImageView btnSearch;
		View SearchPlate;
		TextView SearchText;
		Context context;

		public CustomSearchView(Context context) : base (context, null)
		{
			this.context = context;
			CustomizeSearchView ();
		}

		public CustomSearchView(Context context, IAttributeSet attrs) : base (context, attrs)
		{
			this.context = context;
			CustomizeSearchView ();
		}

		void CustomizeSearchView()
		{			
		 	// The inner views are found by their framework resource names, which are resolved to
		 	// ids at run time.
		 	int SearchPlateId = Context.Resources.GetIdentifier("android:id/search_plate", null, null);
			int SearchBtnId = Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
			int SearchTextId = Context.Resources.GetIdentifier("android:id/search_src_text", null, null);

			SearchPlate = FindViewById (SearchPlateId);
			SearchPlate.SetBackgroundColor (Color.White);
			SearchText = FindViewById<TextView> (SearchTextId);
			SearchText.SetTextColor(Color.Black);
			SearchText.SetHintTextColor (Color.LightGray);
			// The context stored by the constructor supplies the assets that hold the font file.
			SearchText.Typeface = Typeface.CreateFromAsset(context.Assets, "Roboto-Light.ttf");

			btnSearch = FindViewById<ImageView>(SearchBtnId);
			btnSearch.SetImageResource(Resource.Drawable.ic_search);
			btnSearch.SetScaleType(ImageView.ScaleType.FitCenter);
		}
	}
}
