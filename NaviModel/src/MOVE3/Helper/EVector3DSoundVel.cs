/*
 * Carries a 3D position together with a sound velocity in metres per second, written and read
 * through ESerializer as four keyed doubles. The profile providers take lists of these as measured
 * samples and key each velocity on z.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;

namespace NaviModel.MOVE3.Helper
{
    [DebuggerDisplay("x={x} y={y} z={z} vel={m_dSoundVelocity_mps}")]
    [Serializable]
    public class EVector3DSoundVel : EVector3D, ESerializable
    {
        /// <summary>
        /// Without an explicit velocity the sample assumes 1500 m/s.
        /// </summary>
        public EVector3DSoundVel()
        {
            m_dSoundVelocity_mps = 1500;
        }

        public EVector3DSoundVel(EVector3D pos, double soundVel)
            : base(pos)
        {
            m_dSoundVelocity_mps = soundVel;
        }
        public EVector3DSoundVel(double x, double y, double z, double soundVel)
            : base(x, y, z)
        {
            m_dSoundVelocity_mps = soundVel;
        }

        public double m_dSoundVelocity_mps = 1500;

        /// <summary>
        /// The keys x, y, z and sv, in this order, define the stored layout of one sample.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref x, "x", 0.0);
            ser.SerializeDouble(ref y, "y", 0.0);
            ser.SerializeDouble(ref z, "z", 0.0);
            ser.SerializeDouble(ref m_dSoundVelocity_mps, "sv", 0.0);
        }

        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "EVector3DSoundVel";
        }
    }
}
