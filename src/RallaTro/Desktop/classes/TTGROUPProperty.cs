/*
 * Groups child properties in one bordered panel and packs them into an integer of Size bytes:
 * GetValue ORs each child's GetAndResult shifted by its Shift and keeps the low Size bytes. There
 * is no reversed layout, and SetValue ignores its input, so the group's value comes only from what
 * the children hold. Change tracking, validation, selection, visibility and defaults are passed
 * down to every child.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class TTGROUPProperty : TTProperty
    {
        public List<TTProperty> Properties;
        private TableLayoutPanel _element;

        public TTGROUPProperty()
        {
            
        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            // Children are built only when absent, so a repeated InitFromXml keeps the existing
            // ones.
            if (Properties == null)
            {
                Properties = TTObjectFactory.GetProperties(doc.SelectSingleNode("PROPERTIES"));
            }
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);
            _element = new TableLayoutPanel();
            _element.RowCount = 1;
            _element.ColumnCount = 2;
            Container.Controls.Add(_element, 1, Container.RowCount - 1);
            _element.Dock = DockStyle.Top;
            _element.AutoSize = true;
            _element.AutoSizeMode = AutoSizeMode.GrowOnly;
            _element.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            _element.SuspendLayout();

            foreach (TTProperty property in Properties)
            {
                property.CreateInterface(_element);
                RowStyle rowStyle = new RowStyle();
                rowStyle.SizeType = SizeType.AutoSize;
                _element.RowStyles.Add(rowStyle);
            }

            _element.ResumeLayout();
        }

        public override byte[] GetValue()
        {
            int value = 0;
            foreach (TTProperty ttProperty in Properties)
            {
                // Example: children at Shift 0 and Shift 8 giving 5 and 1 yield (1 << 8) | 5 =
                // 0x105; with Size 1 only 0x05 is kept below.
                value = (ttProperty.GetAndResult() << ttProperty.Shift) | value;
            }

            byte[] aux = BitConverter.GetBytes(value);
            byte[] result = new byte[Size];
            for (int i = 0; i < Size; ++i)
            {
                result[i] = aux[i];
            }
            return result;
        }

        public override void SetDefaultValue()
        {

            base.SetDefaultValue();
            foreach (TTProperty property in Properties)
            {
                property.SetDefaultValue();
            }
        }

        /// <summary>
        /// Leaves every child untouched, so SetAndResult in effect only clears the changed flags.
        /// </summary>
        public override void SetValue(byte[] value)
        {

        }

        public override bool Validate()
        {
            foreach (TTProperty property in Properties)
            {
                if (!property.Validate()) return false;
            }
            return true;
        }

        public override bool IsChanged()
        {
            foreach (TTProperty property in Properties)
            {
                if (property.IsChanged()) return true;
            }
            return false;
        }

        public override void NotChanged()
        {
            base.NotChanged();
            foreach (TTProperty property in Properties)
            {
                property.NotChanged();
            }
        }

        public override int GetAndResult()
        {
            // Lets the group serve as a child of a packing property, which shifts this number into
            // place.
            return TTObjectFactory.BytesToInt(GetValue(), Size);
        }

        public override void SetAndResult(int value)
        {
            SetValue(BitConverter.GetBytes(value));
            NotChanged();
        }

        public override byte[] GetDefaultValue()
        {
            // Built from the string "0" at the width of Size, not from a VALUE attribute.
            return TTObjectFactory.StringToBytes("0", Size);
        }

        public override bool Selected
        {
            set
            {
                base.Selected = value;
                foreach (TTProperty property in Properties)
                {
                    property.Selected = Selected;
                }
            }
        }

        public override List<TTProperty> GetSubProperties()
        {
            List<TTProperty> properties = new List<TTProperty>();
            // Direct children first, then each child's own descendants, as one flat list.
            properties.AddRange(Properties);
            foreach (TTProperty property in Properties)
            {
                if (property.GetSubProperties() != null)
                {
                    properties.AddRange(property.GetSubProperties());
                }
            }
            return properties;
        }

        public override string GetPrettyText()
        {
            // No queremos verlas
            return string.Empty;
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            // _element exists only after CreateInterface, so visibility can be set only once the
            // interface is built.
            _element.Visible = p;
        }
    }
}
