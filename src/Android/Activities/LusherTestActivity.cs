/*
 * Runs a colour-preference test: eight colour images are shown, and each tap appends that colour's
 * number (1 to 8) as a decimal digit to an integer, ignoring colours already picked. Click
 * handlers are attached in OnStart and removed in OnStop, so taps are handled only while the
 * activity is started. Once all eight colours are chosen, the selection is stored in
 * DatabaseRepository. Then either PlayerActivity is started or a playlist-refresh flag is saved,
 * depending on whether any played audios exist. The side-menu drawer handles logout and navigation
 * to other screens.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content;
using GARRITIX.Core;
using Android.Preferences;
using Android.Support.V4.Widget;
using GARRITIX.Core.Data;
using GARRITIX.Android.Activities.Base;
using Android.Graphics;

namespace GARRITIX.Android.Activities
{
    [Activity(Label = "", Theme = "@style/SideMenuStyle", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LusherTestActivity : SideMenuSupportActivity
    {
		/// <summary>
		/// Chosen colours in the order picked, one decimal digit each; 0 means nothing is chosen
		/// yet. For example, purple, then red, then blue gives 1, then 16, then 162. A full
		/// selection of eight digits, at most 87654321, fits in an int.
		/// </summary>
		int colorsSelection=0;
		ImageView ivPurple;
		ImageView ivBlue;
		ImageView ivBrown;
		ImageView ivGreen;
		ImageView ivBlack;
		ImageView ivRed;
		ImageView ivGrey;
		ImageView ivYellow;

		protected override void OnCreate(Bundle bundle)
        {
            System.Console.WriteLine("OnCreate lusher");
			base.OnCreate(bundle);
			
			this.activityTitle.Text = "Тест Люшера";
			LayoutInflater inflater = (LayoutInflater)ApplicationContext.GetSystemService(Context.LayoutInflaterService);
			LinearLayout parentView = base.FindViewById<LinearLayout>(Resource.Id.myLinearLayout);
			inflater.Inflate(Resource.Layout.LusherTestLayout, parentView);

			// With no played audios, the menu button is hidden and the drawer is locked closed, so
			// the side menu cannot be opened from this screen.
			if((DatabaseRepository.GetPlayedAudios()==null)||(DatabaseRepository.GetPlayedAudios().Count==0))
			{
				this.menuButton.Visibility=ViewStates.Invisible;
				this.drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
			}

			// These lookups succeed only because LusherTestLayout was inflated into the activity's
			// view tree just above.
			ivPurple = base.FindViewById<ImageView>(Resource.Id.ivPurple);
			ivBlue = base.FindViewById<ImageView>(Resource.Id.ivBlue);
			ivBrown = base.FindViewById<ImageView>(Resource.Id.ivBrown);
			ivGreen = base.FindViewById<ImageView>(Resource.Id.ivGreen);
			ivBlack = base.FindViewById<ImageView>(Resource.Id.ivBlack);
			ivRed = base.FindViewById<ImageView>(Resource.Id.ivRed);
			ivGrey = base.FindViewById<ImageView>(Resource.Id.ivGrey);
			ivYellow = base.FindViewById<ImageView>(Resource.Id.ivYellow);
		}
		protected override void OnStart()
        {
            System.Console.WriteLine("OnStart lusher");
			base.OnStart();
			// Handlers are subscribed on each start and unsubscribed in OnStop, so repeated start
			// and stop cycles do not stack duplicate subscriptions.
			AddDelegates();	
			ShowToast();	
		}
		protected override void OnPause()
        {
            System.Console.WriteLine("OnPause lusher");
			base.OnPause();
		}
		/// <summary>
		/// Waits 500 ms before showing the instructions toast. Because this is async void, no
		/// caller can observe a failure, so any exception is caught and logged here.
		/// </summary>
		async void ShowToast(){
			try
			{
				await System.Threading.Tasks.Task.Delay(500);
				System.Console.WriteLine("ShowToast");
			
				Toast.MakeText(this, @"Из предложенных цветов выберите тот, который Вам больше всего нравится."+
				"Продолжайте выбор до тех пор, пока все цвета не будут Вами выбраны.", ToastLength.Long).Show();
			}
			catch(Exception e)
			{
				System.Console.WriteLine("Exception on toast="+e.Message);
			}
		}
		protected override void OnStop()
        {
            System.Console.WriteLine("OnStop lusher");
			RemoveDelegates();	
			base.OnStop();
		}
        void RemoveDelegates()
        {
			this.ivPurple.Click -= OnColorClick;
			this.ivBlue.Click -= OnColorClick;
			this.ivBrown.Click -= OnColorClick;
			this.ivGreen.Click -= OnColorClick;
			this.ivBlack.Click -= OnColorClick;
			this.ivRed.Click -= OnColorClick;
			this.ivGrey.Click -= OnColorClick;
			this.ivYellow.Click -= OnColorClick;
			this.menuDrawer.ItemClick -= OnMenuDrawerItemClick;
		}
        void AddDelegates()
        {
			this.ivPurple.Click += OnColorClick;
			this.ivBlue.Click += OnColorClick;
			this.ivBrown.Click += OnColorClick;
			this.ivGreen.Click += OnColorClick;
			this.ivBlack.Click += OnColorClick;
			this.ivRed.Click += OnColorClick;
			this.ivGrey.Click += OnColorClick;
			this.ivYellow.Click += OnColorClick;
			this.menuDrawer.ItemClick += OnMenuDrawerItemClick;
		}
		/// <summary>
		/// Item ids: 0 logs out, 1 closes this screen, 2 only closes the drawer, and 3 to 5 open
		/// another screen and finish this one. Any other id falls through to closing the drawer.
		/// </summary>
		void OnMenuDrawerItemClick(object sender,AdapterView.ItemClickEventArgs e)
		{
            System.Console.WriteLine("ItemClick " + e.Id);
            switch (e.Id)
            {
				case 0:
					ISharedPreferences prefs=PreferenceManager.GetDefaultSharedPreferences(this);
					ISharedPreferencesEditor editor=prefs.Edit();
					// Sets the need_to_logout preference flag before MainActivity is started.
					editor.PutBoolean("need_to_logout",true);
					editor.Apply();
					
					Intent intent = new Intent(this, typeof(MainActivity));
					intent.AddFlags(ActivityFlags.ClearTop);
					this.StartActivity(intent);
					if(service!=null)
					{
						service.Stop();
					}
					// Finishes this activity and every activity below it in the task that shares
					// its affinity, leaving the newly started MainActivity.
					this.FinishAffinity();
					return;
				case 1:
					drawerLayout.CloseDrawers();
					this.Finish();
					// Zero animations suppress the closing transition.
					this.OverridePendingTransition(0, 0);
					return;
				case 2:
					drawerLayout.CloseDrawers();
					return;
				case 3:
					Intent choosegenresIntent = new Intent(this, typeof(ChooseGenresActivity));
					choosegenresIntent.AddFlags(ActivityFlags.ClearTop);
					this.StartActivity(choosegenresIntent);

					drawerLayout.CloseDrawers();

					this.Finish();
					this.OverridePendingTransition(0, 0);
					return;
				case 4:
					Intent searchActivityIntent = new Intent(this, typeof(SearchActivity));
					searchActivityIntent.AddFlags(ActivityFlags.ClearTop);
					this.StartActivity(searchActivityIntent);

					drawerLayout.CloseDrawers();

					this.Finish();
					this.OverridePendingTransition(0, 0);
					return;
				case 5:
					Intent aboutAppActivityIntent = new Intent(this, typeof(AboutAppActivity));
					aboutAppActivityIntent.AddFlags(ActivityFlags.ClearTop);
					this.StartActivity(aboutAppActivityIntent);

					drawerLayout.CloseDrawers();

					this.Finish();
					this.OverridePendingTransition(0, 0);
					return;
            }
			drawerLayout.CloseDrawers();
		}
        /// <summary>
        /// Maps the tapped view's id to a colour number from 1 to 8. An unrecognised id leaves 0,
        /// and the click is ignored.
        /// </summary>
        public void OnColorClick(object sender, EventArgs e)
        {
			int colorItem=0;
			ImageView imageView=(ImageView)sender;
			switch (imageView.Id)
			{
				case Resource.Id.ivPurple:
					colorItem=1;
					break;
				case Resource.Id.ivBlue:
					colorItem=2;
					break;
				case Resource.Id.ivBrown:
					colorItem=3;
					break;
				case Resource.Id.ivGreen:
					colorItem=4;
					break;
				case Resource.Id.ivBlack:
					colorItem=5;
					break;
				case Resource.Id.ivRed:
					colorItem=6;
					break;
				case Resource.Id.ivGrey:
					colorItem=7;
					break;
				case Resource.Id.ivYellow:
					colorItem=8;
					break;
			}
			// The duplicate check searches the decimal text. This works because every colour is a
			// single digit from 1 to 8 and 0 never occurs in a selection. For example, with 162
			// stored, tapping blue (2) finds "2" and is ignored.
			if((colorItem!=0)&&(!colorsSelection.ToString().Contains(colorItem.ToString())))
			{
				System.Console.WriteLine("chosen color number="+colorItem);
				// Both branches give the same result for the first pick, since 0*10+x equals x.
				// Each later pick shifts the earlier digits left one place.
				if(colorsSelection==0)
				{
					colorsSelection+=colorItem;
				}
				else
				{
					colorsSelection=colorsSelection*10+colorItem;
				}
				// Marks the picked image with a border; nothing here reverts the mark.
				imageView.SetImageResource(Resource.Drawable.select_circle_border);

				// Because duplicates are rejected, eight digits means all eight colours have been
				// chosen.
				if(colorsSelection.ToString().Length==8)
				{
					StartPlayerActivity();
				}
			}
		}
		/// <summary>
		/// Publishes the selection through DatabaseRepository, then finishes this activity in both
		/// cases.
		/// </summary>
		public void StartPlayerActivity()
		{
			DatabaseRepository.CurrentColorsSelection=colorsSelection;

			if((DatabaseRepository.GetPlayedAudios()==null)||(DatabaseRepository.GetPlayedAudios().Count==0))
			{
				System.Console.WriteLine("StartPlayerActivity with color selection:"+colorsSelection);
				this.StartActivity(typeof(PlayerActivity));
			}
			else
			{
				// When played audios already exist, no player is started; the
				// need_to_refresh_playlist flag is saved instead.
				ISharedPreferences prefs=PreferenceManager.GetDefaultSharedPreferences(this);
				ISharedPreferencesEditor editor=prefs.Edit();
				editor.PutBoolean("need_to_refresh_playlist",true);
				editor.Apply();
			}
			this.Finish();
		}

	}
}
