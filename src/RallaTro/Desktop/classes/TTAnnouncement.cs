/*
 * Reads an announcement from XML, then decides whether to show it by calling the named method of
 * IntegratedAnnouncements with the page and this announcement. That method reports through
 * checkResult, which ShouldShow returns. ReadFromXml must run before ShouldShow so a method name
 * is set.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class TTAnnouncement
    {
        private string methodName;

        public string Message;

        public bool checkResult;

        protected TTPropertyPage page;

        public TTAnnouncement(TTPropertyPage aPage)
        {
            page = aPage;
        }

        public void ReadFromXml(XmlNode node)
        {
            // A node lacking METHODNAME or MESSAGE throws a null reference here.
            methodName = node.Attributes["METHODNAME"].Value;
            Message = node.Attributes["MESSAGE"].Value;
        }
        /// <summary>
        /// Same reflection pattern as integrated rules, but against IntegratedAnnouncements; the
        /// called method sets checkResult.
        /// </summary>
        public bool ShouldShow()
        {
            IntegratedAnnouncements classWithMethod = new IntegratedAnnouncements();
            Type typeClassWithMethod = classWithMethod.GetType();

            object[] parameters = new object[2];
            parameters[0] = page;
            parameters[1] = this;

            // A null target means only a static method can be called; its return value is
            // discarded.
            typeClassWithMethod.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, null, parameters);

            return checkResult;
        }
    }

}
