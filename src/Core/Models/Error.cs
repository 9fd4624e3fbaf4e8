/*
 * Maps an error payload's error_code and error_msg JSON fields through Newtonsoft.Json.
 */
using System;

using Newtonsoft.Json;

namespace GARRITIX.Core.Models
{
	public class Error
	{
		[JsonProperty("error_code")]
		public int ErrorCode { get; set; }

		[JsonProperty("error_msg")]
		public String ErrorMsg { get; set; }
	}
}
