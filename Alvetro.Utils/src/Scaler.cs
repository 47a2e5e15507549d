/*
 * Maps an integer step x in 0..steps to a value y between min and max, and maps y back to x.
 * getScaler chooses the linear or the square-law mapping, and y2x results pass through
 * Geometry.limit with bounds 0 and steps.
 */
using System;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils {
    public abstract class Scaler {

        protected double min;
        protected double max;
        protected int steps;
        public Scaler(double min, double max, int steps) {
            this.min = min;
            this.max = max;
            this.steps = steps;
        }

        public abstract double x2y(double x);
        public abstract int y2x(double y);

        public static Scaler getScaler(double min, double max, int steps, bool logaritmic) {
            if (logaritmic) {
                return new LogatitmicScaler(min, max, steps);
            } else {
                return new LinearScaler(min, max, steps);
            }
        }
    }
    public class LogatitmicScaler : Scaler {
        public LogatitmicScaler(double min, double max, int steps) : base(min, max, steps) {
        }

        public override double x2y(double x) {
            double k = getk();
            // Grows with the square of x: with min 0, max 100 and steps 10, k is 1, so x 5 gives
            // 25.
            return x * x * k + min;
        }

        public override int y2x(double y) {
            double k = getk();
            // Truncates rather than rounds: y 30 gives sqrt(30) ≈ 5.48, so 5.
            return Geometry.limit((int)Math.Sqrt((y - min) / k), 0, steps);
        }

        private double getk() {
            return (max - min) / (steps * steps);
        }
    }
    public class LinearScaler : Scaler {
        public LinearScaler(double min, double max, int steps) : base(min, max, steps) {
        }

        public override double x2y(double x) {
            return x * (max - min) / steps + min;
        }

        public override int y2x(double y) {
            // Rounds to the nearest step: with min 0, max 100 and steps 10, y 34 gives 3.
            return Geometry.limit((int)Math.Round(steps * (y - min) / (max - min)), 0, steps);
        }
    }
}
