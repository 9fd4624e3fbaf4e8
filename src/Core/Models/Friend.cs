/*
 * JSON model of a friend entry, mapping uid, names, the photo_50 URL, posting and messaging
 * permissions, and online status through Newtonsoft.Json.
 */
using Newtonsoft.Json;
namespace GARRITIX.Core.Models
{
	public class Friend
	{
		[JsonProperty("uid")]
		public long Id { get; set; }
		[JsonProperty("first_name")]
		public string FirstName { get; set; }
		[JsonProperty("last_name")]
		public string LastName { get; set; }
		[JsonProperty("photo_50")]
		public string PhotoUrl { get; set; }
		[JsonProperty("can_post")]
		public bool CanPost { get; set; }
		[JsonProperty("can_write_private_message")]
		public bool CanWriteMessage { get; set; }
		[JsonProperty("online")]
		public bool Online { get; set; }
	}
}
