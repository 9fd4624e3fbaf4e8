/*
 * SQLite-mapped settings row that holds the access token, user id, photo URL and genres as a
 * comma-separated string of codes.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace GARRITIX.Core.Models
{
	public class Settings
	{
		[Column("_id")]
		[PrimaryKey]
		[AutoIncrement]
		public int ID { get; set;  }

		public string AccessToken { get; set;  }
		public long UserId { get; set;  }
		public string Genres { get; set;  }
		public string PhotoUrl { get; set;  }
		public Settings(string accessToken, long userId) 
		{
			AccessToken = accessToken;
			UserId = userId;
		}

		public void SetGenres(List<int> intGenres)
		{
			// C# concatenation treats a null Genres as empty, so a null value needs no reset. An
			// empty input list leaves "" or null unchanged.
			if (Genres != null && Genres.Length > 0) {
				Genres = "";
			}

			if (intGenres.Count == 0) {
				return;
			}

			// Every code but the last gets a trailing comma, so [3,7,12] becomes "3,7,12".
			foreach (int g in intGenres.Take (intGenres.Count - 1)) {
				Genres += g + ",";
			}

			Genres += intGenres.LastOrDefault();
		}

		public Settings() {}
		public Settings(string url) {
			// Parsing works on the text after the first '#', and stops with empty defaults if
			// nothing follows it. The token and user id are sliced from fixed offsets around the
			// '&' separators.
			string subUrl = url.Substring(url.IndexOf("#")+1);
			if (subUrl == null || subUrl.Length == 0) { return; }
			string other = subUrl.Substring(subUrl.IndexOf("&")+1);

			AccessToken = subUrl.Substring(13,subUrl.Length - 13 - other.Length-1);
			UserId = long.Parse(other.Substring(other.IndexOf("&")+9));
		}
	}
}
