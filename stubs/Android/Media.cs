// Plain stand-in for Android: Android.Media, Android.Net, Android.Net.Wifi and Android.Webkit.
// Network access is real HTTP (to this machine's stand-in servers) unless the device is offline;
// media are WAV files whose header gives the duration; playback only follows the clock.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Device;
using Android.OS;

namespace Android.Device
{
	internal static class Web
	{
		/// <summary>One GET, redirects not followed; offline fails as a dead network does.</summary>
		internal static async Task<HttpResponseMessage> Get(string url, CookieContainer cookies, bool follow)
		{
			if (!Sys.Online) throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
			var handler = new HttpClientHandler { AllowAutoRedirect = follow, UseProxy = false, UseCookies = cookies != null };
			if (cookies != null) handler.CookieContainer = cookies;
			using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
				return await client.GetAsync(url, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
		}

		internal static void Begin() { Interlocked.Increment(ref Sys.Work); }
		internal static void End() { Interlocked.Decrement(ref Sys.Work); }

		/// <summary>Takes the app's own HttpClients off the network while the device is offline.</summary>
		internal sealed class DeviceProxy : IWebProxy
		{
			readonly Uri dead;
			internal DeviceProxy()
			{
				var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				l.Start();
				dead = new Uri("http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/");
				l.Stop();
			}
			public ICredentials Credentials { get; set; }
			public Uri GetProxy(Uri destination) { return dead; }
			public bool IsBypassed(Uri host) { return Sys.Online; }
		}
	}
}

namespace Android.Media
{
	public enum Stream { Music = 3 }
	public enum MediaError { Unknown = 1 }
	public enum AudioFocus { Gain = 1, Loss = -1, LossTransient = -2, LossTransientCanDuck = -3 }
	public enum AudioFocusRequest { Granted = 1 }

	public class AudioManager : Java.Lang.Object
	{
		public interface IOnAudioFocusChangeListener { void OnAudioFocusChange(AudioFocus focusChange); }

		/// <summary>
		/// Focus is always granted, and the stream type and duration hint are ignored. Android can
		/// refuse the request and tells the previous listener of its loss; here a new request only
		/// replaces the stored listener.
		/// </summary>
		public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
		{
			Sys.Focus = l;
			return AudioFocusRequest.Granted;
		}
	}

	/// <summary>Android's MediaPlayer states; calls in a wrong state throw or report error -38 as Android does.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		public class ErrorEventArgs : EventArgs
		{
			public MediaError What { get; internal set; }
			public int Extra { get; internal set; }
		}

		enum S { Idle, Initialized, Preparing, Prepared, Started, Paused, Stopped, Completed, Error, End }
		S s;
		byte[] data;
		int duration, pos, token;
		long startedAt;

		public event EventHandler Prepared, Completion, SeekComplete;
		public event EventHandler<ErrorEventArgs> Error;

		public bool IsPlaying { get { return s == S.Started; } }
		public int CurrentPosition { get { return s == S.Started ? (int)Math.Min(duration, pos + Looper.Now - startedAt) : pos; } }

		void Alive() { if (s == S.End) throw new Java.Lang.IllegalStateException("MediaPlayer released"); }
		bool In(params S[] states) { return Array.IndexOf(states, s) >= 0; }

		void Fail(int extra)
		{
			Console.WriteLine("MediaPlayer: error (1, " + extra + ") in state " + s);
			s = S.Error;
			token++;
			// Only Error is raised here. Android also raises Completion after an error that no
			// handler marks as handled.
			Looper.Post(() => { if (Error != null) Error(this, new ErrorEventArgs { What = MediaError.Unknown, Extra = extra }); });
		}

		/// <summary>
		/// These three setters only check that the player is not released. Volume, stream type and
		/// wake mode have no effect, because nothing sounds.
		/// </summary>
		public void SetAudioStreamType(Stream streamtype) { Alive(); }
		public void SetWakeMode(Context context, WakeLockFlags mode) { Alive(); }
		public void SetVolume(float left, float right) { Alive(); }

		/// <summary>Fetches the whole medium; a failure throws, as Android's setDataSource does.</summary>
		public async Task SetDataSourceAsync(Context context, Android.Net.Uri uri)
		{
			Alive();
			if (s != S.Idle) throw new Java.Lang.IllegalStateException("setDataSource called in state " + s);
			byte[] bytes;
			try {
				bytes = await Fetch(uri.ToString());
			} catch (HttpRequestException e) {
				throw new Java.IO.IOException("setDataSource failed: " + e.Message);
			}
			if (s != S.Idle) throw new Java.Lang.IllegalStateException("setDataSource called in state " + s);
			data = bytes;
			s = S.Initialized;
		}

		/// <summary>Off the main thread to its end, so the load is counted done even if the app is killed meanwhile.</summary>
		static async Task<byte[]> Fetch(string url)
		{
			Web.Begin();
			try {
				using (var r = await Web.Get(url, null, true).ConfigureAwait(false)) {
					if (!r.IsSuccessStatusCode) throw new Java.IO.IOException("setDataSource failed: HTTP " + (int)r.StatusCode);
					return await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				}
			} finally { Web.End(); }
		}

		public void PrepareAsync()
		{
			Alive();
			if (!In(S.Initialized, S.Stopped)) throw new Java.Lang.IllegalStateException("prepareAsync called in state " + s);
			s = S.Preparing;
			int t = ++token;
			int ms = WavDuration(data);
			Looper.Post(() => {
				if (t != token) return;
				// Formats Android plays, such as MP3 or AAC, give -1 here and so fail as malformed
				// (-1007).
				if (ms < 0) { Fail(-1007); return; }
				duration = ms;
				pos = 0;
				s = S.Prepared;
				if (Prepared != null) Prepared(this, EventArgs.Empty);
			});
		}

		/// <summary>Milliseconds of sound in a RIFF/WAVE file, or -1 for anything else.</summary>
		static int WavDuration(byte[] d)
		{
			if (d == null || d.Length < 12 || System.Text.Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return -1;
			long byteRate = 0;
			for (int i = 12; i + 8 <= d.Length;) {
				string id = System.Text.Encoding.ASCII.GetString(d, i, 4);
				long size = BitConverter.ToUInt32(d, i + 4);
				if (id == "fmt " && i + 20 <= d.Length) byteRate = BitConverter.ToUInt32(d, i + 16);
				if (id == "data") return byteRate <= 0 ? -1 : (int)(size * 1000 / byteRate);
				i += 8 + (int)size + (int)(size & 1);
			}
			return -1;
		}

		void Schedule()
		{
			int t = ++token;
			Looper.Post(() => {
				if (t != token || s != S.Started) return;
				pos = duration;
				s = S.Completed;
				if (Completion != null) Completion(this, EventArgs.Empty);
			}, duration - pos);
		}

		public void Start()
		{
			Alive();
			if (s == S.Started) return;
			if (!In(S.Prepared, S.Paused, S.Completed)) { Fail(-38); return; }
			if (s == S.Completed) pos = 0;
			s = S.Started;
			startedAt = Looper.Now;
			Schedule();
		}

		public void Pause()
		{
			Alive();
			if (s == S.Paused) return;
			if (s != S.Started) { Fail(-38); return; }
			pos = CurrentPosition;
			s = S.Paused;
			token++;
		}

		public void Stop()
		{
			Alive();
			if (!In(S.Prepared, S.Started, S.Paused, S.Completed, S.Stopped)) { Fail(-38); return; }
			pos = 0;
			s = S.Stopped;
			token++;
		}

		public void SeekTo(int msec)
		{
			Alive();
			if (!In(S.Prepared, S.Started, S.Paused, S.Completed)) { Fail(-38); return; }
			pos = Math.Max(0, Math.Min(duration, msec));
			if (s == S.Started) { startedAt = Looper.Now; Schedule(); }
			Looper.Post(() => { if (SeekComplete != null) SeekComplete(this, EventArgs.Empty); });
		}

		public void Reset() { Alive(); s = S.Idle; token++; data = null; pos = duration = 0; }
		public void Release() { s = S.End; token++; data = null; }
	}
}

namespace Android.Net
{
	public enum WifiMode { Full = 1 }

	public class Uri : Java.Lang.Object
	{
		readonly string s;
		Uri(string s) { this.s = s; }
		public static Uri Parse(string uriString) { return new Uri(uriString); }
		public override string ToString() { return s; }
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
		public string TypeName { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>The device's one network, or null while it is offline.</summary>
		public NetworkInfo ActiveNetworkInfo { get { return Sys.Online ? new NetworkInfo { IsConnected = true, TypeName = "WIFI" } : null; } }
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		/// <summary>Counted, as Android's are by default: held until released as often as acquired.</summary>
		public class WifiLock : Java.Lang.Object
		{
			internal int Count;
			public bool IsHeld { get { return Count > 0; } }
			public void Acquire() { Count++; }
			public void Release()
			{
				if (Count == 0) throw new Java.Lang.RuntimeException("WifiLock under-locked");
				Count--;
			}
		}

		internal readonly System.Collections.Generic.List<WifiLock> Locks = new System.Collections.Generic.List<WifiLock>();

		public WifiLock CreateWifiLock(Android.Net.WifiMode lockType, string tag)
		{
			var l = new WifiLock();
			Locks.Add(l);
			return l;
		}
	}
}

namespace Android.Webkit
{
	public enum ClientError { Unknown = -1, Connect = -6 }

	public class WebSettings : Java.Lang.Object
	{
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
	}

	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();
		internal CookieContainer Container = new CookieContainer();
		public void RemoveAllCookie() { Container = new CookieContainer(); }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
		public virtual void OnLoadResource(WebView view, string url) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	/// <summary>
	/// Loads over HTTP with the cookie store, following redirects itself; the client hears of each
	/// address (OnLoadResource), of the final one with its #fragment (OnPageFinished), or of a failure.
	/// </summary>
	public class WebView : Android.Views.View
	{
		WebViewClient client;
		int seq;
		internal string Url;

		public WebView(Context context) : base(context) { }
		public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public WebView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public WebSettings Settings { get; } = new WebSettings();
		public void SetWebViewClient(WebViewClient client) { this.client = client; }

		public void LoadUrl(string url)
		{
			int my = ++seq;
			var ctx = Sys.Ctx;
			Action<Action<WebViewClient>> post = f => Looper.Enqueue(ctx, () => { if (my == seq && client != null) f(client); }, 0);
			Web.Begin();
			Task.Run(async () => {
				string current = url;
				try {
					for (int hop = 0; ; hop++) {
						string at = current;
						post(c => c.OnLoadResource(this, at));
						if (at.StartsWith("file:///android_asset/")) {
							if (!System.IO.File.Exists(Android.Content.Res.AssetManager.PathOf(at.Substring(22)))) throw new Java.IO.FileNotFoundException(at);
							break;
						}
						if (hop >= 20) throw new HttpRequestException("net::ERR_TOO_MANY_REDIRECTS");
						using (var r = await Web.Get(at, CookieManager.Instance.Container, false)) {
							int code = (int)r.StatusCode;
							// Redirects are followed without asking ShouldOverrideUrlLoading,
							// which Android consults for server redirects.
							if (code >= 300 && code < 400 && r.Headers.Location != null) {
								var loc = r.Headers.Location;
								current = loc.IsAbsoluteUri ? loc.OriginalString : new System.Uri(new System.Uri(at), loc).ToString();
								continue;
							}
							// The body is read and dropped. Nothing is rendered, no script runs
							// and the Settings values are never used.
							await r.Content.ReadAsStringAsync();
							Looper.Enqueue(ctx, () => { if (my == seq) Url = at; }, 0);
						}
						break;
					}
					string final = current;
					post(c => c.OnPageFinished(this, final));
				} catch (Exception e) {
					string failing = current;
					Looper.Enqueue(ctx, () => { if (my == seq) Url = failing; }, 0);
					// Every HttpRequestException maps to Connect, so DNS failures give -6, where
					// Android reports a host lookup error. A timeout comes out as a cancellation
					// and gives Unknown rather than Android's timeout code.
					post(c => c.OnReceivedError(this, e is HttpRequestException ? ClientError.Connect : ClientError.Unknown, e.Message, failing));
				} finally { Web.End(); }
			});
		}
	}
}
