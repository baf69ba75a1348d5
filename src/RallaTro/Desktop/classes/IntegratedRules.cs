/*
 * Validation checks that TTIntegratedRule.IsValid looks up by name, passing the page and the rule
 * itself. Each method reads page properties as text and reports only by setting rule.checkResult.
 * The input and output checks also walk the page's WinForms tree: from the page node's grandparent
 * they look for a child tagged IRIS_PERIPHERIALDEVICES, then use the first TYPE byte of its N-th
 * child to decide how many points group N has. In those two checks, empty P1 or P2 values raise
 * exceptions instead of failing the rule.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// Methods invoked from lists of integrated rules
    /// All methods must receive only two parameters: object of TTPropertyPage and object of TTIntegratedRule
    /// </summary>
    public class IntegratedRules
    {
        /// <summary>
        /// Checks value of IP and Status fields
        /// </summary>
        public static void PanelInNetworkCheckIPStatus(TTPropertyPage page, TTIntegratedRule rule)
        {
            string ip = page.GetPropertyById("IP").GetText();
            string status = page.GetPropertyById("status").GetText();
            string state = page.GetPropertyById("state").GetText();

            rule.checkResult = (
                (state == "0") &&
                (
                  (ip == "0.0.0.0" && status == "0") ||
                  (ip != "0.0.0.0" && status == "2")
                )
           );
        }

        /// <summary>
        /// Fails the rule when any two of Code1 to Code4 on the page hold the same text. Codes
        /// absent from the page stay null and are left out of the comparison. Two empty codes are
        /// equal text, so they also fail.
        /// </summary>
        public static void PanelCheckCodesDifferent(TTPropertyPage page, TTIntegratedRule rule)
        {
            string code1 = null;
            string code2 = null;
            string code3 = null;
            string code4 = null;

            // Scanning all properties means a missing code property simply stays null. If an ID
            // occurs twice, the later property wins.
            foreach (TTProperty ttp in page.Properties)
            {
                switch (ttp.ID)
                {
                    case "Code1":
                        code1 = ttp.GetText();
                        break;
                    case "Code2":
                        code2 = ttp.GetText();
                        break;
                    case "Code3":
                        code3 = ttp.GetText();
                        break;
                    case "Code4":
                        code4 = ttp.GetText();
                        break;
                }
            }

            // All six pairs are tested. Example: Code1 "1234", Code2 "5678", Code3 "1234" and
            // Code4 absent give false through the Code1/Code3 pair.
            if ((code1 != null && code2 != null && code1 == code2) ||
                (code1 != null && code3 != null && code1 == code3) ||
                (code1 != null && code4 != null && code1 == code4) ||
                (code2 != null && code3 != null && code2 == code3) ||
                (code2 != null && code4 != null && code2 == code4) ||
               (code3 != null && code4 != null && code3 == code4))
            {
                rule.checkResult = false;
            }
            else
            {
                rule.checkResult = true;
            }
        }

        /// <summary>
        /// Checks that input group P1 can carry point P2, judged by the zone type of that group's
        /// node in the peripheral-devices branch.
        /// </summary>
        public static void PanelCheckInputExist(TTPropertyPage page, TTIntegratedRule rule)
        {
            // Starts at the grandparent of the page's tree node. If no child there carries ID
            // IRIS_PERIPHERIALDEVICES, position stays at the grandparent and its own children
            // serve as the groups.
            TreeNode position = page.node.Parent.Parent;
            int inputGroupNumber;
            int point;
            int zoneType;

            foreach (TreeNode child in position.Nodes)
            {
                if (((TTTreeElement)child.Tag).ID == "IRIS_PERIPHERIALDEVICES")
                {
                    position = child;
                    break;
                }
            }

            // Only Type 1 is checked; any other type passes at once, before P1 and P2 are read.
            if (int.Parse(page.GetPropertyById("Type").GetText()) != 1)
            {
                rule.checkResult = true;
                return;
            }
            TTProperty p1;
            if ((p1 = page.GetPropertyById("P1")) == null)
            {
                throw new Exception(string.Format("Could not find property 'P1' in page '{0}' ", page.ID));
            }
            string p1Value = p1.GetText();
            if (p1Value == string.Empty)
            {
                throw new Exception(string.Format("Parameter 'P1' has no value. Page is '{0}'", page.ID));
            }
            inputGroupNumber = int.Parse(p1Value);

            TTProperty p2;
            if ((p2 = page.GetPropertyById("P2")) == null)
            {
                throw new Exception(string.Format("Could not find property 'P2' in page '{0}' ", page.ID));
            }
            string p2Value = p2.GetText();
            if (p2Value == string.Empty)
            {
                throw new Exception(string.Format("Parameter 'P2' has no value. Page is '{0}'", page.ID));
            }
            point = int.Parse(p2Value);

            // A group or point of zero means nothing is assigned, which passes.
            if (inputGroupNumber == 0 || point == 0)
            {
                rule.checkResult = true;
                return;
            }

            // Group N reads Nodes[N-1], so it needs at least N nodes.
            if (position.Nodes.Count < inputGroupNumber)
            {
                rule.checkResult = false;
                return;
            }
            // Groups are 1-based, so P1 = 3 reads Nodes[2]. Only the first byte of that node's
            // TYPE data decides the zone type.
            zoneType = ((TTTreeElement)(position.Nodes[inputGroupNumber - 1]).Tag).GetElementByID("TYPE").data[0];
            // Types 1, 2, 5 and 16 accept points up to 4; types 3, 4 and any unlisted type fail.
            // Example: P1 2, P2 3 and a group of type 16 pass, while P2 5 fails.
            switch (zoneType)
            {
                case 1: //magnet 
                    rule.checkResult = (point <= 4);
                    break;
                case 2: //infra
                    rule.checkResult = (point <= 4);
                    break;
                case 3: //nc
                    rule.checkResult = false;
                    break;
                case 4: //no
                    rule.checkResult = false;
                    break;
                case 5: //nc 3 state
                    rule.checkResult = (point <= 4);
                    break;
                case 16: //pir
                    rule.checkResult = (point <= 4);
                    break;
                default:
                    rule.checkResult = false;
                    break;
            }

        }

        /// <summary>
        /// Only the first property whose ID is in the port list is checked, and then the method
        /// returns. On a page with none of these IDs, checkResult is not assigned and keeps its
        /// earlier value.
        /// </summary>
        public static void CheckPortUnsignedInt16(TTPropertyPage page, TTIntegratedRule rule)
        {
            foreach (TTProperty p in page.Properties)
            {
                if (p.ID == "AJAXLAN_AjaxServerProPort" || p.ID == "AJAXLAN_AjaxStandardBackUPPort" || p.ID == "AJAXLAN_AjaxStandardPrimaryPort"
                 || p.ID == "AJAXLAN_SMTPPort" || p.ID == "AjaxServerProPort" || p.ID == "AjaxStandardPrimaryPort" || p.ID == "AjaxStandardBackUPPort" || p.ID == "SMTPPort")
                {
                    string portValue = p.GetText();
                    int port = 0;
                    // Non-numeric text, including empty text, fails; so do values outside 0 to
                    // 65535, such as "65536" or "-1".
                    if (int.TryParse(portValue, out port) == false)
                    {
                        rule.checkResult = false;
                        return;
                    }
                    else
                    {
                        if (port < 0 || port > 65535)
                        {
                            rule.checkResult = false;
                            return;
                        }
                    }
                    rule.checkResult = true;
                    return;
                }
            }

        }

        /// <summary>
        /// Checks if output exists
        /// </summary>
        public static void PanelCheckOutPutExist(TTPropertyPage page, TTIntegratedRule rule)
        {
            // Same tree walk as the input check: the grandparent of the page node, then its
            // IRIS_PERIPHERIALDEVICES child if one exists.
            TreeNode position = page.node.Parent.Parent;
            int outputGroupNumber;
            int point;
            int zoneType;

            foreach (TreeNode child in position.Nodes)
            {
                if (((TTTreeElement)child.Tag).ID == "IRIS_PERIPHERIALDEVICES")
                {
                    position = child;
                    break;
                }
            }

            if (int.Parse(page.GetPropertyById("Type").GetText()) != 1)
            {
                rule.checkResult = true;
                return;
            }
            if (page.GetPropertyById("P1").GetText() == string.Empty)
            {
                throw new Exception(string.Format("Parameter 'P1' has no value. Page is '{0}'", page.ID));
            }
            outputGroupNumber = int.Parse(page.GetPropertyById("P1").GetText());

            string outPointValue = page.GetPropertyById("P2").GetText();
            if (outPointValue == string.Empty)
            {
                throw new Exception(string.Format("Parameter 'P2' has no value. Page is '{0}'", page.ID));
            }
            point = int.Parse(outPointValue);

            // A zero group or point passes, as it does for inputs.
            if (outputGroupNumber == 0 || point == 0)
            {
                rule.checkResult = true;
                return;
            }

            // As for inputs: group N needs at least N nodes.
            if (position.Nodes.Count < outputGroupNumber)
            {
                rule.checkResult = false;
                return;
            }
            // 1-based group index, as for inputs; the first TYPE byte gives how many points the
            // output group has.
            zoneType = ((TTTreeElement)(position.Nodes[outputGroupNumber - 1]).Tag).GetElementByID("TYPE").data[0];
            // Types 1, 4 and 15 allow points up to 4 and type 2 up to 24; types 3, 5 and unlisted
            // types fail. Example: a group of type 2 with P2 20 passes, while P2 25 fails.
            switch (zoneType)
            {
                case 1: //Siren
                    rule.checkResult = (point <= 4);
                    break;
                case 2: //ADDONBLOCK
                    rule.checkResult = (point <= 24);
                    break;
                case 3: //AVADIMMER
                    rule.checkResult = false;
                    break;
                case 4: //TELEDIMMER
                    rule.checkResult = (point <= 4);
                    break;
                case 5: //InputOutput
                    rule.checkResult = false;
                    break;
                case 15: //5205
                    rule.checkResult = (point <= 4);
                    break;
                default:
                    rule.checkResult = false;
                    break;
            }

        }
        /// <summary>
        /// Valid when RTC_YEAR, RTC_MONTH and RTC_DATE form a real calendar date. The DateTime
        /// constructor throws for impossible dates and int.Parse throws for non-numeric text, and
        /// both are caught as failure. Example: 2023-2-29 fails, 2024-2-29 passes.
        /// </summary>
        public static void ArgusCheckRTCDate(TTPropertyPage page, TTIntegratedRule rule)
        {
            string y = page.GetPropertyById("RTC_YEAR").GetText();
            string m = page.GetPropertyById("RTC_MONTH").GetText();
            string d = page.GetPropertyById("RTC_DATE").GetText();

            try
            {
                new DateTime(int.Parse(y), int.Parse(m), int.Parse(d));
                rule.checkResult = true;
            }
            catch
            {
                rule.checkResult = false;
            }
        }
        /// <summary>
        /// Only month and day come from the page, so the year is fixed at 2000, a leap year: month
        /// 2 with day 29 passes, day 30 fails.
        /// </summary>
        public static void ArgusCheckTestMessageDate(TTPropertyPage page, TTIntegratedRule rule)
        {
            string y = "2000";
            string m = page.GetPropertyById("ALARM_MONTH").GetText();
            string d = page.GetPropertyById("ALARM_DATE").GetText();

            try
            {
                new DateTime(int.Parse(y), int.Parse(m), int.Parse(d));
                rule.checkResult = true;
            }
            catch
            {
                rule.checkResult = false;
            }
        }
    }
}
