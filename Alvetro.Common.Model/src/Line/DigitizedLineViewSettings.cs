/*
 * Adds a System.Drawing.Color to the inherited visibility and index settings.
 */
using System.Drawing;

namespace Alvetro.Common.Model.Line
{
    public class DigitizedLineViewSettings : BaseViewSettings
    {
        public Color color { get; set; }
    }
}
