// Plain stand-in for Android: Android.Content, Content.PM, Content.Res, Android.Preferences and
// Android.OS. Resources and assets are read from the folders copied beside the app's assembly;
// preferences live in files under the app's data folder ($HOME).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Device;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity", LayoutInflaterService = "layout_inflater",
			ConnectivityService = "connectivity", InputMethodService = "input_method",
			AudioService = "audio", WifiService = "wifi";

		public Context ApplicationContext { get { return Sys.AppContext; } }
		public Resources Resources { get { return Sys.Res; } }
		public AssetManager Assets { get { return Sys.Res.Assets; } }
		public string PackageName { get { return Sys.Package; } }
		public PackageManager PackageManager { get { return Sys.Pm; } }
		public Java.Lang.Object GetSystemService(string name) { return Sys.GetSystemService(this, name); }
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return Sys.Prefs(name); }
		public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }
		public virtual void StartActivity(Intent intent) { Sys.StartActivity(null, intent, -1); }
		public ComponentName StartService(Intent service) { return Sys.StartService(service); }
		public bool StopService(Intent service) { return Sys.StopService(service); }
		public bool BindService(Intent service, IServiceConnection conn, Bind flags) { return Sys.BindService(this, service, conn, flags); }
		public void UnbindService(IServiceConnection conn) { Sys.UnbindService(conn); }
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// Returns this object itself, while Android's ContextWrapper returns the context it wraps.
		/// </summary>
		public Context BaseContext { get { return this; } }
	}

	public enum FileCreationMode { Private = 0 }
	[Flags] public enum Bind { AutoCreate = 1 }
	[Flags]
	public enum ActivityFlags
	{
		NoAnimation = 0x10000, SingleTop = 0x20000000, ClearTop = 0x4000000,
		NoHistory = 0x40000000
	}

	public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
	{
		public ActivityNotFoundException(string m) : base(m) { }
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; private set; }
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public string PackageName { get; private set; }
		public string ClassName { get; private set; }
		public override string ToString() { return "ComponentInfo{" + PackageName + "/" + ClassName + "}"; }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW",
			ActionSend = "android.intent.action.SEND", ExtraEmail = "android.intent.extra.EMAIL",
			ExtraSubject = "android.intent.extra.SUBJECT";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		internal Type ComponentType;

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type)
		{
			ComponentType = type;
			Component = new ComponentName(Sys.Package, Sys.JavaName(type));
		}
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Component = o.Component; ComponentType = o.ComponentType; Flags = o.Flags;
			foreach (var e in o.extras) extras[e.Key] = e.Value;
		}

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public ComponentName Component { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetComponent(ComponentName c) { Component = c; ComponentType = null; return this; }
		public Intent PutExtra(string name, bool v) { extras[name] = v; return this; }
		public Intent PutExtra(string name, long v) { extras[name] = v; return this; }
		public Intent PutExtra(string name, string v) { extras[name] = v; return this; }
		public Intent PutExtra(string name, string[] v) { extras[name] = v; return this; }

		// A value of another type reads as the default, as Bundle does after its ClassCastException.
		T Get<T>(string name, T def) { return extras.TryGetValue(name, out var v) && v is T t ? t : def; }
		public bool GetBooleanExtra(string name, bool def) { return Get(name, def); }
		public long GetLongExtra(string name, long def) { return Get(name, def); }
		public string GetStringExtra(string name) { return Get<string>(name, null); }
		public string[] GetStringArrayExtra(string name) { return Get<string[]>(name, null); }

		public override string ToString()
		{
			return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
				+ (Type != null ? "typ=" + Type + " " : "") + (Component != null ? "cmp=" + Component.PackageName + "/" + Component.ClassName + " " : "") + "}";
		}
	}

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	/// <summary>One preferences file, shared_prefs/NAME.xml in the app's data folder, in Android's format.</summary>
	internal sealed class Prefs : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, object> map = new Dictionary<string, object>();

		internal static string Dir { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs"); } }

		public Prefs(string name)
		{
			path = System.IO.Path.Combine(Dir, name + ".xml");
			if (!File.Exists(path)) return;
			foreach (var e in XDocument.Load(path).Root.Elements()) {
				string k = (string)e.Attribute("name"), v = (string)e.Attribute("value");
				// Only boolean and string entries are read. The int, long, float and set entries
				// that Android also writes are dropped here, and Write then rewrites the file
				// without them.
				switch (e.Name.LocalName) {
				case "boolean": map[k] = v == "true"; break;
				case "string": map[k] = e.Value; break;
				}
			}
		}

		T Get<T>(string key, T def)
		{
			lock (map) {
				if (!map.TryGetValue(key, out var v)) return def;
				if (v is T t) return t;
				throw new InvalidCastException("java.lang.ClassCastException: " + v.GetType().Name + " cannot be cast to " + typeof(T).Name);
			}
		}
		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public string GetString(string key, string defValue) { return Get(key, defValue); }
		public ISharedPreferencesEditor Edit() { return new Editor(this); }

		void Write(Dictionary<string, object> changes)
		{
			lock (map) {
				foreach (var c in changes) if (c.Value == null) map.Remove(c.Key); else map[c.Key] = c.Value;
				var root = new XElement("map", map.Select(p =>
					p.Value is string s ? new XElement("string", new XAttribute("name", p.Key), s)
					: new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", (bool)p.Value ? "true" : "false"))));
				Directory.CreateDirectory(Dir);
				new XDocument(root).Save(path);
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly Prefs p;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			public Editor(Prefs p) { this.p = p; }
			ISharedPreferencesEditor Put(string k, object v) { changes[k] = v; return this; }
			public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
			public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
			public ISharedPreferencesEditor Remove(string key) { return Put(key, null); }
			/// <summary>
			/// Always returns true, and a failed write surfaces as the IO exception, where Android
			/// returns false. The editor also keeps its changes after writing, so committing it
			/// again reapplies them; Android clears an editor's changes once they are committed.
			/// </summary>
			public bool Commit() { p.Write(changes); return true; }
			/// <summary>
			/// Writes to disk before returning, unlike Android, whose apply writes in the
			/// background.
			/// </summary>
			public void Apply() { p.Write(changes); }
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
		{
			return Sys.Prefs(Sys.Package + "_preferences");
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	[Flags] public enum PackageInfoFlags { }

	public class PackageInfo : Java.Lang.Object { public string VersionName; }
	public class ServiceInfo : Java.Lang.Object { public string PackageName, Name; }
	public class ResolveInfo : Java.Lang.Object { public ServiceInfo ServiceInfo; }

	public class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Java.Lang.Throwable { public NameNotFoundException(string m) : base(m) { } }

		/// <summary>
		/// Only the app's own package is known here. Any other name throws NameNotFoundException,
		/// even where Android would find that package installed.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != Sys.Package) throw new NameNotFoundException(packageName);
			return new PackageInfo { VersionName = Sys.VersionName };
		}

		public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags)
		{
			return Sys.MatchServices(intent).Select(t => new ResolveInfo { ServiceInfo = new ServiceInfo { PackageName = Sys.Package, Name = Sys.JavaName(t) } }).ToList();
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		internal static string PathOf(string name) { return System.IO.Path.Combine(Sys.AppDir, "Assets", name); }
		public Stream Open(string fileName)
		{
			if (!File.Exists(PathOf(fileName))) throw new Java.IO.FileNotFoundException(fileName);
			return File.OpenRead(PathOf(fileName));
		}
	}

	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string m) : base(m) { } }

		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		internal readonly string Dir = System.IO.Path.Combine(Sys.AppDir, "Resources");

		internal Resources()
		{
			Assets = new AssetManager();
			var dir = System.IO.Path.Combine(Dir, "values");
			if (Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir, "*.xml"))
					foreach (var e in XDocument.Load(f).Root.Elements().Where(e => e.Attribute("name") != null))
						values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
		}

		public AssetManager Assets { get; private set; }

		string Value(string kind, int id)
		{
			var n = Sys.Name(kind, id);
			if (n == null || !values.TryGetValue(kind + "/" + n, out var v))
				throw new NotFoundException(kind + " resource ID #0x" + id.ToString("x"));
			return v;
		}

		public string GetString(int id)
		{
			var v = Value("string", id).Trim();
			if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"') v = v.Substring(1, v.Length - 2);
			return v.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
		}

		public Color GetColor(int id) { return Color.ParseColor(Value("color", id).Trim()); }

		internal string FileOf(string kind, int id)
		{
			var n = Sys.Name(kind, id);
			var dir = System.IO.Path.Combine(Dir, kind);
			var f = n == null || !Directory.Exists(dir) ? null : Directory.GetFiles(dir, n + ".*").FirstOrDefault();
			if (f == null) throw new NotFoundException(kind + " resource ID #0x" + id.ToString("x"));
			return f;
		}

		/// <summary>
		/// Always wraps the decoded file in a BitmapDrawable, where Android builds shape, selector
		/// and other drawables from XML files.
		/// </summary>
		public Drawable GetDrawable(int id) { return new BitmapDrawable(this, BitmapFactory.DecodeResource(this, id)); }

		/// <summary>"[package:]type/name"; the android package names the inner views of the stand-in's widgets.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			string pkg = defPackage, type = defType;
			int c = name.IndexOf(':');
			if (c >= 0) { pkg = name.Substring(0, c); name = name.Substring(c + 1); }
			int s = name.IndexOf('/');
			if (s >= 0) { type = name.Substring(0, s); name = name.Substring(s + 1); }
			if (pkg == "android") return type == "id" ? Sys.AndroidId(name) : 0;
			return type == null ? 0 : Sys.Id(type, name);
		}
	}
}

namespace Android.OS
{
	/// <summary>
	/// Holds no values, unlike Android's Bundle; here OnCreate always receives null anyway.
	/// </summary>
	public class Bundle : Java.Lang.Object { }
	public interface IBinder { }
	public class Binder : Java.Lang.Object, IBinder { }
	public enum WakeLockFlags { Partial = 1 }
	public static class SystemClock
	{
		public static long UptimeMillis() { return Environment.TickCount64; }
	}
}
