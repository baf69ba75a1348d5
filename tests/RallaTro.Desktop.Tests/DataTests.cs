using System;
using System.IO;
using System.Linq;
using System.Xml;
using RallaTro.Desktop.classes;
using Xunit;

namespace RallaTro.Desktop.Tests
{
    public class DataTests
    {
        [Fact]
        public void AjaxServiceDateRuleReadsDayMonthYear()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration", "ajax", "config", "ajax.xml"));
            var panel = doc.SelectSingleNode("ELEMENTS/ELEMENT[@ID='AJAX_PANEL']");
            // Keeps only the SERVICE_ properties, so the page built from this element has exactly
            // one TTDateRule for Single to find.
            foreach (XmlNode p in panel.SelectNodes("PROPERTIES/PROPERTY[not(starts-with(@ID,'SERVICE_'))]")) p.ParentNode.RemoveChild(p);
            var page = new TTPropertyPage(panel.OuterXml);
            page.CreateInterface();
            // Every property starts from its default, so the rule reads a value for each date part
            // and not only the ones set below.
            foreach (var p in page.Properties) p.SetValue(p.GetDefaultValue());
            var rule = page.Rules.OfType<TTDateRule>().Single();
            page.GetPropertyById("SERVICE_DAY").SetValue(new byte[] { 15 });
            Assert.Null(rule.IsValid());
            page.GetPropertyById("SERVICE_MONTH").SetValue(new byte[] { 2 });
            // No February has a 30th day in any year, so the rule must report an error whatever
            // year the page holds.
            page.GetPropertyById("SERVICE_DAY").SetValue(new byte[] { 30 });
            Assert.NotNull(rule.IsValid());
        }
    }
}
