using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace SelroNor
{
    /// <summary>
    /// The multibeam vessel setup a calibration works on: per sensor head the offsets, rotations and
    /// time lag, the heads shown and the area polygon the comparison is limited to. Setups are values:
    /// 019's patch test clones one, changes one value and compares candidates with Equals/EqualExcept.
    /// </summary>
    public class VesselSetup
    {
        /// <summary>Sensor heads: the two heads, their transducer pair and the merged result.</summary>
        public enum Sensor { MB0, MB1, MBT, Merged, MaxSensor }

        /// <summary>Values of one head (MBECalibration.GetUnitType: m, m, m, °, °, °, ms).</summary>
        public enum Parameter { Offset_X, Offset_Y, Offset_Z, Rotation_X, Rotation_Y, Rotation_Z, TimeLag, MaxParameter }

        /// <summary>
        /// Uncertainty contributions of a TPU calculation. The first value keys the scan line of a TPU
        /// record (019 reads it both as default(TPEParameters) and as _SensorWaterLineNorth).
        /// </summary>
        public enum TPEParameters
        {
            _SensorWaterLineNorth,
            SensorXOffsetm,
            SensorYOffsetm,
            Z_position_at_ALC_Bearingdeg,
            Z_position_at_ALC_Titledeg,
            Total
        }

        /// <summary>The echo sounder's uncertainty equations a TPU calculation writes into its file header.</summary>
        public class EchoSounderUncertaintyCalc
        {
            public string m_sBeamRangeUncertaintyEq = "";
            public string m_sPhaseBeamAngleUncertaintyEq = "";
            public string m_sAmplitudeBeamAngleUncertaintyEq = "";

            /// <summary>
            /// The constants the equations read (Alvetro.Common.Utils.Calculator's constant slots); 019's
            /// TPU calculation sets slot 1 bearing, 17 slant range, 18 sound velocity, 19 tilt and
            /// reads 30 (detection mode known when positive).
            /// </summary>
            public double[] m_Constants = new double[32];

            /// <summary>The range uncertainty (m) by the range equation; 0 when it is empty or does not evaluate.</summary>
            public double getSounderRangeUncertainty() => Eval(m_sBeamRangeUncertaintyEq);

            /// <summary>
            /// The beam angle uncertainty (deg): mode 1 by the phase equation, 2 by the amplitude
            /// equation (the order the equations stand in, as the TPU file header writes them); with
            /// the detection unknown (-1) the larger of the two.
            /// </summary>
            public double getSounderAngleUncertainty(int mode)
            {
                if (mode == 1)
                    return Eval(m_sPhaseBeamAngleUncertaintyEq);
                if (mode == 2)
                    return Eval(m_sAmplitudeBeamAngleUncertaintyEq);
                return Math.Max(Eval(m_sPhaseBeamAngleUncertaintyEq), Eval(m_sAmplitudeBeamAngleUncertaintyEq));
            }

            private double Eval(string equation)
            {
                double v = 0;
                if (string.IsNullOrWhiteSpace(equation) || !new Alvetro.Common.Utils.Calculator.Calculator().calc(equation, out v, m_Constants) || double.IsNaN(v))
                    return 0;
                return v;
            }
        }

        private readonly double[,] values = new double[(int)Sensor.MaxSensor, (int)Parameter.MaxParameter];
        private int visibleHeads = -1;
        private EPolygon2D area;

        public double getValue(Sensor sensor, Parameter parameter) => values[(int)sensor, (int)parameter];

        public void setValue(Sensor sensor, Parameter parameter, double value) => values[(int)sensor, (int)parameter] = value;

        /// <summary>Which heads are shown (-1: all).</summary>
        public void setVisibleHeads(int heads) => visibleHeads = heads;

        public int getVisibleHeads() => visibleHeads;

        /// <summary>The area the calibration compares in; null for none.</summary>
        public void setArea(EPolygon2D poly) => area = poly;

        public EPolygon2D getArea() => area;

        public VesselSetup Clone()
        {
            var c = new VesselSetup { visibleHeads = visibleHeads, area = area };
            System.Array.Copy(values, c.values, values.Length);
            return c;
        }

        /// <summary>True when every value but the given one, the heads and the area are the same.</summary>
        public bool EqualExcept(VesselSetup other, Sensor sensor, Parameter parameter)
        {
            if (other == null || other.visibleHeads != visibleHeads || !ReferenceEquals(other.area, area))
                return false;
            for (int s = 0; s < (int)Sensor.MaxSensor; s++)
                for (int p = 0; p < (int)Parameter.MaxParameter; p++)
                    if ((s != (int)sensor || p != (int)parameter) && values[s, p] != other.values[s, p])
                        return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as VesselSetup;
            return other != null && EqualExcept(other, Sensor.MaxSensor, Parameter.MaxParameter);
        }

        public override int GetHashCode()
        {
            int h = visibleHeads;
            foreach (double v in values)
                h = h * 31 + v.GetHashCode();
            return h;
        }
    }
}
