/*
 * Lets the user pick one of several tabs from a drop-down, each tab carrying its own properties,
 * and stores the chosen tab's VALUE as one byte. TTTabInfo keeps a tab's NAME, VALUE, DEFAULT flag
 * and raw XML, and builds its page and property controls. TTTabProperty reads the TABS/TAB list
 * and puts the pages into a TabControl whose headers are squeezed to one pixel. It keeps the combo
 * box, the shown page and each tab's Selected flag in step. Change tracking and validation look
 * only at the chosen tab, while SetDefaultValue resets the properties of every other tab.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace RallaTro.Desktop.classes
{

    public class TTTabInfo
    {

        private string _name, _value;
        private bool _selected;
        private bool _default;
        /// <summary>
        /// Outer XML of the TAB node, parsed again by CreateInterface to build the tab's
        /// properties.
        /// </summary>
        public string _xml = "";
        public TabPage tpPage;
        public ScrollableControl scScroll;

        /// <summary>
        /// Empty until CreateInterface runs, so before that every loop over a tab's properties does
        /// nothing.
        /// </summary>
        public List<TTProperty> Properties;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // The flag is passed on to each property of the tab.
                if (Properties != null)
                {
                    foreach (var property in Properties)
                    {
                        property.Selected = value;
                    }
                }
                _selected = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        public string Xml
        {
            get
            {
                return _xml;
            }

            set
            {
                _xml = value;
            }
        }

        public bool Default
        {
            get
            {
                return _default;
            }

            set
            {
                _default = value;
            }
        }

        /**
           * Funcion que coge nombre y valor
           * Lo que pasa es solo coge del tab ese esto <TAB NAME="Hidden" VALUE="0"> para coger el conjunto de atributos detrás de tab.
           */
        public TTTabInfo(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            _default = false;
            // LastChild is the document's root element, the TAB node; NAME and VALUE must be
            // present or reading them fails on null.
            Name = doc.LastChild.Attributes["NAME"].Value;
            Value = doc.LastChild.Attributes["VALUE"].Value;
            if (doc.LastChild.Attributes["DEFAULT"] != null)
            {
                _default = doc.LastChild.Attributes["DEFAULT"].Value == "1";
            }
            Xml = xml;
            _selected = false;
            Properties = new List<TTProperty>();
        }

        public int CreateInterface(TabControl ctTab)
        {
            tpPage = new TabPage(_name);
            tpPage.BackColor = Color.White;
            ctTab.TabPages.Add(tpPage);

            scScroll = new ScrollableControl();
            scScroll.AutoScroll = true;
            tpPage.Controls.Add(scScroll);
            scScroll.Dock = DockStyle.Fill;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Xml);
            // The path starts at TAB, so the XML needs a TAB root. A tab without PROPERTIES gets
            // an empty page and reports height 0.
            XmlNode properties = doc.SelectSingleNode("TAB/PROPERTIES");
            if (properties != null)
            {
                Properties = TTObjectFactory.GetProperties(properties);

                TableLayoutPanel panel = new TableLayoutPanel();
                panel.AutoSize = true;
                panel.AutoSizeMode = AutoSizeMode.GrowOnly;
                panel.RowCount = 1;
                panel.ColumnCount = 2;
                scScroll.Controls.Add(panel);
                panel.Dock = DockStyle.Top;

                panel.SuspendLayout();
                foreach (TTProperty property in Properties)
                {
                    property.CreateInterface(panel);
                }
                panel.ResumeLayout();

                // The height goes back to the caller, which sizes the TabControl to the tallest
                // page.
                return panel.Height;
            }
            return 0;
        }
    }
    public class TTTabProperty : TTProperty
    {
        /// <summary>
        /// One entry per TAB node in document order; index i here matches index i in the combo box
        /// and in the TabControl.
        /// </summary>
        private List<TTTabInfo> _items;

        private TableLayoutPanel _containingPanel;
        private System.Windows.Forms.ComboBox _element;
        private System.Windows.Forms.TabControl _SubElement;

        /// <summary>
        /// Default tab value used by GetDefaultValue; the stored value comes from the selected tab
        /// instead.
        /// </summary>
        private string _value = "0";

        private bool ReadOnly;

        public TTTabProperty()
        {
            _items = new List<TTTabInfo>();
            ReadOnly = false;
        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["READONLY"] != null)
            {
                ReadOnly = doc.Attributes["READONLY"].Value == "1";
            }
            if (doc.Attributes["VALUE"] != null)
            {
                _value = doc.Attributes["VALUE"].Value;
            }

            var i = 0;
            var foundDefault = -1;
            foreach (XmlNode node in doc.SelectNodes("TABS/TAB"))
            {
                TTTabInfo info = new TTTabInfo(node.OuterXml);
                if (info.Default)
                {
                    foundDefault = i;
                }
                _items.Add(info);
                ++i;
            }

            //Control #278#
            if (doc.Attributes["VALUE"] == null && foundDefault != -1)
            {
                // Without a VALUE attribute the default is the tab marked DEFAULT="1", the last
                // one if several are marked. Failing that it is the first tab, and with no tabs it
                // stays "0".
                _value = _items[foundDefault].Value;
            }
            if (doc.Attributes["VALUE"] == null && foundDefault == -1 && _items.Count > 0)
            {
                _value = _items[0].Value;
            }
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _containingPanel = new TableLayoutPanel();
            _containingPanel.Dock = DockStyle.Fill;
            _containingPanel.RowCount = 2;
            _containingPanel.ColumnCount = 1;
            _containingPanel.AutoSize = true;
            _containingPanel.BackColor = System.Drawing.Color.LightGray;

            _element = new System.Windows.Forms.ComboBox();

            _SubElement = new System.Windows.Forms.TabControl();
            _SubElement.Appearance = TabAppearance.FlatButtons;
            // Headers are flat and one pixel high, so pages are switched only through the combo
            // box.
            _SubElement.ItemSize = new Size(0, 1);
            _SubElement.SizeMode = TabSizeMode.Fixed;
            // ReadOnly is kept in Tag on both controls, and the combo box is disabled when it is
            // set.
            _SubElement.Tag = ReadOnly;

            _element.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _element.Dock = System.Windows.Forms.DockStyle.Top;
            _element.SelectedIndexChanged += new System.EventHandler(_element_SelectedIndexChanged);
            _element.MouseWheel += new MouseEventHandler(MouseWheel);
            _element.Enabled = !ReadOnly;
            _element.Tag = ReadOnly;

            NotChanged();

            // The TabControl gets the tallest page's height plus 15, and at least 20 plus 15.
            int maxHeight = 20;

            foreach (TTTabInfo info in _items)
            {
                int height = info.CreateInterface(_SubElement);
                if (maxHeight < height) maxHeight = height;
                _element.Items.Add(info.Name);
            }

            if (_items.Count > 0)
            {
                // Starts on the first tab. Setting SelectedIndex raises SelectedIndexChanged,
                // which flags the property changed.
                _element.SelectedIndex = 0;
                _items[0].Selected = true;
                for (int i = 1; i < _items.Count; ++i)
                {
                    _items[i].Selected = false;
                }
                // The initial selection is no user edit.
                NotChanged();
            }

            _SubElement.Height = maxHeight + 15;

            _containingPanel.Controls.Add(_element);
            _containingPanel.Controls.Add(_SubElement);

            Container.Controls.Add(_containingPanel, 1, Container.RowCount - 1);
            // Moves the container to a new row so the next property does not land in this one.
            ++Container.RowCount;
        }

        private void MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
        }

        private void TabSelecting(object sender, TabControlCancelEventArgs e)
        {
            e.Cancel = ReadOnly;
        }

        /// <summary>
        /// Runs on every selection change, whether from the user or from SetValue. Only the chosen
        /// tab stays Selected, the page follows the index, and the property is flagged changed.
        /// </summary>
        private void _element_SelectedIndexChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < _items.Count; ++i)
            {
                _items[i].Selected = (_element.SelectedIndex == i);
            }
            _SubElement.SelectedIndex = _element.SelectedIndex;
            Changed();
        }

        public override byte[] GetValue()
        {
            TTTabInfo info = _items[_element.SelectedIndex];
            // Byte.Parse accepts only 0 to 255, so a VALUE outside that range throws here. The
            // result is always one byte, whatever Size is.
            return new byte[1] { Byte.Parse(info.Value) };
        }

        public override void SetValue(byte[] value)
        {
            bool oldReadOnlyState = this.ReadOnly; this.ReadOnly = false;

            byte val = value[0];
            for (int i = 0; i < _items.Count; ++i)
            {
                TTTabInfo info = _items[i];
                // Matches by decimal text, so a tab with VALUE "01" is not found for byte 1. When
                // nothing matches, every tab is unselected and the combo box keeps its old index.
                if (info.Value == val.ToString())
                {
                    _element.SelectedIndex = i;
                    info.Selected = true;
                }
                else
                {
                    info.Selected = false;
                }
            }
            // Resets the tabs not chosen; NotChanged then clears the flag raised by the selection
            // change.
            SetDefaultValue();
            NotChanged();

            this.ReadOnly = oldReadOnlyState;
        }

        public override byte[] GetDefaultValue()
        {
            // Example: Value "2" with Size 1 gives the single byte 0x02.
            byte[] aux = BitConverter.GetBytes(Convert.ToInt32(Value));

            byte[] result = new byte[Size];
            for (int i = 0; i < Size; ++i)
            {
                result[i] = aux[i];
            }
            return result;
        }

        public override bool IsChanged()
        {
            // Only the shown tab's properties count, so edits left on hidden tabs do not mark the
            // property changed.
            foreach (var property in _items[_element.SelectedIndex].Properties)
            {
                if (property.IsChanged()) return true;
            }

            return base.IsChanged();
        }

        public override bool Validate()
        {
            foreach (var property in _items[_element.SelectedIndex].Properties)
            {
                if (!property.Validate()) return false;
            }
            return true;
        }

        public override void NotChanged()
        {
            base.NotChanged();
            // Clears every tab's properties, hidden ones too.
            foreach (TTTabInfo item in _items)
            {
                foreach (var property in item.Properties)
                {
                    property.NotChanged();
                }
            }
        }

        public override bool Selected
        {
            set
            {
                base.Selected = value;
                foreach (TTTabInfo item in _items)
                {
                    // Every tab gets the same flag, so true from a parent also marks hidden tabs
                    // Selected.
                    item.Selected = Selected;
                }
            }
        }

        public override void ApplyValue()
        {
            SetDefaultValue();
        }

        public override void SetDefaultValue()
        {
            for(int i =0;i< _items.Count;++i)
            {
                // The chosen tab keeps its values; the others, with all their nested properties,
                // return to defaults.
                if (i != _element.SelectedIndex)
                {
                    foreach (var property in _items[i].Properties)
                    {
                        property.SetDefaultValue();
                        List<TTProperty> lst = property.GetSubProperties();
                        if (lst != null)
                        {
                            foreach (var prop in lst)
                            {
                                prop.SetDefaultValue();
                            }
                        }
                    }
                }
            }
        }

        public override List<TTProperty> GetSubProperties()
        {
            List<TTProperty> properties = new List<TTProperty>();

            // As a side effect, the chosen tab and every nested property are marked Selected.
            TTTabInfo item =  _items[_element.SelectedIndex];
            item.Selected = true;
            properties.AddRange(item.Properties);

            foreach (var subproperty in item.Properties)
            {
                var nestedProperties = subproperty.GetSubProperties();
                if (nestedProperties != null)
                {
                    foreach (var prop in nestedProperties)
                    {
                        prop.Selected = true;
                    }
                    properties.AddRange(nestedProperties);
                }
            }

            return properties;
        }

        public override string GetText()
        {
            // Gives the chosen tab's VALUE text; GetPrettyText gives its name.
            return _items[_element.SelectedIndex].Value;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            _element.Visible = p;
            _containingPanel.Visible = p;
        }

        public override string GetPrettyText()
        {
            return _items[_element.SelectedIndex].Name;
        }
    }
}
