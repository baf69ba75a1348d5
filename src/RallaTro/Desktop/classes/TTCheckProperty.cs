/*
 * Maps a checkbox to one of two byte patterns of Size bytes, YESVAL for ticked and NOVAL for
 * unticked. InitFromXml must run first to read the patterns, CHECKED and READONLY. CreateInterface
 * then builds the box from those fields, and GetValue, SetValue, SetDefaultValue, the And methods
 * and GetPrettyText all use the box, so they need it built. Values move either as whole byte
 * arrays or, through GetAndResult and SetAndResult, as integers masked by And.
 */
using System;
using System.Xml;
using System.Windows.Forms;


namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// Checkbox stored as the YESVAL or NOVAL byte pattern, each Size bytes long.
    /// </summary>
    public class TTCheckProperty : TTProperty
    {
        /// <summary>
        /// Null until CreateInterface runs.
        /// </summary>
        private CheckBox _element = null;
        private byte[] _yes;
        private byte[] _no;
        /// <summary>
        /// Default tick state from CHECKED, read by SetDefaultValue and GetDefaultValue; the live
        /// state is the box itself.
        /// </summary>
        private bool _checked;
        private bool _readOnly;


        public TTCheckProperty()
            : base()
        {

        }

        /// <summary>
        /// Puts the box back to the CHECKED and READONLY state, then clears the changed mark that
        /// the CheckedChanged handler sets when the tick flips.
        /// </summary>
        public override void SetDefaultValue()
        {
            base.SetDefaultValue();
            _element.Checked = _checked;
            _element.Enabled = !_readOnly;
            NotChanged();
        }


        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["YESVAL"] != null)
            {
                _yes = TTObjectFactory.StringToBytes(doc.Attributes["YESVAL"].Value, Size);
            }
            else
            {
                // Defaults are 1 and 0 in the first byte with the rest zero, which needs Size of
                // at least 1.
                _yes = new byte[Size];
                _yes[0] = 0x01;
            }

            if (doc.Attributes["NOVAL"] != null)
            {
                _no = TTObjectFactory.StringToBytes(doc.Attributes["NOVAL"].Value, Size);
            }
            else
            {
                _no = new byte[Size];
                _no[0] = 0x00;
            }

            if (doc.Attributes["CHECKED"] != null)
            {
                _checked = doc.Attributes["CHECKED"].Value == "1";
            }
            else
            {
                _checked = false;
            }

            _readOnly = false;
            if (doc.Attributes["READONLY"] != null)
            {
                _readOnly = doc.Attributes["READONLY"].Value == "1";
            }
            else
            {
                _readOnly = false;
            }

        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new CheckBox();
            _element.Checked = _checked;
            // Fires on every tick change, including ones made by SetValue and SetAndResult, which
            // is why those call NotChanged afterwards.
            _element.CheckedChanged += new EventHandler(_element_CheckedChanged);
            _element.Enabled = !_readOnly;
            _element.AutoSize = false;
            _element.Width = 30;




            Container.Controls.Add(_element, 1, Container.RowCount - 1);
        }

        void _element_CheckedChanged(object sender, EventArgs e)
        {
            Changed();
        }


        /// <summary>
        /// Hands back the YESVAL or NOVAL array held by this object rather than a new array.
        /// </summary>
        public override byte[] GetValue()
        {
            if (!_element.Checked)
                return _no;

            return _yes;
        }

        public override void SetValue(byte[] value)
        {
            // The loop runs over YESVAL's length, so the incoming array must be at least that
            // long; with YESVAL 01 00, an input of 01 05 leaves the box unchecked.
            bool val = true;
            // Checked only when every byte equals YESVAL; any other pattern, including unknown
            // ones, shows unchecked.
            for (int i = 0; i < _yes.Length; i++)
            {
                if (_yes[i] != value[i])
                {
                    val = false;
                }
            }
            _element.Checked = val;
            NotChanged();


        }


        public override int GetAndResult()
        {
            // Reading the result also clears the changed mark. For example, with YESVAL worth 1,
            // an And of 1 and the box ticked, the result is 1 & 1 = 1.
            int value = TTObjectFactory.BytesToInt(_no, Size);

            if (_element.Checked)
            {
                value = TTObjectFactory.BytesToInt(_yes, Size);
            }

            NotChanged();

            // An And of -1 means no mask.
            if (And != -1)
            {
                return value & And;
            }

            return value;
        }


        /// <summary>
        /// With YESVAL worth 4 and an And of 4, an incoming 15 masks to 4 and ticks the box, while
        /// 11 masks to 0 and clears it.
        /// </summary>
        public override void SetAndResult(int value)
        {
            if (And != -1)
            {
                value = And & value;
            }
            // When YESVAL is zero, equality with it cannot be told from an unset value, so the box
            // is instead checked whenever the value differs from NOVAL.
            if (TTObjectFactory.BytesToInt(_yes, Size) != 0)
            {
                _element.Checked = (TTObjectFactory.BytesToInt(_yes, Size) == value);
            }
            else
            {
                _element.Checked = !(TTObjectFactory.BytesToInt(_no, Size) == value);
            }
            NotChanged();

        }



        /// <summary>
        /// Answers from CHECKED alone, so it works before CreateInterface.
        /// </summary>
        public override byte[] GetDefaultValue()
        {
            if (_checked)
                return _yes;

            return _no;
        }


        public override string GetPrettyText()
        {
            if (!_element.Checked)
                return WelteRex.Language.Translations.Translate("OFF");

            return WelteRex.Language.Translations.Translate("ON");
        }


        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _element.Visible = p;
        }




    }
}
