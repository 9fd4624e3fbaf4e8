/*
 * Audio track deserialised from JSON, with each property bound to a snake_case key through
 * JsonProperty. Print has an empty body.
 */
using GARRITIX.Core.Data;
using Newtonsoft.Json;

namespace GARRITIX.Core.Models
{
    public class Audio
    {
        [JsonProperty("aid")]
        public long AudioId { get; set; }

        [JsonProperty("owner_id")]
        public long OwnerId { get; set; }

        [JsonProperty("artist")]
        public string Artist { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("lyrics_id")]
        public string LyricsId { get; set; }

        /// <summary>
        /// The integer genre key is mapped to GenreId.
        /// </summary>
        [JsonProperty("genre")]
        public int GenreId { get; set; }

        public void Print()
        {
        }
    }
}
