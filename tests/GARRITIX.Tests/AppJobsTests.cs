/*
 * Drives the app through a simulated phone to check the About screen, the side drawer,
 * Utility.MakeExplicit and the offline warning from InternetConnected. Each test starts from a
 * known state (Flow.ToPlayer, or Flow.Fresh then Flow.Launch) and taps views by their resource id.
 * It then asserts on Phone.Screen: the top activity, the back stack in Task, toasts, dialogs, and
 * the intents handed to other apps. Phone flags such as MailApp and Online change what the app
 * sees, and they are set back wherever a later step depends on them.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Device;
using GARRITIX.Android;
using GARRITIX.Android.Activities;
using GARRITIX.Core.Data;
using Xunit;

namespace GARRITIX.Tests
{
    public class AppJobsTests
    {
        [Fact]
        public void AboutShowsTheAppAndOpensSiteMailAndGuide()
        {
            Flow.ToPlayer();
            // The drawer's row 0 is log-out and rows 1 to 5 are the screens, so item 5 opens
            // About.
            PlayerScreen.Menu(5);
            Assert.True(Flow.At("AboutAppActivity"));
            // The expected version comes from android:versionName in the manifest found under
            // Properties next to the test assembly, so a version bump needs no edit here.
            var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(SplashActivity).Assembly.Location), "Properties", "AndroidManifest.xml"));
            var s = Phone.Screen;
            Assert.Equal("Версия " + (string)manifest.Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")), s.View("tvVersion").Text);
            Assert.StartsWith("Muse Insight - музыкальный плеер для социальной сети ВКонтакте. ", s.View("tvSummary").Text);
            // Splitting on the image marker gives one more piece than there are markers, so the
            // length minus one counts three inline images.
            Assert.Equal(3, s.View("tvSummary").Text.Split("[img]").Length - 1);
            Assert.Equal("© Example Studio, 2015г.", s.View("tvCopyright").Text);

            Phone.Tap("tvDevelopersSite");
            Assert.True(Flow.At("browser"));
            // Outside records the intents the app handed to other apps, and Last() is the one this
            // tap fired.
            Assert.Equal("http://www.devstudio.example/", Phone.Screen.Outside.Last().Url);
            Phone.Back();
            Assert.True(Flow.At("AboutAppActivity"));
            Phone.Tap("tvSendEmail");
            Assert.True(Flow.At("e-mail"));
            var mail = Phone.Screen.Outside.Last();
            Assert.Equal(("support@devstudio.example", "Muse insight"), (mail.Emails.Single(), mail.Subject));
            Phone.Back();
            // With no mail app, the same tap must not leave the screen: a toast is shown instead
            // and About stays on top.
            Phone.MailApp = false;
            Phone.Tap("tvSendEmail");
            Assert.True(Phone.RunUntil(() => Phone.Screen.Toasts.Contains("There are no email applications installed.")));
            Assert.Equal("AboutAppActivity", Phone.Screen.TopActivity);

            Phone.Tap("tvHowToUse");
            Assert.True(Flow.At("InstructionsActivity"));
            Phone.Tap("tvSkip");
            Assert.True(Flow.At("AboutAppActivity"));
            // Skipping the guide returns to About rather than starting anything new, so the stack
            // holds only the player and About.
            Assert.Equal(new[] { "PlayerActivity", "AboutAppActivity" }, Phone.Screen.Task);
        }

        [Fact]
        public void SideMenuMovesBetweenScreensAndLogsOut()
        {
            Flow.ToPlayer();
            Phone.Tap("menuButton");
            // Each row's text reads "[bitmap WxH] label". Splitting on "] " keeps the label, and
            // the row index is the item number PlayerScreen.Menu takes.
            var rows = Phone.Screen.List("left_drawer").Rows;
            Assert.Equal("[bitmap 50x50] Выйти", rows[0].Text);
            Assert.Equal(new[] { "Плеер", "Тест Люшера", "Настройки", "Поиск музыки", "О программе" }, rows.Skip(1).Select(r => r.Text.Split("] ")[1]));

            Phone.PickRow("left_drawer", 5);
            Assert.True(Flow.At("AboutAppActivity"));
            PlayerScreen.Menu(2);
            Assert.True(Flow.At("LusherTestActivity"));
            PlayerScreen.Menu(3);
            Assert.True(Flow.At("ChooseGenresActivity"));
            PlayerScreen.Menu(4);
            Assert.True(Flow.At("SearchActivity"));
            // Moving between drawer screens replaces the previous one instead of stacking it, so
            // only the player stays below Search. Choosing Player then leaves it alone on the
            // stack.
            Assert.Equal(new[] { "PlayerActivity", "SearchActivity" }, Phone.Screen.Task);
            PlayerScreen.Menu(1);
            Assert.True(Flow.At("PlayerActivity"));
            Assert.Equal(new[] { "PlayerActivity" }, Phone.Screen.Task);

            // Log out a second before the track ends: a stopped player starts no next track. Cookies
            // cleared: VK's page no longer knows 1001 and signs in whoever is at the phone.
            var bar = Phone.Find("seekbar").Text.Split('/');
            // The seekbar text is "position/duration" in seconds. Seeking to duration minus one
            // leaves one second of the track, which the 1.5 s run below passes.
            Phone.Seek("seekbar", int.Parse(bar[1]) - 1);
            // This is set before logging out so that the sign-in following the log-out is answered
            // as user 1006, which CurrentUserId must then show.
            TestEnvironment.Server.SignedInUserId = 1006;
            PlayerScreen.Menu(0);
            Assert.True(Flow.At("ChooseGenresActivity"));
            Assert.Equal(new[] { "ChooseGenresActivity" }, Phone.Screen.Task);
            Assert.Equal(1006, DatabaseRepository.CurrentUserId);
            // Running past the old track's end with no played row recorded and no Wi-Fi lock held
            // shows the player was stopped and released on log-out.
            Phone.Run(1500);
            Assert.Null(DatabaseRepository.GetPlayedAudios());
            Assert.Equal(0, Phone.Screen.WifiLocks);
        }

        [Fact]
        public void MakeExplicitPinsTheOneMatchingService()
        {
            Flow.Fresh();
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            // Phone.Call runs the lambda with the app's context. The action names the app's
            // background player service, so the result must carry that component and keep the
            // action and extras.
            var intent = Phone.Call(a => Utility.MakeExplicit(a, new Intent("garritix.android.backgroundplayerservice").PutExtra("k", "v")));
            Assert.Equal(("garritix.android", "garritix.android.BackgroundPlayerService"), (intent.Component.PackageName, intent.Component.ClassName));
            Assert.Equal(("garritix.android.backgroundplayerservice", "v"), (intent.Action, intent.GetStringExtra("k")));
            // An action that no service answers gives null instead of an intent.
            Assert.Null(Phone.Call(a => Utility.MakeExplicit(a, new Intent("garritix.android.none"))));
        }

        [Fact]
        public void NewInternetConnectedWarnsOnlyOfflineAndOkClosesTheScreen()
        {
            Flow.Fresh();
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            // While online, the check shows no dialog.
            Phone.Call(a => { InternetConnected.NewInternetConnected(a); return 0; });
            Assert.Null(Phone.Screen.Dialog);
            Phone.Online = false;
            Phone.Call(a => { InternetConnected.NewInternetConnected(a); return 0; });
            // The title is read before Online is restored, so a failing assert cannot leave the
            // phone offline for later steps.
            var title = Phone.Screen.Dialog?.Title;
            Phone.Online = true;
            Assert.Equal("Нет интернет-соединения", title);
            Phone.PressDialog("positive");
            // The positive button closes the screen and leaves the phone at home.
            Assert.True(Flow.At("home"));
        }
    }
}
