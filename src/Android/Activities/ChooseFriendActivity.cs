/*
 * A screen that lists the user's friends so an audio track, identified by owner and audio ids
 * passed in the launching intent, can be sent to one of them. Friends come from the local
 * database, or from the web client when the database has none, and each row starts with a default
 * bitmap that is then replaced by a cached or downloaded photo. A tap asks where and with what
 * comment to send, posts through the web client, and finishes with a result intent. The isVisible
 * and loadStopped flags are shared by every async step, so a stop halts loading and a later resume
 * restarts it from scratch.
 */
namespace GARRITIX.Android.Activities
{
    using System;
    using global::Android.App;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Support.V7.App;
    using GARRITIX.Core.Client;
    using GARRITIX.Android.Adapters;
    using System.Collections.Generic;
    using global::Android.Widget;
    using GARRITIX.Core.Data;
    
    using global::Android.Graphics;
    using global::Android.Views;
    using global::Android.Views.InputMethods;
    using global::Android.Content;
    using global::Android.Support.V7.Widget;
    using global::Android.Graphics.Drawables;
    using System.Linq;
    using System.Threading.Tasks;
    using AlertDialog = global::Android.Support.V7.App.AlertDialog;
    
    [Activity ( Label = "", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SideMenuStyle" )]
    public class ChooseFriendActivity : ActionBarActivity
    {
        /// <summary>
        /// Key for the boolean result extra; OnSend sets it true only when the web call reported no
        /// error.
        /// </summary>
        public const string AUDIO_SENDED = "audio_sended";

        /// <summary>
        /// Intent extra keys read in OnCreate; a missing extra leaves the id at 0.
        /// </summary>
        public const string AUDIO_OWNER_ID = "audio_owner_id";

        public const string AUDIO_ID    = "audio_id";

        enum PlaceType { Wall, Message }

        private ListView                lvFriends;

        private RelativeLayout          rlBack;

        private WebClient               webclient;

        /// <summary>
        /// Friend models shown in the list. Index i here must match index i in friendsItems, since
        /// clicks and images are both looked up by position.
        /// </summary>
        private IEnumerable<Core.Models.Friend>  friends;

        /// <summary>
        /// Adapter rows built in the same order as friends. SetWithDefaultImages only appends, so
        /// it must be cleared before a reload.
        /// </summary>
        private List<FriendItem>        friendsItems;

        private FriendAdapter           adapter;

        private global::Android.Support.V7.Widget.Toolbar toolbar;

        private ProgressBar             progressBar;

        long                             audioOwnerId;

        long                             audioId;

        /// <summary>
        /// Cleared in OnStop and set again in OnResume; every async step checks it before touching
        /// the list.
        /// </summary>
        bool                             isVisible;

        /// <summary>
        /// Set when SetFriends finishes after a stop, telling OnResume to reload everything.
        /// </summary>
        bool                             loadStopped;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_choose_friend);

            lvFriends               = FindViewById<ListView>(Resource.Id.lvFriends);

            rlBack                  = FindViewById<RelativeLayout>(Resource.Id.rlBack);

            progressBar             = FindViewById<ProgressBar>(Resource.Id.pbLoading);

            friendsItems            = new List<FriendItem>();

            isVisible               = true;

            webclient               = new WebClient();

            rlBack.Click            += OnBackClick;
            lvFriends.ItemClick     += OnItemClick;

            // GetLongExtra returns 0 when the extra is absent, which SendToWall treats as no audio
            // to send.
            audioOwnerId            = Intent.GetLongExtra(AUDIO_OWNER_ID, 0);

            audioId                 = Intent.GetLongExtra(AUDIO_ID, 0);

            toolbar                 = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            // Not awaited: OnCreate returns while friends load, and SetFriends is async void.
            SetFriends();
        }

        /// <summary>
        /// Maps the tapped row back to its friend by position. ElementAt walks the sequence again
        /// on each call, including the filtered query GetFriends assigns.
        /// </summary>
        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Console.WriteLine("clicked on " + friends.ElementAt(e.Position).FirstName);

            Core.Models.Friend friend = friends.ElementAt(e.Position);

            System.Console.WriteLine("selected: " + e.Position + "," + friend.FirstName + "," + friend.LastName);

            
            // Friends who allow both get a chooser, wall-only friends go straight to a wall
            // comment, and every other friend goes to a private message.
            if (friend.CanPost && friend.CanWriteMessage)
            {
                ShowChooseWhereSend(friend);
            }
            else if(friend.CanPost)
            {
                ShowInputCommentAlert(friend, PlaceType.Wall);
            }
            else
            {
                ShowInputCommentAlert(friend, PlaceType.Message);
            }
        }

        /// <summary>
        /// The neutral button leads to a wall post, the positive button to a private message, and
        /// the negative button just closes the dialog.
        /// </summary>
        private void ShowChooseWhereSend(Core.Models.Friend friend)
        {
            System.Console.WriteLine("ShowChooseWhereSendAlert");
            System.Console.WriteLine("Show error dialog");
            var alert           = new AlertDialog.Builder(this);
            alert.SetTitle("Выберите куда вы хотите отправить композицию");
            alert.SetNeutralButton("На стену", (sender, e) => {

                ShowInputCommentAlert(friend, PlaceType.Wall);

            });

            alert.SetPositiveButton("Личным сообщением", (sender, e) => 
            {
                ShowInputCommentAlert(friend, PlaceType.Message);
            });


            alert.SetNegativeButton("Отмена", (sender, e) => 
            {
            });
            alert.Show();
        }

        private void ShowInputCommentAlert(Core.Models.Friend friend, PlaceType type)
        {
            AlertDialog.Builder alert   = new AlertDialog.Builder(this);

            InputMethodManager imm      = (InputMethodManager)GetSystemService(Context.InputMethodService);



            // A generic title that the switch below replaces for both PlaceType values.
            alert.SetTitle("Ваш комментарий");

            switch(type)
            {
                case PlaceType.Message:
                    alert.SetTitle("Ваш комментарий к личному сообщению для " + friend.FirstName + " " + friend.LastName);
                    break;
                case PlaceType.Wall:
                    alert.SetTitle("Ваш комментарий к сообщению на стене для " + friend.FirstName + " " + friend.LastName);
                    break;
            }

            


            var input                   = new EditText(this);
            alert.SetView(input);
           
            
            // Forces the soft keyboard up before the dialog appears so the user can type the
            // comment at once.
            imm.ShowSoftInput(input, ShowFlags.Forced);
            imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

            // The comment is read from the EditText only when OK is pressed, and the keyboard is
            // hidden on both OK and Cancel.
            alert.SetPositiveButton("OК", (sender, e) => {

                switch(type)
                {
                    case PlaceType.Message:
                        SendToPrivateMessage(friend, input.Text);
                    break;
                    case PlaceType.Wall:
                       SendToWall(friend, input.Text);
                    break;

                }
               
                
                imm.ToggleSoftInput(ShowFlags.ImplicitOnly, HideSoftInputFlags.ImplicitOnly);
                imm.HideSoftInputFromWindow(input.WindowToken, 0);

            });

            alert.SetNegativeButton("Отмена", (sender, e) => {
                imm.ToggleSoftInput(ShowFlags.ImplicitOnly, HideSoftInputFlags.ImplicitOnly);
                imm.HideSoftInputFromWindow(input.WindowToken, 0);
            });

            alert.Show();
        }

        /// <summary>
        /// Loads friends from the database and falls back to the network only when the database is
        /// null or empty. For example, a first launch with an empty database calls GetFriends,
        /// which saves the list, so the next launch skips the network. The list first shows default
        /// images, then SetImages fills in real photos one by one.
        /// </summary>
        public async void SetFriends()
        {
            Console.WriteLine("Set friends");

            friends   =  DatabaseRepository.GetFriends();

            // When GetFriends fails, friends can still be null or empty here; SetWithDefaultImages
            // returns early on null and adds no rows for an empty list.
            if(friends == null || friends.Count() == 0)
                await GetFriends();

            ShowLoading(false);
            SetWithDefaultImages();
            await SetImages();

            // A stop while loading left friends or photos unloaded; OnResume loads them again.
            loadStopped             = !isVisible;
        }

        /// <summary>
        /// Fetches friends for the current user, keeps only those who allow a wall post or a
        /// private message, and stores them in the database. When the screen is already stopped,
        /// the answer is ignored.
        /// </summary>
        public async Task GetFriends()
        {
            Console.WriteLine("Get friends");

            ShowLoading(true);

            Answer<List<Core.Models.Friend>> answer = await webclient.GetFriends(DatabaseRepository.CurrentUserId);
           

            ShowLoading(false);

            if(isVisible && answer != null)
            {
                if(answer.HaveError())
                {
                    System.Console.WriteLine("error " + answer.GetErrorMessage());
                    ShowErrorDialog("Нет интернет-соединения");
                }
                else
                {
                    // Where is deferred, so friends stays a query over answer.Content; Count and
                    // ToList below both enumerate it.
                    friends       = answer.Content.Where(f => f.CanPost || f.CanWriteMessage);

                    if(friends == null || friends.Count() == 0)
                    {
                        ShowErrorDialog("В аккаунте нет друзей");
                        return;
                    }
                        

                    DatabaseRepository.SaveFriends(friends.ToList());
                    Console.WriteLine("fiends count=" + friends.Count());
                }
            }

        }

        /// <summary>
        /// Builds one row per friend with a shared default bitmap and binds a new adapter, so the
        /// list is usable before any photo arrives.
        /// </summary>
        private void SetWithDefaultImages()
        {
            if(friends == null)
                return;

            Bitmap defaultPhoto = BitmapFactory.DecodeResource(Resources, Resource.Drawable.camera_50);

            foreach(Core.Models.Friend friend in friends)
            {
                string name = friend.FirstName + " " + friend.LastName;

                friendsItems.Add(new FriendItem(name, defaultPhoto));
            }

            adapter       = new FriendAdapter(this, friendsItems);

            lvFriends.Adapter = adapter;


          
        }

        /// <summary>
        /// Walks friends in list order, keeping friendsNumber equal to each row's index. A cached
        /// file is used when one can be decoded; otherwise the photo is downloaded. An exception
        /// for one friend is logged and the loop moves on to the next, while a stop ends the loop.
        /// </summary>
        private async Task SetImages()
        {
            Console.WriteLine("SetImages");
            if(friends != null && friendsItems != null)
            {
                int friendsNumber            = 0;

                foreach(Core.Models.Friend friend in friends)
                {
                    try
                    {
                        if(!isVisible)
                        {
                            Console.WriteLine("choose friend not visible");
                            return;
                        }
                       
                      
                        // The cache file name is the friend id with a jpg extension, the same name
                        // DownloadAndSaveImage is given below.
                        string path             = Constants.ImageCacheDirectory + "/" + friend.Id + ".jpg" ;

                        Bitmap image            = BitmapFactory.DecodeFile(path);

                        if(image != null)
                        {
                            SetImage(friendsNumber, image);
                            
                            
                        }
                        else
                        {
                            await DownloadSaveAndShowIcon(friendsNumber, friend);
                        }
                    }
                    
                    catch(Exception e)
                    {
                        Console.WriteLine("cant set image for " + friend.FirstName + "," + friend.LastName + " " + e.Message);
                    }

                    friendsNumber++;
                }
            }
         }

        /// <summary>
        /// Downloads a friend's photo into the image cache, decodes it from disk and puts it into
        /// that friend's row. A friend whose photo URL equals the fixed URL checked below keeps the
        /// default bitmap.
        /// </summary>
        async private Task DownloadSaveAndShowIcon(int friendNumber, Core.Models.Friend friend)
        {
            if(!isVisible)
            {
                Console.WriteLine("choose friend not visible");
                return;
            }

            if(friend.PhotoUrl.Equals("http://vk.com/images/camera_50.png"))
            {
                Console.WriteLine("without photo");
                return;
            }

            Answer<bool> answer = await webclient.DownloadAndSaveImage(friend.PhotoUrl, friend.Id + "");

            if(answer.HaveError())
            {
                Console.WriteLine("error download or saving image for " + friend.FirstName + "," + friend.LastName);
                return;
            }

            Console.WriteLine("download and save image for " + friend.FirstName + "," + friend.LastName);

            String path                     = Constants.ImageCacheDirectory + "/" + friend.Id + ".jpg" ;

            Bitmap image                    = BitmapFactory.DecodeFile(path);

            SetImage(friendNumber, image);

            // Refreshes the list only every seventh row (indices 0, 7, 14 and so on) so long lists
            // are not redrawn after each download.
            if(friendNumber % 7 == 0 && isVisible)
                adapter.NotifyDataSetChanged();


            // With fewer than 10 friends, each downloaded photo refreshes the list at once.
            if(friends.Count() < 10 && isVisible)
                adapter.NotifyDataSetChanged();
        }

		/// <summary>
		/// Replaces the bitmap of the row at that index but does not notify the adapter; the
		/// refreshes in DownloadSaveAndShowIcon and the list's own redraws make it visible.
		/// </summary>
		private void SetImage(int friendNumber, Bitmap image)
		{
			if (!isVisible)
			{
				return;
			}
            friendsItems.ElementAt(friendNumber).image = image;
		}

        /// <summary>
        /// Posts only when at least one audio id is non-zero. An empty comment selects the
        /// PostOnUserWall overload without a comment argument.
        /// </summary>
        async private void SendToWall(Core.Models.Friend friend, string comment)
        {
            if(audioId != 0 || audioOwnerId != 0 )
            {
                ShowLoading (true);

                Console.WriteLine("Send to wall " + friend.Id + ":" + friend.FirstName + " " + friend.LastName + ":" + comment) ;

                var answer              = comment.Length > 0  ? await webclient.PostOnUserWall(friend.Id, audioOwnerId, audioId, comment, 0) : await webclient.PostOnUserWall(friend.Id, audioOwnerId, audioId, 0);
                
                Console.WriteLine("after await post to wall");

                ShowLoading (false);

                if(answer.HaveError())
                    OnSend(false);
                else
                    OnSend(true);
            }
        }

        async private void SendToPrivateMessage(Core.Models.Friend  friend, string comment)
        {
            Console.WriteLine("SendToPrivateMessage " + friend.Id + ":" + friend.FirstName + " " + friend.LastName + ":" + comment);

            ShowLoading (true);

            // An empty comment sends the audio alone, and any other text sends it with the
            // message.
            var answer              = comment.Length > 0 ? await webclient.SendAudioWithMessageToUser(friend.Id, audioOwnerId, audioId, comment) : await webclient.SendAudioToUser(friend.Id, audioOwnerId, audioId );

            Console.WriteLine("after await send mess");

            ShowLoading (false);
            

            if(answer.HaveError())
                OnSend(false);
            else
                OnSend(true);
        }

        /// <summary>
        /// The result code is Ok in both cases; success or failure travels only in the AUDIO_SENDED
        /// extra of the result intent.
        /// </summary>
        private void OnSend(bool success)
        {
            var intent              = new Intent(this, typeof(PlayerActivity));

            intent.PutExtra(AUDIO_SENDED, success);

            SetResult(global::Android.App.Result.Ok, intent);

            Finish();

        }
        private void OnBackClick(object sender, EventArgs e)
        {
            System.Console.WriteLine("OnBackClick");
            Finish();
        }

        /// <summary>
        /// Swaps the list and the progress bar so only one of them is visible at a time.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if(show)
            {
                lvFriends.Visibility    = ViewStates.Invisible;
                progressBar.Visibility  = ViewStates.Visible;
            }
            else
            {
                lvFriends.Visibility    = ViewStates.Visible;
                progressBar.Visibility  = ViewStates.Invisible;
            }
        }

        private void ShowErrorDialog (string errorMsg)
        {
            System.Console.WriteLine("Show error dialog");

            AlertDialog.Builder alert   = new AlertDialog.Builder(this);

            alert.SetTitle(errorMsg);

            alert.SetPositiveButton("Ok", (sender, e) => {

            });

            alert.Show();
        }

        protected override void OnStop()
        {
            System.Console.WriteLine("On stop choosefriend ");
            // Lets running loads see the stop: SetImages and DownloadSaveAndShowIcon return, and
            // GetFriends ignores its answer.
            isVisible = false;
            base.OnStop();

        }
        protected override void OnDestroy()
        {
            System.Console.WriteLine("OnDestroy () chooseFriendsActivity");


            // Detaches the handlers attached in OnCreate.
            rlBack.Click                   -= OnBackClick;
            lvFriends.ItemClick            -= OnItemClick;
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();

            isVisible               = true;

            // Reloads from scratch after a stopped load. friendsItems is cleared first because
            // SetWithDefaultImages appends, and the rows would otherwise be listed twice.
            if(loadStopped)
            {
                loadStopped         = false;
                friendsItems.Clear();
                SetFriends();
            }
        }
    }
}
