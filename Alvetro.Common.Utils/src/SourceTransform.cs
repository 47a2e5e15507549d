/*
 * Holds per-axis scale factors that convert input coordinates to meters and combines them axis by
 * axis; every operator returns a new instance and leaves its operands unchanged.
 */
using System;

namespace Alvetro.Common.Utils
{
public class SourceTransform
{
		/// <summary>
		/// Source system transform parameters.
		/// Must be constant for a working station, assumed to be constant for a day.
		/// Values are supposed to scale from the input system into meters.
		/// </summary>
		public double xscale, yscale, zscale;

        public SourceTransform(double xscale, double yscale, double zscale)
        {
            this.xscale = xscale;
            this.yscale = yscale;
            this.zscale = zscale;
        }
        /// <summary>
        /// Copies the three scales, so later changes to either object do not affect the other.
        /// </summary>
        public SourceTransform(SourceTransform sourceTransform)
        {
            this.xscale = sourceTransform.xscale;
            this.yscale = sourceTransform.yscale;
            this.zscale = sourceTransform.zscale;
        }

        public static SourceTransform defaultTransform()
        {
            // Scale 1 on every axis leaves coordinates unchanged.
            return new SourceTransform(1, 1, 1);
        }

        public void transform2m(double ix, double iy, double iz, out double x_m, out double y_m, out double z_m)
        {
            // Each axis is multiplied independently: input (2, 3, 4) with scales (0.5, 1, 1000)
            // gives (1, 3, 4000).
            x_m = ix * this.xscale;
            y_m = iy * this.yscale;
            z_m = iz * this.zscale;
        }

        public static SourceTransform operator *(SourceTransform a, SourceTransform b)
        {
            // Composes two scalings per axis: (2, 1, 1) * (0.5, 3, 1) gives (1, 3, 1).
            return new SourceTransform(a.xscale * b.xscale, a.yscale * b.yscale, a.zscale * b.zscale);
        }

        public static SourceTransform operator /(SourceTransform a, SourceTransform b)
        {
            // An exact zero on any axis throws instead of letting double division produce an
            // infinity or NaN.
            if (b.xscale == 0 || b.yscale == 0 || b.zscale == 0)
                throw new DivideByZeroException("The source transform b contain one or more 0 scaling values");
            return new SourceTransform(a.xscale / b.xscale, a.yscale / b.yscale, a.zscale / b.zscale);
        }

        public static SourceTransform operator +(SourceTransform a, SourceTransform b)
        {
            return new SourceTransform(a.xscale + b.xscale, a.yscale + b.yscale, a.zscale + b.zscale);
        }

        public static SourceTransform operator -(SourceTransform a, SourceTransform b)
        {
            return new SourceTransform(a.xscale - b.xscale, a.yscale - b.yscale, a.zscale - b.zscale);
        }



    }
}
