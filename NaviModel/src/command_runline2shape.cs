/*
 * Exports every runline stored in a folder of a NaviEdit database to one PolyLineZ shapefile.
 * Parameters come from the command XML, and findRunlines walks the folder tree to collect runline
 * block ids as external paths. saveBlock turns each block into shapes via a temporary runline
 * file, and execute saves all collected shapes at the end with the given geodesy.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NaviModel
{
    class command_runline2shape
    {
        #region Collect
        private static List<string> findRunlines(string server, string database, string dbfolder)
        {
            NEDBAccess.loadTree rootFolder = NEDBAccess.loadEverything(NEDBAccess.rootFolder(server, database).db);

            // Example: "\Survey\Day1\" becomes "Survey/Day1" and the path list [Survey, Day1]; an
            // empty folder string selects the database root.
            dbfolder = dbfolder.Trim('\\');
            dbfolder = dbfolder.Trim('/');
            dbfolder = dbfolder.Replace('\\', '/');
            List<string> path = new List<string>(dbfolder.Split('/'));
            NEDBAccess.loadTree lt = dbfolder.Length == 0 ? rootFolder : findFolder(rootFolder, path);
            if (lt == null)
            {
                throw new Exception("Folder " + dbfolder + " not found in database " + database);
            }
            List<int> allRunlines = new List<int>();
            collectRunlineExternalPathsUnderFolder(lt, allRunlines);
            return allRunlines.Select(x => NaviEditExternalPath.formatExternalPath(server, database, x)).ToList();
        }

        /// <summary>
        /// Depth-first: a folder's own runline blocks are added before those of its subfolders.
        /// </summary>
        private static void collectRunlineExternalPathsUnderFolder(NEDBAccess.loadTree t, List<int> runlines)
        {
            foreach (var x in t.blocks)
            {
                if (x.blockType == NEDBAccess.blockTypes.NEDB_RUNLINE)
                {
                    runlines.Add(x.ID);
                }
            }

            foreach (var x in t.subFolders)
            {
                collectRunlineExternalPathsUnderFolder(x, runlines);
            }
        }

        /// <summary>
        /// Matches names exactly and takes the first subfolder with a matching name. path is
        /// consumed as the search descends, and null is returned as soon as a segment has no match.
        /// </summary>
        private static NEDBAccess.loadTree findFolder(NEDBAccess.loadTree loadTree, List<string> path)
        {
            foreach (var x in loadTree.subFolders)
            {
                if (path[0] == x.name)
                {
                    if (path.Count == 1)
                    {
                        return x;
                    }

                    path.RemoveAt(0);
                    return findFolder(x, path);
                }
            }
            return null;
        }
        #endregion
        
        #region Main

        public static void execute(string xml_file)
        {
            runline2shape_parameters p = getParameters_runline2shape(xml_file);
            verifyInput(p);
            CommandUtil.ensurePathReady(p.shapefn, p.overwrite);

            List<string> externalpaths = findRunlines(p.server, p.database, p.dbfolder);
            ShapeFile sf = new ShapeFile();
            foreach (var x in externalpaths)
            {
                saveBlock(x, sf);
            }
            sf.save(p.shapefn, p.geodesy);
        }

        private static void saveBlock(string externalPath, ShapeFile sf)
        {
            //open block
            NaviEditBlock block = NEDBAccess.openBlock(externalPath, false);
            if (block == null)
            {
                throw new Exception("Couldn't open block " + externalPath);
            }
            if (block.blockType != NEDBAccess.blockTypes.NEDB_RUNLINE)
            {
                throw new Exception("Block " + externalPath + " is not of type runline");
            }

            //save into temporary .rlx or .rln file
            string tempfn = "nmcli.runline." + block.orgFilename + "." + System.Guid.NewGuid().ToString() + block.orgFileExt;
            string fnfff = Path.Combine(EUtil.getTempFolder(), tempfn);
            saveAsRunlineFile(block, fnfff);

            //load runline file
            Container rlc = CommandUtil.loadRunlineFromFile(fnfff);
            // The temporary file is removed once the container is loaded.
            File.Delete(fnfff);

            NaviEditExternalPath extPath = new NaviEditExternalPath(externalPath);
            // Each runline in the block becomes its own shape, so one block can add several items.
            foreach (GRunline r in rlc.Objects)
            {
                var parampointsForCreatingLine = new List<ParamPoint3D>();
                r.Partition(parampointsForCreatingLine, 0.05); //if less than 5cm it wont capture spiral turns.
                ShapeFile.PolylineType t = new ShapeFile.PolylineType(13); // shape type PolyLineZ
                t.parts.Add(parampointsForCreatingLine.Select(x => new EVector3D(x.x, x.y, x.z)).ToList());
                // KP values go into the measure array, one per point, aligned with the part's
                // vertices.
                t.vm.AddRange(parampointsForCreatingLine.Select(x => x.KP).ToList());
                sf.m_vItems.Add(t);
                // Attributes address the item just added, at index Count - 1; the block id is
                // stored as a number.
                sf.setAttribute(sf.m_vItems.Count - 1, "Server", extPath.server);
                sf.setAttribute(sf.m_vItems.Count - 1, "Database", extPath.database);
                sf.setAttribute(sf.m_vItems.Count - 1, "Blockid", (double)extPath.block);
                sf.setAttribute(sf.m_vItems.Count - 1, "Name", block.orgFilename + block.orgFileExt);
            }
        }

        private static void saveAsRunlineFile(NaviEditBlock block, string fnfff)
        {
            EFile.WriteAllBytes(fnfff, block.getFileData());
        }

        private static runline2shape_parameters getParameters_runline2shape(string xml_file)
        {
            XDocument xml = XDocument.Load(xml_file);
            return new runline2shape_parameters
            {
                shapefn = XElementExtensions.getAttributeString(xml.Root, "Shape/ShapeFile"),
                overwrite = XElementExtensions.getAttributeBool(xml.Root, "Shape/OverwriteExistingFile"),
                geodesy = CommandUtil.readGeodesy(XElementExtensions.getElement(xml.Root, "Geodesy", true)),
                server = XElementExtensions.getAttributeString(xml.Root, "Database/SqlServer"),
                database = XElementExtensions.getAttributeString(xml.Root, "Database/DatabaseName"),
                dbfolder = XElementExtensions.getAttributeString(xml.Root, "Database/Folder"),
            };
        }

        private static void verifyInput(runline2shape_parameters p)
        {
            // The check ignores case, so .SHP is accepted.
            if (!p.shapefn.ToLower().EndsWith(".shp"))
            {
                throw new Exception("ShapeFile must have .shp extension");
            }
        }

        class runline2shape_parameters
        {
            public string server;
            public string database;
            public string dbfolder;
            public string shapefn;
            public bool overwrite;
            public SimpleGeodesy geodesy;
        }

        #endregion
    }
}
