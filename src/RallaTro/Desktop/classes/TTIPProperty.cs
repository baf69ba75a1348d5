/*
 * Edits an IPv4 address as four bytes through an IPAddressControl placed in the container's last
 * row. InitFromXml reads READONLY, and it has to run before CreateInterface, which copies that
 * flag into the control. GetValue and SetValue convert between the dotted text and the bytes,
 * first octet first. Any text edit marks the setting changed, and SetValue clears that mark again.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using IPAddressControlLib;

namespace RallaTro.Desktop.classes
{
    public class TTIPProperty : TTProperty
    {
        private IPAddressControl _element = null;
        private bool _readonly;

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new IPAddressControl();
            // The read-only flag is applied only here, when the control is created.
            _element.ReadOnly = _readonly;

            _element.Text = "0.0.0.0";
            _element.TextChanged += new EventHandler(_element_TextChanged);
            _element.AutoScaleMode = AutoScaleMode.Font;


            NotChanged();

            Container.Controls.Add(_element, 1, Container.RowCount - 1);


        }


        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);
            if (doc.Attributes["READONLY"] != null)
            {
                // Only the exact text "1" makes it read-only; any other value leaves it editable.
                _readonly = doc.Attributes["READONLY"].Value == "1";
            }
            else
            {
                _readonly = false;
            }

        }


        private void _element_TextChanged(object sender, EventArgs e)
        {

            Changed();
        }

        public override byte[] GetValue()
        {
            string[] nums = _element.Text.Split('.');

            return new byte[] {
                System.Convert.ToByte(Int32.Parse(nums[0])), 
                System.Convert.ToByte(Int32.Parse(nums[1])), 
                System.Convert.ToByte(Int32.Parse(nums[2])),
                System.Convert.ToByte(Int32.Parse(nums[3]))
            };
        }

        public override void SetValue(byte[] value)
        {
            // Reads only the first four bytes; a shorter array throws IndexOutOfRangeException.
            _element.Text = 
                value[0].ToString() + "." +
                value[1].ToString() + "." +
                value[2].ToString() + "." +
                value[3].ToString();
            
            // Setting Text fires TextChanged, which calls Changed, so the mark is cleared
            // afterwards.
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

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _element.Visible = p;
        }


    }
}
