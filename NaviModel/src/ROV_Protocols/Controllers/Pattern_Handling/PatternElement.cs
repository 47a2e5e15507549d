/*
 * Describes one straight segment of a scan pattern by its start and end points, each a three-entry
 * list read as X, Y and Z. It classifies the segment by which axes change between the two points.
 * IsHorizontal holds only when Y alone differs, and IsVertical only when Z alone differs, so a
 * segment with no change, or with change on two or more axes, is neither. All comparisons use
 * exact floating-point equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.Controllers.Pattern_Handling
{
    public class PatternElement
    {
        private IReadOnlyList<double> initialPosition;
        private IReadOnlyList<double> finalPosition;

        public PatternElement(IReadOnlyList<double> initialPosition, IReadOnlyList<double> finalPosition)
        {
            // Both lists must have exactly three entries; this is what lets the Z accessors take
            // Last() as the third entry.
            if (initialPosition.Count() != 3 || finalPosition.Count() != 3)
            {
                throw new Exception("Invalid vector size.");
            }

            this.initialPosition = initialPosition;
            this.finalPosition = finalPosition;
        }

        public bool IsHorizontal()
        {
            // Example: (0,0,5) to (0,2,5) is horizontal, while (0,0,5) to (0,2,6) is neither
            // horizontal nor vertical.
            return !differentFrontal() && !differentVertical() && differentHorizontal();
        }

        public bool IsVertical()
        {
            return !differentFrontal() && differentVertical() && !differentHorizontal();
        }

        private bool differentFrontal()
        {
            // Exact equality: even a difference of 1e-12 counts as a change of axis.
            return !(this.X_initial == this.X_final);
        }

        private bool differentHorizontal()
        {
            return !(this.Y_initial == this.Y_final);
        }

        private bool differentVertical()
        {
            return !(this.Z_initial == this.Z_final);
        }

        public double X_initial
        {
            get
            {
                return this.initialPosition.First();
            }
        }

        public double X_final
        {
            get
            {
                return this.finalPosition.First();
            }
        }

        public double Y_initial
        {
            get
            {
                return this.initialPosition.ElementAt(1);
            }
        }

        public double Y_final
        {
            get
            {
                return this.finalPosition.ElementAt(1);
            }
        }

        public double Z_initial
        {
            get
            {
                return this.initialPosition.Last();
            }
        }

        public double Z_final
        {
            get
            {
                return this.finalPosition.Last();
            }
        }

        public IReadOnlyList<double> InitialPosition
        {
            get
            {
                return this.initialPosition;
            }
        }

        public IReadOnlyList<double> FinalPosition
        {
            get
            {
                return this.finalPosition;
            }
        }
    }
}
