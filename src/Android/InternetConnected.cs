/*
 * Checks network connectivity and, when offline, shows a one-button dialog whose Ok closes the
 * calling activity. NewInternetConnected stores the activity in a static field that
 * ShowOneButtonDialog uses as the dialog context and as the activity to finish.
 */
using System;
using Android.Net;
using Android.App;
using Android.Content;

namespace GARRITIX.Android
{
	public class InternetConnected
	{
		/// <summary>
		/// Static, so the most recent caller replaces any earlier one.
		/// </summary>
		private static Activity caller;

		public static void NewInternetConnected(Activity caller)
		{
			InternetConnected.caller = caller;
			if (!isInternetConnected())
				ShowOneButtonDialog("Нет интернет-соединения");
		}

		public static void ShowOneButtonDialog(String title)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder (caller);
			builder.SetTitle (title);
			builder.SetPositiveButton("Ok", delegate(object sender, DialogClickEventArgs e) {
				// Tapping Ok ends the activity rather than only closing the dialog.
				caller.Finish();
			});
			builder.Show ();
		}

		public static bool isInternetConnected ()
		{
			ConnectivityManager connectivityManager = (ConnectivityManager )Application.Context.GetSystemService(Context.ConnectivityService);
			NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
			// if no network is available networkInfo will be null, otherwise check if we are connected
			if (activeNetworkInfo != null && activeNetworkInfo.IsConnected) {
				return true;
			}
			return false;
		}
	}
}
