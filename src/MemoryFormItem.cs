/*
 * Holds one memory field's offset, type, length, name and address, read from a list view row or an
 * XML element.
 */
using System;
using System.Windows.Forms;
using System.Xml.Linq;

namespace MirPlugin
{
    public class MemoryFormItem
    {
        public MemoryFormItem() { }
        /// <summary>
        /// Reads subitems 1 to 4; the offset and length text pass through the converter.
        /// </summary>
        public MemoryFormItem(ListViewItem item, Func<object, int> convert)
        {
            offset = convert(item.SubItems[1].Text);
            type = item.SubItems[2].Text;
            length = convert(item.SubItems[3].Text);
            name = item.SubItems[4].Text;
        }
        public MemoryFormItem(
            XElement xe,
            Func<object, int> convert,
            Func<string, string, int> getLen)
        {
            // Missing attributes give null, which is passed unchanged to the callbacks.
            type = xe.Attribute("type")?.Value;
            name = xe.Attribute("name")?.Value;
            offset = convert(xe.Attribute("offset")?.Value);
            var strLen = xe.Attribute("length")?.Value;
            // Length depends on the type as well as the raw length text.
            length = getLen(type, strLen);

        }
        public int length { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays zero until assigned.
        /// </summary>
        public IntPtr address { get; set; }
        public string type { get; set; }
        public int offset { get; set; }
        public string name { get; set; }
    }
}
