/*
 * Checks what a first launch on wiped data shows. FreshData is also the reset step that the player
 * tests' sign-in builds on.
 */
using System.IO;
using Android.Device;
using GARRITIX.Android.Activities;
using GARRITIX.Core.Data;
using GARRITIX.Core.Models;
using Xunit;

namespace GARRITIX.Tests
{
    public class DeviceLaunchTests
    {
        /// <summary>The phone with the app stopped and its data (database rows, image cache, preferences) wiped.</summary>
        internal static void FreshData()
        {
            Phone.Reset(clearPreferences: true);
            // Every table the app keeps is emptied through one handle that the using block closes
            // before the image cache folder is removed recursively. A missing folder is skipped.
            using (var db = new GARRITIXDatabase(GARRITIXDatabase.DatabaseFilePath)) {
                db.DeleteAll<Settings>();
                db.DeleteAll<CurrentSettings>();
                db.DeleteAll<SavedAudioData>();
                db.DeleteAll<PlayedAudios>();
                db.DeleteAll<Friend>();
            }
            if (Directory.Exists(Constants.ImageCacheDirectory)) Directory.Delete(Constants.ImageCacheDirectory, true);
        }

        [Fact]
        public void FreshLaunchShowsTheGuidesFirstPage()
        {
            FreshData();
            Phone.Launch(typeof(SplashActivity).Assembly);
            // This first waits for the guide activity, then until the phone is idle, so the pager
            // and views are laid out before they are read.
            Assert.True(Phone.RunUntil(() => Phone.Screen.TopActivity == "InstructionsActivity"));
            Phone.RunUntilIdle();

            var screen = Phone.Screen;
            Assert.Null(screen.Crash);
            Assert.Equal(new[] { "InstructionsActivity" }, screen.Task);
            Assert.Equal(0, screen.Pager("Pager").Page);
            Assert.Equal("Добро пожаловать \n в музыкальный плеер", screen.View("tvInstructionTitle").Text);
            Assert.Equal("intro_logo", screen.View("ivInstructionIcon").Image);
        }
    }
}
