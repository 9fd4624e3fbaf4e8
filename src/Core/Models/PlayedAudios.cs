/*
 * Stores one string key for a played audio, given directly or built from an audio's ids.
 */
namespace GARRITIX.Core.Models
{
    public class PlayedAudios
    {
        public string Identifier { get; set; }

        public PlayedAudios()
        {
           
        }

        public PlayedAudios(string identifier)
        {
            this.Identifier = identifier;
        }

        public PlayedAudios(Audio a)
        {
            // For example, owner 5 and audio 12 give "5_12".
            this.Identifier = a.OwnerId + "_" + a.AudioId;
        }
    }
}
