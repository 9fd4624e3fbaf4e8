// Plain stand-in for Android: Android.Graphics, Graphics.Drawables and Android.Text. Bitmaps keep
// their size (read from PNG and GIF headers) and nothing is drawn: there is no renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Device;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
	public enum TypefaceStyle { }

	public struct Color
	{
		public byte A, R, G, B;
		public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
		public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
		/// <summary>
		/// Only #RRGGBB and #AARRGGBB parse here. Android's parseColor also accepts color names
		/// such as "red" or "gray", which this stub rejects with IllegalArgumentException.
		/// </summary>
		public static Color ParseColor(string s)
		{
			if (!s.StartsWith("#") || (s.Length != 7 && s.Length != 9)) throw new Java.Lang.IllegalArgumentException("Unknown color");
			uint v = Convert.ToUInt32(s.Substring(1), 16);
			if (s.Length == 7) v |= 0xff000000;
			return new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24));
		}
		public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public sealed class Config { public static readonly Config Argb8888 = new Config(); }

		internal string Source;
		internal bool Mutable;
		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsRecycled { get; private set; }
		public void Recycle() { IsRecycled = true; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
			return new Bitmap { Width = width, Height = height, Mutable = true };
		}

		/// <summary>The size from a PNG or GIF header; anything else is not an image here.</summary>
		internal static Bitmap Decode(byte[] b, int off, int len, string source)
		{
			if (len >= 24 && b[off] == 0x89 && b[off + 1] == 'P' && b[off + 2] == 'N' && b[off + 3] == 'G')
				return new Bitmap { Source = source, Width = BigEndian(b, off + 16), Height = BigEndian(b, off + 20) };
			if (len >= 10 && b[off] == 'G' && b[off + 1] == 'I' && b[off + 2] == 'F')
				return new Bitmap { Source = source, Width = b[off + 6] | b[off + 7] << 8, Height = b[off + 8] | b[off + 9] << 8 };
			return null;
		}

		static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

		public override string ToString() { return (Source ?? "bitmap") + " " + Width + "x" + Height; }
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeResource(Resources res, int id)
		{
			var file = res.FileOf("drawable", id);
			var b = File.ReadAllBytes(file);
			return Bitmap.Decode(b, 0, b.Length, System.IO.Path.GetFileNameWithoutExtension(file));
		}

		public static Bitmap DecodeFile(string pathName)
		{
			if (!File.Exists(pathName)) {
				Console.WriteLine("BitmapFactory: Unable to decode stream: java.io.FileNotFoundException: " + pathName);
				return null;
			}
			var b = File.ReadAllBytes(pathName);
			return Bitmap.Decode(b, 0, b.Length, System.IO.Path.GetFileName(pathName));
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) { return Bitmap.Decode(data, offset, length, null); }
	}

	public class Rect : Java.Lang.Object
	{
		/// <summary>
		/// The edges are dropped. Unlike Android's Rect, this one keeps no left, top, right or
		/// bottom values.
		/// </summary>
		public Rect(int left, int top, int right, int bottom) { }
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom) { }
	}

	public class Path : Java.Lang.Object
	{
		public sealed class Direction { public static readonly Direction Ccw = new Direction(); }
		public void AddCircle(float x, float y, float radius, Direction dir) { }
	}

	public class Xfermode : Java.Lang.Object { }
	public static class PorterDuff
	{
		public sealed class Mode { public static readonly Mode SrcOver = new Mode(); }
	}
	public class PorterDuffXfermode : Xfermode { public PorterDuffXfermode(PorterDuff.Mode mode) { } }

	public class Paint : Java.Lang.Object
	{
		public bool AntiAlias { get; set; }
		public Color Color { get; set; }
		public Xfermode SetXfermode(Xfermode xfermode) { return xfermode; }
	}

	/// <summary>Draws nothing; it only refuses what Android's canvas refuses.</summary>
	public class Canvas : Java.Lang.Object
	{
		public Canvas() { }
		public Canvas(Bitmap bitmap)
		{
			if (!bitmap.Mutable) throw new Java.Lang.IllegalStateException("Immutable bitmap passed to Canvas constructor");
			Use(bitmap);
		}
		static void Use(Bitmap b)
		{
			if (b.IsRecycled) throw new Java.Lang.RuntimeException("Canvas: trying to use a recycled bitmap " + b);
		}
		/// <summary>
		/// This always returns true, even for an empty path. Android returns whether the clip left
		/// after the call is non-empty.
		/// </summary>
		public bool ClipPath(Path path) { return true; }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { Use(bitmap); }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { Use(bitmap); }
		public void DrawColor(Color color) { }
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawOval(RectF oval, Paint paint) { }
		public void Scale(float sx, float sy) { }
	}

	public class Typeface : Java.Lang.Object
	{
		internal string Name;
		public TypefaceStyle Style { get; private set; }
		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			if (!File.Exists(AssetManager.PathOf(path))) throw new Java.Lang.RuntimeException("Font asset not found " + path);
			return new Typeface { Name = path };
		}
	}

	/// <summary>A GIF's size, frame count and length; Duration is 0 for a single frame.</summary>
	public class Movie : Java.Lang.Object
	{
		int width, height, duration;
		public int Width() { return width; }
		public int Height() { return height; }
		public int Duration() { return duration; }
		/// <summary>
		/// This always returns true and does not keep the time. Android's Movie returns true only
		/// when the frame shown changes.
		/// </summary>
		public bool SetTime(int relativeMilliseconds) { return true; }
		public void Draw(Canvas canvas, float x, float y, Paint paint) { }

		public static Task<Movie> DecodeByteArrayAsync(byte[] data, int offset, int length)
		{
			return Task.Run(() => DecodeByteArray(data, offset, length));
		}

		public static Movie DecodeByteArray(byte[] d, int offset, int length)
		{
			int end = offset + length, i = offset + 13, frames = 0, total = 0, delay = 0;
			if (length < 13 || d[offset] != 'G' || d[offset + 1] != 'I' || d[offset + 2] != 'F') return null;
			if ((d[offset + 10] & 0x80) != 0) i += 3 << ((d[offset + 10] & 7) + 1);
			try {
				while (i < end && d[i] != 0x3B) {
					if (d[i] == 0x21) {
						if (d[i + 1] == 0xF9) delay = (d[i + 4] | d[i + 5] << 8) * 10;
						i = SkipBlocks(d, i + 2);
					} else if (d[i] == 0x2C) {
						int packed = d[i + 9];
						i += 10;
						if ((packed & 0x80) != 0) i += 3 << ((packed & 7) + 1);
						i = SkipBlocks(d, i + 1);
						frames++;
						total += delay;
						delay = 0;
					} else return null;
				}
			} catch (IndexOutOfRangeException) { return null; }
			if (frames == 0) return null;
			return new Movie { width = d[offset + 6] | d[offset + 7] << 8, height = d[offset + 8] | d[offset + 9] << 8, duration = frames > 1 ? total : 0 };
		}

		static int SkipBlocks(byte[] d, int i)
		{
			while (d[i] != 0) i += d[i] + 1;
			return i + 1;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		/// <summary>
		/// The bounds are discarded, while Android's Drawable stores them for drawing and for later
		/// queries.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom) { }
		public virtual int IntrinsicHeight { get { return -1; } }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; private set; }
		/// <summary>
		/// This gives the bitmap's raw height. Android's BitmapDrawable scales it from the bitmap's
		/// density to the resources' density.
		/// </summary>
		public override int IntrinsicHeight { get { return Bitmap == null ? -1 : Bitmap.Height; } }
	}
}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }

	public static class Html
	{
		public interface IImageGetter { Drawable GetDrawable(string source); }
		public interface ITagHandler { }

		internal sealed class Spanned : Java.Lang.Object, ISpanned
		{
			internal readonly string Text;
			public Spanned(string text) { Text = text; }
			public override string ToString() { return Text; }
		}

		/// <summary>
		/// As Android's converter: blanks and newlines collapse to one space, br gives a line break,
		/// p and div a paragraph, and each img asks the getter for its src and stands as U+FFFC.
		/// </summary>
		public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler)
		{
			var sb = new StringBuilder();
			foreach (Match m in Regex.Matches(source ?? "", "<[^>]*>|[^<]+")) {
				string t = m.Value;
				if (!t.StartsWith("<")) {
					foreach (char c in WebUtility.HtmlDecode(t)) {
						if (c == ' ' || c == '\n') {
							char prev = sb.Length == 0 ? '\n' : sb[sb.Length - 1];
							if (prev != ' ' && prev != '\n') sb.Append(' ');
						} else sb.Append(c);
					}
					continue;
				}
				// Tags other than br, p, div and img keep only their text, with no styling.
				// Android turns b, i, a, font and others into spans.
				var tag = Regex.Match(t, @"^</?\s*([a-zA-Z0-9]+)").Groups[1].Value.ToLowerInvariant();
				if (tag == "br") sb.Append('\n');
				else if (tag == "p" || tag == "div") { if (sb.Length > 0 && !sb.ToString().EndsWith("\n\n")) sb.Append(sb[sb.Length - 1] == '\n' ? "\n" : "\n\n"); }
				else if (tag == "img" && !t.StartsWith("</")) {
					var src = Regex.Match(t, "src\\s*=\\s*[\"']([^\"']*)[\"']").Groups[1].Value;
					if (imageGetter != null) imageGetter.GetDrawable(WebUtility.HtmlDecode(src));
					sb.Append('\uFFFC');
				}
			}
			return new Spanned(sb.ToString());
		}
	}
}
