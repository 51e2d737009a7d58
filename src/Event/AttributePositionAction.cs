using System;
using System.Runtime.InteropServices;

namespace MirPlugin.Event
{
    /// <summary>
    /// One field of the host's ability record. Get and Set use the working record (currentPtr),
    /// which the host rebuilds from the base record on every recalculation, so a bonus written
    /// there is never added twice. DataType is the field's width in bytes: 1, 2, 8, else 4.
    /// </summary>
    public class AttributePositionAction
    {
        public int ID { get; set; }
        public AttributePositionEnum EnumType { get; set; }
        public int HumanOffset { get; set; }
        public int CurrentHumanOffset { get; set; }
        public int DataType { get; set; }
        public int HandleOffset { get; set; }

        public int? Get(IntPtr basePtr, IntPtr currentPtr)
        {
            if (currentPtr == IntPtr.Zero) return null;
            switch (DataType)
            {
                case 1: return Marshal.ReadByte(currentPtr, CurrentHumanOffset);
                case 2: return Marshal.ReadInt16(currentPtr, CurrentHumanOffset);
                case 8: return (int)Marshal.ReadInt64(currentPtr, CurrentHumanOffset);
                default: return Marshal.ReadInt32(currentPtr, CurrentHumanOffset);
            }
        }

        public void Set(IntPtr basePtr, IntPtr currentPtr, int value)
        {
            if (currentPtr == IntPtr.Zero) return;
            switch (DataType)
            {
                case 1: Marshal.WriteByte(currentPtr, CurrentHumanOffset, (byte)value); break;
                case 2: Marshal.WriteInt16(currentPtr, CurrentHumanOffset, (short)value); break;
                case 8: Marshal.WriteInt64(currentPtr, CurrentHumanOffset, value); break;
                default: Marshal.WriteInt32(currentPtr, CurrentHumanOffset, value); break;
            }
        }
    }
}
