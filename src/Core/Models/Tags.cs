/*
 * JSON models for a "tag" list of named, linked tags; Tags.Print needs SingleTags to be non-null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GARRITIX.Core.Models
{
	public class Tag {
		[JsonProperty("name")]
		public string Name;

		[JsonProperty("url")]
		public string Url;

		public void Print()
		{
		}
	}

	public class Tags {
		[ JsonProperty("tag")]
		public IList<Tag> SingleTags;
		public void Print()
		{
			foreach (var t in SingleTags)
				t.Print ();
		}
	}
}
