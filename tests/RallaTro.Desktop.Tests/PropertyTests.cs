/*
 * Builds property pages from spec XML and checks how their properties take values in both
 * directions: bytes loaded through SetValue and read back by GetValue, and text typed into the
 * page's first input box and checked by Validate. Page either wraps raw PROPERTY lines in a test
 * ELEMENT or copies a real element from the program's specification. Box finds the control a user
 * would type into. Bytes turns string cases into the same byte form the properties hold, so byte
 * and text cases share one test.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RallaTro.Desktop.classes;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    [Collection("DesktopJobs")]   // its message boxes are closed by title-blind timers, so it runs alone
    public class PropertyTests
    {
        /// <summary>
        /// The page of a spec element (an ELEMENT ID), or of an element whose PROPERTIES are the
        /// given spec lines, built as the program builds it.
        /// </summary>
        static TTPropertyPage Page(string spec)
        {
            // A spec that begins with "<" is taken as PROPERTY lines and wrapped in a throwaway
            // ELEMENT; anything else is looked up as an ELEMENT ID in the last child of the
            // program's specification.
            string xml = spec.StartsWith("<")
                ? $"<ELEMENT ID='TEST' PRODUCTNAME='Test'><PROPERTIES>{spec}</PROPERTIES></ELEMENT>"
                : TTObjectFactory.GetSpecification().LastChild.SelectSingleNode($"ELEMENT[@ID='{spec}']").OuterXml;
            var page = new TTPropertyPage(xml);
            // CreateInterface builds the controls, which the typed-value tests search with Box and
            // which the properties read and write.
            page.CreateInterface();
            return page;
        }

        /// <summary>The first box a user types into.</summary>
        static Control Box(Control c) =>
            c is NumericUpDown || c is TextBox ? c : c.Controls.Cast<Control>().Select(Box).FirstOrDefault(b => b != null);

        /// <summary>
        /// Byte arrays pass through unchanged; strings become UTF-16 little-endian, two bytes per
        /// character, so "Coffee" is 12 bytes and a 16-character NAME is 32.
        /// </summary>
        static byte[] Bytes(object value) => value as byte[] ?? Encoding.Unicode.GetBytes((string)value);

        [Theory]
        [InlineData("<PROPERTY ID='P' TYPE='INTLIST' SIZE='6' LENGTH='3'/>", "P", new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 1, 2, 3, 4, 5, 0 })]
        [InlineData("<PROPERTY ID='P' TYPE='INTLIST' SIZE='6' LENGTH='3'/>", "P", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, new byte[] { 1, 2, 3, 4, 5, 6 })]
        [InlineData("<PROPERTY ID='P' TYPE='PASSWORD' LENGTH='6'/>", "P", "Coffee", "Coffee")]
        [InlineData("<PROPERTY ID='P' TYPE='PASSWORD' SIZE='8'/>", "P", "", "ffff")]
        [InlineData("VEGA6_ZONE", "NAME", "Front door and hall", "Front door and h")]   // LENGTH 16
        public void LoadedValueIsWrittenAsTheFieldHoldsIt(string spec, string id, object loaded, object written)
        {
            // The loaded bytes are padded or cut to the field's size: five bytes into SIZE 6 gain
            // one trailing 0, and twelve keep only the first six.
            var p = Page(spec).GetPropertyById(id);
            p.SetValue(Bytes(loaded));
            Assert.Equal(Bytes(written), p.GetValue());
        }

        [Theory]
        [InlineData("<PROPERTY ID='P' TYPE='INTLIST' SIZE='6' LENGTH='3' MIN='-100' MAX='100'/>", "-2", new byte[] { 0xFE, 0, 0, 0xFF, 0, 0 })]
        [InlineData("<PROPERTY ID='P' TYPE='INTBASE' SIZE='2' INTBASE='10'/>", "40000", new byte[] { 0x40, 0x9C })]
        [InlineData("<PROPERTY ID='P' TYPE='INTBASE' SIZE='2' INTBASE='16'/>", "10000", null)]   // null: refused
        [InlineData("<PROPERTY ID='P' TYPE='INTBASE' SIZE='1'/>", "100", null)]
        public void TypedValueIsWrittenOrRefused(string spec, string typed, byte[] written)
        {
            var page = Page(spec);
            // The text goes into the first NumericUpDown or TextBox found depth-first, as a user
            // would type it.
            Box(page.page).Text = typed;
            var p = page.GetPropertyById("P");
            bool valid = true;
            // valid starts true and is overwritten by Validate; any message box it opens for a
            // refused value is closed so the call can return.
            TreeTests.ClosingDialogs(() => valid = p.Validate());
            // 40000 is 0x9C40, so it fits two bytes and is expected low byte first as 40 9C; 10000
            // read in base 16 is 0x10000, which needs a third byte.
            Assert.Equal(written != null, valid);
            if (valid)
                Assert.Equal(written, p.GetValue());
        }

        [Fact]
        public void ListOnAHiddenTabPageKeepsItsItems()
        {
            var page = Page("<PROPERTY ID='KEYMODE' TYPE='TAB' SIZE='1'><TABS><TAB NAME='All' VALUE='0' DEFAULT='1'/><TAB NAME='Key' VALUE='16'><PROPERTIES>"
                + "<PROPERTY ID='KEYTYPE' TYPE='LIST' SIZE='1'><ITEMS><ITEM NAME='Pulse' VALUE='0' DEFAULT='1'/><ITEM NAME='Latched' VALUE='1'/></ITEMS></PROPERTY>"
                + "</PROPERTIES></TAB></TABS></PROPERTY>");
            var tab = page.GetPropertyById("KEYMODE");
            // Only SetValue is called here, not Changed, so the page is switched without marking
            // it edited.
            tab.SetValue(new byte[] { 0 });    // the Key page is hidden and reset
            tab.SetValue(new byte[] { 16 });
            var list = page.GetPropertyById("KEYTYPE");
            list.SetValue(new byte[] { 1 });
            // The Key tab's list must still hold its items after being hidden and shown again, or
            // the value 1 set above could not be read back.
            Assert.Equal("1", list.GetText());
        }
    }
}
