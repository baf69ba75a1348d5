/*
 * Holds one set of properties for each day of the week, all seven built from the same PROPERTIES
 * XML and stored back to back as one byte block. InitFromXml makes the days with translated names,
 * Sunday first, and CreateInterface lays each day's controls into one panel. GetValue and SetValue
 * walk the days in that order and each day's properties in order, so every day's bytes sit at a
 * fixed offset. GetPrettyValues writes the same day-by-day tree as export entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

using WelteRex.Language;
using static RallaTro.Desktop.XLSExport;

namespace RallaTro.Desktop.classes
{
    public class TTWeekProperty : TTProperty
    {

        private List<TTDayInfo> _items;

        private TableLayoutPanel _element;

        private string defaultValue = "";

        public TTWeekProperty()
        {
            _items = new List<TTDayInfo>();
        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            if (doc.Attributes["VALUE"] != null)
            {
                defaultValue = doc.Attributes["VALUE"].Value;
            }

            // Days are built only once; a repeated InitFromXml keeps the existing ones.
            if (_items.Count > 0)
            {
                return;
            }

            // The PROPERTIES node must exist, since its OuterXml is read for every day.
            XmlNode properties = doc.SelectSingleNode("PROPERTIES");

            for (int day = 0; day < 7; ++day)
            {
                TTDayInfo info = new TTDayInfo(properties.OuterXml);
                switch (day)
                {
                    case 0:
                        // Day 0 is Sunday, so the stored block begins with Sunday's bytes.
                        info.Day = Translations.Translate("Sunday");
                        break;
                    case 1:
                        info.Day = Translations.Translate("Monday");
                        break;
                    case 2:
                        info.Day = Translations.Translate("Tuesday");
                        break;
                    case 3:
                        info.Day = Translations.Translate("Wednesday");
                        break;
                    case 4:
                        info.Day = Translations.Translate("Thursday");
                        break;
                    case 5:
                        info.Day = Translations.Translate("Friday");
                        break;
                    case 6:
                        info.Day = Translations.Translate("Saturday");
                        break;
                }
                _items.Add(info);
            }
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _element = new TableLayoutPanel();
            _element.AutoSizeMode = AutoSizeMode.GrowOnly;
            _element.RowCount = 1;
            _element.ColumnCount = 2;
            Container.Controls.Add(_element, 1, Container.RowCount - 1);
            _element.Dock = DockStyle.Fill;
            _element.AutoSize = true;
            _element.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            _element.SuspendLayout();

            foreach (TTDayInfo info in _items)
            {
                info.CreateInterface(_element);
            }

            _element.ResumeLayout();

        }

        public override byte[] GetValue()
        {
            // The block is seven times one day's size, taken from the first day; the days come
            // from the same XML, so their sizes match. Example: properties of 1 and 2 bytes make 3
            // bytes a day and 21 in all, with Monday at offset 3.
            int size = 0;
            foreach (TTProperty property in _items[0].Properties)
            {
                size += property.Size;
            }

            byte[] result = new byte[size * 7];
            int indexResult = 0;
            foreach (TTDayInfo info in _items)
            {
                foreach (TTProperty property in info.Properties)
                {
                    byte[] aux = property.GetValue();
                    aux.CopyTo(result, indexResult);
                    // The offset moves by the bytes each property actually returned.
                    indexResult += aux.Length;
                }
            }
            return result;
        }

        public override void SetValue(byte[] value)
        {
            int index = 0;

            foreach (TTDayInfo info in _items)
            {
                foreach (TTProperty property in info.Properties)
                {
                    // Each property gets exactly its Size bytes. The input must hold all seven
                    // days, or the copy reads past its end.
                    byte[] aux = new byte[property.Size];
                    for (int i = 0; i < property.Size; ++i)
                    {
                        aux[i] = value[i + index];
                    }
                    property.SetValue(aux);
                    index += aux.Length;
                }
            }
        }

        public override bool IsChanged()
        {
            foreach (TTDayInfo info in _items)
            {
                foreach (TTProperty property in info.Properties)
                {
                    if (property.IsChanged()) return true;
                }
            }

            return false;
        }

        public override bool Validate()
        {
            foreach (TTDayInfo info in _items)
            {
                foreach (TTProperty property in info.Properties)
                {
                    if (!property.Validate()) return false;
                }
            }
            return true;
        }

        public override void NotChanged()
        {
            // Only the days' properties are cleared; the base flag is left as it is.
            foreach (TTDayInfo info in _items)
            {
                foreach (TTProperty property in info.Properties)
                {
                    property.NotChanged();
                }
            }
        }

        public override string GetPrettyText()
        {
            // Gives null instead of text; the days' values are exported through GetPrettyValues.
            return null;
        }

        public override byte[] GetDefaultValue()
        {
            int size = 0;
            foreach (TTProperty property in _items[0].Properties)
            {
                size += property.Size;
            }

            byte[] result = new byte[size * 7];
            // The bytes Hex2ByteArray makes from VALUE go to the start of the block, and the rest
            // stay zero.
            TTObjectFactory.Hex2ByteArray(this.defaultValue).CopyTo(result, 0);
            return result;
        }

        public override void GetPrettyValues(ExportEntry parent, ExportType recursiveExportType, int level)
        {
            // An ExportType set on this property overrides the one passed down and is handed to
            // every entry below it.
            if(this.ExportType != ExportType.NotSpecified)
            {
                recursiveExportType = this.ExportType;
            }
            // The export is three levels deep: this property at level, each day at level + 1 and
            // each setting at level + 2.
            ExportEntry xmlProperty = new ExportEntry() { NodeType = ExportNodeType.Property, Level = level, Key = this.Text, Value = string.Empty, ExportType = recursiveExportType };
            parent.Add(xmlProperty);
            foreach (TTDayInfo info in _items)
            {
                ExportEntry xmlDay = new ExportEntry() { NodeType = ExportNodeType.Property, Level = level + 1, Key = info.Day, Value = string.Empty, ExportType = recursiveExportType };
                xmlProperty.Add(xmlDay);

                foreach (TTProperty property in info.Properties)
                {
                    ExportEntry xmlSetting = new ExportEntry() { NodeType = ExportNodeType.Property, Level = level + 2, Key = property.Text, Value = property.GetPrettyText(), ExportType = recursiveExportType };
                    xmlDay.Add(xmlSetting);
                }
            }
        }
    }
}
