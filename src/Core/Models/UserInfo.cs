/*
 * JSON model of a user, mapping uid, first and last names, and the photo_50 URL.
 */
using Newtonsoft.Json;

namespace GARRITIX.Core.Models
{
	public class UserInfo
	{
		[JsonProperty("uid")]
		public long Id { get; set; }
		[JsonProperty("first_name")]
		public string FirstName { get; set; }
		[JsonProperty("last_name")]
		public string LastName { get; set; }
		[JsonProperty("photo_50")]
		public string PhotoUrl { get; set; }
	}
}
