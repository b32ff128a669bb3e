using System;

namespace JalsaLor.Models
{
    /// <summary>
    /// A file row with the "Fil" prefix in the "UnitFile" table.
    /// </summary>
    public class UnitFile : BaseModel
    {
        public UnitFile(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public UnitFile(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "UnitFile"; } }
        public override string TablePrefix { get { return "Fil"; } }

        [FetchKey] public int FilId { get; set; }
        /// <summary>
        /// Ordering by unit id groups files by unit, not by title or date.
        /// </summary>
        [OrderBy] public int FilUniId { get; set; }
        public string FilTitle { get; set; }
        public string FilPath { get; set; }
        public string FilDescription { get; set; }
        public DateTime FilLastUpdateTime { get; set; }
        public int FilLastUpdateUser { get; set; }
    }
}
