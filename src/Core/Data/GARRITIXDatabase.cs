/*
 * A local SQLite store, subclassing the sqlite-net connection, that keeps per-user settings, a
 * friends list, per-track reactions and a played-tracks list. The constructor creates each table
 * if it is absent. CurrentSettings is used as a single row holding the active user and colour
 * selection. SavedAudioData rows are matched by user, integer colour selection and track
 * identifier, and carry like, dislike and rewinded flags; the query methods filter and rank those
 * identifiers. The static lock guards table reads and the multi-step rewrites, but most single
 * Insert and Update calls run outside it.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GARRITIX.Core.Models;

namespace GARRITIX.Core.Data
{
    public class GARRITIXDatabase : SQLiteConnection
    {

        /// <summary>
        /// One lock object shared by every instance of this class, because it is static.
        /// SaveFriends and AddPlayedAudioToPlace hold it across several statements so that locked
        /// readers never see a table half rewritten.
        /// </summary>
        private static Object locker = new Object();

        /// <summary>
        /// These CreateTable calls run on every construction, so an existing database file must
        /// already match the model classes or be adjustable to them.
        /// </summary>
        public GARRITIXDatabase (String path) : base(path, false)
        {
            CreateTable<Settings>();
            CreateTable<SavedAudioData>();
            CreateTable<PlayedAudios>();
            CreateTable<Friend>();
            CreateTable<CurrentSettings>();
        }

        public static string DatabaseFilePath
        {
            get
            {
                // The file name is fixed and the folder is the platform's Personal folder, so
                // every instance built from this path opens the same file.
                var filename = "PVKDB.db3";
                var docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var path = Path.Combine(docFolder, filename);
                return path;
            }
        }

        #region currentSettings

        /// <summary>
        /// Treats the table as holding one row: it returns the first row in query order, and null
        /// when the table is empty.
        /// </summary>
        public CurrentSettings GetCurrentSettings()
        {
            IEnumerable<CurrentSettings> list;
            lock (locker)
            {
                list = Table<CurrentSettings>().ToList();

            }

            if (list == null || list.Count() == 0)
                return null;

            return list.ElementAt(0);
        }

        /// <summary>
        /// Returns 0 when no CurrentSettings row exists yet, so 0 means no active user.
        /// </summary>
        public long GetCurrentUserId()
        {   
            var settings = GetCurrentSettings();

            if (settings == null)
                return 0;

            return settings.CurrentUserId;
        }

        public int GetCurrentColorSelection()
        {
            var settings = GetCurrentSettings();

            if (settings == null)
                return 0;

            return settings.CurrentColorSelection;
        }

        /// <summary>
        /// Does nothing when no row exists; it never creates one, so SetCurrentUserId must have run
        /// first for the selection to persist.
        /// </summary>
        public void SetCurrentColorSelection(int colorSelection)
        {
            var settings = GetCurrentSettings();

            if (settings == null)
                return;
            
            settings.CurrentColorSelection = colorSelection;
            Update(settings);
        }

        /// <summary>
        /// The first call inserts the single row, leaving the colour selection at its default.
        /// Later calls switch the user and reset the colour selection to 0, so a new user never
        /// inherits the previous user's selection.
        /// </summary>
        public void SetCurrentUserId(long userId)
        {
            var settings = GetCurrentSettings();

            if (settings == null)
            {
                settings = new CurrentSettings();
                settings.CurrentUserId = userId;
                Insert(settings);
            }
            else
            {
                settings.CurrentUserId = userId;
                settings.CurrentColorSelection = 0;
                Update(settings);
            }
        }

        #endregion

        #region Friends

        /// <summary>
        /// Replaces the whole friends table with the given list. GetFriends takes the same lock
        /// again on the same thread, which C# Monitor locks allow.
        /// </summary>
        public void SaveFriends(List<Friend> friends)
        {
            lock (locker)
            {
                if (GetFriends() != null)
                {
                    DeleteAll<Friend>();
                }
                InsertAll(friends);
            }
        }

        public IEnumerable<Friend> GetFriends()
        {
            IEnumerable<Friend> list;
            lock (locker)
            {
                list = Table<Friend>().ToList();

            }
            return list;
        }

        public void DeleteFriends()
        {
            lock (locker)
            {
                DeleteAll<Friend>();
            }
        }
        #endregion

        #region Settings

        /*
         * Settings
         */

        public IEnumerable<Settings> GetAllSettings()
        {
            IEnumerable<Settings> list;
            lock (locker)
            {
                list = Table<Settings>().ToList();

            }
            return list;
        }

        /// <summary>
        /// Returns the first row whose UserId matches, or null when the user has no Settings row.
        /// </summary>
        public Settings GetSettings(long userId)
        {
            IEnumerable<Settings> list;
            lock (locker)
            {
                list = Table<Settings>().Where(i => i.UserId == userId).ToList();

            }
            if (list != null && list.Count() > 0)
                return list.ElementAt(0);

            return null;
        }

        public string GetAccessToken(long userId)
        {
            // Requires a Settings row for userId to exist, since the result of GetSettings is
            // dereferenced directly.
            return GetSettings(userId).AccessToken;
        }

        /// <summary>
        /// Genres are stored as one comma-separated string of integers. For example, "3,17,5" gives
        /// [3, 17, 5], and a null or empty string gives null. StringSplitOptions.None keeps empty
        /// pieces, so each piece, including any after a trailing comma, must parse as an int or
        /// int.Parse throws.
        /// </summary>
        public List<int> GetGenresList(long userId)
        {
            List<int> listReturn = new List<int>();
            String[] deliminatingChars = { "," };
            var storedGenres = GetSettings(userId).Genres;
            if(storedGenres == null || storedGenres.Length == 0)
            {
                return null;
            }
            var words = storedGenres.Split(deliminatingChars, StringSplitOptions.None);
            if(words == null || words.Count() == 0)
            {
                return null;
            }
            foreach(String s in words)
            {
                listReturn.Add(int.Parse(s));
            }
            return listReturn;
        }

        public void AddSettings(Settings settings)
        {
            Insert(settings);
        }

        public void SetGenres(long userId, List<int> genres)
        {
            // Like SetPhotoUrl, this requires an existing Settings row for the user.
            var settings = GetSettings(userId);
            settings.SetGenres(genres);
            Update(settings);
        }

        public void SetPhotoUrl(long userId, string PhotoUrl)
        {
            var settings = GetSettings(userId);
            settings.PhotoUrl = PhotoUrl;
            Update(settings);
        }

        #endregion

        //Saved audio data

        public void DeleteAllFromSavedWithIdentifier(string identifier)
        {
            // Reads rows through DatabaseRepository instead of this connection. It deletes by
            // primary key every row with this identifier, across all users and colour selections.
            // The Where is lazy, so Count and the foreach each enumerate it.
            var allWithIdentifier = DatabaseRepository.GetSavedAudiosData().Where(a => a.AudioIdentifier.Equals(identifier));
            if (allWithIdentifier == null || allWithIdentifier.Count() == 0)
                return;

            foreach(var i in allWithIdentifier)
            {
                Delete<SavedAudioData>(i.ID);
            }
        }

        public void AddNewAudio(SavedAudioData savedAudio)
        {
            Insert(savedAudio);
        }

        public void ClearSavedAudioData()
        {
            DeleteAll<SavedAudioData>();
        }

        /// <summary>
        /// Inserts without checking for an existing row with the same user, selection and
        /// identifier. A duplicate makes GetSavedAudioData return null for that triple, so the
        /// Have* readers then report false and the Set* methods do nothing.
        /// </summary>
        public void AddNewAudio(long userId, int colorSelection, string audioidentifier)
        {
            var savedAudio = new SavedAudioData(userId, colorSelection, audioidentifier);
            AddNewAudio(savedAudio);
        }

        /// <summary>
        /// Returns null rather than an empty list when the user has no rows; callers below test for
        /// null.
        /// </summary>
        public List<SavedAudioData> GetSavedAudiosData(long userId)
        {
            List<SavedAudioData> list;

            lock (locker)
            {
                list = Table<SavedAudioData>().Where(i => i.UserId == userId).ToList();
            }

            if (list == null || list.Count == 0)
                return null;

            return list;
        }

        /// <summary>
        /// Leaves out disliked rows and ranks liked rows first, then non-rewinded before rewinded,
        /// since false sorts before true. For rows A (liked, rewinded), B (not liked, not rewinded)
        /// and C (liked, not rewinded), the result is C, A, B. Ties keep query order because LINQ
        /// ordering is stable.
        /// </summary>
        public List<string> GetAudiosWithColorSelection(long userId, int colorSelection)
        {
            List<String> list;

            lock (locker)
            {
                var audios = Table<SavedAudioData>().
                Where(i => i.UserId == userId &&
                i.ColorSelection == colorSelection && i.Dislike == false).ToList();

                list = audios.OrderByDescending(x => x.Like).ThenBy(x => x.Rewinded).
                    Select(x => x.AudioIdentifier).ToList();
            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list;
        }

        /// <summary>
        /// Returns the disliked identifiers for the exact selection, unordered, or null when there
        /// are none.
        /// </summary>
        public List<string> GetAudiosWithDislike(long userId, int colorSelection)
        {
            List<String> list;

            lock (locker)
            {
                var audios = Table<SavedAudioData>().
                Where(i => i.UserId == userId &&
                i.ColorSelection == colorSelection && i.Dislike == true).ToList();

                list = audios.Select(x => x.AudioIdentifier).ToList();

            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list;
        }

        /// <summary>
        /// Same ranking as GetAudiosWithColorSelection but keeps disliked rows, so
        /// HaveAudioWithColorSelection counts any saved row regardless of reaction.
        /// </summary>
        private List<string> GetAllAudiosWithColorSelection(long userId, int colorSelection)
        {
            List<String> list;

            lock (locker)
            {
                var audios = Table<SavedAudioData>().
                Where(i => i.UserId == userId &&
                i.ColorSelection == colorSelection).ToList();

                list = audios.OrderByDescending(x => x.Like).ThenBy(x => x.Rewinded).
                    Select(x => x.AudioIdentifier).ToList();

            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list;
        }

        /// <summary>
        /// Keeps the first occurrence of each identifier, so the ranking order of the input
        /// survives deduplication. It also drops identifiers disliked under exactly this
        /// colorSelection. A track disliked only under another selection with the same prefix stays
        /// in the result if it has a non-disliked row.
        /// </summary>
        private List<string> GetAudioWithoutRepeatesAndDislikes(List<string> audios, long userId, int colorSelection)
        {
            var disliked = GetAudiosWithDislike(userId, colorSelection);
            List<String> returnList = new List<string>();
            foreach (var el in audios)
            {
                if (!(returnList.Contains(el)))
                {
                    if (disliked == null || !disliked.Contains(el))
                    {
                        returnList.Add(el);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Collects the user's rows whose selection shares this prefix, then ranks them like
        /// GetAudiosWithColorSelection. It returns null when the user has no rows or none match. It
        /// can return an empty list when every match is removed by the dislike filters.
        /// </summary>
        public List<string> GetAudiosWithFirstFourColors(long userId, int colorSelection)
        {
            List<SavedAudioData> list = new List<SavedAudioData>();
            List<SavedAudioData> audios = GetSavedAudiosData(userId);
            if (audios == null)
                return null;

            foreach(var audio in audios)
            {
                if(FirstFourColorsMatch(colorSelection, audio.ColorSelection))
                {
                    list.Add(audio);
                }
            }

            if (list.Count == 0)
                return null;

            List<String> stringList = list.Where(x => !x.Dislike).OrderByDescending(x => x.Like).ThenBy(x => x.Rewinded).Select(x => x.AudioIdentifier).ToList();

            return GetAudioWithoutRepeatesAndDislikes(stringList, userId, colorSelection);
        }

        /// <summary>
        /// Same pipeline as GetAudiosWithFirstFourColors, using the coarser two-digit prefix from
        /// FirstTwoColorsMatch.
        /// </summary>
        public List<string> GetAudiosWithFirstTwoColors(long userId, int colorSelection)
        {
            List<SavedAudioData> list = new List<SavedAudioData>();
            List<SavedAudioData> audios = GetSavedAudiosData(userId);
            if (audios == null)
                return null;

            foreach (var audio in audios)
            {
                if (FirstTwoColorsMatch(colorSelection, audio.ColorSelection))
                {
                    list.Add(audio);
                }
            }

            if (list.Count == 0)
                return null;

            List<String> stringList = list.Where(x => !x.Dislike).OrderByDescending(x => x.Like).ThenBy(x => x.Rewinded).Select(x => x.AudioIdentifier).ToList();

            return GetAudioWithoutRepeatesAndDislikes(stringList, userId, colorSelection);
        }

        private bool FirstFourColorsMatch(int firstColors, int secondColors)
        {
            // Integer division by 10000 drops the last four decimal digits before comparing. For
            // example, 12345678 and 12349999 both give 1234 and match, while 12355678 gives 1235
            // and does not.
            if(firstColors / 10000 == secondColors / 10000)
            {
                return true;
            }
            return false;
        }

        private bool FirstTwoColorsMatch(int firstColors, int secondColors)
        {
            // Dividing by 1000000 drops six digits. For example, 12345678 and 12999999 both give
            // 12 and match.
            if (firstColors / 1000000 == secondColors / 1000000)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the identifier has a row under exactly this user and selection, whatever
        /// its like or dislike flags.
        /// </summary>
        public bool HaveAudioWithColorSelection(long userId, int colorSelection, String audioIdentifier)
        {
            var audios = GetAllAudiosWithColorSelection(userId, colorSelection);
            if (audios == null || !(audios.Contains(audioIdentifier)))
            {
                return false;
            }
            return true;
        }

        public bool HaveLike(long userId, int colorSelection, string audioIdentifier)
        {
            // Returns false both when the row is missing or duplicated and when the flag is unset;
            // the same holds for HaveDislike and HaveRewinded.
            var data = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (data == null)
                return false;
            return data.Like;
        }

        public bool HaveDislike(long userId, int colorSelection, string audioIdentifier)
        {
            var data = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (data == null)
                return false;
            return data.Dislike;
        }

        public bool HaveRewinded(long userId, int colorSelection, string audioIdentifier)
        {
            var data = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (data == null)
                return false;
            return data.Rewinded;
        }

        /// <summary>
        /// Returns null for zero matches and also for more than one, so a triple is only usable
        /// while exactly one row exists for it.
        /// </summary>
        public SavedAudioData GetSavedAudioData(long userId, int colorSelection, string audioIdentifier)
        {
            List<SavedAudioData> list;

            lock (locker)
            {
                list = Table<SavedAudioData>().
                Where(i => i.UserId == userId &&
                i.ColorSelection == colorSelection &&
                i.AudioIdentifier == audioIdentifier).ToList();

            }

            if (list == null || list.Count == 0 || list.Count > 1)
            {
                return null;
            }

            return list.ElementAt(0);

        }

        /// <summary>
        /// Like and dislike are kept mutually exclusive: setting one clears the other, and rewinded
        /// is left unchanged.
        /// </summary>
        public void SetLike(long userId, int colorSelection, string audioIdentifier)
        {
            var savedAudio = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (savedAudio == null)
                return;

            savedAudio.Like = true;
            if (savedAudio.Dislike)
            {
                savedAudio.Dislike = false;
            }
            Update(savedAudio);

        }

        public void SetDislike(long userId, int colorSelection, string audioIdentifier)
        {
            var savedAudio = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (savedAudio == null)
                return;

            if (savedAudio.Like)
            {
                savedAudio.Like = false;
            }
            savedAudio.Dislike = true;
            Update(savedAudio);
        }

        public void SetRewinded(long userId, int colorSelection, string audioIdentifier)
        {
            var savedAudio = GetSavedAudioData(userId, colorSelection, audioIdentifier);
            if (savedAudio == null)
                return;

            savedAudio.Rewinded = true;
            Update(savedAudio);

        }


        /*
        Played Audios
        */

        public List<string> GetPlayedAudios()
        {
            // Returns identifiers in the order the table query yields them, or null when the table
            // is empty.
            List<String> list;

            lock (locker)
            {
                var audios = Table<PlayedAudios>().ToList();

                list = audios.Select(x => x.Identifier).ToList();

            }

            if (list == null || list.Count == 0)
            {
                return null;
            }

            return list;
        }

        public void AddPlayedAudio(Audio audio)
        {
            var playedAudio = new PlayedAudios(audio);
            Insert(playedAudio);
        }

        public void AddPlayedAudio(String audioIdentifier)
        {
            var playedAudio = new PlayedAudios(audioIdentifier);
            Insert(playedAudio);
        }

        /// <summary>
        /// Reorders by rewriting the table: all rows are read, the new row is inserted into the
        /// in-memory list at index, the table is cleared and the list is inserted again. For
        /// example, [a, b, c] with x at index 1 becomes [a, x, b, c]. An index equal to the count
        /// simply appends. An index beyond the count makes List.Insert throw
        /// ArgumentOutOfRangeException before anything is deleted.
        /// </summary>
        public void AddPlayedAudioToPlace(string audioIdentifier, int index)
        {
            lock (locker)
            {
                List<PlayedAudios> list = Table<PlayedAudios>().ToList();

                if (index == list.Count)
                {
                    AddPlayedAudio(audioIdentifier);
                    return;
                }

                var newAudio = new PlayedAudios(audioIdentifier);
                list.Insert(index, newAudio);

                ClearPlayedAudiosTable();
                InsertAll(list);

            }
        }

        public void ClearPlayedAudiosTable()
        {
            DeleteAll<PlayedAudios>();
        }

        /// <summary>
        /// True if the identifier appears anywhere in the played table; an empty table gives false
        /// through the null from GetPlayedAudios.
        /// </summary>
        public bool WasPlayThisTime(String identifier)
        {
            var list = GetPlayedAudios();
            if (list == null || !list.Contains(identifier))
            {
                return false;
            }
            return true;
        }
    }
}
