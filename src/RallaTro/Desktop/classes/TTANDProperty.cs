/*
 * Packs several child properties into one integer field of Size bytes, with each child placed at
 * the bits from its Shift upward. InitFromXml builds the children from the PROPERTIES node and
 * reads the REVERSE and VALUE attributes. CreateInterface nests the children's controls in one
 * bordered panel, and transposes it when REVERSE is "1". GetValue ORs each child's shifted
 * GetAndResult and keeps the low Size bytes; SetValue goes the other way and hands each child the
 * packed number shifted right by its Shift. GetAndResult and SetAndResult expose the packed
 * number, so this field can itself be the child of another packing property.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace RallaTro.Desktop.classes
{
    public class TTANDProperty : TTProperty
    {
        /// <summary>
        /// Panel holding the children's controls. After a reversed layout it refers to the
        /// transposed panel, so SetVisibility acts on the panel that is shown.
        /// </summary>
        private TableLayoutPanel _element;

        /// <summary>
        /// Taken from VALUE and returned by GetDefaultValue; packedValue holds the number last
        /// unpacked by SetValue.
        /// </summary>
        private int defaultValue;
        private int packedValue;
        private bool reverse;

        public List<TTProperty> Properties;

        public TTANDProperty()
        {

        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            // Children are built only on the first call, so a repeated InitFromXml keeps the
            // existing child objects.
            if (Properties == null)
            {
                Properties = TTObjectFactory.GetProperties(doc.SelectSingleNode("PROPERTIES"));
            }

            reverse = false;
            if (doc.Attributes["REVERSE"] != null)
            {
                reverse = doc.Attributes["REVERSE"].Value == "1";
            }

            if (doc.Attributes["VALUE"] != null)
            {
                // Parsed as a 64-bit number and then cast, so a value past the int range wraps:
                // "4294967295" becomes -1.
                defaultValue = packedValue = (int)Int64.Parse(doc.Attributes["VALUE"].Value);
            }
            else
            {
                defaultValue = packedValue = 0;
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

            // The layout is transposed: a control at column c, row r moves to column r, row c.
            // What stood in column 0 ends up in row 0 and column 1 in row 1, one child per column.
            if (reverse)
            {
                TableLayoutPanel _elementAux = new TableLayoutPanel();
                _elementAux.RowCount = 2;
                _elementAux.ColumnCount = _element.RowCount;
                _elementAux.Dock = DockStyle.None;
                _elementAux.AutoSize = true;
                _elementAux.AutoSizeMode = AutoSizeMode.GrowOnly;
                _elementAux.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                _elementAux.SuspendLayout();

                for (int i = 0; i < _elementAux.ColumnCount; i++)
                {
                    ColumnStyle colStyle = new ColumnStyle();
                    colStyle.SizeType = SizeType.AutoSize;
                    _elementAux.ColumnStyles.Add(colStyle);
                }

                for (int col = 0; col < _element.ColumnCount; col++)
                {
                    for (int row = 0; row < _element.RowCount; row++)
                    {
                        Control ctrl = _element.GetControlFromPosition(col, row);
                        if (ctrl != null)
                        {
                            _elementAux.Controls.Add(ctrl, row, col);
                            _element.Controls.Remove(ctrl);
                        }
                    }
                }

                _elementAux.ResumeLayout();
                Container.Controls.Remove(_element);
                _element = _elementAux;
                Container.Controls.Add(_element, 1, Container.RowCount - 1);
            }
        }

        public override byte[] GetValue()
        {
            int value = 0;
            foreach (TTProperty ttProperty in Properties)
            {
                // Example: a child at Shift 0 giving 3 and a child at Shift 4 giving 2 make (2 <<
                // 4) | 3 = 0x23. Overlapping bits are ORed, not added.
                value = (ttProperty.GetAndResult() << ttProperty.Shift) | value;
            }

            // BitConverter writes machine byte order, which is low byte first on a little-endian
            // machine, so Size 1 keeps only the lowest eight bits: 0x123 becomes 0x23.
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

        public override void SetValue(byte[] value)
        {
            this.packedValue = 0;
            // A one-byte input is taken as that byte whatever Size says. Longer inputs are read at
            // the width of Size, and a Size other than 1, 2 or 4 leaves packedValue at 0.
            if (value.Length == 1)
            {
                this.packedValue = Convert.ToInt32(value[0]);
            }
            else
            {
                switch (Size)
                {
                    case 1:
                        this.packedValue = Convert.ToInt32(value[0]);
                        break;
                    case 2:
                        // Read as unsigned, so 0xFF 0xFF gives 65535, not -1.
                        this.packedValue = BitConverter.ToUInt16(value, 0);
                        break;
                    case 4:
                        this.packedValue = BitConverter.ToInt32(value, 0);
                        break;
                };
            }


            foreach (TTProperty ttProperty in Properties)
            {
                // Each child gets everything above its Shift: 0x23 gives the Shift-4 child 0x2 and
                // the Shift-0 child 0x23. Cutting that down to its own bits is left to the child,
                // as TTHiddenProperty does with And.
                ttProperty.SetAndResult(this.packedValue >> ttProperty.Shift);
            }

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
            return TTObjectFactory.BytesToInt(GetValue(), Size);
        }

        public override void SetAndResult(int value)
        {
            // The int arrives as four bytes, so SetValue reads it at the width of Size. NotChanged
            // keeps a value pushed down from a parent from counting as an edit.
            SetValue(BitConverter.GetBytes(value));
            NotChanged();
        }

        public override byte[] GetDefaultValue()
        {
            byte[] aux = BitConverter.GetBytes(defaultValue);
            byte[] result = new byte[Size];
            for (int i = 0; i < Size; ++i)
            {
                result[i] = aux[i];
            }
            return result;
        }

        public override bool Selected
        {
            set
            {
                base.Selected = value;
                foreach (TTProperty property in Properties)
                {
                    // Reads the base getter, so children get the flag the base holds after the
                    // assignment.
                    property.Selected = Selected;
                }
            }
        }

        public override List<TTProperty> GetSubProperties()
        {
            List<TTProperty> properties = new List<TTProperty>();
            // Direct children come first, then each child's descendants in child order, giving one
            // flat list of the subtree.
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
            _element.Visible = p;
        }
    }
}
