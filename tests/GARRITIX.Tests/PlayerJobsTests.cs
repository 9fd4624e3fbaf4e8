/*
 * Plays through the player screen end to end. PlayerScreen stores an account with a genre, a
 * ranking and saved tracks, launches the app, completes the colour test and waits until the
 * seekbar moves. The tests then tap controls, seek, change audio focus and network state, and
 * check the title, artist, seekbar, buttons, notification and what DatabaseRepository saved.
 * TestEnvironment.Server's signed-in user, latency, library and client address are changed to
 * steer its answers. Helpers poll with Phone.RunUntil rather than fixed waits, so checks settle as
 * soon as the phone reaches the expected state.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Device;
using Android.Media;
using GARRITIX.Android.Activities;
using GARRITIX.Core.Data;
using VkServer;
using Xunit;

namespace GARRITIX.Tests
{
    /// <summary>Signs a user in through the sign-in page and the colour test, up to the playing player.</summary>
    internal static class PlayerScreen
    {
        /// <summary>
        /// This is the default CurrentColorsSelection. Saved rows are read under the current
        /// ranking, so a different value changes which saved rows apply.
        /// </summary>
        internal const int Ranking = 62481375;
        /// <summary>
        /// Tapping all eight views completes the colour test.
        /// </summary>
        internal static readonly string[] Colours = { "ivRed", "ivBlue", "ivGreen", "ivYellow", "ivPurple", "ivBrown", "ivGrey", "ivBlack" };
        internal static VkStandInServer Server => TestEnvironment.Server;

        /// <summary>Stored account, genre and the tracks saved for a ranking; launched up to the colour test.</summary>
        internal static void SignIn(long user = 1001, int genre = 1, int ranking = Ranking, params string[] saved)
        {
            // Data is wiped first so nothing from an earlier test leaks in. Then a web sign-in
            // stores the token, and the server is told which user its sign-in page answers for.
            DeviceLaunchTests.FreshData();
            WebClientTests.SignIn(user);
            Server.SignedInUserId = user;
            DatabaseRepository.SetGenres(new List<int> { genre });
            DatabaseRepository.CurrentColorsSelection = ranking;
            // Saved tracks are added after the ranking is set, so their rows belong to that
            // ranking.
            foreach (var id in saved) DatabaseRepository.AddNewAudio(id);
            Phone.Launch(typeof(SplashActivity).Assembly);
            Assert.True(Phone.RunUntil(() => Phone.Screen.TopActivity == "LusherTestActivity"));
        }

        internal static void ReachPlayer(long user = 1001, int genre = 1, int ranking = Ranking, params string[] saved)
        {
            SignIn(user, genre, ranking, saved);
            foreach (var c in Colours) Phone.Tap(c);
            // Progress above zero means the first track is actually playing, not only loaded.
            Assert.True(Phone.RunUntil(() => Progress() > 0));
        }

        internal static string Text(string id) => Phone.Find(id)?.Text;
        /// <summary>
        /// This returns -1 when the seekbar is not on screen, which no "Progress() &gt; x" check
        /// accepts.
        /// </summary>
        internal static int Progress() => Text("seekbar") is string s ? int.Parse(s.Split('/')[0]) : -1;
        internal static bool Plays(string title) => Phone.RunUntil(() => Text("tvTitle") == title && Progress() > 0);
        /// <summary>
        /// Progress must rise within 2.5 s of the first sample.
        /// </summary>
        internal static bool Moving() { int p = Progress(); return Phone.RunUntil(() => Progress() > p, 2500); }
        /// <summary>
        /// It waits 1.5 s for a pause to settle, then requires 1.2 s to pass with no change. That
        /// is longer than the one-second step a playing track would show.
        /// </summary>
        internal static bool Frozen() { Phone.Run(1500); int p = Progress(); Phone.Run(1200); return Progress() == p; }
        internal static bool Enabled(string id) => Phone.Find(id).Enabled;
        internal static void Menu(int item) { Phone.Tap("menuButton"); Phone.PickRow("left_drawer", item); }
        /// <summary>
        /// Only toasts at or after index since count, so an older toast with the same text cannot
        /// pass. Callers read Toasts before acting.
        /// </summary>
        internal static bool Toast(int since, string text) => Phone.RunUntil(() => Phone.Screen.Toasts.Skip(since).Any(t => t.Contains(text)));
        internal static int Toasts => Phone.Screen.Toasts.Count;

        /// <summary>The saved row of a track under the current ranking: L(ike), D(islike), R(ewinded); null if not saved.</summary>
        internal static string Saved(string id)
        {
            var d = DatabaseRepository.GetSavedAudioData(id);
            // For example, a liked track left by forward gives "LR". A saved row with no flags
            // gives "", which differs from null (not saved).
            return d == null ? null : (d.Like ? "L" : "") + (d.Dislike ? "D" : "") + (d.Rewinded ? "R" : "");
        }
    }

    public class PlayerJobsTests
    {
        static VkStandInServer Server => TestEnvironment.Server;

        [Fact]
        public void J6_PlayerPlaysThePlaylistAndSavesWhatTheListenerDoes()
        {
            const int other = 18756432;
            PlayerScreen.ReachPlayer(1001, 1, other, "-2002_313");
            var s = Phone.Screen;
            Assert.Contains("garritix.android.BackgroundPlayerService", s.Services);
            Assert.Equal(new[] { "Белые ночи", "Северный Ветер" }, new[] { s.View("tvTitle").Text, s.View("tvArtist").Text });
            // A duration of 18 s and a position of 1 to 9 s show that playback has just started.
            Assert.Matches(@"^[1-9]/18$", s.View("seekbar").Text);
            Assert.Matches(@"^0:0[1-9]$", s.View("tvTime").Text);
            // Rewind is disabled on the first track, since there is nothing before it.
            Assert.False(s.View("btnRewind").Enabled);
            Assert.Equal("Muse Insight: Северный Ветер-Белые ночи", s.Notification);

            Phone.Tap("btnControl");
            Assert.Equal("playbutton", Phone.Find("btnControl").Image);
            Assert.True(PlayerScreen.Frozen());
            Phone.Tap("btnControl");
            Assert.Equal("pausebutton", Phone.Find("btnControl").Image);
            Assert.True(PlayerScreen.Moving());
            Phone.Seek("seekbar", 10);
            // After a seek to 10, progress of at least 11 and a time of "0:1x" show that playback
            // continued from the new position.
            Assert.True(Phone.RunUntil(() => PlayerScreen.Progress() >= 11 && PlayerScreen.Text("tvTime").StartsWith("0:1")));

            Phone.Tap("btnLike");
            Assert.False(PlayerScreen.Enabled("btnLike"));
            // A like is not written on tap: the row appears only once the track is left.
            Assert.Null(PlayerScreen.Saved("-2001_301"));
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Low Tide"));
            // R is set on the track left by the forward button. Tracks played to their end
            // (-2001_302 and -2001_306 below) are saved with no flags.
            Assert.Equal("LR", PlayerScreen.Saved("-2001_301"));
            Assert.True(PlayerScreen.Enabled("btnLike") && PlayerScreen.Enabled("btnRewind"));
            Phone.Tap("btnRewind");
            Assert.True(PlayerScreen.Plays("Белые ночи"));
            Assert.False(PlayerScreen.Enabled("btnRewind"));
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Low Tide"));
            Phone.Tap("btnDislike");
            // A dislike is saved at once and skips straight to the next track.
            Assert.Equal("D", PlayerScreen.Saved("-2001_305"));
            Assert.True(PlayerScreen.Plays("Дорога домой"));

            Phone.Tap("btnRepeat");
            // Repeat disables itself until the repeat happens. Seeking near the end then restarts
            // the same track below 5 s instead of advancing, and repeat is enabled again.
            Assert.False(PlayerScreen.Enabled("btnRepeat"));
            Phone.Seek("seekbar", 23);
            Assert.True(Phone.RunUntil(() => PlayerScreen.Enabled("btnRepeat") && PlayerScreen.Progress() is > 0 and < 5));
            Assert.Equal("Дорога домой", PlayerScreen.Text("tvTitle"));
            Assert.Equal("", PlayerScreen.Saved("-2001_302"));
            Phone.Seek("seekbar", 23);
            Assert.True(PlayerScreen.Plays("Paper Boats"));

            Phone.AudioFocus(AudioFocus.LossTransient);
            // A transient focus loss pauses playback, and Gain resumes it.
            Assert.True(PlayerScreen.Frozen());
            Phone.AudioFocus(AudioFocus.Gain);
            Phone.Seek("seekbar", 20);
            Assert.True(PlayerScreen.Plays("Маяк"));
            Assert.Equal("", PlayerScreen.Saved("-2001_306"));
            // Exactly one Wi-Fi lock is held while a track streams.
            Assert.Equal(1, Phone.Screen.WifiLocks);
            Phone.AudioFocus(AudioFocus.LossTransientCanDuck);
            // Ducking keeps playback going, while a permanent Loss pauses it.
            Assert.True(PlayerScreen.Moving());
            Phone.AudioFocus(AudioFocus.Loss);
            Assert.True(PlayerScreen.Frozen());

            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Тишина"));
            Phone.Seek("seekbar", 29);
            // The seek leaves about a second of the track before the user goes home. The service
            // keeps playing and advances, and the notification names the next track while the app
            // is away.
            Phone.Back();
            Assert.Equal("home", Phone.Screen.TopActivity);
            Assert.True(Phone.RunUntil(() => Phone.Screen.Notification == "Muse Insight: Glass Harbor-Lighthouse Keeper"));
            // Relaunching shows the track the service kept playing.
            Phone.Launch();
            Assert.True(PlayerScreen.Plays("Lighthouse Keeper"));

            PlayerScreen.Menu(3);
            Assert.True(Phone.RunUntil(() => Phone.Screen.TopActivity == "ChooseGenresActivity"));
            Phone.PickRow("genresList", 0);
            Phone.PickRow("genresList", 6);
            // Picking rows 0 and 6 changes the genre choice, and OK replaces the playing track
            // with one from the new choice.
            Phone.Tap("okButton");
            Assert.True(PlayerScreen.Plays("Frozen Forge"));
            Assert.Equal("Iron Thaw", PlayerScreen.Text("tvArtist"));

            PlayerScreen.Menu(2);
            Assert.True(Phone.RunUntil(() => Phone.Screen.TopActivity == "LusherTestActivity"));
            foreach (var c in new[] { "ivPurple", "ivYellow", "ivGrey", "ivBlack", "ivRed", "ivGreen", "ivBrown", "ivBlue" }) Phone.Tap(c);
            Assert.True(PlayerScreen.Plays("Колыбельная"));
            // Retaking the colour test in another order starts new tracks, yet the stored ranking
            // still reads other.
            Assert.Equal(other, DatabaseRepository.CurrentColorsSelection);
            Assert.Null(Phone.Screen.Crash);
        }

        [Fact]
        public void J7_ArtistPagesShowPhotoBiographyAndOtherSongs()
        {
            PlayerScreen.ReachPlayer(1001, 1, PlayerScreen.Ranking, "-2001_301", "-2001_305", "-2002_311", "1003_324", "-2002_344");
            // The artist photo loads on its own schedule, so the test polls until the bitmap
            // arrives. The pager vpInfo holds the photo (0), the biography (1) and the artist's
            // other songs (2).
            Assert.True(Phone.RunUntil(() => Phone.Find("iv_artist")?.Image == "bitmap 500x500"));
            Assert.Equal("\nСеверный Ветер — рок-группа из Санкт-Петербурга, играющая гитарный рок с элементами фолка. .", Page(1));
            Assert.Equal(new[] { "Северный Ветер - Дорога домой", "Северный Ветер - Маяк", "Северный Ветер - Тишина" }, Songs());
            // Picking a row in the songs list plays that song at once.
            Phone.PickRow("lvSongs", 1);
            Assert.True(PlayerScreen.Plays("Маяк"));

            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Low Tide"));
            Assert.Equal("\nGlass Harbor is an indie rock band from Bristol, started by two former members of The Tidemarks. .", Page(1));
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Апрель"));
            Assert.Equal("\nЛиза Март — поп-певица из Москвы. .", Page(1));
            Phone.Swipe("vpInfo", 0);
            // An artist with no photo gets the placeholder image.
            Assert.True(Phone.RunUntil(() => Phone.Find("iv_artist")?.Image == "no_artist_image"));
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Corner Store"));
            // Both no-biography texts are checked verbatim, since these two tracks get them with
            // different casing.
            Assert.Equal("No Info", Page(1));
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Smoke Rings"));
            Assert.Equal("No info", Page(1));

            // A slow search for a track skipped meanwhile does not become the next track's songs.
            Server.Latency = 2000;
            Phone.Tap("btnForward");
            Assert.True(Phone.RunUntil(() => PlayerScreen.Text("tvArtist") == "Северный Ветер"));
            // The run outlasts the 2 s latency, so the late answer arrives while the next track is
            // showing.
            Phone.Run(2600);
            Server.Latency = 0;
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Paper Boats"));
            // Going home and relaunching rebuilds the screen, whose songs must belong to the
            // current track's artist rather than to the slow earlier search.
            Phone.Run(2500);
            Phone.Home();
            Phone.Launch();
            Assert.Equal(new[] { "Glass Harbor - Low Tide", "Glass Harbor - Lighthouse Keeper" }, Songs());
        }

        static string[] Songs()
        {
            // A count of 3 means all pages exist. The rows are polled too, because the songs list
            // fills only after its search answers.
            Assert.True(Phone.RunUntil(() => Phone.Screen.Pager("vpInfo")?.Count == 3));
            Phone.Swipe("vpInfo", 2);
            Assert.True(Phone.RunUntil(() => Phone.Screen.List("lvSongs")?.Rows.Count > 0));
            return Phone.Screen.List("lvSongs").Rows.Select(r => r.Text).ToArray();
        }

        static string Page(int page)
        {
            Assert.True(Phone.RunUntil(() => Phone.Screen.Pager("vpInfo")?.Count == 3));
            Phone.Swipe("vpInfo", page);
            string text = null;
            // The assignment inside the predicate keeps the text once the summary view exists.
            Assert.True(Phone.RunUntil(() => (text = PlayerScreen.Text("tv_summary")) != null));
            return text;
        }

        [Fact]
        public void J8_AddSavesTheTrackInTheLibraryOnce()
        {
            PlayerScreen.ReachPlayer();
            // Both counts are taken first: the library size to prove exactly one addition, and the
            // toast count so only new toasts are matched.
            int before = Server.Library(1001).Count, toasts = PlayerScreen.Toasts;
            Phone.Online = false;
            Phone.Tap("btnAdd");
            // A failed add while offline shows an error toast and leaves Add enabled for a retry.
            Assert.True(PlayerScreen.Toast(toasts, "Ошибка"));
            Assert.True(PlayerScreen.Enabled("btnAdd"));
            Phone.Online = true;
            toasts = PlayerScreen.Toasts;
            Phone.Tap("btnAdd");
            Assert.True(PlayerScreen.Toast(toasts, "Сохранено"));
            Assert.False(PlayerScreen.Enabled("btnAdd"));
            // Tap returns false on the now-disabled button, so no second save can be sent.
            Assert.False(Phone.Tap("btnAdd"));
            Assert.Equal(before + 1, Server.Library(1001).Count);
            // The new library entry carries the user's own id prefix.
            Assert.StartsWith("1001_", Server.Library(1001).Last());
        }

        [Fact]
        public void J14_TokenIsRenewedOffScreenAndThePlayerPlays()
        {
            PlayerScreen.SignIn();
            var token = DatabaseRepository.GetAccessToken();
            // A changed client address makes the server reject the held token, so the tracks that
            // follow can only be fetched after the token is renewed.
            Server.ClientAddressChanged();
            foreach (var c in PlayerScreen.Colours) Phone.Tap(c);
            Assert.True(PlayerScreen.Plays("Белые ночи"));
            // The assignment inside the call compares the old token with the new one and keeps the
            // new one for the next round.
            Assert.NotEqual(token, token = DatabaseRepository.GetAccessToken());

            Server.ClientAddressChanged();
            Phone.Tap("btnForward");
            Assert.True(PlayerScreen.Plays("Low Tide"));
            Assert.NotEqual(token, DatabaseRepository.GetAccessToken());
            var s = Phone.Screen;
            // Renewal happens without a sign-in screen or a dialog: the player stays alone on the
            // stack.
            Assert.Equal(new[] { "PlayerActivity" }, s.Task);
            Assert.Null(s.Dialog);
        }
    }
}
