/*
 * Describes one UnitEventParticipant record: UepEveId and UepMemId together form its fetch key,
 * and the RSVP answer lives in one int field that two properties expose, one as a number and one
 * as the RsvpStatus enum.
 */
using System;

namespace JalsaLor.Models
{
    public class UnitEventParticipant: BaseModel
    {
        /// <summary>
        /// Values start at 1, so a new object whose backing field is still 0 holds no named status.
        /// </summary>
        public enum RsvpStatus
        {
            Yes = 1,
            Maybe = 2,
            No = 3
        }

        public UnitEventParticipant(string accessToken = "") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public UnitEventParticipant(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "UnitEventParticipant"; } }
        public override string TablePrefix { get { return "Uep"; } }

        [FetchKey] public int UepEveId { get; set; }
        [FetchKey] public int UepMemId { get; set; }

        private int _uepRsvpStatus;

        [OrderBy]
        public int UepRsvpStatus
        {
            get { return _uepRsvpStatus; }
            set { _uepRsvpStatus = value; }
        }

        public RsvpStatus UepRsvpStatusValue
        {
            get
            {
                // The cast does no range check: a stored 7 comes back as (RsvpStatus)7, while
                // setting Maybe stores 2.
                return (RsvpStatus)_uepRsvpStatus;
            }
            set
            {
                _uepRsvpStatus = (int)value;
            }
        }

        public DateTime UepLastUpdateTime { get; set; }
        public int UepLastUpdateUser { get; set; }
    }
}
