/*
 * Wraps a JSON "artist" list; Print needs artists to be non-null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GARRITIX.Core.Models
{
	public class SimilarArtists
	{
		[JsonProperty("artist")]
		public IList<ArtistInfo> artists;

		public string error;

		public void Print()
		{
			foreach (var a in artists) {
				a.Print ();
			}
		}
	}
}
