/*
 * Edits a number as a whole part and a fraction part in two spin boxes separated by a point label,
 * but converts only the whole-part box to and from Size bytes or a masked integer. InitFromXml
 * reads bounds and defaults for both parts and must come before CreateInterface, which builds the
 * controls from them. Every value method then reads or writes the first box. The fraction box only
 * takes input and marks the setting changed.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// Two-part number shown as whole part, point and fraction; only the whole part is read,
    /// written and defaulted.
    /// </summary>
    public class TTDecimalProperty : TTProperty
    {
        /// <summary>
        /// Bounds of the whole-part box, 0 to Int32.MaxValue unless MIN1 and MAX1 are given.
        /// </summary>
        private int _min1;
        private int _max1;
        /// <summary>
        /// Bounds of the fraction box; they only configure that control.
        /// </summary>
        private int _min2;
        private int _max2;
        private bool _readonly;
        private int _value1;
        private int _value2;


        private NumericUpDown _element1 = null;
        private NumericUpDown _element2 = null;
        private Label _pointLabel = null;
        private Panel _panel = null;

        public TTDecimalProperty()
            : base()
        {
            _min1 = 0;
            _max1 = Int32.MaxValue;
            _min2 = 0;
            _max2 = Int32.MaxValue;
        }

        /// <summary>
        /// MIN1 is parsed before VALUE1 so that a missing VALUE1 can fall back to it; any attribute
        /// that is not a plain integer makes Int32.Parse throw.
        /// </summary>
        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["READONLY"] != null)
            {
                _readonly = doc.Attributes["READONLY"].Value == "1";
            }
            else
            {
                _readonly = false;
            }

            if (doc.Attributes["MIN1"] != null)
            {
                _min1 = Int32.Parse(doc.Attributes["MIN1"].Value);
            }

            if (doc.Attributes["MAX1"] != null)
            {
                _max1 = Int32.Parse(doc.Attributes["MAX1"].Value);
            }

            if (doc.Attributes["VALUE1"] != null)
            {
                _value1 = Int32.Parse(doc.Attributes["VALUE1"].Value);
            }
            else
            {
                _value1 = _min1;
            }

            if (doc.Attributes["MIN2"] != null)
            {
                _min2 = Int32.Parse(doc.Attributes["MIN2"].Value);
            }

            if (doc.Attributes["MAX2"] != null)
            {
                _max2 = Int32.Parse(doc.Attributes["MAX2"].Value);
            }

            if (doc.Attributes["VALUE2"] != null)
            {
                _value2 = Int32.Parse(doc.Attributes["VALUE2"].Value);
            }
            else
            {
                _value2 = _min2;
            }

        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element1 = new NumericUpDown();
            _element1.Maximum = System.Convert.ToDecimal(_max1);
            _element1.Minimum = System.Convert.ToDecimal(_min1);
            _element1.Enabled = !_readonly;
            // Both boxes share this handler, so a change in either part marks the setting changed.
            _element1.ValueChanged += new EventHandler(_element_ValueChanged);

            _pointLabel = new Label();
            _pointLabel.Text = ".";
            _pointLabel.AutoSize = true;

            _panel = new Panel();
            _panel.Dock = DockStyle.Fill;

            _element2 = new NumericUpDown();
            _element2.Maximum = System.Convert.ToDecimal(_max2);
            _element2.Minimum = System.Convert.ToDecimal(_min2);
            _element2.Enabled = !_readonly;
            _element2.ValueChanged += new EventHandler(_element_ValueChanged);

            NotChanged();

            Container.Controls.Add(_panel, 1, Container.RowCount - 1);

            _panel.Dock = DockStyle.Fill;
            _panel.Controls.Add(_element1);
            // The panel has no layout, so the three controls are placed by hand left to right with
            // 5 pixel gaps.
            _element1.Left = 0;

            _panel.Controls.Add(_pointLabel);
            // For example, a whole-part box 120 pixels wide puts the point at 125 and the fraction
            // box 5 pixels past the label's right edge.
            _pointLabel.Left = _element1.Left + _element1.Width + 5;

            _panel.Controls.Add(_element2);
            _element2.Left = _pointLabel.Left + _pointLabel.Width + 5;
        }

        void _element_ValueChanged(object sender, EventArgs e)
        {
            Changed();
        }

        /// <summary>
        /// Keeps the low Size bytes in BitConverter order, so Size must be 1 to 4; 300 with Size 2
        /// gives 2C 01.
        /// </summary>
        public override byte[] GetValue()
        {
            byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToInt32(_element1.Value));
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
            {
                ret[i] = bytes[i];
            }
            return ret;
        }

        /// <summary>
        /// Unlike the checkbox, this needs no -1 test: an And of -1 has every bit set, so the value
        /// passes through unchanged.
        /// </summary>
        public override int GetAndResult()
        {
            return System.Convert.ToInt32(_element1.Value) & And;
        }

        public override void SetAndResult(int value)
        {
            value = value & And;
            // No clamp here, so a masked value outside Min1..Max1 throws from the control.
            _element1.Value = value;
            NotChanged();
        }

        /// <summary>
        /// For example, with Size 2 the bytes FF FF read as 65535 when MIN1 is 0 and as -1 when
        /// MIN1 is negative; a result outside MIN1..MAX1 shows MIN1.
        /// </summary>
        public override void SetValue(byte[] value)
        {
            int val = 0;
            if (Size == 1)
            {
                val = value[0];
            }
            else if (Size == 4)
            {
                val = System.BitConverter.ToInt32(value, 0);
            }
            else
            {
                // Any other Size is read as 16 bits, signed only when MIN1 allows negatives.
                val = _min1 < 0 ? System.BitConverter.ToInt16(value, 0) : System.BitConverter.ToUInt16(value, 0);
            }

            if (val < _min1 || val > _max1)
            {
                _element1.Value = _min1;
            }
            else
            {
                _element1.Value = val;
            }

            NotChanged();


        }


        public override string GetText()
        {
            return _element1.Value.ToString();
        }


        public override string GetPrettyText()
        {
            return _element1.Value.ToString();
        }



        /// <summary>
        /// Built from VALUE1 without touching the controls, using the same low-bytes rule as
        /// GetValue.
        /// </summary>
        public override byte[] GetDefaultValue()
        {
            byte[] bytes = System.BitConverter.GetBytes(_value1);
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
            {
                ret[i] = bytes[i];
            }
            return ret;
        }




        /// <summary>
        /// Hiding the panel hides all three controls it holds.
        /// </summary>
        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _panel.Visible = p;
        }



    }
}
