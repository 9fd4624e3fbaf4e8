/*
 * Launcher screen that sends the user on to another activity and, on the first launch after
 * install, reports the install to analytics. OnCreate reads the saved first-launch flag and any
 * launch URI into fields, then picks PlayerActivity, InstructionsActivity or MainActivity;
 * OnStart, which Android runs after OnCreate, relies on those fields.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;

using GARRITIX.Core.Data;

namespace GARRITIX.Android.Activities {
	[Activity (Label = "Muse Insight", 
		Theme = "@style/Theme.Splash",
		MainLauncher = true,
		NoHistory = true)]			
	public class SplashActivity : Activity {

		private ISharedPreferences pref;
		private string preferences = "Install_preferences";
		private string first_launch_key = "first_launch";
		private bool firstLaunch = true;
		private string campaignUrl = "";

		protected override void OnCreate(Bundle bundle) {
			base.OnCreate (bundle);

			pref = GetSharedPreferences (preferences, FileCreationMode.Private);

			if (Intent.Data != null) {
				campaignUrl = Intent.Data.ToString ();
				Console.WriteLine (campaignUrl);
			}

			// Defaults to true when the key has never been written, so a fresh install counts as a
			// first launch.
			firstLaunch = pref.GetBoolean (first_launch_key, true);

			Console.WriteLine ("First launch after install: " + (firstLaunch ? "true" : "false" ));

			if (DroidUtils.isServiceRunning (this)) {
				StartActivity(typeof(PlayerActivity));
				return;
			}

			// No stored settings sends the user to the instructions before the main screen.
			if (DatabaseRepository.GetAllSettings ().Count () == 0) {
				StartActivity (typeof(InstructionsActivity));
				return;
			}

			StartActivity (typeof(MainActivity));
		}

		protected override void OnResume() {
			base.OnResume ();
		}

		protected override void OnStart() {
			if (firstLaunch) { // we only wanna track install if it's the first launch after install
				Analytics.GAService.GetGASInstance ().Initialize (this);
				Analytics.GAService.GetGASInstance ().TrackApp (this);

				if (campaignUrl != "") {
					Analytics.GAService.GetGASInstance().TrackAppCampaign(this, campaignUrl);
				}

				// Clearing the flag after tracking keeps later launches from reporting again.
				var prefEditor = pref.Edit ();
				prefEditor.PutBoolean (first_launch_key, false);
				prefEditor.Commit (); 
			}

			base.OnStart ();
		}
	}
}
