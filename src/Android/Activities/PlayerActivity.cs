/*
 * Drives the portrait music player screen. It starts and binds the background player service, and
 * it sends button, seek bar and share actions to that service or to the web client. It redraws the
 * title, time, progress and an artist info pager from the values passed back to it. Lifecycle
 * order matters: OnStart attaches click handlers, starts the service if needed, binds to it and
 * acts on one-shot preference flags, while OnStop detaches the handlers and empties the pager.
 * IsVisible is the shared gate: the public progress and track methods and the async result
 * handlers leave the views alone once it is false, and the service reference is checked for null
 * before most uses.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Content;
using GARRITIX.Android.Adapters;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Android.Support.V4.View;
using GARRITIX.Core.Client;
using GARRITIX.Core.Models;
using Android.Media;
using Java.Lang;
using GARRITIX.Core.Data;
using GARRITIX.Android.Activities.Base;

namespace GARRITIX.Android.Activities
{
	/// <summary>
	/// SingleTop reuses this instance when it is already on top of the task instead of stacking a
	/// second player screen, and the screen is fixed to portrait.
	/// </summary>
	[Activity (Label = "", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop, Theme = "@style/SideMenuStyle")]			
	public class PlayerActivity : SideMenuSupportActivity,IProgressUpdate,SeekBar.IOnSeekBarChangeListener
	{
		ViewPager vpInfo;
		TextView tvTitle;
		TextView tvArtist;
		TextView tvTime;
		Button btnLike;
		Button btnDislike;
		Button btnForward;
		public Button btnRepeat;


		public SeekBar seekBar;
		ProgressBar pbLoading;
		RelativeLayout rlPlayer;

		Button btnShare;
		Button btnRewind;
		public Button btnControl;
		Button btnAdd;

		/// <summary>
		/// Serves the add-to-library, wall post and artist info requests; it is created in OnCreate
		/// and disposed in OnDestroy on both the bound and the unbound path.
		/// </summary>
		private WebClient webclient;

		PopupMenu shareMenu;


		/// <summary>
		/// True from OnStart until OnStop, or until OnPause on a finishing screen; async handlers
		/// read it after each await, so results that arrive for a hidden screen leave the views
		/// alone.
		/// </summary>
		private bool IsVisible { get; set; }
		const int SEARCH_AUDIO_CODE_REQUEST = 0;
		/// <summary>
		/// Request code for the friend chooser; OnActivityResult matches on it to show the sent or
		/// the error toast.
		/// </summary>
		const int AUDIO_SEND_CODE_REQUEST = 1;

		/// <summary>
		/// Preference keys read in OnStart and removed after use; they are consumed only when the
		/// service reference is set, otherwise they stay in place for a later OnStart.
		/// </summary>
		public const string NEED_TO_REFRESH_PLAYLIST = "need_to_refresh_playlist";
		public const string NEED_PLAY_AUDIO = "need_play_audio";
		public BackgroundPlayerService.ServiceBinder binder;

		/// <summary>
		/// When true, OnStart skips binding and calls UpdateActivityState instead; OnDestroy reads
		/// it to choose between unbinding and only stopping the service.
		/// </summary>
		public bool isBound;
		ServiceConnection serviceConnection;


		protected override void OnCreate (Bundle bundle)
		{
			Console.WriteLine ("OnCreate");
			base.OnCreate (bundle);
			LayoutInflater inflater = (LayoutInflater)ApplicationContext.GetSystemService (Context.LayoutInflaterService);
			View view = inflater.Inflate (Resource.Layout.activity_player, null);
			// The player layout goes into the side-menu base's content area, and the base title is
			// hidden because the track title and artist fields take its place.
			ContentLayout.AddView (view);
			activityTitle.Visibility = ViewStates.Gone;
			InitViews ();
			webclient = new WebClient ();
		}

		protected override void OnStart ()
		{
			Console.WriteLine ("OnStart");

			// A service that is already running is stopped before base.OnStart, so a new screen
			// begins with a freshly started service; one this screen is bound to keeps playing.
			if (DroidUtils.isServiceRunning (ApplicationContext) && !isBound) {
				Console.WriteLine ("prepare to restart Player Activity");
				this.StopService(new Intent(this,typeof(BackgroundPlayerService)));
				base.OnStart ();
			}else{
				Console.WriteLine ("OnStart");
				base.OnStart ();	
			}
			// A user id of 0 means no signed-in user, so MainActivity is opened without animation
			// and this screen is finished.
			if(DatabaseRepository.CurrentUserId==0){
				//Login
				Intent loginIntent=new Intent(this,typeof(MainActivity));
				loginIntent.AddFlags(ActivityFlags.NoAnimation);
				StartActivity(loginIntent);
				Finish ();
			}
			IsVisible = true;
			SetDelegates ();

			// Binding below passes flags 0, which does not create the service, so the service must
			// already be started here for the connection to be made.
			if (!DroidUtils.isServiceRunning (this)) {
				Console.WriteLine ("start service");
				var componentName = StartService(new Intent (this, typeof (BackgroundPlayerService)));
				Console.WriteLine ("componentName = " + componentName);
			} else {
				Console.WriteLine ("service is allready running");
			}


			if(!isBound) {
				// Binds by action string rather than by class; CheckBinding then makes one retry
				// if no connection exists after two seconds.
				var serviceToStart = new Intent ("garritix.android.backgroundplayerservice");
				serviceConnection = new ServiceConnection (this);
				Console.WriteLine ("BindService "+serviceConnection);
				BindService(serviceToStart, serviceConnection, 0);
				CheckBinding ();
			}

			// The memory figures are only written to the console and change nothing.
			global::Android.App.ActivityManager actManager = (global::Android.App.ActivityManager)GetSystemService( Context.ActivityService);  
			global::Android.App.ActivityManager.MemoryInfo memInfo = new global::Android.App.ActivityManager.MemoryInfo ();  
			actManager.GetMemoryInfo(memInfo);  

			Console.WriteLine (" memoryInfo.availMem " + memInfo.AvailMem + "\n");  
			Console.WriteLine(" memoryInfo.lowMemory " + memInfo.LowMemory + "\n");  
			Console.WriteLine(" memoryInfo.threshold " + memInfo.Threshold + "\n");  

			ISharedPreferences sPref = PreferenceManager.GetDefaultSharedPreferences (this);
			bool needToRefreshPlaylist = sPref.GetBoolean (NEED_TO_REFRESH_PLAYLIST, false);
			// A playlist refresh takes priority over a pending single track: playback is paused,
			// the flag is cleared, the spinner is shown and the playlist is rebuilt.
			if (needToRefreshPlaylist && service!=null) {
				service.Pause ();
				ISharedPreferencesEditor e = sPref.Edit ();
				e.Remove (NEED_TO_REFRESH_PLAYLIST);
				e.Apply ();
				ShowLoading ();
				service.InitPlayList ();
			} else {
				string audioIdToPlay = sPref.GetString (NEED_PLAY_AUDIO, null);
				if (audioIdToPlay != null && service!=null) {
					service.AddAndPlayAudio (audioIdToPlay);
					ISharedPreferencesEditor e = sPref.Edit ();
					e.Remove (NEED_PLAY_AUDIO);
					e.Apply ();
				} else {
					// With neither flag set, UpdateActivityState runs only for a screen that was
					// already bound before this OnStart.
					if (isBound) {
						service.UpdateActivityState ();
					}
				}
			}
		}

		public override void OnBackPressed ()
		{
			// The task moves to the background instead of finishing, so Back does not reach
			// OnDestroy and the service is not stopped.
			MoveTaskToBack (true);
		}

		/// <summary>
		/// Runs two seconds after a bind request. If the screen is still visible and not bound, it
		/// drops the old connection, restarts the service and binds again with a new connection,
		/// and it does not check a second time.
		/// </summary>
		async void CheckBinding()
		{
			Console.WriteLine ("CheckBinding");
			await Task.Delay(2000);
			Console.WriteLine ("CheckBinding after 2 sec");
			if(!isBound && IsVisible){
				Console.WriteLine ("doesnt bounded");
				UnbindService (serviceConnection);
				StopService(new Intent(this,typeof(BackgroundPlayerService)));
				StartService(new Intent(this,typeof(BackgroundPlayerService)));
				Console.WriteLine ("BindService");
				var serviceToStart = new Intent ("garritix.android.backgroundplayerservice");
				serviceConnection = new ServiceConnection (this);
				BindService(serviceToStart, serviceConnection, 0);
			}
		}


		protected override void OnPause ()
		{
			Console.WriteLine ("OnPause");
			// IsVisible is cleared here only when finishing, so a screen that is merely partly
			// covered keeps taking updates until OnStop.
			if(this.IsFinishing){
				Console.WriteLine ("IsFinishing");
				IsVisible=false;
			}
			
			base.OnPause ();
		}

		protected override void OnStop ()
		{
			Console.WriteLine ("OnStop");
			IsVisible = false;
			// Handlers are removed so that the next OnStart, which adds them again, leaves each
			// button with a single subscription.
			RemoveDelegates ();

			vpInfo.ClearDisappearingChildren();
			// The pager is emptied here, and GetArtistInfo builds a new adapter for it when the
			// next track starts.
			vpInfo.Adapter = null;
			vpInfo.RemoveAllViews();


			base.OnStop ();
		}
		bool trackingSeekBar = false;

		/// <summary>
		/// The three branches reduce to IsVisible &amp;&amp; !trackingSeekBar. For example, a
		/// visible screen while the user drags the thumb gives false, and a hidden screen gives
		/// false either way.
		/// </summary>
		public bool NeedToUpdate ()
		{
			if(IsVisible && !trackingSeekBar){
				return true;
			}else if(IsVisible && trackingSeekBar){
				return false;
			}else{
				return IsVisible;
			}
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			Console.WriteLine (" resultCode = "+resultCode);
			Console.WriteLine (" requestCode = "+requestCode);
			base.OnActivityResult (requestCode, resultCode, data);
			// Only the friend chooser result is handled. Data is read only when the result is Ok,
			// so a cancelled chooser shows nothing.
			if(requestCode==AUDIO_SEND_CODE_REQUEST){
				Console.WriteLine ("after send to friend");
				if(resultCode==Result.Ok){
					bool sended=data.GetBooleanExtra("audio_sended",false);
					if(sended){
						ShowSavedIcon();
					}else{
						ShowErrorIcon();
					}
				}
			}
		}

		void InitViews ()
		{
			tvTime=FindViewById<TextView> (Resource.Id.tvTime);

			btnLike = FindViewById<Button> (Resource.Id.btnLike);
			btnDislike = FindViewById<Button> (Resource.Id.btnDislike);
			btnForward = FindViewById<Button> (Resource.Id.btnForward);
		
			seekBar = FindViewById<SeekBar> (Resource.Id.seekbar);

			pbLoading = FindViewById<ProgressBar> (Resource.Id.pbLoading);
			rlPlayer = FindViewById<RelativeLayout> (Resource.Id.rlPlayer);

			btnRepeat = FindViewById<Button> (Resource.Id.btnRepeat);

			vpInfo = FindViewById<ViewPager>(Resource.Id.vpInfo);

			btnRewind = FindViewById<Button> (Resource.Id.btnRewind);
			btnControl = FindViewById<Button> (Resource.Id.btnControl);
			btnAdd=FindViewById<Button>(Resource.Id.btnAdd);
			// The activity itself listens to the seek bar; OnStartTrackingTouch and
			// OnStopTrackingTouch below handle the drag.
			seekBar.SetOnSeekBarChangeListener (this);

			LayoutInflater inflater = (LayoutInflater)ApplicationContext.GetSystemService (Context.LayoutInflaterService);
			View view = inflater.Inflate (Resource.Layout.newtones_toolbar, null);
			toolbarContent.AddView (view);


			btnShare=FindViewById<Button> (Resource.Id.btnShare);
			tvTitle = FindViewById<TextView> (Resource.Id.tvTitle);
			tvArtist = FindViewById<TextView> (Resource.Id.tvArtist);

			tvArtist.Text = "";
			tvTitle.Text = "";
			// Rewind starts disabled, and SetDefaultState enables it once the playlist reports a
			// previous track.
			btnRewind.Enabled = false;
		}


		void SetDelegates()
		{
			btnLike.Click += OnLikeBtnClick;
			btnDislike.Click += OnBtnDislikeClick;
			btnForward.Click += OnForwardBtnClick;
			btnRepeat.Click += OnBtnRepeatClick;
			btnRewind.Click += OnBtnRewindClick;
			btnControl.Click += OnBtnControlClick;
			btnAdd.Click += OnBtnAddClick;
			btnShare.Click+=OnShareClick;
			menuDrawer.ItemClick += OnMenuDrawerItemClick;
		}


		void RemoveDelegates()
		{
			btnLike.Click -= OnLikeBtnClick;
			btnDislike.Click -= OnBtnDislikeClick;
			btnForward.Click -= OnForwardBtnClick;
			btnRepeat.Click -= OnBtnRepeatClick;
			btnRewind.Click -= OnBtnRewindClick;
			btnControl.Click -= OnBtnControlClick;
			btnAdd.Click-=OnBtnAddClick;
			btnShare.Click-=OnShareClick;
			menuDrawer.ItemClick-=OnMenuDrawerItemClick;
		}

		void OnLikeBtnClick(object sender,EventArgs args)
		{
			if (service != null) {
				service.SetLike ();
				// A like is one-shot per track: the button stays disabled until SetDefaultState or
				// SetLikeButtonEnabled turns it back on.
				btnLike.Enabled=false;
			}
		}

		void OnBtnDislikeClick(object sender,EventArgs args)
		{
			if (service != null) {
				service.SetDislike ();
			}
		}

		void OnForwardBtnClick (object sender, EventArgs arg)
		{
			if (service != null) {
				service.Forward ();
			} else {
				Console.WriteLine ("service == null");
			}
		}

		void OnBtnRepeatClick (object sender, EventArgs e)
		{
			if (service != null) {
				service.SetRepeat ();
			}
			// Repeat is disabled even when the service is null, so an early tap still greys it out
			// until SetDefaultState re-enables it.
			btnRepeat.Enabled = false;
		}

		void OnBtnRewindClick (object sender, EventArgs e)
		{
			if (service != null) {
				service.Rewind ();
			}
		}

		void OnBtnControlClick (object sender, EventArgs e)
		{
			// A tap before binding finishes does nothing.
			if (service == null) {
				return;
			}
			Console.WriteLine ("control button click isPlaying = "+service.player.IsPlaying);
			// After Play, the icon follows IsPlaying as read at once, so if playback has not
			// started yet the play icon stays.
			if (service.player.IsPlaying) {
				service.Pause ();
				btnControl.SetBackgroundResource (Resource.Drawable.playbutton);
			} else {
				service.Play ();
				if (service.player.IsPlaying) {
					btnControl.SetBackgroundResource (Resource.Drawable.pausebutton);
				} else {
					btnControl.SetBackgroundResource (Resource.Drawable.playbutton);
				}
			}
		}

		async void OnBtnAddClick(object sender, EventArgs e)
		{
			Console.WriteLine ("btn add click");
			if (service != null && service.playlist!=null && service.playlist.CurrentAudio!=null) {
				// Disabled while the request runs so that a second tap cannot send the same track
				// again. It is re-enabled only on error, and after success it stays off until
				// SetDefaultState.
				btnAdd.Enabled = false;
				Answer<long> answer = await webclient.AddAudioToUser (service.playlist.CurrentAudio.AudioId, service.playlist.CurrentAudio.OwnerId);
				if(IsVisible){
					if(answer.HaveError()){
						Console.WriteLine ("Show error "+answer.GetErrorMessage());
						ShowErrorIcon ();
						btnAdd.Enabled = true;
					}else{
						Console.WriteLine ("Show save "+answer.Content);
						ShowSavedIcon ();
					}
				}
			}
		}

		void OnShareClick(object sender, EventArgs e)
		{
			Console.WriteLine ("on share btn click");
			// A new popup is built on every tap, and each one gets its own MenuItemClick handler.
			shareMenu = new PopupMenu(this,btnShare);
			shareMenu.Inflate (Resource.Menu.share_menu);
			shareMenu.Show ();
			shareMenu.MenuItemClick += OnShareMenuClick;
		}

		void OnShareMenuClick (object sender, PopupMenu.MenuItemClickEventArgs e)
		{
			Console.WriteLine("selected "+e.Item.TitleFormatted);
			if(service==null){
				return;
			}
			string sendToFriend = this.Resources.GetString (Resource.String.send_to_friend);
			Console.WriteLine ("share with friend = " + sendToFriend);
			// The chosen item is recognised by comparing its title with the send_to_friend string
			// resource, and any other item takes the wall post path.
			if (e.Item.TitleFormatted.ToString ().Equals (sendToFriend)) {
				Console.WriteLine ("send to friend");
				// With no track loaded there is nothing to send.
				if (service.playlist==null || service.playlist.CurrentAudio==null) {
					return;
				}
				Intent intent = new Intent (this, typeof(ChooseFriendActivity));
				intent.PutExtra ("audio_owner_id", service.playlist.CurrentAudio.OwnerId);
				intent.PutExtra ("audio_id", service.playlist.CurrentAudio.AudioId);
				this.StartActivityForResult (intent, AUDIO_SEND_CODE_REQUEST);
			} else {
				Console.WriteLine ("send to user wall");
				ShowInputCommentAlert (OnSendToWall);
			}

		}

		void ShowInputCommentAlert (Action<string> onOkClick)
		{
			AlertDialog.Builder ad = new AlertDialog.Builder (this);
			var inputMethodManager =(global::Android.Views.InputMethods.InputMethodManager)this.GetSystemService (Context.InputMethodService);
			ad.SetTitle ("Ваш комментарий");
			var input = new EditText (this);
			ad.SetView (input);
			// The soft keyboard is forced up as soon as the dialog is built, and both buttons
			// toggle it and hide it from the input's window. The OK callback receives the raw
			// text, which may be empty.
			inputMethodManager.ShowSoftInput (input, global::Android.Views.InputMethods.ShowFlags.Forced);
			inputMethodManager.ToggleSoftInput (global::Android.Views.InputMethods.ShowFlags.Forced, global::Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
			ad.SetPositiveButton ("OК", delegate {
				onOkClick(input.Text);
				inputMethodManager.ToggleSoftInput (global::Android.Views.InputMethods.ShowFlags.Implicit, global::Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
				inputMethodManager.HideSoftInputFromWindow (input.WindowToken, 0);
			});
			ad.SetNegativeButton ("Отмена", delegate {
				inputMethodManager.ToggleSoftInput(global::Android.Views.InputMethods.ShowFlags.Implicit, global::Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
				inputMethodManager.HideSoftInputFromWindow(input.WindowToken,0);
			});
			ad.Show();
		}

		async void OnSendToWall (string comment)
		{
			if (service != null && service.playlist!=null && service.playlist.CurrentAudio!=null) {
				Console.WriteLine ("send to wall " + service.playlist.CurrentAudio.Title);
				Console.WriteLine ("comment = "+comment);
				Audio audio = service.playlist.CurrentAudio;
				// A null or empty comment uses the PostOnUserWall overload without comment text,
				// and both branches show the same toasts.
				if (comment != null && comment.Length > 0) {
					Answer<long> result = await webclient.PostOnUserWall (DatabaseRepository.CurrentUserId,audio.OwnerId, audio.AudioId, comment, 0);
					if(IsVisible){
						if (result.HaveError ()) {
							ShowErrorIcon ();
						} else {
							ShowSavedIcon ();
						}
					}
				} else {
					Answer<long> result = await webclient.PostOnUserWall (DatabaseRepository.CurrentUserId,audio.OwnerId, audio.AudioId, 0); 
					if(IsVisible){
						if (result.HaveError ()) {
							ShowErrorIcon ();
						} else {
							ShowSavedIcon ();
						}
					}
				}
			}
		}

		void OnMenuDrawerItemClick(object sender,global::Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			
			Console.WriteLine ("ItemClick "+e.Id);
			Intent intent;
			ISharedPreferences pref;
			ISharedPreferencesEditor editor;
			// Items are told apart by their id, from 0 to 5, and any other id only closes the
			// drawer.
			switch (e.Id) {
			case 0:
				//logout
				pref = PreferenceManager.GetDefaultSharedPreferences (this);
				editor = pref.Edit ();
				// Logging out sets need_to_logout in the default preferences, opens MainActivity,
				// stops playback through the service when it is set, and finishes this screen.
				editor.PutBoolean ("need_to_logout", true);
				editor.Apply ();
				intent = new Intent (this, typeof(MainActivity));
				intent.AddFlags (ActivityFlags.NoAnimation);
				this.StartActivity (intent);
				if (service != null) {
					service.Stop ();
				}
				this.Finish ();
				break;
			case 1:
				//player
				drawerLayout.CloseDrawers ();
				break;
			case 2:
				//lusher
				intent = new Intent (this, typeof(LusherTestActivity));
				intent.AddFlags (ActivityFlags.NoAnimation);
				this.StartActivity (intent);
				drawerLayout.CloseDrawers ();
				break;
			case 3:
				//genres
				intent = new Intent (this, typeof(ChooseGenresActivity));
				intent.AddFlags (ActivityFlags.NoAnimation);
				this.StartActivity (intent);
				drawerLayout.CloseDrawers ();
				break;
			case 4:
				{
					//search
					drawerLayout.CloseDrawers ();
					intent = new Intent (this, typeof(SearchActivity));
					intent.AddFlags (ActivityFlags.NoAnimation);
					this.StartActivity (intent);
					break;
				}
			case 5:
				//about app
				drawerLayout.CloseDrawers ();

				intent = new Intent (this, typeof(AboutAppActivity));
				intent.AddFlags (ActivityFlags.NoAnimation);
				this.StartActivity (intent);
				break;
			default:
			{
				drawerLayout.CloseDrawers();
				break;
			}
			}

		}

		public async void ShowErrorIcon ()
		{
			// The toast is built after a 100 ms delay, and IsVisible is read only after that
			// delay, so a screen stopped in the meantime shows nothing. This version swaps in the
			// error image and text.
			await Task.Delay (100);
			Console.WriteLine ("ShowErrorIcon");
			LayoutInflater inflater = (LayoutInflater)ApplicationContext.GetSystemService (Context.LayoutInflaterService);
			View view = inflater.Inflate (Resource.Layout.action_is_completed_toast, null);
			ImageView img = view.FindViewById<ImageView>(Resource.Id.action_is_completed_toast_iv);
			img.SetImageResource (Resource.Drawable.error_saving_icon); 
			TextView tvMessage = view.FindViewById<TextView>(Resource.Id.action_is_completed_toast_tv);
			tvMessage.Text="Ошибка";
			Toast toast = new Toast (this);
			toast.Duration = ToastLength.Short;
			toast.View=view;
			toast.SetGravity (GravityFlags.Center, 0, 0);
			if(IsVisible)
				toast.Show();
		}

		public async void ShowSavedIcon ()
		{
			await Task.Delay (100);
			Console.WriteLine ("ShowSavedIcon");
			LayoutInflater inflater = (LayoutInflater)ApplicationContext.GetSystemService (Context.LayoutInflaterService);
			View view = inflater.Inflate (Resource.Layout.action_is_completed_toast, null);
			// The toast layout is shown as inflated, with its own image and text; only
			// ShowErrorIcon replaces them.
			Toast toast = new Toast (this);
			toast.Duration = ToastLength.Short;
			toast.View=view;
			toast.SetGravity (GravityFlags.Center, 0, 0);
			if(IsVisible)
				toast.Show();
		}

		public void OnProgressChanged (SeekBar seekBar, int progress, bool fromUser)
		{

		}

		public void OnStartTrackingTouch (SeekBar seekBar)
		{
			trackingSeekBar = true;
		}

		public void OnStopTrackingTouch (SeekBar seekBar)
		{
			Console.WriteLine ("Stopped tracking changes. "+seekBar.Progress);
			trackingSeekBar = false;
			if (service != null) {
				// Progress is in seconds while SeekTo takes milliseconds, so a thumb released at
				// 83 seeks to 83000.
				service.SeekTo (seekBar.Progress * 1000);
			}
		}

		public void OnStartPlaying (Audio audio)
		{
			if (!IsVisible) {
				return ;
			}
			Console.WriteLine (" OnStartPlaying "+audio.Title+" "+audio.Artist);
			SetAudioParams (audio);
			btnControl.SetBackgroundResource (Resource.Drawable.pausebutton);
			// Max is the track duration in the same seconds unit that UpdateProgress writes, so a
			// 200 second track fills the bar at progress 200.
			seekBar.Max = audio.Duration;
			GetArtistInfo (audio);
		}

		public void ShowLoading ()
		{
			// ShowLoading hides the whole player layout behind the spinner, and HideLoading
			// reverses both settings.
			rlPlayer.Visibility = ViewStates.Invisible;
			pbLoading.Visibility = ViewStates.Visible;
		}

		public void HideLoading ()
		{
			rlPlayer.Visibility = ViewStates.Visible;
			pbLoading.Visibility = ViewStates.Invisible;
		}

		public void UpdateProgress (int currentPosition)
		{
			if (IsVisible) {
				// currentPosition is in milliseconds, and integer division drops the remainder, so
				// 83500 gives progress 83 and time text 1:23.
				seekBar.Progress = currentPosition / 1000;
				tvTime.Text=ParseTime(currentPosition/1000);
			}
		}

		public void SetDefaultState ()
		{
			seekBar.Progress = 0;
			btnLike.Enabled = true;
			btnRepeat.Enabled = true;
			btnAdd.Enabled = true;
			// Needs a bound service with a playlist; rewind is enabled only when the playlist has
			// a previous track.
			if (service.playlist.HavePrevious ()) {
				btnRewind.Enabled = true;
			} else {
				btnRewind.Enabled = false;
			}

		}

		public async void GetArtistInfo (Audio audio)
		{
			Console.WriteLine ("GetArtistInfo "+audio.Artist);
			try {
				Answer<ArtistInfo> artistInfo = await webclient.LastFMGetInfo (audio.Artist);
				if (service != null && service.playlist!=null&& service.playlist.CurrentAudio!=null) {
					// If the track changed while the request ran, the answer belongs to an older
					// track and is dropped.
					if (!audio.Artist.Equals (service.playlist.CurrentAudio.Artist)) {
						Console.WriteLine ("dont equals: "+audio.Artist+","+service.playlist.CurrentAudio.Artist);
						return;
					}
					// On error the pager still gets an adapter built from the audio alone, with
					// null artist info.
					if (artistInfo.HaveError ()) {
						Console.WriteLine ("Error " + artistInfo.Error);
						InfoPagerAdapter adapter=new InfoPagerAdapter(SupportFragmentManager,null,audio);
						vpInfo.Adapter = adapter;
						adapter.SetCurrentAudio(audio);
						adapter.SetCurrentInfo(null);
						vpInfo.Adapter.NotifyDataSetChanged();
					} else {
						vpInfo.RemoveAllViews();
						InfoPagerAdapter adapter=new InfoPagerAdapter(SupportFragmentManager,artistInfo.Content,audio);
						vpInfo.Adapter = adapter;
						adapter.SetCurrentAudio(audio);
						adapter.SetCurrentInfo(artistInfo.Content);
						vpInfo.Adapter.NotifyDataSetChanged();
					}

				}
			} catch (System.Exception ) {

			}
		}

		public void ShowErrorDialog (string errorMsg)
		{
			Console.WriteLine ("Show error dialog");
			AlertDialog.Builder ad = new AlertDialog.Builder (this);
			// Two error texts, a cancelled task and any message containing ConnectFailure, are
			// replaced by a fixed no-connection message, and all others are shown as given.
			if (errorMsg.Equals ("The Task was canceled") || errorMsg.Contains("ConnectFailure")) {
				errorMsg = "Нет интернет-соединения";
			}
			ad.SetTitle (errorMsg);
			ad.SetPositiveButton ("Ok", delegate {
				
			});
			ad.Show ();
		}


		public void OnError (MediaError error, int extra)
		{
			
		}

		public void SetLikeButtonEnabled (bool enabled)
		{
			btnLike.Enabled = enabled;
		}

		public void SetRepeatButtonEnabled (bool enabled)
		{
			btnRepeat.Enabled = enabled;
		}

		public void SetAudioParams(Audio audio)
		{
			tvTitle.Text=audio.Title;
			tvArtist.Text = audio.Artist;
			tvTime.Text = ParseTime (audio.Duration);
		}

		string ParseTime(int duration){
			int minutes = duration / 60;
			// Splits whole seconds into m:ss, so 125 gives 2:05 and 600 gives 10:00. Minutes are
			// not capped at 59, so 3725 gives 62:05.
			int seconds = duration - minutes * 60; 
			if (seconds < 10) {
				return minutes + ":0" + seconds;	
			} else {
				return minutes +":"+ seconds;
			}
		}

		protected override void OnDestroy ()
		{
			Console.WriteLine ("OnDestroy () playerActivity");
			// A bound screen stops the player if it is playing, stops the service, clears the
			// service's playerActivity field and then unbinds; an exception from UnbindService is
			// caught and logged.
			if (isBound) {
				
				if(!service.player.IsPlaying)
				{
					Console.WriteLine ("StopService");
					StopService (new Intent (this, typeof(BackgroundPlayerService)));
				}
				else
				{
					service.player.Stop();
					StopService (new Intent (this, typeof(BackgroundPlayerService)));
				}
		
				Console.WriteLine ("UnbindService ");
				if(serviceConnection==null){
					Console.WriteLine ("serviceConnection==null");
				}else{
					Console.WriteLine ("serviceConnection = "+serviceConnection);
				}
				service.playerActivity = null;
				webclient.Dispose ();
				try{
				UnbindService(serviceConnection);
				}catch(System.Exception e){
					Console.WriteLine ("Exception: "+e.Message);
				}

				isBound = false;
			} else {
				// When unbound, only the service is stopped and the web client disposed.
				StopService (new Intent (this, typeof(BackgroundPlayerService)));
				webclient.Dispose ();
			}
			// The pager is disposed on both paths, and an exception from the base OnDestroy is
			// logged rather than rethrown.
			vpInfo.Dispose ();
			try{
			base.OnDestroy ();
			}catch(System.Exception e){
				Console.WriteLine ("Exception: "+e.Message);
			}
		}
	}
}
