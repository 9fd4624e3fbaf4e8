/*
 * Drives a WebView through the authorization page to obtain an access token, acting as the
 * IAccessToken handler of the VkWebViewClient it creates. renewTokien starts a load only when the
 * client reports no load in progress. On success, OnAccessToken stores the redirect URL through
 * DatabaseRepository and logs every saved setting.
 */
using System;
using Android.Content;
using GARRITIX.Core.Models;
using Android.Webkit;

namespace GARRITIX.Android
{
    public class ReceiveToken : GARRITIX.Core.Data.IAccessToken
	{
        WebView webView;
        VkWebViewClient webClient;
        Context context;

        public ReceiveToken(Context context) 
        {
			this.context = context;
			webView = new WebView(this.context);
            webClient = new VkWebViewClient(this, OnPageLoaded);
        }

        public void renewTokien()
        {
            if (webView == null)
                webView = new WebView(context);
            // The client starts as finished, so the first call loads; while resources are loading
            // it reports false, and repeated calls then do nothing.
            if (webClient.isFinished())
            {
                webView.LoadUrl(GARRITIX.Core.Data.Constants.ADDRESS_FOR_AUTHORIZE);
                webView.SetWebViewClient(webClient);
            }
        }

		protected void OnPageLoaded(String url) {
		}

		public void OnError(string errorUrl) {
		}

		public async void OnAccessToken(string url)
		{			
			// VkWebViewClient calls SetSettings with the same url just before it invokes this
			// method.
			GARRITIX.Core.Data.DatabaseRepository.SetSettings (url);
			System.Console.WriteLine ("OnAccessToken in new class!!!!!");

			var allSettings = GARRITIX.Core.Data.DatabaseRepository.GetAllSettings ();

			System.Console.WriteLine ("all accounts:");
			// Logs the ID and UserId of each stored setting.
			foreach (var s in allSettings) {
				System.Console.WriteLine("s = " + s.ID + " userId = " + s.UserId);
			}
		}
	}
}
