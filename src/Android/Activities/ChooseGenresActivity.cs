/*
 * Lets the user tick music genres in a list and stores them as integer codes. Users with no played
 * audio get a hidden menu button, a locked drawer and a disabled OK button, so they must pick at
 * least one genre. Other users start with their stored genres already ticked. Row taps toggle
 * names in the adapter's chosenItems and switch OK on or off. OK turns the names into codes, saves
 * them, and then either opens the Lusher test for new users or sets a refresh flag and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Preferences;
using GARRITIX.Android.Activities.Base;
using GARRITIX.Core.Data;
using GARRITIX.Android.Adapters;

namespace GARRITIX.Android.Activities
{
	[Activity (Label = "", Theme = "@style/SideMenuStyle", ScreenOrientation = ScreenOrientation.Portrait)]		
	public class ChooseGenresActivity : SideMenuSupportActivity ,IOnPositionCheckedChangeListener
	{
		ListView lvGenres;
		ChooseGenresAdapter adapter;
		Button btnOk;
		List<string> genresList;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);

			LayoutInflater layoutInflater = (LayoutInflater)ApplicationContext.GetSystemService (Context.LayoutInflaterService);

			// The screen's own views go into the base class container, and the OK button goes into
			// its toolbar slot.
			View rootView = layoutInflater.Inflate (Resource.Layout.chooseGenreslayout,null);
			ContentLayout.AddView (rootView);

			activityTitle.Text = "Выберите жанры";

			View toolbarContentView = layoutInflater.Inflate (Resource.Layout.player_toolbar_content,null);
			toolbarContent.AddView (toolbarContentView);

			btnOk = toolbarContentView.FindViewById<Button> (Resource.Id.okButton);

			lvGenres = FindViewById<ListView> (Resource.Id.genresList);
			genresList = Constants.GetGenresList ();
			// Resource 0 is passed because the adapter's GetView inflates its own row layout.
			adapter = new ChooseGenresAdapter (this, 0, genresList);

			//need to show menu button if it is not some no-music user
			if (DatabaseRepository.GetPlayedAudios () == null || DatabaseRepository.GetPlayedAudios ().Count == 0) { 
				menuButton.Visibility = ViewStates.Invisible;
				drawerLayout.SetDrawerLockMode( DrawerLayout.LockModeLockedClosed );
				btnOk.Enabled = false;
			}else{
				// Stored codes are turned back into names, so those rows are ticked when the list
				// first draws. The other branch keeps the adapter's empty list.
				adapter.chosenItems = GetChosenGenresFromDB ();
			}

			lvGenres.Adapter = adapter;
		}

		private void OnItemClick(object sender , AdapterView.ItemClickEventArgs e)
		{
			// Membership is toggled by the name at the tapped position. NotifyDataSetChanged
			// redraws the checkmarks before the OK button state is updated.
			if (adapter.chosenItems.Contains (genresList.ElementAt (e.Position))) {
				adapter.chosenItems.Remove (genresList.ElementAt (e.Position));
				adapter.NotifyDataSetChanged ();
				OnPositionUnChecked ();
			} else {
				adapter.chosenItems.Add (genresList.ElementAt (e.Position));
				adapter.NotifyDataSetChanged ();
				OnPositionChecked ();
			}
		}

		protected override void OnStart()
		{
			System.Console.WriteLine ("OnStart choseGenres");
			base.OnStart ();
			// Handlers are attached here and removed in OnStop, so they are only live while the
			// screen is started and are never attached twice after a restart.
			btnOk.Click += new EventHandler (OnBtnOkClick);
			menuDrawer.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs> (OnMenuDrawerItemClick);
			lvGenres.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(OnItemClick);
		}

		protected override void OnStop() 
		{
			System.Console.WriteLine ("OnStop genresActivity");
			btnOk.Click -= new EventHandler (OnBtnOkClick);
			menuDrawer.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs> (OnMenuDrawerItemClick);
			lvGenres.ItemClick -= new EventHandler<AdapterView.ItemClickEventArgs>(OnItemClick);
			base.OnStop ();
		}

		private void OnMenuDrawerItemClick (object sender , AdapterView.ItemClickEventArgs e)
		{
			System.Console.WriteLine ("ItemClick " + e.Id);
			// The ids 0 to 5 follow the six drawer items added in the base class. Case 3 only
			// closes the drawer and stays on this screen. Case 1 finishes this screen without
			// starting another one.
			switch (e.Id) {
			case 0:
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (this);
				ISharedPreferencesEditor editor = prefs.Edit ();
				// Logging out stores a need_to_logout flag and starts MainActivity. It stops the
				// player service if one is set, then FinishAffinity closes this task's activities.
				editor.PutBoolean ("need_to_logout", true);
				editor.Apply ();

				Intent mainIntent = new Intent (this, typeof(MainActivity));
				mainIntent.AddFlags (ActivityFlags.NoHistory);
				StartActivity (mainIntent);
				if (service != null) {
					service.Stop ();
				}
				FinishAffinity ();
				break;
			case 1:
				drawerLayout.CloseDrawers ();
				Finish ();
				OverridePendingTransition (0, 0);
				break;
			case 2:
				drawerLayout.CloseDrawers ();
				Intent testIntent = new Intent (this, typeof(LusherTestActivity));
				testIntent.AddFlags (ActivityFlags.NoHistory);
				StartActivity (testIntent);
				Finish ();
				OverridePendingTransition (0, 0);
				break;
			case 3:
				drawerLayout.CloseDrawers ();
				break;
			case 4:
				Intent searchIntent = new Intent (this, typeof(SearchActivity));
				searchIntent.AddFlags (ActivityFlags.NoHistory);
				StartActivity (searchIntent);

				drawerLayout.CloseDrawers ();
				Finish ();
				OverridePendingTransition (0, 0);
				break;
			case 5:
				drawerLayout.CloseDrawers ();
				Intent aboutIntent = new Intent(this, typeof(AboutAppActivity));
				aboutIntent.AddFlags (ActivityFlags.NoHistory);
				this.StartActivity(aboutIntent);

				Finish ();
				OverridePendingTransition (0, 0);
				break;	
			default:
				drawerLayout.CloseDrawers ();
				break;
			}
		}

		private List<string> GetChosenGenresFromDB()
		{
			// Codes are mapped back to names by walking the whole dictionary. For example, a
			// dictionary of {"Rock":1,"Jazz":5} with stored codes [5] gives ["Jazz"]. Results come
			// out in dictionary order, and a code with no matching name is dropped.
			List<int> intGenres = DatabaseRepository.GetGenresList ();

			if (intGenres == null || intGenres.Count == 0) {
				return new List<string> ();
			}

			Dictionary<string, int> genresDict = Constants.GetGenresDictionary ();
			List<string> stGenres = new List<string> ();

			foreach (KeyValuePair<string, int> entry in genresDict) {
				if (intGenres.Contains (entry.Value)) {
					stGenres.Add (entry.Key);
				}
			}

			return stGenres;
		}

		private void OnBtnOkClick(object sender,EventArgs args) 
		{
			System.Console.WriteLine ("clicked on ok button");
			SetChosenGenres ();
			// This repeats the OnCreate check: a user with no played audio goes on to the test.
			// Anyone else gets need_to_refresh_playlist set to true and returns to the previous
			// screen.
			if (DatabaseRepository.GetPlayedAudios () == null || DatabaseRepository.GetPlayedAudios ().Count == 0) {
				StartLusherTestActivity ();
			} else {
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (this);
				ISharedPreferencesEditor editor = prefs.Edit ();

				editor.PutBoolean ("need_to_refresh_playlist", true);
				editor.Apply ();
				Finish ();
			}
		}

		//экземпляр синглтона бд достается внутри метода. Проверки жанров не делаем,пусть заранее проверяют.
		public void SetChosenGenres()
		{
			List<int> chosenGenres = new List<int> ();
			int intGenre;

			foreach (string stGenre in adapter.chosenItems) {
				intGenre = 0;
				// A miss leaves intGenre at 0, so unknown names, and any name that maps to 0, are
				// skipped. For example, ["Jazz","Unknown"] stores [5].
				Constants.GetGenresDictionary ().TryGetValue (stGenre , out intGenre);
				if (intGenre != 0) {
					chosenGenres.Add (intGenre);
				}
			}

			DatabaseRepository.SetGenres (chosenGenres);
		}

		//экземпляр синглтона бд достается внутри метода. Проверки аудио не делаем,пусть заранее проверяют.
		public void StartLusherTestActivity()
		{
			System.Console.WriteLine ("startPlayerActivity");
			System.Console.WriteLine ("chosen genres=");
			// This reads back and logs the codes that SetChosenGenres just stored.
			List<int> genres = DatabaseRepository.GetGenresList ();
			foreach (int g in genres) {
				System.Console.WriteLine ("g=" + g);
			}
			base.StartActivity (typeof(LusherTestActivity));
			Finish ();
		}

		public void OnPositionChecked()
		{
			btnOk.Enabled = true;
		}

		public void OnPositionUnChecked()
		{
			// OK is disabled only once the last tick is removed, because other chosen genres keep
			// it valid.
			if (adapter.chosenItems.Count == 0) {
				btnOk.Enabled = false;
			}
		}
	}
}
