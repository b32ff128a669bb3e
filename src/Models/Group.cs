/*
 * Model for the Group table, keyed by GroId on Fetch and Delete. GrmReadonly lacks the Gro prefix,
 * so Insert and Update never send it.
 */
using System;

namespace JalsaLor.Models
{
    public class Group : BaseModel
    {
        public Group(string accessToken = "") : base(accessToken) { }
        /// <summary>
        /// BuildObjectList creates query result rows through this constructor shape.
        /// </summary>
        public Group(Member mem, RefreshTokenDelegate del) : base(mem, del) { }
        public override string TableName { get { return "Group"; } }

        public override string TablePrefix { get { return "Gro"; } }

        [FetchKey]
        public int GroId { get; set; }

        public int GroUniId { get; set; }

        public string GroName { get; set; }

        public bool GroAdultOnly { get; set; }

        public int? GroEveId { get; set; }

        [ReadOnlyUI]
        public Int16 GroAdultCount { get; set; }

        public DateTime GroLastUpdateTime { get; set; }

        public int GroLastUpdateUser { get; set; }

        public bool GrmReadonly { get; set; }
    }
}
