// Plain stand-in for Android: Android.Views and Android.Views.InputMethods. Views are plain objects
// in a tree; layouts are inflated from Resources/layout/*.axml beside the app's assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Device;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum LayerType { Software = 1 }
	/// <summary>
	/// Only Center and Fill are defined here; Android's GravityFlags has many more values, such as
	/// Left, Top and CenterVertical.
	/// </summary>
	[Flags] public enum GravityFlags { Center = 17, Fill = 119 }

	public class WindowManagerBadTokenException : AndroidRuntimeException { public WindowManagerBadTokenException(string m) : base(m) { } }
	public class InflateException : AndroidRuntimeException
	{
		public InflateException(string m) : base(m) { }
		internal InflateException(string m, Exception cause) : base(m) { Cause = cause; }
		public Exception Cause { get; private set; }
		public override string ToString() { return base.ToString() + (Cause != null ? "\nCaused by: " + Cause : ""); }
	}

	public interface IMenuItem
	{
		Java.Lang.ICharSequence TitleFormatted { get; }
	}

	public class View : Java.Lang.Object
	{
		internal Activity window;
		internal ViewGroup parent;
		internal bool dirty = true;
		internal int background;
		ViewStates visibility;
		bool enabled = true;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context)
		{
			if (attrs is AttrSet a) { Id = a.Id; visibility = a.Visibility; enabled = a.Enabled; }
		}
		public View(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; private set; }
		public int Id { get; set; } = -1;
		public Java.Lang.Object Tag { get; set; }
		public bool Activated { get; set; }
		public bool Focusable { get; set; }
		/// <summary>
		/// Width and Height are always 0 in this stub because nothing is measured or laid out;
		/// Android returns the size from the last layout pass.
		/// </summary>
		public int Width { get { return 0; } }
		public int Height { get { return 0; } }
		public Android.Widget.ScrollbarStyles ScrollBarStyle { get; set; }
		public bool ScrollbarFadingEnabled { get; set; }
		public ViewStates Visibility { get { return visibility; } set { Changed(); visibility = value; } }
		public bool Enabled { get { return enabled; } set { Changed(); enabled = value; } }
		public event EventHandler Click;

		internal View Root { get { View v = this; while (v.parent != null) v = v.parent; return v; } }
		internal bool IsAttached { get { return Root.window != null; } }
		public IBinder WindowToken { get { return IsAttached ? Root.window.token : null; } }

		/// <summary>Views shown in a window are touched on the main thread only.</summary>
		internal void Changed() { if (IsAttached) Sys.CheckThread(); dirty = true; }

		internal bool PerformClick()
		{
			if (!enabled || Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		internal virtual View Find(int id) { return Id == id ? this : null; }
		public View FindViewById(int id) { return Find(id); }
		public T FindViewById<T>(int id) where T : View { return (T)Find(id); }

		/// <summary>
		/// The colour is dropped and only the resource is cleared, whereas Android sets a
		/// ColorDrawable of that colour as the background.
		/// </summary>
		public void SetBackgroundColor(Color color) { Changed(); background = 0; }
		public void SetBackgroundResource(int resid) { Changed(); background = resid; }
		/// <summary>
		/// Both arguments are ignored, while Android changes how the view is rendered.
		/// </summary>
		public void SetLayerType(LayerType layerType, Paint paint) { }
		public void Invalidate() { dirty = true; }
		public void DestroyDrawingCache() { }
		protected virtual void OnDraw(Canvas canvas) { }

		internal void Draw()
		{
			dirty = false;
			OnDraw(new Canvas());
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int ChildCount { get { return children.Count; } }

		public virtual void AddView(View child)
		{
			if (child.parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			Changed();
			children.Add(child);
			child.parent = this;
		}

		public void RemoveView(View child) { if (children.Remove(child)) { Changed(); child.parent = null; } }
		public virtual void RemoveAllViews()
		{
			Changed();
			foreach (var c in children) c.parent = null;
			children.Clear();
		}
		public void RemoveAllViewsInLayout() { RemoveAllViews(); }
		public void ClearDisappearingChildren() { }

		internal override View Find(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToList()) { var v = c.Find(id); if (v != null) return v; }
			return null;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		internal LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var el = XDocument.Load(Sys.Res.FileOf("layout", resource), LoadOptions.SetLineInfo).Root;
			if (el.Name.LocalName == "merge") {
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				Children(el, root);
				return root;
			}
			var v = Make(el);
			if (root != null && attachToRoot) { root.AddView(v); return root; }
			return v;
		}

		void Children(XElement e, ViewGroup g) { foreach (var c in e.Elements()) g.AddView(Make(c)); }

		static string A(XElement e, string name) { return (string)e.Attribute(Xml.A + name); }

		static string Text(string v)
		{
			return v != null && v.StartsWith("@string/") ? Sys.Res.GetString(Sys.Id("string", v.Substring(8))) : v;
		}

		static int IdOf(string v)
		{
			if (v == null) return -1;
			if (v.StartsWith("@android:id/")) return Sys.AndroidId(v.Substring(12));
			return Sys.Id("id", v.Substring(v.IndexOf('/') + 1), true);
		}

		View Make(XElement e)
		{
			string tag = e.Name.LocalName;
			if (tag == "include") {
				var layout = (string)e.Attribute("layout");
				// Only android:id is carried over from the include tag, whereas Android also
				// applies the tag's layout_* attributes to the included root.
				var v = Inflate(Sys.Id("layout", layout.Substring(layout.IndexOf('/') + 1)), null, false);
				if (A(e, "id") != null) v.Id = IdOf(A(e, "id"));
				return v;
			}
			var asm = typeof(View).Assembly;
			var type = tag.Contains('.') ? Sys.FindType(tag)
				: asm.GetType("Android.Widget." + tag) ?? asm.GetType("Android.Views." + tag) ?? asm.GetType("Android.Webkit." + tag);
			var ctor = type?.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			string where = "Binary XML file line #" + ((System.Xml.IXmlLineInfo)e).LineNumber + ": Error inflating class " + tag;
			if (ctor == null) throw new InflateException(where);
			var vis = A(e, "visibility");
			var src = A(e, "src");
			var attrs = new AttrSet {
				Id = IdOf(A(e, "id")), Text = Text(A(e, "text")), Hint = Text(A(e, "hint")),
				Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible,
				Enabled = A(e, "enabled") != "false",
				Src = src != null && src.StartsWith("@drawable/") ? Sys.Id("drawable", src.Substring(10)) : 0
			};
			View view;
			try { view = (View)ctor.Invoke(new object[] { context, attrs }); }
			catch (TargetInvocationException x) { throw new InflateException(where, x.InnerException); }
			if (view is ViewGroup g) Children(e, g);
			return view;
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2, ImplicitOnly = 1 }
	[Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

	/// <summary>The soft keyboard: calls only change whether the device shows it.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// The view and flags are ignored and true is always returned; Android returns false when
		/// the view is not the one the input method is serving.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags) { Sys.Keyboard = true; return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { Sys.Keyboard = !Sys.Keyboard; }
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			if (windowToken == null) return false;
			Sys.Keyboard = false;
			return true;
		}
	}
}
