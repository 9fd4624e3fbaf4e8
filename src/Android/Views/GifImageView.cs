/*
 * A view that decodes an animated GIF stream into an Android Movie and draws it scaled to fit.
 * Initialize reads the whole stream on a worker thread, decodes it, switches the view to a
 * software layer and calls Start. Start resets the start time, so the next OnDraw begins at frame
 * zero. Each OnDraw picks the frame from the elapsed time and, while playing, invalidates again,
 * which makes the animation loop; Stop only breaks that loop, so the last drawn frame stays. The
 * Image event lets SetImage call whatever handlers are subscribed.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Android.Views;
using System.IO;
using System.Threading.Tasks;

namespace GARRITIX.Android.Views
{
    public class GifImageView: View
    {

        public delegate void SetImageDelegate();

        public event SetImageDelegate Image;



		private Movie movie; 
		private long movieStart;

		public GifImageView(Context context, IAttributeSet attrs) : base(context, attrs) {}
		public GifImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {}

		public void SetImage()
        {
			if (Image != null)
				Image ();
        }

        /// <summary>
        /// Copies the stream in 16 KB chunks on the thread pool until Read returns 0, then returns
        /// all bytes.
        /// </summary>
        public static async Task<byte[]> ReadFully(Stream input)
        {
            return await Task.Run(() =>
            {
                byte[] buffer = new byte[16 * 1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();
                }
            });
        }

        public async Task Initialize(Stream input)
        {
            this.Focusable = true;
            this.Visibility = ViewStates.Visible;
            this.SetLayerType(LayerType.Software, null);



            // If reading or decoding throws, movie keeps its previous value (null on the first
            // call), and OnDraw then only fills with transparent.
            try
            {
                byte[] bytes = await ReadFully(input);
                movie = await Movie.DecodeByteArrayAsync(bytes, 0, bytes.Length);
            }
            catch (System.Exception ex)
            {

            }

            this.Start();
        }

        private bool playing = true;

        public void Start()
        {
            playing = true;
            // Zero means not started; the next OnDraw replaces it with the current uptime.
            movieStart = 0;
            Invalidate();
        }

        public void Stop()
        {
            playing = false;
        }
		protected override void OnDraw(Canvas canvas)
        {


            canvas.DrawColor(Color.Transparent);
            Paint p = new Paint();
            p.AntiAlias = true;
            long now = SystemClock.UptimeMillis();

            if (movieStart == 0)
            {
                movieStart = now;
            }
            if (movie != null)
            {
                int dur = movie.Duration();
                // Substitutes 1000 ms so the modulo below never divides by zero.
                if (dur == 0)
                {
                    dur = 1000;
                }
                // Example: 2500 ms after start with a 1000 ms duration gives frame time 500.
                int relTime = (int)((now - movieStart) % dur);
                movie.SetTime(relTime);
                float sourceWidth = movie.Width();
                float sourceHeight = movie.Height();
                float newscale = 1;
                // Fits the whole image inside the view, anchored at the top-left. Example: a
                // 200x100 source in a 300x120 view first gets scale 1.5, but 150 exceeds 120, so
                // the scale becomes 1.2.
                if (sourceWidth > sourceHeight)
                {
                    newscale = Width / sourceWidth;
                    if ((newscale * sourceHeight) > Height)
                    {
                        newscale = Height / sourceHeight;
                    }
                }
                else
                {
                    newscale = Height / sourceHeight;
                    if ((newscale * sourceWidth) > Width)
                    {
                        newscale = Width / sourceWidth;
                    }
                }

                canvas.Scale(newscale, newscale);
                try
                {
                    movie.Draw(canvas, 0, 0, p);
                }
                catch (System.Exception ex)
                {

                }
                // Requesting another draw from inside OnDraw produces the next frame.
                if (playing)
                {
                    Invalidate();
                }
            }
        }


    }
}
