/*
 * Full customer record in the members list of MembersResult. Newtonsoft.Json fills it by matching
 * the snake_case property names to the JSON keys exactly as written.
 */
using System;
using System.Collections.Generic;

namespace PVPOSConnect.Models
{
    [Serializable]
    public class Member
    {
        #region Public Properties
        public int customer_no { get; set; }
        public int company_no { get; set; }
        public int business_location_no { get; set; }
        public string membership_id { get; set; }
        public string membership_title { get; set; }
        public string customer_name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string city { get; set; }
        public string zip_code { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public decimal member_discount { get; set; }
        public decimal giftcard_balance { get; set; }
        public decimal house_account_balance { get; set; }
        public bool has_card_on_file { get; set; }
        public bool is_house_account { get; set; }
        public string profile_photo { get; set; }
        /// <summary>
        /// The type cannot hold null, so a key absent from the JSON leaves these at
        /// DateTime.MinValue.
        /// </summary>
        public DateTime birthdate { get; set; }
        public DateTime anniversary { get; set; }
        /// <summary>
        /// These collections stay null when the JSON omits them, so check them for null before
        /// iterating.
        /// </summary>
        public List<DateTime> visits { get; set; }
        public List<string> purchases { get; set; }
        public Dictionary<string, string> attributes { get; set; }
        public List<Note> notes { get; set; }
        #endregion
    }
}
