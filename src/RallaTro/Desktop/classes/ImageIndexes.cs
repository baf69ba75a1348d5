/*
 * Exposes one static int-to-int dictionary shared across the program.
 */
using System.Collections.Generic;

namespace RallaTro.Desktop.classes
{
    public class ImageIndexes
    {
        /// <summary>
        /// Starts empty; every instance and caller sees the same entries.
        /// </summary>
        public static Dictionary<int, int> dImageIndexes = new Dictionary<int, int>();

        public ImageIndexes()
        {
        }
    }
}
