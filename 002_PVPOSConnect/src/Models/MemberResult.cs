/*
 * Reply from POSService.GetMember. It holds a flat subset of Member's fields next to the
 * GenericResult status fields, all read from one JSON object.
 */
namespace PVPOSConnect.Models
{
    public class MemberResult : GenericResult
    {
        #region Public Proeprties
        public int customer_no { get; set; }
        public int company_no { get; set; }
        public int business_location_no { get; set; }
        public string membership_id { get; set; }
        public string customer_name { get; set; }
        public decimal member_discount { get; set; }
        public decimal giftcard_balance { get; set; }
        public decimal house_account_balance { get; set; }
        public bool has_card_on_file { get; set; }
        public bool is_house_account { get; set; }
        #endregion
    }
}
