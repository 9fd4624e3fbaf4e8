using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using GARRITIX.Android.Adapters;
using SearchView = Android.Support.V7.Widget.SearchView;
using GARRITIX.Android.Activities.Base;
using Android.Support.V7.App;

namespace GARRITIX.Android.Activities
{
	/// <summary>
	/// Locked to portrait; the empty label leaves the visible title to the inherited activityTitle
	/// view, which OnCreate sets.
	/// </summary>
	[Activity(Label = "", Theme ="@style/SideMenuStyle", ScreenOrientation = ScreenOrientation.Portrait)]
	public class AboutAppActivity : SideMenuSupportActivity, Html.IImageGetter
	{
		TextView tvVersion;
		TextView tvSummary;
		TextView tvSendEmail;
		TextView tvHowToUse;
		TextView tvDevelopersSite;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			activityTitle.Text = "О программе";
			// Inflating with a root appends this screen's content to the existing LinearLayout1
			// instead of replacing the activity's layout, and the views looked up below come from
			// that combined tree.
			LayoutInflater layoutInflater = (LayoutInflater)ApplicationContext.GetSystemService(Context.LayoutInflaterService);
			LinearLayout container = FindViewById<LinearLayout>(Resource.Id.LinearLayout1);
			layoutInflater.Inflate(Resource.Layout.AboutActivityContent, container);

			tvVersion = FindViewById<TextView>(Resource.Id.tvVersion);
			tvSummary = FindViewById<TextView>(Resource.Id.tvSummary);
			TextView tvCopyright = FindViewById<TextView>(Resource.Id.tvCopyright);
			tvHowToUse = FindViewById<TextView>(Resource.Id.tvHowToUse);
			tvSendEmail = FindViewById<TextView>(Resource.Id.tvSendEmail);
			tvDevelopersSite = FindViewById<TextView>(Resource.Id.tvDevelopersSite);

			// VersionName is read from the installed package's info; flag 0 requests no extra
			// data.
			tvVersion.Text = "Версия " + ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName;
			tvCopyright.Text = "© Example Studio, 2015г.";

			SetTextWithImages();
		}

		private void SetTextWithImages ()
		{
			string text = "<b>Muse Insight</b>  - музыкальный плеер для социальной сети ВКонтакте. "

				+ "<b>Muse Insight</b> – это умный плеер, который самостоятельно подбирает для проигрывания композиции исходя из <b>Вашего настроения</b>. "
				+ "<b>Muse Insight</b> создаёт для Вас <b>индивидуальный поток композиций</b> на основе: <br>"
				+ "\t•\tРезультатов, полученных после прохождения Вами психоэмоционального теста<br>"
				+ "\t•\tМузыкальных жанров указанных Вами<br>"
			    + "\t•\tЛайков/дислайков, поставленных Вами при прослушивании композиций<br>"

				+ "<b>Muse Insight</b> позволяет отправить композицию на стену себе или своему другу,"
				+ "а также <b>добавлять композиции в Ваш поток воспроизведения</b> при помощи поиска композиции по её названию или названию исполнителя."
				+ "Кроме этого Вы можете:<br>"
				+ "\t•\tПосмотреть  информацию об исполнителе текущей композиции<br>"
				+ "\t•\tПосмотреть список популярных композиций данного исполнителя.<br>"
				+ "\t•\tДобавить композицию из этого списка в свой поток воспроизведения<br>"
				+ "\t•\tДобавить композицию в «Мои аудиозаписи» ВКонтакте при помощи кнопки <img src=\"add.png\"/>.<br>"

				+ "Ваши <b>действия могут существенно улучшить качество</b> работы плеера."
				+ "Для этого необходимо регулярно выражать своё отношение во время прослушивания музыки при помощи кнопок:<br>"
				+ "\t•\t<img src=\"like.png\"/> – означает, что Вам нравится исполняемая композиция.<br>"
				+ "\t•\t<img src=\"dislike.png\"/> – означает, что Вам не нравится исполняемая композиция."

				+ "Надеемся, <b>Muse Insight</b> доставит Вам много приятных впечатлений от прослушивания Вашей любимой музыки. ";
			// FromHtml turns the b and br tags into styled text and calls GetDrawable on this
			// activity for each img source (add.png, like.png, dislike.png); no tag handler is
			// passed.
			tvSummary.TextFormatted = Html.FromHtml (text, this, null);
		}

		void OnOpenSiteClick(object sender, EventArgs args)
		{
			var uri = global::Android.Net.Uri.Parse("http://www.devstudio.example/");
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}

		void OnSendEmailClick(object sender, EventArgs args)
		{
			var email = new Intent(global::Android.Content.Intent.ActionSend);
			email.PutExtra(global::Android.Content.Intent.ExtraEmail, 
				new[]{ "support@devstudio.example" });
			email.PutExtra(global::Android.Content.Intent.ExtraSubject, "Muse insight");
			// The message/rfc822 type narrows the chooser to apps that handle email; ExtraEmail
			// takes the recipients as a string array.
			email.SetType("message/rfc822");
			try {
				 StartActivity(email);
			} catch (global::Android.Content.ActivityNotFoundException) {
				Toast.MakeText(this,
					"There are no email applications installed.", ToastLength.Short).Show();
			}
		}

		void OnHowUseAppClick(object sender, EventArgs args)
		{
			Console.WriteLine(" OnHowUseAppClick");
			StartActivity(typeof(InstructionsActivity));
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Paired with the removals in OnStop, so each stop and restart leaves every handler
			// subscribed once rather than stacking duplicates.
			menuDrawer.ItemClick += OnMenuDrawerItemClick;
			tvDevelopersSite.Click += OnOpenSiteClick;
			tvSendEmail.Click += OnSendEmailClick;
			tvHowToUse.Click += OnHowUseAppClick;
		}

		protected override void OnStop ()
		{
			// Handlers are removed before base.OnStop, the reverse of the order in OnStart.
			menuDrawer.ItemClick -= OnMenuDrawerItemClick;
			tvDevelopersSite.Click -= OnOpenSiteClick;
			tvSendEmail.Click -= OnSendEmailClick;
			tvHowToUse.Click -= OnHowUseAppClick;
			base.OnStop ();
		}

		/// <summary>
		/// e.Id is the drawer adapter's item id; ids 0 to 5 map to the cases below and any other id
		/// only closes the drawer.
		/// </summary>
		void OnMenuDrawerItemClick(object sender, AdapterView.ItemClickEventArgs e) 
		{
			Console.WriteLine ("ItemClick " + e.Id);
			Intent intent;
			switch (e.Id) {
				case 0: // exit
					// Logout: the need_to_logout flag is saved with Apply, which writes
					// asynchronously. Then MainActivity is started, the service is stopped if
					// present, and FinishAffinity finishes this activity and those beneath it in
					// the task.
					ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (this);
					ISharedPreferencesEditor editor = prefs.Edit ();
					editor.PutBoolean ("need_to_logout", true);
					editor.Apply ();
					intent = new Intent (this, typeof (MainActivity));
					intent.AddFlags (ActivityFlags.NoAnimation);
					StartActivity (intent);
					if (service != null) {
						service.Stop ();
					}
					FinishAffinity ();
					break;
				case 1: // player
					// Finishing returns to the activity that started this one;
					// OverridePendingTransition(0, 0) drops the closing animation.
					drawerLayout.CloseDrawers ();
					Finish ();
					OverridePendingTransition (0, 0);
					break;
				case 2: // lusher test
					// Cases 2 to 4 replace this screen: start the target with NoAnimation, finish
					// this one and suppress its transition, so the switch looks instant.
					drawerLayout.CloseDrawers ();
					intent = new Intent (this, typeof(LusherTestActivity));
					intent.AddFlags (ActivityFlags.NoAnimation);
					StartActivity (intent);
					Finish ();
					OverridePendingTransition (0, 0);
					break;
				case 3: // genres
					drawerLayout.CloseDrawers ();
					intent = new Intent (this, typeof(ChooseGenresActivity));
					intent.AddFlags (ActivityFlags.NoAnimation);
					StartActivity (intent);
					Finish ();
					OverridePendingTransition (0, 0);
					break;
				case 4: // search
					intent = new Intent (this, typeof(SearchActivity));
					intent.AddFlags (ActivityFlags.NoAnimation);
					StartActivity (intent);
					drawerLayout.CloseDrawers ();
					Finish ();
					OverridePendingTransition (0, 0);
					break;
				case 5:// about
					// Already on the about screen, so only the drawer is closed.
					drawerLayout.CloseDrawers ();
					break;
				default:
					drawerLayout.CloseDrawers ();
					break;
			}
		}

		/// <summary>
		/// Image getter for Html.FromHtml: maps each known src name to a drawable resource id,
		/// decodes that resource and wraps it in an oval via GetCircleBitmap.
		/// </summary>
		public Drawable GetDrawable(string source)
		{			
			int id = 0;
			if(source.Equals("add.png")) { id =  Resource.Drawable.ic_action_add;}
			if(source.Equals("like.png")){ id =  Resource.Drawable.likes_subscribe; }
			if(source.Equals("dislike.png")){ id = Resource.Drawable.dislikes_subscribe; }
				
			Drawable d = new BitmapDrawable(Resources, GetCircleBitmap(BitmapFactory.DecodeResource(Resources, id) ) ) ;
			// Both sides use IntrinsicHeight, so the image is laid out in the text as a square
			// box.
			d.SetBounds(0, 0, d.IntrinsicHeight, d.IntrinsicHeight );
			return d;
		}

		/// <summary>
		/// Returns a new bitmap 4 pixels larger in each dimension, with a filled vk_blue_main oval
		/// behind the source drawn at offset (2, 2). For example, a 48x48 icon gives a 52x52 result
		/// with a 2-pixel blue edge on each side. The input bitmap is recycled, so callers must not
		/// use it afterwards.
		/// </summary>
		Bitmap GetCircleBitmap(Bitmap bitmap) {
			Bitmap output = Bitmap.CreateBitmap(bitmap.Width + 4, bitmap.Height + 4, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(output);
			Paint paint = new Paint();
			RectF r = new RectF(0, 0, bitmap.Width + 4, bitmap.Height + 4);
			paint.AntiAlias = true;

			// Clearing to transparent keeps the corners outside the oval see-through.
			canvas.DrawARGB(0, 0, 0, 0);
			paint.Color = Resources.GetColor(Resource.Color.vk_blue_main);
			canvas.DrawOval(r, paint);

			// SrcOver draws the icon over the oval using the icon's own alpha, so transparent icon
			// pixels show the blue beneath.
			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcOver));
			canvas.DrawBitmap(bitmap, 2, 2, paint);
			bitmap.Recycle();

			return output;
		}
	}
}
