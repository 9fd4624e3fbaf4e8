/*
 * Base activity that builds a shared shell of a toolbar and a left side drawer, which subclasses
 * fill with their own screens. OnCreate inflates the common layout and looks up the drawer, the
 * content container, the menu button, the title and the toolbar slot. It then fills the drawer
 * with six fixed icon items and wires the menu button to open and close the drawer. Subclasses add
 * their views into ContentLayout and toolbarContent and handle drawer clicks themselves. OnDestroy
 * unhooks the button, recycles the item bitmaps and disposes the drawer views.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.IO;
using MediaStore = Android.Provider.MediaStore;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using GARRITIX.Android.Adapters;
using GARRITIX.Core.Data;

namespace GARRITIX.Android.Activities.Base
{
	[Activity (Label = "SideMenuSupportActivity", Theme = "@style/SideMenuStyle", LaunchMode = LaunchMode.SingleTask)]			
	public class SideMenuSupportActivity : ActionBarActivity
	{
		protected DrawerLayout drawerLayout;
		private SideMenuAdapter menuAdapter;
		protected ListView menuDrawer;
		protected Toolbar toolbar;
		protected Button menuButton;
		protected TextView activityTitle;
		protected RelativeLayout toolbarContent;
		public BackgroundPlayerService service;
		/// <summary>
		/// The order of the Add calls in OnCreate sets each item's row in the drawer.
		/// </summary>
		private List<SideMenuItem> menuItems = new List<SideMenuItem>();
		protected LinearLayout ContentLayout;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// The layout must contain every id looked up below, or FindViewById returns null and
			// later member access throws.
			SetContentView (Resource.Layout.tollbarLayout);
			drawerLayout = FindViewById<DrawerLayout> (Resource.Id.drawer_layout);
			menuDrawer = FindViewById<ListView> (Resource.Id.left_drawer);
			ContentLayout = FindViewById<LinearLayout> (Resource.Id.content);
			menuButton = FindViewById<Button> (Resource.Id.menuButton);
			activityTitle = FindViewById<TextView> (Resource.Id.activityTitle);
			toolbarContent = FindViewById<RelativeLayout> (Resource.Id.toolbarContent);

			menuDrawer.Tag = 0;

			// DecodeFile returns null when the cached photo is missing or can't be decoded. That
			// null is only logged and is passed on as the first item's image.
			string userIconPath = Constants.ImageCacheDirectory + "/" + DatabaseRepository.CurrentUserId + ".jpg";
			System.Console.WriteLine("iconPath=" + userIconPath);
			Bitmap icon = BitmapFactory.DecodeFile (userIconPath);

			if (icon == null) {
				System.Console.WriteLine ("icon==null");
			}
			menuItems.Add (new SideMenuItem ("Выйти", icon));
			menuItems.Add (new SideMenuItem ("Плеер", BitmapFactory.DecodeResource (Resources, Resource.Drawable.music)));
			menuItems.Add (new SideMenuItem ("Тест Люшера", BitmapFactory.DecodeResource (Resources, Resource.Drawable.lusher_test_menu_icon)));
			menuItems.Add (new SideMenuItem ("Настройки", BitmapFactory.DecodeResource (Resources, Resource.Drawable.navsettings)));
			menuItems.Add (new SideMenuItem ("Поиск музыки", BitmapFactory.DecodeResource (Resources, Resource.Drawable.navaudio)));
			menuItems.Add (new SideMenuItem ("О программе", BitmapFactory.DecodeResource (Resources, Resource.Drawable.navabout)));

			// The adapter gets the same list instance that OnDestroy later walks to recycle the
			// bitmaps.
			menuAdapter = new SideMenuAdapter (this, menuItems);
			menuDrawer.Adapter = menuAdapter;

			// OnDestroy removes this handler with a new delegate built from the same method. That
			// works because delegates for the same method on the same instance compare equal.
			menuButton.Click += new EventHandler (OnMenuButtonClick);

			toolbar = FindViewById<Toolbar> (Resource.Id.toolBar);
			SetSupportActionBar (toolbar);
		}			
			
		protected void OnMenuButtonClick(object sender,EventArgs e)
		{
			if (drawerLayout.IsDrawerOpen (menuDrawer)) {
				drawerLayout.CloseDrawers ();
			} else {
				drawerLayout.OpenDrawer (menuDrawer);
			}
		}
			
		protected override void OnDestroy()
		{
			// An exception from base.OnDestroy is logged rather than rethrown, so the cleanup
			// below still runs.
			try{
				base.OnDestroy ();
			}catch(Exception ex){
				System.Console.WriteLine ("Exception: " + ex.Message);
			}

			System.Console.WriteLine("!!!!!!!!!!!!!!!!!!!!!! OnDestroy base");

			menuButton.Click -= new EventHandler(OnMenuButtonClick);

			foreach (SideMenuItem menuItem in menuItems) {
				// The null check covers the first item, whose image is null when no cached user
				// photo could be decoded.
				if (menuItem.image != null) {
					menuItem.image.Recycle ();
				}
			}
			menuItems = null;
			menuDrawer.DestroyDrawingCache ();
			menuDrawer.Dispose ();
			drawerLayout.DestroyDrawingCache ();
			drawerLayout.Dispose ();

			// The subclass content views are detached before a full collection is forced.
			ContentLayout.RemoveAllViewsInLayout ();
			ContentLayout.DestroyDrawingCache ();
			System.GC.Collect ();
		}
	}
}
