/*
 * Static facade over one GARRITIXDatabase instance, created when the type is first used. Most
 * calls read CurrentUserId, and many also read CurrentColorsSelection, from the database on every
 * call. As a result, friends, settings, genres and saved audio data are scoped to the current
 * user, and likes, dislikes and rewinds also to the current colour selection. Audio overloads turn
 * an Audio into the identifier OwnerId + "_" + AudioId before delegating. Played-audio calls pass
 * no user or selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GARRITIX.Core.Models;
using GARRITIX.Core.Client;

namespace GARRITIX.Core.Data
{
	public class DatabaseRepository
	{
		GARRITIXDatabase db;

		/// <summary>
		/// Single shared instance that every static member uses.
		/// </summary>
		protected static DatabaseRepository me;

		protected DatabaseRepository()
		{
			this.db = new GARRITIXDatabase(GARRITIXDatabase.DatabaseFilePath);
		}

		/// <summary>
		/// Runs once before the first static member is used and opens the database file there. If
		/// it throws, the type fails to initialize and later uses keep failing.
		/// </summary>
		static DatabaseRepository()
		{
			if(me == null)
			{
				me = new DatabaseRepository();
			}
		}

		/// <summary>
		/// Stored in the database rather than in memory, so setting it changes which user every
		/// later scoped call reads.
		/// </summary>
		public static long CurrentUserId
		{
			get { return me.db.GetCurrentUserId();}
			set { me.db.SetCurrentUserId(value); }
		}

		public static int CurrentColorsSelection
		{
			get { return me.db.GetCurrentColorSelection(); }
			set { me.db.SetCurrentColorSelection(value); }
		}

		#region Friends
		public static void SaveFriends(List<Friend> friends)
		{
			me.db.SaveFriends(friends);
		}

		public static IEnumerable<Friend> GetFriends()
		{
			return me.db.GetFriends();
		}

		public static void DeleteFriends()
		{
			me.db.DeleteFriends();
		}
		#endregion

		#region Registration
		public static IEnumerable<Settings> GetAllSettings()
		{
			return me.db.GetAllSettings();
		}

		public static Settings GetSettings()
		{
			return me.db.GetSettings (CurrentUserId);
		}

		public static string GetAccessToken()
		{
			return me.db.GetAccessToken(CurrentUserId);
		}

		public static List<int> GetGenresList()
		{
			return me.db.GetGenresList(CurrentUserId);
		}

		/// <summary>
		/// Parses the redirect URL into Settings and makes that user current first. An existing row
		/// for the same user with the same token is left alone, one with a different token gets its
		/// token updated, and a user with no row is added. For example, user 42 signing in again
		/// with a new token updates the row rather than adding a second one.
		/// </summary>
		public static void SetSettings(string url)
		{
			Settings settings = new Settings(url);
			CurrentUserId = settings.UserId;

		    var allSettings = GetAllSettings();

		    // Count() and the foreach each enumerate the settings, so the sequence is walked
		    // twice.
		    if (allSettings != null && allSettings.Count() > 0)
		    {
		        foreach (Settings setting in allSettings)
		        {
		            if (setting.UserId.Equals(settings.UserId))
		            {
		                if (setting.AccessToken.Equals(settings.AccessToken))
		                    return;
		                
		                setting.AccessToken = settings.AccessToken;
		                    
		                me.db.Update(setting);
		                return;
		            }
		        }
		    }


            me.db.AddSettings(settings);
		}

		public static void SetGenres(List<int> genres)
		{
			me.db.SetGenres(CurrentUserId, genres);
		}

		public static void SetPhotoUrl(string PhotoUrl)
		{
			me.db.SetPhotoUrl(CurrentUserId, PhotoUrl);
		}

		#endregion

		#region SavedAudioData
		public static void DeleteAllFromSavedWithIdentifier(string identifier)
		{
			me.db.DeleteAllFromSavedWithIdentifier(identifier);
		}

		public static void AddNewAudio(SavedAudioData savedAudio)
		{
			me.db.AddNewAudio(savedAudio);
		}

		/// <summary>
		/// Adds a row only if none exists for this user, colour selection and identifier, so
		/// repeated calls do not duplicate it.
		/// </summary>
		public static void AddNewAudio(string identifier)
		{
			if(!HaveAudioWithColorSelection(identifier))
			{
				me.db.AddNewAudio(CurrentUserId, CurrentColorsSelection, identifier);
			}
		}

		public static void ClearSavedAudioData()
		{
			me.db.ClearSavedAudioData();
		}
		/// <summary>
		/// The identifier joins the owner and audio ids with '_'; for example, OwnerId 12 and
		/// AudioId 345 give "12_345". Unlike SetLike, there is no null check.
		/// </summary>
		public static void AddNewAudio(Audio audio)
		{
			AddNewAudio(audio.OwnerId + "_" + audio.AudioId);
		}

		public static List<SavedAudioData> GetSavedAudiosData()
		{
			return me.db.GetSavedAudiosData(CurrentUserId);
		}


		public static List<string> GetAudiosWithColorSelection()
		{
			return me.db.GetAudiosWithColorSelection(CurrentUserId, CurrentColorsSelection);
		}

		public static List<string> GetAudiosWithFirstFourColors()
		{
			return me.db.GetAudiosWithFirstFourColors(CurrentUserId, CurrentColorsSelection);
		}

		public static List<string> GetAudiosWithFirstTwoColors()
		{
			return me.db.GetAudiosWithFirstTwoColors(CurrentUserId, CurrentColorsSelection);
		}

		public static bool HaveAudioWithColorSelection(string identifier)
		{
            return me.db.HaveAudioWithColorSelection(CurrentUserId, CurrentColorsSelection, identifier);
        }

		public static List<string> GetAudiosWithDislike()
		{
			return me.db.GetAudiosWithDislike(CurrentUserId, CurrentColorsSelection);	
		}
        /// <summary>
        /// Builds the same "OwnerId_AudioId" identifier directly instead of going through the
        /// string overload.
        /// </summary>
        public static bool HaveAudioWithColorSelection(Audio audio)
		{
			return me.db.HaveAudioWithColorSelection(CurrentUserId, CurrentColorsSelection, audio.OwnerId + "_" + audio.AudioId);
		}

		public static bool HaveLike(Audio audio)
		{
			return HaveLike(audio.OwnerId + "_" + audio.AudioId);
		}

		public static bool HaveLike(string identifier)
		{
			return me.db.HaveLike(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static bool HaveDislike(Audio audio)
		{
			return HaveDislike(audio.OwnerId + "_" + audio.AudioId);
		}

		public static bool HaveDislike(string identifier)
		{
			return me.db.HaveDislike(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static bool HaveRewinded(Audio audio)
		{
			return HaveRewinded(audio.OwnerId + "_" + audio.AudioId);
		}

		public static bool HaveRewinded(string identifier)
		{
			return me.db.HaveRewinded(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static SavedAudioData GetSavedAudioData(string identifier)
		{
            return me.db.GetSavedAudioData(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static SavedAudioData GetSavedAudioData(Audio audio)
		{
			return GetSavedAudioData(audio.OwnerId + "_" + audio.AudioId);
		}

		/// <summary>
		/// A null audio is silently ignored; the string overload gets no such check.
		/// </summary>
		public static void SetLike(Audio audio)
		{
			if(audio == null)
				return;

			SetLike(audio.OwnerId + "_" + audio.AudioId);
		}

		public static void SetLike(string identifier)
		{
            me.db.SetLike(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static void SetDislike(Audio audio)
		{
			if(audio == null)
				return;
			
			SetDislike(audio.OwnerId + "_" + audio.AudioId);
		}

		public static void SetDislike(string identifier)
		{
			me.db.SetDislike(CurrentUserId, CurrentColorsSelection, identifier);
		}

		public static void SetRewinded(Audio audio)
		{
			if(audio != null)
				SetRewinded(audio.OwnerId + "_" + audio.AudioId);
		}

		public static void SetRewinded(string identifier)
		{
			me.db.SetRewinded(CurrentUserId, CurrentColorsSelection, identifier);
		}
		#endregion

		#region PlayedAudios
		/// <summary>
		/// Played-audio calls are not scoped to a user or colour selection. MainActivity clears
		/// this table when its screen is created.
		/// </summary>
		public static List<string> GetPlayedAudios()
		{
			return me.db.GetPlayedAudios();
		}

		public static void AddPlayedAudio(Audio audio)
		{
			me.db.AddPlayedAudio(audio);
		}

		public static void AddPlayedAudio(string identifier)
		{
			me.db.AddPlayedAudio(identifier);
		}

		public static void ClearPlayedAudiosTable()
		{
			me.db.ClearPlayedAudiosTable();
		}

		public static bool WasPlayThisTime(string identifier)
		{
			return me.db.WasPlayThisTime(identifier);
		}

		/// <summary>
		/// The index is passed through unchanged to set where the identifier goes among the played
		/// audios.
		/// </summary>
		public static void AddPlayedAudioToPlace(string audioIdentifier, int index)
		{
			me.db.AddPlayedAudioToPlace(audioIdentifier, index);
		}
		#endregion
	}
}
