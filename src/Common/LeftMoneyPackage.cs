/*
 * Holds one money packet: a share count, the money left, a repeat-claim flag, a list of user
 * names, and a creation time taken from the local clock when it is constructed.
 */
using System.Collections.Generic;
using System;

namespace MirPlugin.Common
{
    public class LeftMoneyPackage
    {
        public bool Repeat { get; set; } = false;
        public List<string> userList = new List<string>();
        public LeftMoneyPackage()
        {
             CreatedOn = DateTime.Now;
        }

        public DateTime CreatedOn { get; set; }

        public int Size { get; set; }

        public double Money { get; set; }
    }
}
