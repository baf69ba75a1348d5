/*
 * A drop-down list property: the XML ITEMS/ITEM entries become display names (NAME) paired with
 * stored values (VALUE), shown in a ComboBox with an optional image below it. _PositionMap turns a
 * stored value back into a list position. SetValue and SetAndResult use it to select the item
 * matching bytes or bits read back, while GetValue and GetAndResult go the other way from the
 * current selection. A FORCE attribute overrides the selection whenever bytes are produced.
 * InitFromXml must run before CreateInterface, and members that touch the ComboBox need
 * CreateInterface to have run.
 */
using WelteRex.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Specialized;


namespace RallaTro.Desktop.classes
{
    public class TTListProperty : TTProperty
    {
        /// <summary>
        /// Maps display name (NAME) to stored value (VALUE) in XML order; ComboBox positions follow
        /// this collection's AllKeys.
        /// </summary>
        private NameValueCollection _items;
        /// <summary>
        /// Current selection position; it starts as the XML default and follows later user or
        /// device changes.
        /// </summary>
        private int _itemIndex;
        private ComboBox _element;
        private PictureBox _pictureBox;
        /// <summary>
        /// When not empty, this value is written instead of the selection; it comes from the FORCE
        /// attribute.
        /// </summary>
        private string Force;
        private bool _readonly;
        /// <summary>
        /// Image locations by item position; null when no item has an IMAGE attribute.
        /// </summary>
        private List<string> _Images;
        /// <summary>
        /// Maps VALUE text to item position, used to select an item from a number read back.
        /// </summary>
        private Dictionary<object, int> _PositionMap = new Dictionary<object, int>();

        public TTListProperty()
        {
            _items = new NameValueCollection();
        }

        public override bool Selected
        {
            set
            {
                base.Selected = value;
                // Deselecting resets the list to its first item, which needs the ComboBox from
                // CreateInterface.
                if (!Selected)
                {
                    _element.SelectedIndex = _itemIndex = 0;
                }
            }
        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);
            _PositionMap.Clear();
            _items.Clear();
            _Images = null;
            int pos = 0;
            // A FORCE of "-1" means the same as no FORCE attribute.
            if (doc.Attributes["FORCE"] != null && doc.Attributes["FORCE"].Value != "-1")
            {
                Force = doc.Attributes["FORCE"].Value;
            }
            else
            {
                Force = "";
            }
            foreach (XmlNode el in doc.SelectNodes("ITEMS/ITEM"))
            {
                string k = el.Attributes["NAME"].Value;
                string v = el.Attributes["VALUE"].Value;
                // If a VALUE repeats, the map keeps the later position.
                _PositionMap[v] = pos;

                // If no item carries DEFAULT, _itemIndex keeps its earlier value, which is 0 on a
                // new instance.
                if (el.Attributes["DEFAULT"] != null) _itemIndex = pos;

                if (el.Attributes["IMAGE"] != null)
                {
                    if (_Images == null)
                        _Images = new List<string>();

                    // Image keys are compared in upper case. An unknown key falls back to the
                    // "Images.ImageNotFound" location, so each IMAGE attribute still adds one
                    // entry.
                    string imageKey = el.Attributes["IMAGE"].Value.ToUpper();
                    if (Images.Files.ContainsKey(imageKey))
                        _Images.Add(Images.Files[imageKey]);
                    else
                        _Images.Add("Images.ImageNotFound");
                }

                _items.Add(k, v);
                pos++;
            }
            if (doc.Attributes["READONLY"] != null) _readonly = doc.Attributes["READONLY"].Value == "1"; else _readonly = false;
            // When this runs again after the control exists, as SetDefaultValue does, the default
            // item is shown again.
            if (_element != null)
            {
                _element.SelectedIndex = _itemIndex;
            }
        }
        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new ComboBox();
            _element.DropDownStyle = ComboBoxStyle.DropDownList;
            _element.Dock = DockStyle.Fill;
            _element.SelectedIndexChanged += new EventHandler(_element_SelectedIndexChanged);
            _element.MouseWheel += new MouseEventHandler(this.MouseWheel);
            _element.Enabled = !_readonly;

            foreach (string s in _items.AllKeys)
            {
                _element.Items.Add(s);
            }

            _element.SelectedIndex = _itemIndex;
            // The base CreateInterface added a row with the caption in column 0; the list goes
            // into column 1 of that row.
            Container.Controls.Add(_element, 1, Container.RowCount - 1);

            if (_Images != null)
            {
                this._pictureBox = new PictureBox();
                this._pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                // The image goes in a new row below the list and shows the picture for the
                // selected position.
                this._pictureBox.ImageLocation = _Images[_element.SelectedIndex];
                Container.RowCount++;
                Container.Controls.Add(this._pictureBox, 1, Container.RowCount - 1);
            }
        }

        /// <summary>
        /// Marking wheel events as handled stops scrolling over the control from changing the
        /// selection.
        /// </summary>
        private void MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        void _element_SelectedIndexChanged(object sender, EventArgs e)
        {
            this._itemIndex = _element.SelectedIndex;

            // Reloads the image only when its location differs from the new selection's.
            if (this._pictureBox != null && this._pictureBox.ImageLocation != _Images[_element.SelectedIndex])
            {
                this._pictureBox.ImageLocation = _Images[_element.SelectedIndex];
                this._pictureBox.Invalidate();
            }

            Changed();
        }
        public override byte[] GetValue()
        {
            byte[] result = null;
            if (Force != "")
            {
                result = TTObjectFactory.StringToBytes(Force, Size);
            }
            else
            {
                // Looks up the VALUE of the shown NAME and converts it to Size bytes.
                string[] values = _items.GetValues(_element.Text);
                result = TTObjectFactory.StringToBytes(values.Length > 0 ? values[0] : "", Size);
            }
            return result;
        }

        public override int GetAndResult()
        {
            // Parses the VALUE at the selected position and masks it with And. Without an AND
            // attribute, And is -1, which keeps every bit. Example: VALUE "6" with And 0x4 gives
            // 4.
            return int.Parse(_items.GetValues(_element.SelectedIndex)[0]) & this.And;
        }

        public override void SetAndResult(int value)
        {
            // Example: 0x13 with And 0x0F becomes 3 and selects the item whose VALUE is "3". A
            // value with no matching item leaves the selection as it was.
            if (this.And != -1)
            {
                value = value & this.And;
            }
            if (_PositionMap.ContainsKey(value.ToString()))
            {
                this._element.SelectedIndex = _itemIndex = this._PositionMap[value.ToString()];
            }

            // Called after the selection change, whose event marks the property changed, so a
            // value set from outside ends up unchanged.
            NotChanged();
        }

        public override void SetValue(byte[] value)
        {
            int v = 0;
            // Bytes are read in the machine's byte order. Two bytes FF FF become -1 by sign
            // extension, and lengths other than 1, 2 or 4 leave v at 0.
            switch (value.Length)
            {
                case 1:
                    v = value[0];
                    break;
                case 2:
                    v = BitConverter.ToInt16(value, 0);
                    break;
                case 4:
                    v = BitConverter.ToInt32(value, 0);
                    break;
            }
            if (_PositionMap.ContainsKey(v.ToString()))
            {
                _element.SelectedIndex = _itemIndex = _PositionMap[v.ToString()];
                NotChanged();
            }
            else
            {
                // An unknown value keeps the previous position, reports the problem unless the
                // main form's SilentMsg is set, and marks the property changed.
                string message = formMessageParam3("List {0} ({1}) does not contain returned from the device value of {2}", Text, ID, v.ToString());
                _element.SelectedIndex = _itemIndex;
                Control c = _element.TopLevelControl;
                if (c != null)
                {
                    if (((fMain)c).SilentMsg == false)
                        MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Changed();
            }
        }

        private string formMessageParam2(string formatStr, string param1, string param2)
        {
            string r = System.Text.RegularExpressions.Regex.Replace(formatStr, "\\{0\\}", param1);
            r = System.Text.RegularExpressions.Regex.Replace(r, "\\{1\\}", param2);
            return r;
        }
        /// <summary>
        /// Replaces the literal placeholders "{0}", "{1}" and "{2}" one after another; other braces
        /// are left as they are.
        /// </summary>
        private string formMessageParam3(string formatStr, string param1, string param2, string param3)
        {
            string r = System.Text.RegularExpressions.Regex.Replace(formatStr, "\\{0\\}", param1);
            r = System.Text.RegularExpressions.Regex.Replace(r, "\\{1\\}", param2);
            r = System.Text.RegularExpressions.Regex.Replace(r, "\\{2\\}", param3);
            return r;
        }
        public override byte[] GetDefaultValue()
        {
            byte[] result = null;
            if (Force != "")
            {
                result = TTObjectFactory.StringToBytes(Force, Size);
            }
            else
            {
                // Without FORCE, the VALUE at _itemIndex is converted to Size bytes.
                result = TTObjectFactory.StringToBytes(_items[_itemIndex], Size);
            }
            return result;
        }

        public override string GetText()
        {
            // Returns the stored VALUE of the shown NAME, while GetPrettyText returns the NAME
            // itself.
            return _items[_element.Text];
        }

        public override string GetPrettyText()
        {
            return _element.Text;
        }
        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            // The image row, when present, is hidden together with the list.
            this._element.Visible = p;
            if (_pictureBox != null)
                this._pictureBox.Visible = p;
        }
    }
}
