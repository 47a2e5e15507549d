using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace SelroNor
{
    /// <summary>One multibeam beam as recorded: two-way travel time, across-track angle (bearing) and
    /// along-track angle (tilt) in the transducer frame, quality bits and whether it is filtered out.</summary>
    public class NERawBeam
    {
        public float travelTime_s;
        public float bearing_rad;
        public float tilt_rad;
        public float bearingCorr_rad;
        public float tiltCorr_rad;
        public double sinBearing;
        public double cosBearing;
        public byte Q;
        public bool filtered;
    }

    /// <summary>A sound velocity profile: velocity (m/s) by depth (m, positive down), shallowest first.</summary>
    public class DBSoundVel
    {
        public double[] depth;
        public double[] velocity;

        public DBSoundVel(double[] depth, double[] velocity)
        {
            this.depth = depth;
            this.velocity = velocity;
        }

        /// <summary>The velocity at a depth, linear between the profile's depths, constant beyond them.</summary>
        public double getVelocity(double d)
        {
            if (d <= depth[0])
                return velocity[0];
            for (int i = 1; i < depth.Length; i++)
                if (d <= depth[i])
                    return velocity[i - 1] + (velocity[i] - velocity[i - 1]) * (d - depth[i - 1]) / (depth[i] - depth[i - 1]);
            return velocity[velocity.Length - 1];
        }

        /// <summary>The harmonic mean velocity between two depths (the velocity a straight ray travels with).</summary>
        public double harmonicMean(double d0, double d1)
        {
            const int steps = 20;
            if (Math.Abs(d1 - d0) < 1e-6)
                return getVelocity(d0);
            double slowness = 0;
            for (int i = 0; i < steps; i++)
                slowness += 1.0 / getVelocity(d0 + (d1 - d0) * (i + 0.5) / steps);
            return steps / slowness;
        }
    }

    public partial class NaviEditBlock
    {
        /// <summary>A sensor value sampled every dt seconds from the block start (t = 0), linear in between.</summary>
        public class fastInterpolatedList
        {
            public double dt;
            public double[] vals;

            /// <summary>Samples column <paramref name="col"/> of the non-deleted samples every dt seconds over the block.</summary>
            public fastInterpolatedList(List<NEDBAccess.timeVector> data, int col, DateTime start, double duration_s, double dt, bool angle = false)
            {
                this.dt = dt;
                var src = data.Where(d => !d.deleted && col < d.Count).ToList();
                vals = new double[src.Count == 0 ? 0 : (int)(duration_s / dt) + 1];
                var ca = new ContinuousAngle();
                double[] t = src.Select(d => (d.time - start).TotalSeconds).ToArray();
                double[] v = src.Select(d => angle ? ca.getContinuousAngle(d.GetValue(col)) : d.GetValue(col)).ToArray();
                int j = 0;
                for (int i = 0; i < vals.Length; i++)
                {
                    double ti = i * dt;
                    while (j < t.Length - 2 && t[j + 1] < ti)
                        j++;
                    if (t.Length == 1 || ti <= t[0])
                        vals[i] = v[0];
                    else if (ti >= t[t.Length - 1])
                        vals[i] = v[v.Length - 1];
                    else
                        vals[i] = v[j] + (v[j + 1] - v[j]) * (ti - t[j]) / (t[j + 1] - t[j]);
                }
            }

            /// <summary>The value at t seconds from the block start; NaN when the list is empty.</summary>
            public double getValue(double t)
            {
                if (vals.Length == 0)
                    return double.NaN;
                double f = t / dt;
                int i = (int)Math.Floor(f);
                if (i < 0)
                    return vals[0];
                if (i >= vals.Length - 1)
                    return vals[vals.Length - 1];
                return vals[i] + (vals[i + 1] - vals[i]) * (f - i);
            }

            /// <summary>Adds an offset to every value.</summary>
            public void addOffset(double offset)
            {
                for (int i = 0; i < vals.Length; i++)
                    vals[i] += offset;
            }
        }

        /// <summary>
        /// The multibeam scans of a block and the vessel motion to georeference them. Scans and beams are
        /// read from the program's own tables Scan(BlockID, ScanNo, TimeHead, Head, TxTime, TxDuration,
        /// SoundVel) and Beam(BlockID, TimeHead, BeamNo, TravelTime, Bearing, Tilt, Quality, Deleted),
        /// TxTime in seconds from the block start, TimeHead as NaviModelBaseDB.setScanInfo packs it.
        /// </summary>
        public class BeamCollection
        {
            /// <summary>Per head: whether the sounder already corrected the beams for roll and pitch.</summary>
            public class filter
            {
                public bool rollCorrected;
                public bool pitchCorrected;
            }

            public NaviEditBlock ownerBlock;
            public List<DBScan> scanData = new List<DBScan>();
            public vesselInfo vesselInfo;
            public DBSoundVel soundVel;
            public bool useSVP = true;
            public bool useBathy;
            public filter[] filters = { new filter(), new filter(), new filter(), new filter() };
            public NEDBAccess.rotationMatrixTypes rotationType = NEDBAccess.rotationMatrixTypes.LLS;

            public BeamCollection(NaviEditBlock block)
            {
                ownerBlock = block;
                vesselInfo = new vesselInfo(block);
                var byTimeHead = new Dictionary<long, DBScan>();
                using (SqlCommand cmd = block.db.Command("SELECT TimeHead, Head, TxTime, TxDuration, SoundVel FROM Scan WHERE BlockID = @id ORDER BY ScanNo", block.ID))
                using (SqlDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        var scan = new DBScan
                        {
                            timeHead = Convert.ToInt64(rd[0]),
                            sounderNumber = Convert.ToInt32(rd[1]),
                            txTime_s = Convert.ToDouble(rd[2]),
                            txDuration_s = Convert.ToDouble(rd[3]),
                            soundVel = Convert.ToDouble(rd[4]),
                        };
                        scanData.Add(scan);
                        byTimeHead[scan.timeHead] = scan;
                    }
                var beams = scanData.ToDictionary(s => s, s => new List<NERawBeam>());
                using (SqlCommand cmd = block.db.Command("SELECT TimeHead, TravelTime, Bearing, Tilt, Quality, Deleted FROM Beam WHERE BlockID = @id ORDER BY TimeHead, BeamNo", block.ID))
                using (SqlDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        DBScan scan;
                        if (!byTimeHead.TryGetValue(Convert.ToInt64(rd[0]), out scan))
                            continue;
                        float bearing = Convert.ToSingle(rd[2]);
                        beams[scan].Add(new NERawBeam
                        {
                            travelTime_s = Convert.ToSingle(rd[1]),
                            bearing_rad = bearing,
                            tilt_rad = Convert.ToSingle(rd[3]),
                            sinBearing = Math.Sin(bearing),
                            cosBearing = Math.Cos(bearing),
                            Q = Convert.ToByte(rd[4]),
                            filtered = Convert.ToBoolean(rd[5]),
                        });
                    }
                foreach (DBScan scan in scanData)
                {
                    scan.beams = beams[scan].ToArray();
                    scan.result = scan.beams.Select(b => new EVector3D(double.NaN, double.NaN, double.NaN)).ToArray();
                }
                NaviEditBlock svp = block.getChildBlocks(NEDBAccess.blockTypes.SOUND_VEL).FirstOrDefault();
                if (svp != null)
                {
                    var profile = block.getSoundVelocityAndCTDProfileForBlock(svp);
                    if (profile.Length > 0)
                        soundVel = new DBSoundVel(profile.Select(p => p.Item1).ToArray(), profile.Select(p => p.Item2).ToArray());
                }
            }

            /// <summary>The number of beams in all scans.</summary>
            public int getBeamCount() => scanData.Sum(s => s.beams.Length);

            /// <summary>Georeferences the scans again (all, or those still dirty), skipping scans marked out of the
            /// area in <paramref name="scanInArea"/>; writes the soundings as "x y z" lines when a path is given.</summary>
            public void recalcBeams(bool onlyNotCalculated, List<bool> scanInArea, string xyzPath)
            {
                for (int i = 0; i < scanData.Count; i++)
                {
                    if (onlyNotCalculated && scanData[i].calculated)
                        continue;
                    if (scanInArea != null && i < scanInArea.Count && !scanInArea[i])
                        continue;
                    scanData[i].recalc(this);
                }
                if (string.IsNullOrEmpty(xyzPath))
                    return;
                using (var w = new StreamWriter(xyzPath))
                    foreach (DBScan scan in scanData)
                        foreach (EVector3D p in scan.result)
                            if (!double.IsNaN(p.x))
                                w.WriteLine(p.ToString(' ', 3));
            }

            /// <summary>Drops the filtered beams from every scan.</summary>
            public void removeFilteredPoints()
            {
                foreach (DBScan scan in scanData)
                {
                    var keep = Enumerable.Range(0, scan.beams.Length).Where(i => !scan.beams[i].filtered).ToArray();
                    scan.beams = keep.Select(i => scan.beams[i]).ToArray();
                    scan.result = keep.Select(i => scan.result[i]).ToArray();
                }
            }

            /// <summary>One ping of one head: its beams, their georeferenced soundings and the work values of the calculation.</summary>
            public class DBScan
            {
                public long timeHead;
                public int sounderNumber;
                public double txTime_s;
                public double txDuration_s;
                public double soundVel;
                public NERawBeam[] beams = new NERawBeam[0];
                public EVector3D[] result = new EVector3D[0];
                public bool calculated;
                public bool rollCorrected;
                public bool pitchCorrected;
                public bool motionCorrected;
                public EVector3D txPos = new EVector3D();
                public EVector3D rxPos = new EVector3D();
                public EVector3D fromTxtoRxPos = new EVector3D();
                public EVector3D tmpVector = new EVector3D();
                public EVector3D tmpVector2 = new EVector3D();
                public EMatrix3D tmpMatrix = new EMatrix3D();
                public EMatrix3D txMat = new EMatrix3D();
                public EMatrix3D rxMat = new EMatrix3D();
                public double[] Vangle = new double[3];

                /// <summary>
                /// Georeferences every beam: the vessel position and attitude at transmit time (plus the head's
                /// time lag), the head's offset and rotation from the vessel setup, the ray along bearing and
                /// tilt over half the two-way travel time at the scan's sound velocity (the profile's harmonic
                /// mean with SVP on), heave (or vehicle depth with bathy on) and tide.
                /// </summary>
                public void recalc(BeamCollection bc)
                {
                    vesselInfo vi = bc.vesselInfo;
                    var sensor = sounderNumber == 1 ? VesselSetup.Sensor.MB1 : VesselSetup.Sensor.MB0;
                    VesselSetup setup = vi.getSetup();
                    double t = txTime_s + setup.getValue(sensor, VesselSetup.Parameter.TimeLag) / 1000.0;
                    vi.m_bCheckBoxUseBathy = bc.useBathy;
                    double[] angles;
                    vi.getPosition(t, txPos, out angles);
                    Vangle = angles;
                    tmpMatrix = vi.attitude(angles, bc.rotationType);
                    var offset = new EVector3D(setup.getValue(sensor, VesselSetup.Parameter.Offset_X), setup.getValue(sensor, VesselSetup.Parameter.Offset_Y), setup.getValue(sensor, VesselSetup.Parameter.Offset_Z));
                    tmpMatrix.multiply(offset, tmpVector);
                    txPos.Add(tmpVector);
                    EMatrix3D mount = EMatrix3D.rotationMatrixDEG(setup.getValue(sensor, VesselSetup.Parameter.Rotation_X), setup.getValue(sensor, VesselSetup.Parameter.Rotation_Y), setup.getValue(sensor, VesselSetup.Parameter.Rotation_Z));
                    tmpMatrix.multiply(mount, txMat);
                    rxMat = new EMatrix3D(txMat);
                    rxPos.set(txPos);
                    fromTxtoRxPos.set(0, 0, 0);
                    double tide = vi.m_bUseTide && vi.list_tide != null ? vi.list_tide.getValue(t) : 0;
                    if (double.IsNaN(tide))
                        tide = 0;
                    for (int i = 0; i < beams.Length; i++)
                    {
                        NERawBeam b = beams[i];
                        double bearing = b.bearing_rad + b.bearingCorr_rad;
                        double tilt = b.tilt_rad + b.tiltCorr_rad;
                        var dir = new EVector3D(Math.Sin(bearing) * Math.Cos(tilt), Math.Sin(tilt), -Math.Cos(bearing) * Math.Cos(tilt));
                        EVector3D d = txMat.multiply(dir);
                        double v = soundVel;
                        if (bc.useSVP && bc.soundVel != null)
                        {
                            double top = -txPos.z;
                            v = bc.soundVel.harmonicMean(top, top - d.z * b.travelTime_s * bc.soundVel.getVelocity(top) / 2);
                        }
                        double range = b.travelTime_s * v / 2;
                        result[i] = new EVector3D(txPos.x + d.x * range, txPos.y + d.y * range, txPos.z + d.z * range + tide);
                    }
                    calculated = true;
                }
            }
        }

        /// <summary>
        /// The vessel of a block: its sensor mountings, the vessel setup a calibration changes, and its
        /// motion (position, heading, roll, pitch, heave, vehicle depth, tide) sampled every 0.05 s.
        /// </summary>
        public class vesselInfo
        {
            private const double dt = 0.05;
            private readonly NaviEditBlock block;
            private VesselSetup setup;

            public fastInterpolatedList list_posE, list_posN, list_gyro, list_roll, list_pitch, list_heave, list_bathy, list_tide;
            public bool m_bUseTide = true;
            public bool m_bCheckBoxUseBathy;
            /// <summary>Scale of the horizontal axes (1: none).</summary>
            public double xScale = 1, yScale = 1;

            public vesselInfo(NaviEditBlock block)
            {
                this.block = block;
                double duration = (block.EndTime - block.StartTime).TotalSeconds;
                var nav = block.getSensorData(Sensors.Primary_Navigation);
                list_posE = new fastInterpolatedList(nav, 0, block.StartTime, duration, dt);
                list_posN = new fastInterpolatedList(nav, 1, block.StartTime, duration, dt);
                list_gyro = new fastInterpolatedList(block.getSensorData(Sensors.Gyro), 0, block.StartTime, duration, dt, true);
                var motion = block.getSensorData(Sensors.MotionBase);
                list_roll = new fastInterpolatedList(motion, 0, block.StartTime, duration, dt);
                list_pitch = new fastInterpolatedList(motion, 1, block.StartTime, duration, dt);
                list_heave = new fastInterpolatedList(motion, 2, block.StartTime, duration, dt);
                list_bathy = new fastInterpolatedList(block.getSensorData(Sensors.Depth), 0, block.StartTime, duration, dt);
                var tide = new List<NEDBAccess.timeVector>();
                foreach (NaviEditBlock tb in block.getChildBlocks(NEDBAccess.blockTypes.TIDE))
                    using (SqlCommand cmd = block.db.Command("SELECT Time, Tide FROM Tide WHERE BlockID = @id ORDER BY Time", tb.ID))
                    using (SqlDataReader rd = cmd.ExecuteReader())
                        while (rd.Read())
                            tide.Add(new NEDBAccess.timeVector(tb.StartTime.AddSeconds(Convert.ToDouble(rd[0])), Convert.ToDouble(rd[1])));
                list_tide = tide.Count > 0 ? new fastInterpolatedList(tide.OrderBy(x => x.time).ToList(), 0, block.StartTime, duration, dt) : null;
            }

            /// <summary>The mounting of echo sounder head <paramref name="head"/> (its transmitter); null when there is none.</summary>
            public sensorInfo getEchoMounting(int head) => block.getSensorInfo(Sensors.EchoSounder, head * 2);

            /// <summary>The receiver mounting of head <paramref name="head"/> where it is mounted apart; null otherwise.</summary>
            public sensorInfo getEchoRXMounting(int head) => block.getSensorInfo(Sensors.EchoSounder, head * 2 + 1);

            public bool DoEchoRXMountingExist() => getEchoRXMounting(0) != null || getEchoRXMounting(1) != null;

            /// <summary>The vessel setup: per head the mounting offsets, rotations and time lag, first taken from the block.</summary>
            public VesselSetup getSetup()
            {
                if (setup == null)
                {
                    setup = new VesselSetup();
                    for (int head = 0; head < 2; head++)
                    {
                        sensorInfo si = getEchoMounting(head);
                        if (si == null)
                            continue;
                        var s = head == 0 ? VesselSetup.Sensor.MB0 : VesselSetup.Sensor.MB1;
                        setup.setValue(s, VesselSetup.Parameter.Offset_X, si.Position.x);
                        setup.setValue(s, VesselSetup.Parameter.Offset_Y, si.Position.y);
                        setup.setValue(s, VesselSetup.Parameter.Offset_Z, si.Position.z);
                        setup.setValue(s, VesselSetup.Parameter.Rotation_X, si.Angle.x);
                        setup.setValue(s, VesselSetup.Parameter.Rotation_Y, si.Angle.y);
                        setup.setValue(s, VesselSetup.Parameter.Rotation_Z, si.Angle.z);
                        setup.setValue(s, VesselSetup.Parameter.TimeLag, si.timeOffset_s * 1000);
                    }
                }
                return setup;
            }

            public void setSetup(VesselSetup value) => setup = value.Clone();

            /// <summary>The reference point's position at t (s from the block start): easting, northing and height
            /// (heave, or minus the vehicle depth with bathy on); angles: roll, pitch, heading (deg).</summary>
            public void getPosition(double t, EVector3D pos, out double[] angles)
            {
                double z = m_bCheckBoxUseBathy ? -list_bathy.getValue(t) : list_heave.getValue(t);
                pos.set(list_posE.getValue(t) * xScale, list_posN.getValue(t) * yScale, double.IsNaN(z) ? 0 : z);
                angles = new[] { Zero(list_roll.getValue(t)), Zero(list_pitch.getValue(t)), Zero(list_gyro.getValue(t)) };
            }

            private static double Zero(double v) => double.IsNaN(v) ? 0 : v;

            /// <summary>The vessel's rotation (vessel frame: x starboard, y forward, z up; to easting, northing, up).</summary>
            public EMatrix3D attitude(double[] angles, NEDBAccess.rotationMatrixTypes type)
            {
                var m = new EMatrix3D();
                if (type == NEDBAccess.rotationMatrixTypes.Euler)
                    m.setupEulerRotationMatrixDEG(angles[0], angles[1], angles[2]);
                else
                    m.setupRotationMatrixDEG(angles[0], angles[1], angles[2]);
                return m;
            }

            /// <summary>
            /// The vessel's state at t for a TPU calculation, with the parameter's change applied
            /// (_SensorWaterLineNorth moves the position north by its value): position, attitude matrix,
            /// angles (deg), velocity (A) and the position 1 s earlier (B), the angles in radians, the
            /// height and the speed over ground (m/s).
            /// </summary>
            public void getInfoTPE_(double t, ref EVector3D pos, ref EMatrix3D mat, out double[] angles, ref EVector3D A, ref EVector3D B, ref double thetaX, ref double thetaY, ref double thetaZ, ref double height, ref double pingSpeed, KeyValuePair<VesselSetup.TPEParameters, double> parameter, bool first)
            {
                getPosition(t, pos, out angles);
                if (parameter.Key == VesselSetup.TPEParameters._SensorWaterLineNorth)
                    pos.y += parameter.Value;
                mat = attitude(angles, NEDBAccess.rotationMatrixTypes.LLS);
                double[] before;
                B = new EVector3D();
                getPosition(t - 1, B, out before);
                A = new EVector3D(pos);
                A.Sub(B);
                thetaX = angles[0] * Math.PI / 180;
                thetaY = angles[1] * Math.PI / 180;
                thetaZ = angles[2] * Math.PI / 180;
                height = pos.z;
                pingSpeed = A.lenXY();
            }
        }
    }
}
