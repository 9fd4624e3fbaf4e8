// Plain stand-in for VK's API (api.vk.com/method), VK's sign-in (oauth.vk.com) and Last.fm's API
// (ws.audioscrobbler.com/2.0): an in-memory HTTP server on 127.0.0.1 serving the data of vkdata.json
// in the old API shapes that GARRITIX's WebClient parses, plus blank pictures and silent tracks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VkServer
{
    public sealed class VkStandInServer : IDisposable
    {
        const string NoPhoto = "http://vk.com/images/camera_50.png";
        const string LastFmNoPhoto = "http://userserve-ak.last.fm/serve/{0}/101701043.png";
        static readonly (string Size, int Px)[] LastFmSizes = { ("small", 34), ("medium", 64), ("large", 126), ("extralarge", 252), ("mega", 500) };

        readonly HttpListener listener;
        readonly string dataFile, root;
        readonly long startUser;
        readonly object gate = new object();
        Data data;
        readonly Dictionary<string, (long User, int Epoch)> tokens = new Dictionary<string, (long, int)>();
        readonly Dictionary<string, long> sessions = new Dictionary<string, long>();
        readonly Dictionary<string, Queue<DateTime>> calls = new Dictionary<string, Queue<DateTime>>();
        readonly List<string> messages = new List<string>(), posts = new List<string>();
        int epoch;
        long nextAudioId, nextMessageId, nextPostId;

        public string ApiUrl => root + "api.vk.com/method/";
        public string OAuthUrl => root + "oauth.vk.com/";
        public string LastFmUrl => root + "ws.audioscrobbler.com/2.0/";
        public long SignedInUserId { get; set; }
        public bool RefuseSignIn { get; set; }
        public int RequestsPerSecondLimit { get; set; }
        /// <summary>Milliseconds every answer waits, as on a slow network.</summary>
        public int Latency { get; set; }

        VkStandInServer(string dataFile, long? signedInUserId)
        {
            this.dataFile = dataFile;
            data = Load();
            startUser = signedInUserId ?? data.Users[0].Id;
            Reset();
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { listener.Start(); root = "http://127.0.0.1:" + port + "/"; break; }
                catch (HttpListenerException) when (attempt < 5) { listener.Close(); }
            }
            Task.Run(Serve);
        }

        public static VkStandInServer Start(long? signedInUserId = null)
        {
            var dir = Path.GetDirectoryName(typeof(VkStandInServer).Assembly.Location);
            return new VkStandInServer(Path.Combine(dir, "vkdata.json"), signedInUserId);
        }

        public void SetEnvironment()
        {
            Environment.SetEnvironmentVariable("VK_API_URL", ApiUrl);
            Environment.SetEnvironmentVariable("VK_OAUTH_URL", OAuthUrl);
            Environment.SetEnvironmentVariable("LASTFM_API_URL", LastFmUrl);
        }

        public void ClientAddressChanged() { lock (gate) epoch++; }

        public string IssueToken(long userId)
        {
            lock (gate)
            {
                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                tokens[token] = (userId, epoch);
                return token;
            }
        }

        public void Reset()
        {
            lock (gate)
            {
                data = Load();
                tokens.Clear(); sessions.Clear(); calls.Clear(); messages.Clear(); posts.Clear();
                epoch = 0; nextAudioId = 500000; nextMessageId = 0; nextPostId = 0;
                // Reset leaves RequestsPerSecondLimit at 0, and Authenticate then counts no calls
                // at all, so any number of calls a second is answered, unlike VK, which answers
                // error 6 once a token goes past its per-second limit.
                SignedInUserId = startUser; RefuseSignIn = false; RequestsPerSecondLimit = 0; Latency = 0;
            }
        }

        public IReadOnlyList<string> Library(long userId) { lock (gate) return LibraryOf(userId).ToList(); }
        public IReadOnlyList<string> SentMessages { get { lock (gate) return messages.ToList(); } }
        public IReadOnlyList<string> WallPosts { get { lock (gate) return posts.ToList(); } }

        public void Dispose()
        {
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        Data Load() => JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                await Task.Delay(Latency);
                var raw = context.Request.RawUrl;
                int q = raw.IndexOf('?');
                var path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
                var p = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));
                // Last.fm answers go out as JSON whatever the format parameter says, while Last.fm
                // itself answers in XML unless format=json is asked for.
                string type = "application/json; charset=utf-8";
                byte[] body;
                if (path.StartsWith("/api.vk.com/method/"))
                    body = Utf8(Vk(path.Substring("/api.vk.com/method/".Length), p));
                else if (path == "/ws.audioscrobbler.com/2.0/")
                    lock (gate)
                        body = Utf8(LastFm(p));
                else if (path == "/oauth.vk.com/authorize")
                {
                    response.Redirect(Authorize(context.Request.Cookies["remixsid"]?.Value, response));
                    body = new byte[0];
                }
                else if (path == "/oauth.vk.com/blank.html" || path == "/vk.com/video_ext.php")
                {
                    // Both pages come back empty: unlike VK, video_ext.php shows no video player
                    // here.
                    type = "text/html; charset=utf-8";
                    body = Utf8("<html><body></body></html>");
                }
                else if (path.StartsWith("/img/") && path.EndsWith(".png") && int.TryParse(path.Substring(path.LastIndexOf('_') + 1).Replace(".png", ""), out int px))
                {
                    type = "image/png";
                    body = Media.Png(Math.Clamp(px, 1, 500));
                }
                else if (path.StartsWith("/media/") && path.EndsWith(".wav") && Locked(() => FindTrack(path.Substring(7, path.Length - 11))) is Track t)
                {
                    type = "audio/wav";
                    body = Media.Wav(t.Duration);
                }
                else
                {
                    response.StatusCode = 404;
                    body = Utf8("not found");
                }
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("VkStandInServer: " + ex.Message);
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        T Locked<T>(Func<T> f) { lock (gate) return f(); }

        static byte[] Utf8(object o) => Encoding.UTF8.GetBytes(o is string s ? s : JsonConvert.SerializeObject(o, Formatting.None));

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
                result[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }

        // The sign-in remembers the browser by a session cookie, as VK does: a browser that signed in
        // before is signed straight back in as that user; any other signs in as SignedInUserId.
        string Authorize(string session, HttpListenerResponse response)
        {
            // No sign-in or consent page is shown, and client_id, scope and redirect_uri are never
            // read: the redirect goes straight to this server's blank.html, where VK would first
            // ask the person and would turn away a request without a valid client_id.
            if (RefuseSignIn)
                return OAuthUrl + "blank.html#error=access_denied&error_reason=user_denied&error_description=User%20denied%20your%20request";
            long user;
            lock (gate)
                if (session == null || !sessions.TryGetValue(session, out user))
                    sessions[session = Guid.NewGuid().ToString("N")] = user = SignedInUserId;
            response.AppendCookie(new Cookie("remixsid", session, "/"));
            // expires_in is always 86400 here, even where VK answers 0 for a token given with the
            // offline scope.
            return OAuthUrl + "blank.html#access_token=" + IssueToken(user) + "&expires_in=86400&user_id=" + user;
        }

        // ---- VK ----

        sealed class VkError : Exception
        {
            public readonly int Code;
            public VkError(int code, string message) : base(message) { Code = code; }
        }

        static VkError Missing(string name) => new VkError(100, "One of the parameters specified was missing or invalid: " + name + " is undefined");

        object Vk(string method, Dictionary<string, string> p)
        {
            lock (gate)
            {
                try
                {
                    return new { response = VkMethod(method, p) };
                }
                catch (VkError e)
                {
                    // The error object has no request_params list, which VK's own error answers
                    // carry.
                    return new { error = new { error_code = e.Code, error_msg = e.Message } };
                }
            }
        }

        object VkMethod(string method, Dictionary<string, string> p)
        {
            if (method == "users.get")
                return UsersGet(p);
            long me = Authenticate(p);
            switch (method)
            {
                case "audio.getCount":
                    return LibraryOf(Long(p, "owner_id")).Count;
                case "audio.get":
                    {
                        var list = LibraryOf(Long(p, "owner_id", me)).Select(FindTrack).Where(t => t != null).ToList();
                        return Counted(list.Count, Page(list, p, 6000));
                    }
                case "audio.search":
                    {
                        var q = Text(p, "q");
                        if (q == "")
                            throw Missing("q");
                        bool performerOnly = Long(p, "performer_only", 0) == 1, own = Long(p, "search_own", 0) == 1;
                        var found = Available().Where(t => (own || t.Owner != me) && (Has(t.Artist, q) || !performerOnly && Has(t.Title, q)));
                        long sort = Long(p, "sort", 0);
                        var list = (sort == 2 ? found.OrderByDescending(t => t.Popularity) : sort == 1 ? found.OrderBy(t => t.Duration) : found).ToList();
                        return Counted(list.Count, Page(list, p, 30));
                    }
                case "audio.getPopular":
                    {
                        long genre = Long(p, "genre_id", 0);
                        var list = data.Tracks.Where(t => t.Source == null && (genre == 0 || t.Genre == genre)).OrderByDescending(t => t.Popularity).ToList();
                        return Page(list, p, 100).Select(AudioJson);
                    }
                case "audio.getRecommendations":
                    return Page(Recommendations(Long(p, "user_id", me)), p, 100).Select(AudioJson);
                case "audio.getById":
                    return Text(p, "audios", true).Split(',').Select(FindTrack).Where(t => t != null && !t.Removed).Select(AudioJson);
                case "audio.add":
                    {
                        var t = FindTrack(Long(p, "owner_id") + "_" + Long(p, "audio_id"));
                        if (t == null || t.Removed)
                            throw new VkError(15, "Access denied");
                        var copy = new Track { Owner = me, Id = ++nextAudioId, Artist = t.Artist, Title = t.Title, Duration = t.Duration, Genre = t.Genre, Source = t.Source ?? t.Key };
                        data.Tracks.Add(copy);
                        LibraryOf(me).Add(copy.Key);
                        return copy.Id;
                    }
                case "friends.get":
                    return FriendsGet(Long(p, "user_id", me), Text(p, "fields"));
                case "messages.send":
                    {
                        long to = Long(p, "user_id");
                        string message = Text(p, "message"), attachment = Text(p, "attachment");
                        if (message == "" && attachment == "")
                            throw Missing("message");
                        if (to != me && FriendOf(me, to)?.CanWrite != 1)
                            throw new VkError(902, "Can't send messages to this user due to their privacy settings");
                        messages.Add(me + "->" + to + ":" + message + ":" + attachment);
                        return ++nextMessageId;
                    }
                case "wall.post":
                    {
                        long owner = Long(p, "owner_id", me);
                        string message = Text(p, "message"), attachments = Text(p, "attachments");
                        if (message == "" && attachments == "")
                            throw Missing("message");
                        if (owner != me && FriendOf(me, owner)?.CanPost != 1)
                            throw new VkError(214, "Access to adding post denied");
                        posts.Add(me + "->" + owner + ":" + message + ":" + attachments);
                        return new { post_id = ++nextPostId };
                    }
                case "video.get":
                    {
                        long owner = Long(p, "owner_id", me);
                        var list = data.Videos.TryGetValue(owner, out var v) ? v : new List<Video>();
                        return Counted(list.Count, Page(list, p, 100).Select(x => (object)new
                        {
                            // The player link's hash is just the video id XORed with the owner id
                            // in hex, not a value VK issues, and the link leads to the empty page
                            // Handle serves.
                            vid = x.Id, owner_id = owner, title = x.Title, description = "", duration = x.Duration,
                            image = root + "img/v" + owner + "_" + x.Id + "_130.png",
                            player = root + "vk.com/video_ext.php?oid=" + owner + "&id=" + x.Id + "&hash=" + (x.Id ^ owner).ToString("x")
                        }));
                    }
                // Every VK method not handled above, wall.get and groups.get among them, gets
                // error 3 here, though VK serves them.
                default:
                    throw new VkError(3, "Unknown method passed");
            }
        }

        long Authenticate(Dictionary<string, string> p)
        {
            var token = Text(p, "access_token");
            if (token == "")
                throw new VkError(5, "User authorization failed: no access_token passed.");
            if (!tokens.TryGetValue(token, out var issued))
                throw new VkError(5, "User authorization failed: invalid access_token.");
            if (issued.Epoch != epoch)
                throw new VkError(5, "User authorization failed: access_token was given to another ip address.");
            if (RequestsPerSecondLimit > 0)
            {
                var now = DateTime.UtcNow;
                if (!calls.TryGetValue(token, out var recent))
                    calls[token] = recent = new Queue<DateTime>();
                while (recent.Count > 0 && now - recent.Peek() >= TimeSpan.FromSeconds(1))
                    recent.Dequeue();
                if (recent.Count >= RequestsPerSecondLimit)
                    throw new VkError(6, "Too many requests per second");
                recent.Enqueue(now);
            }
            return issued.User;
        }

        object UsersGet(Dictionary<string, string> p)
        {
            var ids = Text(p, "user_ids");
            if (ids == "")
                ids = Text(p, "uids");
            if (ids == "")
                ids = Authenticate(p).ToString();
            bool photo = Text(p, "fields").Split(',').Contains("photo_50");
            // Only numeric ids are matched here; VK's users.get also takes short screen names in
            // user_ids, which this code drops, so a list of names alone gives error 113.
            var found = ids.Split(',').Select(id => data.Users.FirstOrDefault(u => u.Id.ToString() == id.Trim())).Where(u => u != null).ToList();
            if (found.Count == 0)
                throw new VkError(113, "Invalid user id");
            return found.Select(u =>
            {
                var o = new JObject { ["uid"] = u.Id, ["first_name"] = u.FirstName, ["last_name"] = u.LastName };
                if (photo)
                    o["photo_50"] = PhotoOf(u);
                return o;
            });
        }

        object FriendsGet(long userId, string fields)
        {
            var asked = fields.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var list = data.Friends.Where(f => f.User == userId).ToList();
            if (asked.Length == 0)
                return list.Select(f => f.Friend);
            return list.Select(f =>
            {
                var u = data.Users.First(x => x.Id == f.Friend);
                var o = new JObject { ["uid"] = u.Id, ["first_name"] = u.FirstName, ["last_name"] = u.LastName };
                if (asked.Contains("photo_50")) o["photo_50"] = PhotoOf(u);
                if (asked.Contains("can_post")) o["can_post"] = f.CanPost;
                if (asked.Contains("can_write_private_message")) o["can_write_private_message"] = f.CanWrite;
                o["online"] = f.Online;
                return o;
            });
        }

        List<Track> Recommendations(long userId)
        {
            var library = LibraryOf(userId).Select(FindTrack).Where(t => t != null).ToList();
            var mine = new HashSet<string>(library.Select(t => t.Source ?? t.Key));
            var genres = new HashSet<int>(library.Select(t => t.Genre));
            var list = data.Tracks.Where(t => t.Source == null && !mine.Contains(t.Key) && (genres.Count == 0 || genres.Contains(t.Genre))).ToList();
            var random = new Random((int)userId);
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
            return list;
        }

        JObject AudioJson(Track t) => new JObject
        {
            ["aid"] = t.Id, ["owner_id"] = t.Owner, ["artist"] = t.Artist, ["title"] = t.Title,
            ["duration"] = t.Duration, ["url"] = root + "media/" + t.Key + ".wav", ["genre"] = t.Genre
        };

        IEnumerable<object> Counted(int count, IEnumerable<object> items) => new object[] { count }.Concat(items.Select(x => x is Track t ? AudioJson(t) : x));

        static IEnumerable<T> Page<T>(List<T> list, Dictionary<string, string> p, int defaultCount) =>
            list.Skip((int)Long(p, "offset", 0)).Take((int)Long(p, "count", defaultCount));

        IEnumerable<Track> Available() => data.Tracks.Where(t => !t.Removed);

        static bool Has(string text, string q) => text.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;

        Track FindTrack(string key) => data.Tracks.FirstOrDefault(t => t.Key == key.Trim());

        List<string> LibraryOf(long userId)
        {
            if (!data.Libraries.TryGetValue(userId, out var library))
                data.Libraries[userId] = library = data.Tracks.Where(t => t.Owner == userId && t.Source == null).Select(t => t.Key).ToList();
            return library;
        }

        Friendship FriendOf(long from, long to) => data.Friends.FirstOrDefault(f => f.User == from && f.Friend == to);

        string PhotoOf(User u) => u.Photo ? root + "img/u" + u.Id + "_50.png" : NoPhoto;

        static string Text(Dictionary<string, string> p, string name, bool required = false)
        {
            if (p.TryGetValue(name, out var value) && value != "")
                return value;
            if (required)
                throw Missing(name);
            return "";
        }

        static long Long(Dictionary<string, string> p, string name, long? fallback = null)
        {
            var value = Text(p, name, fallback == null);
            if (value == "")
                return fallback.Value;
            if (!long.TryParse(value, out long result))
                throw new VkError(100, "One of the parameters specified was missing or invalid: " + name + " not integer");
            return result;
        }

        // ---- Last.fm ----

        object LastFm(Dictionary<string, string> p)
        {
            // Any non-empty api_key is taken, where Last.fm answers error 10 for a key it never
            // issued; any method but artist.getInfo gets error 3, though Last.fm has many more.
            if (Text(p, "api_key") == "")
                return new { error = 10, message = "Invalid API key - You must be granted a valid key by last.fm" };
            if (Text(p, "method").ToLowerInvariant() != "artist.getinfo")
                return new { error = 3, message = "Invalid Method - No method with that name in this package" };
            var name = Norm(Text(p, "artist"));
            int index = data.LastFm.FindIndex(a => Norm(a.Name) == name);
            if (name == "" || index < 0)
                return new { error = 6, message = "The artist you supplied could not be found" };
            var artist = data.LastFm[index];
            var url = "http://www.last.fm/music/" + Uri.EscapeDataString(artist.Name).Replace("%20", "+");
            // The artist has no stats, similar or tags entries, which Last.fm's artist.getInfo
            // gives, and mbid is always empty.
            var o = new JObject
            {
                ["name"] = artist.Name, ["mbid"] = "", ["url"] = url,
                ["image"] = new JArray(LastFmSizes.Select(s => new JObject
                {
                    ["#text"] = artist.Photo ? root + "img/a" + index + "_" + s.Px + ".png" : string.Format(LastFmNoPhoto, s.Px),
                    ["size"] = s.Size
                })),
                ["streamable"] = "0"
            };
            if (artist.Members.Count > 0)
                o["bandmembers"] = new JObject { ["member"] = JArray.FromObject(artist.Members.Select(m => new { name = m.Name, yearfrom = m.YearFrom, yearto = m.YearTo })) };
            var summary = artist.Summary == "" ? "" : artist.Summary + " <a href=\"" + url + "\">Read more about " + artist.Name + " on Last.fm</a>.";
            o["bio"] = new JObject { ["summary"] = summary, ["content"] = summary, ["placeformed"] = artist.PlaceFormed, ["yearformed"] = artist.YearFormed };
            return new { artist = o };
        }

        static string Norm(string name) => string.Join(" ", name.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));

        // ---- data file ----

        sealed class Data
        {
            public List<User> Users;
            public List<Friendship> Friends;
            public List<Track> Tracks;
            public Dictionary<long, List<string>> Libraries;
            public Dictionary<long, List<Video>> Videos;
            public List<LastFmArtist> LastFm;
        }

        sealed class User { public long Id; public string FirstName, LastName; public bool Photo; }
        sealed class Friendship { public long User, Friend; public int CanPost, CanWrite, Online; }
        sealed class Video { public long Id; public string Title; public int Duration; }
        sealed class Member { public string Name, YearFrom, YearTo; }
        sealed class LastFmArtist { public string Name, Summary, PlaceFormed, YearFormed; public bool Photo; public List<Member> Members = new List<Member>(); }

        sealed class Track
        {
            public long Owner, Id;
            public string Artist, Title, Source;
            public int Duration, Genre, Popularity;
            public bool Removed;
            public string Key => Owner + "_" + Id;
        }
    }
}
