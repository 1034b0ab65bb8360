/*
 * Dated note attached to a Member, read from its notes array.
 */
using System;

namespace PVPOSConnect.Models
{
    public class Note
    {
        #region Public Properties
        public DateTime created_on { get; set; }
        public string type { get; set; }
        public string details { get; set; }
        #endregion
    }
}
