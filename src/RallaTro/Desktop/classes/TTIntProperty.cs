/*
 * Edits an integer setting in a NumericUpDown bounded by the MIN and MAX attributes. It stores the
 * number as its lowest Size bytes in BitConverter order, least significant first on little-endian
 * machines. InitFromXml must run before CreateInterface, which copies the limits and read-only
 * flag into the control. SetValue, SetDefaultValue and the And-mask methods also need that
 * control. SetValue decodes by Size and falls back to MIN when the stored number is out of range.
 * Validate can also check the text against an optional pattern.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace RallaTro.Desktop.classes
{
    public class TTIntProperty : TTProperty
    {
        /// <summary>
        /// _min and _max bound the control, _value is the default from VALUE, and an empty _regex
        /// means no pattern check.
        /// </summary>
        private int _min;
        private int _max;
        private bool _readonly;
        private int _value;
        private string _regex;


        private NumericUpDown _element = null;

        public TTIntProperty() : base()
        {
            _min = 0;
            // Without MIN or MAX the range is 0 to Int32.MaxValue.
            _max = Int32.MaxValue;
        }


        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["MIN"] != null)
            {
                // Int32.Parse throws FormatException on a non-numeric MIN, MAX or VALUE.
                _min = Int32.Parse(doc.Attributes["MIN"].Value);
            }

            if (doc.Attributes["MAX"] != null)
            {
                _max = Int32.Parse(doc.Attributes["MAX"].Value);
            }

            if (doc.Attributes["READONLY"] != null)
            {
                _readonly = doc.Attributes["READONLY"].Value == "1";
            }
            else
            {
                _readonly = false;
            }

            if (doc.Attributes["VALUE"] != null)
            {
                _value = Int32.Parse(doc.Attributes["VALUE"].Value);
            }
            else
            {
                // Relies on MIN having been read above; with MIN="5" and no VALUE, the default is
                // 5.
                _value = _min;
            }

            if (doc.Attributes["REGEX"] != null)
            {
                _regex = doc.Attributes["REGEX"].Value;
            }
            else
            {
                _regex = "";
            }

        }

        public override void SetDefaultValue()
        {
            base.SetDefaultValue();
            // VALUE must lie within MIN..MAX, because NumericUpDown rejects an out-of-range Value
            // with ArgumentOutOfRangeException.
            _element.Value = System.Convert.ToDecimal(_value);
        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new NumericUpDown();
            _element.Maximum = System.Convert.ToDecimal(_max);
            _element.Minimum = System.Convert.ToDecimal(_min);
            // Read-only disables the control entirely rather than just locking its text.
            _element.Enabled = !_readonly;
            _element.ValueChanged += new EventHandler(_element_ValueChanged);
            // Wheel scrolling over the field is marked handled, so it does not change the number.
            _element.MouseWheel += new MouseEventHandler(MouseWheel);
            _element.LostFocus += new EventHandler(_element_LostFocus);

            NotChanged();

            Container.Controls.Add(_element, 1, Container.RowCount - 1);
        }

        void MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        void _element_LostFocus(object sender, EventArgs e)
        {
            NumericUpDown n = sender as NumericUpDown;
            if (String.IsNullOrEmpty(n.Text))
            {
                // If the user empties the box and leaves it, the last committed Value is written
                // back, e.g. "42".
                n.Text = System.Convert.ToInt32(n.Value).ToString();

            }
        }

        void _element_ValueChanged(object sender, EventArgs e)
        {
            Changed();
        }

        public override byte[] GetValue()
        {
            // The decimal is rounded to an int, then cut to Size bytes: 300 gives {44,1,0,0}, and
            // with Size 1 only {44} is kept. Size must be 1 to 4, because GetBytes returns four
            // bytes.
            byte[] bytes = System.BitConverter.GetBytes(System.Convert.ToInt32(_element.Value));
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
            {
                ret[i] = bytes[i];
            }
            return ret;
        }

        public override int GetAndResult()
        {
            // And comes from the base class; e.g. value 0x1234 with And 0xFF gives 0x34.
            return (System.Convert.ToInt32(_element.Value)) & And;
        }

        public override void SetAndResult(int value)
        {
            // Masks first and then clamps: with And 0x0F and Minimum 1, input 0x30 masks to 0 and
            // is raised to 1.
            value = value & And;
            if (value < _element.Minimum)
            {
                value = (int)_element.Minimum;
            }

            if (value > _element.Maximum)
            {
                value = (int)_element.Maximum;
            }

            _element.Value = value;
            NotChanged();
        }


        public override void SetValue(byte[] value)
        {
            int val = 0;
            // Any Size other than 1, 2 or 4 leaves val at 0.
            switch (Size)
            {
                case 1:
                    // A single byte reads as 0..255; two bytes are read signed only when MIN
                    // allows negatives, so 0xFFFF gives -1 there and 65535 otherwise.
                    val = value[0];
                    break;

                case 2:
                    val = _min < 0 ? System.BitConverter.ToInt16(value, 0) : System.BitConverter.ToUInt16(value, 0);
                    break;

                case 4:
                    // Four bytes are always read signed.
                    val = System.BitConverter.ToInt32(value, 0);
                    break;
            }

            // An out-of-range number falls back to _min, not to the VALUE default; with 0..100, a
            // stored 200 shows 0.
            if (val < _min || val > _max)
            {
                _element.Value = _min;
            }
            else
            {
                _element.Value = val;
            }

            // Assigning Value may have fired ValueChanged and Changed, so the mark is cleared
            // here.
            NotChanged();


        }


        public override string GetText()
        {
            return _element.Value.ToString();
        }


        public override string GetPrettyText()
        {
            return _element.Value.ToString();
        }



        public override byte[] GetDefaultValue()
        {
            // Cuts the XML default to Size bytes the same way GetValue does.
            byte[] bytes = System.BitConverter.GetBytes(_value);
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
            {
                ret[i] = bytes[i];
            }
            return ret;
        }


        public override bool Validate()
        {
            // Empty text passes. Otherwise the first match must be the whole text: with pattern
            // "\d{2}", the text "123" matches "12" and fails.
            if (_element.Text != "")
            {
                if (_regex != "")
                {
                    if (Regex.Match(_element.Text, _regex).Value != _element.Text)
                    {
                        MessageBox.Show(String.Format(WelteRex.Language.Translations.Translate("INVALIDVALUE"), Text));
                        return false;
                    }
                }
            }

            return true;
        }


        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            // Needs the control from CreateInterface.
            _element.Visible = p;
        }

    }
}
