using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace SelroNor
{
    /// <summary>The colour bar of a range row (a palette between its from and to values).</summary>
    public class PaletteRangeControl
    {
        /// <summary>Where a range row takes its colours from (019's PaletteBridgeColorHost).</summary>
        public interface IColorHost
        {
            List<EVector3D> getColors();
            int getHash();
            bool fade();
        }
    }

    public partial class dynamicGridContent
    {
        /// <summary>
        /// One row editing two members, from and to, as "from; to" (each member * scale); with a
        /// colour host the row shows its palette. target defaults to the client object.
        /// </summary>
        public dynamicEntry addRange(string name, string from, string to, string unit = "", double scale = 1, PaletteRangeControl.IColorHost colorHost = null, string description = "", object target = null)
        {
            return Add(new RangeEntry(name + Unit(unit), category, description, target ?? currentClientObject, from, to, scale, colorHost));
        }
    }

    public partial class dynamicEntry
    {
        /// <summary>Moves the row to another category (order is kept; the order number is not used by this grid).</summary>
        public dynamicEntry setCategory(string category, int order = 0)
        {
            AttributeArray = AttributeArray.Where(a => !(a is CategoryAttribute)).Concat(new Attribute[] { new CategoryAttribute(category) }).ToArray();
            return this;
        }

        // Read from the attributes each time: setCategory may change them after a first read.
        public override string Category => categoryAttr?.Category ?? "";
    }

    internal class RangeEntry : dynamicEntry
    {
        private readonly dynamicEntry from, to;
        internal readonly PaletteRangeControl.IColorHost colorHost;

        public RangeEntry(string name, string category, string description, object target, string from, string to, double scale, PaletteRangeControl.IColorHost colorHost)
            : base(name, category, description)
        {
            this.from = new dynamicEntry(from, category, "", target, from, scale, -1);
            this.to = new dynamicEntry(to, category, "", target, to, scale, -1);
            this.colorHost = colorHost;
            this.from.onChanged = this.to.onChanged = () => onChanged?.Invoke();
        }

        public override Type PropertyType => typeof(string);

        public override object val
        {
            get { return Text(from.val) + "; " + Text(to.val); }
            set
            {
                string[] parts = ((string)value).Split(';');
                double a, b;
                if (parts.Length != 2 || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                    || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                    throw new ArgumentException("Enter the range as 'from; to'");
                if (onPreChanged != null && !onPreChanged(null, value))
                    return;
                var changed = onChanged;
                onChanged = null;
                from.val = Convert.ChangeType(a, from.MemberType);
                to.val = Convert.ChangeType(b, to.MemberType);
                onChanged = changed;
                onChanged?.Invoke();
            }
        }

        private static string Text(object v) => Convert.ToDouble(v).ToString(CultureInfo.InvariantCulture);

        public override object GetEditor(Type editorBaseType)
        {
            if (editorBaseType == typeof(UITypeEditor) && colorHost != null)
                return new PaletteEditor(colorHost);
            return base.GetEditor(editorBaseType);
        }

        /// <summary>Paints the host's palette in the row's value box.</summary>
        private class PaletteEditor : UITypeEditor
        {
            private readonly PaletteRangeControl.IColorHost host;

            public PaletteEditor(PaletteRangeControl.IColorHost host) { this.host = host; }

            public override bool GetPaintValueSupported(ITypeDescriptorContext context) => true;

            public override void PaintValue(PaintValueEventArgs e)
            {
                List<EVector3D> colors = host.getColors();
                if (colors == null || colors.Count == 0)
                    return;
                // Palettes hold 0..1 or 0..255 components.
                double s = colors.All(c => c.x <= 1 && c.y <= 1 && c.z <= 1) ? 255 : 1;
                for (int i = 0; i < e.Bounds.Width; i++)
                {
                    EVector3D c = colors[i * colors.Count / e.Bounds.Width];
                    using (var p = new Pen(Color.FromArgb(Byte(c.x * s), Byte(c.y * s), Byte(c.z * s))))
                        e.Graphics.DrawLine(p, e.Bounds.X + i, e.Bounds.Y, e.Bounds.X + i, e.Bounds.Bottom - 1);
                }
            }

            private static int Byte(double v) => (int)Math.Max(0, Math.Min(255, Math.Round(v)));
        }
    }
}
