/*
 * Newtonsoft.Json models for artist data: a name, band members, a URL, sized images and a bio,
 * each mapped from a lowercase JSON key. The Print methods form a tree from ArtistInfo down to its
 * parts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARRITIX.Core.Models
{
	public class ArtistInfo
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("bandmembers")]
		public Members BandMembers { get; set; }

		[JsonProperty("url")]
		public string LastFmUrl { get; set; }

		[JsonProperty("image")]
		public IList<ImageUrl> Images { get; set; }

		[JsonProperty("bio")]
		public Bio ArtistBio { get; set; }

		public void Print()
		{
			// Each part is null-checked before delegating, so a partly filled artist can still be
			// printed.
			if (BandMembers != null)
				BandMembers.Print ();
			if (Images != null) {
				foreach(var a in Images)
					a.Print ();
			}
			if (ArtistBio != null)
				ArtistBio.Print ();
		}
	}

	public class Bio {
		[JsonProperty ("summary")]
		public string Summary;

		[JsonProperty("placeformed")]
		public string PlaceFormed;

		[JsonProperty("yearformed")]
		public string YearFormed;

		public void Print()
		{
		}
	}


	public class ImageUrl
	{
		/// <summary>
		/// The image address comes from the "#text" key, next to its size label.
		/// </summary>
		[JsonProperty("#text")]
		public string Url { get; set; }
		[JsonProperty("size")]
		public string Size { get; set; }

		public void Print()
		{
		}
	}

    public class Members
    {
        [JsonProperty("member")]
        public IList<Member> GroupMembers { get; set; }

        public void Print()
        {
			// Unlike ArtistInfo.Print, this loop needs GroupMembers to be non-null.
			foreach(Member m in GroupMembers){
			}
        }
    }

    public class Member
    {
        [JsonProperty("name")]
        public string Name { get; set; }
		[JsonProperty("yearfrom")]
		public string YearFrom { get; set; }
		[JsonProperty("yearto")]
		public string YearTo { get; set; }
    }
}
