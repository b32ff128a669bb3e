using System;

namespace JalsaLor.Models
{
    /// <summary>
    /// Stores one image per MimId as raw bytes in the "Mimage" table.
    /// </summary>
    public class Mimage : BaseModel
    {
        public Mimage(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public Mimage(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "Mimage"; } }
        public override string TablePrefix { get { return "Mim"; } }

        [FetchKey] public int MimId { get; set; }
        /// <summary>
        /// This holds the whole image in memory. It may be null when no image has been loaded.
        /// </summary>
        public byte[] MimImage { get; set; }
        public DateTime MimLastUpdateTime { get; set; }
        public int MimLastUpdateUser { get; set; }
    }
}
