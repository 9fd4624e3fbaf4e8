/*
 * Lists songs by the current track's artist, leaving out results whose title contains the current
 * title. GetInstance keeps a single static fragment and a static result list, and replaces both
 * when the audio changes. OnStart either runs the search or shows the cached list. Search drops
 * its result when a newer instance has taken over. Tapping a row asks the hosting PlayerActivity's
 * service to play the track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARRITIX.Android.Adapters;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using GARRITIX.Core.Client;
using GARRITIX.Core.Models;
using System.Threading.Tasks;

namespace GARRITIX.Android.Fragments
{
	public class SongsFragment:Fragment
	{
		/// <summary>
		/// Set only by GetInstance; GetSongs and DeletePlayingSong read it, so GetInstance must run
		/// before the fragment starts.
		/// </summary>
		static Audio CurrentAudio{ get; set;}

		static SongsFragment instance;
		ListView lvSongs;
		/// <summary>
		/// Static, so results outlive view recreation; GetInstance clears it when the audio
		/// changes.
		/// </summary>
		static List<Audio> songs;
		ProgressBar pbSearching;
		TextView tvNoAudio;
		/// <summary>
		/// Per instance: once a search has finished, later starts go to SetSongs even if no songs
		/// were found.
		/// </summary>
		bool searched = false;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			Console.WriteLine ("OnCreateView SongsFragment");
			var view = inflater.Inflate (Resource.Layout.fragment_songs, container, false);
			lvSongs = view.FindViewById<ListView> (Resource.Id.lvSongs);
			tvNoAudio = view.FindViewById<TextView> (Resource.Id.tvNoAudio);
			pbSearching = view.FindViewById<ProgressBar> (Resource.Id.pbSearching);
			return view;
		}

		public void OnListViewItemClick (object sender, AdapterView.ItemClickEventArgs e) {
			Console.WriteLine("clicked on "+songs.ElementAt (e.Position).Title);
			var item = songs.ElementAt (e.Position);
			Activities.PlayerActivity playerActivity = (Activities.PlayerActivity)this.Activity;
			// The key joins owner and audio ids, e.g. owner 5 and audio 42 give "5_42"; the cast
			// requires the fragment to be hosted by PlayerActivity.
			playerActivity.service.AddAndPlayAudio (item.OwnerId+"_"+item.AudioId);

		}

		public override void OnStart ()
		{
			base.OnStart ();
			// Subscribing here and unsubscribing in OnStop keeps exactly one handler attached
			// while started.
			lvSongs.ItemClick += OnListViewItemClick;
			Console.WriteLine ("On start songsFragment "+IsVisible);
			if (songs == null && !searched)
				GetSongs ();
			else 
			{
				Console.WriteLine("OnCreateView SongsFragment going to setsongs");
				SetSongs ();
			}
		}

		public override void OnStop ()
		{
			Console.WriteLine ("On stop songsFragment " + IsVisible);
			lvSongs.ItemClick -= OnListViewItemClick;
			base.OnStop ();
		}

		void ShowProgressBar (bool show)
		{
			// The bar and the list are always shown opposite each other.
			if (show) {
				pbSearching.Visibility = ViewStates.Visible;
				lvSongs.Visibility = ViewStates.Gone;
			}
			else {
				pbSearching.Visibility = ViewStates.Gone;
				lvSongs.Visibility = ViewStates.Visible;
			}
		}

		async Task<bool> Search (string searchParam)
		{
			ShowProgressBar (true);
			Answer<List<Audio>> answer = await new WebClient ().SearchAudio (searchParam, true, 2, 11);
			// A search for a track that has since been replaced leaves the shared list alone.
			if (instance != this) {
				return false;
			}
			// On an error or an empty result, the no-audio text is shown and the shared list is
			// left as it was.
			if (answer == null || answer.HaveError ()) {
				ShowProgressBar (false);
				tvNoAudio.Visibility = ViewStates.Visible;
				lvSongs.Visibility = ViewStates.Gone;
				return false;
			}
			if (answer.Content.Count == 0) {
				ShowProgressBar (false);
				tvNoAudio.Visibility = ViewStates.Visible;
				lvSongs.Visibility = ViewStates.Gone;
				return false;
			}
			tvNoAudio.Visibility = ViewStates.Gone;
			// Replaces the shared list with the result, after the playing track's matches are
			// removed.
			songs = DeletePlayingSong (answer.Content);
			ShowProgressBar (false);
			return true;
		}

		List<Audio> DeletePlayingSong (List<Audio> audios) {
			// Matching is case-insensitive substring: current title "Song" removes "Song (Live)"
			// and "my song".
			var currentTitle = CurrentAudio.Title.ToLower ();
			List<Audio> deleteAudios = new List<Audio> ();
			foreach (var a in audios) {
				var toSearch = a.Title.ToLower ();
				if (toSearch.Contains (currentTitle)) {
					deleteAudios.Add (a);
				}
			}
			if (deleteAudios == null)
				return audios;
			// Matches are collected first and removed afterwards, because changing a list during
			// its own foreach throws; the passed list is changed in place and returned.
			foreach (var a in deleteAudios) {
				audios.Remove (a);
				Console.WriteLine ("removed=" + a.Title);
			}
			return audios;
		}

		void Print (List<Audio> audios)
		{			
			Console.WriteLine ("Results:");
			if (audios == null) {
				Console.WriteLine ("audios == null");
				return;
			}
			if (audios.Count == 0) {
				Console.WriteLine ("audios.Count == 0");
				return;
			}
			foreach (var a in audios) {
				a.Print ();
			}
		}

		/// <summary>
		/// Async void: the search result is ignored, and searched is set even when the search failed,
		/// so later starts show the cached state instead of searching again.
		/// </summary>
		async void GetSongs()
		{			
			// Searches by the current track's artist; the Boolean result is not used.
			Console.WriteLine ("Get songs for "+CurrentAudio.Artist);
			await Search (CurrentAudio.Artist);
			searched = true;

			SetSongs ();
		}

		void SetSongs()
		{
			// Does nothing while hidden; the next OnStart calls it again.
			if (!IsVisible) {
				Console.WriteLine ("Songs fragment not visible");
				return;
			}
			Console.WriteLine("setSongs");
			ShowProgressBar (false);
			if (songs == null || songs.Count == 0) {
				tvNoAudio.Visibility = ViewStates.Visible;
				lvSongs.Visibility = ViewStates.Gone;

			}else {
				// A new adapter is built over the shared list each time.
				SongsAdapter adapter = new SongsAdapter (this.Activity, songs);
				lvSongs.Adapter = adapter;
			}
		}

		public static SongsFragment GetInstance(Audio audio)
		{
			// When instance is null, the Equals call is skipped, so the first call never touches
			// an unset CurrentAudio; clearing songs makes the new instance search.
			if (instance == null || !CurrentAudio.Equals(audio)) {
				instance = new SongsFragment ();
				CurrentAudio = audio;
				songs = null;
			} else {
				Console.WriteLine ("old instance");
			}
			return instance;
		}
	}
}
