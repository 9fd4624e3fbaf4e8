/*
 * Walks the start-up journeys: launch routing, the five-page guide, VK sign-in, the genre choice,
 * the colour test, and the analytics and tracking calls. Flow chains these steps for reuse. Fresh
 * wipes stored data and the server, SignIn reaches the genres screen, ToPlayer goes on through
 * genres and colours to a playing track, and Pause freezes the title so that a later title change
 * proves a new playlist. Tests check outcomes both on the screen and directly through
 * DatabaseRepository.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Device;
using GARRITIX.Android.Activities;
using GARRITIX.Core.Data;
using GARRITIX.Core.Models;
using Xunit;

namespace GARRITIX.Tests
{
    /// <summary>Ways through the app that several job tests take.</summary>
    static class Flow
    {
        /// <summary>
        /// This order fixes the digits CurrentColorsSelection stores. Tapped in reverse it gives
        /// 87654321, so each colour counts as its 1-based place here, from purple 1 to yellow 8.
        /// </summary>
        internal static readonly string[] Colours = { "ivPurple", "ivBlue", "ivBrown", "ivGreen", "ivBlack", "ivRed", "ivGrey", "ivYellow" };

        /// <summary>
        /// Both halves run together, so stored data and the server's logs and flags start empty.
        /// </summary>
        internal static void Fresh() { DeviceLaunchTests.FreshData(); TestEnvironment.Server.Reset(); }
        internal static void Launch(string data = null) { Phone.Launch(typeof(SplashActivity).Assembly, data); }
        internal static bool At(string activity) { return Phone.RunUntil(() => Phone.Screen.TopActivity == activity); }
        /// <summary>
        /// Empty, never null, while no title view exists, so polls can compare against "".
        /// </summary>
        internal static string Title() { return Phone.Screen.View("tvTitle")?.Text ?? ""; }

        /// <summary>Fresh data, the guide skipped, signed in on VK's page as 1001: on the genres screen.</summary>
        internal static void SignIn()
        {
            Fresh();
            Launch();
            Assert.True(At("InstructionsActivity"));
            // Skip passes through VK's sign-in page; reaching the genres screen proves that
            // sign-in succeeded.
            Phone.Tap("tvSkip");
            Assert.True(At("ChooseGenresActivity"));
        }

        /// <summary>Signed in, Rock chosen, the colours taken in order: the first track plays.</summary>
        internal static void ToPlayer()
        {
            SignIn();
            Phone.PickRow("genresList", 0);
            Phone.Tap("okButton");
            Assert.True(At("LusherTestActivity"));
            foreach (var c in Colours) Phone.Tap(c);
            // A non-empty title is the sign that the first track has loaded.
            Assert.True(Phone.RunUntil(() => Title() != ""));
        }

        /// <summary>Pauses the player's first track: from then on only a new playlist changes the title.</summary>
        internal static string Pause()
        {
            Assert.True(Phone.RunUntil(() => Title() != ""));
            Phone.Tap("btnControl");
            return Title();
        }
    }

    public class StartJobsTests
    {
        [Fact]
        public void LaunchRoutesAndFirstLaunchTrackedOnce()
        {
            Flow.Fresh();
            // A link carrying both utm_source and utm_campaign yields exactly one screenview hit,
            // with source vk, campaign spring and the start screen's name.
            Flow.Launch("http://ads.example/start?utm_source=vk&utm_campaign=spring");
            Assert.True(Flow.At("InstructionsActivity"));
            var campaign = Phone.AnalyticsHits.Single(h => h["&t"] == "screenview");
            Assert.Equal(("vk", "spring", "Start screen"), (campaign["&cs"], campaign["&cn"], campaign["&cd"]));
            Phone.Reset();
            // This second launch, whose link has no utm_campaign, sends no hits at all.
            Flow.Launch("http://ads.example/start?utm_source=vk");
            Assert.True(Flow.At("InstructionsActivity"));
            Assert.Empty(Phone.AnalyticsHits);

            // A stored account goes through VK's sign-in page, which renews the token.
            WebClientTests.SignIn(1001, "old-token");
            DatabaseRepository.SetGenres(new List<int> { 1 });
            Phone.Reset();
            Flow.Launch();
            Assert.True(Flow.At("LusherTestActivity"));
            Assert.NotEqual("old-token", DatabaseRepository.GetAccessToken());

            Phone.Reset();
            // With the background player service running, launch skips ahead to the player.
            Phone.StartService("garritix.android.BackgroundPlayerService");
            Flow.Launch();
            Assert.True(Flow.At("PlayerActivity"));
        }

        [Fact]
        public void GuideShowsFivePagesAndSkipGoesToSignIn()
        {
            Flow.Fresh();
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            var titles = new[] { "Добро пожаловать \n в музыкальный плеер", "Пройдите \n Тест Люшера", "Укажите свои \n предпочтения в музыке",
                "Исследуйте мир музыки", "Делитесь с друзьями \n и сохраняйте музыку" };
            var texts = new[] { "Всего несколько шагов,\n", "Тест Люшера поможет нам\n", "Это даст возможность нам\n", "Пользуйтесь поиском,", "Кнопки \"Нравится\" [img] и" };
            var icons = new[] { "intro_logo", null, null, "intro_info", null };
            // Each page gets its title, the start of its text and a "page n/5" indicator. It shows
            // either a static icon or a gif, never both.
            for (int page = 0; page < 5; page++) {
                Phone.Swipe("Pager", page);
                var s = Phone.Screen;
                Assert.Equal(titles[page], s.View("tvInstructionTitle").Text);
                Assert.StartsWith(texts[page], s.View("tvInstructionText").Text);
                Assert.Equal("page " + (page + 1) + "/5", s.View("Indicator").Text);
                Assert.Equal(icons[page], s.View("ivInstructionIcon")?.Image);
                Assert.Equal(icons[page] == null, s.View("ivInstructionsGif") != null);
            }
            // The last page's text holds four [img] markers, so the split gives five pieces.
            Assert.Equal(4, Phone.Screen.View("tvInstructionText").Text.Split("[img]").Length - 1);

            Phone.Tap("tvSkip");
            Assert.True(Flow.At("ChooseGenresActivity"));
            Assert.Equal(1001, DatabaseRepository.CurrentUserId);
        }

        [Fact]
        public void SignInStoresTheAccountAndHandlesOfflineAndRefusal()
        {
            Flow.Fresh();
            // This friend and played track exist before any account; the sign-in later in the test
            // must leave both empty.
            DatabaseRepository.SaveFriends(new List<Friend> { new Friend { Id = 1002, FirstName = "Анна" } });
            DatabaseRepository.AddPlayedAudio("-2002_321");
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            // An offline skip shows the no-connection dialog over MainActivity, and its positive
            // button leaves to the home screen.
            Phone.Online = false;
            Phone.Tap("tvSkip");
            Phone.RunUntil(() => Phone.Screen.Dialog != null);
            Phone.Online = true;
            Assert.Equal(("MainActivity", "Нет интернет-соединения"), (Phone.Screen.TopActivity, Phone.Screen.Dialog?.Title));
            Phone.PressDialog("positive");
            Assert.True(Flow.At("home"));

            // A refused sign-in asks the user to authorise and stores no settings. Pressing
            // positive retries, this time allowed.
            TestEnvironment.Server.RefuseSignIn = true;
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            Phone.Tap("tvSkip");
            Assert.True(Phone.RunUntil(() => Phone.Screen.Dialog != null));
            Assert.Equal("Пожалуйста авторизуйтесь", Phone.Screen.Dialog.Title);
            Assert.Empty(DatabaseRepository.GetAllSettings());
            TestEnvironment.Server.RefuseSignIn = false;
            // Console output is captured during the retried sign-in so the stored token can be
            // checked as never printed. Synchronized guards the writer against writes from other
            // threads, and finally restores the console even if the steps fail.
            var log = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(TextWriter.Synchronized(log));
            try {
                Phone.PressDialog("positive");
                Assert.True(Flow.At("ChooseGenresActivity"));
            } finally { System.Console.SetOut(console); }
            Assert.DoesNotContain(DatabaseRepository.GetAccessToken(), log.ToString());
            Assert.Equal(1001, DatabaseRepository.GetAllSettings().Single().UserId);
            Assert.Equal(1001, DatabaseRepository.CurrentUserId);
            // The signed-in user's photo is cached under the user id.
            Assert.True(File.Exists(Path.Combine(Constants.ImageCacheDirectory, "1001.jpg")));
            Assert.Empty(DatabaseRepository.GetFriends());
            Assert.Null(DatabaseRepository.GetPlayedAudios());
        }

        [Fact]
        public void GenresFirstRunNeedOneAndLaterRunRefreshesThePlaylist()
        {
            Flow.SignIn();
            var s = Phone.Screen;
            // There are 21 genres, from Rock to Electropop & Disco. On the first run there is no
            // menu, and OK stays disabled until a genre is ticked.
            Assert.Equal(21, s.List("genresList").Rows.Count);
            Assert.Equal(("Rock", "Electropop & Disco"), (s.List("genresList").Rows[0].Text, s.List("genresList").Rows[20].Text));
            Assert.Null(s.View("menuButton"));
            Assert.False(s.View("okButton").Enabled);
            // Tapping a row toggles its check mark, so unticking the only genre disables OK again.
            Phone.PickRow("genresList", 3);
            Assert.Equal("Easy Listening [checkMark]", Phone.Screen.List("genresList").Rows[3].Text);
            Assert.True(Phone.Find("okButton").Enabled);
            Phone.PickRow("genresList", 3);
            Assert.False(Phone.Find("okButton").Enabled);
            Phone.PickRow("genresList", 8);
            Phone.PickRow("genresList", 0);
            Phone.Tap("okButton");
            Assert.True(Flow.At("LusherTestActivity"));
            // Rows 8 and 0 are stored as genre ids 9 and 1, so each id is the row plus one.
            Assert.Equal(new[] { 1, 9 }, DatabaseRepository.GetGenresList().OrderBy(g => g));

            foreach (var c in Flow.Colours) Phone.Tap(c);
            var first = Flow.Pause();
            PlayerScreen.Menu(3);
            Assert.True(Flow.At("ChooseGenresActivity"));
            s = Phone.Screen;
            // A later run shows the earlier choice ticked, OK enabled and the menu present.
            Assert.Equal(new[] { 0, 8 }, Enumerable.Range(0, 21).Where(i => s.List("genresList").Rows[i].Text.EndsWith("[checkMark]")));
            Assert.True(s.View("okButton").Enabled);
            Assert.NotNull(s.View("menuButton"));
            // Ticking row 1 and unticking row 8 leaves ids 1 and 2. OK now returns to the player
            // instead of the colour test, and the title changes.
            Phone.PickRow("genresList", 1);
            Phone.PickRow("genresList", 8);
            Phone.Tap("okButton");
            Assert.True(Flow.At("PlayerActivity"));
            Assert.Equal(new[] { 1, 2 }, DatabaseRepository.GetGenresList().OrderBy(g => g));
            Assert.True(Phone.RunUntil(() => Flow.Title() != first && Flow.Title() != ""));
        }

        [Fact]
        public void ColourTestRanksTheEightColours()
        {
            const string hint = "Из предложенных цветов выберите тот, который Вам больше всего нравится.Продолжайте выбор до тех пор, пока все цвета не будут Вами выбраны.";
            Flow.SignIn();
            Phone.PickRow("genresList", 0);
            Phone.Tap("okButton");
            Assert.True(Flow.At("LusherTestActivity"));
            // The hint arrives as a toast on entry, and there is no menu while the colour test is
            // a required step.
            Assert.True(Phone.RunUntil(() => Phone.Screen.Toasts.Contains(hint)));
            Assert.Null(Phone.Screen.View("menuButton"));
            // Repeat taps on red are ignored. After these nine taps only seven distinct colours
            // are picked, so the test stays open and shows the picked colour's border.
            foreach (var c in new[] { "ivRed", "ivRed", "ivBlue", "ivGreen", "ivGrey", "ivRed", "ivYellow", "ivPurple", "ivBrown" }) Phone.Tap(c);
            Assert.Equal("LusherTestActivity", Phone.Screen.TopActivity);
            Assert.Equal("select_circle_border", Phone.Screen.View("ivRed").Image);
            Phone.Tap("ivBlack");
            Assert.True(Flow.At("PlayerActivity"));
            // The distinct picks are red, blue, green, grey, yellow, purple, brown and black,
            // which are places 6, 2, 4, 7, 8, 1, 3 and 5 in Colours, giving 62478135.
            Assert.Equal(62478135, DatabaseRepository.CurrentColorsSelection);

            var first = Flow.Pause();
            PlayerScreen.Menu(2);
            Assert.True(Flow.At("LusherTestActivity"));
            // A rerun from the menu in reverse order gives 87654321. Afterwards the task holds
            // only the player, so the colour test leaves nothing behind it.
            foreach (var c in Flow.Colours.Reverse()) Phone.Tap(c);
            Assert.True(Flow.At("PlayerActivity"));
            Assert.Equal(new[] { "PlayerActivity" }, Phone.Screen.Task);
            Assert.Equal(87654321, DatabaseRepository.CurrentColorsSelection);
            Assert.True(Phone.RunUntil(() => Flow.Title() != first && Flow.Title() != ""));
        }

        [Fact]
        public void AnalyticsRecordTheFirstLaunchAndAppsFlyerTheSignInPage()
        {
            Flow.Fresh();
            // With a Google account set, the first launch sends one FirstMarketLaunch event whose
            // label ends with that account.
            Phone.GoogleAccount = "anna@example.com";
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            var hit = Phone.AnalyticsHits.Single();
            Assert.Equal(("event", "FirstMarketLaunch", "Installation from Market", "FirstMarketLaunch:anna@example.com"),
                (hit["&t"], hit["&ec"], hit["&ea"], hit["&el"]));

            // Without an account, the single hit is an exception hit marked non-fatal (&exf 0).
            Flow.Fresh();
            Flow.Launch();
            Assert.True(Flow.At("InstructionsActivity"));
            hit = Phone.AnalyticsHits.Single();
            Assert.Equal(("exception", "0"), (hit["&t"], hit["&exf"]));
            // No tracking calls are made until Skip is pressed, and the sign-in page then sends
            // the key call before the tracking call.
            Assert.Empty(Phone.AppsFlyerCalls);
            Phone.Tap("tvSkip");
            Assert.True(Flow.At("ChooseGenresActivity"));
            Assert.Equal(new[] { "key YOUR_APPSFLYER_DEV_KEY", "tracking garritix.android" }, Phone.AppsFlyerCalls);
        }
    }
}
