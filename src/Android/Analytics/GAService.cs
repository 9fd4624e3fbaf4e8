/*
 * Sends Google Analytics screen, event and exception hits through one lazily created GAService
 * object. Initialize must run before any tracking call: it creates the shared GoogleAnalytics
 * instance and two trackers for the same tracking ID, kept in static fields that the tracking
 * methods use. TrackApp reads the first Google account name into UserName, which Track_App_Event
 * then appends to every event label, and reports any failure there as a non-fatal exception hit.
 * TrackAppCampaign sends a screen view carrying campaign parameters parsed from a URL, on its own
 * tracker.
 */
using System;
using Android.Gms.Analytics;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.App;
using Java.Util;
using Java.Security;
using Android.Views;
using Android.Accounts;


namespace GARRITIX.Android.Analytics
{
	/// <summary>
	/// Holds the static PortalLabel string that GAService reads for its portal labels.
	/// </summary>
	public class Configuration
	{
		public Configuration()
		{
		}

		public static string PortalLabel = "1.com";
	}
    public class GAService
    {

        public string TrackingId = "UA-00000000-0";
        private string UserName;
        private string CampaignUrl = "";

        private static Tracker CampaignTracker;

        /// <summary>
        /// Fixed category and action strings; the setters are empty, so any assignment is discarded
        /// and the getters keep returning the same text.
        /// </summary>
        public struct GAEventCategory
        {
			public static string FirstOrganicLaunch { get { return "FirstOrganicLaunch"; } set { }}
			public static string FirstPortalLaunch { get { return Configuration.PortalLabel; } set { } }
			public static string FirstMarketLaunch { get { return "FirstMarketLaunch"; } set { } }

			public static string OrganicEvent { get { return "Organic installation"; } set { } }
			public static string NonOrganicEvent { get { return "Installation from Market"; } set { } }
        }

		/// <summary>
		/// MarketLabel is the prefix of every event label built in Track_App_Event.
		/// </summary>
		public static string OrganicLabel { get { return "Organic first launch";} set { } }
		public static string PortalLabel { get { return Configuration.PortalLabel; } set { } }
		public static string MarketLabel { get { return "FirstMarketLaunch"; } set { } }


        private static GAService thisRef;
        private static GoogleAnalytics GAInstance;
        private static Tracker GATracker;

        private GAService()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static GAService GetGASInstance()
        {
            if (thisRef == null)
            {
                thisRef = new GAService();
            }
            return thisRef;
        }


        public void Initialize(Context AppContext)
        {
            GAInstance = GoogleAnalytics.GetInstance(AppContext.ApplicationContext);
            GATracker = GAInstance.NewTracker(TrackingId);
            // Campaign hits use a separate tracker, so setting "Start screen" on it leaves the
            // screen name of GATracker unchanged.
            CampaignTracker = GAInstance.NewTracker(TrackingId);
        }

        public void Track_App_Page(string PageNameToTrack)
        {
            GATracker.SetScreenName(PageNameToTrack);
            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());
        }

        public void Track_App_Event(string GAEventCategory, string EventToTrack)
        {
            HitBuilders.EventBuilder eventBuilder = new HitBuilders.EventBuilder();
            eventBuilder.SetCategory(GAEventCategory);
            eventBuilder.SetAction(EventToTrack);
            // With UserName "user1" the label is "FirstMarketLaunch:user1"; before TrackApp has
            // set UserName it is "FirstMarketLaunch:", because concatenating a null string adds
            // nothing.
            eventBuilder.SetLabel(MarketLabel + ":" + UserName);
            eventBuilder.SetValue(0);
            GATracker.Send(eventBuilder.Build());
        }

        public void Track_App_Exception(string ExceptionMessageToTrack, bool isFatalException)
        {
            HitBuilders.ExceptionBuilder exceptionBuilder = new HitBuilders.ExceptionBuilder();
            exceptionBuilder.SetDescription(ExceptionMessageToTrack);
            exceptionBuilder.SetFatal(isFatalException);
            GATracker.Send(exceptionBuilder.Build());
        }

        public void TrackApp(Context appContext)
        {
            try
            {
                UserName = GetUser(appContext);
                System.Console.WriteLine(UserName);
                GetGASInstance().Track_App_Event(GAEventCategory.FirstMarketLaunch, GAEventCategory.NonOrganicEvent);

                System.Console.WriteLine("Tracking");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Exception: " + e.Message);
                // GetUser throws when the device has no Google account, so that case ends here as
                // a non-fatal exception hit.
                GetGASInstance().Track_App_Exception(e.Message, false);
            }
        }

        public void TrackAppCampaign(Context context, string campaignUrl)
        {
            var builder = new HitBuilders.ScreenViewBuilder();
            CampaignTracker.SetScreenName("Start screen");
            // The campaign fields come from the query parameters of campaignUrl and ride on this
            // screen-view hit.
            builder.SetCampaignParamsFromUrl(campaignUrl);
            CampaignTracker.Send(builder.Build());
            System.Console.WriteLine(CampaignUrl);
        }

        private string GetUser(Context context)
        {
            // Returns the name of the first account of type "com.google"; an empty result makes
            // accounts[0] throw.
            var accounts = AccountManager.Get(context).GetAccountsByType("com.google");
            return accounts[0].Name;
        }
    }
}
