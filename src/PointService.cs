/*
 * Describes one point service: its name, its point type and the multiplier applied to raw points.
 */
using System;

namespace MirPlugin
{
    public class PointService
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int TypeID { get; set; }
        public decimal Calculation { get; set; }
        public PointType Type { get; set; }
    }
}
