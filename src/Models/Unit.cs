/*
 * Describes one record of the Unit table as a BaseModel subclass: it names the table and its
 * column prefix, marks UniId as the fetch key, and otherwise holds plain data with no logic of its
 * own.
 */
using System;

namespace JalsaLor.Models
{
    public class Unit : BaseModel
    {
        /// <summary>
        /// The token defaults to an empty string, so a Unit can be built with no arguments; the
        /// value is passed straight to BaseModel.
        /// </summary>
        public Unit(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public Unit(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        /// <summary>
        /// Every property name below starts with this prefix.
        /// </summary>
        public override string TableName { get { return "Unit"; } }
        public override string TablePrefix { get { return "Uni"; } }

        [FetchKey] public int UniId { get; set; }
        public string UniName { get; set; }
        public string UniContactName { get; set; }
        public string UniAddress { get; set; }
        public string UniCity { get; set; }
        public string UniState { get; set; }
        public string UniZip { get; set; }
        public string UniPhone { get; set; }
        public string UniEmail { get; set; }

        public DateTime UniFilesLastUpdate { get; set; }
        public DateTime UniEventsLastUpdate { get; set; }
        public DateTime UniLastGradePromote { get; set; }

        public byte UniAuditReq { get; set; }
        public int UniImageNo { get; set; }

        public int UniGroId { get; set; }
        public int UniGroModId { get; set; }

        public DateTime UniLastUpdateTime { get; set; }
        public int UniLastUpdateUser { get; set; }
    }
}
