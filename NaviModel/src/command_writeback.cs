/*
 * Writes the blocks held in a model database back to their external sources. execute reads the db
 * path from the XML Input element, opens the database and passes its block list to Writeback with
 * console progress. A null or empty block list is an error rather than a silent no-op.
 */
using System;
using System.IO;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System.Xml.Linq;
using System.Collections.Generic;

namespace NaviModel
{
    class command_writeback
    {
        /// <summary>
        /// The value is read with the case-insensitive path lookup, and a missing file throws
        /// before the database is opened.
        /// </summary>
        public static parameters getParameters(string xml_file)
        {
            parameters p = new parameters();
            var doc = System.Xml.Linq.XDocument.Load(xml_file);
            var cf = doc.Root.Element("Input");
            p.dbfile = cf.getAttributeString("path");
            if (!File.Exists(p.dbfile))
                throw new Exception("File does not exist: " + p.dbfile);
            return p;
        }

        public class parameters
        {
            public string dbfile;
        }

        public static void execute(string xml_file)
        {
            ConsoleProgress pr = new ConsoleProgress();
            var db = DbFactory.opendb(getParameters(xml_file).dbfile);
            List<blockInfo> blocks = Writeback.getBlockInfoList(db);
            if (blocks == null || blocks.Count == 0)
                throw new Exception("No blocks in db to write back.");
            Writeback.wsaveBlocksToExternal(blocks, db, pr.onProgress);

        }
    }
}
