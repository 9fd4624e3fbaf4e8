/*
 * Wraps VK API methods and a Last.fm artist lookup over one shared HttpClient. Each call builds
 * its query by string concatenation, usually adding the access token from DatabaseRepository,
 * awaits a GET, and turns the text into an Answer<T> that carries either content or an exception
 * instead of throwing. VK errors are found by searching the raw text for the error marker and are
 * decoded by ParseError. Audio lists go through ParseToAudio, and the list-style audio calls pass
 * through GetAudiosIdentifiers, which reduces each track to an owner_audio key that GetAudioById
 * accepts. Dispose cancels pending requests and releases the client, so it belongs after the last
 * request.
 */
using Newtonsoft.Json;
using GARRITIX.Core.Data;
using GARRITIX.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace GARRITIX.Core.Client
{
    public class WebClient
    {
        /// <summary>
        /// Both base URLs can be overridden by environment variables, which are read once when the
        /// type is first used. Method names or a leading "?" are appended straight onto them, so an
        /// override needs the same trailing form.
        /// </summary>
        private static readonly string SERVER_URL = Environment.GetEnvironmentVariable("VK_API_URL") ?? @"https://api.vk.com/method/";
        private static readonly string LASTFM_SERVER_URL = Environment.GetEnvironmentVariable("LASTFM_API_URL") ?? @"http://ws.audioscrobbler.com/2.0/";
        /// <summary>
        /// Any VK response whose raw text contains this marker is treated as an error and handed to
        /// ParseError. No other check of the response shape is made first.
        /// </summary>
        private static readonly string ERROR = "error_code";
        /// <summary>
        /// MAX_COUNT caps the track count that GetUserAudio requests. MIN_COUNT is the default
        /// count for SearchAudio and the fixed count for GetRecommendations.
        /// </summary>
        private static readonly int MAX_COUNT = 200;
        private static readonly int MIN_COUNT = 80;

        /// <summary>
        /// One HttpClient serves every request of this instance. It is created in the constructor
        /// and released only in Dispose.
        /// </summary>
        private HttpClient client;
        public WebClient()
        {
            client = new HttpClient();
            // The 10-second timeout applies to every request. A timed-out request throws inside
            // the methods' try blocks, so it comes back as an error Answer, or as null in
            // GetSomeVideo.
            client.Timeout = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Cancels in-flight requests before releasing the client. Exceptions here are written to
        /// the console instead of propagating. Later requests on this instance fail and are
        /// returned through each method's general catch.
        /// </summary>
        public void Dispose()
        {
            try
            {
                client.CancelPendingRequests();
                client.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
            }
        }

        private async Task<string> LastFMSearchArtist(string artist)
        {
            var query = LASTFM_SERVER_URL + "?method=artist.search&artist=" + artist + "&api_key=YOUR_LASTFM_API_KEY&format=json";

            return "";
        }

        /// <summary>
        /// Asks VK for the current user's first video only (count 1, offset 0) and returns its
        /// player URL. Every failure, including a timeout or an unexpected response shape, gives
        /// null instead of an Answer.
        /// </summary>
        public async Task<string> GetSomeVideo()
        {
            var query = SERVER_URL + "video.get?owner_id=" + DatabaseRepository.CurrentUserId + "&count=1" + "&offset=0" + "&version=5.29" + "&access_token=" + DatabaseRepository.GetAccessToken();

            try
            {
                var response = await client.GetStringAsync(query);

                // Reads the first "player" value out of the raw text without parsing JSON. The
                // extra 10 characters skip the 9-character key plus its opening quote. The value
                // runs to the next quote, and backslash escapes are then stripped from the URL. A
                // response without the key (no videos, or an error) gives null.
                int index = response.IndexOf("\"player\":");
                if (index < 0)
                {
                    return null;
                }
                response = response.Remove(0, index + 10);
                index = response.IndexOf("\"");
                // If no closing quote follows, IndexOf gives -1 and Substring throws. The general
                // catch below then turns that into null.
                var playerUrl = response.Substring(0, index);
                playerUrl = playerUrl.Replace("\\", "");

                return playerUrl;
            }
            catch (JsonException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the raw bytes at url. Any failure, including a malformed URL or a network
        /// error, is returned inside the Answer instead of thrown.
        /// </summary>
        public async Task<Answer<byte[]>> GetImageBytes(string url)
        {
            try
            {
                var response = await client.GetByteArrayAsync(url);

                return new Answer<byte[]>(response);
            }
            catch (Exception ex)
            {
                return new Answer<byte[]>(ex);
            }
        }

        /// <summary>
        /// Writes the downloaded bytes to Constants.ImageCacheDirectory as name plus ".jpg",
        /// replacing any existing file of that name. If the directory does not exist, the write
        /// throws and the result is an error Answer holding that exception.
        /// </summary>
        public async Task<Answer<bool>> DownloadAndSaveImage(string url, string name)
        {
            try
            {
                var bytes = await client.GetByteArrayAsync(url);

                var filePath = Path.Combine(Constants.ImageCacheDirectory, name + ".jpg");

                File.WriteAllBytes(filePath, bytes);

                return new Answer<bool>(true);
            }
            catch (Exception ex)
            {
                return new Answer<bool>(ex);
            }
        }

        /// <summary>
        /// artist must not be null, because Contains runs before the try block and would throw
        /// straight to the caller. Each '#' becomes a space before escaping; for example "C#" is
        /// sent as "C " escaped to "C%20". The lang=ru parameter asks Last.fm for Russian-language
        /// text.
        /// </summary>
        public async Task<Answer<ArtistInfo>> LastFMGetInfo(string artist)
        {
            if (artist.Contains("#"))
            {
                artist = artist.Replace('#', ' ');
            }

            ArtistInfo artistInfo = null;
            var query = LASTFM_SERVER_URL + "?method=artist.getinfo&artist=" + Uri.EscapeDataString(artist) + "&lang=ru&api_key=YOUR_LASTFM_API_KEY&format=json";

            try
            {
                var response = await client.GetStringAsync(query);

                // Last.fm errors come back as a normal response with error and message fields, so
                // they are detected by text search for the two keys; the same words in a biography
                // are quoted inside its text and do not match.
                if (response.Contains("\"error\":") && response.Contains("\"message\":"))
                {
                    return new Answer<ArtistInfo>(new Exception(response));
                }

                // Only the "artist" member is re-serialized and handed to Newtonsoft.
                // MissingMemberHandling.Ignore lets JSON fields that have no matching ArtistInfo
                // property pass without failing.
                var json = System.Json.JsonValue.Parse(response);

                var responseString = json["artist"].ToString();

                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;

                artistInfo = JsonConvert.DeserializeObject<ArtistInfo>(responseString, jsonSerializerSettings);

                return new Answer<ArtistInfo>(artistInfo);
            }
            catch (JsonException e)
            {
                // artistInfo is non-null here only if deserialization had already returned. In
                // that case the parsed object is still returned as a success, otherwise the JSON
                // error is wrapped.
                if (artistInfo != null)
                {
                    return new Answer<ArtistInfo>(artistInfo);
                }
                else
                {
                    return new Answer<ArtistInfo>(new Exception(e.Message, e));
                }
            }
            catch (Exception e)
            {
                return new Answer<ArtistInfo>(e);
            }
        }

        /// <summary>
        /// Returns the number of audio tracks owned by ownerId. A VK error becomes an error Answer
        /// carrying the VK message.
        /// </summary>
        public async Task<Answer<int>> GetCountTask(long ownerId)
        {
            try
            {
                string query = SERVER_URL + "audio.getCount?owner_id=" + ownerId + "&version=5.27&access_token=" + DatabaseRepository.GetAccessToken();

                var response = await client.GetStringAsync(query);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<int>(new Exception(error.ErrorMsg));
                }

                // Reads the number by text instead of JSON. For {"response":42}, dropping the last
                // character leaves {"response":42, and taking everything after the first ':' gives
                // "42". The colon index is taken from the untrimmed string, but the prefix is
                // identical, so it stays valid. A non-numeric value throws FormatException, which
                // becomes an error Answer.
                int count = Int32.Parse(response.Remove(response.Length - 1).Substring(response.IndexOf(':') + 1));

                return new Answer<int>(count);
            }
            catch (JsonException e)
            {
                return new Answer<int>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<int>(e);
            }
        }

        /// <summary>
        /// Looks up one user with the photo_50 field and returns that user's photo URL.
        /// </summary>
        public async Task<Answer<string>> GetUserPhotoUrl(long userId)
        {
            var query = SERVER_URL + "users.get?" + "user_ids=" + userId + "&fields=photo_50" + "&version=5.27";

            try
            {
                var response = await client.GetStringAsync(query);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<string>(new Exception(error.ErrorMsg));
                }

                var json = System.Json.JsonValue.Parse(response);

                var responseString = json["response"].ToString();

                var users = JsonConvert.DeserializeObject<List<UserInfo>>(responseString);

                // An empty user list makes ElementAt throw. The general catch returns that as an
                // error Answer.
                return new Answer<string>(users.ElementAt(0).PhotoUrl);
            }
            catch (JsonException e)
            {
                return new Answer<string>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<string>(e);
            }
        }

        /// <summary>
        /// Makes two requests: first the track count, then audio.get for that many tracks. For
        /// example, 350 tracks are requested as count=200 because of MAX_COUNT. A count of 0
        /// returns an empty list without a second request, and a count error is passed through
        /// unchanged.
        /// </summary>
        public async Task<Answer<List<string>>> GetUserAudio(long userId)
        {
            var countResponse = await GetCountTask(userId);

            if (countResponse.HaveError())
            {
                return new Answer<List<string>>(countResponse.Error);
            }
            else if (countResponse.Content == 0)
            {
                return new Answer<List<string>>(new List<string>());
            }
            else
            {
                if (countResponse.Content > MAX_COUNT)
                {
                    countResponse.Content = MAX_COUNT;
                }
            }

            string query = SERVER_URL + "audio.get?owner_id=" + userId + "&count=" + countResponse.Content + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetAudiosIdentifiers(query);

            // GetAudiosIdentifiers returns null instead of an Answer when the list comes back
            // empty, so this method can also return null.
            return response;
        }

        /// <summary>
        /// Uses MIN_COUNT (80) as the number of results.
        /// </summary>
        public async Task<Answer<List<Audio>>> SearchAudio(string searchParam, bool performerOnly, int sort)
        {
            return await SearchAudio(searchParam, performerOnly, sort, MIN_COUNT);
        }

        /// <summary>
        /// performerOnly is sent as 0 or 1, sort is passed through as its integer value, and a null
        /// searchParam is sent as an empty query. Own-library search and autocomplete are switched
        /// off.
        /// </summary>
        public async Task<Answer<List<Audio>>> SearchAudio(string searchParam, bool performerOnly, int sort, int count)
        {
            int onlyPerformer = 0;
            if (performerOnly)
            {
                onlyPerformer = 1;
            }
            string query = SERVER_URL + "audio.search?q=" + Uri.EscapeDataString(searchParam ?? "") + "&auto_complete=0" + "&lyrics=0" + "&performer_only=" + onlyPerformer + "&sort=" + sort + "&search_own=0" + "&count=" + count + "&access_token=" + DatabaseRepository.GetAccessToken();
            try
            {
                var response = await client.GetStringAsync(query);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<List<Audio>>(new Exception(error.ErrorMsg));
                }
                else
                {
                    var answer = ParseToAudio(response);

                    if (answer.HaveError())
                    {
                        return answer;
                    }

                    if (answer.Content == null || answer.Content.Count == 0)
                    {
                        // An empty or missing result gives null, not an Answer. Callers must check
                        // for null as well as HaveError.
                        return null;
                    }

                    return answer;
                }
            }
            catch (JsonException e)
            {
                return new Answer<List<Audio>>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<List<Audio>>(e);
            }
        }

        /// <summary>
        /// Requests one page of 80 shuffled recommendations; offset moves through the pages. The
        /// tracks come back as owner_audio keys from GetAudiosIdentifiers, or null when there are
        /// none.
        /// </summary>
        public async Task<Answer<List<String>>> GetRecommendations(long userId, int offset)
        {
            string query = SERVER_URL + "audio.getRecommendations?user_id=" + userId + "&offset=" + offset + "&count=" + MIN_COUNT + "&shuffle=1&version=5.27&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetAudiosIdentifiers(query);

            return response;
        }

        /// <summary>
        /// genre is sent as the numeric genre_id, and count and offset page through the results.
        /// The results are reduced to owner_audio keys like the other list calls.
        /// </summary>
        public async Task<Answer<List<string>>> GetPopular(int genre, int count, int offset)
        {
            string query = SERVER_URL + "audio.getPopular?genre_id=" + genre + "&count=" + count + "&offset=" + offset + "&version=5.27&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetAudiosIdentifiers(query);

            return response;
        }

        /// <summary>
        /// identifier goes into the query unescaped and is expected in the owner_audio form that
        /// GetAudiosIdentifiers produces. The response is parsed as JSON before the error check, so
        /// text that is not JSON fails into the catch blocks below.
        /// </summary>
        public async Task<Answer<Audio>> GetAudioById(string identifier)
        {
            try
            {
                var query = SERVER_URL + "audio.getById?" + "audios=" + identifier + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

                var response = await client.GetStringAsync(query);

                System.Json.JsonValue json = System.Json.JsonValue.Parse(response);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);

                    // An authorization failure is raised as an AccessViolationException instead of
                    // an error Answer. The dedicated catch below lets it escape to the caller.
                    if (error.ErrorCode == VkErrors.USER_AUTHORIZATION_FAILED)
                    {
                        throw new AccessViolationException("ip was changed");
                    }
                    else if (error.ErrorCode == VkErrors.TOO_MANY_REQUESTS_PER_SECOND)
                    {
                        // On the too-many-requests code the call waits 500 ms and calls itself
                        // again. This repeats with no limit for as long as VK keeps returning that
                        // code.
                        await Task.Delay(500);

                        return await GetAudioById(identifier);
                    }
                    else
                    {
                        return new Answer<Audio>(new Exception(error.ErrorMsg));
                    }
                }
                else
                {
                    var answer = ParseToAudio(response);

                    if (answer.HaveError())
                    {
                        return new Answer<Audio>(answer.Error);
                    }

                    if (answer.Content == null || answer.Content.Count == 0)
                    {
                        // An empty result yields a parameterless Answer, separate from both the
                        // error case and the found case.
                        return new Answer<Audio>();
                    }

                    return new Answer<Audio>(answer.Content.ElementAt(0));
                }
            }
            catch (JsonException e)
            {
                return new Answer<Audio>(new Exception(e.Message, e));
            }
            catch (AccessViolationException av)
            {
                // Rethrown so that it is not swallowed by the general catch that follows.
                throw av;
            }
            catch (Exception e)
            {
                return new Answer<Audio>(e);
            }
        }

        /// <summary>
        /// Takes a complete request URL from the callers above and reduces each returned track to
        /// an "ownerId_audioId" key; owner 123 and audio 456 give "123_456". Like GetAudioById, it
        /// retries on the too-many-requests code, here after 1000 ms and with no limit.
        /// </summary>
        public async Task<Answer<List<String>>> GetAudiosIdentifiers(string url)
        {
            Error error;

            try
            {
                var response = await client.GetStringAsync(url);

                if (response.Contains(ERROR))
                {
                    error = ParseError(response);

                    if (error.ErrorCode == VkErrors.TOO_MANY_REQUESTS_PER_SECOND)
                    {
                        await Task.Delay(1000);

                        return await GetAudiosIdentifiers(url);
                    }
                    else
                    {
                        return new Answer<List<String>>(new Exception(error.ErrorMsg));
                    }
                }
                else
                {
                    var answer = ParseToAudio(response);

                    if (answer.HaveError())
                    {
                        return new Answer<List<String>>(answer.Error);
                    }

                    if (answer.Content == null || answer.Content.Count == 0)
                    {
                        // An empty result gives null instead of an empty list. GetUserAudio,
                        // GetRecommendations and GetPopular pass that null on to their callers.
                        return null;
                    }

                    var result = new List<string>();

                    foreach (var audio in answer.Content)
                    {
                        result.Add(audio.OwnerId + "_" + audio.AudioId);
                    }

                    return new Answer<List<string>>(result);
                }
            }
            catch (JsonException e)
            {
                return new Answer<List<string>>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<List<string>>(e);
            }
        }

        /// <summary>
        /// Deserializes the response's "error" object into Error. Callers compare ErrorCode with
        /// VkErrors values and use ErrorMsg as the exception message. A response without an "error"
        /// member makes this throw, and the caller's catch handles it.
        /// </summary>
        private Error ParseError(string json)
        {
            var _json = System.Json.JsonValue.Parse(json);
            var error = _json["error"].ToString();
            var objError = JsonConvert.DeserializeObject<Error>(error);
            return objError;
        }

        /// <summary>
        /// Only JSON errors from the final deserialization are turned into an error Answer here. A
        /// response lacking the "response" member throws out of this method into the caller's catch
        /// blocks.
        /// </summary>
        private Answer<List<Audio>> ParseToAudio(string json)
        {
            var _json = System.Json.JsonValue.Parse(json);
            var response = _json["response"].ToString();
            string cutResponse;
            // Older API versions return the audio array with a leading total count, e.g.
            // [3,{...},{...}]. IndexOf("{") is then not 1, so everything up to the first comma is
            // cut and "[" is put back, leaving only the objects; an array without objects, such
            // as [0] or [], gives an empty list. When the array already starts with an object,
            // "{" sits at index 1 and the string is used unchanged.
            if (response.IndexOf("{") != 1)
            {
                int indexOfComma = response.IndexOf(",");
                cutResponse = indexOfComma < 0 ? "[]" : "[" + response.Substring(indexOfComma + 1);
            }
            else
            {
                cutResponse = response;
            }
            try
            {
                var audios = JsonConvert.DeserializeObject<List<Audio>>(cutResponse);
                return new Answer<List<Audio>>(audios);
            }
            catch (JsonException e)
            {
                return new Answer<List<Audio>>(new Exception(e.Message, e));
            }
        }

        /// <summary>
        /// Requests the friend list with the photo_50, can_post and can_write_private_message
        /// fields. The "response" array is deserialized directly into Friend objects, and errors
        /// come back as error Answers.
        /// </summary>
        public async Task<Answer<List<Friend>>> GetFriends(long userId)
        {
            var query = SERVER_URL + "friends.get?user_id=" + userId + "&fields=photo_50,can_post,can_write_private_message&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            try
            {
                var response = await client.GetStringAsync(query);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<List<Friend>>(new Exception(error.ErrorMsg));
                }

                var json = System.Json.JsonValue.Parse(response);

                var responseString = json["response"].ToString();

                var friends = JsonConvert.DeserializeObject<List<Friend>>(responseString);

                return new Answer<List<Friend>>(friends);
            }
            catch (JsonException e)
            {
                return new Answer<List<Friend>>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<List<Friend>>(e);
            }
        }

        /// <summary>
        /// audio.add answers with a bare number, which GetLongAnswer parses as the result.
        /// </summary>
        public async Task<Answer<long>> AddAudioToUser(long audioId, long ownerId)
        {
            var query = SERVER_URL + "audio.add?audio_id=" + audioId + "&owner_id=" + ownerId + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetLongAnswer(query);

            return response;
        }

        /// <summary>
        /// The attachment is "audio" followed by owner and audio ids; owner 5 and audio 7 give
        /// audio5_7. The message is URL-escaped, and null is sent as an empty text.
        /// </summary>
        public async Task<Answer<long>> SendAudioWithMessageToUser(long toUserId, long ownerId, long audioId, string message)
        {
            var query = SERVER_URL + "messages.send?" + "user_id=" + toUserId + "&message=" + Uri.EscapeDataString(message ?? "") + "&attachment=audio" + ownerId + "_" + audioId + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetLongAnswer(query);

            return response;
        }

        /// <summary>
        /// Sends the same attachment format as the overload above, without any message text.
        /// </summary>
        public async Task<Answer<long>> SendAudioToUser(long toUserId, long ownerId, long audioId)
        {
            var query = SERVER_URL + "messages.send?" + "user_id=" + toUserId + "&attachment=audio" + ownerId + "_" + audioId + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetLongAnswer(query);

            return response;
        }

        /// <summary>
        /// friendsOnly is sent exactly as given, with 0 as the default. The message is URL-escaped,
        /// with null sent as empty, and the new post's id is read by GetPostIdAnswer.
        /// </summary>
        public async Task<Answer<long>> PostOnUserWall(long wallOwnerId, long audioOwnerId, long audioId, string message,
            int friendsOnly = 0)
        {
            var query = SERVER_URL + "wall.post?" + "owner_id=" + wallOwnerId + "&friends_only=" + friendsOnly + "&message=" + Uri.EscapeDataString(message ?? "") +
            "&attachments=audio" +
            audioOwnerId + "_" + audioId + "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();

            var response = await GetPostIdAnswer(query);

            return response;
        }

        /// <summary>
        /// Posts the same wall.post request as the overload above, but without a message parameter.
        /// </summary>
        public async Task<Answer<long>> PostOnUserWall(long wallOwnerId, long audioOwnerId, long audioId, int friendsOnly = 0)
        {
            var query = SERVER_URL + "wall.post?" + "owner_id=" + wallOwnerId +
                        "&friends_only=" + friendsOnly +
                        "&attachments=audio" + audioOwnerId + "_" + audioId +
                        "&version=5.27" + "&access_token=" + DatabaseRepository.GetAccessToken();


            var response = await GetPostIdAnswer(query);

            return response;
        }

        private async Task<Answer<long>> GetPostIdAnswer(string url)
        {
            try
            {
                var response = await client.GetStringAsync(url);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<long>(new Exception(error.ErrorMsg));
                }

                var json = System.Json.JsonValue.Parse(response);

                var responseString = json["response"].ToString();

                // The wall.post result is an object such as {"post_id":123}. The text after the
                // first ':' with '}' removed is parsed as the id, so that example gives 123.
                int indexOfColon = responseString.IndexOf(':');

                // Extra members after post_id would stay in this substring and make long.Parse
                // throw. That exception is returned as an error Answer.
                string longString = responseString.Substring(indexOfColon + 1).Replace("}", "");

                long answer = long.Parse(longString);

                return new Answer<long>(answer);
            }
            catch (JsonException e)
            {
                return new Answer<long>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<long>(e);
            }
        }

        /// <summary>
        /// Expects "response" to be a bare number; {"response":1} gives 1. An object or array in
        /// that place makes long.Parse throw, and the exception is returned as an error Answer.
        /// </summary>
        private async Task<Answer<long>> GetLongAnswer(string url)
        {
            try
            {
                var response = await client.GetStringAsync(url);

                if (response.Contains(ERROR))
                {
                    Error error = ParseError(response);
                    return new Answer<long>(new Exception(error.ErrorMsg));
                }

                var json = System.Json.JsonValue.Parse(response);

                var responseString = json["response"].ToString();

                var longAnswer = long.Parse(responseString);

                return new Answer<long>(longAnswer);
            }
            catch (JsonException e)
            {
                return new Answer<long>(new Exception(e.Message, e));
            }
            catch (Exception e)
            {
                return new Answer<long>(e);
            }
        }
    }
}
