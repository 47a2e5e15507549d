/*
 * Simulates a fan-shaped sensor over a surveyed terrain model. GetScan casts 255 rays across the
 * opening angle around the given heading and intersects each ray with the selected DBSurvey. It
 * returns each scaled hit offset as a SimulatedScan record that serializes to bytes. The DTM and
 * angle are edited through the property grid or the SetDtm dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
// ReSharper disable once CheckNamespace
namespace NaviModel.VesselSimulator
{
    public class DTMReaderSensor : ENMSelectable
    {
        public DBSurvey Dtm => dtm?.Target;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addReference("DTM", dtm, "");
            dgc.addDouble("Opening Angle", "openingAngle", "degrees", 1.0, "");
        }

        public void SetDtm()
        {
            // Edits go to a separate settings object, so a cancelled dialog leaves the sensor's
            // DTM and angle untouched.
            var settings1 = new DtmSensorSettings { dtm = dtm, openingAngle = this.openingAngle};
            AutoForm af = new AutoForm(settings1, "Dtm Sensor Settings");
            if (!af.ShowDialog(GlobalSingleton.MF))
                return;

            this.dtm = settings1.dtm;
            this.openingAngle = settings1.openingAngle;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(dtm, "DTM");
        }

        /// <summary>
        /// Beam i points at -openingAngle/2 + i*openingAngle/255 from the heading. With 90 degrees
        /// that gives -45, about -44.65, and so on, up to about 44.65 for beam 254.
        /// </summary>
        public List<SimulatedScan> GetScan(EVector3D location_cm, double gyro_deg)
        {
            var res = new List<SimulatedScan>();

            EVector3D ori = new EVector3D(gyro_deg);
            double opop = openingAngle / 255.0;
            for (int i = 0; i < 255; i++)
            {
                var angle = -(openingAngle / 2) + opop * i;
                var forward = new EVector3D(0, 0, 1).rotate(angle, ori);
                // With no DTM the null-conditional calls yield null, so every beam takes the miss
                // branch.
                var intersection = dtm?.Target?.getRayIntersection(location_cm, forward);
                EVector3D result = new EVector3D();
                // A miss reports forward * 500 000, and a hit reports the sensor-to-hit offset
                // times 1000. Both are truncated to int afterwards.
                if (intersection == null)
                    result = forward * 500 * 1000;
                else
                    result = (intersection - location_cm) * 1000;

                res.Add(new SimulatedScan { x = (int)result.x, y = (int)result.y, z = (int)result.z, beamIdx = (ushort)i });
            }

            return res;
        }

        public class SimulatedScan
        {
            public int x;
            public int y;
            public int z;
            public ushort beamIdx;
            /// <summary>
            /// Produces 14 little-endian bytes: x, y and z as 32-bit ints, then beamIdx as 16 bits.
            /// ToArray still works after the writer has closed the MemoryStream.
            /// </summary>
            public byte[] Serialize()
            {
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(ms))
                    {
                        bw.Write(x);
                        bw.Write(y);
                        bw.Write(z);
                        bw.Write(beamIdx);
                    }
                    return ms.ToArray();
                }
            }
        }
        private class DtmSensorSettings : AutoForm.Host
        {
            public void ExposeGui(Handler v)
            {
                v.Selectable("DTM", dtm, "DBSurvey", true);
                // The validation message is shown while the angle is below 1.
                v.Double("Opening Angle", ref openingAngle, "", 1, openingAngle < 1 ? "angle must be greater that 1" : null);
            }
            public NMReference<DBSurvey> dtm = new NMReference<DBSurvey>();
            public double openingAngle = 90;
        }

        private NMReference<DBSurvey> dtm = new NMReference<DBSurvey>();
        public double openingAngle = 90;
    }
}
