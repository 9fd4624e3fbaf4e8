/*
 * Shows the current artist's photo and downloads it whenever a new artist is selected. The artist
 * info, the decoded bitmap and the image view are all static, so GetInstance can reset the image
 * and start a download before any view exists. The download or a later OnStart then puts the
 * bitmap into whichever view was created last.
 */
using System;
using System.Linq;
using System.Net.Http;

using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

using GARRITIX.Core.Models;
using GARRITIX.Core.Client;

namespace GARRITIX.Android.Fragments
{
	public class ArtistFragment : global::Android.Support.V4.App.Fragment
	{
		static ArtistFragment instance;

		static GARRITIX.Core.Models.ArtistInfo CurrentInfo { get; set; }

		static Bitmap artistImage = null;

		static ImageView ivArtist;

		public override global::Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			System.Console.WriteLine ("OnCreateView ArtistFragment");
			var view = inflater.Inflate (Resource.Layout.fragment_artist_photo_layout, container, false);
			ivArtist = view.FindViewById<ImageView> (Resource.Id.iv_artist);
			return view;
		}

		/// <summary>
		/// Does nothing until a view exists and the fragment is visible; OnStart calls it again, so
		/// a bitmap that arrived earlier is shown then.
		/// </summary>
		private void SetImage()
		{
			System.Console.WriteLine ("SetImage");
			if (ivArtist == null || !IsVisible) { 
				return;
			}
			if (artistImage != null) {
				System.Console.WriteLine ("artistImage != null");
				ivArtist.SetImageBitmap (artistImage);
			} else {
				ivArtist.SetImageResource (Resource.Drawable.no_artist_image);
			}
		}

		public override void OnStart ()
		{
			base.OnStart ();
			System.Console.WriteLine ("On start artistFragment " + IsVisible);
			SetImage ();
		}

		public override void OnStop ()
		{
			base.OnStop ();
			System.Console.WriteLine ("On stop artistFragment" + IsVisible);
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
			System.Console.WriteLine ("On destroy artistFragment" + IsVisible);
		}

		private static string GetImageUrl () {
			// The image list is used only when its first entry is not one fixed address; the last
			// entry's URL is then returned.
			if (CurrentInfo != null && CurrentInfo.Images != null && CurrentInfo.Images.Count > 0
				&& !CurrentInfo.Images.FirstOrDefault().Url.Equals("http://userserve-ak.last.fm/serve/34/101701043.png")) {
				return CurrentInfo.Images.LastOrDefault().Url;
			}
			return null;
		}

		private async void DownloadImage()
		{
			System.Console.WriteLine ("DownloadImage");
			var url = GetImageUrl ();
			// Without a usable URL (null or shorter than two characters), the bitmap is cleared
			// and the default image is shown.
			if (url == null || url.Length < 2) {
				artistImage = null;
				if (ivArtist != null) {
					ivArtist.SetImageResource (Resource.Drawable.no_artist_image);
				}
				return;
			}

			Answer<byte[]> answerBytes = await new WebClient (). GetImageBytes(url);
			// The artist may change during the await; a finished download whose URL no longer
			// matches the current info is dropped, so it cannot replace the newer artist's image.
			if (answerBytes.HaveError () || !url.Equals(GetImageUrl())) {
				return;
			}

			artistImage = BitmapFactory.DecodeByteArray(answerBytes.Content, 0, answerBytes.Content.Length);
			SetImage ();
		}

		/// <summary>
		/// Switching artist takes the previous bitmap out of the view, recycles it before dropping
		/// it and starts a new download at once.
		/// </summary>
		public static ArtistFragment GetInstance(GARRITIX.Core.Models.ArtistInfo info) {
			if (instance == null || CurrentInfo != info) {
				System.Console.WriteLine ("instance == null");
				CurrentInfo = info;
				if (artistImage != null) {
					if (ivArtist != null) {
						ivArtist.SetImageResource (Resource.Drawable.no_artist_image);
					}
					artistImage.Recycle ();
				}
				artistImage = null;
				instance = new ArtistFragment ();
				instance.DownloadImage ();
				return instance;
			}
			return instance;
		}
	}
}
