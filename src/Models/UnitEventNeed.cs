using System;

namespace JalsaLor.Models
{
    /// <summary>
    /// A need row belongs to an event through UenEveId and to a member through UenMemId.
    /// </summary>
    public class UnitEventNeed: BaseModel
    {
        public UnitEventNeed(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public UnitEventNeed(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "UnitEventNeed"; } }
        public override string TablePrefix { get { return "Uen"; } }

        [FetchKey] public int UenId { get; set; }
        public int UenEveId { get; set; }
        public int UenMemId { get; set; }
        /// <summary>
        /// Needs are listed by title.
        /// </summary>
        [OrderBy] public string UenTitle { get; set; }
        public DateTime UenLastUpdateTime { get; set; }
        public int UenLastUpdateUser { get; set; }
    }
}
