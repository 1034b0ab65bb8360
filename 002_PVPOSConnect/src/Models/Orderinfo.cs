/*
 * Header of an Order, serialized as its order_info object: who placed it, where it came from, its
 * totals and its status flags.
 */
using System;

namespace PVPOSConnect.Models
{
    public class Orderinfo
    {
        #region Public Properties
        //service fields
        public int business_location_no { get; set; }
        public string external_order_no { get; set; }
        public string order_via { get; set; }

        //customer fields
        public int customer_no { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string mobile_number { get; set; }
        public string customer_reference { get; set; }

        //order fields
        public DateTime order_date { get; set; }
        public string order_status { get; set; }
        /// <summary>
        /// Each total is set on its own; nothing here checks that order_total agrees with the sub,
        /// shipping, tax, tip and discount totals.
        /// </summary>
        public decimal order_total { get; set; }
        public decimal sub_total { get; set; }
        public decimal shipping_total { get; set; }
        public decimal tax_total { get; set; }
        public decimal discount_total { get; set; }
        public decimal tip_total { get; set; }
        public string sessionID { get; set; }
        public string ip_address { get; set; }

        public int company_no { get; set; }
        /// <summary>
        /// Because it is nullable, serializeObject drops authenticate_no from the JSON when it is
        /// null. The int fields around it are always sent, as 0 when unset.
        /// </summary>
        public int? authenticate_no { get; set; }
        public int order_no { get; set; }
        public string order_note { get; set; }
        /// <summary>
        /// The flag fields are ints, not bools, so they serialize as numbers.
        /// </summary>
        public int flag_paid { get; set; }
        public int flag_verified { get; set; }
        public int flag_pulled { get; set; }
        public int flag_shipped { get; set; }
        public int flag_completed { get; set; }
        public int flag_followup { get; set; }
        public int flag_returned { get; set; }
        public int flag_modified { get; set; }
        public string order_source { get; set; }
        /// <summary>
        /// A bool is never null, so updateIfExists is sent as false unless it is set.
        /// </summary>
        public bool updateIfExists { get; set; }

        /// <summary>
        /// Left out of the request entirely when null.
        /// </summary>
        public User user { get; set; }
        #endregion
    }
}
