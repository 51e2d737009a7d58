/*
 * Mirrors one PointAudit ledger row: service, point type, account, signed amount and creation
 * time.
 */
using System;

namespace MirPlugin
{
    public class PointAudit
    {
        public int ID { get; set; }
        public int TypeID { get; set; }
        public int ServiceID { get; set; }
        public string AccountID { get; set; }
        public decimal Balance { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
