// Plain stand-in for Android: Android.App (activities, services, dialogs, notifications and the
// activity manager). The lifecycle is driven by the device (Device/Sys.cs) on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Device;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
	}

	public enum Result { Canceled = 0, Ok = -1 }
	public enum StartCommandResult { Sticky = 1 }
	[Flags] public enum StartCommandFlags { }
	[Flags] public enum NotificationFlags { OngoingEvent = 2 }
	[Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

	public class Application : ContextWrapper
	{
		public static Context Context { get { return Sys.AppContext; } }
	}

	public class Activity : ContextWrapper
	{
		internal int state;
		internal bool finishing, superCalled, noHistory;
		internal Activity resultTo;
		internal int requestCode = -1;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal readonly List<Tuple<int, Result, Intent>> pendingResults = new List<Tuple<int, Result, Intent>>();
		internal readonly List<Dialog> dialogs = new List<Dialog>();
		internal readonly FrameLayout decor;
		internal readonly Binder token = new Binder();

		public Activity()
		{
			decor = new FrameLayout(this) { Id = Sys.AndroidId("content") };
			decor.window = this;
		}

		public Intent Intent { get; set; }
		public bool IsFinishing { get { return finishing; } }
		public LayoutInflater LayoutInflater { get { return new LayoutInflater(this); } }

		public void SetContentView(int layoutResID)
		{
			decor.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, decor, true);
		}

		public View FindViewById(int id) { return decor.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { superCalled = true; }
		protected internal virtual void OnRestart() { superCalled = true; }
		protected internal virtual void OnStart() { superCalled = true; }
		protected internal virtual void OnResume() { superCalled = true; }
		protected internal virtual void OnPause() { superCalled = true; }
		protected internal virtual void OnStop() { superCalled = true; }
		protected internal virtual void OnDestroy() { superCalled = true; }
		protected internal virtual void OnNewIntent(Intent intent) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() { Finish(); }

		public override void StartActivity(Intent intent) { Sys.StartActivity(this, intent, -1); }
		public void StartActivityForResult(Intent intent, int requestCode) { Sys.StartActivity(this, intent, requestCode); }
		public void Finish() { Sys.Finish(this); }
		public void FinishAffinity() { Sys.FinishAffinity(this); }
		/// <summary>
		/// nonRoot is ignored and true is always returned, whereas Android returns false and leaves
		/// the task in place when nonRoot is false and this activity is not the root of its task.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot) { Looper.Post(Sys.ToBack); return true; }
		public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
		/// <summary>
		/// Empty here: no transition is recorded or played, unlike Android, which applies the given
		/// enter and exit animations to the pending start or finish.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnRebind(Intent intent) { }
		public virtual bool OnUnbind(Intent intent) { return false; }
		public virtual void OnLowMemory() { }
		public virtual void OnDestroy() { }
		/// <summary>
		/// The id is ignored, and all services share one notification slot, so a later call from
		/// any service replaces the earlier one; Android posts the notification under the id.
		/// </summary>
		public void StartForeground(int id, Notification notification) { Sys.Notification = notification; Sys.NotificationOwner = this; }
		/// <summary>
		/// With removeNotification false nothing changes here, whereas Android still takes the
		/// service out of the foreground state and only leaves the notification up.
		/// </summary>
		public void StopForeground(bool removeNotification)
		{
			if (removeNotification && Sys.NotificationOwner == this) { Sys.Notification = null; Sys.NotificationOwner = null; }
		}
	}

	public class ActivityManager : Java.Lang.Object
	{
		public class RunningServiceInfo : Java.Lang.Object
		{
			public ComponentName Service;
		}

		public class MemoryInfo : Java.Lang.Object
		{
			public long AvailMem, Threshold;
			public bool LowMemory;
		}

		public IList<RunningServiceInfo> GetRunningServices(int maxNum)
		{
			return Sys.Running.Take(maxNum).Select(r => new RunningServiceInfo { Service = r.Name }).ToList();
		}

		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			var gc = GC.GetGCMemoryInfo();
			outInfo.AvailMem = Math.Max(0, gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes);
			outInfo.Threshold = gc.TotalAvailableMemoryBytes / 16;
			outInfo.LowMemory = outInfo.AvailMem < outInfo.Threshold;
		}
	}

	public class PendingIntent : Java.Lang.Object
	{
		/// <summary>
		/// Every argument is ignored and the result carries no intent, unlike Android, whose
		/// PendingIntent later starts the given activity.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent();
		}
	}

	public class Notification : Java.Lang.Object
	{
		public Java.Lang.ICharSequence TickerText { get; set; }
		public int Icon { get; set; }
		public NotificationFlags Flags { get; set; }
		internal string Title, Text;

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Title = contentTitle; Text = contentText;
		}

		public override string ToString() { return Title + ": " + Text; }
	}

	/// <summary>A window over its activity; the device shows the top activity's last one.</summary>
	public class Dialog : Java.Lang.Object
	{
		internal Activity Owner;
		internal string Title, Message;
		internal View View;
		internal readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons =
			new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();

		public void Show()
		{
			if (Owner == null || Owner.state == Sys.Destroyed)
				throw new WindowManagerBadTokenException("Unable to add window -- token null is not valid; is your activity running?");
			if (View != null && View.parent == null) new FrameLayout(Owner) { window = Owner }.AddView(View);
			if (!Owner.dialogs.Contains(this)) Owner.dialogs.Add(this);
		}

		public void Dismiss() { if (Owner != null) Owner.dialogs.Remove(this); }

		internal void Press(int which)
		{
			if (Buttons.TryGetValue(which, out var b) && b.Item2 != null) b.Item2(this, new DialogClickEventArgs(which));
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d = new AlertDialog();
			public Builder(Context context) { d.Owner = context as Activity; }
			public Builder SetTitle(string title) { d.Title = title; return this; }
			public Builder SetMessage(string message) { d.Message = message; return this; }
			public Builder SetView(View view) { d.View = view; return this; }
			Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				d.Buttons[which] = Tuple.Create(text, handler);
				return this;
			}
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(ButtonPositive, text, handler); }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(ButtonNegative, text, handler); }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(ButtonNeutral, text, handler); }
			public AlertDialog Show() { d.Show(); return d; }
		}
	}
}
