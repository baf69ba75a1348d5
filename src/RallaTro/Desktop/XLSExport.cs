/*
 * Turns a tree of configuration nodes into a spreadsheet file that Excel can open. GetNodeExport
 * walks a TreeNode hierarchy and the matching property pages into an ExportEntry tree, settling
 * for each node and property whether it is exported, with each level inheriting its parent's
 * choice unless it sets its own. SaveExport then writes that tree as Excel 2003 XML. The first
 * sheet holds the root's properties and its first child element, and each other child element gets
 * a sheet of its own. For the panel IDs in firePanels, an extra table of loop devices is added
 * with one row per device. SaveExport_old writes the same tree as a single HTML table instead, and
 * both writers read the HasExportedProperties flags that Add pushes up the tree while it is built
 * to decide which rows to emit.
 */
using RallaTro.Desktop.classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace RallaTro.Desktop
{
	public class XLSExport
	{
		/// <summary>
		/// Root entry IDs whose loop sheet gets the three extra columns Zonal Address, Zone Name
		/// and Dust Level, and whose zone list is searched for zone names.
		/// </summary>
		private static readonly string[] extendedLoopPanels = { "IRIS8_PANEL", "IRIS4_PANEL" };
        /// <summary>
        /// Root entry IDs for which WriteExportXml adds the loop device sheet built from the last
        /// child element.
        /// </summary>
        private static readonly string[] firePanels = { "IRIS_PANEL", "IRIS8_PANEL", "IRIS4_PANEL", "SIMPO_PANEL" };
        /// <summary>
        /// IDs of the root's child that holds the zone list; getZoneName looks up zone names among
        /// that child's entries by position.
        /// </summary>
        private static readonly string[] firePanelZones = { "IRIS8_ZONES", "IRIS4_ZONES" };
        /// <summary>
        /// Matched as upper-case prefixes of an element ID in skipTheseElements. Matching elements
        /// get no row on the loop sheet, but their descendants are still visited.
        /// </summary>
        private static readonly string[] skipElements = { "IRIS8_TTELOOP", "IRIS8_TTENONE", "NO_LOOP", "IRIS8_LOOP", "IRIS8_SENSORS", "IRIS8_MODULES", "IRIS8_SNONE", "IRIS8_MNONE", "IRIS4_TTELOOP", "IRIS4_TTENONE", "IRIS4_LOOP", "IRIS4_SENSORS", "IRIS4_MODULES", "IRIS4_SNONE", "IRIS4_MNONE", "IRIS_TTELOOP", "IRIS_TTENONE", "IRIS_LOOP", "IRIS_SENSORS", "IRIS_MODULES", "IRIS_SNONE", "IRIS_MNONE", "SIMPO_TTELOOP", "SIMPO_TTENONE", "SIMPO_NO_LOOP" };

		/// <summary>
		/// A node of the export tree that is itself the list of its children. Key and Value become
		/// the two cells of its row, and Level drives both the indentation and the skipping of the
		/// root. Index is the TreeNode position used for loop, device and zone numbering.
		/// originalName holds the element's product name, which is used in the loop sheet name and
		/// the Type column.
		/// </summary>
		public class ExportEntry : List<ExportEntry>
        {
			protected bool _HasExportedProperties = false;

			public string Key { get; set; }
            public string Value { get; set; }
            public string originalName { get; set; }
            public string Id { get; set; }
            public int Index { get; set; }
            public ExportNodeType NodeType { get; set; }
            public int Level { get; set; }
            public ExportEntry Parent { get; set; }
			public ExportType ExportType { get; set; }
			/// <summary>
			/// Setting the flag also sets it on every ancestor through Parent, so a heading row
			/// appears for any element with an exported property somewhere below it. A false value
			/// travels up the same way.
			/// </summary>
			public bool HasExportedProperties
			{
				get { return _HasExportedProperties; }
				set {
					_HasExportedProperties = value;
					if(Parent != null)
					{
						Parent.HasExportedProperties = value;
					}
				}
			}

			/// <summary>
			/// Hides List.Add so that every child gets its Parent and an exported property marks
			/// this entry and its ancestors. The hiding method runs only when the static type is
			/// ExportEntry; adding through a List&lt;ExportEntry&gt; reference skips both steps.
			/// The flag reaches the root only if this entry is already attached, which is why
			/// GetNodeExport adds each entry to its parent before adding children to it.
			/// </summary>
			public new void Add(ExportEntry item)
            {
				item.Parent = this;
				if(item.NodeType == ExportNodeType.Property && item.ExportType == ExportType.On)
				{
					this.HasExportedProperties = true;
				}
                base.Add(item);
            }
        }

		/// <summary>
		/// Tells element rows (tree nodes) from property rows; the HTML writer styles them apart,
		/// and the loop sheet writes rows only for elements, whose property children supply the
		/// cell values.
		/// </summary>
		public enum ExportNodeType
        {
            Element,
            Property
        }

		/// <summary>
		/// One device row of the loop sheet, filled by getLoopSensorData from the device's property
		/// children. Numb is the device's one-based position among its siblings.
		/// </summary>
		public class LoopSensor
        {
            public string Numb { get; set; }
            public string Name { get; set; }
            public string Loop { get; set; }
            public string Zone { get; set; }
            public string ZonalAddress { get; set; }
            public string Serial { get; set; }
            public string ZoneName { get; set; }
            public string DustLevel { get; set; }
        }

		/// <summary>
		/// Writes the tree as an HTML page with Office namespaces and an Excel ProgId, which Excel
		/// opens as a single sheet of two fixed-width columns holding Key and Value. The text is
		/// written as UTF-8.
		/// </summary>
		internal static void SaveExport_old(string file, ExportEntry node)
		{
			StringBuilder sb = new StringBuilder();
            sb.Append(@"
<html xmlns:o=""urn:schemas-microsoft-com:office:office""
xmlns:x=""urn:schemas-microsoft-com:office:excel""
xmlns=""http://www.w3.org/TR/REC-html40"">

<head>
<meta http-equiv=Content-Type content=""text/html; charset=utf-8"">
<meta name=ProgId content=Excel.Sheet>
<meta name=Generator content=""Microsoft Excel 11"">
<style>
<!--table
	{mso-displayed-decimal-separator:""\,"";
	mso-displayed-thousand-separator:"" "";}
@page
	{margin:1.0in .75in 1.0in .75in;
	mso-header-margin:.5in;
	mso-footer-margin:.5in;}
tr
	{mso-height-source:auto;}
col
	{mso-width-source:auto;}
br
	{mso-data-placement:same-cell;}
.style0
	{mso-number-format:General;
	text-align:general;
	vertical-align:bottom;
	white-space:normal;
	mso-rotate:0;
	mso-background-source:auto;
	mso-pattern:auto;
	color:windowtext;
	font-size:10.0pt;
	font-weight:400;
	font-style:normal;
	text-decoration:none;
	font-family:Arial;
	mso-generic-font-family:auto;
	mso-font-charset:204;
	border:none;
	mso-protection:locked visible;
	mso-style-name:Normal;
	mso-style-id:0;}
td
	{mso-style-parent:style0;
	padding-top:1px;
	padding-right:1px;
	padding-left:1px;
	mso-ignore:padding;
	color:windowtext;
	font-size:10.0pt;
	font-weight:400;
	font-style:normal;
	text-decoration:none;
	font-family:Arial;
	mso-generic-font-family:auto;
	mso-font-charset:204;
	mso-number-format:General;
	text-align:general;
	vertical-align:bottom;
	border:none;
	mso-background-source:auto;
	mso-pattern:auto;
	mso-protection:locked visible;
	white-space:normal;
	mso-rotate:0;}
.xelement
	{mso-style-parent:style0;
	font-weight:700;
	font-family:Arial, sans-serif;
	mso-font-charset:204;
	mso-number-format:""\@"";}
.xprop
	{mso-style-parent:style0;
	mso-number-format:""\@"";}
-->
</style>
<!--[if gte mso 9]><xml>
 <x:ExcelWorkbook>
  <x:ExcelWorksheets>
   <x:ExcelWorksheet>
    <x:Name>Sheet1</x:Name>
    <x:WorksheetOptions>
     <x:Selected/>
     <x:ProtectContents>False</x:ProtectContents>
     <x:ProtectObjects>False</x:ProtectObjects>
     <x:ProtectScenarios>False</x:ProtectScenarios>
    </x:WorksheetOptions>
   </x:ExcelWorksheet>   
  <x:WindowHeight>12150</x:WindowHeight>
  <x:WindowWidth>15180</x:WindowWidth>
  <x:WindowTopX>480</x:WindowTopX>
  <x:WindowTopY>75</x:WindowTopY>
  <x:ProtectStructure>False</x:ProtectStructure>
  <x:ProtectWindows>False</x:ProtectWindows>
 </x:ExcelWorkbook>
</xml><![endif]-->
</head>

<body link=blue vlink=purple>
<table x:str border=0 cellpadding=0 cellspacing=0 width=569 style='border-collapse: collapse;table-layout:fixed;width:600pt'>
 <col width=300 height=17 style='mso-width-source:userset;mso-width-alt:10000;width:300pt'>
 <col width=300 height=17 style='mso-width-source:userset;mso-width-alt:10000;width:300pt'>
");
            // Rows come from a depth-first walk, so each element's properties and children follow
            // its own row.
            WriteExportEntry(sb, node);
            sb.Append(@"</table></body></html>
");
			File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
		}

        /// <summary>
        /// Emits a row only for entries that are exported themselves or have an exported property
        /// below them, but always walks the children, since an unexported element may still hold
        /// exported descendants. Both cells are HTML-encoded and the key is indented by two
        /// non-breaking spaces per level, so an entry at Level 3 gets six.
        /// </summary>
        internal static void WriteExportEntry(StringBuilder sb, ExportEntry n)
		{
			if(n.HasExportedProperties || n.ExportType == ExportType.On)
			{
				sb.Append(
				string.Format(
				@"<tr ><td class={0}>{1}{2}</td><td class={0}>{3}</td></tr>
",
				n.NodeType == ExportNodeType.Property ? "xprop" : "xelement",
				string.Concat(Enumerable.Repeat("&nbsp;", n.Level * 2).ToArray()),
				WebUtility.HtmlEncode(n.Key),
				WebUtility.HtmlEncode(n.Value)
				));
			}
			foreach(var c in n)
			{
				WriteExportEntry(sb, c);
			}
		}

		/// <summary>
		/// Builds the entry for one sub-property and its own sub-properties. The export type passed
		/// in is inherited unless this property sets its own, and the result is passed down in
		/// turn. Hidden and pad properties, together with everything below them, are left out.
		/// </summary>
		internal static void GetPropertyExport(TTProperty p, ExportEntry parent, ExportType recursiveExportType, int level)
		{
			if (p is TTHiddenProperty)
			{
				return;
			}
            if (p is TTPadProperty)
            {
                return;
            }
            if (p.ExportType != ExportType.NotSpecified)
			{
				recursiveExportType = p.ExportType;
			}
			// When GetPrettyText returns null, no entry is made here; the parent, the effective
			// export type and the level go to the property's GetPrettyValues instead.
			string pretty = p.GetPrettyText();
			if (pretty != null)
			{
				ExportEntry ep = new ExportEntry { Key = p.Text, Value = pretty, Id = p.ID, Level = level, NodeType = ExportNodeType.Property, ExportType = recursiveExportType };
				// The entry is attached before its sub-properties so the HasExportedProperties
				// flag raised by them climbs through it to the root.
				parent.Add(ep);
                List<TTProperty> subp = p.GetSubProperties();
                if(subp != null && ep != null)
				{
					foreach(var sp in subp)
					{
						if (sp is TTHiddenProperty)
						{
							continue;
						}
                        if(sp is TTPadProperty)
						{
                            continue;
                        }
                        GetPropertyExport(sp, ep, recursiveExportType, level + 1);
					}
				}
			} else
			{
				p.GetPrettyValues(parent, recursiveExportType, level);
			}
		}

		/// <summary>
		/// Starts the walk at a tree node that becomes the unattached root at level 0, with export
		/// switched off unless the node or its descendants turn it on.
		/// </summary>
		internal static ExportEntry GetNodeExport(Dictionary<string, TTPropertyPage> Tabs, TreeNode node)
        {
			return GetNodeExport(Tabs, node, null, ExportType.Off, 0);
		}

		/// <summary>
		/// Adds an Element entry for node under parent and returns it. If Tabs holds a property
		/// page for the node's ID, it then adds the node's properties and recurses into its child
		/// tree nodes one level deeper. A node with no page gets neither properties nor children,
		/// so its whole subtree is missing from the export. node.Tag must be a TTTreeElement for
		/// the cast to succeed.
		/// </summary>
		internal static ExportEntry GetNodeExport(Dictionary<string, TTPropertyPage> Tabs, TreeNode node, ExportEntry parent, ExportType recursiveExportType, int level)
		{
			var tag = (TTTreeElement)node.Tag;

			// NotSpecified inherits the parent's export type; On or Off overrides it for this node
			// and, through the recursion, for its descendants until another node sets its own.
			if(tag.ExportType != ExportType.NotSpecified)
			{
				recursiveExportType = tag.ExportType;
			}

			var element = new ExportEntry { Key = node.Text, Value = string.Empty, Id = tag.ID, originalName = (tag.PRODUCTNAME), Index = node.Index, Level = level, NodeType = ExportNodeType.Element, ExportType = recursiveExportType };

			// Attaching before any property is added lets the exported-property flags reach the
			// root entry.
			if (parent != null)
			{
				parent.Add(element);
			}

			TTPropertyPage Tab;
			if (Tabs.TryGetValue(tag.ID, out Tab))
			{
				tag.GetValues(Tab);
				// Properties and child nodes sit one level below the element and sub-properties
				// one more, so with the root at 0, its properties and children are at 1 and their
				// sub-properties at 2.
				level++;
				foreach (var p in tag.Properties)
				{
					if (p.Type == "HIDDEN")
					{
						continue;
					}
					// Each property of the tag is paired with the page's property of the same ID;
					// only the first match is used, and a tag property with no match on the page
					// is skipped.
					var props = Tab.Properties.Where(x => x.ID == p.ID);
					if (props.Count() > 0)
					{
						TTProperty property = props.First();
                        if (property is TTHiddenProperty)
                        {
                            continue;
                        }
                        if (property is TTPadProperty)
                        {
                            continue;
                        }
                        string pretty = property.GetPrettyText();
						// The property's own export type applies only to it and its
						// sub-properties; the next property and the child nodes start again from
						// the element's type.
						ExportType propExportType = recursiveExportType;
						if(property.ExportType != ExportType.NotSpecified)
						{
							propExportType = property.ExportType;
                        }
						if (pretty != null)
						{
							// NUL characters are trimmed from both ends of the value before it is
							// stored.
							ExportEntry ep = new ExportEntry { Key = property.Text, Value = pretty.Trim('\0'), Id = p.ID, Level = level, NodeType = ExportNodeType.Property, ExportType = propExportType };
							element.Add(ep);
                            List<TTProperty> subp = property.GetSubProperties();
							if (subp != null)
							{
								foreach (var sp in subp)
								{
									if(sp is TTHiddenProperty)
									{
										continue;
									}
                                    if(sp is TTPadProperty )
									{
                                        continue;
                                    }
                                    GetPropertyExport(sp, ep, propExportType, level + 1);
								}
							}
						} else
						{
							property.GetPrettyValues(element, propExportType, level);
						}
					}
				}
				// Children are walked in tree order after all properties are handled, so their
				// element entries follow this element's property entries.
				foreach (TreeNode child in node.Nodes)
				{
					GetNodeExport(Tabs, child, element, recursiveExportType, level);
				}
			}
			return element;
		}

        /// <summary>
        /// Writes an Excel 2003 XML spreadsheet. Every worksheet that WriteExportXml opens is
        /// closed with its own worksheetEnd before the closing Workbook tag.
        /// </summary>
        internal static void SaveExport(string file, ExportEntry node)
        {
            StringBuilder sb = new StringBuilder();
            // The header declares the styles the rows use: s16 is bold text-formatted Arial for
            // keys and headers, s17 is the row style, and s18 is a text-formatted value cell.
            sb.Append(@"<?xml version=""1.0""?>
<?mso-application progid=""Excel.Sheet""?>
<Workbook xmlns=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:o=""urn:schemas-microsoft-com:office:office""
 xmlns:x=""urn:schemas-microsoft-com:office:excel""
 xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
 xmlns:html=""http://www.w3.org/TR/REC-html40"">
 <DocumentProperties xmlns=""urn:schemas-microsoft-com:office:office"">
  <Created>2015-06-05T18:19:34Z</Created>
  <LastSaved>2017-08-24T13:02:34Z</LastSaved>
  <Version>16.00</Version>
 </DocumentProperties>
 <OfficeDocumentSettings xmlns=""urn:schemas-microsoft-com:office:office"">
  <AllowPNG/>
  <RemovePersonalInformation/>
 </OfficeDocumentSettings>
 <ExcelWorkbook xmlns=""urn:schemas-microsoft-com:office:excel"">
  <WindowHeight>12645</WindowHeight>
  <WindowWidth>22260</WindowWidth>
  <WindowTopX>0</WindowTopX>
  <WindowTopY>0</WindowTopY>
  <ProtectStructure>False</ProtectStructure>
  <ProtectWindows>False</ProtectWindows>
 </ExcelWorkbook>
 <Styles>
  <Style ss:ID=""Default"" ss:Name=""Normal"">
   <Alignment ss:Vertical=""Bottom""/>
   <Borders/>
   <Font ss:FontName=""Calibri"" x:Family=""Swiss"" ss:Size=""11"" ss:Color=""#000000""/>
   <Interior/>
   <NumberFormat/>
   <Protection/>
  </Style>
  <Style ss:ID=""s16"">
   <Alignment ss:Vertical=""Bottom"" ss:WrapText=""1""/>
   <Font ss:FontName=""Arial"" x:CharSet=""204"" x:Family=""Swiss"" ss:Bold=""1""/>
   <NumberFormat ss:Format=""@""/>
  </Style>
  <Style ss:ID=""s17"">
   <Alignment ss:Vertical=""Bottom"" ss:WrapText=""1""/>
   <Font ss:FontName=""Arial"" x:CharSet=""204""/>
  </Style>
  <Style ss:ID=""s18"">
   <Alignment ss:Vertical=""Bottom"" ss:WrapText=""1""/>
   <Font ss:FontName=""Calibri"" x:Family=""Swiss"" ss:Size=""11"" ss:Color=""#000000""/>
   <NumberFormat ss:Format=""@""/>
  </Style>
 </Styles>
");
            WriteExportXml(sb, node);
            sb.Append(@"</Workbook>
");
            // The whole workbook is built in memory and written in one call as UTF-8, replacing
            // any existing file.
            File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
        }

		#region write xml(xls)
		/// <summary>
		/// Lays out the workbook sheets from the root entry's direct children. The first sheet is
		/// named after the first child element, or after the root when there is none. It holds the
		/// root's own row, the root's property children in order and then the first element's
		/// subtree. Every other child element gets a sheet of its own, and for roots in firePanels
		/// the last child element is written a second time as a loop device table.
		/// </summary>
		internal static void WriteExportXml(StringBuilder sb, ExportEntry n)
		{
			ExportEntry firstSheet = n;

			ExportEntry zones = null, firstElement = null;

			foreach (ExportEntry c in n)
			{
				if (c.NodeType == ExportNodeType.Element)
				{
					firstElement = c;
					break;
				}
			}


			if (firstElement != null)
				firstSheet = firstElement;

			sb.Append(xmlRenderWorksheet(firstSheet));
			// The root's own row is written here because WriteExportEntryXml skips level-0 entries.
			sb.Append(xmlRenderRow(n));

			// Extended panels get three extra loop sheet columns and a zone list lookup.
			bool extended = Array.Exists(extendedLoopPanels, e => e == n.Id);

			// Root properties are written before the first element's subtree, so the first sheet
			// lists the root's own settings first.
			foreach (ExportEntry c in n)
                {
                    if (c.NodeType == ExportNodeType.Property)
                    {
                        WriteExportEntryXml(sb, c);
                    }
					// The zone list is kept only for extended panels; if several children match,
					// the last one wins because the loop does not stop.
					if(extended && zonesNode(c))
					{
						zones = c;
                    }
                }
           
            if (firstElement != null)
                WriteExportEntryXml(sb, firstElement);



            // Closing markup shared by every sheet: it ends the Table and adds page setup and pane
            // options before closing the Worksheet.
            var worksheetEnd= @"</Table>
  <WorksheetOptions xmlns=""urn:schemas-microsoft-com:office:excel"">
   <PageSetup>
    <Header x:Margin=""0.3""/>
    <Footer x:Margin=""0.3""/>
    <PageMargins x:Bottom=""0.75"" x:Left=""0.7"" x:Right=""0.7"" x:Top=""0.75""/>
   </PageSetup>
   <Selected/>
   <Panes>
    <Pane>
     <Number>3</Number>
     <ActiveRow>15</ActiveRow>
    </Pane>
   </Panes>
   <ProtectObjects>False</ProtectObjects>
   <ProtectScenarios>False</ProtectScenarios>
  </WorksheetOptions>
 </Worksheet>";
			sb.Append(worksheetEnd);

			ExportEntry loops = null;
			// After this loop, loops holds the last child element, which is taken to be the loop
			// list.
			foreach (ExportEntry c in n)
			{
				if (c.NodeType == ExportNodeType.Element && c != firstElement)
				{
					// Each of these sheets is named from the element's Key and holds only that
					// element's subtree.
					sb.Append(xmlRenderWorksheet(c));
					WriteExportEntryXml(sb, c);
					sb.Append(worksheetEnd);
                    loops = c;
				}
			}

			// The loop table is made only when the root ID is one of the fire panels and a second
			// child element exists, since loops stays null otherwise.
			if (Array.Exists(firePanels, e => e == n.Id) && loops != null)
			{
				// Value is not a cell here: SheetNameNormalize appends its first character to the
				// sheet name, so the loop table gets a name apart from the sheet already written
				// for this element. With Index 1 and originalName "Loops", the Key becomes "3.
				// Loops" and the sheet "3. Loops 2".
				loops.Value = "2";
				loops.Key = (loops.Index + 2) + ". " + loops.originalName;
				// Six columns, or nine when extended, match the cells written per row: Loop,
				// Device Address, Zone, Type, Serial Id and Name, plus Zonal Address, Zone Name
				// and Dust Level.
				int columnsCount = 6;
				if(extended)
				{
					columnsCount = 9;
				}
                sb.Append(xmlRenderWorksheet(loops, columnsCount));
                // Two column widths come from xmlRenderWorksheet; these add the rest in the same
                // order as the row cells, so the 365-wide column always falls on Name.
                sb.Append(@"<Column />");
                sb.Append(@"<Column ss:Width=""165""/>");
                sb.Append(@"<Column ss:Width=""165""/>");
				if(extended)
				{
                    sb.Append(@"<Column ss:Width=""165""/>");
                }
                sb.Append(@"<Column ss:Width=""365""/>");
                if (extended)
                {
                    sb.Append(@"<Column ss:Width=""165""/>");
                    sb.Append(@"<Column ss:Width=""165""/>");
                }
                reWriteLoops(sb, loops, extended, zones);
                sb.Append(worksheetEnd);
            }
		}

		/// <summary>
		/// True when the entry's ID is exactly one of the firePanelZones IDs; null gives false.
		/// </summary>
		private static bool zonesNode(ExportEntry ee)
		{
			if (ee == null)
			{
				return false;
			}
			var id = ee.Id;
            return Array.Exists(firePanelZones, e => e == id);
        }

        /// <summary>
        /// Writes an entry and its subtree as worksheet rows. It skips the level-0 root and any
        /// entry that is neither exported nor above an exported property, but still visits all
        /// children. The key cell is indented by Level*2 non-breaking spaces. An empty value gets
        /// an empty s16 cell, and any other value gets a text-formatted s18 cell.
        /// </summary>
        internal static void WriteExportEntryXml(StringBuilder sb, ExportEntry n)
		{
			if (n.Level != 0)
			{
				if (n.HasExportedProperties || n.ExportType == ExportType.On)
				{

                    sb.Append(
					string.Format(
                        @"<Row ss:Height=""12.75"" ss:StyleID=""s17"">
    <Cell ss:StyleID=""s16""><Data ss:Type=""String"">{0}{1}</Data></Cell>",
						string.Concat(Enumerable.Repeat("&#160;", n.Level * 2).ToArray()),
						SecurityElement.Escape(n.Key)
						));
					

					if(string.IsNullOrEmpty(n.Value))
                    {
                        sb.Append(@"<Cell ss:StyleID=""s16""/>");

                    } else
                    {
                        sb.Append(
					string.Format(
                        @"<Cell ss:StyleID=""s18"">
					<Data ss:Type=""String"">{0}</Data>
				</Cell>",
						SecurityElement.Escape(n.Value)
						));
                    }

                    sb.Append(@"</Row>");
				}
			}

			foreach (var c in n)
			{
				WriteExportEntryXml(sb, c);
			}
		}

        /// <summary>
        /// Writes the loop table for the loops entry: a header row, then, through WriteLoopRow, a
        /// row for every device below each direct child, numbered by that child's position. The
        /// header row appears only under the same rules as in WriteExportEntryXml, a non-zero level
        /// and exported content. Its cell order must stay in step with WriteLoopRow and with the
        /// column widths set in WriteExportXml.
        /// </summary>
        private static void reWriteLoops(StringBuilder sb, ExportEntry n, bool extended, ExportEntry zones)
        {
            string Loop = "Loop";
            string DevAddress = "Device Address";
            string Zone = "Zone";
            string ZonalAddress = "Zonal Address";
            string Type = "Type";
            string SerialId = "Serial Id";
            string Name = "Name";
            string ZoneName = "Zone Name";
            string DustLevel = "Dust Level";

            string cellEmpty = @"<Cell ss:StyleID=""s16""/>";
            string cellContent = 
                @"<Cell ss:StyleID=""s16"">
					<Data ss:Type=""String"">{0}</Data>
				</Cell>";

            if (n.Level != 0)
            {
                if (n.HasExportedProperties || n.ExportType == ExportType.On)
                {
                    sb.Append(@"<Row ss:Height=""12.75"" ss:StyleID=""s17"">");
                    sb.Append(string.Format(@"<Cell ss:StyleID=""s16""><Data ss:Type=""String"">{0}</Data></Cell>", SecurityElement.Escape(Loop))); 

                    if (string.IsNullOrEmpty(DevAddress))
                    {
                        sb.Append(cellEmpty);

                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(DevAddress)));
                    }

                    if (string.IsNullOrEmpty(Zone))
                    {
                        sb.Append(@"<Cell ss:StyleID=""s16""/>");

                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(Zone)));
                    }


                    // Zonal Address sits after Zone only for extended panels, matching the cell
                    // order in WriteLoopRow.
                    if (extended)
                    {
                        if (string.IsNullOrEmpty(ZonalAddress))
                        {
                            sb.Append(cellEmpty);

                        }
                        else
                        {
                            sb.Append(string.Format(cellContent, SecurityElement.Escape(ZonalAddress)));
                        }
                    }

                    if (string.IsNullOrEmpty(Type))
                    {
                        sb.Append(@"<Cell ss:StyleID=""s16""/>");

                    }
                    else
                    {
                        sb.Append(string.Format(@"<Cell ss:StyleID=""s16""><Data ss:Type=""String"">{0}</Data></Cell>", SecurityElement.Escape(Type)));
                    }


                    if (string.IsNullOrEmpty(SerialId))
                    {
                        sb.Append(@"<Cell ss:StyleID=""s16""/>");

                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(SerialId)));
                    }

                    if (string.IsNullOrEmpty(Name))
                    {
                        sb.Append(@"<Cell ss:StyleID=""s16""/>");

                    }
                    else
                    {
                        sb.Append(string.Format(@"<Cell ss:StyleID=""s16""><Data ss:Type=""String"">{0}</Data></Cell>", SecurityElement.Escape(Name)));
                    }


                    if (extended)
                    {
                        if (string.IsNullOrEmpty(ZoneName))
                        {
                            sb.Append(cellEmpty);

                        }
                        else
                        {
                            sb.Append(string.Format(cellContent, SecurityElement.Escape(ZoneName)));
                        }
                    }

                    if (extended)
                    {
                        if (string.IsNullOrEmpty(DustLevel))
                        {
                            sb.Append(cellEmpty);
                        }
                        else
                        {
                            sb.Append(string.Format(cellContent, SecurityElement.Escape(DustLevel)));
                        }
                    }

                    sb.Append(@"</Row>");
                }
            }

            // Each direct child is taken as one loop and passes its zero-based Index down, so
            // every row below it shows the same loop number.
            foreach (var c in n)
            {
                WriteLoopRow(sb, c, c.Index, extended, zones);
            }
        }

        /// <summary>
        /// Writes one row for n if it is an element whose ID starts with no skipElements prefix,
        /// then recurses into all its children with the same loop number, so elements nested under
        /// skipped ones still get rows. Property entries produce no row but are still walked. A
        /// device at Index 4 under the loop child at Index 0 gives Loop "1" and Device Address "5".
        /// </summary>
        private static void WriteLoopRow(StringBuilder sb, ExportEntry n, int loopNumb, bool extended, ExportEntry zones)
        {
            string Name = n.originalName;


            string cellEmpty = @"<Cell ss:StyleID=""s18""/>";
            string cellContent =
                @"<Cell ss:StyleID=""s18"">
					<Data ss:Type=""String"">{0}</Data>
				</Cell>";
            string num = (loopNumb + 1).ToString();

            if (!skipTheseElements(n.Id) && n.NodeType == ExportNodeType.Element)
            {
                var data = getLoopSensorData(n, extended, zones);
                sb.Append(@"<Row ss:Height=""12.75"" ss:StyleID=""s17"">");
                if (string.IsNullOrEmpty(num))
                {
                    sb.Append(cellEmpty);

                }
                else
                {
                    sb.Append(string.Format(cellContent, SecurityElement.Escape(num)));
                }
                if (string.IsNullOrEmpty(data.Numb))
                {
                    sb.Append(cellEmpty);

                }
                else
                {
                    sb.Append(string.Format(cellContent, SecurityElement.Escape(data.Numb)));
                }

                if (string.IsNullOrEmpty(data.Zone))
                {
                    sb.Append(@"<Cell ss:StyleID=""s18""/>");
                }
                else
                {
                    sb.Append(string.Format(cellContent, SecurityElement.Escape(data.Zone)));
                }

                if (extended)
                {
                    if (string.IsNullOrEmpty(data.ZonalAddress))
                    {
                        sb.Append(cellEmpty);

                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(data.ZonalAddress)));
                    }
                }

                // The Type column takes the element's product name from originalName, not a
                // property value.
                if (string.IsNullOrEmpty(Name))
                {
                    sb.Append(@"<Cell ss:StyleID=""s18""/>");

                }
                else
                {
                    sb.Append(string.Format(@"<Cell ss:StyleID=""s18""><Data ss:Type=""String"">{0}</Data></Cell>", SecurityElement.Escape(Name)));
                }

                if (string.IsNullOrEmpty(data.Serial))
                {
                    sb.Append(@"<Cell ss:StyleID=""s18""/>");

                }
                else
                {
                    sb.Append(string.Format(cellContent, SecurityElement.Escape(data.Serial)));
                }

                if (string.IsNullOrEmpty(data.Name))
                {
                    sb.Append(@"<Cell ss:StyleID=""s18""/>");
                }
                else
                {
                    sb.Append(string.Format(@"<Cell ss:StyleID=""s18""><Data ss:Type=""String"">{0}</Data></Cell>", SecurityElement.Escape(data.Name)));
                }

                if (extended)
                {
                    if (string.IsNullOrEmpty(data.ZoneName))
                    {
                        sb.Append(cellEmpty);
                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(data.ZoneName)));
                    }
                }

                if (extended)
                {
                    if (string.IsNullOrEmpty(data.DustLevel))
                    {
                        sb.Append(cellEmpty);

                    }
                    else
                    {
                        sb.Append(string.Format(cellContent, SecurityElement.Escape(data.DustLevel)));
                    }
                }


                sb.Append(@"</Row>");

            }

            foreach (var c in n)
            {
                WriteLoopRow(sb, c, loopNumb, extended, zones);
            }
        }


        /// <summary>
        /// Collects the device's cell values from its direct property children, matching IDs
        /// without regard to case. When an ID occurs twice the later value wins, and a missing one
        /// stays null, which the row writer turns into an empty cell. Numb is the element's
        /// one-based sibling position.
        /// </summary>
        private static LoopSensor getLoopSensorData(ExportEntry n,bool extended, ExportEntry zones)
        {
            LoopSensor ls = new LoopSensor();
            ls.Numb = (n.Index + 1).ToString();
            foreach (var node in n)
            {
                if (node.NodeType != ExportNodeType.Element)
                {
                    if (node.Id.ToUpper() == "NAME")
                    {
                        ls.Name = node.Value;
                    }
                    if (node.Id.ToUpper() == "SERIAL_ID")
                    {
                        ls.Serial = node.Value;
                    }
                    if (node.Id.ToUpper() == "ZONE")
                    {
                        ls.Zone = node.Value;
						int zoneNumber;
						// Zone names are looked up only for extended panels and only when the zone
						// value parses as an integer; a value of "3" looks for the zone list child
						// at Index 2.
						if(extended && int.TryParse(node.Value, out zoneNumber))
						{
							ls.ZoneName = getZoneName(zoneNumber, zones);
						}
                    }
                    if (node.Id.ToUpper() == "ZONAL_ADDRESS")
                    {
                        ls.ZonalAddress = node.Value;
                    }
                    if (node.Id.ToUpper() == "DUST_LEVEL")
                    {
                        ls.DustLevel = node.Value;
                    }
                }
            }
            return ls;
        }

		/// <summary>
		/// Zone numbers are one-based against the Index of the zone list's children, so zone 1 is
		/// the child at Index 0. The first match wins, and an unmatched number gives an empty
		/// string.
		/// </summary>
		private static string getZoneName(int zoneNumb, ExportEntry zones)
		{
			foreach(ExportEntry zone in zones)
			{
				if (zone.Index + 1 == zoneNumb)
				{
					return getZoneName(zone);
				}
            }
			return string.Empty;
		}

        /// <summary>
        /// Returns the value of the first direct non-element child whose ID is ZONENAME in any
        /// case, or an empty string.
        /// </summary>
        private static string getZoneName(ExportEntry zone)
        {
            foreach (var node in zone)
            {
                if (node.NodeType != ExportNodeType.Element)
                {
                    if (node.Id.ToUpper() == "ZONENAME")
                    {
                        return node.Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Prefix match on the upper-cased ID, so an ID such as "iris8_loop2" is skipped through
        /// the "IRIS8_LOOP" entry. The list entries are compared as written, so they must stay
        /// upper case.
        /// </summary>
        private static bool skipTheseElements(string p)
        {
            foreach (string s in skipElements)
            {
                if (p.ToUpper().StartsWith(s))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Makes a valid Excel sheet name: the characters Excel forbids in sheet names become '|',
        /// the name is cut to the 31-character limit, and the first character of addtab, when
        /// given, is appended so that the result still fits. A name under 30 characters gets a
        /// space and the character, a name of exactly 30 gets the character alone, and a name of 31
        /// has its last character replaced. For example, "Loops" with "2" gives "Loops 2".
        /// </summary>
        private static string SheetNameNormalize(string name, string addtab)
        {
            name = name
                .Replace('\\', '|')
                .Replace('/', '|')
                .Replace('*', '|')
                .Replace('?', '|')
                .Replace(':', '|')
                .Replace('[', '|')
                .Replace(']', '|');
            if (name.Length > 31)
                name = name.Substring(0, 31);
            if (!string.IsNullOrEmpty(addtab))
            {
                if (name.Length < 30)
                    name += " " + addtab[0];
                else if (name.Length == 30)
                    name += addtab[0];
                else if (name.Length == 31)
                    name = name.Substring(0, 30) + addtab[0];
            }
            return name;
        }

        /// <summary>
        /// Opens a Worksheet and Table and declares the first two column widths. The caller writes
        /// the rows and must close the sheet with worksheetEnd. columnsCount must cover every cell written
        /// in a row.
        /// </summary>
        private static string xmlRenderWorksheet(ExportEntry n, int columnsCount)
        {
            StringBuilder sb = new StringBuilder();
            // Key is the sheet name and Value, passed as addtab, adds a suffix character; ordinary
            // elements have an empty Value, so no suffix is added.
            string name = SheetNameNormalize(string.Format("{0}", n.Key), n.Value);
            sb.Append(
				string.Format(
				@" <Worksheet ss:Name=""{0}"">
<Table ss:ExpandedColumnCount=""{1}"" x:FullColumns=""1"" x:FullRows=""1"" ss:DefaultRowHeight=""15"">
<Column ss:Width=""165""/>
<Column ss:AutoFitWidth=""0"" ss:Width=""93""/>",SecurityElement.Escape(name),columnsCount)
);
            return sb.ToString();
        }

		/// <summary>
		/// Sheets of key and value rows use two columns.
		/// </summary>
		private static string xmlRenderWorksheet(ExportEntry n)
		{
			return xmlRenderWorksheet(n, 2);
		}

		/// <summary>
		/// Writes a two-cell row for the entry regardless of its export flags. It is used for the
		/// root, whose row WriteExportEntryXml would skip.
		/// </summary>
		private static string xmlRenderRow(ExportEntry n)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(
                string.Format(
                    @"<Row ss:Height=""12.75"" ss:StyleID=""s17"">
    <Cell ss:StyleID=""s16""><Data ss:Type=""String"">{0}{1}</Data></Cell>",
                    string.Concat(Enumerable.Repeat("&#160;", n.Level * 2).ToArray()),
                    SecurityElement.Escape(n.Key)
                    ));

            // Same cell rules as WriteExportEntryXml: an empty value gives an empty s16 cell, and
            // any other value a text-formatted s18 cell.
            if (string.IsNullOrEmpty(n.Value))
            {
                sb.Append(@"<Cell ss:StyleID=""s16""/>");

            }
            else
            {
                sb.Append(
            string.Format(
                @"<Cell ss:StyleID=""s18"">
					<Data ss:Type=""String"">{0}</Data>
				</Cell>",
                SecurityElement.Escape(n.Value)
                ));
            }

            sb.Append(@"</Row>");

            return sb.ToString();
        }
        #endregion
    }
}
