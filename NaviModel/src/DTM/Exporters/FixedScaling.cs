/*
 * Scaling with a fixed factor: 1.0 by default, a given value, or the factor read once from another
 * ISurfaceScaling. It never reports a depth map.
 */
namespace NaviModel.DTM.Exporters
{
    public class FixedScaling : ISurfaceScaling
    {
        private double _scaling = 1.0;

        public FixedScaling()
        {
            this._scaling = 1.0;
        }

        public FixedScaling(double scaleFactor)
        {
            this._scaling = scaleFactor;
        }

        /// <summary>
        /// Reads the source's factor only at construction. Later changes to the source do not reach
        /// this instance.
        /// </summary>
        public FixedScaling(ISurfaceScaling surfaceScaling)
        {
            this._scaling = surfaceScaling.ScaleFactor;
        }

        public double ScaleFactor
        {
            get
            {
                return _scaling;
            }
        }

        public bool IsDepthMap
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Multiplies in place, so calls compound. For example, 2.0 followed by 0.5 returns the
        /// factor to its start.
        /// </summary>
        public void ScaleDefaultMapScaling(double additionalScaling)
        {
            _scaling *= additionalScaling;
        }
    }
}
