/*
 * Exports database points as fixed binary records, one per accepted point. Callers create the
 * writer with createBinaryWriter, call start_dtm before each database, pass points to
 * handleRawPoint, then call end_dtm and finally Close. For ".dbpoints2" files each record also
 * carries a source id offset by the database index. end_dtm then appends those ids with their file
 * names to a text file beside the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Utils;

namespace NaviModel
{
    public class dbpointsWriter : DBPointHandler
    {
        public int numBad;
        public int numPoints;
        public BinaryWriter bw;
        bool includeDeleted;
        int version = 0;
        string fn;
        int db_index_offset;
        List<int> fileids = new List<int>();


        private dbpointsWriter() { }

        public static dbpointsWriter createBinaryWriter(string fn, bool includeDeleted, bool silent)
        {
            Stream st = EFile.writeFileStream(fn, silent);
            if (st == null) return null;
            var bwriter = new dbpointsWriter();
            bwriter.bw = new BinaryWriter(st);
            bwriter.includeDeleted = includeDeleted;
            bwriter.fn = fn;

            bwriter.version = 0;
            // Version 2 is chosen when the name ends in ".dbpoints2", ignoring case; any other
            // name writes version 0 records.
            if (fn.ToLower().EndsWith(".dbpoints2")) bwriter.version = 2;
            return bwriter;
        }

        public bool handleRawPoint(DatabaseRecord p)
        {
            // Points with ne_filtered set are skipped, and so are deleted points unless
            // includeDeleted is set; rejected points are still written, counted in numBad and
            // flagged with 1.
            if (p.ne_filtered) return true;
            int PointIsRejected = 0;
            if (!includeDeleted && p.deleted) return true;
            if (p.IsRejected) { numBad++; PointIsRejected = 1; }
            numPoints++;

            bw.Write(p.blobID);
            bw.Write(p.blobIndex);
            bw.Write(p.E_cm_asInteger);
            bw.Write(p.N_cm_asInteger);
            bw.Write(p.Depth_cm_asInteger);
            bw.Write(PointIsRejected);

            if (version == 2)
            {
                registerFile(p.sourceID);
                // Ids are offset per database, so database index 2 and source 7 give 20007.
                bw.Write(db_index_offset + p.sourceID);
            }

            return true;
        }

        void registerFile(int fileid)
        {
            // fileids stays sorted so that each source id is recorded only once.
            if (fileids.BinarySearch(fileid) >= 0) return;
            fileids.Add(fileid);
            fileids.Sort();
        }

        public void Close(NaviModelBaseDB db)
        {
            end_dtm(db);
            bw.Close();
        }

        public long end_dtm(NaviModelBaseDB db)
        {
            if (version == 2)
            {
                // Save filenames for unique fileids
                StreamWriter sw = new StreamWriter(fn + ".names.txt", true);
                foreach (var fileID in fileids)
                {
                    string fn = db.getFileName(fileID);
                    sw.WriteLine((db_index_offset + fileID) + "=" + fn);
                }
                sw.Close();
            }

            return bw.BaseStream.Position;
        }

        /// <summary>
        /// Clears the per-database id list and returns the stream length before this database's
        /// records are written.
        /// </summary>
        internal long start_dtm(int dbindex)
        {
            db_index_offset = dbindex * 10000;
            fileids.Clear();
            return bw.BaseStream.Length;
        }

        public void Close()
        {
            bw.Close();
        }
    }
}
