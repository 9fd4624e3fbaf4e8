/*
 * Renders one introduction page. NewInstance stores the title, icon, text and GIF asset name in
 * fields. OnCreateView then picks the GIF layout for pages 1, 2 and 4 or the static-icon layout
 * for the others, and fills in title and text. Only page 4's text is parsed as HTML, with this
 * fragment acting as the image getter that maps img names to drawables.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.IO;
using GARRITIX.Android.Views;

namespace GARRITIX.Android
{
	public class InstructionFragment : Fragment, Html.IImageGetter
	{
		string _title;
		int _imageIcon;
		string _imageName;
		string _text;
		int _pageNumber;
		bool hasAnimation;

		GifImageView animImage;

		public static InstructionFragment NewInstance (int pageNumber, string title, int imageIcon, string text, string imageIconName)
		{
			InstructionFragment item = new InstructionFragment ();
			item._title = title;
			item._imageIcon = imageIcon;
			item._text = text;
			item._pageNumber = pageNumber;
			item._imageName = imageIconName;

			#region animation

			// These are the pages whose IconNames entry names a GIF asset.
			if (pageNumber == 1 || pageNumber == 2 || pageNumber == 4)
				item.hasAnimation = true;

			#endregion

			return item;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			System.Console.WriteLine ("OnCreateView InstructionFragment: " + _pageNumber);
			View view = null;

			// Recomputed from the page number, so the choice of layout follows _pageNumber even if
			// hasAnimation was not set through NewInstance.
			if (_pageNumber == 1 || _pageNumber == 2 || _pageNumber == 4)
				hasAnimation = true;

			if (hasAnimation) {
				
				view = inflater.Inflate (Resource.Layout.InstructionFragmentGif, container, false);

				animImage = view.FindViewById<GifImageView> (Resource.Id.ivInstructionsGif);
				if (animImage != null) {
					// The handler, attached before SetImage is called, opens the page's GIF from
					// the assets by name and awaits the view's Initialize with that stream.
					animImage.Image += async () =>
					{	
						var stream = Resources.Assets.Open (_imageName);
						await animImage.Initialize(stream);
					}; 
					animImage.SetImage ();
					animImage.Visibility = ViewStates.Visible;
				}

			} else {
				view = inflater.Inflate (Resource.Layout.InstructionFragment, container, false);
				
				ImageView ivIcon = view.FindViewById<ImageView> (Resource.Id.ivInstructionIcon);
				ivIcon.SetImageResource (_imageIcon);
			}

			TextView tvTitle = view.FindViewById<TextView> (Resource.Id.tvInstructionTitle);
			TextView tvText = view.FindViewById<TextView> (Resource.Id.tvInstructionText);

			tvTitle.Text = _title;
			// Only the last page's text contains img tags, so only it goes through FromHtml; the
			// other texts are set as plain text, which keeps their \n line breaks.
			if (_pageNumber == 4)
				tvText.TextFormatted = Html.FromHtml (_text, this, null);
			else
				tvText.Text = _text;

			return view;
		}

		public override void OnResume ()
		{
			base.OnResume ();
		}

		/// <summary>
		/// Same name-to-resource mapping as the about screen plus share.png, but the drawable is
		/// used as is, without an oval, and laid out as a square of its intrinsic height.
		/// </summary>
		public Drawable GetDrawable (string source)
		{
			int id = 0;
			if (source.Equals ("add.png")) {
				id = Resource.Drawable.ic_action_add;
			}
			if (source.Equals ("like.png")) {
				id = Resource.Drawable.likes_subscribe;
			}
			if (source.Equals ("dislike.png")) {
				id = Resource.Drawable.dislikes_subscribe;
			}
			if (source.Equals ("share.png")) {
				id = Resource.Drawable.ic_share_night;
			}

			Drawable d = Resources.GetDrawable (id);
			d.SetBounds (0, 0, d.IntrinsicHeight, d.IntrinsicHeight);
			return d;
		}
	}
}
