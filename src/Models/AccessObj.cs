/*
 * Model for the AccessObj table. It marks no FetchKey, so Access sends no key fields, only the
 * empty name-value pair the base class appends.
 */
using System;

namespace JalsaLor.Models
{
    public class AccessObj : BaseModel
    {
        public AccessObj(string accessToken = "") : base(accessToken) { }

        public override string TableName { get { return "AccessObj"; } }

        public override string TablePrefix { get { return "Acc"; } }

        public DateTime AccGoodUntil { get; set; }

        public int AccMemId { get; set; }

        public int AccUniId { get; set; }

        public bool AccMemAdult { get; set; }
    }
}
