/*
 * A Windows Forms tool that reads and writes raw memory of the current process at a base address
 * plus a base offset typed by the user. The first tab dumps a run of bytes and compares them with
 * a saved snapshot, marking changed bytes in red. The second tab keeps a list of typed fields
 * (int, short, byte, string, long), each at an offset from the base, which can be added by hand,
 * imported from or exported to XML, and overwritten in place. Both tabs re-read the base and
 * offset text boxes on each action and rewrite them with the parsed numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace MirPlugin
{
    public class Memory : Form
    {
        private IContainer components;
        private TextBox txt_ba;
        private Label label1;
        private Label label2;
        private TextBox txt_bo;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ListView lstData;
        private ListView lst_bytes;
        private Button button4;
        private Button button2;
        private Button button1;
        private Button button3;
        private TextBox txt_len;
        private Label label5;
        private TextBox txt_io;
        private Label label4;
        private ComboBox cb_type;
        private Label label3;
        private Button button5;
        private TextBox txt_length;
        private Label label6;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem insertToolStripMenuItem;
        private ToolStripMenuItem SaveCacheStripMenuItem;
        private Button button6;
        private TextBox textBox1;
        private Label label7;
        private ContextMenuStrip contextMenuStrip2;
        private ToolStripMenuItem updateToolStripMenuItem;
        private TextBox txt_name;
        private Label label8;

        /// <summary>
        /// Released in Memory_FormClosed with Marshal.FreeHGlobal when non-zero, so any value
        /// assigned here must come from Marshal.AllocHGlobal and is owned by the form from then on.
        /// </summary>
        public IntPtr testAddress { get; set; } = IntPtr.Zero;
        /// <summary>
        /// Field definitions shown on the second tab; UpdateList rewrites each item's address from
        /// it, and every add or import replaces it with a copy sorted by offset.
        /// </summary>
        public List<MemoryFormItem> items { get; set;} = new List<MemoryFormItem>();
        /// <summary>
        /// Byte values keyed by absolute address, filled by the SaveCache menu item and read by
        /// button5_Click as the "oldvalue" column.
        /// </summary>
        Dictionary<IntPtr, string> snapshot = new Dictionary<IntPtr, string>();
        public Memory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The last column of each list takes the remaining width minus 20 pixels, e.g. 604 - 230 =
        /// 374 for lst_bytes. Setting SelectedIndex to 0 fires cb_type_SelectedIndexChanged_1,
        /// which already sets txt_len to "4" for "int".
        /// </summary>
        private void Memory_Load(object sender, EventArgs e)
        {
            lst_bytes.View = View.Details;
            lst_bytes.FullRowSelect = true;
            lst_bytes.MultiSelect = true;
            lst_bytes.Columns.Add("address", 80);
            lst_bytes.Columns.Add("offset", 80);
            lst_bytes.Columns.Add("value", 50);
            lst_bytes.Columns.Add("oldvalue", lst_bytes.Width - 230);

            lstData.View = View.Details;
            lstData.FullRowSelect = true;
            lstData.MultiSelect = false;
            lstData.Columns.Add("address", 80);
            lstData.Columns.Add("offset", 50);
            lstData.Columns.Add("type", 70);
            lstData.Columns.Add("length", 50);
            lstData.Columns.Add("name", 120);
            lstData.Columns.Add("value", lstData.Width - 390);          
            cb_type.Items.Add("int");
            cb_type.Items.Add("short");
            cb_type.Items.Add("byte");
            cb_type.Items.Add("string");
            cb_type.Items.Add("long");
            cb_type.SelectedIndex = 0;
            button6.Enabled = false;
            txt_io.Text = "0";
        }
       
        /// <summary>
        /// Returns a new zero-filled array of the given length with source copied to its start,
        /// plus the number of bytes copied; e.g. 3 source bytes and length 5 give [s0, s1, s2, 0,
        /// 0] and 3. Throws when source is longer than length.
        /// </summary>
        private Tuple<byte[],int> CopyBytes(byte[] source,int length)
        {
            if (source.Length > length)
            {
                throw new Exception("source length large result");
            }
            byte[] result = new byte[length];
            for (int i = 0; i < source.Length; i++)
            {
                result[i] = source[i];
            }
            return new Tuple<byte[], int>(result, source.Length);
        }
        /// <summary>
        /// 进入转换
        /// </summary>
        public int ConvertInt(object obj)
        {
            // Null, empty or unparseable text gives 0. Parsing goes through decimal with the
            // current culture, so "12.7" becomes 12 by truncation, and a value outside the int
            // range throws OverflowException on the cast.
            if (obj == null)
                return 0;

            string txt = obj.ToString();
            if (string.IsNullOrEmpty(txt))
                return 0;
            decimal parsed = 0;
            if (decimal.TryParse(txt, out parsed))
            {
                return (int)parsed;
            }
            return 0;
        }

        /// <summary>
        /// Same parsing as ConvertInt, truncated to long, so values beyond the int range survive
        /// for the "long" field type.
        /// </summary>
        public long ConvertLong(object obj)
        {
            if (obj == null)
                return 0L;

            string txt = obj.ToString();
            if (string.IsNullOrEmpty(txt))
                return 0L;
            decimal parsed = 0;
            if (decimal.TryParse(txt, out parsed))
            {
                return (long)parsed;
            }
            return 0L;
        }
        /// <summary>
        /// 设置装备地址
        /// </summary>
        public void SetEquipAddress(IntPtr address, int offset)
        {
            // The text boxes are set through Invoke so this can be called from a thread other than
            // the UI thread; the address is shown in decimal as a 32-bit number.
            Action<string> actionBa = delegate (string ba)
            {
                txt_ba.Text = ba;
            };
            Action<string> actionBo = delegate (string bo)
            {
                txt_bo.Text = bo;
            };

            txt_ba.Invoke(actionBa,address.ToInt32().ToString());
            txt_ba.Invoke(actionBo, offset.ToString());
        }

        /// <summary>
        /// Each item's address is recomputed as base + base offset + item offset, e.g. base 1000,
        /// base offset 16 and item offset 4 give 1020; a base of 0 gives IntPtr.Zero, which
        /// GetValue shows as an empty value. The whole body runs through this.Invoke, so the import
        /// thread can call it.
        /// </summary>
        private void UpdateList()
        {
            Action action = delegate ()
            {
                int ba = ConvertInt(txt_ba.Text);
                int bo = ConvertInt(txt_bo.Text);
                if(ba.ToString() != txt_ba.Text)
                {
                    txt_ba.Text = ba.ToString();
                }
                if(bo.ToString() != txt_bo.Text)
                {
                    txt_bo.Text = bo.ToString();
                }
                lstData.Items.Clear();

                foreach (MemoryFormItem item in this.items)
                {
                    item.address = ba == 0 ? IntPtr.Zero : IntPtr.Add(new IntPtr(ba), bo + item.offset);
                    ListViewItem viewItem = new ListViewItem(item.address.ToInt32().ToString());
                    viewItem.SubItems.Add(item.offset.ToString());
                    viewItem.SubItems.Add(item.type);
                    viewItem.SubItems.Add(item.length.ToString());
                    viewItem.SubItems.Add(item.name);
                    viewItem.SubItems.Add(GetValue(item));
                    lstData.Items.Add(viewItem);
                }
            };
            this.Invoke(action);
        }
        /// <summary>
        /// Copies item.length bytes from item.address and decodes them by type in machine byte
        /// order; e.g. bytes 01 00 00 00 read as "int" give "1" on a little-endian machine. Strings
        /// use Encoding.Default over all the bytes, and an unknown type gives an empty string.
        /// </summary>
        private string GetValue(MemoryFormItem item)
        {
            string result = string.Empty;
            if (item.address == IntPtr.Zero)
                return result;

            IntPtr ptr = item.address;
            byte[] resultBytes = new byte[item.length];
            Marshal.Copy(ptr, resultBytes, 0, resultBytes.Length);
            Encoding encoding = Encoding.Default;
            switch (item.type)
            {
                case "int":
                    result = BitConverter.ToInt32(resultBytes, 0).ToString();
                    break;
                case "short":
                    result = BitConverter.ToInt16(resultBytes, 0).ToString();
                    break;
                case "byte":
                    result = resultBytes[0].ToString();
                    break;
                case "string":
                    return encoding.GetString(resultBytes);
                case "long":
                    result = BitConverter.ToInt64(resultBytes, 0).ToString();
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Fixed types map to their byte size; "string" uses the typed length when it parses above
        /// zero, e.g. "12" gives 12 while "", "0" or "abc" give 1; any other type gives 0.
        /// </summary>
        private int GetLength(string type, string len)
        {
            switch (type)
            {
                case "int":
                    return 4;
                case "short":
                    return 2;
                case "byte":
                    return 1;
                case "string":
                    if (!string.IsNullOrEmpty(len))
                    {
                        if (ConvertInt(len) > 0)
                        {
                            return ConvertInt(len);
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                case "long":
                    return 8;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Frees the test block once when the form closes; reads of items that point into that
        /// block are invalid afterwards.
        /// </summary>
        private void Memory_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (testAddress != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(testAddress);
            }
        }

        /// <summary>
        /// The dialog runs on its own STA background thread because OpenFileDialog needs a
        /// single-threaded apartment; the text box and list are then updated through Invoke.
        /// Imported items are sorted by offset and replace the whole list.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            Action action = delegate ()
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "*.xml|*.xml";
                openFileDialog.Multiselect = false;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // A file that cannot be read is logged; the list stays as it was.
                    try
                    {
                        var xe = XElement.Load(openFileDialog.FileName);
                         items = xe.Elements("item").Select(s =>
                         {
                             return new MemoryFormItem(s, ConvertInt,GetLength);
                         }).OrderBy(s=>s.offset).ToList();
                        // The export writes no base element. A missing base element or offset
                        // attribute reaches ConvertInt as null, which gives 0.
                        int bo = ConvertInt(xe.Element("base")?.Attribute("offset")?.Value);
                        Action action2 = delegate ()
                        {
                            txt_bo.Text = bo.ToString();
                        };
                        txt_bo.Invoke(action2);
                        UpdateList();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Warn("import memory items, ex:" + ex.Message);
                    }
                }
            };
            Thread startThread = new Thread(new ThreadStart(action));
            startThread.IsBackground = true;
            startThread.SetApartmentState(ApartmentState.STA);
            startThread.Start();
        }


        private void button3_Click_1(object sender, EventArgs e)
        {
            UpdateList();
        }


        /// <summary>
        /// The length and offset text boxes are rewritten with the parsed values, so a bad entry is
        /// visibly replaced, e.g. an offset "x" becomes "0". The list is re-sorted by offset after
        /// adding, so rows always appear in offset order.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            //添加项目
            MemoryFormItem item = new MemoryFormItem();
            // The length comes from GetLength: the type's size, or for a string the typed length.
            item.length = GetLength(cb_type.SelectedItem.ToString(), txt_len.Text);
            item.offset = ConvertInt(txt_io.Text);
            item.name = txt_name.Text;
            if (item.length.ToString() != txt_len.Text)
            {
                txt_len.Text = item.length.ToString();
            }
            if (item.offset.ToString() != txt_io.Text)
            {
                txt_io.Text = item.offset.ToString();
            }
            item.type = cb_type.SelectedItem.ToString();
            items.Add(item);
            items =  items.OrderBy(s => s.offset).ToList();
            UpdateList();
        }

        /// <summary>
        /// Switching to a fixed type replaces txt_len with that type's size; switching to "string"
        /// keeps a typed positive length, else shows 1.
        /// </summary>
        private void cb_type_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            var selected = cb_type.SelectedItem.ToString();
            var commonLength = GetLength(selected, txt_len.Text);
            txt_len.Text = commonLength.ToString();
           
        }

        /// <summary>
        /// Items are rebuilt from the rows on screen rather than from the items list; only type,
        /// offset, length and name are written. The save dialog runs on its own STA background
        /// thread, like the import.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            List<MemoryFormItem> lis = new List<MemoryFormItem>();
            foreach (ListViewItem item in lstData.Items.Cast<ListViewItem>())
            {
                lis.Add(new MemoryFormItem(item, ConvertInt));
            }

            var node = new XElement("root",
                    from s in lis
                    select new XElement("item",
                               new XAttribute("type", s.type),
                               new XAttribute("offset", s.offset),
                               new XAttribute("length", s.length),
                               new XAttribute("name", s.name)));
            Thread startThread = new Thread(new ThreadStart(new Action(() =>
            {
                SaveFileDialog save = new SaveFileDialog();
                save.Filter = "*.xml|*.xml";
                save.FilterIndex = 1;
                save.RestoreDirectory = true;
                if (save.ShowDialog() == DialogResult.OK)
                {
                    var fileName = save.FileName.ToString();
                    node.Save(fileName);
                }
            })));
            startThread.IsBackground = true;
            startThread.SetApartmentState(ApartmentState.STA);
            startThread.Start();
        }

        /// <summary>
        /// Dumps length bytes starting at base + base offset, one row per byte; the offset column
        /// is the index from that start, not including the base offset. A length or base of 0 stops
        /// before anything is listed. Changing the base clears the snapshot, so old values are only
        /// compared for the same base.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            int length = ConvertInt(txt_length.Text);
            if(length.ToString() != txt_length.Text)
            {
                txt_length.Text = length.ToString();
            }
            if(length == 0)
            {
                return;
            }
            var ba = ConvertInt(txt_ba.Text);
            var bo = ConvertInt(txt_bo.Text);
            if (ba.ToString() != txt_ba.Text)
            {
                txt_ba.Text = ba.ToString();
            }
            if (bo.ToString() != txt_bo.Text)
            {
                txt_bo.Text = bo.ToString();
            }
            if(ba == 0)
            {
                return;
            }
            IntPtr intPtr = new IntPtr(ba);
            intPtr = IntPtr.Add(intPtr, bo);
            if(lastAddress != ba)
            {
                this.snapshot.Clear();
                lastAddress = ba;
            }

            lst_bytes.Items.Clear();
            for (int i = 0; i < length; i++)
            {
                ListViewItem viewItem = new ListViewItem(intPtr.ToInt32().ToString());
                viewItem.SubItems.Add(i.ToString());
                var value = GetValue(new MemoryFormItem() { address = intPtr, length = 1, type = "byte", offset = i });
                viewItem.SubItems.Add(value);
                // A byte is red only when a snapshot value exists and differs; bytes never saved
                // stay black with an empty old value.
                var oldValue = snapshot.ContainsKey(intPtr) ? snapshot[intPtr] : string.Empty;
                viewItem.SubItems.Add(oldValue);
                intPtr = IntPtr.Add(intPtr, 1);
                if (!string.IsNullOrEmpty(oldValue) && oldValue != value)
                {
                    viewItem.ForeColor = Color.Red;
                }
                else
                {
                    viewItem.ForeColor = Color.Black;
                }
                lst_bytes.Items.Add(viewItem);
            }
        }
        /// <summary>
        /// Base address used by the last byte dump; starts at 0, so the first dump with a non-zero
        /// base clears the (still empty) snapshot.
        /// </summary>
        private int lastAddress = 0;
        /// <summary>
        /// Takes each row's address text and current value into a fresh snapshot; when two rows
        /// share an address only the first is kept.
        /// </summary>
        private void SaveCacheToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.snapshot.Clear();
            foreach (ListViewItem item in lst_bytes.Items.Cast<ListViewItem>())
            {
                string address = item.Text;
                string value = item.SubItems[2].Text;
                IntPtr intPtr = new IntPtr(ConvertInt(address));
                if (!this.snapshot.ContainsKey(intPtr))
                {
                    this.snapshot.Add(intPtr, value);
                }
                
            }
        }

        /// <summary>
        /// The number of selected bytes picks the field type: 1 byte, 2 short, 4 int, 8 long, any
        /// other count a string of that many bytes. Setting cb_type fires its change handler, which
        /// rewrites txt_len, so the string length is written after it to take effect. The offset
        /// comes from the first selected row's index column, and the view switches to the field
        /// tab.
        /// </summary>
        private void insertToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = lst_bytes.SelectedItems.Cast<ListViewItem>();
            if (items.Any())
            {
                tabControl1.SelectedIndex = 1;
                var count = items.Count();
                if (count == 4)
                {
                    cb_type.SelectedItem = "int";
                }
                else if (count == 1)
                {
                    cb_type.SelectedItem = "byte";
                }
                else if (count == 2)
                {
                    cb_type.SelectedItem = "short";
                }
                else if (count == 8)
                {
                    cb_type.SelectedItem = "long";
                }
                else
                {
                    cb_type.SelectedItem = "string";
                    txt_len.Text = count.ToString();
                }

                txt_io.Text = items.FirstOrDefault().SubItems[1].Text;
            }
        }

        //右键修改项目事件
        private ListViewItem changeItem { get; set; } = null;
        /// <summary>
        /// Remembers the first selected field row and its value column for button6_Click, and
        /// enables that save button.
        /// </summary>
        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var items = lstData.SelectedItems.Cast<ListViewItem>();
            if (items.Any())
            {
                changeItem = items.FirstOrDefault();
                textBox1.Text = changeItem.SubItems[5].Text;
                button6.Enabled = true;
            }
        }

        /// <summary>
        /// The target address is base + base offset + the row's offset column, so a changed base
        /// writes elsewhere than the address shown in the row. Numeric casts are unchecked, e.g.
        /// 300 written as "byte" stores 44. The value column shows the typed text, not a re-read of
        /// memory.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if(changeItem != null)
            {
                int offset = ConvertInt(changeItem.SubItems[1].Text);
                var ba = ConvertInt(txt_ba.Text);
                var bo = ConvertInt(txt_bo.Text);
                if (ba.ToString() != txt_ba.Text)
                {
                    txt_ba.Text = ba.ToString();
                }
                if (bo.ToString() != txt_bo.Text)
                {
                    txt_bo.Text = bo.ToString();
                }
                if (offset.ToString() != changeItem.SubItems[1].Text)
                {
                    changeItem.SubItems[1].Text = offset.ToString();
                }
                var length = ConvertInt(changeItem.SubItems[3].Text);
                var type = changeItem.SubItems[2].Text;
                IntPtr intPtr = new IntPtr(ba);
                intPtr = IntPtr.Add(intPtr, bo);
                intPtr = IntPtr.Add(intPtr, offset);

                if (type == "int")
                {
                    Marshal.WriteInt32(intPtr, ConvertInt(textBox1.Text));
                    changeItem.SubItems[5].Text = textBox1.Text;
                }
                else if (type == "byte")
                {
                    Marshal.WriteByte(intPtr, (byte)ConvertInt(textBox1.Text));
                    changeItem.SubItems[5].Text = textBox1.Text;
                }
                else if (type == "short")
                {
                    Marshal.WriteInt16(intPtr, (short)ConvertInt(textBox1.Text));
                    changeItem.SubItems[5].Text = textBox1.Text;
                }
                else if (type == "long")
                {
                    Marshal.WriteInt64(intPtr, ConvertLong(textBox1.Text));
                    changeItem.SubItems[5].Text = textBox1.Text;
                }
                else if(type == "string")
                {
                    // Exactly length bytes are written: the encoded text is truncated or padded
                    // with zeros, e.g. length 4 and "ab" write 'a', 'b', 0, 0.
                    byte[] bytes = new byte[length];
                    byte[] sourceBytes = Encoding.Default.GetBytes(textBox1.Text);
                    int copyLength = bytes.Length > sourceBytes.Length ? sourceBytes.Length : bytes.Length;
                    for (int i = 0; i < copyLength; i++)
                    {
                        bytes[i] = sourceBytes[i];
                    }
                    Marshal.Copy(bytes,0,intPtr,bytes.Length);
                    changeItem.SubItems[5].Text = textBox1.Text;
                }
            }
        }

        /// <summary>
        /// Disposes the container that owns the two context menus before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: base fields above a two-tab control, the byte dump on the first tab
        /// and the field list with its editors on the second. lst_bytes uses the menu with Insert
        /// and SaveCache, lstData the menu with Update, and the load and close handlers are
        /// attached here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            txt_ba = new TextBox();
            label1 = new Label();
            label2 = new Label();
            txt_bo = new TextBox();
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            tabPage2 = new TabPage();
            lstData = new ListView();
            lst_bytes = new ListView();
            label3 = new Label();
            cb_type = new ComboBox();
            label4 = new Label();
            txt_io = new TextBox();
            label5 = new Label();
            txt_len = new TextBox();
            button3 = new Button();
            button1 = new Button();
            button2 = new Button();
            button4 = new Button();
            button5 = new Button();
            label6 = new Label();
            txt_length = new TextBox();
            contextMenuStrip1 = new ContextMenuStrip(components);
            insertToolStripMenuItem = new ToolStripMenuItem();
            SaveCacheStripMenuItem = new ToolStripMenuItem();
            contextMenuStrip2 = new ContextMenuStrip(components);
            updateToolStripMenuItem = new ToolStripMenuItem();
            label7 = new Label();
            textBox1 = new TextBox();
            button6 = new Button();
            txt_name = new TextBox();
            label8 = new Label();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            contextMenuStrip1.SuspendLayout();
            contextMenuStrip2.SuspendLayout();
            this.SuspendLayout();

            txt_ba.Location = new Point(95, 21);
            txt_ba.Name = "txt_ba";
            txt_ba.Size = new Size(148, 20);
            txt_ba.TabIndex = 0;

            label1.AutoSize = true;
            label1.Location = new Point(21, 24);
            label1.Name = "label1";
            label1.Size = new Size(68, 13);
            label1.TabIndex = 1;
            label1.Text = "baseAddress";

            label2.AutoSize = true;
            label2.Location = new Point(293, 24);
            label2.Name = "label2";
            label2.Size = new Size(58, 13);
            label2.TabIndex = 3;
            label2.Text = "baseOffset";

            txt_bo.Location = new Point(357, 21);
            txt_bo.Name = "txt_bo";
            txt_bo.Size = new Size(148, 20);
            txt_bo.TabIndex = 2;

            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Dock = DockStyle.Bottom;
            tabControl1.Location = new Point(0, 59);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new Size(618, 479);
            tabControl1.TabIndex = 14;

            tabPage1.Controls.Add(txt_length);
            tabPage1.Controls.Add(label6);
            tabPage1.Controls.Add(button5);
            tabPage1.Controls.Add(lst_bytes);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(610, 453);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;

            tabPage2.Controls.Add(txt_name);
            tabPage2.Controls.Add(label8);
            tabPage2.Controls.Add(button6);
            tabPage2.Controls.Add(textBox1);
            tabPage2.Controls.Add(label7);
            tabPage2.Controls.Add(button4);
            tabPage2.Controls.Add(button2);
            tabPage2.Controls.Add(button1);
            tabPage2.Controls.Add(button3);
            tabPage2.Controls.Add(txt_len);
            tabPage2.Controls.Add(label5);
            tabPage2.Controls.Add(txt_io);
            tabPage2.Controls.Add(label4);
            tabPage2.Controls.Add(cb_type);
            tabPage2.Controls.Add(label3);
            tabPage2.Controls.Add(lstData);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(610, 453);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;

            lstData.ContextMenuStrip = contextMenuStrip2;
            lstData.Dock = DockStyle.Bottom;
            lstData.Location = new Point(3, 118);
            lstData.Name = "lstData";
            lstData.Size = new Size(604, 332);
            lstData.TabIndex = 10;
            lstData.UseCompatibleStateImageBehavior = false;

            lst_bytes.ContextMenuStrip = contextMenuStrip1;
            lst_bytes.Dock = DockStyle.Bottom;
            lst_bytes.Location = new Point(3, 57);
            lst_bytes.Name = "lst_bytes";
            lst_bytes.Size = new Size(604, 393);
            lst_bytes.TabIndex = 0;
            lst_bytes.UseCompatibleStateImageBehavior = false;

            label3.AutoSize = true;
            label3.Location = new Point(17, 21);
            label3.Name = "label3";
            label3.Size = new Size(31, 13);
            label3.TabIndex = 11;
            label3.Text = "items";

            cb_type.FormattingEnabled = true;
            cb_type.Location = new Point(54, 18);
            cb_type.Name = "cb_type";
            cb_type.Size = new Size(121, 21);
            cb_type.TabIndex = 12;
            cb_type.SelectedIndexChanged += new EventHandler(cb_type_SelectedIndexChanged_1);

            label4.AutoSize = true;
            label4.Location = new Point(185, 21);
            label4.Name = "label4";
            label4.Size = new Size(54, 13);
            label4.TabIndex = 13;
            label4.Text = "itemOffset";

            txt_io.Location = new Point(245, 18);
            txt_io.Name = "txt_io";
            txt_io.Size = new Size(72, 20);
            txt_io.TabIndex = 14;

            label5.AutoSize = true;
            label5.Location = new Point(323, 21);
            label5.Name = "label5";
            label5.Size = new Size(59, 13);
            label5.TabIndex = 15;
            label5.Text = "itemLength";

            txt_len.Location = new Point(388, 18);
            txt_len.Name = "txt_len";
            txt_len.Size = new Size(72, 20);
            txt_len.TabIndex = 16;

            button3.Location = new Point(320, 54);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 17;
            button3.Text = "refresh";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click_1);

            button1.Location = new Point(401, 54);
            button1.Name = "button1";
            button1.Size = new Size(63, 23);
            button1.TabIndex = 18;
            button1.Text = "add";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click_1);

            button2.Location = new Point(470, 54);
            button2.Name = "button2";
            button2.Size = new Size(63, 23);
            button2.TabIndex = 19;
            button2.Text = "import";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click_1);

            button4.Location = new Point(539, 54);
            button4.Name = "button4";
            button4.Size = new Size(63, 23);
            button4.TabIndex = 20;
            button4.Text = "export";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);

            button5.Location = new Point(517, 11);
            button5.Name = "button5";
            button5.Size = new Size(75, 34);
            button5.TabIndex = 18;
            button5.Text = "refresh";
            button5.UseVisualStyleBackColor = true;
            button5.Click += new EventHandler(button5_Click);

            label6.AutoSize = true;
            label6.Location = new Point(367, 22);
            label6.Name = "label6";
            label6.Size = new Size(36, 13);
            label6.TabIndex = 19;
            label6.Text = "length";

            txt_length.Location = new Point(409, 19);
            txt_length.Name = "txt_length";
            txt_length.Size = new Size(72, 20);
            txt_length.TabIndex = 20;

            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { insertToolStripMenuItem, SaveCacheStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new Size(104, 26);

            insertToolStripMenuItem.Name = "insertToolStripMenuItem";
            insertToolStripMenuItem.Size = new Size(103, 22);
            insertToolStripMenuItem.Text = "Insert";
            insertToolStripMenuItem.Click += new EventHandler(insertToolStripMenuItem_Click);

            SaveCacheStripMenuItem.Name = "saveCacheStripMenuItem";
            SaveCacheStripMenuItem.Size = new Size(103, 22);
            SaveCacheStripMenuItem.Text = "SaveCache";
            SaveCacheStripMenuItem.Click += new EventHandler(SaveCacheToolStripMenuItem_Click);

            contextMenuStrip2.Items.AddRange(new ToolStripItem[] { updateToolStripMenuItem });
            contextMenuStrip2.Name = "contextMenuStrip2";
            contextMenuStrip2.Size = new Size(113, 26);

            updateToolStripMenuItem.Name = "updateToolStripMenuItem";
            updateToolStripMenuItem.Size = new Size(112, 22);
            updateToolStripMenuItem.Text = "Update";
            updateToolStripMenuItem.Click += new EventHandler(updateToolStripMenuItem_Click);

            label7.AutoSize = true;
            label7.Location = new Point(17, 92);
            label7.Name = "label7";
            label7.Size = new Size(70, 13);
            label7.TabIndex = 21;
            label7.Text = "changeValue";

            textBox1.Location = new Point(91, 89);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(442, 20);
            textBox1.TabIndex = 22;

            button6.Location = new Point(539, 87);
            button6.Name = "button6";
            button6.Size = new Size(63, 23);
            button6.TabIndex = 23;
            button6.Text = "save";
            button6.UseVisualStyleBackColor = true;
            button6.Click += new EventHandler(button6_Click);

            txt_name.Location = new Point(507, 18);
            txt_name.Name = "txt_name";
            txt_name.Size = new Size(72, 20);
            txt_name.TabIndex = 25;

            label8.AutoSize = true;
            label8.Location = new Point(468, 21);
            label8.Name = "label8";
            label8.Size = new Size(33, 13);
            label8.TabIndex = 24;
            label8.Text = "name";

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(618, 538);
            this.Controls.Add(tabControl1);
            this.Controls.Add(label2);
            this.Controls.Add(txt_bo);
            this.Controls.Add(label1);
            this.Controls.Add(txt_ba);
            this.Name = "Memory";
            this.Text = "Memory";
            this.FormClosed += new FormClosedEventHandler(Memory_FormClosed);
            this.Load += new EventHandler(Memory_Load);
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            contextMenuStrip1.ResumeLayout(false);
            contextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
