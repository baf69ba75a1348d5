/*
 * Orders ToolStripMenuItem objects by their Text using culture-sensitive string.CompareTo, so a
 * list of menu items can be sorted by caption.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace RallaTro.Desktop.classes
{
    public class MenuItemComparer : IComparer<ToolStripMenuItem>
    {
        #region IComparer<ToolStripMenuItem> Members

        public int Compare(ToolStripMenuItem x, ToolStripMenuItem y)
        {
            return x.Text.CompareTo(y.Text);
        }
        #endregion
    }
}
