/*
 * Stores a list of positions as a new primary-navigation sensor sequence of an existing block. It
 * takes the next free sequence number and optionally clears the primary flag of the existing
 * sequences. It then inserts one SensorInfo row and one SensorData row per record, all inside a
 * single transaction on the shared connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SelroNor
{
    public partial class NEDBAccess
    {
        /// <summary>One position of a track: easting, northing and depth in metres, time in ms since 1970-01-01 UTC.</summary>
        public class TrackRec
        {
            public double e_m;
            public double n_m;
            public double d_m;
            public double unixtime_ms;
        }

        /// <summary>
        /// Writes a track into a block of the current NaviEdit database as a new navigation
        /// sequence named name (in the program's own sensor tables, see NaviEditBlock: a SensorInfo
        /// row and its SensorData samples, V0..V2 easting, northing, depth); with setActive the new
        /// sequence becomes the block's primary navigation.
        /// </summary>
        public static void writeTrack(int blockId, string name, bool setActive, List<TrackRec> recs)
        {
            NEDBAccess db = OpenNEDBAccess();
            // Both failures throw before any write, so the database is untouched.
            if (db == null)
                throw new NEDBAccessException("The NaviEdit database can not be opened.");
            List<NaviEditBlock> blocks = db.Blocks("ID = @id", blockId);
            if (blocks.Count == 0)
                throw new NEDBAccessException("No block " + blockId + " in the NaviEdit database.");
            // Sample times are stored relative to this start time.
            DateTime blockStart = blocks[0].StartTime;
            int sensor = (int)NaviEditBlock.Sensors.Primary_Navigation;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // If any statement throws, the transaction is disposed without Commit and every row
            // written so far is rolled back. Each command must have Transaction set because
            // SqlClient refuses commands on a connection with a pending local transaction
            // otherwise.
            using (SqlTransaction tr = db.GetConnection().BeginTransaction())
            {
                int seq;
                // With no sequences the result is 0; with sequences 0 and 1 it is 2.
                using (SqlCommand cmd = db.Command("SELECT ISNULL(MAX(Seq), -1) + 1 FROM SensorInfo WHERE BlockID = @id AND Sensor = @sensor", blockId))
                {
                    cmd.Transaction = tr;
                    cmd.Parameters.AddWithValue("@sensor", sensor);
                    seq = Convert.ToInt32(cmd.ExecuteScalar());
                }
                // Clearing every existing flag first leaves the new sequence as the only primary
                // one.
                if (setActive)
                    using (SqlCommand cmd = db.Command("UPDATE SensorInfo SET IsPrimary = 0 WHERE BlockID = @id AND Sensor = @sensor", blockId))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@sensor", sensor);
                        cmd.ExecuteNonQuery();
                    }
                // The new sequence gets zero time offset, lever arms and rotations.
                using (SqlCommand cmd = db.Command("INSERT INTO SensorInfo (BlockID, Sensor, Seq, Name, TimeOffset, CO, OffsetX, OffsetY, OffsetZ, RotX, RotY, RotZ, IsPrimary) VALUES (@id, @sensor, @seq, @name, 0, 0, 0, 0, 0, 0, 0, 0, @primary)", blockId))
                {
                    cmd.Transaction = tr;
                    cmd.Parameters.AddWithValue("@sensor", sensor);
                    cmd.Parameters.AddWithValue("@seq", seq);
                    cmd.Parameters.AddWithValue("@name", name ?? "");
                    cmd.Parameters.AddWithValue("@primary", setActive);
                    cmd.ExecuteNonQuery();
                }
                // An empty list still creates the sequence, with no samples.
                foreach (TrackRec rec in recs)
                    using (SqlCommand cmd = db.Command("INSERT INTO SensorData (BlockID, Sensor, Seq, Time, V0, V1, V2, Deleted) VALUES (@id, @sensor, @seq, @time, @v0, @v1, @v2, 0)", blockId))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@sensor", sensor);
                        cmd.Parameters.AddWithValue("@seq", seq);
                        // For example, a record 1500 ms after the block start is stored as 1.5. A
                        // record before the start gets a negative time.
                        cmd.Parameters.AddWithValue("@time", (epoch.AddMilliseconds(rec.unixtime_ms) - blockStart).TotalSeconds);
                        cmd.Parameters.AddWithValue("@v0", rec.e_m);
                        cmd.Parameters.AddWithValue("@v1", rec.n_m);
                        cmd.Parameters.AddWithValue("@v2", rec.d_m);
                        cmd.ExecuteNonQuery();
                    }
                tr.Commit();
            }
        }
    }
}
