/*
 * Page-level validation rules read from XML. ReadFromXml takes the ERRMSG text plus the rule's own
 * attributes, and IsValid later reads current property text through the page and returns errMsg
 * when the rule is broken. The subclasses return null when satisfied, while the base IsValid
 * returns an empty string. TTUniqueRule requires listed properties to differ, TTDateRule requires
 * three properties to form a date, and TTIntegratedRule calls a named IntegratedRules method that
 * reports through checkResult.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class TTRule
    {
        protected TTPropertyPage page;

        protected string errMsg;

        public TTRule(TTPropertyPage aPage)
        {
            page = aPage;
        }

        public virtual void ReadFromXml(XmlNode node)
        {
            errMsg = node.Attributes["ERRMSG"].Value;
        }

        public virtual string IsValid()
        {
            return "";
        }
    }

    public class TTUniqueRule : TTRule
    {
        // ID свойств страницы
        private string[] properties;

        public TTUniqueRule(TTPropertyPage aPage) : base(aPage)
        {
        }
        public override void ReadFromXml(XmlNode node)
        {
            base.ReadFromXml(node);
            XmlNodeList l = node.SelectNodes("PROPERTIES/PROPERTY");
            properties = new string[l.Count];
            for (int i = 0; i < l.Count; i++)
            {
                this.properties[i] = l[i].Attributes["ID"].Value;
            }
        }
        /// <summary>
        /// Compares each value with all earlier ones, and empty text never counts as a duplicate.
        /// Example: "12", "", "12" returns errMsg at the third value.
        /// </summary>
        public override string IsValid()
        {
            string[] textProp = new string[properties.Length];
            for (int i = 0; i < textProp.Length; i++)
            {
                textProp[i] = page.GetPropertyById(properties[i]).GetText();
                for (int j = i - 1; j >= 0; j--)
                {
                    if (textProp[i] == textProp[j] && textProp[i] != "")
                    {
                        return errMsg;
                    }
                }
            }
            return null;
        }
    }

    public class TTDateRule : TTRule
    {
        // ID свойств страницы
        private string yearControl;
        private string monthControl;
        private string dayControl;

        public TTDateRule(TTPropertyPage aPage) : base(aPage)
        {
        }
        public override void ReadFromXml(XmlNode node)
        {
            base.ReadFromXml(node);
            yearControl = node.Attributes["YEAR"].Value;
            monthControl = node.Attributes["MONTH"].Value;
            dayControl = node.Attributes["DAY"].Value;
        }
        public override string IsValid()
        {
            string year, month, day;

            TTProperty pYearProp = page.GetPropertyById(yearControl);
            TTProperty pMonthProp = page.GetPropertyById(monthControl);
            TTProperty pDayProp = page.GetPropertyById(dayControl);
            // If any of the three properties is missing from the page, the rule passes.
            if (pYearProp == null || pDayProp == null || pMonthProp == null)
            {
                return null;
            }
            year = pYearProp.GetText();
            month = pMonthProp.GetText();
            day = pDayProp.GetText();
            try
            {
                // Day, month and year are joined as "d.M.yyyy", or with a two-digit year. Example:
                // "29.2.2023" fails and returns errMsg, while "29.2.2024" passes.
                DateTime.ParseExact(day + "." + month + "." + year, new[] { "d.M.yyyy", "d.M.yy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
            }
            catch
            {
                return errMsg;
            }
            return null;
        }
    }

    public class TTIntegratedRule : TTRule
    {
        private string methodName;

        /// <summary>
        /// Set by the invoked IntegratedRules method before IsValid reads it.
        /// </summary>
        public bool checkResult;

        public TTIntegratedRule(TTPropertyPage aPage) : base(aPage)
        {
        }
        public override void ReadFromXml(XmlNode node)
        {
            base.ReadFromXml(node);
            methodName = node.Attributes["METHOD"].Value;
        }
        public override string IsValid()
        {
            IntegratedRules classWithMethod = new IntegratedRules();
            Type typeClassWithMethod = classWithMethod.GetType();

            object[] parameters = new object[2];
            parameters[0] = page;
            parameters[1] = this;

            // Invokes the IntegratedRules method named by METHOD with no target object, passing
            // the page and this rule. Its result comes back only through checkResult.
            typeClassWithMethod.InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, null, parameters);

            if (checkResult == false)
                return errMsg;
            
            return null;
        }
    }
}
