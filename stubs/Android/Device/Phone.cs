// Plain stand-in for a phone: the device API through which the device shell and the tests start an
// app on the Android stand-in, use its screen as a person would, and read what it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using DK.Ostebaronen.Droid.ViewPagerIndicator;

namespace Android.Device
{
	/// <summary>A use of the screen that cannot be made (no such view shown, no dialog, ...).</summary>
	public class DeviceException : Exception { public DeviceException(string message) : base(message) { } }

	public sealed class ViewInfo
	{
		public string Id, Type, Text, Image;
		public bool Enabled;
		public int Depth;
		public override string ToString()
		{
			return (Id ?? "-") + " " + Type + (Text != null ? " \"" + Text.Replace("\n", "\\n") + "\"" : "") + (Image != null ? " [" + Image + "]" : "") + (Enabled ? "" : " (disabled)");
		}
	}

	public sealed class RowInfo
	{
		public string Text;
		public override string ToString() { return Text; }
	}

	public sealed class ListInfo { public string Id; public List<RowInfo> Rows; }
	public sealed class PagerInfo { public string Id; public int Page, Count; }

	public sealed class DialogInfo
	{
		public string Title, Message, Field;
		public List<string> Buttons;
	}

	/// <summary>What the phone shows at one moment, and what it has recorded since the last reset.</summary>
	public sealed class Screen
	{
		public string TopActivity;
		public List<string> Task, Services;
		public List<ViewInfo> Views;
		public List<ListInfo> Lists;
		public List<PagerInfo> Pagers;
		public DialogInfo Dialog;
		public List<string> Menu;
		public bool Keyboard;
		public List<string> Toasts;
		public string Notification, Crash;
		public List<OutsideApp> Outside;
		/// <summary>How often the app's wifi locks are acquired and not yet released.</summary>
		public int WifiLocks;

		public ViewInfo View(string id) { return Views.FirstOrDefault(v => v.Id == id); }
		public ListInfo List(string id) { return Lists.FirstOrDefault(l => l.Id == id); }
		public PagerInfo Pager(string id) { return Pagers.FirstOrDefault(p => p.Id == id); }
	}

	public static class Phone
	{
		static int toastsRendered, outsideRendered;
		static bool crashRendered;

		// ---- starting and time ----

		/// <summary>Taps the app's icon: starts its MainLauncher activity (data: the launch intent's data URI), or brings its task back.</summary>
		public static void Launch(Assembly app, string data = null)
		{
			Looper.EnsureStarted();
			Looper.Invoke(() => { if (Sys.App != app) { Sys.Kill(); Sys.Install(app); } return 0; });
			Launch(data);
		}

		public static void Launch(string data = null)
		{
			Looper.EnsureStarted();
			Looper.Invoke(() => { Sys.Launch(data); return 0; });
			Looper.Settle();
		}

		/// <summary>Stops the app at once (no callbacks), clears task, services and all records; network back on.</summary>
		public static void Reset(bool clearPreferences = false)
		{
			Looper.EnsureStarted();
			Looper.Invoke(() => {
				Sys.Kill();
				Sys.Records();
				if (clearPreferences && Directory.Exists(Android.Content.Prefs.Dir)) Directory.Delete(Android.Content.Prefs.Dir, true);
				return 0;
			});
			toastsRendered = outsideRendered = 0;
			crashRendered = false;
		}

		/// <summary>Lets the phone run for ms milliseconds (timers, network answers, playback).</summary>
		public static void Run(int ms) { Thread.Sleep(ms); Looper.Settle(); }

		/// <summary>Runs until nothing is queued, no async work of the app is pending and no load is in flight; false on timeout.</summary>
		public static bool RunUntilIdle(int maxMs = 15000)
		{
			long end = Looper.Now + maxMs;
			int calm = 0;
			while (Looper.Now < end) {
				calm = Looper.Idle() ? calm + 1 : 0;
				if (calm >= 3) return true;
				Thread.Sleep(15);
			}
			return false;
		}

		/// <summary>Runs until the condition (read from this thread, e.g. through Screen) holds; false on timeout.</summary>
		public static bool RunUntil(Func<bool> condition, int maxMs = 15000)
		{
			long end = Looper.Now + maxMs;
			while (true) {
				Looper.Settle();
				if (condition()) return true;
				if (Looper.Now >= end) return false;
				Thread.Sleep(20);
			}
		}

		public static bool Online { get { return Sys.Online; } set { Sys.Online = value; } }

		/// <summary>Whether an e-mail app is installed (ActionSend otherwise finds no activity).</summary>
		public static bool MailApp { get { return Sys.MailApp; } set { Sys.MailApp = value; } }

		/// <summary>The name of the device's Google account; null when it has none.</summary>
		public static string GoogleAccount { get { return Sys.GoogleAccount; } set { Sys.GoogleAccount = value; } }

		public static IReadOnlyList<IDictionary<string, string>> AnalyticsHits { get { lock (Sys.Hits) return Sys.Hits.ToList(); } }
		public static IReadOnlyList<string> AppsFlyerCalls { get { lock (Sys.AppsFlyer) return Sys.AppsFlyer.ToList(); } }

		// ---- using the screen ----

		public static ViewInfo Find(string id) { return Looper.Invoke(() => { var v = Lookup(id, false); return v == null ? null : Info(v, 0); }); }

		/// <summary>Taps a shown view; false if it is disabled or nothing listens to it.</summary>
		public static bool Tap(string id)
		{
			var v = Looper.Invoke(() => Must(id));
			bool clicked = false;
			Looper.Do(() => clicked = v.PerformClick());
			return clicked;
		}

		public static void PickRow(string listId, int row)
		{
			var lv = Looper.Invoke(() => {
				var l = Must(listId) as ListView ?? throw new DeviceException(listId + " is not a list");
				if (row < 0 || row >= l.ChildCount) throw new DeviceException("list " + listId + " has no row " + row);
				return l;
			});
			Looper.Do(() => lv.Pick(row));
		}

		/// <summary>Types into a text field (replacing its text) or a search view's query.</summary>
		public static void Type(string id, string text)
		{
			var v = Looper.Invoke(() => Must(id));
			if (v is SearchView sv) Looper.Do(() => sv.SetQuery(text, false));
			else if (v is EditText et) Looper.Do(() => et.Text = text);
			else throw new DeviceException(id + " is not a text field");
		}

		public static void Submit(string searchViewId)
		{
			var sv = Looper.Invoke(() => Must(searchViewId) as SearchView ?? throw new DeviceException(searchViewId + " is not a search view"));
			Looper.Do(sv.Submit);
		}

		/// <summary>Presses positive, negative or neutral on the open dialog, after typing text into its field if given.</summary>
		public static void PressDialog(string button, string text = null)
		{
			int which = button == "positive" ? -1 : button == "negative" ? -2 : button == "neutral" ? -3 : 0;
			var d = Looper.Invoke(() => {
				var dialog = OpenDialog() ?? throw new DeviceException("no dialog is open");
				if (!dialog.Buttons.ContainsKey(which)) throw new DeviceException("the dialog has no " + button + " button");
				if (text != null && Field(dialog) == null) throw new DeviceException("the dialog has no text field");
				return dialog;
			});
			Looper.Do(() => {
				if (text != null) Field(d).Text = text;
				d.Press(which);
			});
		}

		public static void PickMenu(string title)
		{
			var p = Looper.Invoke(() => {
				var m = Sys.Popup ?? throw new DeviceException("no menu is open");
				if (!m.Titles.Contains(title)) throw new DeviceException("the menu has no item \"" + title + "\"");
				return m;
			});
			Looper.Do(() => p.Pick(title));
		}

		/// <summary>Drags a seek bar's thumb to progress (in the bar's own units).</summary>
		public static void Seek(string id, int progress)
		{
			var sb = Looper.Invoke(() => Must(id) as SeekBar ?? throw new DeviceException(id + " is not a seek bar"));
			Looper.Do(() => sb.Drag(progress));
		}

		public static void Swipe(string pagerId, int page)
		{
			var vp = Looper.Invoke(() => {
				var p = Must(pagerId) as ViewPager ?? throw new DeviceException(pagerId + " is not a pager");
				if (p.Adapter == null || page < 0 || page >= p.Adapter.Count) throw new DeviceException("pager " + pagerId + " has no page " + page);
				return p;
			});
			Looper.Do(() => vp.CurrentItem = page);
		}

		public static void Back()
		{
			Looper.Do(() => {
				var top = Sys.Top;
				if (Sys.Ctx == null || !Sys.TaskFront || top == null) return;
				if (Sys.Keyboard) Sys.Keyboard = false;
				else if (top.dialogs.Count > 0) top.dialogs.RemoveAt(top.dialogs.Count - 1);
				else if (Sys.Popup != null) Sys.Popup = null;
				else top.OnBackPressed();
			});
		}

		public static void Home()
		{
			Looper.Do(() => {
				if (Sys.Ctx == null) return;
				Sys.Keyboard = false;
				Sys.Popup = null;
				Sys.ToBack();
			});
		}

		/// <summary>Starts an app service by its Java class name, as "am startservice" does (the process too if needed).</summary>
		public static void StartService(string javaClassName)
		{
			Looper.Invoke(() => {
				if (Sys.Ctx == null) { Sys.StartProcess(); Sys.TaskFront = false; }
				var i = new Android.Content.Intent("");
				i.SetComponent(new Android.Content.ComponentName(Sys.Package, javaClassName));
				if (Sys.StartService(i) == null) throw new DeviceException("no service " + javaClassName);
				return 0;
			});
			Looper.Settle();
		}

		/// <summary>Calls app code on the main thread with the shown activity, as an instrumentation does (for calls no screen makes).</summary>
		public static T Call<T>(Func<Activity, T> call)
		{
			var r = Looper.Invoke(() => call(Shown ?? throw new DeviceException("no activity is shown")));
			Looper.Settle();
			return r;
		}

		public static void AudioFocus(Android.Media.AudioFocus change)
		{
			Looper.Do(() => { if (Sys.Focus != null) Sys.Focus.OnAudioFocusChange(change); });
		}

		// ---- reading the screen ----

		internal static string IdName(int id) { return id == -1 || id == 0 ? null : Sys.Name("id", id) ?? "0x" + id.ToString("x"); }

		static Activity Shown { get { return Sys.Ctx != null && Sys.TaskFront ? Sys.Top : null; } }
		static Dialog OpenDialog() { var a = Shown; return a == null || a.dialogs.Count == 0 ? null : a.dialogs[a.dialogs.Count - 1]; }

		static EditText Field(Dialog d)
		{
			return d.View == null ? null : Walk(d.View, 0, false).Select(x => x.Item1).OfType<EditText>().FirstOrDefault();
		}

		/// <summary>The shown views under v, with their depth; rows of lists are left out unless rows is set.</summary>
		static IEnumerable<Tuple<View, int>> Walk(View v, int depth, bool rows)
		{
			if (v == null || v.Visibility != ViewStates.Visible) yield break;
			yield return Tuple.Create(v, depth);
			IEnumerable<View> kids = v is ViewGroup g ? g.children.ToList() : Enumerable.Empty<View>();
			if (v is DrawerLayout dl) kids = kids.Where(dl.Shows);
			if (v is ViewPager vp) kids = vp.Shown == null ? Enumerable.Empty<View>() : new[] { vp.Shown };
			if (v is ListView && !rows) kids = Enumerable.Empty<View>();
			foreach (var k in kids)
				foreach (var x in Walk(k, depth + 1, rows)) yield return x;
		}

		static bool Matches(View v, string id)
		{
			var n = IdName(v.Id);
			return n != null && (n == id || n == "android:" + id);
		}

		static View Lookup(string id, bool touch)
		{
			var d = OpenDialog();
			var inDialog = d == null || d.View == null ? null : Walk(d.View, 0, true).Select(x => x.Item1).FirstOrDefault(v => Matches(v, id));
			if (inDialog != null) return inDialog;
			var a = Shown;
			var v2 = a == null ? null : Walk(a.decor, 0, true).Select(x => x.Item1).FirstOrDefault(v => Matches(v, id));
			if (v2 != null && touch && d != null) throw new DeviceException("a dialog covers " + id);
			if (v2 != null && touch && Sys.Popup != null) throw new DeviceException("a menu covers " + id);
			return v2;
		}

		static View Must(string id) { return Lookup(id, true) ?? throw new DeviceException("no view \"" + id + "\" is shown"); }

		static string Drawable(int id) { return id == 0 ? null : Sys.Name("drawable", id) ?? "0x" + id.ToString("x"); }

		static ViewInfo Info(View v, int depth)
		{
			string text = null, image = Drawable(v.background);
			if (v is TextView tv) text = tv.Text.Replace("\uFFFC", "[img]");
			if (v is SearchView sv) text = sv.Query;
			if (v is ProgressBar pb && v is SeekBar) text = pb.Progress + "/" + pb.Max;
			if (v is WebView wv) text = wv.Url;
			if (v is CirclePageIndicator ci && ci.Pager != null && ci.Pager.Adapter != null) text = "page " + (ci.Pager.CurrentItem + 1) + "/" + ci.Pager.Adapter.Count;
			if (v is ImageView iv) image = iv.bitmap != null ? iv.bitmap.ToString() : Drawable(iv.resource) ?? image;
			return new ViewInfo { Id = IdName(v.Id), Type = v.GetType().Name, Text = text, Image = image, Enabled = v.Enabled, Depth = depth };
		}

		static bool Worth(View v) { return v.Id != -1 || v is TextView || v is ImageView; }

		/// <summary>The texts and images of the shown views under v, in order.</summary>
		internal static string TextOf(View v)
		{
			return string.Join(" ", Walk(v, 0, true).Select(x => Info(x.Item1, 0))
				.Select(i => i.Type.EndsWith("ImageView") || i.Type == "ImageButton" ? (i.Image ?? i.Id) is string n ? "[" + n + "]" : null : i.Text)
				.Where(s => !string.IsNullOrEmpty(s)));
		}

		static bool DrawsItself(View v)
		{
			var m = v.GetType().GetMethod("OnDraw", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Canvas) }, null);
			return m != null && m.DeclaringType != typeof(View);
		}

		public static Screen Screen
		{
			get
			{
				Looper.Do(() => {
					var a = Shown;
					if (a == null) return;
					var d = OpenDialog();
					foreach (var x in Walk(a.decor, 0, true).Concat(d != null && d.View != null ? Walk(d.View, 0, true) : Enumerable.Empty<Tuple<View, int>>()))
						if (x.Item1.dirty && DrawsItself(x.Item1)) x.Item1.Draw();
				});
				return Looper.Invoke(Read);
			}
		}

		static Screen Read()
		{
			var a = Shown;
			var s = new Screen {
				TopActivity = a == null ? "home" : a is OutsideActivity o ? o.App.Kind : a.GetType().Name,
				Task = Sys.Stack.Select(x => x is OutsideActivity o2 ? "(" + o2.App.Kind + ")" : x.GetType().Name).ToList(),
				Services = Sys.Running.Select(r => r.Name.ClassName).ToList(),
				Views = new List<ViewInfo>(), Lists = new List<ListInfo>(), Pagers = new List<PagerInfo>(),
				Menu = Sys.Popup == null ? null : Sys.Popup.Titles.ToList(),
				Keyboard = Sys.Keyboard,
				Toasts = Sys.Toasts.ToList(),
				Notification = Sys.Notification == null ? null : Sys.Notification.ToString(),
				Crash = Sys.CrashText,
				Outside = Sys.Outside.ToList(),
				WifiLocks = Sys.Ctx == null ? 0 : Sys.Wifi.Locks.Sum(l => l.Count)
			};
			if (a != null)
				foreach (var x in Walk(a.decor, -1, false)) {
					var v = x.Item1;
					if (Worth(v) && v != a.decor) s.Views.Add(Info(v, x.Item2));
					if (v is ListView lv)
						s.Lists.Add(new ListInfo {
							Id = IdName(lv.Id),
							Rows = lv.children.Select(r => new RowInfo { Text = TextOf(r) }).ToList()
						});
					if (v is ViewPager vp) s.Pagers.Add(new PagerInfo { Id = IdName(vp.Id), Page = vp.CurrentItem, Count = vp.Adapter == null ? 0 : vp.Adapter.Count });
				}
			var d = OpenDialog();
			if (d != null) {
				var f = Field(d);
				s.Dialog = new DialogInfo {
					Title = d.Title, Message = d.Message, Field = f == null ? null : f.Text,
					Buttons = d.Buttons.Select(b => (b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral") + ":" + b.Value.Item1).ToList()
				};
			}
			return s;
		}

		/// <summary>The screen as text, with toasts and opened apps new since the last rendering.</summary>
		public static string Render()
		{
			var s = Screen;
			var sb = new StringBuilder();
			sb.Append("== ").Append(s.TopActivity).Append("   (task: ").Append(string.Join(" > ", s.Task)).Append(")\n");
			foreach (var v in s.Views) sb.Append(new string(' ', 2 + 2 * v.Depth)).Append(v).Append('\n');
			foreach (var l in s.Lists) {
				sb.Append("  list ").Append(l.Id).Append(": ").Append(l.Rows.Count).Append(" rows\n");
				for (int i = 0; i < l.Rows.Count; i++) sb.Append("    [").Append(i).Append("] ").Append(l.Rows[i].Text).Append('\n');
			}
			foreach (var p in s.Pagers) sb.Append("  pager ").Append(p.Id).Append(": page ").Append(p.Page).Append(" of ").Append(p.Count).Append('\n');
			if (s.Dialog != null) {
				sb.Append("  [dialog] ").Append(s.Dialog.Title);
				if (s.Dialog.Message != null) sb.Append(" / ").Append(s.Dialog.Message);
				sb.Append("  {").Append(string.Join(", ", s.Dialog.Buttons)).Append('}');
				if (s.Dialog.Field != null) sb.Append("  field: \"").Append(s.Dialog.Field).Append('"');
				sb.Append('\n');
			}
			if (s.Menu != null) sb.Append("  [menu] ").Append(string.Join(" | ", s.Menu)).Append('\n');
			if (s.Keyboard) sb.Append("  [keyboard]\n");
			for (; toastsRendered < s.Toasts.Count; toastsRendered++) sb.Append("  [toast] ").Append(s.Toasts[toastsRendered]).Append('\n');
			if (s.Notification != null) sb.Append("  [notification] ").Append(s.Notification).Append('\n');
			if (s.WifiLocks > 0) sb.Append("  [wifi lock] held ").Append(s.WifiLocks).Append('\n');
			for (; outsideRendered < s.Outside.Count; outsideRendered++) sb.Append("  [opened] ").Append(s.Outside[outsideRendered]).Append('\n');
			if (s.Crash != null && !crashRendered) { crashRendered = true; sb.Append("  [crash] ").Append(s.Crash).Append('\n'); }
			return sb.ToString();
		}
	}
}
