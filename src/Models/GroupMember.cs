/*
 * Model for the GroupMember table; Fetch and Delete send GrmGroId and GrmMemId together as keys.
 * When GrmLastViewDateTime has a value, UpIn formats it like any DateTime; when it is null, UpIn
 * sends ∅.
 */
using System;

namespace JalsaLor.Models
{
    public class GroupMember : BaseModel
    {
        public GroupMember(string accessToken = "") : base(accessToken) { }
        public GroupMember(Member mem, RefreshTokenDelegate del) : base(mem, del) { }
        public override string TableName { get { return "GroupMember"; } }

        public override string TablePrefix { get { return "Grm"; } }

        [FetchKey]
        public int GrmGroId { get; set; }

        [FetchKey]
        public int GrmMemId { get; set; }

        public bool GrmReadonly { get; set; }

        public DateTime? GrmLastViewDateTime { get; set; }

        public DateTime GrmLastUpdateTime { get; set; }

        public int GrmLastUpdateUser { get; set; }

        public bool GrmMemAdult { get; set; }

    }
}
