/*
 * Watches WebView loads for the OAuth redirect and reports the result to an IAccessToken handler.
 * The finished flag turns false on any resource load and back to true when a page finishes, which
 * ReceiveToken checks before starting a new load. A redirect to oauth.vk.com/blank.html# that
 * contains "error" goes to OnError; any other such redirect saves the URL through
 * DatabaseRepository and then calls OnAccessToken. Load errors are also passed to OnError.
 */
using System;
using Android.Webkit;
using GARRITIX.Core.Data;
using Android.Content;

namespace GARRITIX.Android
{
    public class VkWebViewClient : WebViewClient
    {
		private IAccessToken handler;
		bool finished = true;
		private Action<string> onPageLoaded;
		
        public VkWebViewClient(IAccessToken handler, Action<string> OnPageLoaded)
        {
			this.handler = handler;
            onPageLoaded = OnPageLoaded;
        }

        public bool isFinished()
        {
            return finished;
        }

        public override void OnLoadResource(WebView view, string url)
        {
            base.OnLoadResource(view, url);
            finished = false;
			// Logs only the part before '#', leaving the fragment out of the log.
			System.Console.WriteLine("OnLoadResource " + url.Split('#')[0]);
        }

        public override void OnPageFinished(WebView view, string url)
        {
			System.Console.WriteLine("VkWebViewClient onPageFinished " + url.Split('#')[0]);
			// Runs for every finished page, before the redirect check.
			onPageLoaded(url);

            if (url.Contains("oauth.vk.com/blank.html#"))
            {
                if (url.Contains("error"))
                    handler.OnError(url);
                else
                {
                    DatabaseRepository.SetSettings(url);
					handler.OnAccessToken(url);
                }
            }
            else
            {
                System.Console.WriteLine("Unexpected url = " + url);
            }
            // Set for every finished page, including unexpected URLs, so a new load can start.
            finished = true;
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
			System.Console.WriteLine("OnReceivedError!!!! " + description);
			handler.OnError(failingUrl);
        }
    }
}
