using System;
using System.Collections.Generic;

namespace JalsaLor.Models
{
    public class Message : BaseModel
    {
        /// <summary>
        /// These stored MesFlag values reuse the letters in MessageFlag ("D", "N", "S", "G"), so
        /// the two sets must stay in step.
        /// </summary>
        public const string MesFlagBlocked = "B";               // Message blocked
        public const string MesFlagDeleted = "D";               // Message deleted.  Actual delete done in JSON for group/member Seq
        public const string MesFlagPurge = "P";                 // Delete messages from time of certain group
        public const string MesFlagNewMember = "N";             // Member added to group
        public const string MesFlagStatusChange = "S";          // Member status changed
        public const string MesFlagGroupChange = "G";           // Group was added, deleted, or renamed

        public Message(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public Message(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "Message"; } }
        public override string TablePrefix { get { return "Mes"; } }

        /// <summary>
        /// Contain all the message key tags used in messages
        /// </summary>
        public static class MessageKey
        {
            /// <summary>
            /// These one-letter keys make up the chat payload built by GetDict. Each key must be
            /// unique, because the dictionary initializer throws ArgumentException on a repeated
            /// key.
            /// </summary>
            public const string GroupId = "G";
            public const string Datetime = "D";
            public const string DatetimeSeq = "S";
            public const string ModGroupId = "M";
            public const string Flag = "F";
            public const string Sender = "O";
            public const string Text = "T";
            public const string GroupSeq = "P";
        }

        /// <summary>
        /// Contain all the message flags used in messages
        /// </summary>
        public static class MessageFlag
        {
            public const string DeleteMessage = "D";
            public const string NewMember = "N";
            public const string StatusChange = "S";
            public const string GroupsChange = "G";
        }

        [FetchKey] public int MesGroId { get; set; }
        /// <summary>
        /// MesSeq is a short, so its range is -32768 to 32767.
        /// </summary>
        [FetchKey] public short MesSeq { get; set; }
        public int MesMemId { get; set; }
        public string MesText { get; set; }
        public string MesFlag { get; set; }
        public int MesModGroId { get; set; }   //used when moving a message
        [FetchKey] public DateTime MesSentTime { get; set; }
        public DateTime MesLastUpdateTime { get; set; }
        public int MesLastUpdateUser { get; set; }

        /// <summary>
        /// The "O" round-trip format keeps all seven fractional-second digits and the DateTimeKind
        /// marker. Utc values end in "Z", Local values carry an offset, and Unspecified values
        /// carry neither.
        /// </summary>
        public string GetDatetimeAsString()
        {
            return MesSentTime.ToString("O");   //ISO 8601
        }

        /// <summary>
        /// Parse ISO 8601 datetime string to DateTime
        /// </summary>
        /// <param name="sentTime">String to parse</param>
        /// <returns>DateTime of the sentTime</returns>
        public static DateTime ParseSentDateTime(string sentTime)
        {
            return DateTime.ParseExact(sentTime, "O", null);    //ISO 8601
        }

        /// <summary>
        /// Create a dictionary of Message tags and values used in sending chats
        /// </summary>
        public Dictionary<string, string> GetDict()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { Message.MessageKey.GroupId, this.MesGroId.ToString() },
                { Message.MessageKey.Datetime, this.GetDatetimeAsString() },
                { Message.MessageKey.DatetimeSeq, "0" },
                { Message.MessageKey.ModGroupId, this.MesModGroId.ToString() },
                { Message.MessageKey.Flag, this.MesFlag },
                { Message.MessageKey.Sender, this.MesMemId.ToString() },
                { Message.MessageKey.Text, this.MesText },
            };

            return dict;
        }
    }
}
