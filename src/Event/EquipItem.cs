using System;
using System.Runtime.InteropServices;

namespace MirPlugin.Event
{
    /// <summary>
    /// 身上穿戴的一件物品
    /// </summary>
    public class EquipItem
    {
        public int EquipIndex { get; set; }
        public EquipCustom[] Customs { get; set; }
        public short[] Inlays { get; set; }
        public short[] NewValues { get; set; }
    }

    /// <summary>
    /// 物品的自定义属性,按内存顺序排列
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EquipCustom
    {
        /// <summary>
        /// Sequential layout: three 4-byte ints in this order, 12 bytes, so the field order must
        /// match memory.
        /// </summary>
        public int ValueIndex;
        public int Type;
        public int Value;

        /// <summary>
        /// Copies 12 bytes from addr, which must point at readable memory.
        /// </summary>
        public static EquipCustom Get(IntPtr addr)
        {
            return (EquipCustom)Marshal.PtrToStructure(addr, typeof(EquipCustom));
        }
    }
}
