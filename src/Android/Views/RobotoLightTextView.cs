/*
 * A TextView that draws its text in the Roboto-Light.ttf asset font. Every constructor, including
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
    public class RobotoLightTextView : TextView
    {
        protected RobotoLightTextView(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            SetFont();
        }

        public RobotoLightTextView(Context context) : base(context)
        {
            SetFont();
        }
        
        public RobotoLightTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            SetFont();
        }
        
        public RobotoLightTextView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            SetFont();
        }

        private void SetFont() 
        {
            Typeface font = Typeface.CreateFromAsset(Context.Assets, "Roboto-Light.ttf");
            SetTypeface(font, Typeface == null ?  0: Typeface.Style);
        }
    }
}
