/*
 * Takes up Size bytes of the stored block with no controls; GetValue gives that many zero bytes.
 */
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace RallaTro.Desktop.classes
{
    public class TTPadProperty : TTProperty {
        public TTPadProperty() { }

        public override void InitFromXml(XmlNode Node) {
            base.InitFromXml(Node);
        }

        public override void CreateInterface(TableLayoutPanel Container) {
        }

        public override byte[] GetValue() {
            return new byte[Size];
        }

        public override void SetVisibility(bool p) {
        }
    }
}
