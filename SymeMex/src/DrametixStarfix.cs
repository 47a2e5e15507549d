/*
 * Reads survey record files through the PosReader reader classes and turns each record into points
 * for caller-supplied lists. Each point has the record's DateTime ticks as X and one field as Y.
 * Position, depth and pipe-tracker offsets are multiplied by 100 first. Pitch, roll, heading and
 * tide are stored unscaled. A second group of methods opens a file and inspects its first record,
 * returning false with a message when there is none or its key field is unusable. The class holds
 * no state, and every method creates and disposes its own reader, except readerMultibeam.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drametix.Alvetro.PosReader;
using Alvetro.Common.MGeometry;

namespace SymeMex
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of files and calls in any order.
    /// </summary>
    public class DrametixStarfix
    {
        public DrametixStarfix() { }

        /// <summary>
        /// Unlike the other methods, this returns the reader still open, so disposing it is up to
        /// the caller.
        /// </summary>
        public IStarfixPosFile<StarfixMultibeam> readerMultibeam(string path)
        {
            return StarfixMultibeamReader.Create(path);
        }
         
        /// <summary>
        /// The lists are only appended to, never cleared, so calling twice with the same lists
        /// concatenates both files' records. The lists must already exist, because Add is called on
        /// them directly.
        /// </summary>
        public void ProcessPositionReader(string path, ref List<EVector2D> EastingTimeList, ref List<EVector2D> NorthingTimeList)
        {
            using (var rdr = StarfixPositionReader.Create(path))
            {
                foreach (StarfixPosition obs in rdr.Read())
                {
                    // Ticks near the present day are about 6.4e17, beyond the 2^53 range where
                    // double holds integers exactly, so X is rounded to a multiple of 128 ticks
                    // (12.8 microseconds). Y example: Easting 512345.67 becomes 51234567.
                    EastingTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Easting * 100d)));
                    NorthingTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Northing * 100d)));
                }
            }
        }

        /// <summary>
        /// Adds one point per record, with Y equal to SubSeaDepth times 100; for example, 42.5
        /// becomes 4250.
        /// </summary>
        public void ProcessSubSeaDepthReader(string path, ref List<EVector2D> DepthTimeList)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixSubSeaDepthReader.Create(path))
            {
                foreach (StarfixSubSeaDepth obs in rdr.Read())
                {
                    DepthTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.SubSeaDepth * 100d)));
                }
            }
        }

        /// <summary>
        /// Both lists get one point per record at the same timestamp, so they stay index-aligned.
        /// The long ticks convert implicitly to double here.
        /// </summary>
        public void ProcessPitchRollReader(string path, ref List<EVector2D> pitchTimeList, ref List<EVector2D> rollTimeList)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixPitchRollReader.Create(path))
            {
                foreach (StarfixPitchRoll obs in rdr.Read())
                {
                    pitchTimeList.Add(new Alvetro.Common.MGeometry.EVector2D(obs.Time.Ticks, obs.Pitch));
                    rollTimeList.Add(new Alvetro.Common.MGeometry.EVector2D(obs.Time.Ticks, obs.Roll));
                }
            }
        }

        /// <summary>
        /// Heading is stored as read, with no scaling.
        /// </summary>
        public void ProcessHeadingReader(string path, ref List<EVector2D> HeadingTimeList)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixHeadingReader.Create(path))
            {
                foreach (StarfixHeading obs in rdr.Read())
                {
                    HeadingTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, obs.Heading));
                }
            }
        }

        /// <summary>
        /// Takes only the Tide field of each multibeam record; the soundings are ignored.
        /// </summary>
        public void ProcessMultibeamReader(string path, ref List<EVector2D> tideTimeList)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixMultibeamReader.Create(path))
            {
                foreach (StarfixMultibeam obs in rdr.Read())
                {
                    tideTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, obs.Tide));
                }
            }
        }

        /// <summary>
        /// Tide is stored as read, with no scaling, unlike the position values.
        /// </summary>
        public void ProcessTideReader(string path, ref List<EVector2D> tideTimeList)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixTideReader.Create(path))
            {
                foreach (StarfixTide obs in rdr.Read())
                {
                    tideTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, obs.Tide));
                }
            }
        }

        /// <summary>
        /// Fills seven lists in step: each kept record adds exactly one point to every list, at the
        /// same tick value, so index i means the same record in all of them.
        /// </summary>
        public void ProcessPipeTrackerReader(string path, ref List<EVector2D> EastingTimeList, ref List<EVector2D> NorthingTimeList, ref List<EVector2D> dxTimeList, ref List<EVector2D> dyTimeList, ref List<EVector2D> dzTimeList, ref List<EVector2D> WaterDepthTimeList, ref List<EVector2D> QualityTimeList, bool includeNANs = false)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixPipeTrackerReader.Create(path))
            {
                foreach (StarfixPipeTracker obs in rdr.Read())
                {

                    // Records whose Easting or Northing is exactly 0 or NaN are dropped whatever
                    // includeNANs says. For example, Easting 0 with Northing 6123456 adds nothing.
                    if (obs.Easting != 0d && obs.Northing != 0d 
                        && double.IsNaN(obs.Easting) == false && double.IsNaN(obs.Northing) == false)
                    {
                        double wd;
                        // A water depth of 0 or NaN skips the whole record by default. With
                        // includeNANs set, the record is kept and its depth is written as 0.
                        if (obs.WaterDepth == 0d || double.IsNaN(obs.WaterDepth))
                        {
                            if (!includeNANs)
                                continue;
                            wd = 0;
                        }
                        else
                            wd = obs.WaterDepth;

                        // Easting, Northing, Dx, Dy, Dz and water depth are all multiplied by 100.
                        EastingTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Easting * 100d)));
                        NorthingTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Northing * 100d)));

                        dxTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Dx * 100d)));
                        dyTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Dy * 100d)));
                        dzTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(obs.Dz * 100d)));
                        WaterDepthTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)(wd * 100d)));
                        // Quality is 16 for records not marked Rejected and 0 for rejected ones;
                        // rejected records are still kept in all other lists.
                        if (!obs.Rejected)
                        {
                            QualityTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)16));
                        }
                        else
                        {
                            QualityTimeList.Add(new Alvetro.Common.MGeometry.EVector2D((double)obs.Time.Ticks, (double)0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the file has at least one record and that first record has
        /// neither Easting nor Northing as NaN. An empty file gives false with an empty message,
        /// unlike most of the other checks.
        /// </summary>
        public bool ProcessPositionPosFile(string path, ref string errorMsg)
        {
            using (var rdr = StarfixPositionReader.Create(path))
            {
                // ElementAtOrDefault yields null when Read produces no records, which is how an
                // empty file is detected.
                var sfxPosition = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixPosition>(0);

                if (sfxPosition == null)
                {
                    errorMsg = "";
                    return false;
                }

                // A NaN in the first record is taken as a sign that the file has not been
                // processed, and that message is set.
                if (double.IsNaN(rdr.Read().ElementAt<StarfixPosition>(0).Easting))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixPosition>(0).Northing))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Here an empty file and a NaN depth both produce the same processing message.
        /// </summary>
        public bool ProcessSubSeaDepthPosFile(string path, ref string errorMsg)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixSubSeaDepthReader.Create(path))
            {
                var sfxSubSeaDepth = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixSubSeaDepth>(0);

                if (sfxSubSeaDepth == null)
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixSubSeaDepth>(0).SubSeaDepth))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Like the position check, an empty file returns false with an empty message, while NaN
        /// pitch or roll in the first record sets the processing message.
        /// </summary>
        public bool ProcessPitchRollPosFile(string path, ref string errorMsg)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixPitchRollReader.Create(path))
            {
                var sfxPosition = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixPitchRoll>(0);

                if (sfxPosition == null)
                {
                    errorMsg = "";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixPitchRoll>(0).Pitch))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixPitchRoll>(0).Roll))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Checks only that the first record exists and has a Heading that is not NaN.
        /// </summary>
        public bool ProcessHeadingPosFile(string path, ref string errorMsg)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixHeadingReader.Create(path))
            {
                var sfxHeading = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixHeading>(0);

                if (sfxHeading == null)
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixHeading>(0).Heading))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The only check wrapped in try. Any exception from creating or reading the file becomes
        /// false, with the exception text added to the processing message.
        /// </summary>
        public bool ProcessMultibeamPosFile(string path, ref string errorMsg)
        {
            try
            {
                using (var rdr = StarfixMultibeamReader.Create(path))
                {
                    var sfxMultibeam = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixMultibeam>(0);

                    if (sfxMultibeam == null)
                    {
                        errorMsg = "The data must first be processed in Sfx.Proc";
                        return false;
                    }

                    // A first record that exists but has an empty Xyz collection counts as
                    // unprocessed.
                    if (rdr.Read().ElementAt<StarfixMultibeam>(0).Xyz.Count == 0)
                    {
                        errorMsg = "The data must first be processed in Sfx.Proc";
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                errorMsg = "The data must first be processed in Sfx.Proc " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks only that the first record exists and has a Tide that is not NaN.
        /// </summary>
        public bool ProcessTidePosFile(string path, ref string errorMsg)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixTideReader.Create(path))
            {
                var sfxTide = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixTide>(0);

                if (sfxTide == null)
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixTide>(0).Tide))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Only the first record's Easting is checked; Northing and water depth are not examined
        /// here.
        /// </summary>
        public bool ProcessPipeTrackerPosFile(string path, ref string errorMsg)
        {
            using (var rdr = Drametix.Alvetro.PosReader.StarfixPipeTrackerReader.Create(path))
            {
                var position = rdr.Read().ElementAtOrDefault<Drametix.Alvetro.PosReader.StarfixPipeTracker>(0);

                if (position == null)
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                if (double.IsNaN(rdr.Read().ElementAt<StarfixPipeTracker>(0).Easting))
                {
                    errorMsg = "The data must first be processed in Sfx.Proc";
                    return false;
                }

                return true;
            }
        }

    }
}
