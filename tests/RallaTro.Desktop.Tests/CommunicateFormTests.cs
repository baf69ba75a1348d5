using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WelteRex.Communication;
using WelteRex.Interface;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    /// <summary>The communication form as a tree element's job shows it (NewCommunicate: Media from the specification, ShowDialog), with a user at its buttons and dialogs.</summary>
    [Collection("DesktopJobs")]
    public class CommunicateFormTests
    {
        /// <summary>
        /// A device whose media description offers a modem and TCP only (the RS232 and USB tabs are removed): a
        /// configuration saved for one of them, opened with the form's Load button, selects that medium.
        /// </summary>
        [Theory]
        [InlineData("MODEM")]
        [InlineData("TCP")]
        public void LoadedConfigurationSelectsItsMedium(string type)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".XML");
            File.WriteAllText(file, $"<MEDIACONFIGURATION TYPE=\"{type}\" COM=\"COM/dev/ttyUSB9\" PARITY=\"None\" BAUDRATE=\"9600\" STOPBITS=\"1\" DATABITS=\"8\" MYNUMBER=\"5551234\" INITSTRING=\"ATZ\" HOST=\"10.0.0.7\" PORT=\"4001\"/>");
            var f = new fCommunicate { Operation = Operation.Download, Media = "<MEDIA><ITEMS><ITEM NAME=\"MODEM\"/><ITEM NAME=\"TCP\"/></ITEMS></MEDIA>" };
            string selected = null;
            bool loaded = false;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Modal && d.Visible && d != f);
                if (open != null)   // the Load button's file dialog: the file's name, then Open
                {
                    var controls = open.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).ToList();
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    open.BeginInvoke((Action)controls.OfType<Button>().First(b => b.Text == "Open").PerformClick);
                }
                else if (f.Visible && !loaded)
                {
                    loaded = true;
                    f.BeginInvoke((Action)((Button)f.Controls.Find("bLoad", true)[0]).PerformClick);
                }
                else if (f.Visible && selected == null)
                {
                    selected = f.GetConnectionProperties().DocumentElement.GetAttribute("TYPE");
                    f.Close();
                }
            };
            timer.Start();
            f.ShowDialog();
            timer.Dispose();
            f.Dispose();
            File.Delete(file);
            Assert.Equal(type, selected);
        }
    }
}
