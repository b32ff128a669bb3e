namespace JalsaLor.Common
{
    /// <summary>
    /// Each QueryJoins comment lists the JoinParm values in call order; Info.RefreshGroups passes
    /// the member id first and null for the rest.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Server side joins called through BaseModel.Join; each takes its JoinParm values in the order given
        /// </summary>
        public enum QueryJoins
        {
            /// <summary>
            /// Info.RefreshGroups reads GrmReadonly from these rows to decide which groups the
            /// member may send to.
            /// </summary>
            GroupByMemId,                   // memId: the member's groups, with the member's GrmReadonly
            MessagesForward,                // groId, seconds since 2000, max, memId: newer messages, oldest first
            MessagesBackward,               // groId, seconds since 2000, max, memId: older messages, newest first
            UnitMembers,                    // uniId: the unit's members
            FamilyMembers,                  // memId: the member and the family linked through YouthParent
            Parents,                        // youth memId: the youth's parents
            ChildrenNeedingPhoneNumbers,    // memId: the member's children without a phone number
            InsertGroupAdultMember,         // groId, memId, readonly, by memId
            DeleteGroupAdultMember,         // groId, memId
            CheckAdultCount                 // groId: the group with its GroAdultCount
        }
    }
}
