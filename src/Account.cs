/*
 * Holds one Account row: a user's stored balance for one point type.
 */
using System;

namespace MirPlugin
{
    public class Account
    {
        public int ID { get; set; }
        public int TypeID { get; set; }
        public string AccountID { get; set; }
        public decimal Balance { get; set; }
        public DateTime UpdateOn { get; set; }
    }
}
