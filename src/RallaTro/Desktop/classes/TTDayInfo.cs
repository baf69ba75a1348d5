/*
 * Holds one day's label and its properties, which are parsed from XML, and adds them as a row to a
 * table layout. Each property then adds its own controls to a nested two-column table.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace RallaTro.Desktop.classes
{
    public class TTDayInfo
    {
        private string _day;
        public string _xml;
        public List<TTProperty> Properties;

        public string Day
        {
            get
            {
                return _day;
            }
            set
            {
                _day = value;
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
        public TTDayInfo(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Xml = xml;
            Properties = new List<TTProperty>();
            var xd = new XmlDocument();
            xd.LoadXml(Xml);
            // The XPath is relative to the document, so it finds the root element only when that
            // element is itself named PROPERTIES.
            XmlNode nodeProperties = xd.SelectSingleNode("PROPERTIES");
            Properties = TTObjectFactory.GetProperties(nodeProperties);
        }

        /// <summary>
        /// Adds exactly one row to MainContainer. The Day label goes in column 0. A nested table
        /// for the properties goes in column 1 only when there are properties; with none, that cell
        /// stays empty.
        /// </summary>
        public void CreateInterface(TableLayoutPanel MainContainer)
        {
            MainContainer.RowCount++;
            var label = new Label { Text = Day };
            MainContainer.Controls.Add(label, 0, MainContainer.RowCount - 1);
            if (Properties.Count > 0)
            {
                var panelProperties = new TableLayoutPanel {AutoSizeMode = AutoSizeMode.GrowOnly, RowCount = 1, ColumnCount = 2};
                MainContainer.Controls.Add(panelProperties, 1, MainContainer.RowCount - 1);
                panelProperties.Dock = DockStyle.Fill;
                panelProperties.AutoSize = true;
                // Layout is suspended while each property adds its controls, so the nested table
                // is laid out once at the end and not after every control.
                panelProperties.SuspendLayout();
                foreach (var p in Properties)
                {
                    p.CreateInterface(panelProperties);
                }
                panelProperties.ResumeLayout();
            }

        }

    }
}
