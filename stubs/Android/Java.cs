// Plain stand-in for Android: Java.Lang, Java.IO, Java.Util, Java.Security, Android.Runtime and
// Android.Util, as far as the app uses them. No JVM: objects are plain .NET objects.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public interface ICharSequence { }

	/// <summary>Base of every bound Java type.</summary>
	public class Object : IDisposable
	{
		public Object() { }
		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
		public void Dispose() { }
		/// <summary>
		/// Android's binding wraps the int as a Java.Lang.Integer. Here it becomes an internal
		/// Boxed object whose ToString gives the number.
		/// </summary>
		public static implicit operator Object(int value) { return new Boxed(value); }
		internal sealed class Boxed : Object
		{
			readonly object v;
			public Boxed(object v) { this.v = v; }
			public override string ToString() { return Convert.ToString(v); }
		}
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string s;
		public String(string s) { this.s = s ?? ""; }
		public override string ToString() { return s; }
	}

	public class Throwable : Exception
	{
		public Throwable(string message) : base(message) { }
	}
	public class RuntimeException : Throwable { public RuntimeException(string m) : base(m) { } }
	public class IllegalStateException : RuntimeException { public IllegalStateException(string m) : base(m) { } }
	public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string m) : base(m) { } }
}

namespace Java.IO
{
	public class IOException : Java.Lang.Throwable { public IOException(string m) : base(m) { } }
	public class FileNotFoundException : IOException { public FileNotFoundException(string m) : base(m) { } }
}

namespace Java.Util { internal static class NamespaceAnchor { } }
namespace Java.Security { internal static class NamespaceAnchor { } }
namespace Android.Gestures { internal static class NamespaceAnchor { } }

namespace Android.Runtime
{
	public enum JniHandleOwnership { }
}

namespace Android.Util
{
	public interface IAttributeSet { }

	/// <summary>The attributes of one layout element, already resolved against the resources.</summary>
	internal sealed class AttrSet : Java.Lang.Object, IAttributeSet
	{
		public int Id = -1;
		public string Text, Hint;
		public int Src;
		public Android.Views.ViewStates Visibility = Android.Views.ViewStates.Visible;
		public bool Enabled = true;
	}

	public class AndroidRuntimeException : Java.Lang.RuntimeException { public AndroidRuntimeException(string m) : base(m) { } }
	public class SuperNotCalledException : AndroidRuntimeException { public SuperNotCalledException(string m) : base(m) { } }
}
