/*
 * Sets up the program's surroundings once per test module, then builds panels the way the program
 * does and drives their property pages through edit, apply, cancel and unique-group checks. Init
 * runs when the module loads, before any test, so element specifications and translations resolve
 * against the test output folder. Page binds a page to a tree element and loads its stored values.
 * Edit changes a property as the user would. ClosingDialogs runs an action while closing every
 * modal box it opens; PropertyTests uses it too.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RallaTro.Desktop.classes;
using WelteRex.Language;
using Xunit;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler matches this attribute by its full name, so declaring it here lets Init
    /// below run as a module initializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] sealed class ModuleInitializerAttribute : Attribute { }
}

namespace RallaTro.Desktop.Tests
{
    static class TestStart
    {
        /// <summary>
        /// "__Internal" resolves the symbol in the running process, so this calls the Mono
        /// runtime's own function.
        /// </summary>
        [DllImport("__Internal")] static extern void mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>
        /// The program finds its data beside Application.ExecutablePath (Mono: the command line's
        /// first argument, here the test host): point it at the program's exe in the test output.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // Replaces the process's argument list with a single entry, the program's exe in the
            // output folder, so Application.ExecutablePath points there.
            mono_runtime_set_main_args(1, new[] { System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RallaTro.Desktop.exe") });
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The current language must be set before any test calls Translations.Translate or
            // builds a page.
            TTLanguages.CurrentLanguage = TTLanguages.Languages[TTLanguages.SelectedIndex];
        }
    }

    public class TreeTests
    {
        static TTPropertyPage Page(TTTreeElement el)
        {
            // CreateInterface must come before GetValues, since the stored values are loaded into
            // the controls it creates.
            var page = new TTPropertyPage(TTObjectFactory.GetSpecification().LastChild.SelectSingleNode($"ELEMENT[@ID='{el.ID}']").OuterXml);
            page.CreateInterface();
            page.node = el.treeNode;
            el.page = page;
            el.GetValues(page);
            return page;
        }

        static void Edit(TTPropertyPage page, string id, byte[] value)
        {
            var p = page.GetPropertyById(id);
            p.SetValue(value);
            // Changed is what makes the page count the property as edited, so IsChanged and
            // ApplyPropertyChanges see it.
            p.Changed();
        }

        /// <summary>Runs action, closing each modal box it opens; returns their titles.</summary>
        internal static string ClosingDialogs(Action action)
        {
            string closed = "";
            var timer = new Timer { Interval = 200 };
            // A Windows Forms timer ticks on the UI thread while a modal box runs its message
            // loop, so it can close the box that action is waiting on.
            timer.Tick += (s, e) =>
            {
                // Titles are joined with ";", so one box with an empty title returns ";" and no
                // box returns "".
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { closed += f.Text + ";"; f.Close(); }
            };
            timer.Start();
            action();
            timer.Dispose();
            return closed;
        }

        /// <summary>A panel (VEGA6 unless named) under the system root, as New and Add build it.</summary>
        internal static TTTreeElement Panel(string id = "VEGA6_PANEL")
        {
            var root = TTObjectFactory.GetElementById("SYSTEM", false);
            new TreeView().Nodes.Add(root.treeNode);
            // The new panel's tree node is returned, and its Tag holds the element.
            return (TTTreeElement)TTTreeElement.FillTreeNodeWithDefaultTDFOrXML(root.treeNode, id).Tag;
        }

        static byte[] Text(string s) => Encoding.Unicode.GetBytes(s);

        [Fact]
        public void BuildsElementWithAutoCreatedNumberedChildren()
        {
            var panel = Panel();
            // A new VEGA6 panel comes with four zone children, numbered in order.
            Assert.Equal(new[] { "Zone 1", "Zone 2", "Zone 3", "Zone 4" }, panel.treeNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void ApplyStoresAndAFailingRuleKeepsTheOldValue()
        {
            var panel = Panel();
            var page = Page(panel);
            Edit(page, "PASSWORD2", new byte[] { 5, 0 });
            page.ApplyPropertyChanges(panel.treeNode);
            Assert.Equal(new byte[] { 5, 0 }, panel.GetElementByID("PASSWORD2").data);
            // After a successful apply the page no longer counts as edited.
            Assert.False(page.IsChanged());

            Edit(page, "PASSWORD2", new byte[] { 2, 0 });   // PASSWORD3 is 2: the UNIQUE rule fails
            Assert.Equal(";", ClosingDialogs(() => page.ApplyPropertyChanges(panel.treeNode)));
            Assert.Equal(new byte[] { 5, 0 }, panel.GetElementByID("PASSWORD2").data);
            // The refused edit stays on the page as a pending change, while the stored data keeps
            // 5.
            Assert.True(page.IsChanged());
        }

        [Fact]
        public void CancelShowsTheStoredValuesAgain()
        {
            var panel = Panel();
            var page = Page(panel);
            Edit(page, "EXITTIME2", new byte[] { 99 });
            panel.GetValues(page);
            // GetValues reloads the stored 30, so the 99 typed earlier is dropped and the page is
            // clean again.
            Assert.Equal(new byte[] { 30 }, page.GetPropertyById("EXITTIME2").GetValue());
            Assert.False(page.IsChanged());
        }

        [Fact]
        public void DuplicateInAUniqueGroupIsRefused()
        {
            var panel = Panel();
            var zone1 = (TTTreeElement)panel.treeNode.Nodes[0].Tag;
            var zone3 = (TTTreeElement)panel.treeNode.Nodes[2].Tag;
            var page = Page(zone1);
            Edit(page, "NAME", Text("Hall"));
            page.ApplyPropertyChanges(zone1.treeNode);

            // The same page is pointed at the third zone and refilled from it, as the program does
            // when another node is selected.
            page.node = zone3.treeNode;
            zone3.GetValues(page);
            Edit(page, "NAME", Text("Hall"));
            Assert.Equal(Translations.Translate("DUPLICATEERROR") + ";", ClosingDialogs(() => page.ApplyPropertyChanges(zone3.treeNode)));
            // The refused name never reaches the element; its stored data is all NUL padding, so
            // it trims to "".
            Assert.Equal("", Encoding.Unicode.GetString(zone3.GetElementByID("NAME").data).TrimEnd('\0'));

            zone3.GetElementByID("NAME").data = zone1.GetElementByID("NAME").data;   // as a device could deliver it
            bool valid = true;
            // Checking the whole panel finds the duplicate even though no page edit put it there.
            Assert.Equal(Translations.Translate("DUPLICATEERROR") + ";", ClosingDialogs(() => valid = panel.ValidatePageAgainstUniqueGroups()));
            Assert.False(valid);
        }

        [Fact]
        public void UniqueGroupItemNotOnThePageFlagsNothing()
        {
            var panel = Panel();
            var group = new XmlDocument();
            group.LoadXml("<UNIQUEGROUP SCOPEELEMENTID='VEGA6_PANEL' ERRORMESSAGE='Lines must differ.' WRITEERRORMESSAGE='Lines must differ.'>"
                + "<UNIQUEGROUPITEM ELEMENTNAME='VEGA6_ZONE' PROPERTYNAME='LINE'/></UNIQUEGROUP>");
            panel.UniqueGroups.Add(UniqueGroup.CreateFromXml(group.LastChild));   // zones have no LINE
            var page = Page((TTTreeElement)panel.treeNode.Nodes[0].Tag);
            bool valid = false;
            // No box opens and validation passes, since the group names a property the zone page
            // does not have.
            Assert.Equal("", ClosingDialogs(() => valid = page.ValidatePageAgainstUniqueGroups()));
            Assert.True(valid);
        }
    }
}
