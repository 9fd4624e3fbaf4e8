/*
 * SQLite row recording, for a user and a colour selection, one audio track and whether it was
 * liked, disliked or rewound.
 */
using GARRITIX.Core.Data;
using SQLite;

namespace GARRITIX.Core.Models
{
    public class SavedAudioData
    {
        /// <summary>
        /// Auto-incrementing primary key, stored in the _id column.
        /// </summary>
        [Column("_id")]
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public long UserId { get; set; }

        public int ColorSelection { get; set; }

        public string AudioIdentifier { get; set; }

        public bool Like { get; set; }

        public bool Dislike { get; set; }

        public bool Rewinded { get; set; }
        /// <summary>
        /// Parameterless constructor, which SQLite needs to create instances when reading rows.
        /// </summary>
        public SavedAudioData()
        {
        }

        public SavedAudioData(long userId, int colorSelection, Audio audio)
        {
            UserId = userId;

            ColorSelection = colorSelection;

            // The identifier joins owner and audio ids with an underscore; for example, owner 5
            // and aid 42 give "5_42".
            AudioIdentifier = audio.OwnerId + "_" + audio.AudioId;

            Like = false;

            Dislike = false;

            Rewinded = false;
        }
        /// <summary>
        /// Takes an already-formed identifier; like, dislike and rewind start as false, as in the
        /// other constructor.
        /// </summary>
        public SavedAudioData(long userId, int colorSelection, string audioIdentifier)
        {
            UserId = userId;

            ColorSelection = colorSelection;

            AudioIdentifier = audioIdentifier;

            Like = false;

            Dislike = false;

            Rewinded = false;
        }
    }
}
