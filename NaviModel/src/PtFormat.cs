/*
 * Reads and writes the binary .pt file for a pipetracker record container. A file holds an int
 * header, an int record count, and then for each record the KP, quality, point, source, time and
 * meta block. loadPt reads these back in exactly that order, so saveAsPt, loadPt and the extension
 * methods must change together. Each meta block starts with an int type code that ReadMetaRecord
 * maps to a concrete class before that class deserializes itself.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using static Alvetro.GeneralObject.GPipe;

namespace NaviModel
{
    public class PtFormat
    {
        public static void saveAsPt(PipContainer pc, string fn)
        {
            var s = EFile.writeFileStream(fn, true);
            // If no stream can be opened, nothing is written and no error is reported.
            if (s == null) { return; }
            var bw = new BinaryWriter(s);
            int N = pc.Count;
            bw.Write(43784364);
            bw.Write(N);
            for (int i = 0; i < N; ++i)
            {
                bw.Write(pc.m_vKp[i]);
                bw.Write(pc.m_vQuality[i]);
                bw.Write(pc.m_vPoints[i]);
                bw.Write(pc.m_vSource[i]);
                bw.Write(pc.m_vTime[i]);
                bw.Write(pc.m_vMeta[i]);
            }
            bw.Close();
        }

        public static PipContainer loadPt(string fn)
        {
            // An empty filename, or any failure while reading, yields an empty container. Failures
            // are also logged with the file name.
            if (!string.IsNullOrEmpty(fn))
            {
                try
                {
                    var br = EFile.readFile(fn, true);
                    var hdr = br.ReadInt32();
                    var N = br.ReadInt32();
                    PipContainer pc = new PipContainer();
                    for (int i = 0; i < N; ++i)
                    {
                        var kp = br.ReadDouble();
                        var qual = br.ReadDouble();
                        var p = br.ReadEVector3D();
                        var s = br.ReadSource();
                        var t = br.ReadDateTime();
                        var m = br.ReadMetaRecord();
                        pc.AddRecord(p, qual, kp, t, s, m);
                    }
                    br.Close();
                    return pc;
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogError("549123 Error reading " + fn + ". " + e.Message);
                }
            }
            return new PipContainer();
        }
    }

    public static class PtFormatExtensions
    {
        public static void Write(this BinaryWriter bw, PtSource s)
        {
            bw.Write(s.name);
            bw.Write(s.path);
        }

        public static PtSource ReadSource(this BinaryReader br)
        {
            var path = br.ReadString();
            return new PtSource(br.ReadString(), path);
        }

        /// <summary>
        /// Written as the Int64 from ToFileTimeUtc, a Windows file time rather than DateTime ticks.
        /// </summary>
        public static void Write(this BinaryWriter bw, DateTime s)
        {
            var l = s.ToFileTimeUtc();
            bw.Write(l);
        }

        /// <summary>
        /// Adds a fixed offset to the stored Int64 to form DateTime ticks and marks the result
        /// Unspecified, so the original Kind is not carried through the file.
        /// </summary>
        public static DateTime ReadDateTime(this BinaryReader br)
        {
            return new DateTime(br.ReadInt64() + 504911232000000000L, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// The serialize ID goes first so ReadMetaRecord can choose the class before deserializing.
        /// </summary>
        public static void Write(this BinaryWriter bw, MetaRecord s)
        {
            var type = s.getSerializeID();
            bw.Write(type);
            var serializer = BinarySerializer.write(bw);
            s.serialize(serializer);
        }

        /// <summary>
        /// Unknown codes throw, which loadPt catches, logs and turns into an empty container for
        /// the whole file.
        /// </summary>
        public static MetaRecord ReadMetaRecord(this BinaryReader br)
        {
            var code = br.ReadInt32();
            MetaRecord target = null; ;
            if (code == 199768932)
            {
                target = new MetaRecord();
            }
            if (code == 879456231)
            {
                target = new MetaDataTSS340();
            }
            if (code == 657910350)
            {
                target = new MetaDataTSS350();
            }
            if (code == 759704214)
            {
                target = new MetaDataOrion();
            }
            if (code == 568956446)
            {
                target = new MetaDataInnovatum();
            }
            if (target == null)
            {
                throw new System.Exception("Unknow meta data package " + code);
            }
            // The same serialize method handles both directions; here it is given a reading
            // serializer.
            var serializer = BinarySerializer.read(br);
            target.serialize(serializer);
            return target;
        }
    }
}
