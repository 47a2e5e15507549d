using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.Utils
{
    /// <summary>
    /// Class that describes the settings for 3D light.
    /// </summary>
    public class LightSettings : ISettingsObject
    {
        /// <summary>
        /// True if the diffuse and specular light should be added (depending on the viewer height and view angle, respectively).
        /// </summary>
        public bool m_bLightEnabled = true;
        /// <summary>
        /// Azimuth of the light in degrees.
        /// </summary>
        public double m_dLightAzimuth_deg = -45;
        /// <summary>
        /// Light height in degrees.
        /// </summary>
        public double m_dLightHeight_deg = 70;
        /// <summary>
        /// Specular opening angle. 0 = no specular light.
        /// </summary>
        public double m_dSpecularOpening_deg;
        /// <summary>
        /// Specular reflection strength in percent.
        /// </summary>
        public double m_dSpecularIntensity_pct = 50;
        private double _m_dDiffuseRange_deg = 110;
        /// <summary>
        /// Cached reciprocal of the diffuse range, so each call multiplies instead of divides. It
        /// must start matching the 110 default above.
        /// </summary>
        private double _slope = 1 / 110.0;
        /// <summary>
        /// Angular range over which the diffuse light fades out.
        /// </summary>
        public double m_dDiffuseRange_deg {
            get {
                return _m_dDiffuseRange_deg;
            }
            set {
                _m_dDiffuseRange_deg = value;
                _slope = 1 / _m_dDiffuseRange_deg;
            }
        }
        /// <summary>
        /// White color used for specular light.
        /// </summary>
        private EVector3D white = new EVector3D(255, 255, 255);
        /// <summary>
        /// Applies light effects.
        /// </summary>
        /// <param name="rgb">Color in RGB format.</param>
        /// <param name="dAngle_deg">Angle of the light.</param>
        /// <returns>Color with light effects.</returns>
        public EVector3D applyLight(EVector3D rgb, double dAngle_deg)
        {
            // When lighting is off, the colour is returned unchanged regardless of angle.
            if (!m_bLightEnabled)
                return rgb;

            if (dAngle_deg < m_dSpecularOpening_deg) {
                double d = m_dSpecularOpening_deg;
                // The specular factor falls linearly from 1 at angle 0 to 0 at the opening angle.
                // For example, with an opening of 20, an angle of 5 and an intensity of 50, it is
                // 0.75 * 0.5 = 0.375, so the colour moves 37.5% of the way toward white.
                double spec = (d - dAngle_deg) / d;
                spec *= m_dSpecularIntensity_pct*0.01;

                EVector3D ret = (white - rgb) * spec + rgb;
                return ret;
            }

            // Diffuse fading starts where the specular cone ends. With an opening of 0 and a range
            // of 110, an angle of 55 gives 0.5, and any angle of 110 or more gives 0 (black).
            double diff = 1 - (dAngle_deg - m_dSpecularOpening_deg) * _slope;

            if (diff < 0) {
                diff = 0;
            }

            EVector3D ret2 = rgb * diff;

            return rgb = ret2;
        }
        /// <summary>
        /// Returns light source unit vector.
        /// </summary>
        /// <returns>Light source unit vector.</returns>
        public EVector3D getLightVector()
        {
            return Geometry.getLightVector(m_dLightHeight_deg, m_dLightAzimuth_deg);
        }
        /// <summary>
        /// Lists stuff to settings file.
        /// </summary>
        /// <param name="sf">Settings file.</param>
        public void ListSettings(ESettingsFile sf)
        {
            sf.Boolean(ref m_bLightEnabled, "Enabled", true);
            sf.Double(ref m_dLightAzimuth_deg, "LightAzimuth", -45);
            sf.Double(ref m_dLightHeight_deg, "LightHeight", 70);

            sf.Double(ref m_dSpecularIntensity_pct, "Shininess", 50);
            sf.Double(ref m_dSpecularOpening_deg, "Brightness", 0);
            sf.Double(ref _m_dDiffuseRange_deg, "Shade", 110);
            // The ref call writes the backing field directly and skips the property setter, so the
            // cached slope has to be recomputed here or it keeps the old range.
            _slope = 1 / _m_dDiffuseRange_deg;
        }
    }
}
