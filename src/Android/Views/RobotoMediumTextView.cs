/*
 * A TextView that draws its text in the Roboto-Medium.ttf asset font. Every constructor, including
 * the JNI handle one used to wrap an existing Java object, calls SetFont. SetFont loads the font
 * on each construction and keeps the current style, or normal style (0) when no typeface is set
 * yet.
 */
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Runtime;

namespace GARRITIX.Android.Views
{
    public class RobotoMediumTextView : TextView
    {
        protected RobotoMediumTextView(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            SetFont();
        }

        public RobotoMediumTextView(Context context) : base(context)
        {
            SetFont();
        }
        
        public RobotoMediumTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            SetFont();
        }
        
        public RobotoMediumTextView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            SetFont();
        }

        private void SetFont() 
        {
            Typeface font = Typeface.CreateFromAsset(Context.Assets, "Roboto-Medium.ttf");
            SetTypeface(font, Typeface == null ?  0: Typeface.Style);
        }
    }
}
