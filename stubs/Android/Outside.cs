// Plain stand-in for Google Analytics (Android.Gms.Analytics), AppsFlyer (Com.Appsflyer) and for
// Android.Accounts and Android.Provider: hits and tracking calls are recorded by the device, nothing
// is sent anywhere; the device has at most one account, a Google one set through the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		static readonly GoogleAnalytics instance = new GoogleAnalytics();
		public static GoogleAnalytics GetInstance(Context context) { return instance; }
		public Tracker NewTracker(string trackingId) { return new Tracker(trackingId); }
	}

	public class Tracker : Java.Lang.Object
	{
		readonly string trackingId;
		string screen;
		internal Tracker(string trackingId) { this.trackingId = trackingId; }
		public void SetScreenName(string screenName) { screen = screenName; }

		public void Send(IDictionary<string, string> hit)
		{
			var h = new Dictionary<string, string>(hit) { ["&tid"] = trackingId };
			if (screen != null) h["&cd"] = screen;
			lock (Sys.Hits) Sys.Hits.Add(h);
		}
	}

	public static class HitBuilders
	{
		public class HitBuilder : Java.Lang.Object
		{
			internal readonly Dictionary<string, string> p = new Dictionary<string, string>();
			public IDictionary<string, string> Build() { return new Dictionary<string, string>(p); }
		}

		public class ScreenViewBuilder : HitBuilder
		{
			public ScreenViewBuilder() { p["&t"] = "screenview"; }

			/// <summary>Takes utm_* and gclid from the address's query, as Analytics does.</summary>
			public ScreenViewBuilder SetCampaignParamsFromUrl(string utmParams)
			{
				var keys = new Dictionary<string, string> { { "utm_source", "&cs" }, { "utm_medium", "&cm" }, { "utm_campaign", "&cn" },
					{ "utm_term", "&ck" }, { "utm_content", "&cc" }, { "utm_id", "&ci" }, { "gclid", "&gclid" } };
				int q = (utmParams ?? "").IndexOf('?');
				foreach (var pair in (q >= 0 ? utmParams.Substring(q + 1) : utmParams ?? "").Split('&', '#')) {
					var kv = pair.Split(new[] { '=' }, 2);
					if (kv.Length == 2 && keys.TryGetValue(kv[0], out var k)) p[k] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
				}
				return this;
			}
		}

		public class EventBuilder : HitBuilder
		{
			public EventBuilder() { p["&t"] = "event"; }
			public EventBuilder SetCategory(string category) { p["&ec"] = category; return this; }
			public EventBuilder SetAction(string action) { p["&ea"] = action; return this; }
			public EventBuilder SetLabel(string label) { p["&el"] = label; return this; }
			public EventBuilder SetValue(long value) { p["&ev"] = value.ToString(); return this; }
		}

		public class ExceptionBuilder : HitBuilder
		{
			public ExceptionBuilder() { p["&t"] = "exception"; }
			public ExceptionBuilder SetDescription(string description) { p["&exd"] = description; return this; }
			public ExceptionBuilder SetFatal(bool fatal) { p["&exf"] = fatal ? "1" : "0"; return this; }
		}
	}
}

namespace Com.Appsflyer
{
	public static class AppsFlyerLib
	{
		static string key;
		public static void SetAppsFlyerKey(string devKey) { key = devKey; lock (Sys.AppsFlyer) Sys.AppsFlyer.Add("key " + devKey); }
		public static void SendTracking(Context context)
		{
			lock (Sys.AppsFlyer) Sys.AppsFlyer.Add("tracking " + Sys.Package + (key == null ? " (no key)" : ""));
		}
	}
}

namespace Android.Accounts
{
	public class Account : Java.Lang.Object
	{
		public string Name { get; private set; }
		public string Type { get; private set; }
		internal Account(string name, string type) { Name = name; Type = type; }
	}

	public class AccountManager : Java.Lang.Object
	{
		static readonly AccountManager instance = new AccountManager();
		public static AccountManager Get(Context context) { return instance; }
		public Account[] GetAccountsByType(string type)
		{
			return type == "com.google" && Sys.GoogleAccount != null ? new[] { new Account(Sys.GoogleAccount, type) } : new Account[0];
		}
	}
}

namespace Android.Provider
{
	/// <summary>
	/// MediaStore has no members in this stub, unlike Android's, which holds nested classes such as
	/// Images and constants such as the image capture action.
	/// </summary>
	public static class MediaStore { }
}
