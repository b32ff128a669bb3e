/*
 * Model for the Log table, keyed by LogId on Fetch and Delete; after Insert or Update, UpIn copies
 * the returned LogId, LogLastUpdateTime and LogLastUpdateUser back.
 */
using System;

namespace JalsaLor.Models
{
    public class Log : BaseModel
    {
        public Log(string accessToken = "") : base(accessToken) { }
        public Log(Member mem, RefreshTokenDelegate del) : base(mem, del) { }

        public override string TableName { get { return "Log"; } }

        public override string TablePrefix { get { return "Log"; } }

        [FetchKey]
        public int LogId { get; set; }

        public string LogData { get; set; }

        public DateTime LogLastUpdateTime { get; set; }

        public int LogLastUpdateUser { get; set; }
    }
}
