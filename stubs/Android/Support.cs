// Plain stand-in for the Android support libraries v4 and v7 (fragments, ViewPager, DrawerLayout,
// ActionBarActivity, Toolbar, AlertDialog, SearchView) and for ViewPagerIndicator's
// CirclePageIndicator.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Device;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class Fragment : Java.Lang.Object
	{
		internal FragmentActivity activity;
		internal View view;
		internal int fstate;

		public FragmentActivity Activity { get { return activity; } }
		public bool IsVisible { get { return activity != null && fstate >= 2 && view != null && view.IsAttached && view.Visibility == ViewStates.Visible; } }
		public Resources Resources
		{
			get
			{
				if (activity == null) throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to Activity");
				return activity.Resources;
			}
		}

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity act;
		readonly List<Fragment> added = new List<Fragment>();
		internal FragmentManager(FragmentActivity act) { this.act = act; }

		int Target { get { return act.state == Sys.Resumed ? 3 : act.state == Sys.Started || act.state == Sys.Paused ? 2 : 1; } }

		internal void Add(Fragment f, ViewGroup container)
		{
			if (f.activity != null) throw new Java.Lang.IllegalStateException("Fragment already added: " + f.GetType().Name);
			added.Add(f);
			f.activity = act;
			f.fstate = 1;
			f.OnCreate(null);
			f.view = f.OnCreateView(new LayoutInflater(act), container, null);
			if (f.view != null) container.AddView(f.view);
			MoveTo(f, Target);
		}

		internal void Remove(Fragment f)
		{
			if (!added.Remove(f)) return;
			MoveTo(f, 1);
			f.OnDestroyView();
			if (f.view != null && f.view.parent != null) f.view.parent.RemoveView(f.view);
			f.OnDestroy();
			f.activity = null;
			f.view = null;
			f.fstate = 0;
		}

		static void MoveTo(Fragment f, int target)
		{
			if (f.fstate < 2 && target >= 2) { f.fstate = 2; f.OnStart(); }
			if (f.fstate == 2 && target >= 3) { f.fstate = 3; f.OnResume(); }
			if (f.fstate == 3 && target < 3) { f.fstate = 2; f.OnPause(); }
			if (f.fstate == 2 && target < 2) { f.fstate = 1; f.OnStop(); }
		}

		internal void Dispatch() { foreach (var f in added.ToList()) if (f.activity == act) MoveTo(f, Target); }
		internal void DestroyAll() { foreach (var f in added.ToList()) Remove(f); }
	}

	public class FragmentActivity : Android.App.Activity
	{
		readonly FragmentManager fm;
		public FragmentActivity() { fm = new FragmentManager(this); }
		public FragmentManager SupportFragmentManager { get { return fm; } }
		protected internal override void OnStart() { base.OnStart(); fm.Dispatch(); }
		protected internal override void OnResume() { base.OnResume(); fm.Dispatch(); }
		protected internal override void OnPause() { fm.Dispatch(); base.OnPause(); }
		protected internal override void OnStop() { base.OnStop(); fm.Dispatch(); }
		protected internal override void OnDestroy() { base.OnDestroy(); fm.DestroyAll(); }
	}

	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		readonly FragmentManager fm;
		public FragmentPagerAdapter(FragmentManager fm) { this.fm = fm; }
		protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public abstract Fragment GetItem(int position);
		internal override FragmentManager Fm { get { return fm; } }
		internal override Fragment Make(int position) { return GetItem(position); }
	}

	public abstract class FragmentStatePagerAdapter : PagerAdapter
	{
		readonly FragmentManager fm;
		public FragmentStatePagerAdapter(FragmentManager fm) { this.fm = fm; }
		public abstract Fragment GetItem(int position);
		internal override FragmentManager Fm { get { return fm; } }
		/// <summary>
		/// This adapter behaves exactly like FragmentPagerAdapter here: every fragment stays added,
		/// whereas Android's FragmentStatePagerAdapter destroys pages that leave the screen and
		/// keeps only their saved state.
		/// </summary>
		internal override Fragment Make(int position) { return GetItem(position); }
	}
}

namespace Android.Support.V4.View
{
	using Android.Support.V4.App;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal ViewPager pager;
		protected PagerAdapter() { }
		protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public abstract int Count { get; }
		public void NotifyDataSetChanged() { if (pager != null) pager.DataChanged(); }
		internal virtual FragmentManager Fm { get { return null; } }
		internal virtual Fragment Make(int position) { return null; }
	}

	/// <summary>Makes every page's fragment at once; the current page is the one shown.</summary>
	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		internal readonly List<Fragment> pages = new List<Fragment>();
		int current;

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				Clear();
				if (adapter != null) adapter.pager = null;
				adapter = value;
				current = 0;
				if (adapter != null) { adapter.pager = this; Populate(); }
			}
		}

		public int CurrentItem { get { return current; } set { SetCurrentItem(value, false); } }
		/// <summary>
		/// smoothScroll is ignored and the page changes at once, while Android's ViewPager animates
		/// the move when it is true.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			Changed();
			current = adapter == null ? 0 : Math.Max(0, Math.Min(adapter.Count - 1, item));
		}

		internal Android.Views.View Shown { get { return current < pages.Count && pages[current].view != null && pages[current].view.parent == this ? pages[current].view : null; } }

		void Clear()
		{
			var fm = adapter == null ? null : adapter.Fm;
			foreach (var f in pages) if (fm != null) fm.Remove(f);
			pages.Clear();
		}

		/// <summary>
		/// Every position gets its fragment here; Android's ViewPager makes only the current page
		/// and its neighbours within the offscreen page limit, one on each side by default.
		/// </summary>
		void Populate()
		{
			var fm = adapter.Fm;
			for (int i = 0; i < adapter.Count; i++) {
				var f = adapter.Make(i);
				pages.Add(f);
				if (f != null && fm != null) fm.Add(f, this);
			}
		}

		internal void DataChanged()
		{
			if (adapter != null && pages.Count != adapter.Count) { Clear(); Populate(); }
			current = adapter == null ? 0 : Math.Max(0, Math.Min(adapter.Count - 1, current));
		}
	}
}

namespace Android.Support.V4.Widget
{
	/// <summary>Children after the first are the drawers.</summary>
	public class DrawerLayout : ViewGroup
	{
		public const int LockModeLockedClosed = 1;
		internal readonly HashSet<Android.Views.View> open = new HashSet<Android.Views.View>();
		internal int lockMode;

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void SetDrawerLockMode(int lockMode) { this.lockMode = lockMode; if (lockMode == LockModeLockedClosed) CloseDrawers(); }
		public bool IsDrawerOpen(Android.Views.View drawer) { return open.Contains(drawer); }
		public void OpenDrawer(Android.Views.View drawer) { Changed(); open.Add(drawer); }
		public void CloseDrawers() { Changed(); open.Clear(); }
		internal bool Shows(Android.Views.View child) { return children.IndexOf(child) == 0 || open.Contains(child); }
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class SearchView : Android.Widget.SearchView
	{
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Android.Support.V7.App
{
	public class ActionBarActivity : Android.Support.V4.App.FragmentActivity
	{
		internal Android.Support.V7.Widget.Toolbar actionBar;
		/// <summary>
		/// The toolbar is only stored and nothing is set on it, whereas Android's
		/// SetSupportActionBar makes it the activity's action bar, with title and options menu.
		/// </summary>
		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { actionBar = toolbar; }
	}

	public class AlertDialog : Android.App.AlertDialog
	{
		public new class Builder : Android.App.AlertDialog.Builder
		{
			public Builder(Context context) : base(context) { }
		}
	}
}

namespace DK.Ostebaronen.Droid.ViewPagerIndicator
{
	public class CirclePageIndicator : Android.Views.View
	{
		public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Color FillColor { get; set; }
		public Color PageColor { get; set; }
		public Color StrokeColor { get; set; }
		internal ViewPager Pager;
		public void SetViewPager(ViewPager view)
		{
			if (view.Adapter == null) throw new Java.Lang.IllegalStateException("ViewPager does not have adapter instance.");
			Pager = view;
		}
	}
}
