/*
 * Reply from GetMembers; members stays null if the call failed.
 */
using System.Collections.Generic;

namespace PVPOSConnect.Models
{
    public class MembersResult : GenericResult
    {
        #region Public Proeprties
        public List<Member> members { get; set; }
        #endregion
    }
}
