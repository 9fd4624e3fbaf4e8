/*
 * Music search screen shown inside the side-menu layout. A submitted query runs an asynchronous
 * audio search, the results fill a list with a count footer, and tapping a track stores its id in
 * shared preferences and closes the screen. OnCreate builds the views and the client, and OnStart
 * and OnStop attach and detach the three event handlers. The audios field keeps the last result
 * list so list positions map back to tracks, and drawer items close this screen, open another one
 * without animation, or log out.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Android.Views.InputMethods;
using Android.Content.PM;

using GARRITIX.Android.Adapters;
using GARRITIX.Android.Activities.Base;

using GARRITIX.Core.Client;
using GARRITIX.Core.Models;

namespace GARRITIX.Android.Activities
{
	[Activity(Label = "", Theme= "@style/SideMenuStyle", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SearchActivity : SideMenuSupportActivity
	{
		public static readonly string ADDED_AUDIO = "added_audio";

		private ListView lvResult;

		private WebClient webclient;

		private ProgressBar pbSearching;

		private SearchView searchView;

		private TextView tvCount;

		private LayoutInflater inflater;

		/// <summary>
		/// Results of the latest search, in the same order as the list rows; replaced with an empty
		/// list when a search fails or finds nothing.
		/// </summary>
		private List<GARRITIX.Core.Models.Audio> audios;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			activityTitle.Text = "Поиск музыки";

			// InitViews reuses this inflater for the footer, so it must be assigned first, and the
			// search layout must be added to ContentLayout before FindViewById can find its views.
			inflater = (LayoutInflater)ApplicationContext.GetSystemService(Context.LayoutInflaterService);
			var view = inflater.Inflate(Resource.Layout.activity_search_layout, null);
			ContentLayout.AddView(view);
			InitViews();
			webclient = new WebClient();
		}

		protected override void OnStart ()
		{
			System.Console.WriteLine("OnStart searchactivity");
			base.OnStart ();
			// Attached here and removed in OnStop, so each start and stop cycle subscribes exactly
			// once and a stopped screen gets no events.
			searchView.QueryTextSubmit+= OnQuerySubmit;
			menuDrawer.ItemClick+= OnMenuDrawerItemClick;
			lvResult.ItemClick+= OnItemClick;
		}

		protected override void OnStop ()
		{
			System.Console.WriteLine("OnStop searchactivity");
			searchView.QueryTextSubmit-= OnQuerySubmit;
			menuDrawer.ItemClick-= OnMenuDrawerItemClick;
			lvResult.ItemClick-= OnItemClick;
			base.OnStop ();
		}

		private void InitViews()
		{
			lvResult = FindViewById<ListView>(Resource.Id.lv_result);
			pbSearching = FindViewById<ProgressBar>(Resource.Id.pb_searching);
			searchView = FindViewById<SearchView>(Resource.Id.search_view);
			searchView.Activated = true;

			var footer = inflater.Inflate(Resource.Layout.song_item_count_layout, null);
			tvCount = footer.FindViewById<TextView>(Resource.Id.tv_items_count);
			// The footer takes the list position right after the last result; with 5 results it is
			// position 5, which OnItemClick rejects because it is not below audios.Count.
			lvResult.AddFooterView(footer);
			lvResult.SetFooterDividersEnabled(false);
		}

		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs args)
		{
			System.Console.WriteLine("clicked on " + args.Position);
			if (args.Position >= audios.Count) {
				return;
			}

			try {
				var audio = audios.ElementAt(args.Position);
				System.Console.WriteLine("clicked on " + audio.Title + " " + audio.Artist);



				var settings = PreferenceManager.GetDefaultSharedPreferences (this);
				var editor = settings.Edit ();
				// Hands the chosen track on as OwnerId_AudioId under the need_play_audio key, then
				// finishes this screen.
				editor.PutString ("need_play_audio", audio.OwnerId+"_"+audio.AudioId);
				editor.Apply();
				this.Finish();
			} catch (Exception e) {
				System.Console.WriteLine("Item click exeption " + e.Message);
			}
		}

		private void OnMenuDrawerItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			System.Console.WriteLine("ItemClick " + e.Id);
			switch(e.Id)
			{
			// Id 0 logs out: it sets need_to_logout, starts MainActivity, stops the service if
			// there is one, and finishes this activity and those below it with the same affinity.
			case 0:
				var settings = PreferenceManager.GetDefaultSharedPreferences (this);
				var editor = settings.Edit ();
				editor.PutBoolean ("need_to_logout", true);
				editor.Apply();
				var mainIntent = new global::Android.Content.Intent (this, typeof(MainActivity));
				mainIntent.AddFlags (global::Android.Content.ActivityFlags.NoAnimation);
				this.StartActivity (mainIntent);
				if (service != null) {
					service.Stop ();
				}
				this.FinishAffinity ();
				break;
			// Id 1 only closes this screen; ids 2, 3 and 5 replace it with another activity, and
			// id 4 and unknown ids just close the drawer.
			case 1:
				drawerLayout.CloseDrawers ();
				this.Finish ();
				OverridePendingTransition (0, 0);
				break;
			case 2:
				drawerLayout.CloseDrawers ();
				var testIntent = new global::Android.Content.Intent(this, typeof(LusherTestActivity));
				testIntent.AddFlags (global::Android.Content.ActivityFlags.NoAnimation);
				this.StartActivity (testIntent);
				this.Finish ();
				OverridePendingTransition (0, 0);
				break;
			case 3:
				drawerLayout.CloseDrawers ();
				var genresIntent = new global::Android.Content.Intent(this, typeof(ChooseGenresActivity));
				genresIntent.AddFlags (global::Android.Content.ActivityFlags.NoAnimation);
				this.StartActivity (genresIntent);
				this.Finish();
				OverridePendingTransition (0, 0);
				break;
			case 4:
				drawerLayout.CloseDrawers ();
				break;
			case 5:
				drawerLayout.CloseDrawers ();
				var aboutIntent = new global::Android.Content.Intent(this, typeof(AboutAppActivity));
				aboutIntent.AddFlags (global::Android.Content.ActivityFlags.NoAnimation);
				this.StartActivity (aboutIntent);
				this.Finish();
				OverridePendingTransition (0, 0);
				break;
			default:
				drawerLayout.CloseDrawers();
				break;
			}
		}

		private void OnQuerySubmit(object sender, SearchView.QueryTextSubmitEventArgs e)
		{
			// Empty queries are ignored; otherwise the search runs with performerOnly false and
			// the soft keyboard is hidden.
			if (searchView.Query.Length > 0) {
				Search(searchView.Query, false);
				var inputManager = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService (InputMethodService);
				inputManager.HideSoftInputFromWindow (searchView.WindowToken, HideSoftInputFlags.None);
			}
		}

		private void ShowProgressBar(bool show)
		{
			if (show) {
				pbSearching.Visibility = ViewStates.Visible;
				lvResult.Visibility = ViewStates.Invisible;
			} else {
				pbSearching.Visibility = ViewStates.Invisible;
				lvResult.Visibility = ViewStates.Visible;
			}
		}

		private async void Search(string searchParam, bool performerOnly)
		{
			ShowProgressBar (true);
			Answer<List<Audio>> answer = await webclient.SearchAudio (searchParam, performerOnly, 2);
			// A null answer, an error and zero hits all end the same way: an empty adapter, a
			// count of 0 and an empty audios list, so old positions no longer map to tracks.
			if (answer == null || answer.HaveError () || answer.Content.Count == 0) {
				ShowProgressBar (false);
				var adapter = new SongsAdapter(this, null);
				tvCount.Text = GetCount (0);
				audios = new List<GARRITIX.Core.Models.Audio> ();
				lvResult.Adapter = adapter;
				return;
			}
			var resultsAdapter = new SongsAdapter(this, answer.Content);
			audios = answer.Content;
			lvResult.Adapter = resultsAdapter;
			tvCount.Text = GetCount (answer.Content.Count);
			ShowProgressBar (false);
		}

		/// <summary>
		/// Picks the Russian plural form: 11 to 14 in the last two digits take the many form, a
		/// last digit of 1 the singular, 2 to 4 the few form and the rest the many form. For
		/// example, 21 gives last 1 and the singular, 112 gives lastTwo 12 and the many form, and
		/// 23 gives the few form.
		/// </summary>
		public string GetCount(int count)
		{
			int last = count;
			if ((last / 10) > 0) {
				last -= ((last / 10) * 10);
			}
			int lastTwo = count % 100;
			if ((lastTwo >= 11) && (lastTwo <= 14))
				return count.ToString () + " композиций";
			if (last == 1)
				return count.ToString () + " композиция";
			if ((last > 1) && (last < 5))
				return count.ToString () + " композиции";
			return count.ToString () + " композиций";
		}
	}
}
