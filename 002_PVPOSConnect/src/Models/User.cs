/*
 * User account record nested in Orderinfo.user and serialized together with the order.
 */
using System;

namespace PVPOSConnect.Models
{
    public class User
    {
        #region Public Properties
        /// <summary>
        /// Nearly every value-type field here is nullable, so with serializeObject's null handling
        /// only the fields actually set reach the JSON.
        /// </summary>
        public int? master_customer_no { get; set; }
        public DateTime? last_login { get; set; }
        public int? business_location_no { get; set; }
        public string employee_id { get; set; }
        /// <summary>
        /// send_from is the one non-nullable value, so it is always sent, as false by default.
        /// </summary>
        public bool send_from { get; set; }
        public string welcome_message { get; set; }
        public string user_pin { get; set; }
        public DateTime? last_accessed { get; set; }
        public DateTime? password_expires { get; set; }
        public int? failed_attempts { get; set; }
        public int? company_no { get; set; }
        public int? user_no { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string mobile_number { get; set; }
        public string email { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string permission_level { get; set; }
        public string status { get; set; }
        public DateTime? created_on { get; set; }
        public DateTime? modified_on { get; set; }
        public int? created_by { get; set; }
        #endregion
    }
}
