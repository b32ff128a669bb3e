using System;

namespace JalsaLor.Models
{
    /// <summary>
    /// A link row between a youth and a parent, both of them Member ids.
    /// </summary>
    public class YouthParent : BaseModel
    {
        public YouthParent(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public YouthParent(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "YouthParent"; } }
        public override string TablePrefix { get { return "You"; } }

        /// <summary>
        /// The key covers both ids, so a youth can have several parents and each pair appears only
        /// once.
        /// </summary>
        [FetchKey] public int YouMemId { get; set; }
        [FetchKey] public int YouParentMemId { get; set; }
        public DateTime YouLastUpdateTime { get; set; }
        public int YouLastUpdateUser { get; set; }
    }
}
