/*
 * Runs the VK sign-in page inside a WebView and decides which screen comes next. OnCreate checks
 * the network and clears cookies once if a logout was requested. It then loads the authorize URL
 * and attaches a VkWebViewClient, which reports page loads to OnPageLoaded and reaches the
 * activity's public OnAccessToken and OnError handlers. A token URL stores the account, refreshes
 * the cached avatar and moves on to genre choice or the Lusher test. The gotError field is shared
 * by OnError and OnPageLoaded, so the splash image stays over the WebView until the user confirms
 * the error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using GARRITIX.Android.Views;
using GARRITIX.Core.Client;
using GARRITIX.Core.Data;
using GARRITIX.Core.Models;

namespace GARRITIX.Android.Activities
{
    [Activity(Label = "Muse Insight", Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Activity, IAccessToken
    {
    
    #region Constants
        
        /// <summary>
        /// Preference key read once in OnCreate. When true, cookies are cleared before the
        /// authorize page loads, so the user has to sign in again.
        /// </summary>
        public const string NEED_TO_LOGOUT = "need_to_logout";
    #endregion
        
    #region Fields
        
        private WebView webView;
        private ImageView ivSplash;
    
        /// <summary>
        /// Set by OnError for failures other than access_denied, and cleared by that error dialog's
        /// OK handler. While it is true, OnPageLoaded keeps the splash shown and the WebView
        /// hidden, whatever page finishes.
        /// </summary>
        private bool gotError;
    #endregion

		#region OnCreate
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.MainActivity);

            webView = FindViewById<WebView>(Resource.Id.webview);

            ivSplash = FindViewById<ImageView>(Resource.Id.ivSplash);

            // With no network, only the dialog appears and its OK button finishes the activity.
            // The early return skips loading the page and attaching the client.
            if (!isInternetConnected())
            {
                ShowOneButtonDialog(Constants.NetworkErrorMessage);
                return;
            }

            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            bool needToLogout = prefs.GetBoolean(NEED_TO_LOGOUT, false);

            if(needToLogout)
            {
                // The flag is removed before logging out, so the forced logout happens on only one
                // launch.
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.Remove(NEED_TO_LOGOUT);
                editor.Apply();
                LogOut();

            }

            webView.LoadUrl(Constants.ADDRESS_FOR_AUTHORIZE);

            // The client gets this activity and OnPageLoaded as its callback for each finished
            // page.
            VkWebViewClient client = new VkWebViewClient(this, OnPageLoaded);
            webView.SetWebViewClient(client);

            // The played-audios list is emptied on every start of this screen when it holds any
            // rows.
            if (DatabaseRepository.GetPlayedAudios() != null && DatabaseRepository.GetPlayedAudios().Count > 0)
            {
                System.Console.WriteLine("Clear!!");
                DatabaseRepository.ClearPlayedAudiosTable();
            }
            
            AppsFlyer();
        }
        #endregion
        
		#region OnDestroy
        protected override void OnDestroy()
        {
            System.Console.WriteLine("OnDestroy () mainActivity");
            webView.Dispose();
            ivSplash.DestroyDrawingCache();
            base.OnDestroy();
        }
		#endregion
        
        /// <summary>
        /// There are three outcomes: after an error, or on the redirect page that carries the token
        /// after '#', the splash stays up; any other page, such as the login form, replaces the
        /// splash with the WebView. The log keeps only the part before '#', so the fragment with
        /// the token is not printed.
        /// </summary>
        private void OnPageLoaded(string url)
        {
            if(gotError)
            {
                System.Console.WriteLine("gotError");
                ivSplash.Visibility = ViewStates.Visible;
                webView.Visibility = ViewStates.Invisible;
                return;
            }
            System.Console.WriteLine("OnPageLoaded " + url.Split('#')[0]);
            if(url.Contains("oauth.vk.com/blank.html#"))
            {
                ivSplash.Visibility = ViewStates.Visible;
                webView.Visibility = ViewStates.Invisible;
                return;
            }

            ivSplash.Visibility = ViewStates.Gone;
            webView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Its only button closes the activity, so this dialog ends the screen.
        /// </summary>
        public void ShowOneButtonDialog(string title)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(title);
            builder.SetPositiveButton("Ok", delegate
            {
                Finish();
            });
            builder.Show();
        }

        /// <summary>
        /// Removing every WebView cookie drops the signed-in web session, so the authorize page
        /// asks for credentials again.
        /// </summary>
        private void LogOut()
        {
            System.Console.WriteLine("Logout");
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.RemoveAllCookie();
        }
        /// <summary>
        /// Returns false both when there is no active network (null) and when one exists but is not
        /// connected.
        /// </summary>
        public bool isInternetConnected()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)this.GetSystemService(ConnectivityService);
            NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;

            if (activeNetworkInfo != null && activeNetworkInfo.IsConnected)
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Finish after StartActivity takes this screen off the back stack, so Back cannot return
        /// to the sign-in page.
        /// </summary>
        public void startChooseGenresActivity()
        {
            System.Console.WriteLine("startChooseGenresActivity");
            StartActivity(typeof(ChooseGenresActivity));
            Finish();
        }

        public void startLusherTest()
        {
            System.Console.WriteLine("startPlayerActivity");
            System.Console.WriteLine("chosen genres = ");
            // Only logs the chosen genre ids before switching to the test screen.
            List<int> genres = DatabaseRepository.GetGenresList();
            foreach (int g in genres)
            {
                System.Console.WriteLine("g = " + g);
            }

            StartActivity(typeof(LusherTestActivity));
            Finish();
        }

        /// <summary>
        /// Replaces the cached profile picture for the current user. If looking up the photo URL
        /// fails, the method disposes the client and returns early.
        /// </summary>
        async Task DownloadUserIcon()
        {
            // The image cache and saved friends are wiped first, so they stay empty even if the
            // photo lookup or download below fails.
            ClearImageCache();
            System.Console.WriteLine("DownloadUserIcon");
            WebClient client = new WebClient ();
            Answer<string> responce = await client.GetUserPhotoUrl(DatabaseRepository.CurrentUserId);

            if(responce.HaveError())
            {
                client.Dispose();
                return;
            }
            
            // The user id's text is the saved image's name. For example, user 12345 gives "12345".
            Answer<bool> result = await client.DownloadAndSaveImage(responce.Content, DatabaseRepository.CurrentUserId.ToString());

            if(!result.HaveError())
            {
                System.Console.WriteLine("user icon saved");
            }
            client.Dispose();
        }

        /// <summary>
        /// Deletes every file in the cache folder, then the folder itself. A missing folder, or one
        /// that still holds subfolders, throws; the exception is logged and swallowed. The finally
        /// block always recreates the folder and deletes the stored friends, whether or not
        /// deletion succeeded.
        /// </summary>
        void ClearImageCache()
        {
            try
            {
                string[] files = Directory.GetFiles(Constants.ImageCacheDirectory);
                foreach(string file in files)
                {
                    System.Console.WriteLine("delete " + file);
                    File.Delete(file);
                }
                System.Console.WriteLine("delete directory");
                Directory.Delete(Constants.ImageCacheDirectory);
            }

            catch (Exception ex)
            {
                System.Console.WriteLine("error deleting cached image: " + ex.Message);
            }
            finally
            {
                System.Console.WriteLine("create directory");

                Directory.CreateDirectory(Constants.ImageCacheDirectory);

                DatabaseRepository.DeleteFriends();
            }
        }

        /// <summary>
        /// This is async void, so the caller cannot await it or observe its exceptions. SetSettings
        /// parses the redirect URL and makes its user current before anything else reads
        /// CurrentUserId. The avatar is awaited before the next screen starts. A null or empty
        /// genre list sends the user to genre choice; otherwise the Lusher test starts.
        /// </summary>
        public async void OnAccessToken(string url)
        {
            DatabaseRepository.SetSettings(url);
            System.Console.WriteLine("OnAccessToken!!!!!");
            System.Console.WriteLine("current userId = " + DatabaseRepository.CurrentUserId);

            IEnumerable<Settings> settings = DatabaseRepository.GetAllSettings();
            System.Console.WriteLine("all accounts:");

            foreach(Settings s in settings)
            {
                System.Console.WriteLine("s = " + s.ID + " userId = " + s.UserId);
            }

            await DownloadUserIcon();
            if (DatabaseRepository.GetGenresList () == null || DatabaseRepository.GetGenresList ().Count == 0) {
                startChooseGenresActivity ();
            } else {
                startLusherTest ();
            }
        }
        
        public void OnError(string errorUrl)
        {
            System.Console.WriteLine("onError " + errorUrl);

            // A refused authorization (access_denied) leaves gotError untouched. The dialog says
            // sign-in to VK is required, and OK reloads the authorize page.
            if (errorUrl.Contains ("access_denied")) 
            {
                AlertDialog.Builder builder = new AlertDialog.Builder (this);
                builder.SetTitle ("Пожалуйста авторизуйтесь");
                builder.SetMessage ("Для работы приложения необходимо авторизоваться в социальной сети \"Вконтакте\"");
                builder.SetPositiveButton ("Ok", delegate {
                    webView.LoadUrl (Constants.ADDRESS_FOR_AUTHORIZE);
                });
                builder.Show ();
                return;
            }
            System.Console.WriteLine("Set gorError = true");
            // Any other error is treated as a bad connection: the splash covers the WebView until
            // OK reloads the page and clears the flag.
            gotError = true;
            ivSplash.Visibility = ViewStates.Visible;
            webView.Visibility = ViewStates.Invisible;

            AlertDialog.Builder errorBuilder = new AlertDialog.Builder (this);
            errorBuilder.SetTitle ("Плохое интернет соединение");

            errorBuilder.SetPositiveButton ("Ok", delegate {
                webView.LoadUrl (Constants.ADDRESS_FOR_AUTHORIZE);
                gotError = false;
            });
            errorBuilder.Show ();
        }

        /// <summary>
        /// Registers the analytics key and sends a tracking event for this activity on each
        /// OnCreate that gets past the network check.
        /// </summary>
        public void AppsFlyer()
        {
            Com.Appsflyer.AppsFlyerLib.SetAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            Com.Appsflyer.AppsFlyerLib.SendTracking(this);
        }
    }
}
