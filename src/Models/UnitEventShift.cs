using System;

namespace JalsaLor.Models
{
    /// <summary>
    /// A shift row belongs to an event through UesEveId and to a member through UesMemId.
    /// </summary>
    public class UnitEventShift: BaseModel
    {
        public UnitEventShift(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public UnitEventShift(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "UnitEventShift"; } }
        public override string TablePrefix { get { return "Ues"; } }

        [FetchKey] public int UesId { get; set; }
        public int UesEveId { get; set; }
        public int UesMemId { get; set; }
        /// <summary>
        /// Shifts are listed by title.
        /// </summary>
        [OrderBy] public string UesTitle { get; set; }
        public DateTime UesLastUpdateTime { get; set; }
        public int UesLastUpdateUser { get; set; }
    }
}
