using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration.Attributes;

namespace JalsaLor.Models
{
    /// <summary>
    /// A Member row in the "Member" table. Its columns share the "Mem" prefix returned by
    /// TablePrefix.
    /// </summary>
    public class Member : BaseModel
    {
        public Member(string accessToken="") : base(accessToken)
        {
        }

        /// <summary>
        /// Constructor with a Member and a delegate to refresh an expired token
        /// </summary>
        /// <param name="mem">Member making the call</param>
        /// <param name="del">RefreshToken delegate</param>
        public Member(Member mem, BaseModel.RefreshTokenDelegate del) : base(mem, del)
        {
        }

        public override string TableName { get { return "Member"; } }
        public override string TablePrefix { get { return "Mem"; } }

        [FetchKey] public int MemId {get; set;}
        [Encrypt] [OrderBy] public string MemLast { get; set; }
        public string MemTitle { get; set; }
        [Encrypt] [OrderBy] public string MemFirst { get; set; }
        [Encrypt] [WriteOnly] public string MemPassword { get; set; }
        [WriteOnly] public string MemToken { get; set; }
        [WriteOnly] public string MemPhoneIndex { get; set; }
        [Encrypt] [WriteOnlyYouth] public string MemPhoneEncrypted { get; set; }
        public string MemPosition { get; set; }
        [Encrypt] public string MemAddress { get; set; }
        public string MemCity { get; set; }
        public string MemState { get; set; }
        public string MemZip { get; set; }
        public string MemPatrol { get; set; }

        public short MemGrade { get; set; }
        [Encrypt] public string MemEmail { get; set; }
        public int MemUniId { get; set; }
        public int? MemImgNo { get; set; }
        public bool MemAdult { get; set; }
        public bool MemChatmaster { get; set; }
        public bool MemHasYP { get; set; }
        public bool MemReadOnly { get; set; }
        public bool MemCopyInParents { get; set; }
        /// <summary>
        /// Indicates whether or not member is on moderation.  If so, will not be allowed
        /// to send any messages and will not be visible to other members.
        /// </summary>
        public bool MemOnModeration { get; set; }

        /// <summary>
        /// These numbers are the ints stored in MemGender. Zero and anything above 3 have no named
        /// value.
        /// </summary>
        public enum Gender
        {
            Female = 1,
            Male = 2,
            Other = 3
        }

        /// <summary>
        /// This is the single backing field for both MemGender and MemGenderValue, so setting
        /// either one changes the other.
        /// </summary>
        private int? _memGender;

        /// <summary>
        /// The int value for the member's sex as stored in the database
        /// </summary>
        public int? MemGender
        {
            get
            {
                return _memGender;
            }
            set
            {
                _memGender = value;
            }
        }

        /// <summary>
        /// The Gender enum value for the member's sex as stored in the database
        /// </summary>
        public Gender? MemGenderValue
        {
            get
            {
                // A null stored value stays null rather than becoming a default Gender.
                if (_memGender == null) return null;
                // The cast is unchecked, so a stored 4 yields (Gender)4 and not an error.
                return (Gender)_memGender;
            }
            set
            {
                // Assigning null clears the stored int.
                _memGender = (int?)value;
            }
        }
        public DateTime? MemLastWindowsAccessTime { get; set; }
        public DateTime? MemLastAuditTime { get; set; }
        public DateTime? MemLastTokenExpirationTime { get; set; }
        public DateTime? MemBirthDate { get; set; }
        public DateTime MemLastUpdateTime { get; set; }
        public int MemLastUpdateUser { get; set; }
        public bool ShowDeleteOnMemberPage { get; set; } //local variable do not send
        public string MemVersion { get; set; }
        /// <summary>
        /// String concatenation treats null as empty. A member with MemFirst "Ann" and a null
        /// MemLast shows as "Ann ".
        /// </summary>
        public string PageTitleDisplayName { get { return MemFirst + " " + MemLast; } }

        /// <summary>
        /// Every element must be a Member, or the casts throw InvalidCastException.
        /// </summary>
        public override List<object> SortList(List<object> queryList)
        {
            // The second OrderBy becomes the primary key, and because OrderBy is stable, first
            // names stay sorted within equal last names. For example, Ann Lee, Bob Cho and Al Lee
            // sort to Bob Cho, Al Lee, Ann Lee.
            return queryList.OrderBy(o => ((Member)o).MemFirst).OrderBy(o => ((Member)o).MemLast).ToList();
        }
    }
}
