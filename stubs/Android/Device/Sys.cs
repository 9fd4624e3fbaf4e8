// Plain stand-in for Android's system side: the app's package (resources, manifest), its process,
// the activity task with Android's lifecycle order, services, preferences and what the device
// records (toasts, outside apps, notification, analytics hits, a crash).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Device
{
	public sealed class OutsideApp
	{
		public string Kind, Url, Subject;
		public string[] Emails;
		public override string ToString()
		{
			return Kind == "browser" ? "browser " + Url
				: Kind + " to " + string.Join(",", Emails ?? new string[0]) + " subject \"" + Subject + "\"";
		}
	}

	internal sealed class OutsideActivity : Activity
	{
		internal OutsideApp App;
	}

	internal sealed class ServiceRecord
	{
		public Type Type;
		public Service Svc;
		public bool Started, Created, BindCalled, Rebind;
		public int StartId;
		public IBinder Binder;
		public Intent BindIntent;
		public ComponentName Name;
		public readonly List<KeyValuePair<IServiceConnection, Context>> Conns = new List<KeyValuePair<IServiceConnection, Context>>();
		public readonly HashSet<IServiceConnection> Connected = new HashSet<IServiceConnection>();
		/// <summary>The connections bound with Bind.AutoCreate: only these keep a service that is not started alive.</summary>
		public readonly HashSet<IServiceConnection> AutoCreate = new HashSet<IServiceConnection>();
		public bool KeptByBinding { get { return Conns.Any(c => AutoCreate.Contains(c.Key)); } }
	}

	internal static class Sys
	{
		internal const int New = 0, Created = 1, Started = 2, Resumed = 3, Paused = 4, Stopped = 5, Destroyed = 6;

		internal static Assembly App;
		internal static string AppDir, Package = "", VersionName = "", Label = "";
		internal static Resources Res;
		internal static Type MainActivity;
		static Type[] appTypes = new Type[0];
		static readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
		static readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>();
		internal static readonly string[] AndroidIds = { "content", "search_plate", "search_mag_icon", "search_src_text" };

		internal static MainContext Ctx;
		internal static Application AppContext;
		internal static int Work;
		internal static bool Online = true, MailApp = true, Keyboard;
		internal static string GoogleAccount;
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static bool TaskFront;
		internal static readonly Dictionary<Type, ServiceRecord> Services = new Dictionary<Type, ServiceRecord>();
		static readonly Dictionary<string, Prefs> prefs = new Dictionary<string, Prefs>();

		internal static readonly List<string> Toasts = new List<string>();
		internal static readonly List<OutsideApp> Outside = new List<OutsideApp>();
		internal static readonly List<IDictionary<string, string>> Hits = new List<IDictionary<string, string>>();
		internal static readonly List<string> AppsFlyer = new List<string>();
		internal static Notification Notification;
		internal static Service NotificationOwner;
		internal static string CrashText;
		internal static PopupMenu Popup;
		internal static AudioManager.IOnAudioFocusChangeListener Focus;

		internal static ActivityManager Am;
		internal static ConnectivityManager Cm;
		internal static AudioManager Audio;
		internal static WifiManager Wifi;
		internal static InputMethodManager Imm;
		internal static PackageManager Pm;

		internal static Activity Top { get { return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; } }

		// ---- package ----

		internal static void Install(Assembly app)
		{
			if (App == app) return;
			App = app;
			AppDir = Path.GetDirectoryName(app.Location);
			appTypes = app.GetTypes();
			ids.Clear(); names.Clear();
			var rt = appTypes.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
			if (rt != null)
				foreach (var kind in rt.GetNestedTypes()) {
					string k = kind.Name.ToLowerInvariant();
					ids[k] = new Dictionary<string, int>();
					names[k] = new Dictionary<int, string>();
					foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))) {
						int v = (int)f.GetValue(null);
						ids[k][f.Name] = v;
						names[k][v] = f.Name;
					}
				}
			var manifest = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
			if (File.Exists(manifest)) {
				var root = XDocument.Load(manifest).Root;
				Package = (string)root.Attribute("package") ?? "";
				VersionName = (string)root.Attribute(Xml.A + "versionName") ?? "";
				Label = (string)root.Element("application")?.Attribute(Xml.A + "label") ?? "";
			}
			Res = new Resources();
			MainActivity = appTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true);
		}

		internal static int Id(string kind, string name, bool make = false)
		{
			if (ids.TryGetValue(kind, out var m) && m.TryGetValue(name, out var v)) return v;
			if (!make) return 0;
			if (m == null) { ids[kind] = m = new Dictionary<string, int>(); names[kind] = new Dictionary<int, string>(); }
			v = 0x7f700000 + m.Count;
			while (names[kind].ContainsKey(v)) v++;
			m[name] = v;
			names[kind][v] = name;
			return v;
		}

		/// <summary>
		/// These ids differ from Android's: content gets 0x01020000 here, while
		/// android.R.id.content is 0x01020002. Names outside the four listed give 0.
		/// </summary>
		internal static int AndroidId(string name) { int i = Array.IndexOf(AndroidIds, name); return i < 0 ? 0 : 0x01020000 + i; }

		internal static string Name(string kind, int id)
		{
			if (kind == "id" && (id & 0x7fff0000) == 0x01020000 && (id & 0xffff) < AndroidIds.Length) return "android:" + AndroidIds[id & 0xffff];
			return names.TryGetValue(kind, out var m) && m.TryGetValue(id, out var n) ? n : null;
		}

		internal static string JavaName(Type t) { return (t.Namespace ?? "").ToLowerInvariant() + "." + t.Name; }

		internal static Type FindType(string name)
		{
			return appTypes.Concat(typeof(Sys).Assembly.GetTypes())
				.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
		}

		// ---- process ----

		internal static void StartProcess()
		{
			if (App == null) throw new InvalidOperationException("no app installed");
			if (!(System.Net.Http.HttpClient.DefaultProxy is Web.DeviceProxy)) System.Net.Http.HttpClient.DefaultProxy = new Web.DeviceProxy();
			Ctx = new MainContext();
			AppContext = new Application();
			Am = new ActivityManager(); Cm = new ConnectivityManager(); Audio = new AudioManager();
			Wifi = new WifiManager(); Imm = new InputMethodManager(); Pm = new PackageManager();
			prefs.Clear();
			TaskFront = true;
		}

		/// <summary>Kills the app's process: nothing of it is called any more.</summary>
		internal static void Kill()
		{
			Ctx = null;
			Stack.Clear();
			Services.Clear();
			Notification = null; NotificationOwner = null; Popup = null; Focus = null; Keyboard = false;
			prefs.Clear();
		}

		internal static void Crash(Exception e)
		{
			CrashText = "Unfortunately, " + (Label.Length > 0 ? Label : Package) + " has stopped.\n" + e;
			Console.WriteLine("FATAL EXCEPTION: main\n" + e);
			Kill();
		}

		internal static void Records()
		{
			Toasts.Clear(); Outside.Clear(); Hits.Clear(); AppsFlyer.Clear(); CrashText = null;
			Online = true; MailApp = true; GoogleAccount = null;
			Android.Webkit.CookieManager.Instance.RemoveAllCookie();
		}

		internal static void CheckThread()
		{
			// Android throws CalledFromWrongThreadException, a subclass of
			// AndroidRuntimeException. This throws the base type, so a catch for the subclass does
			// not catch it.
			if (Ctx != null && !Looper.OnLoop)
				throw new Android.Util.AndroidRuntimeException("Only the original thread that created a view hierarchy can touch its views.");
		}

		internal static Prefs Prefs(string name)
		{
			if (!prefs.TryGetValue(name, out var p)) prefs[name] = p = new Prefs(name);
			return p;
		}

		internal static Java.Lang.Object GetSystemService(Context c, string name)
		{
			switch (name) {
			case Context.ActivityService: return Am;
			case Context.LayoutInflaterService: return new Android.Views.LayoutInflater(c);
			case Context.ConnectivityService: return Cm;
			case Context.InputMethodService: return Imm;
			case Context.AudioService: return Audio;
			case Context.WifiService: return Wifi;
			}
			return null;
		}

		// ---- activities ----

		static void Call(Activity a, string what, Action f)
		{
			a.superCalled = false;
			f();
			if (!a.superCalled)
				throw new Android.Util.SuperNotCalledException("Activity " + JavaName(a.GetType()) + " did not call through to super." + what + "()");
		}

		static void Create(Activity a) { a.state = Created; Call(a, "onCreate", () => a.OnCreate(null)); }
		static void Start(Activity a)
		{
			if (a.state == Stopped) Call(a, "onRestart", a.OnRestart);
			a.state = Started;
			Call(a, "onStart", a.OnStart);
		}
		static void Resume(Activity a)
		{
			var results = a.pendingResults.ToList();
			a.pendingResults.Clear();
			foreach (var r in results) a.OnActivityResult(r.Item1, r.Item2, r.Item3);
			a.state = Resumed;
			Call(a, "onResume", a.OnResume);
		}
		static void Pause(Activity a) { a.state = Paused; Call(a, "onPause", a.OnPause); }
		static void Stop(Activity a) { a.state = Stopped; Call(a, "onStop", a.OnStop); }
		static void Destroy(Activity a)
		{
			if (a.state == Destroyed || a.state == New) { a.state = Destroyed; return; }
			if (a.state == Resumed) Pause(a);
			if (a.state == Started || a.state == Paused) Stop(a);
			a.state = Destroyed;
			Call(a, "onDestroy", a.OnDestroy);
			a.dialogs.Clear();
			if (Popup != null && Popup.Owner == a) Popup = null;
			foreach (var rec in Services.Values.ToList())
				foreach (var c in rec.Conns.Where(c => c.Value == a).ToList()) {
					Console.WriteLine("Activity " + JavaName(a.GetType()) + " has leaked ServiceConnection " + c.Key);
					Unbind(rec, c.Key);
				}
		}

		/// <summary>
		/// One change of the task: the activities in remove are finished, push (new) or renew (already in
		/// the task) comes to the top; callbacks in Android's order.
		/// </summary>
		static void Transition(IList<Activity> remove, Activity push, Activity renew = null, Intent newIntent = null)
		{
			var oldTop = Top;
			foreach (var r in remove) {
				Stack.Remove(r);
				r.finishing = true;
				if (r.resultTo != null && r.requestCode >= 0)
					r.resultTo.pendingResults.Add(Tuple.Create(r.requestCode, r.resultCode, r.resultData));
			}
			if (push != null) { Stack.Add(push); TaskFront = true; }
			if (renew != null) { Stack.Remove(renew); Stack.Add(renew); TaskFront = true; }
			var newTop = Top;
			if (oldTop != null && oldTop.state == Resumed && (oldTop != newTop || renew == oldTop)) Pause(oldTop);
			if (newTop != null && TaskFront && newTop.state != Resumed) {
				if (newTop.state == New) Create(newTop);
				if (newTop.state == Created || newTop.state == Stopped) Start(newTop);
				if (renew == newTop) newTop.OnNewIntent(newIntent);
				Resume(newTop);
			}
			if (oldTop != null && oldTop != newTop && !remove.Contains(oldTop)) {
				if (oldTop.state == Paused) Stop(oldTop);
				// Only a push finishes a noHistory activity here. Android also finishes it when it
				// is stopped because an existing activity was brought forward or the task went to
				// the back.
				if (oldTop.noHistory && push != null) {
					Stack.Remove(oldTop);
					oldTop.finishing = true;
					Destroy(oldTop);
				}
			}
			foreach (var r in remove) Destroy(r);
		}

		internal static Type ResolveActivity(Intent i)
		{
			if (i.ComponentType != null) return i.ComponentType;
			if (i.Component != null)
				return appTypes.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && JavaName(t) == i.Component.ClassName);
			return null;
		}

		internal static void StartActivity(Activity from, Intent intent, int req)
		{
			var type = ResolveActivity(intent);
			if (type == null) {
				var o = OutsideFor(intent);
				Looper.Post(() => {
					Outside.Add(o);
					Transition(new Activity[0], new OutsideActivity { App = o, Intent = intent });
				});
				return;
			}
			Looper.Post(() => DoStart(from, intent, type, req));
		}

		static OutsideApp OutsideFor(Intent i)
		{
			if (i.Action == Intent.ActionView && i.Data != null)
				return new OutsideApp { Kind = "browser", Url = i.Data.ToString() };
			if (i.Action == Intent.ActionSend && MailApp)
				return new OutsideApp { Kind = i.Type == "message/rfc822" ? "e-mail" : "share", Emails = i.GetStringArrayExtra(Intent.ExtraEmail), Subject = i.GetStringExtra(Intent.ExtraSubject) };
			throw new ActivityNotFoundException("No Activity found to handle " + i);
		}

		static void DoStart(Activity from, Intent intent, Type type, int req)
		{
			var attr = type.GetCustomAttribute<ActivityAttribute>(false);
			var mode = attr == null ? LaunchMode.Multiple : attr.LaunchMode;
			bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0;
			bool singleTop = mode == LaunchMode.SingleTop || (intent.Flags & ActivityFlags.SingleTop) != 0;
			var top = Top;
			var remove = new List<Activity>();
			if (singleTop && top != null && top.GetType() == type && !top.finishing) {
				Transition(remove, null, top, intent);
				return;
			}
			if (clearTop || mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance) {
				var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.finishing);
				if (existing != null) {
					remove.AddRange(Stack.Skip(Stack.IndexOf(existing) + 1).Reverse());
					if (mode != LaunchMode.Multiple || singleTop) {
						Transition(remove, null, existing, intent);
						return;
					}
					remove.Add(existing);
				}
			}
			var act = (Activity)Activator.CreateInstance(type);
			act.Intent = intent;
			act.noHistory = (attr != null && attr.NoHistory) || (intent.Flags & ActivityFlags.NoHistory) != 0;
			if (req >= 0 && from != null) { act.resultTo = from; act.requestCode = req; }
			Transition(remove, act);
		}

		internal static void Finish(Activity a)
		{
			a.finishing = true;
			Looper.Post(() => {
				if (Stack.Contains(a)) Transition(new[] { a }, null);
				else Destroy(a);
			});
		}

		internal static void FinishAffinity(Activity a)
		{
			a.finishing = true;
			Looper.Post(() => {
				int i = Stack.IndexOf(a);
				if (i >= 0) Transition(Stack.Take(i + 1).Reverse().ToList(), null);
			});
		}

		internal static void ToBack()
		{
			TaskFront = false;
			var t = Top;
			if (t == null) return;
			if (t.state == Resumed) Pause(t);
			if (t.state == Paused) Stop(t);
		}

		/// <summary>The launcher's tap on the app's icon.</summary>
		internal static void Launch(string data)
		{
			if (Ctx == null) StartProcess();
			if (Stack.Count == 0) {
				if (MainActivity == null) throw new InvalidOperationException("the app has no MainLauncher activity");
				var intent = new Intent(Intent.ActionMain);
				intent.SetComponent(new ComponentName(Package, JavaName(MainActivity)));
				if (data != null) intent.SetData(Android.Net.Uri.Parse(data));
				Looper.Post(() => DoStart(null, intent, MainActivity, -1));
			} else if (!TaskFront) {
				Looper.Post(() => { TaskFront = true; Transition(new Activity[0], null); });
			}
		}

		// ---- services ----

		static IEnumerable<Type> ServiceTypes(Intent i)
		{
			var all = appTypes.Where(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract);
			if (i.ComponentType != null) return all.Where(t => t == i.ComponentType);
			if (i.Component != null) return all.Where(t => JavaName(t) == i.Component.ClassName);
			if (i.Action == null) return new Type[0];
			return all.Where(t => t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains(i.Action)));
		}

		internal static IList<Type> MatchServices(Intent i) { return ServiceTypes(i).ToList(); }

		static ServiceRecord Record(Type t)
		{
			if (!Services.TryGetValue(t, out var r))
				Services[t] = r = new ServiceRecord { Type = t, Name = new ComponentName(Package, JavaName(t)) };
			return r;
		}

		internal static IEnumerable<ServiceRecord> Running { get { return Services.Values.Where(r => r.Started || r.Created); } }

		internal static ComponentName StartService(Intent i)
		{
			var t = ServiceTypes(i).FirstOrDefault();
			if (t == null) return null;
			var r = Record(t);
			r.Started = true;
			Looper.Post(() => {
				if (!Services.ContainsValue(r) || !r.Started) return;
				EnsureCreated(r);
				// The returned StartCommandResult is ignored. Kill drops started services and
				// nothing restarts them, whereas Android recreates a sticky service after its
				// process is killed.
				r.Svc.OnStartCommand(i, 0, ++r.StartId);
			});
			return r.Name;
		}

		static void EnsureCreated(ServiceRecord r)
		{
			if (r.Created) return;
			r.Created = true;
			r.Svc = (Service)Activator.CreateInstance(r.Type);
			r.Svc.OnCreate();
			Connect(r);
		}

		static void Connect(ServiceRecord r)
		{
			if (!r.Created || r.Conns.Count == 0) return;
			if (!r.BindCalled) {
				r.BindCalled = true;
				if (r.Rebind) r.Svc.OnRebind(r.BindIntent); else r.Binder = r.Svc.OnBind(r.BindIntent);
			}
			foreach (var c in r.Conns.Select(c => c.Key).Where(c => !r.Connected.Contains(c)).ToList()) {
				r.Connected.Add(c);
				Looper.Post(() => { if (r.Conns.Any(x => x.Key == c)) c.OnServiceConnected(r.Name, r.Binder); });
			}
		}

		internal static bool StopService(Intent i)
		{
			var t = ServiceTypes(i).FirstOrDefault();
			if (t == null || !Services.TryGetValue(t, out var r) || !r.Started) return false;
			r.Started = false;
			if (!r.KeptByBinding) DestroyService(r);
			return true;
		}

		/// <summary>
		/// Destroys the service; connections bound without Bind.AutoCreate are told it is gone and stay
		/// registered, to be connected again when the service is next created.
		/// </summary>
		static void DestroyService(ServiceRecord r)
		{
			var svc = r.Created ? r.Svc : null;
			var lost = r.Connected.ToList();
			r.Created = r.BindCalled = r.Rebind = false;
			r.Svc = null;
			r.Binder = null;
			r.Connected.Clear();
			if (r.Conns.Count == 0) Services.Remove(r.Type);
			Looper.Post(() => {
				if (svc == null) return;
				foreach (var c in lost.Where(c => r.Conns.Any(x => x.Key == c))) c.OnServiceDisconnected(r.Name);
				svc.OnDestroy();
				if (NotificationOwner == svc) { Notification = null; NotificationOwner = null; }
			});
		}

		internal static bool BindService(Context owner, Intent i, IServiceConnection c, Bind flags)
		{
			var t = ServiceTypes(i).FirstOrDefault();
			if (t == null) return false;
			var r = Record(t);
			r.Conns.Add(new KeyValuePair<IServiceConnection, Context>(c, owner));
			if ((flags & Bind.AutoCreate) != 0) r.AutoCreate.Add(c);
			if (r.BindIntent == null) r.BindIntent = i;
			Looper.Post(() => {
				if ((flags & Bind.AutoCreate) != 0 && Services.ContainsValue(r)) EnsureCreated(r);
				Connect(r);
			});
			return true;
		}

		internal static void UnbindService(IServiceConnection c)
		{
			var r = Services.Values.FirstOrDefault(x => x.Conns.Any(k => k.Key == c));
			if (r == null) throw new Java.Lang.IllegalArgumentException("Service not registered: " + c);
			Unbind(r, c);
		}

		static void Unbind(ServiceRecord r, IServiceConnection c)
		{
			r.Conns.RemoveAll(k => k.Key == c);
			r.Connected.Remove(c);
			r.AutoCreate.Remove(c);
			if (r.Conns.Count == 0 && r.BindCalled) {
				r.BindCalled = false;
				var svc = r.Svc;
				Looper.Post(() => { bool rebind = svc.OnUnbind(r.BindIntent); if (r.Svc == svc) r.Rebind = rebind; });
			}
			if (!r.Started && !r.KeptByBinding) DestroyService(r);
		}
	}

	internal static class Xml
	{
		internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
	}
}
