/*
 * Bundles a palette's source name, title, label strings, colours and upwards flag. The constructor
 * stores the given array and list references as they are, and getColors returns that same array.
 */
using System.Collections.Generic;

namespace CaltaTec
{
    /// <summary>
    /// Describes a colour palette legend with a title and labels.
    /// </summary>
    public class PaletteLegend
    {
        public string sourceName;
        public string title;
        public List<string> labels;
        public bool upwards;
        private int[] colors;

        public PaletteLegend(string sourceName, string title, int[] colors, List<string> labels, bool upwards = false)
        {
            this.colors = colors;
            this.title = title;
            this.labels = labels;
            this.sourceName = sourceName;
            this.upwards = upwards;
        }

        public int[] getColors()
        {
            return colors;
        }
    }
}
