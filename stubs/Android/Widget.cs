// Plain stand-in for Android: Android.Widget. Text and images are kept, nothing is drawn; lists
// make their rows through the adapter; toasts and popup menus are shown by the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Device;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }
	public enum ScrollbarStyles { OutsideOverlay = 0x2000000 }

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class TextView : View
	{
		string text = "";
		Java.Lang.ICharSequence formatted;

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is AttrSet a) { text = a.Text ?? ""; Hint = a.Hint; }
		}
		public TextView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public string Text { get { return text; } set { Changed(); text = value ?? ""; formatted = null; } }
		public Java.Lang.ICharSequence TextFormatted
		{
			get { return formatted ?? new Java.Lang.String(text); }
			set { Changed(); formatted = value; text = value == null ? "" : value.ToString(); }
		}
		public string Hint { get; set; }
		public Typeface Typeface { get; set; }
		public GravityFlags Gravity { get; set; }
		/// <summary>
		/// The style is dropped and only the typeface is kept, whereas Android fakes bold or italic
		/// when the typeface lacks that style.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
		/// <summary>
		/// The colour is ignored in this stub; Android changes the colour of the drawn text.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetHintTextColor(Color color) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		/// <summary>
		/// Only FitCenter exists here; Android's ScaleType also has values such as CenterCrop,
		/// FitXy and Matrix.
		/// </summary>
		public sealed class ScaleType { public static readonly ScaleType FitCenter = new ScaleType(); }

		internal int resource;
		internal Bitmap bitmap;

		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is AttrSet a) resource = a.Src;
		}

		public void SetImageResource(int resId) { Changed(); resource = resId; bitmap = null; }
		public void SetImageBitmap(Bitmap bm) { Changed(); bitmap = bm; resource = 0; }
		/// <summary>
		/// The scale type is ignored, whereas Android changes how the image is fitted to the view.
		/// </summary>
		public void SetScaleType(ScaleType scaleType) { }
	}

	public class ProgressBar : View
	{
		int progress, max = 100;
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int Max { get { return max; } set { Changed(); max = Math.Max(0, value); if (progress > max) SetProgress(max, false); } }
		public int Progress { get { return progress; } set { SetProgress(value, false); } }

		internal void SetProgress(int value, bool fromUser)
		{
			Changed();
			value = Math.Max(0, Math.Min(max, value));
			if (value == progress) return;
			progress = value;
			OnProgress(fromUser);
		}
		internal virtual void OnProgress(bool fromUser) { }
	}

	public class SeekBar : ProgressBar
	{
		public interface IOnSeekBarChangeListener
		{
			void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch(SeekBar seekBar);
			void OnStopTrackingTouch(SeekBar seekBar);
		}

		internal IOnSeekBarChangeListener listener;
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) { listener = l; }
		internal override void OnProgress(bool fromUser) { if (listener != null) listener.OnProgressChanged(this, Progress, fromUser); }

		/// <summary>The user's drag of the thumb to a place.</summary>
		internal void Drag(int progress)
		{
			if (listener != null) listener.OnStartTrackingTouch(this);
			SetProgress(progress, true);
			if (listener != null) listener.OnStopTrackingTouch(this);
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		internal readonly List<ListView> observers = new List<ListView>();
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() { foreach (var l in observers.ToList()) l.Refresh(); }
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly IList<T> items;
		/// <summary>
		/// textViewResourceId is ignored: rows are plain TextViews, whereas Android's ArrayAdapter
		/// inflates that layout for each row.
		/// </summary>
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; items = objects; }
		public override int Count { get { return items.Count; } }
		/// <summary>
		/// A new string of the item's text is returned, while Android's ArrayAdapter returns the
		/// stored item itself.
		/// </summary>
		public override Java.Lang.Object GetItem(int position) { return new Java.Lang.String(Convert.ToString(items[position])); }
		public override long GetItemId(int position) { return position; }
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var tv = convertView as TextView ?? new TextView(context);
			tv.Text = Convert.ToString(items[position]);
			return tv;
		}
	}

	public class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;
		internal void RaiseItemClick(ItemClickEventArgs e) { if (ItemClick != null) ItemClick(this, e); }
	}

	public class ListView : AdapterView
	{
		BaseAdapter adapter;
		readonly List<View> footers = new List<View>();
		internal List<View> rows = new List<View>();

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public BaseAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null) adapter.observers.Remove(this);
				adapter = value;
				if (adapter != null) adapter.observers.Add(this);
				rows = new List<View>();
				Refresh();
			}
		}

		public void AddFooterView(View v) { footers.Add(v); if (adapter != null) Refresh(); }
		/// <summary>
		/// The flag is ignored, as no dividers are drawn in this stub.
		/// </summary>
		public void SetFooterDividersEnabled(bool footerDividersEnabled) { }

		/// <summary>Makes every row again through the adapter, handing each position its old row to reuse.</summary>
		internal void Refresh()
		{
			var old = rows;
			base.RemoveAllViews();
			rows = new List<View>();
			if (adapter == null) return;
			for (int i = 0; i < adapter.Count; i++) {
				var v = adapter.GetView(i, i < old.Count ? old[i] : null, this);
				rows.Add(v);
				if (v.parent != null) ((ViewGroup)v.parent).RemoveView(v);
				AddView(v);
			}
			foreach (var f in footers) { if (f.parent != null) ((ViewGroup)f.parent).RemoveView(f); AddView(f); }
		}

		/// <summary>The user's tap on row n (rows, then footers).</summary>
		internal void Pick(int n)
		{
			if (n < 0 || n >= children.Count) throw new DeviceException("list " + Phone.IdName(Id) + " has no row " + n);
			var v = children[n];
			RaiseItemClick(new ItemClickEventArgs(this, v, n, n < rows.Count ? adapter.GetItemId(n) : -1));
		}
	}

	public class SearchView : LinearLayout
	{
		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
			public bool Handled { get; set; }
			public string Query { get; private set; }
		}

		readonly EditText text;

		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var plate = new LinearLayout(context) { Id = Sys.AndroidId("search_plate") };
			plate.AddView(new ImageView(context) { Id = Sys.AndroidId("search_mag_icon") });
			plate.AddView(text = new EditText(context) { Id = Sys.AndroidId("search_src_text") });
			AddView(plate);
		}

		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
		public string Query { get { return text.Text; } }
		public void SetQuery(string query, bool submit) { text.Text = query; if (submit) Submit(); }

		/// <summary>As Android's: a query of blanks only is not submitted.</summary>
		internal void Submit()
		{
			if (Query.Trim().Length > 0 && QueryTextSubmit != null) QueryTextSubmit(this, new QueryTextSubmitEventArgs(true, Query));
		}
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		public Toast(Context context)
		{
			if (!Looper.OnLoop) throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(context) { text = text, Duration = duration };
		}

		public ToastLength Duration { get; set; }
		public View View { get; set; }
		/// <summary>
		/// Gravity and offsets are ignored, whereas Android positions the toast on screen with
		/// them.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

		public void Show()
		{
			if (text == null && View == null) throw new Java.Lang.RuntimeException("setView must have been called");
			Sys.Toasts.Add(text ?? Phone.TextOf(View));
		}
	}

	public class PopupMenu : Java.Lang.Object
	{
		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; private set; }
		}

		sealed class MenuItem : Java.Lang.Object, IMenuItem
		{
			public Java.Lang.ICharSequence TitleFormatted { get; set; }
		}

		internal readonly Activity Owner;
		readonly List<IMenuItem> items = new List<IMenuItem>();

		public PopupMenu(Context context, View anchor) { Owner = context as Activity ?? anchor.Root.window; }

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		internal IEnumerable<string> Titles { get { return items.Select(i => i.TitleFormatted.ToString()); } }

		public void Inflate(int menuRes)
		{
			// Only each top-level item's title is read, whereas Android's menus also take ids,
			// icons, groups and submenus from the file.
			foreach (var e in XDocument.Load(Sys.Res.FileOf("menu", menuRes)).Root.Elements()) {
				var title = (string)e.Attribute(Xml.A + "title") ?? "";
				if (title.StartsWith("@string/")) title = Sys.Res.GetString(Sys.Id("string", title.Substring(8)));
				items.Add(new MenuItem { TitleFormatted = new Java.Lang.String(title) });
			}
		}

		public void Show() { Sys.Popup = this; }
		public void Dismiss() { if (Sys.Popup == this) Sys.Popup = null; }

		internal void Pick(string title)
		{
			var item = items.FirstOrDefault(i => i.TitleFormatted.ToString() == title);
			if (item == null) throw new DeviceException("the menu has no item \"" + title + "\"");
			Dismiss();
			if (MenuItemClick != null) MenuItemClick(this, new MenuItemClickEventArgs(true, item));
		}
	}
}
