/*
 * Drives the player's share menu and the search screen end to end through the Phone driver, then
 * checks what reached the server's wall-post and message logs. Share opens the share menu, asserts
 * its two entries and picks one. Shown, Dialog and Rows read the current screen, and they return
 * null or false rather than throwing while a view is absent, so RunUntil predicates can poll them.
 * Each test starts from PlayerScreen.ReachPlayer and asserts WallPosts and SentMessages as
 * absolute counts, so those logs must be empty once the player is reached.
 */
using System.IO;
using System.Linq;
using Android.Device;
using GARRITIX.Core.Data;
using VkServer;
using Xunit;

namespace GARRITIX.Tests
{
    public class ShareAndSearchJobsTests
    {
        /// <summary>
        /// Shared through TestEnvironment, so settings changed here, such as Latency, stay in force
        /// until the test sets them back.
        /// </summary>
        static VkStandInServer Server => TestEnvironment.Server;

        /// <summary>
        /// Fails at once unless the menu offers exactly these two entries in this order, so item
        /// must be one of them.
        /// </summary>
        static void Share(string item)
        {
            Phone.Tap("btnShare");
            Assert.Equal(new[] { "Отправить другу", "Опубликовать на стене" }, Phone.Screen.Menu);
            Phone.PickMenu(item);
        }

        /// <summary>
        /// Returns false when RunUntil gives up, which is why every caller wraps it in Assert.True.
        /// </summary>
        static bool Shown(string activity) => Phone.RunUntil(() => Phone.Screen.TopActivity == activity);
        static string Dialog() => Phone.Screen.Dialog?.Title;
        /// <summary>
        /// Null while the list is not on screen, which is why callers test ?.Length rather than
        /// Length.
        /// </summary>
        static string[] Rows(string list) => Phone.Screen.List(list)?.Rows.Select(r => r.Text).ToArray();

        [Fact]
        public void J9_PostToMyWallWithAnOptionalComment()
        {
            PlayerScreen.ReachPlayer();
            // Remembers the toast count, so PlayerScreen.Toast looks only at toasts raised after
            // this point.
            int toasts = PlayerScreen.Toasts;
            Share("Опубликовать на стене");
            Assert.Equal("Ваш комментарий", Dialog());
            // The first post carries a comment. The next share presses positive with no text,
            // which shows up as the empty middle field of the second record.
            Phone.PressDialog("positive", "Слушайте!");
            Assert.True(Phone.RunUntil(() => Server.WallPosts.Count == 1));
            Assert.True(PlayerScreen.Toast(toasts, "Сохранено"));
            Share("Опубликовать на стене");
            Phone.PressDialog("positive");
            Assert.True(Phone.RunUntil(() => Server.WallPosts.Count == 2));
            // Records read sender->owner:comment:attachment. Both posts land on 1001's own wall
            // with the same track, audio-2001_301.
            Assert.Equal(new[] { "1001->1001:Слушайте!:audio-2001_301", "1001->1001::audio-2001_301" }, Server.WallPosts);

            // No track loaded (offline): there is nothing to send.
            PlayerScreen.SignIn();
            Phone.Online = false;
            foreach (var c in PlayerScreen.Colours) Phone.Tap(c);
            Assert.True(Shown("PlayerActivity"));
            // Sharing to a friend with nothing loaded must leave the player on top with no crash,
            // and the phone is back online before this is checked.
            Share("Отправить другу");
            Phone.Online = true;
            Assert.Equal(("PlayerActivity", null), (Phone.Screen.TopActivity, Phone.Screen.Crash));
        }

        [Fact]
        public void J10_SendToAFriendByMessageOrWall()
        {
            PlayerScreen.ReachPlayer();
            int toasts = PlayerScreen.Toasts;
            // Left while VK's answer is on its way, the screen loads the friends when it is back.
            Server.Latency = 500;
            Share("Отправить другу");
            Phone.Home();
            Phone.Run(1000);
            Server.Latency = 0;
            Phone.Launch();
            // Three rows, not four, and three stored ids: friend 1005 takes neither posts nor
            // messages and is left out.
            Assert.True(Phone.RunUntil(() => Rows("lvFriends")?.Length == 3));
            Assert.Equal(new[] { "[bitmap 50x50] Анна Смирнова", "[bitmap 50x50] Павел Орлов", "[bitmap 50x50] Мария Кузнецова" }, Rows("lvFriends"));
            Assert.Equal(new long[] { 1002, 1003, 1004 }, DatabaseRepository.GetFriends().Select(f => f.Id).OrderBy(i => i));
            // Photos are cached by friend id once 1004's file appears. 1003 has no photo, so it
            // never gets a file.
            Assert.True(Phone.RunUntil(() => File.Exists(Path.Combine(Constants.ImageCacheDirectory, "1004.jpg"))));
            Assert.True(File.Exists(Path.Combine(Constants.ImageCacheDirectory, "1002.jpg")));
            Assert.False(File.Exists(Path.Combine(Constants.ImageCacheDirectory, "1003.jpg")));
            // Friend 1002 takes both posts and messages, so the app first asks where to send;
            // positive chooses the private message.
            Phone.PickRow("lvFriends", 0);
            Assert.Equal("Выберите куда вы хотите отправить композицию", Dialog());
            Phone.PressDialog("positive");
            Assert.Equal("Ваш комментарий к личному сообщению для Анна Смирнова", Dialog());
            Phone.PressDialog("positive", "Послушай");
            Assert.True(Shown("PlayerActivity"));
            Assert.True(PlayerScreen.Toast(toasts, "Сохранено"));
            Assert.Equal(new[] { "1001->1002:Послушай:audio-2001_301" }, Server.SentMessages);

            Share("Отправить другу");
            Assert.True(Phone.RunUntil(() => Rows("lvFriends")?.Length == 3));
            // Row 1 is 1003, which takes only wall posts, so the comment dialog comes straight
            // away with no choice.
            Phone.PickRow("lvFriends", 1);
            Assert.Equal("Ваш комментарий к сообщению на стене для Павел Орлов", Dialog());
            Phone.PressDialog("positive");
            Assert.True(Phone.RunUntil(() => Server.WallPosts.Count == 1));
            Assert.Equal("1001->1003::audio-2001_301", Server.WallPosts[0]);

            // Stored friends are listed without VK, whose answers now fail.
            Assert.True(Shown("PlayerActivity"));
            // From here VK rejects the token, so the three rows must come from stored friends, and
            // the message send ends in an error toast.
            Server.ClientAddressChanged();
            toasts = PlayerScreen.Toasts;
            Share("Отправить другу");
            Assert.True(Phone.RunUntil(() => Rows("lvFriends")?.Length == 3));
            // Row 2 is 1004, which takes only messages.
            Phone.PickRow("lvFriends", 2);
            Assert.Equal("Ваш комментарий к личному сообщению для Мария Кузнецова", Dialog());
            Phone.PressDialog("positive", "Привет");
            Assert.True(PlayerScreen.Toast(toasts, "Ошибка"));
            // After the failed send, sharing still opens the friend chooser, and rlBack returns to
            // the player.
            Share("Отправить другу");
            Assert.True(Shown("ChooseFriendActivity"));
            Phone.Tap("rlBack");
            Assert.True(Shown("PlayerActivity"));

            // User 1006 has no friends. Offline, the app reports no connection; online, it says
            // the account has no friends and stores none.
            PlayerScreen.ReachPlayer(1006);
            Phone.Online = false;
            Share("Отправить другу");
            Assert.True(Phone.RunUntil(() => Dialog() == "Нет интернет-соединения"));
            Phone.PressDialog("positive");
            Phone.Back();
            Phone.Online = true;
            Assert.True(Shown("PlayerActivity"));
            Share("Отправить другу");
            Assert.True(Phone.RunUntil(() => Dialog() == "В аккаунте нет друзей"));
            Assert.Empty(DatabaseRepository.GetFriends());
        }

        /// <summary>
        /// The last row of lv_result is the count line, so polling waits until it matches the
        /// expected wording, then returns the track rows without it.
        /// </summary>
        static string[] Search(string query, string count)
        {
            Phone.Type("search_view", query);
            Phone.Submit("search_view");
            string[] rows = null;
            Assert.True(Phone.RunUntil(() => (rows = Rows("lv_result"))?.LastOrDefault() == count));
            return rows.SkipLast(1).ToArray();
        }

        [Fact]
        public void J11_SearchCountsInRussianAndHandsThePickToThePlayer()
        {
            PlayerScreen.ReachPlayer();
            PlayerScreen.Menu(4);
            Assert.True(Shown("SearchActivity"));
            // An empty query shows no rows at all, not even a count line.
            Phone.Type("search_view", "");
            Phone.Submit("search_view");
            Phone.Run(300);
            Assert.Empty(Rows("lv_result"));
            // The count follows Russian plurals: 1 композиция, 3 композиции, and 0 or 5
            // композиций.
            Assert.Equal(new[] { "Северный Ветер - Маяк" }, Search("Маяк", "1 композиция"));
            Assert.Empty(Search("zzz", "0 композиций"));
            Assert.Equal(new[] { "Block 17 - Corner Store", "Block 17 - Night Shift", "Block 17 - Ghost Town" }, Search("Block 17", "3 композиции"));
            Phone.Online = false;
            // Offline search shows the zero count rather than an error.
            Assert.Empty(Search("Маяк", "0 композиций"));
            Phone.Online = true;
            Assert.Equal(5, Search("Лиза Март", "5 композиций").Length);
            // Picking row 2 of the five results hands that track to the player, which then plays
            // it with rewind enabled.
            Phone.PickRow("lv_result", 2);
            Assert.True(Shown("PlayerActivity"));
            Assert.True(PlayerScreen.Plays("Колыбельная"));
            Assert.Equal("", PlayerScreen.Saved("-2001_301"));
            Assert.True(PlayerScreen.Enabled("btnRewind"));
        }
    }
}
