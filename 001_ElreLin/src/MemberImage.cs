/*
 * Bundles a Member model with display strings and a loaded profile photo; the details window reads
 * customer_name, profile_photo and member.
 */
using System.Windows.Media.Imaging;
using PVPOSConnect.Models;

namespace ElreLin
{
    public class MemberImage
    {
        public string customer_name { get; set; }
        public string member_discount { get; set; }
        public string giftcard_balance { get; set; }
        public string has_card_on_file { get; set; }
        public BitmapImage profile_photo { get; set; }
        public Member member { get; set; }
    }
}
