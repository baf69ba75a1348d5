/*
 * Edits a time of day as hours and minutes in a masked box and stores it as two bytes, hour then
 * minute. GetValue and SetValue convert between "HH:MM" text and those bytes. Validate checks the
 * text for 0..23 hours and 0..59 minutes, reports a failure by property ID, and puts focus back in
 * the box. The control is built by CreateInterface and must exist before any other member uses it.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class TTTimeProperty : TTProperty
    {


        private MaskedTextBox _element = null;

        public TTTimeProperty()
            : base()
        {

        }


        public override void InitFromXml(XmlNode Node)
        {
            base.InitFromXml(Node);
        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new MaskedTextBox();
            // The mask takes two digits, a colon, and two digits.
            _element.Mask = "00:00";
            _element.Text = "00:00";
            _element.PromptChar = ' ';
            _element.TextChanged += new EventHandler(_element_TextChanged);
            NotChanged();

            Container.Controls.Add(_element, 1, Container.RowCount - 1);

        }

        void _element_TextChanged(object sender, EventArgs e)
        {
            Changed();
        }


        public override byte[] GetValue()
        {
            // Splits on the colon literal of the mask; the hour is the part before it and the
            // minute the part after.
            string hour = _element.Text.Split(':')[0];
            string min = _element.Text.Split(':')[1];
            byte[] ret = new byte[2];
            // A part that does not convert stays 0, so GetValue does not throw on bad text; range
            // checks are left to Validate.
            try
            {
                ret[0] = System.Convert.ToByte(hour);
            }
            catch { }
            try
            {
                ret[1] = System.Convert.ToByte(min);
            }
            catch { }

            return ret;
        }

        public override void SetValue(byte[] value)
        {
            string hour = System.Convert.ToString(value[0]);
            if (hour.Length == 1)
            {
                // Pads to two digits so the text fits the mask: {7,5} gives "07:05".
                hour = "0" + hour;
            }

            string min = System.Convert.ToString(value[1]);
            if (min.Length == 1)
            {
                min = "0" + min;
            }

            _element.Text = hour + ":" + min;

            // Setting Text fired TextChanged and Changed, so the mark is cleared afterwards.
            NotChanged();
        }

        public override bool Validate()
        {
            string[] nums = _element.Text.Split(':');
            int hour;
            int min;



            try
            {

                hour = System.Convert.ToInt32(nums[0]);
                min = System.Convert.ToInt32(nums[1]);
            }
            catch
            {
                // The message names the property by ID, and focus goes back to the box so the user
                // can correct it.
                MessageBox.Show(String.Format(WelteRex.Language.Translations.Translate("INVALIDTIME"), ID));
                _element.Focus();
                return false;
            }
            // For example, "24:00" and "12:60" are rejected, and "23:59" is accepted.
            if (hour < 0 || hour > 23 || min < 0 || min > 59)
            {
                MessageBox.Show(String.Format(WelteRex.Language.Translations.Translate("INVALIDTIME"), ID));
                _element.Focus();
                return false;
            }


            return true;
        }


        public override string GetPrettyText()
        {
            return _element.Text;
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _element.Visible = p;
        }

    }
}
