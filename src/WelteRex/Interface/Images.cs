/*
 * Loads form icons and button images from an images\application folder beside the executable. The
 * window icon is read once and cached in a static field for later forms. Button images are looked
 * up per call from the control's name and a prefix, trying several file extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace WelteRex.Interface
{
    public class Images
    {
        public static Dictionary<string, string> Files = new Dictionary<string,string>();
        public static Dictionary<int, int> dImageIndexes = new Dictionary<int, int>();
        /// <summary>
        /// Cached across all forms; stays null while the icon file is missing or fails to load.
        /// </summary>
        static Icon _WindowIcon = null;

        public static void SetProperIcon(Form f)
        {
            // A failed load leaves the cache null, so the next call tries the file again.
            if (_WindowIcon == null)
            {
                string sDir = Path.GetDirectoryName(Application.ExecutablePath);
                string sFile = string.Format("{0}\\images\\application\\icon.ico", sDir);

                if (File.Exists(sFile))
                {
                    try
                    {
                        _WindowIcon = new Icon(sFile);
                    }
                    catch
                    {
                        _WindowIcon = null;
                    }
                }
            }

            // When no icon could be loaded, the form keeps its current icon.
            if (_WindowIcon != null)
            {
                f.Icon = _WindowIcon;
            }
        }
        public static Image GetImage(string imgName, string prefix)
        {
            Image img = null;
            string sDir = Path.GetDirectoryName(Application.ExecutablePath);
            string sFile;

            // Extensions are tried in this order, and the first file that loads wins; with prefix
            // "main" and name "Save", main_Save.png is checked before main_Save.ico.
            foreach (string ext in new string[] { "png", "ico", "jpg" })
            {
                sFile = string.Format("{0}\\images\\application\\{1}_{2}.{3}", sDir, prefix, imgName, ext);
                if (File.Exists(sFile))
                {
                    try
                    {
                        // A file that exists but cannot be read falls through the empty catch to
                        // the next extension.
                        img = Image.FromFile(sFile);
                        if (img != null)
                        {
                            break;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // Null when no candidate file exists or none loads.
            return img;
        }

        private static Image GetButtonImage(string imgName, string prefix)
        {
            // Only one leading lowercase "b" is removed, so a control named "bSave" looks up
            // "Save".
            if (imgName.StartsWith("b"))
            {
                imgName = imgName.Substring(1);
            }

            return GetImage(imgName,prefix);
        }
        public static void SetButtonIcon(Button b, string prefix)
        {
            Image img = GetButtonImage(b.Name, prefix);
            // Without a matching image, the button keeps the image it already has.
            if (img != null)
            {
                b.Image = img;
            }
        }
        public static void SetButtonIcon(ToolStripItem b, string prefix)
        {
            Image img = GetButtonImage(b.Name, prefix); 
            if (img != null)
            {
                b.Image = img;
            }
        }
    }
}
