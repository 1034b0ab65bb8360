/*
 * Runs one member search from the command line and prints each member with their discount and
 * gift-card balance. It exits 2 for too few arguments, 1 when the search fails and 0 otherwise.
 */
using System;

namespace PVPOSConnect.Example
{
    /// <summary>
    /// Searches the membership platform's members: Example.exe host auth_id company user pass search
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.WriteLine("Usage: Example.exe host auth_id company user pass search");
                return 2;
            }
            // int.Parse throws a FormatException when the company argument is not a number.
            var service = new POSService(args[0], args[1], int.Parse(args[2]), args[3], args[4], null);
            var result = service.GetMembers(args[5]);
            if (!result.success)
            {
                Console.WriteLine("Search failed: " + result.reason + " " + result.message);
                return 1;
            }
            foreach (var member in result.members)
                Console.WriteLine($"{member.customer_name} #{member.membership_id} discount {member.member_discount:P0} gift card {member.giftcard_balance:0.00}");
            Console.WriteLine(result.members.Count + " member(s) found");
            return 0;
        }
    }
}
