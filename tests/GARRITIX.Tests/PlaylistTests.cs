/*
 * Exercises Playlist directly, without the phone. SignIn clears saved and played tracks, signs in
 * through WebClientTests and sets the genres. NewPlaylist builds the list with SetNewPlaylist, and
 * Next steps with NextAudio and returns the track's id. DatabaseRepository records each track
 * reached, in play order, which the tests compare. After the client address changes, calls throw
 * AccessViolationException until a fresh sign-in, and then the playlist carries on from where it
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARRITIX.Core;
using GARRITIX.Core.Data;
using Xunit;

namespace GARRITIX.Tests
{
    /// <summary>
    /// The Playlist as BackgroundPlayerService drives it, against the VK stand-in (vkdata.json).
    /// </summary>
    public class PlaylistTests
    {
        static void SignIn(long userId, params int[] genres)
        {
            // Both tables are cleared so that rows from earlier tests cannot change which tracks
            // come first.
            DatabaseRepository.ClearSavedAudioData();
            DatabaseRepository.ClearPlayedAudiosTable();
            WebClientTests.SignIn(userId);
            DatabaseRepository.SetGenres(new List<int>(genres));
        }

        static async Task<Playlist> NewPlaylist()
        {
            var playlist = new Playlist();
            // A new playlist has no current track until NextAudio is called.
            Assert.Null(playlist.CurrentAudio);
            Assert.False((await playlist.SetNewPlaylist()).HaveError());
            return playlist;
        }

        static async Task<string> Next(Playlist playlist)
        {
            var answer = await playlist.NextAudio();
            Assert.False(answer.HaveError());
            // NextAudio's content must be the very object now held as CurrentAudio.
            Assert.Same(answer.Content, playlist.CurrentAudio);
            return Id(answer.Content);
        }

        static string Id(GARRITIX.Core.Models.Audio audio)
        {
            // For example, owner -2001 and audio 301 give "-2001_301".
            return audio.OwnerId + "_" + audio.AudioId;
        }

        [Fact]
        public async Task FreshUserGetsPopularTracksOfItsGenresSkippingUnavailableOnes()
        {
            SignIn(1006, 1);
            var playlist = await NewPlaylist();
            // -2001_339 is the most popular Rock track, but no longer available.
            Assert.Equal("-2001_301", await Next(playlist));
            Assert.Equal("-2001_305", await Next(playlist));
            Assert.Equal(new List<string> { "-2001_301", "-2001_305" }, DatabaseRepository.GetPlayedAudios());
        }

        [Fact]
        public async Task SavedTracksOfTheRankingComeFirstAndDislikedNever()
        {
            SignIn(1001, 7);
            DatabaseRepository.CurrentColorsSelection = 12345678;
            DatabaseRepository.AddNewAudio("-2002_313");
            DatabaseRepository.AddNewAudio("-2002_314");
            DatabaseRepository.SetLike("-2002_314");
            DatabaseRepository.AddNewAudio("-2001_331");
            DatabaseRepository.SetDislike("-2001_331");

            var playlist = await NewPlaylist();
            // Under this ranking 314 is liked, 313 is saved plain and 331 is disliked. The liked
            // track plays first, then the plain one, then the genre's own tracks with 331 left
            // out, so 332 follows.
            Assert.Equal("-2002_314", await Next(playlist));
            Assert.Equal("-2002_313", await Next(playlist));
            Assert.Equal("-2001_332", await Next(playlist));
        }

        [Fact]
        public async Task NextAndPreviousWalkTheHistoryAndAddedTrackPlaysNext()
        {
            SignIn(1006, 7);
            var playlist = await NewPlaylist();
            Assert.False(playlist.HavePrevious());
            var first = await Next(playlist);
            var second = await Next(playlist);
            Assert.True(playlist.HavePrevious());
            // PreviousAudio steps back one track, and nothing lies before the first. Next then
            // returns to the second track instead of fetching a new one.
            Assert.Equal(first, Id((await playlist.PreviousAudio()).Content));
            Assert.False(playlist.HavePrevious());
            Assert.Equal(second, await Next(playlist));

            playlist.AddToPlaylist("-2001_361");
            // An added track plays next, ahead of the rest of the list.
            Assert.Equal("-2001_361", await Next(playlist));
            Assert.Equal(new List<string> { first, second, "-2001_361" }, DatabaseRepository.GetPlayedAudios());

            // A new playlist (a refresh) can still step back into what played before.
            playlist = await NewPlaylist();
            var third = await Next(playlist);
            Assert.DoesNotContain(third, new[] { first, second, "-2001_361" });
            // Previous from the new list's first track reaches the last track of the old list.
            Assert.Equal("-2001_361", Id((await playlist.PreviousAudio()).Content));
        }

        [Fact]
        public async Task NoTrackIsLostWhileTheTokenIsRenewed()
        {
            SignIn(1006, 7);
            var playlist = await NewPlaylist();
            Assert.Equal("-2001_331", await Next(playlist));
            TestEnvironment.Server.ClientAddressChanged();
            // The failed call does not advance the list, so after signing in again the next track
            // is still the one after 331.
            await Assert.ThrowsAsync<AccessViolationException>(() => playlist.NextAudio());
            WebClientTests.SignIn(1006);
            Assert.Equal("-2001_332", await Next(playlist));

            TestEnvironment.Server.ClientAddressChanged();
            await Assert.ThrowsAsync<AccessViolationException>(() => playlist.PreviousAudio());
            WebClientTests.SignIn(1006);
            // PreviousAudio fails the same way, then returns 331 after the new sign-in.
            Assert.Equal("-2001_331", Id((await playlist.PreviousAudio()).Content));
        }

        [Fact]
        public async Task VkErrorReachesTheAnswer()
        {
            SignIn(1006, 1);
            TestEnvironment.Server.ClientAddressChanged();
            var answer = await new Playlist().SetNewPlaylist();
            // SetNewPlaylist puts the server's error text into the answer instead of throwing it.
            Assert.Contains("access_token was given to another ip address", answer.GetErrorMessage());
        }
    }
}
