/*
 * Model for the AuthUser table. Fetch sends AutId as its key, and Login sends AutName and
 * AutPasswordXam, each only when it is non-null. Insert and Update leave AutPasswordXam out when
 * it is null, so an update without a new password does not send it.
 */
using System;

namespace JalsaLor.Models
{
    public class AuthUser : BaseModel
    {
        public AuthUser(string accessToken = "") : base(accessToken) { }

        public override string TableName { get { return "AuthUser"; } }

        public override string TablePrefix { get { return "Aut"; } }

        [FetchKey]
        public string AutId { get; set; }

        public int AutStaId { get; set; }

        [SelectKey]
        public string AutName { get; set; }

        [SelectKey]
        public string AutPasswordXam { get; set; }

        public string AutPasswordMvc { get; set; }

        public string AutEmail { get; set; }

        public bool AutDisabled { get; set; }

        public bool AutEmailConfirmed { get; set; }

        public bool AutInDistrict { get; set; }

        public DateTime AutLockoutEnd { get; set; }

        public int AutAccessFailedCount { get; set; }


        public string AutAccessToken { get; set; }
    }
}
