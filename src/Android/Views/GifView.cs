/*
 * A WebView that shows an animation by loading an HTML page from the app assets, named by the
 * image string. Only the (Context, string) constructor loads anything; the attribute constructors
 * leave image null, so ImageUrl returns null for views built that way.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Media;
using Java.Lang;
using Java.IO;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
namespace GARRITIX.Android.Views
{
    public class GifView : WebView
    {
        private Movie movie;
        public string ImageUrl
        {
            get
            {
                return image;
            }
        }
        
        public GifView(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public GifView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }

        public GifView(Context context, string image) : base(context)
        {
            this.image = image;
            SetBackgroundColor(Color.Transparent);

            this.LoadUrl("file:///android_asset/" + this.image + ".html");
            SetWebViewClient(new GifWebViewClient());

            // The page is laid out at the view's own width instead of a zoomed-out wide viewport.
            this.Settings.LoadWithOverviewMode = false;
            this.Settings.UseWideViewPort = false;
            this.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            this.ScrollbarFadingEnabled = false;

        }

        private long movieStart;
        private string image;

        private object syncObject = new object();
        private bool playing = true;

        /// <summary>
        /// Keeps every followed link inside this WebView.
        /// </summary>
        class GifWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                view.LoadUrl(url);
                // Returning true after LoadUrl tells the WebView the navigation is already
                // handled.
                return true;
            }
        }
    }
}
