/*
 * Shows a cleaned artist biography summary, and shows lastfmIcon only when a summary exists. A
 * static cache holds one fragment and the ArtistInfo it was made for, and GetInstance replaces
 * both when given a different info. Each time the view is built, OnCreateView fills it from that
 * static info through SetInfo.
 */
using System;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.App;

using GARRITIX.Core.Client;
using GARRITIX.Core.Models;

namespace GARRITIX.Android.Fragments
{
	public class AboutFragment : global::Android.Support.V4.App.Fragment
	{
		static AboutFragment instance;

		static GARRITIX.Core.Models.ArtistInfo CurrentInfo { get; set; }

		TextView tvSummary;

		ImageView lastfmIcon;

		public override global::Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			System.Console.WriteLine ("OnCreateView AboutFragment");
			var view = inflater.Inflate (Resource.Layout.fragment_about_layout, container, false);
			tvSummary = view.FindViewById<TextView> (Resource.Id.tv_summary);
			lastfmIcon = view.FindViewById<ImageView> (Resource.Id.lastfm_icon);
			SetInfo ();
			return view;
		}

		void SetInfo()
		{
			if (CurrentInfo != null) {
				// A non-empty summary is stripped of markup and filled across the view; an empty
				// one shows a centred placeholder and hides the icon.
				if (CurrentInfo.ArtistBio.Summary != null && CurrentInfo.ArtistBio.Summary.Length > 0) {
					var summary = DeleteReferences (CurrentInfo.ArtistBio.Summary);
					tvSummary.Text = summary;
					tvSummary.Gravity = global::Android.Views.GravityFlags.Fill;
					lastfmIcon.Visibility = global::Android.Views.ViewStates.Visible;
				} else {
					tvSummary.Text = "No info";
					tvSummary.Gravity = global::Android.Views.GravityFlags.Center;
					lastfmIcon.Visibility = global::Android.Views.ViewStates.Invisible;
				}
			} else {
				tvSummary.Text = "No Info";
				lastfmIcon.Visibility = global::Android.Views.ViewStates.Invisible;
			}
		}

		string DeleteReferences (string summary) {
			// Removes the first "<" to the next ">" after it each pass; stops when no ">" follows
			// the first "<".
			while (summary.Contains ("<") && summary.IndexOf(">", summary.IndexOf("<")) > 0) {
				var first = summary.IndexOf ("<");
				var last = summary.IndexOf(">", first);
				if (last > first) {
					summary = summary.Remove (first, last - first + 1);
				}
			}
			summary = summary.Replace ("&quot;", "");
			summary = summary.Replace ("&quot;", "\"");
			// Cuts the trailing text that starts at "Read more about"; a match at index 0 is left
			// in place.
			var index = summary.IndexOf ("Read more about");
			if (index > 0) {
				summary = summary.Remove (index, summary.Length - index - 1);
			}

			// Scanning from index 1, firstLetter ends up one less than the first non-whitespace
			// position, so all but one leading whitespace character is removed; for example, "
			// Text" gives firstLetter 2 and " Text".
			int firstLetter = 0;
			for (int i = 1; i < summary.Length; i++) {
				if (!summary.ElementAt (i).Equals (' ') && !summary.ElementAt (i).Equals ('\n')
					&& !summary.ElementAt (i).Equals('\t') && !summary.ElementAt (i).Equals('\r')) {
					firstLetter = i - 1;
					break;
				}
			}

			if (firstLetter >= 1) {
				summary = summary.Remove (0, firstLetter);
			}
			summary = '\n' + summary;
			return summary;
		}

		public static AboutFragment GetInstance(GARRITIX.Core.Models.ArtistInfo info) {
			// A different info (compared with !=) or an empty cache creates a new fragment;
			// otherwise the cached one is returned.
			if (instance == null || CurrentInfo != info) {
				CurrentInfo = info;
				instance = new AboutFragment ();
				return instance;
			}
			return instance;
		}
	}
}
