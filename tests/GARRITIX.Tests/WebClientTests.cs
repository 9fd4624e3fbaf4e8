/*
 * Calls WebClient's VK and Last.fm requests against VkStandInServer and checks each answer through
 * Content, HaveError and GetErrorMessage. SignIn resets the server and stores an account from an
 * OAuth redirect, issuing a working token unless the test passes its own. Some calls answer null
 * instead of an answer object when there is nothing to page or find, and GetAudioById throws on an
 * authorization failure instead of answering with an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARRITIX.Core.Client;
using GARRITIX.Core.Data;
using VkServer;
using Xunit;

namespace GARRITIX.Tests
{
    /// <summary>
    /// WebClient against the VK/Last.fm stand-in (vkdata.json): user 1001 is signed in; its friends
    /// 1002 (posts and messages), 1003 (posts only, no photo), 1004 (messages only), 1005 (neither).
    /// </summary>
    public class WebClientTests
    {
        static VkStandInServer Server => TestEnvironment.Server;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own client.
        /// </summary>
        readonly WebClient client = new WebClient();

        /// <summary>
        /// Also used by StartJobsTests to plant an account with a chosen token before launch.
        /// </summary>
        internal static void SignIn(long userId, string token = null)
        {
            Server.Reset();
            DatabaseRepository.SetSettings(Server.OAuthUrl + "blank.html#access_token=" + (token ?? Server.IssueToken(userId)) + "&expires_in=86400&user_id=" + userId);
        }

        [Fact]
        public async Task UserPhotoUrlIsThePictureOrVksCamera()
        {
            // Photo lookup succeeds even with an invalid token. 1003 has no photo, so it answers
            // WITHOUT_PHOTO, and the unknown user 99 is an error.
            SignIn(1001, "not-a-token");
            var photo = await client.GetUserPhotoUrl(1001);
            Assert.StartsWith(Server.ApiUrl.Replace("api.vk.com/method/", ""), photo.Content);
            Assert.Equal(Constants.WITHOUT_PHOTO, (await client.GetUserPhotoUrl(1003)).Content);
            Assert.True((await client.GetUserPhotoUrl(99)).HaveError());
        }

        [Fact]
        public async Task ImagesAreFetchedAndCached()
        {
            SignIn(1001);
            var url = (await client.GetUserPhotoUrl(1001)).Content;
            var bytes = await client.GetImageBytes(url);
            // The first four bytes are the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Content.Take(4));
            Directory.CreateDirectory(Constants.ImageCacheDirectory);
            // The cache directory must exist first. The file is named after the id with .jpg,
            // whatever the source format, and a missing image answers an error.
            Assert.True((await client.DownloadAndSaveImage(url, "1001")).Content);
            Assert.Equal(bytes.Content, File.ReadAllBytes(Path.Combine(Constants.ImageCacheDirectory, "1001.jpg")));
            Assert.True((await client.DownloadAndSaveImage(Server.OAuthUrl + "missing.png", "x")).HaveError());
        }

        [Fact]
        public async Task CountAndUserAudioAreTheLibrary()
        {
            SignIn(1001);
            // The count, 6, matches the size of 1001's library.
            Assert.Equal(6, (await client.GetCountTask(1001)).Content);
            Assert.Equal(Server.Library(1001), (await client.GetUserAudio(1001)).Content);
            Assert.Empty((await client.GetUserAudio(1006)).Content);
        }

        [Fact]
        public async Task VkErrorsBecomeErrorAnswersWithVksMessage()
        {
            SignIn(1001, "not-a-token");
            var count = await client.GetCountTask(1001);
            // An invalid token yields VK's own authorization message word for word.
            Assert.Equal("User authorization failed: invalid access_token.", count.GetErrorMessage());

            SignIn(1001);
            // After this the issued token is refused for coming from another address, and each
            // request reports that.
            Server.ClientAddressChanged();
            var popular = await client.GetPopular(1, 5, 0);
            Assert.Contains("access_token was given to another ip address", popular.GetErrorMessage());
            Assert.Contains("access_token was given", (await client.GetFriends(1001)).GetErrorMessage());
        }

        [Fact]
        public async Task AuthErrorFromGetByIdThrowsAccessViolation()
        {
            SignIn(1001);
            Server.ClientAddressChanged();
            // Unlike the other calls, GetAudioById throws AccessViolationException on this error.
            await Assert.ThrowsAsync<AccessViolationException>(() => client.GetAudioById("-2002_321"));
        }

        [Fact]
        public async Task TooManyRequestsAreWaitedOutAndRetried()
        {
            SignIn(1001);
            // With one request per second allowed, three quick calls can only all succeed if the
            // client waits out VK's too-many-requests error and retries.
            Server.RequestsPerSecondLimit = 1;
            for (int i = 0; i < 3; i++)
                Assert.Equal("Район", (await client.GetAudioById("-2002_321")).Content.Title);
            for (int i = 0; i < 3; i++)
                Assert.Equal(3, (await client.GetPopular(7, 3, 0)).Content.Count);
        }

        [Fact]
        public async Task SearchFindsByArtistOrTitleMostPopularFirst()
        {
            SignIn(1001);
            // Artist search returns all five of the artist's tracks, most popular first.
            var byArtist = await client.SearchAudio("лиза", true, 2);
            Assert.Equal(new[] { "Апрель", "Стеклянный город", "Колыбельная", "Не спеши", "Первый снег" }, byArtist.Content.Select(a => a.Title));
            Assert.All(byArtist.Content, a => Assert.Equal("Лиза Март", a.Artist));

            // The fourth argument limits the results to one; without it both matches come back.
            // The same query by artist finds nothing and answers null, not an empty list.
            var byTitle = await client.SearchAudio("night", false, 2, 1);
            Assert.Equal("Midnight Drive", byTitle.Content.Single().Title);
            Assert.Equal(2, (await client.SearchAudio("night", false, 2)).Content.Count);
            Assert.Null(await client.SearchAudio("night", true, 2));
        }

        [Fact]
        public async Task PopularIsByGenreMostPopularFirstAndPages()
        {
            SignIn(1001);
            // Pages of three at offsets 0 and 3 continue one order, and an offset past the end
            // answers null.
            Assert.Equal(new[] { "-2001_339", "-2001_301", "-2001_305" }, (await client.GetPopular(1, 3, 0)).Content);
            Assert.Equal(new[] { "-2001_302", "-2001_306", "-2001_303" }, (await client.GetPopular(1, 3, 3)).Content);
            Assert.Null(await client.GetPopular(1, 20, 20));
        }

        [Fact]
        public async Task RecommendationsAreOutsideTheLibraryFromItsGenresAndPageSteadily()
        {
            SignIn(1001);
            // Twelve tracks outside 1001's library. Offset 5 returns the same list without its
            // first five, so the order stays steady between calls. Offset 12, exactly the count,
            // answers null.
            var all = (await client.GetRecommendations(1001, 0)).Content;
            var expected = new[] { "-2001_302", "-2001_303", "-2001_304", "-2001_339", "-2001_307", "-2001_308",
                "-2002_313", "-2002_314", "-2002_316", "-2002_317", "-2002_319", "-2002_372" };
            Assert.Equal(expected.OrderBy(x => x), all.OrderBy(x => x));
            Assert.Equal(all.Skip(5), (await client.GetRecommendations(1001, 5)).Content);
            Assert.Null(await client.GetRecommendations(1001, 12));
        }

        [Fact]
        public async Task GetByIdReadsTheTrackAndNothingForUnavailableOnes()
        {
            SignIn(1001);
            var audio = (await client.GetAudioById("-2002_321")).Content;
            Assert.Equal((-2002L, 321L, "MC Кварц", "Район", 19, 3), (audio.OwnerId, audio.AudioId, audio.Artist, audio.Title, audio.Duration, audio.GenreId));
            Assert.EndsWith("/media/-2002_321.wav", audio.Url);
            // An unavailable track answers null content without an error, and 1_1 is not an error
            // either.
            Assert.Null((await client.GetAudioById("-2001_339")).Content);
            Assert.False((await client.GetAudioById("1_1")).HaveError());
        }

        [Fact]
        public async Task AddedTrackJoinsTheLibrary()
        {
            SignIn(1001);
            // The answer is the new audio id under 1001, which reads back as the same track.
            // Adding an unknown track fails.
            var added = await client.AddAudioToUser(321, -2002);
            Assert.Contains("1001_" + added.Content, Server.Library(1001));
            Assert.Equal("Район", (await client.GetAudioById("1001_" + added.Content)).Content.Title);
            Assert.True((await client.AddAudioToUser(1, 1)).HaveError());
        }

        [Fact]
        public async Task FriendsCarryTheirFlags()
        {
            SignIn(1001);
            var friends = (await client.GetFriends(1001)).Content;
            // Each tuple is (Id, CanPost, CanWriteMessage), in the server's order.
            Assert.Equal(new[] { (1002L, true, true), (1003L, true, false), (1004L, false, true), (1005L, false, false) },
                friends.Select(f => (f.Id, f.CanPost, f.CanWriteMessage)));
            Assert.Equal(Constants.WITHOUT_PHOTO, friends[1].PhotoUrl);
            Assert.Equal("Анна", friends[0].FirstName);
            SignIn(1006);
            Assert.Empty((await client.GetFriends(1006)).Content);
        }

        [Fact]
        public async Task MessagesGoOnlyToFriendsWhoTakeThem()
        {
            SignIn(1001);
            // Message ids are positive. 1003 refuses messages through privacy settings, so the log
            // holds only the two that were sent.
            Assert.True((await client.SendAudioWithMessageToUser(1002, -2002, 321, "Послушай")).Content > 0);
            Assert.True((await client.SendAudioToUser(1004, -2001, 301)).Content > 0);
            var refused = await client.SendAudioToUser(1003, -2001, 301);
            Assert.Contains("privacy settings", refused.GetErrorMessage());
            Assert.Equal(new[] { "1001->1002:Послушай:audio-2002_321", "1001->1004::audio-2001_301" }, Server.SentMessages);
        }

        [Fact]
        public async Task WallPostAnswersThePostId()
        {
            SignIn(1001);
            // Post ids count up from 1 after the reset. The overload without a message posts an
            // empty comment, and 1004 refuses wall posts.
            Assert.Equal(1, (await client.PostOnUserWall(1001, -2002, 321, "мой выбор", 0)).Content);
            Assert.Equal(2, (await client.PostOnUserWall(1003, -2001, 301, 0)).Content);
            Assert.Equal("Access to adding post denied", (await client.PostOnUserWall(1004, -2001, 301, 0)).GetErrorMessage());
            Assert.Equal(new[] { "1001->1001:мой выбор:audio-2002_321", "1001->1003::audio-2001_301" }, Server.WallPosts);
        }

        [Fact]
        public async Task LastFmInfoWithReplacedHashAndErrorDetection()
        {
            SignIn(1001);
            var info = (await client.LastFMGetInfo("Iron Thaw")).Content;
            Assert.Equal(4, info.BandMembers.GroupMembers.Count);
            Assert.Equal(("Tampere, Finland", "2003"), (info.ArtistBio.PlaceFormed, info.ArtistBio.YearFormed));
            Assert.EndsWith("Read more about Iron Thaw on Last.fm</a>.", info.ArtistBio.Summary);
            Assert.EndsWith(".png", info.Images.Last().Url);
            Assert.Equal("http://userserve-ak.last.fm/serve/34/101701043.png", (await client.LastFMGetInfo("Лиза Март")).Content.Images[0].Url);
            // A # in the artist name is replaced before the request, so the answer names the
            // artist without it. An unknown artist answers an error.
            Assert.Equal("Hash Tag Trio", (await client.LastFMGetInfo("Hash#Tag Trio")).Content.Name);
            var unknown = await client.LastFMGetInfo("Block 17");
            Assert.Contains("could not be found", unknown.GetErrorMessage());
        }

        [Fact]
        public async Task SomeVideoIsThePlayerAddress()
        {
            SignIn(1001);
            var player = await client.GetSomeVideo();
            // The answer is the video_ext player address for a video of the signed-in user. User
            // 1003 has none, so it answers null.
            Assert.StartsWith(Server.ApiUrl.Replace("api.vk.com/method/", "vk.com/video_ext.php?oid=1001&id=456239017&"), player);
            SignIn(1003);
            Assert.Null(await client.GetSomeVideo());
        }
    }
}
