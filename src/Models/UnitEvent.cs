/*
 * Describes one record of the UnitEvent table, whose columns carry the Eve prefix rather than one
 * taken from the table name; EveId is its fetch key and EveWhenDateTime its only OrderBy field.
 */
using System;

namespace JalsaLor.Models
{
    public class UnitEvent : BaseModel
    {
        public UnitEvent(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public UnitEvent(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "UnitEvent"; } }
        public override string TablePrefix { get { return "Eve"; } }

        [FetchKey] public int EveId { get; set; }
        public int EveUniId { get; set; }

        public string EveTitle { get; set; }
        public string EveWhere { get; set; }
        public string EveMeetAt { get; set; }
        public string EveDescription { get; set; }
        /// <summary>
        /// Decimal keeps a cost such as 12.50 exact, without the base-2 rounding a double would
        /// add.
        /// </summary>
        public decimal EveCost { get; set; }

        [OrderBy] public DateTime EveWhenDateTime { get; set; }
        /// <summary>
        /// Unlike the reminder and cutoff times below, start and end are not nullable, so an unset
        /// value reads as DateTime.MinValue.
        /// </summary>
        public DateTime EveEndDateTime { get; set; }

        public DateTime? EveReminderDateTime1 { get; set; }
        public DateTime? EveReminderDateTime2 { get; set; }
        public DateTime? EveReminderDateTime3 { get; set; }

        public DateTime? EveLastReminderDateTime { get; set; }
        public DateTime? EveCutoffDateTime { get; set; }

        public DateTime EveLastUpdateTime { get; set; }
        public int EveLastUpdateUser { get; set; }
        public bool EveWeeklyMeeting { get; set; }
    }
}
