/*
 * Orders string-to-int pairs by their integer Value only, ignoring the Key, so a list of such
 * pairs sorts by number.
 */
using System;
using System.Collections.Generic;

namespace RallaTro.Desktop.classes
{
    public class MenuListComparer : IComparer<KeyValuePair<String, int>>
    {
        #region IComparer<KeyValuePair<String, int>> Members

        public int Compare(KeyValuePair<String, int> x, KeyValuePair<String, int> y)
        {
            return x.Value.CompareTo(y.Value);
        }
        #endregion
    }
}
