/*
 * Holds a fixed number from the VALUE attribute with no controls. It shows nothing and ignores
 * visibility, yet still fills Size bytes when a packing parent reads it.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class TTHiddenProperty : TTProperty
    {
        private int _value;

        public TTHiddenProperty()
        {

        }

        public override void InitFromXml(XmlNode Node)
        {
            base.InitFromXml(Node);
            if (Node.Attributes["VALUE"] != null)
            {
                _value = Int32.Parse(Node.Attributes["VALUE"].Value);
            }
            else
            {
                _value = 0;
            }
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
        }

        public override byte[] GetValue()
        {
            byte[] aux = BitConverter.GetBytes(_value);

            byte[] result = new byte[Size];
            // Copies the int's four bytes, low byte first on a little-endian machine, and pads
            // with zeros: with Size 6, bytes 4 and 5 are 0.
            for (int i = 0; i < Size; ++i)
            {
                if (aux.Length <= i)
                    result[i] = 0;
                else
                    result[i] = aux[i];
            }

            return result;
        }

        public override byte[] GetDefaultValue()
        {
            return GetValue();
        }
        public override int GetAndResult()
        {
            return _value & And;
        }

        public override void SetAndResult(int value)
        {
            // -1 has every bit set, so masking with it would change nothing and is skipped.
            if (And != -1)
                value &= And;
            _value = value;
            NotChanged();
        }

        public override string GetPrettyText()
        {
            // No queremos verlas
            return string.Empty;
        }

        public override void SetVisibility(bool p)
        {
        }
    }
}
