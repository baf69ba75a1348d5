/*
 * Pairs an element name with a dictionary that maps field names to the text shown for them.
 */
using System.Collections.Generic;

namespace WelteRex.Interface
{
    public class ChangeDic
    {
        public string ElementName { get; set; }

        /// <summary>
        /// Field name, showntext
        /// </summary>
        public Dictionary<string, string> Change;

    }
}
