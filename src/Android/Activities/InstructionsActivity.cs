/*
 * Runs the swipeable introduction: a ViewPager gets its pages from InstructionsAdapter and a
 * circle indicator mirrors the current page. A skip link leaves the tour, opening MainActivity
 * first when no settings are stored yet.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Widget;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using GARRITIX.Android.Adapters;
using GARRITIX.Core.Data;

namespace GARRITIX.Android.Activities
{
	[Activity(Label = "", Theme = "@android:style/Theme.Holo.Light.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class InstructionsActivity : FragmentActivity
	{
		ViewPager pager;
		CirclePageIndicator indicator;
		InstructionsAdapter adapter;
		TextView tvSkip;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.InstructionsActivity);
			pager = FindViewById<ViewPager> (Resource.Id.Pager);
			indicator = FindViewById<CirclePageIndicator> (Resource.Id.Indicator);
			indicator.FillColor = Resources.GetColor (Resource.Color.fill_color);
			indicator.PageColor = Resources.GetColor (Resource.Color.page_color);
			// A fully transparent stroke leaves the page dots without outlines.
			indicator.StrokeColor = new Color (0, 0, 0, 0);
			adapter = new InstructionsAdapter (SupportFragmentManager);

			pager.Adapter = adapter;
			indicator.SetViewPager (pager);
			tvSkip = FindViewById<TextView> (Resource.Id.tvSkip);
			tvSkip.Click += OnSkipClick;
		}

		protected override void OnResume ()
		{
			// Rebinds the indicator on every resume so its dots follow the pager's adapter and
			// current page.
			if (indicator != null && pager != null) {
				indicator.SetViewPager (pager);
			}
			base.OnResume();
		}

		public void OnSkipClick(object sender, EventArgs e)
		{
			// With no settings stored, MainActivity is started before this activity finishes; when
			// any setting exists, finishing alone returns to the screen that opened the tour.
			if (!DatabaseRepository.GetAllSettings().Any()) {
				StartActivity(typeof(MainActivity));
				Finish ();
			} else {
				Finish ();
			}
		}

		protected override void OnStop ()
		{
			Console.WriteLine ("OnStop instruction");
			base.OnStop ();
		}

		protected override void OnDestroy ()
		{
			// Detaches the skip handler and disposes the managed wrappers of the indicator,
			// adapter and pager before the base teardown.
			tvSkip.Click -= OnSkipClick;
			indicator.Dispose ();
			adapter.Dispose ();
			pager.Dispose ();
			base.OnDestroy ();
		}
	}
}
