/*
 * Exercises DatabaseRepository's per-user storage directly: account rows keyed by the user id from
 * a VK OAuth redirect, genre lists, saved tracks with likes, dislikes and colour rankings, and the
 * played history. Every call works on the current user set by the latest SetSettings, so each test
 * begins with one, and switching user hides the previous user's saved data.
 */
using System.Collections.Generic;
using System.Linq;
using GARRITIX.Core.Data;
using Xunit;

namespace GARRITIX.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Builds the redirect whose fragment SetSettings parses for the token and the user id.
        /// </summary>
        static string TokenUrl(string token, long userId)
        {
            return "https://oauth.vk.com/blank.html#access_token=" + token + "&expires_in=86400&user_id=" + userId;
        }

        [Fact]
        public void AccountIsOneRowPerUserAndSwitchesCurrentUser()
        {
            DatabaseRepository.SetSettings(TokenUrl("tokenA1", 9001));
            Assert.Equal(9001, DatabaseRepository.CurrentUserId);
            Assert.Equal("tokenA1", DatabaseRepository.GetAccessToken());
            DatabaseRepository.CurrentColorsSelection = 12345678;

            // The same user again updates its single row, and the latest token wins.
            DatabaseRepository.SetSettings(TokenUrl("tokenA1", 9001));
            DatabaseRepository.SetSettings(TokenUrl("tokenA2", 9001));
            Assert.Single(DatabaseRepository.GetAllSettings(), s => s.UserId == 9001);
            Assert.Equal("tokenA2", DatabaseRepository.GetAccessToken());

            // A new user becomes current and starts with colour selection 0, while 9001's row
            // stays.
            DatabaseRepository.SetSettings(TokenUrl("tokenB", 9002));
            Assert.Equal(9002, DatabaseRepository.CurrentUserId);
            Assert.Equal(0, DatabaseRepository.CurrentColorsSelection);
            Assert.Single(DatabaseRepository.GetAllSettings(), s => s.UserId == 9002);
            Assert.Single(DatabaseRepository.GetAllSettings(), s => s.UserId == 9001);
        }

        [Fact]
        public void GenresAreStoredAsCommaSeparatedText()
        {
            DatabaseRepository.SetSettings(TokenUrl("tokenG", 9003));
            // A user with no genres yet reads null, not an empty list.
            Assert.Null(DatabaseRepository.GetGenresList());

            // The list is kept as the text "3,7,12" and parsed back in the same order.
            DatabaseRepository.SetGenres(new List<int> { 3, 7, 12 });
            Assert.Equal("3,7,12", DatabaseRepository.GetSettings().Genres);
            Assert.Equal(new List<int> { 3, 7, 12 }, DatabaseRepository.GetGenresList());
        }

        [Fact]
        public void SavedAudioKeepsOrderAndExcludesDislikes()
        {
            DatabaseRepository.ClearSavedAudioData();
            DatabaseRepository.SetSettings(TokenUrl("tokenS", 9004));
            DatabaseRepository.CurrentColorsSelection = 12345678;
            // The repeated 1_1 is not added again, so four rows are saved.
            foreach (var id in new[] { "1_1", "1_2", "1_3", "1_4", "1_1" })
                DatabaseRepository.AddNewAudio(id);
            Assert.Equal(4, DatabaseRepository.GetSavedAudiosData().Count);

            DatabaseRepository.SetRewinded("1_1");
            DatabaseRepository.SetLike("1_3");
            DatabaseRepository.SetLike("1_4");
            DatabaseRepository.SetDislike("1_4");
            Assert.False(DatabaseRepository.HaveLike("1_4"));
            Assert.True(DatabaseRepository.HaveDislike("1_4"));
            // Newest first, and the disliked 1_4 is left out. Setting a dislike also clears that
            // track's like, while the rewound 1_1 stays.
            Assert.Equal(new List<string> { "1_3", "1_2", "1_1" }, DatabaseRepository.GetAudiosWithColorSelection());
            Assert.Equal(new List<string> { "1_4" }, DatabaseRepository.GetAudiosWithDislike());

            // Same first four colours, then only the same first two.
            DatabaseRepository.CurrentColorsSelection = 12349999;
            DatabaseRepository.AddNewAudio("2_1");
            DatabaseRepository.AddNewAudio("1_2");
            DatabaseRepository.AddNewAudio("1_3");
            DatabaseRepository.SetDislike("1_3");
            DatabaseRepository.CurrentColorsSelection = 12990000;
            DatabaseRepository.AddNewAudio("3_1");
            DatabaseRepository.CurrentColorsSelection = 12345678;

            // Against 12345678, a first-four match means 1234. 2_1 joins from 12349999, and 1_2
            // and 1_3, saved under both selections, still appear once each.
            var four = DatabaseRepository.GetAudiosWithFirstFourColors();
            Assert.Equal(four.Distinct().Count(), four.Count);
            Assert.Equal(new[] { "1_1", "1_2", "1_3", "2_1" }, four.OrderBy(x => x));
            // A first-two match means 12, which takes in 3_1 from 12990000 but still leaves out
            // the disliked 1_4.
            var two = DatabaseRepository.GetAudiosWithFirstTwoColors();
            Assert.Contains("3_1", two);
            Assert.DoesNotContain("1_4", two);

            DatabaseRepository.SetSettings(TokenUrl("tokenS2", 9005));
            // A user with no saved tracks reads null.
            Assert.Null(DatabaseRepository.GetSavedAudiosData());
        }

        [Fact]
        public void PlayedHistoryKeepsOrderAndInsertsInPlace()
        {
            DatabaseRepository.ClearPlayedAudiosTable();
            Assert.Null(DatabaseRepository.GetPlayedAudios());
            DatabaseRepository.AddPlayedAudio("5_1");
            DatabaseRepository.AddPlayedAudio("5_2");
            // The place is a 0-based index. 5_3 at 1 goes between 5_1 and 5_2, and 3 equals the
            // count at that point, so 5_4 is appended.
            DatabaseRepository.AddPlayedAudioToPlace("5_3", 1);
            DatabaseRepository.AddPlayedAudioToPlace("5_4", 3);
            Assert.Equal(new List<string> { "5_1", "5_3", "5_2", "5_4" }, DatabaseRepository.GetPlayedAudios());
            Assert.True(DatabaseRepository.WasPlayThisTime("5_3"));
            Assert.False(DatabaseRepository.WasPlayThisTime("5_9"));
        }
    }
}
