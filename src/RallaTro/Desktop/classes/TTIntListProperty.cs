/*
 * Edits a row of numbers, one NumericUpDown per element, stored in a block of Size bytes. The
 * count comes from LENGTH, or Size if absent. When that count is below Size, each number takes two
 * bytes: the low bytes fill the first LENGTH bytes and the high bytes follow. GetValue reads the
 * boxes' text into that layout, and SetValue fills the boxes back from it and then calls
 * NotChanged, so a load is no edit.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace RallaTro.Desktop.classes
{
    public class TTIntListProperty : TTProperty
    {
        private System.Windows.Forms.NumericUpDown[] _element;
        private Panel _panel;
        private FlowLayoutPanel _flowLayoutPanel;

        private int _min, _max, _length;

        private int ElementSize = 1;

        public TTIntListProperty()
        {
            
        }

        public override void InitFromXml(XmlNode Node)
        {
            base.InitFromXml(Node);

            _min = 0;
            _max = int.MaxValue;
            _length = Size;

            if (Node.Attributes["MIN"] != null)
            {
                _min = int.Parse(Node.Attributes["MIN"].Value);
            }

            if (Node.Attributes["MAX"] != null)
            {
                // NumberStyles.None admits digits only, so a MAX with a sign or spaces, such as
                // "-5", makes Parse throw.
                _max = int.Parse(Node.Attributes["MAX"].Value, NumberStyles.None);
            }

            XmlAttribute LengthAttribute = Node.Attributes["LENGTH"];
            if (LengthAttribute != null)
            {
                _length = int.Parse(LengthAttribute.Value);
            }

            // Example: Size 8 and LENGTH 4 give two bytes per number; Size 4 with no LENGTH gives
            // one.
            ElementSize = _length < Size ? 2 : 1;
            // Without MAX a box takes no more than its one or two bytes hold.
            if (Node.Attributes["MAX"] == null) _max = ElementSize == 2 ? ushort.MaxValue : byte.MaxValue;
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _panel = new Panel();
            _flowLayoutPanel = new FlowLayoutPanel();
            _flowLayoutPanel.Dock = DockStyle.Fill;
            _flowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;
            _panel.Controls.Add(_flowLayoutPanel);
            Container.Controls.Add(_panel, 1, Container.RowCount - 1);
            _panel.Dock = DockStyle.Fill;

            int length = _length;
            _element = new System.Windows.Forms.NumericUpDown[length];

            for (int i = 0; i < length; ++i)
            {
                _element[i] = new System.Windows.Forms.NumericUpDown();
                _element[i].Minimum = _min;
                _element[i].Maximum = _max;
                _element[i].MouseWheel += new MouseEventHandler(MouseWheel);
                _element[i].ValueChanged += new System.EventHandler(TTIntListProperty_TextChanged);
                if (i == 0)
                {
                    _element[i].Left = 0;
                }
                else
                {
                    _element[i].Left = _element[i - 1].Left + _element[i - 1].Width;
                }
                _flowLayoutPanel.Controls.Add(_element[i]);
            }

            // Building the boxes is no user edit, so the changed flag is cleared once they exist.
            NotChanged();
        }

        /// <summary>
        /// Marking the wheel event handled stops scrolling over a box from turning its value.
        /// </summary>
        private void MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
        }

        private void TTIntListProperty_TextChanged(object sender, EventArgs e)
        {
            Changed();
        }

        public override byte[] GetValue()
        {
            byte[] result = new byte[Size];

            for (int i = 0; i < _element.Length; ++i)
            {
                try //Control de error
                {
                    // Read from Text, which SetValue fills (Mono does not parse that Text into
                    // Value). A negative value is written as its two's complement, e.g. -1 as
                    // 0xFF 0xFF; text that is no number leaves both bytes of that element at 0.
                    int val = Convert.ToInt32(_element[i].Text);
                    result[i] = (byte)(val & 0xFF);
                    // Example with Size 8 and LENGTH 4: 300 in box 1 is 0x012C, so byte 1 gets
                    // 0x2C and byte 5 gets 0x01. With one byte per number, 300 is cut to 44.
                    if (ElementSize == 2) result[i + _length] = (byte)((val >> 8) & 0xFF);
                }
                catch
                {
                    result[i] = 0;
                }
            }

            return result;
        }

        public override void SetValue(byte[] value)
        {
            ushort[] aux = new ushort[_element.Length];
            int length = _length;

            // The count of boxes to fill starts at _length, drops to the input length when the
            // input is shorter than Size, and never exceeds the number of boxes. Boxes past it
            // keep their text.
            if (value.Length < Size) length = value.Length;
            if (value.Length >= Size*2 && ElementSize == 2) length = Size*2;
            if (length > _element.Length) length = _element.Length;

            for (int i = 0; i < length; ++i)
            {
                int block = i/_length;
                int index = i%_length;

                if (block == 0)
                {
                    aux[index] = value[i];
                }
                if (ElementSize == 2 && (i + length) < value.Length)
                {
                    // The high byte lies length bytes further on: with Size 8, LENGTH 4 and eight
                    // input bytes, box 1 takes bytes 1 and 5, so 0x2C and 0x01 give 300.
                    aux[index] |= (ushort) (value[i + length] << 8);
                }
            }

            for (int i = 0; i < length; ++i)
            {
                _element[i].Text = aux[i].ToString();
            }

            NotChanged();
        }

        public override bool Validate()
        {
            return true;
        }

        public override string GetPrettyText()
        {
            // Joins the boxes' text with commas, such as "1, 2, 300".
            return string.Join(", ", _element.Select(x => x.Text).ToArray());
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _panel.Visible = p;
        }
    }
}
