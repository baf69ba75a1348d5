/*
 * Lets the user type an integer as text in the base given by INTBASE and converts it to or from
 * Size bytes or a masked integer with System.Convert. InitFromXml reads the bounds, default and
 * base, and it must run before CreateInterface builds the text box. Validate checks that the text
 * parses and fits the range. GetValue and GetAndResult parse the same text with no guard, so they
 * rely on Validate having passed. SetValue and SetAndResult write the text back in the same base.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// Integer editor typed as text in the base from INTBASE, which defaults to 16.
    /// </summary>
    public class TTIntBaseProperty : TTProperty
    {
        private int _min;
        private int _max;
        private bool _readonly;
        private int _value;
        /// <summary>
        /// System.Convert accepts only 2, 8, 10 or 16 as a base; any other value throws when the
        /// text is parsed or formatted.
        /// </summary>
        private int _intBase;

        private TextBox _element = null;

        public TTIntBaseProperty()
            : base()
        {
            _min = 0;
            _max = int.MaxValue;
        }


        /// <summary>
        /// MIN is read before VALUE so that a missing VALUE can fall back to it; INTBASE defaults
        /// to 16.
        /// </summary>
        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["MIN"] != null)
            {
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
                _value = _min;
            }

            if (doc.Attributes["INTBASE"] != null)
            {
                _intBase = Int32.Parse(doc.Attributes["INTBASE"].Value);
            }
            else
            {
                _intBase = 16;
            }

        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new TextBox();
            _element.Enabled = !_readonly;
            // The box starts at 0 rather than at VALUE; SetValue or SetAndResult put the real
            // value in.
            _element.Text = "0";
            _element.TextChanged += new EventHandler(_element_ValueChanged);
            NotChanged();

            Container.Controls.Add(_element, 1, Container.RowCount - 1);
        }

        void _element_ValueChanged(object sender, EventArgs e)
        {
            Changed();
        }

        /// <summary>
        /// Any Size other than 1, 2 or 4 matches no case and returns null.
        /// </summary>
        public override byte[] GetValue()
        {
            byte[] bytes = null;
            switch (Size)
            {
                case 1:
                    // Size 1 yields two bytes, the value and a zero, since it is widened to Int16
                    // before conversion.
                    bytes = System.BitConverter.GetBytes((System.Int16)System.Convert.ToByte(_element.Text, _intBase));
                    break;

                case 2:
                    // Parsed as Int32 and then cut to 16 bits, so "FFFF" in base 16 becomes 65535,
                    // then -1, giving the bytes FF FF.
                    bytes = BitConverter.GetBytes((System.Int16)System.Convert.ToInt32(_element.Text, _intBase));
                    break;

                case 4:
                    // In base 16 an eight-digit value with the top bit set reads as negative, so
                    // "FFFFFFFF" gives -1.
                    bytes = BitConverter.GetBytes(System.Convert.ToInt32(_element.Text, _intBase));
                    break;
            }


            return bytes;
        }


        /// <summary>
        /// Throws on text that does not parse in _intBase; callers are expected to run Validate
        /// first.
        /// </summary>
        public override int GetAndResult()
        {
            return System.Convert.ToInt32(_element.Text, _intBase) & And;
        }


        public override void SetAndResult(int value)
        {
            value = value & And;
            // Formatting in base 16 gives lowercase digits, e.g. 255 becomes "ff"; no range check
            // is made here.
            _element.Text = Convert.ToString(value, _intBase);
            NotChanged();
        }


        public override void SetValue(byte[] value)
        {
            int val = 0;
            switch (Size)
            {
                case 1:
                    val = value[0];
                    break;

                case 2:
                    // Two bytes are read signed only when MIN allows negatives, so 0x8000 gives
                    // 32768 with a MIN of 0.
                    val = _min < 0 ? BitConverter.ToInt16(value, 0) : BitConverter.ToUInt16(value, 0);
                    break;

                // Four bytes are always read signed.
                case 4:
                    val = BitConverter.ToInt32(value, 0);
                    break;
            }

            // Out-of-range values fall back to the minimum shown in the same base.
            if (val < _min || val > _max)
            {
                _element.Text = Convert.ToString(_min, _intBase);
            }
            else
            {
                _element.Text = Convert.ToString(val, _intBase);
            }

            NotChanged();


        }


        public override string GetText()
        {
            return _element.Text;
        }



        public override string GetPrettyText()
        {
            return _element.Text;
        }


        /// <summary>
        /// Built from VALUE, or from MIN when VALUE is absent, without touching the text box.
        /// </summary>
        public override byte[] GetDefaultValue()
        {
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
            int value = 0;
            try
            {
                // Any failure lands in the catch, whether from bad digits, overflow or an
                // unsupported base.
                value = Convert.ToInt32(_element.Text, _intBase);
            }
            catch
            {
                MessageBox.Show(String.Format(WelteRex.Language.Translations.Translate("INVALIDINTEGERBASE"), _intBase));

                return false;
            }


            // Range is checked on the parsed int, e.g. "FF" in base 16 is 255. A Size of 1 or 2
            // bytes holds no more than 255 or 65535, whatever MAX says.
            int max = Size < 4 ? Math.Min(_max, (1 << (8 * Size)) - 1) : _max;
            if (value < _min || value > max)
            {
                // The message shows the capped maximum, so Size 1 with MAX 1000 reports 255, and
                // "1FF" (511) fails.
                MessageBox.Show(String.Format(WelteRex.Language.Translations.Translate("NOTINMINMAX"), Text, _min, max));
                return false;
            }




            return true;
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _element.Visible = p;
        }

    }
}
