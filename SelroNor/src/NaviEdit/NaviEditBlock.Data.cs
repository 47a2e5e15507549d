using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;

namespace SelroNor
{
    /// <summary>
    /// A block's sensors, their data and its block properties. The Block, Report, Tide and BlockLink
    /// tables are NaviEdit's; the sensor tables are the program's own layout:
    /// SensorInfo(BlockID, Sensor, Seq, Name, TimeOffset, CO, OffsetX, OffsetY, OffsetZ, RotX, RotY, RotZ, IsPrimary),
    /// SensorData(BlockID, Sensor, Seq, Time, V0, V1, V2, Deleted) with Time in seconds from the block start,
    /// Geodesy(BlockID, Wkt).
    /// </summary>
    public partial class NaviEditBlock
    {
        /// <summary>The sensor types of a block (SensorInfo.Sensor, SensorData.Sensor).</summary>
        public enum Sensors
        {
            Primary_Navigation,
            Preferred_Navigation,
            Gyro,
            MotionBase,
            Imu,
            Depth,
            Echo,
            EchoSounder,
            Multibeam,
            Pipetracker,
            Tide,
            SVP,
            Vehicle,
            Platform,
        }

        /// <summary>Block.FlagsData bits (the program's own numbering).</summary>
        [Flags]
        public enum DataFlags
        {
            hasPoly = 0x1,
            hasSidescan = 0x2,
            hasLaser = 0x4,
            hasPipetracker = 0x8,
        }

        /// <summary>One sensor of a block: its name, time offset, C-O and mounting (offset m, rotation deg).</summary>
        public class sensorInfo
        {
            public string Name;
            public double timeOffset_s;
            public double c_o;
            public EVector3D Position = new EVector3D();
            public EVector3D Angle = new EVector3D();
            public bool primary;

            /// <summary>The mounting rotation (roll x, pitch y, heading z, deg).</summary>
            public EMatrix3D AngleMatrix => EMatrix3D.rotationMatrixDEG(Angle.x, Angle.y, Angle.z);

            public override bool Equals(object obj)
            {
                var o = obj as sensorInfo;
                return o != null && o.Name == Name && o.timeOffset_s == timeOffset_s && o.c_o == c_o && o.Position.Equals(Position) && o.Angle.Equals(Angle);
            }

            public override int GetHashCode() => (Name ?? "").GetHashCode() ^ timeOffset_s.GetHashCode() ^ c_o.GetHashCode() ^ Position.ToString().GetHashCode() ^ Angle.ToString().GetHashCode();
        }

        public string orgFilename;
        public long EstimatedSize;
        public double MinKP = double.NaN;
        public double MaxKP = double.NaN;
        public int flagsData;
        /// <summary>Sound velocity profile choice: 0 by time, 1 by distance; use: 0 nearest, 1 interpolate.</summary>
        public int profileSelection;
        public int profileUsage;

        public int FolderID => folderID;
        public string orgFileExt => System.IO.Path.GetExtension(orgFilename ?? "");
        public string fn => orgFilename;

        public bool IsFlagSet(DataFlags flag) => (flagsData & (int)flag) != 0;
        public bool hasPipetracker() => IsFlagSet(DataFlags.hasPipetracker);
        public bool hasMultibeamData() => IsFlagSet(DataFlags.hasPoly);
        public bool hasLaserData() => IsFlagSet(DataFlags.hasLaser);

        /// <summary>The blocks linked to this one, all or those of one type.</summary>
        public List<NaviEditBlock> getChildBlocks(NEDBAccess.blockTypes? type)
        {
            var list = new List<NaviEditBlock>();
            foreach (int id in NEDBAccess.getLinkedBlockIdsForBlock(db, ID))
                list.AddRange(db.Blocks("ID = @id", id).Where(b => type == null || b.blockType == type));
            return list;
        }

        private List<NaviEditBlock> svps => getChildBlocks(NEDBAccess.blockTypes.SOUND_VEL);
        public int svpCount => svps.Count;
        public string svpName => string.Join(", ", svps.Select(b => b.name));
        /// <summary>A profile block keeps its position in the tide reference fields.</summary>
        public double svpEasting => svps.Select(b => b.tideXReference).FirstOrDefault();
        public double svpNorthing => svps.Select(b => b.tideYReference).FirstOrDefault();
        public DateTime svpStartTime => svps.Select(b => b.StartTime).FirstOrDefault();

        /// <summary>The name of the runline block in the given folder; null when there is none.</summary>
        public string getRunlineName(int folder) => db.Blocks("FolderID = @id", folder).Where(b => b.blockType == NEDBAccess.blockTypes.NEDB_RUNLINE).Select(b => b.name).FirstOrDefault();

        /// <summary>The original file the block was made from (Block.FileData).</summary>
        public byte[] getFileData()
        {
            using (SqlCommand cmd = db.Command("SELECT FileData FROM Block WHERE ID = @id", ID))
            {
                object o = cmd.ExecuteScalar();
                return o as byte[] ?? new byte[0];
            }
        }

        /// <summary>Adds text to the block's report.</summary>
        public void AppendReportText(string text, string application, string user)
        {
            using (SqlCommand cmd = db.Command("INSERT INTO Report (BlockID, Text) VALUES (@id, @text)", ID))
            {
                cmd.Parameters.AddWithValue("@text", text);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The block's coordinate system; null when the block has none.</summary>
        public SimpleGeodesy getGeodesy()
        {
            string wkt = getWkt();
            return string.IsNullOrEmpty(wkt) ? null : SimpleGeodesy.Load(wkt);
        }

        /// <summary>The block's projection as text; null when the block has none.</summary>
        public string getProjection() => getGeodesy()?.ProjectionName;

        /// <summary>The block's ellipsoid/datum as text; null when the block has none.</summary>
        public string getEllipsoid() => getGeodesy()?.DatumName;

        private string getWkt()
        {
            using (SqlCommand cmd = db.Command("SELECT Wkt FROM Geodesy WHERE BlockID = @id", ID))
                return cmd.ExecuteScalar() as string;
        }

        /// <summary>The sensor of a type and number; null when the block has none.</summary>
        public sensorInfo getSensorInfo(Sensors sensor, int seq = -1)
        {
            if (seq < 0)
                seq = getPrimarySeq(sensor);
            using (SqlCommand cmd = db.Command("SELECT Name, TimeOffset, CO, OffsetX, OffsetY, OffsetZ, RotX, RotY, RotZ, IsPrimary FROM SensorInfo WHERE BlockID = @id AND Sensor = @sensor AND Seq = @seq", ID))
            {
                cmd.Parameters.AddWithValue("@sensor", (int)sensor);
                cmd.Parameters.AddWithValue("@seq", seq);
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    if (!rd.Read())
                        return null;
                    return new sensorInfo
                    {
                        Name = rd.IsDBNull(0) ? "" : rd.GetString(0),
                        timeOffset_s = Convert.ToDouble(rd[1]),
                        c_o = Convert.ToDouble(rd[2]),
                        Position = new EVector3D(Convert.ToDouble(rd[3]), Convert.ToDouble(rd[4]), Convert.ToDouble(rd[5])),
                        Angle = new EVector3D(Convert.ToDouble(rd[6]), Convert.ToDouble(rd[7]), Convert.ToDouble(rd[8])),
                        primary = Convert.ToBoolean(rd[9]),
                    };
                }
            }
        }

        /// <summary>The number of the primary sensor of a type (the lowest numbered when none is marked primary).</summary>
        public int getPrimarySeq(Sensors sensor)
        {
            using (SqlCommand cmd = db.Command("SELECT Seq FROM SensorInfo WHERE BlockID = @id AND Sensor = @sensor ORDER BY IsPrimary DESC, Seq", ID))
            {
                cmd.Parameters.AddWithValue("@sensor", (int)sensor);
                object o = cmd.ExecuteScalar();
                return o == null ? 0 : Convert.ToInt32(o);
            }
        }

        /// <summary>The samples of the primary sensor of a type, in time order, deleted ones included.</summary>
        public List<NEDBAccess.timeVector> getSensorData(Sensors sensor)
        {
            var list = new List<NEDBAccess.timeVector>();
            using (SqlCommand cmd = db.Command("SELECT Time, V0, V1, V2, Deleted FROM SensorData WHERE BlockID = @id AND Sensor = @sensor AND Seq = @seq ORDER BY Time", ID))
            {
                cmd.Parameters.AddWithValue("@sensor", (int)sensor);
                cmd.Parameters.AddWithValue("@seq", getPrimarySeq(sensor));
                using (SqlDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        var v = new List<double>();
                        for (int i = 1; i <= 3; i++)
                            if (!rd.IsDBNull(i))
                                v.Add(Convert.ToDouble(rd[i]));
                        list.Add(new NEDBAccess.timeVector(StartTime.AddSeconds(Convert.ToDouble(rd[0])), v.ToArray()) { deleted = Convert.ToBoolean(rd[4]) });
                    }
            }
            return list;
        }

        /// <summary>Writes the samples of the primary sensor of a type back: values and deleted flags.</summary>
        public void updateSensorData(List<NEDBAccess.timeVector> values, Sensors sensor)
        {
            int seq = getPrimarySeq(sensor);
            using (SqlTransaction tr = db.GetConnection().BeginTransaction())
            {
                using (SqlCommand cmd = db.Command("DELETE FROM SensorData WHERE BlockID = @id AND Sensor = @sensor AND Seq = @seq", ID))
                {
                    cmd.Transaction = tr;
                    cmd.Parameters.AddWithValue("@sensor", (int)sensor);
                    cmd.Parameters.AddWithValue("@seq", seq);
                    cmd.ExecuteNonQuery();
                }
                foreach (NEDBAccess.timeVector tv in values)
                    using (SqlCommand cmd = db.Command("INSERT INTO SensorData (BlockID, Sensor, Seq, Time, V0, V1, V2, Deleted) VALUES (@id, @sensor, @seq, @time, @v0, @v1, @v2, @deleted)", ID))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@sensor", (int)sensor);
                        cmd.Parameters.AddWithValue("@seq", seq);
                        cmd.Parameters.AddWithValue("@time", (tv.time - StartTime).TotalSeconds);
                        for (int i = 0; i < 3; i++)
                            cmd.Parameters.AddWithValue("@v" + i, i < tv.Count ? (object)tv.v[i] : DBNull.Value);
                        cmd.Parameters.AddWithValue("@deleted", tv.deleted);
                        cmd.ExecuteNonQuery();
                    }
                tr.Commit();
            }
        }

        /// <summary>The position track: easting, northing and KP per sample.</summary>
        public List<NEDBAccess.timeVector> getPositionTrack() => getSensorData(Sensors.Primary_Navigation).Where(t => !t.deleted).ToList();

        /// <summary>The name of a value column of a sensor's samples.</summary>
        public static string GetColName(Sensors sensor, int col)
        {
            string[] names;
            switch (sensor)
            {
                case Sensors.Primary_Navigation:
                case Sensors.Preferred_Navigation:
                case Sensors.Vehicle:
                    names = new[] { "Easting", "Northing", "KP" };
                    break;
                case Sensors.Gyro:
                    names = new[] { "Heading" };
                    break;
                case Sensors.MotionBase:
                case Sensors.Imu:
                    names = new[] { "Roll", "Pitch", "Heave" };
                    break;
                case Sensors.Depth:
                case Sensors.Echo:
                    names = new[] { "Depth" };
                    break;
                case Sensors.Tide:
                    names = new[] { "Tide" };
                    break;
                default:
                    names = new string[0];
                    break;
            }
            return col < names.Length ? names[col] : "Value " + col;
        }

        /// <summary>The label of a sensor graph's value axis: the first column's name and its unit.</summary>
        public string GetYAxisLabel(Sensors sensor, int col, int seq, string unit)
        {
            if (unit == null)
                unit = sensor == Sensors.Gyro || ((sensor == Sensors.MotionBase || sensor == Sensors.Imu) && col < 2) ? "deg" : "m";
            return GetColName(sensor, col) + " [" + unit + "]";
        }

        /// <summary>Marks beams deleted or accepted (Beam.Deleted, keyed by scan time/head and beam number).</summary>
        public void modifyDeleted(IEnumerable<NEDBAccess.NEDBModifyPoint> points)
        {
            using (SqlTransaction tr = db.GetConnection().BeginTransaction())
            {
                foreach (NEDBAccess.NEDBModifyPoint p in points)
                    using (SqlCommand cmd = db.Command("UPDATE Beam SET Deleted = @deleted WHERE BlockID = @id AND TimeHead = @th AND BeamNo = @beam", ID))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@deleted", p.deleted);
                        cmd.Parameters.AddWithValue("@th", (long)p.timeHeadMask);
                        cmd.Parameters.AddWithValue("@beam", p.beamNumber);
                        cmd.ExecuteNonQuery();
                    }
                tr.Commit();
            }
        }

        /// <summary>The block's vessel: sensors, mountings and interpolated motion.</summary>
        public vesselInfo VesselInfo => _vesselInfo ?? (_vesselInfo = new vesselInfo(this));
        private vesselInfo _vesselInfo;

        /// <summary>The georeferenced soundings of the block (m), not filtered ones; sqlTime is the time spent reading the database.</summary>
        public List<EVector3D> loadBeams(out double sqlTime, NEDBAccess.rotationMatrixTypes rotationType)
        {
            DateTime start = DateTime.Now;
            var bc = new BeamCollection(this) { rotationType = rotationType };
            sqlTime = (DateTime.Now - start).TotalSeconds;
            var points = new List<EVector3D>();
            foreach (BeamCollection.DBScan scan in bc.scanData)
            {
                scan.recalc(bc);
                for (int i = 0; i < scan.beams.Length; i++)
                    if (!scan.beams[i].filtered && !double.IsNaN(scan.result[i].x))
                        points.Add(scan.result[i]);
            }
            return points;
        }
    }
}
