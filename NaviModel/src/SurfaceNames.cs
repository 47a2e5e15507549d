/*
 * Keeps a list of geometry surface names in surfaceNames.ini under the program data folder,
 * falling back to Average, Minimum and Maximum. SphereDB is a surface database with no storage
 * that computes one sphere-shaped depth surface per tile. SyncState tracks per-file
 * synchronization and writeback state and turns it into messages and status bulbs, for one survey
 * file or summed over a parent's files. SyncStateQuickTest builds SyncState inputs, runs
 * addParentBulps and checks the resulting bulbs by position: writeback at index 0, update at index
 * 1.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
    /// <summary>
    /// Each method builds the same file path and creates the Surfaces folder first, since
    /// File.WriteAllLines needs an existing directory.
    /// </summary>
    class SurfaceNames
    {
        /// <summary>
        /// Replaces the file contents with only the default names, discarding any stored list.
        /// </summary>
        public static void WriteCleanSurfacesSettings()
        {
            var fileName = Path.Combine(EUtil.GetProgramDataFolder(), "Surfaces\\surfaceNames.ini");
            if (Directory.Exists(Path.GetDirectoryName(fileName)) == false)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            var surfaceNames = GetDefaultGeometrySurfaces();

            File.WriteAllLines(fileName, surfaceNames);
        }

        /// <summary>
        /// Builds a new list on each call, so callers may append to it or change it.
        /// </summary>
        private static List<string> GetDefaultGeometrySurfaces()
        {
            var surfaceNames = new List<string>();
            surfaceNames.Add("Average");
            surfaceNames.Add("Minimum");
            surfaceNames.Add("Maximum");
            return surfaceNames;
        }

        /// <summary>
        /// Writes the names of displayers whose isGeometryMap is true, with exact duplicates
        /// removed; Distinct is case-sensitive and keeps first-seen order. Any exception is logged
        /// rather than thrown.
        /// </summary>
        public static void WriteSurfacesSettings(NaviModelBaseDB db)
        {
            var fileName = Path.Combine(EUtil.GetProgramDataFolder(), "Surfaces\\surfaceNames.ini");
            if(Directory.Exists(Path.GetDirectoryName(fileName)) == false)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            List<string> surfaces = new List<string>();
            try
            {
                var surfaceNames = Alvetro.Common.DTM.Maps.GeometryMapDisplayer.getDisplayers(db).Where(d => d.isGeometryMap()).Select(displayer => displayer.name()).ToList();
                surfaces.AddRange(surfaceNames);
                surfaces = surfaces.Distinct().ToList();
                File.WriteAllLines(fileName, surfaces);
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage(e.ToString());
            }
        }

        /// <summary>
        /// Returns one entry per line, blank lines included. A missing file, or one with no lines,
        /// yields the three defaults; an exception while reading returns the still-empty list
        /// instead.
        /// </summary>
        public static List<string> ReadSurfacesSettings()
        {
            var fileName = Path.Combine(EUtil.GetProgramDataFolder(), "Surfaces\\surfaceNames.ini");
            if (Directory.Exists(Path.GetDirectoryName(fileName)) == false)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }

            var surfaceNames = new List<string>();
            if (File.Exists(fileName))
            {
                var surfaces = new List<string>();
                try
                {
                    var surfaceNameArr = File.ReadAllLines(fileName).ToList();
                    foreach (string surfaceName in surfaceNameArr)
                    {
                        try
                        {
                            surfaceNames.Add(surfaceName);
                        }
                        catch (Exception e)
                        {
                            ECrashLog.sLogMessage(e.ToString());
                        }
                    }

                    if(surfaceNames.Count == 0)
                    {
                        surfaceNames.AddRange(GetDefaultGeometrySurfaces());
                    }

                    return surfaceNames;
                }
                catch (Exception e)
                {
                    ECrashLog.sLogMessage(e.ToString());
                    return surfaceNames;
                }
            }
            else
            {
                surfaceNames.AddRange(GetDefaultGeometrySurfaces());
                return surfaceNames;
            }
        }
    }


    /// <summary>
    /// Serves tiles from tryLoadMap's sphere instead of stored maps, and getFileID knows only
    /// depth.map, as file ID 10. Setting reads answer a few keys and return null otherwise. Writes,
    /// removals and several listings throw NotImplementedException.
    /// </summary>
    class SphereDB : NaviModelBaseDB
    {
        /// <summary>
        /// Exposed by tryGetSetting under the key generation; nothing in this class changes it, so
        /// it reads as "0".
        /// </summary>
        int generation = 0;

        public override string FileName
        {
            get
            {
                return "";
            }
        }

        public SphereDB() :
            base()
        {
            // tryLoadMap takes its tile width n from this mapInfo's mapsize.
            m_mapInfo = new Alvetro.Common.DTM.Maps.Helpers.mapInfo(64);
        }

        public override void addPolyline(Alvetro.Common.DTM.Maps.Helpers.DataPolyline pl)
        {
            throw new NotImplementedException();
        }

        public override void disposeSQLite()
        {
        }

        public override List<int[]> getAllMaps(int FileID)
        {
            throw new NotImplementedException();
        }

        public override List<int[]> getAllMaps(int FileID, int level)
        {
            throw new NotImplementedException();
        }

        public override List<string> getAllSurfaces()
        {
            return new List<string> { "depth.map" };
        }

        /// <summary>
        /// depth.map gives 10, the same mapID that getSetting uses and the 10 in its zmin10 and
        /// zmax10 keys. Every other name gives -1, and the create flag is ignored.
        /// </summary>
        public override int getFileID(string fileName, bool create = true)
        {
            if (fileName == "depth.map")
                return 10;
            return -1;
        }

        public override string getFileName(int fileID)
        {
            return null;
        }

        public override List<string> getFileNames()
        {
            return new List<string>();
        }

        public override int getMaxFileID()
        {
            return 0;
        }

        public override List<Alvetro.Common.DTM.Maps.Helpers.DataPolyline> getPolyLines()
        {
            return new List<Alvetro.Common.DTM.Maps.Helpers.DataPolyline>();
        }

        public override List<Alvetro.Common.DTM.Maps.Helpers.ReportEntry> getReport()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the tile for mapID 10 through loadMap and computes the statistic from it. For
        /// zmin10, int.MinValue cells, where the sphere is absent, are dropped before Min. zmax10
        /// needs no filter, since any real value beats int.MinValue. Every other key returns null,
        /// including those used by getExternalPath, getCellSize and getSurfaceInfo.
        /// </summary>
        protected override string getSetting(int x, int y, int z, string key)
        {
            var ti = new DTMTileInfo { tX = x, tY = y, level = z, mapID = 10 };
            if (key == "zmin10")
                return loadMap(ti).Where(k => k != int.MinValue).Min().ToString();

            if (key == "zmax10")
                return loadMap(ti).Max().ToString();

            return null;
        }

        protected override List<string> GetAllNaviEditExternalSurfaces(string neBlockIdentifier)
        {
            throw new NotImplementedException();
        }

        public override void removeAllMaps()
        {
            throw new NotImplementedException();
        }

        public override void removeAllMaps(int fileID)
        {
            throw new NotImplementedException();
        }

        public override void removeMap(DTMTileInfo dtmTile)
        {
            throw new NotImplementedException();
        }

        public override void removePolyline(Alvetro.Common.DTM.Maps.Helpers.DataPolyline pl)
        {
            throw new NotImplementedException();
        }

        public override void report(string msg, string who = null)
        {
            throw new NotImplementedException();
        }

        public override void saveMap(DTMTileInfo dtmTile, int[] data)
        {
            throw new NotImplementedException();
        }

        protected override void setSetting(int x, int y, int z, string key, string value)
        {
            throw new NotImplementedException();
        }

        public override string[] getScanPatchFiles()
        {
            return new string[] { }; 
        }

        public override string getDbName()
        {
            return "SphereDB";
        }

        /// <summary>
        /// Only the key generation at (0, 0, -1) is answered; any other lookup returns null.
        /// </summary>
        protected override string tryGetSetting(int x, int y, int z, string key)
        {
            if (x == 0 && y == 0 && z == -1 && key == "generation")
                return generation.ToString();
            return null;
        }

        /// <summary>
        /// Fills an n-by-n row-major grid, index k + q*n, by sampling each cell centre against a
        /// sphere. tile2en gives the tile origin, and mapSize_cm(level)/n gives the cell width. A
        /// centre within r of the sphere centre horizontally gets -sqrt(r*r - dx*dx - dy*dy);
        /// others get int.MinValue. Examples: dx = dy = 0 gives -2000; dx = 1200, dy = 0 gives d =
        /// 4,000,000 - 1,440,000 = 2,560,000, so -1600; dx = 1200, dy = 1600 gives d = 0, so 0.
        /// </summary>
        public override bool tryLoadMap(DTMTileInfo dtmTile, out int[] map)
        {
            int n = m_mapInfo.mapsize;

            long x, y;
            tile2en(dtmTile.tX, dtmTile.tY, dtmTile.level, out x, out y);
            long xy_size = mapSize_cm(dtmTile.level) / n;
            map = new int[n * n];

            int r = 2000; // radius
            double cx = 50000000; // center - easting
            double cyz = 600000000; // center - northing and depth 
            int wh = 0;
            int find = 0;
            for (int q = 0; q < n; q++)
                for (int k = 0; k < n; k++)
                {
                    // Adding 0.5 samples the middle of cell k and row q, not their corner.
                    double cm_east = x + xy_size * (k + 0.5);
                    double cm_north = y + xy_size * (q + 0.5);

                    double dx = cm_east - cx;
                    double dy = cm_north - cyz;
                    double d = r * r - dx * dx - dy * dy;
                    if (d < 0) // does not hit the sphere
                        map[wh] = int.MinValue;
                    else
                    {
                        map[wh] = -(int)Math.Sqrt(d);
                        find++;
                    }
                    wh++;

                }
            // When no cell centre fell inside the circle, for instance when cells are wider than
            // the sphere, only the cell holding the sphere centre gets the positive value r. If
            // that cell lies outside this tile, map becomes null, yet true is still returned.
            if (find > 0)
                return true;

            int mx, my;
            // The sphere centre's offset from the tile origin and the cell width go in; mx and my
            // come out and are used as column and row below.
            Alvetro.Common.MGeometry.Geometry.calculateMapCell(cx - x, cyz - y, xy_size, out mx, out my);
            if (0 <= mx && mx < n && 0 <= my && my < n)
                map[mx + my * n] = r;
            else map = null;

            return true;
        }

        public override void removefileName(int fileID)
        {
            throw new NotImplementedException();
        }

        protected override void removeSetting(int x, int y, int z, string key)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards to getSetting, so only the zmin10 and zmax10 keys return values.
        /// </summary>
        public override string getSettingExternalConnection(int x, int y, int z, string key)
        {
            return getSetting(x, y, z, key);
        }

        /// <summary>
        /// getSetting answers no ExternalPath key, so this returns null; getCleanedRegionInfo and
        /// getSurfaceInfo return null the same way.
        /// </summary>
        public override string getExternalPath(int fileID)
        {
            return getSetting(fileID, 0, -1, "ExternalPath");
        }

        /// <summary>
        /// Reaches setSetting, which throws NotImplementedException; setCleanedRegionInfo and
        /// setSurfaceInfo behave the same.
        /// </summary>
        public override void setExternalPath(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "ExternalPath", value);
        }

        public override string getCleanedRegionInfo(int fileID)
        {
            return getSetting(fileID, 0, -1, "CLEANED_REGION_INFO");
        }

        public override void setCleanedRegionInfo(int fileID, string value)
        {
            setSetting(fileID, 0, -1, "CLEANED_REGION_INFO", value);
        }

        public override string getSurfaceInfo(string mapName)
        {
            return getSetting(0, 0, -1, "SurfaceInfo" + mapName);
        }

        public override void setSurfaceInfo(string mapName, string value)
        {
            setSetting(0, 0, -1, "SurfaceInfo" + mapName, value);
        }

        public override bool getCellSize(int fileID, out int value)
        {
            // The setting is null here, so int.TryParse returns false and sets value to 0.
            return int.TryParse(getSetting(fileID, 0, -1, "cellSize"), out value);
        }

        /// <summary>
        /// &amp;= does not short-circuit, so both parses run and both out values are assigned. Only
        /// mapID 10 can succeed, because only its keys are answered by getSetting. Invariant
        /// culture keeps the decimal format independent of the machine's locale.
        /// </summary>
        public override bool getZMinMax(DTMTileInfo dtmTile, out double zmin, out double zmax)
        {
            bool res = true;
            res &= double.TryParse(
                this.getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString()),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out zmin);

            res &= double.TryParse(
                this.getSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString()),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out zmax);
            return res;
        }

        /// <summary>
        /// The first setSetting call throws NotImplementedException; removeZMinMax throws likewise
        /// through removeSetting.
        /// </summary>
        public override void setZMinMax(DTMTileInfo dtmTile, double zmin, double zmax)
        {
            this.setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level,
                "zmin" + dtmTile.mapID.ToString(), zmin.ToString(System.Globalization.CultureInfo.InvariantCulture));
            this.setSetting(dtmTile.tX, dtmTile.tY, dtmTile.level,
                "zmax" + dtmTile.mapID.ToString(), zmax.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void removeZMinMax(DTMTileInfo dtmTile)
        {
            this.removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmin" + dtmTile.mapID.ToString());
            this.removeSetting(dtmTile.tX, dtmTile.tY, dtmTile.level, "zmax" + dtmTile.mapID.ToString());
        }

        public override void removeRaiFiles(int[] ids)
        {
            throw new NotImplementedException();
        }

        public override void updateFileName(int fileID, string fileName)
        {
            throw new NotImplementedException();
        }

        public override void setNumCells(DTMTileInfo dtmTile, int numcells)
        {
            throw new NotImplementedException();
        }

        public override int getNumCells(int surfaceid)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// _syncstate compares the DTM with its external database, as the bulb texts show;
    /// writebackRequired marks edits still to be written back.
    /// </summary>
    public class SyncState
    {
        public enum syncstate { irrelavant, Unkown, NotConnected, UpdateRequired, equal };

        public syncstate _syncstate;
        public bool writebackRequired;
        
        public SyncState() { }

        public SyncState(syncstate s, bool wb) { _syncstate = s; writebackRequired = wb; }

        /// <summary>
        /// irrelavant, NotConnected and Unkown return fixed text and ignore writebackRequired.
        /// equal and UpdateRequired build a comma list: UpdateRequired with writeback gives ",
        /// Writeback required, File needs update", and Substring(2) turns it into "Writeback
        /// required, File needs update". equal without writeback gives "Synchronized".
        /// </summary>
        public string getSyncMessage()
        {
            // levels are irrelavant, syncd, unknown, notconnected, updaterequired

            if (_syncstate == syncstate.irrelavant)
                return "Irrelavant";

            if (_syncstate == syncstate.NotConnected)
                return "Not connected!";

            if (_syncstate == syncstate.Unkown)
                return "Unknown";

            bool wb = writebackRequired;
            bool ud = _syncstate == syncstate.UpdateRequired;

            string chunk = "";
            if (wb) chunk += ", Writeback required";
            if (ud) chunk += ", File needs update";

            if(string.IsNullOrEmpty(chunk))
                return "Synchronized";

            return chunk.Substring(2);  // Remove the first comma and space
        }
        
        /// <summary>
        /// Summarizes the syncstateH of every DBSurveyFile among the owner's selectables.
        /// </summary>
        public static void addParentBulps(ENMSelectable owner, SelroNor.StatusBulbs bulbs)
        {
            addParentBulps(owner.getSelectables<DBSurveyFile>().Select(k => k.syncstateH), bulbs);
        }

        /// <summary>
        /// Any-flags start false and all-flags start true, and irrelavant entries feed only the
        /// writeback flag. So ud_irr stays true only when every entry is irrelavant or the sequence
        /// is empty, and then no bulb is added, not even for writeback. Otherwise the writeback
        /// bulb is added before the update bulb, the order SyncStateQuickTest relies on.
        /// </summary>
        public static void addParentBulps(IEnumerable<SyncState> v, SelroNor.StatusBulbs colors)
        {
            bool ud_anyred = false;
            bool ud_allgreen = true;
            bool ud_irr = true;
            bool ud_allunnoffline = true;
            bool ud_ukn = true;

            bool wb_anyred = false;

            foreach (var k in v)
            {
                wb_anyred |= k.writebackRequired;
                // Leaving irrelavant entries out here keeps them from clearing the all-flags:
                // {irrelavant, UpdateRequired} gives Need update, just as UpdateRequired alone
                // does.
                if(k._syncstate != syncstate.irrelavant)
                {
                    ud_anyred |= k._syncstate == syncstate.UpdateRequired;
                    ud_allgreen &= k._syncstate == syncstate.equal;
                    ud_irr &= k._syncstate == syncstate.irrelavant;
                    ud_allunnoffline &= k._syncstate == syncstate.NotConnected;
                    ud_ukn &= k._syncstate == syncstate.Unkown;
                }
            }
          
            if(!ud_irr) // if not "lay" files
            {
                colors.Add(!wb_anyred, "No edits, writeback not needed", "Writeback needed");
                var bulb = getUpdateBulb(ud_anyred, ud_allgreen, ud_allunnoffline, ud_ukn);
                if (bulb != null)
                    colors.status_bulps.Add(bulb);
            }
        }

        /// <summary>
        /// Files in state irrelavant get no bulbs; every other file gets the writeback bulb, then
        /// the sync bulb.
        /// </summary>
        public static void addFileBulps(DBSurveyFile f, ref SelroNor.StatusBulbs colors)
        {
            if (f.syncstateH._syncstate != syncstate.irrelavant)
            {
                colors.Add(getWritebackColor(f));
                colors.Add(getSyncStateColor(f));
            }
        }

        static SelroNor.StatusBulb getWritebackColor(DBSurveyFile f)
        {
            if (!f.syncstateH.writebackRequired)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.GreenOk, "No edits, writeback not needed");
            else
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.RedBness, "Writeback needed");
        }

        /// <summary>
        /// Any state other than equal, UpdateRequired and NotConnected, that is Unkown or
        /// irrelavant, is shown as Unknown.
        /// </summary>
        static SelroNor.StatusBulb getSyncStateColor(DBSurveyFile f)
        {
            if (f.syncstateH._syncstate == syncstate.equal)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.GreenOk, "DTM is up to date with external database");
            else if (f.syncstateH._syncstate == syncstate.UpdateRequired)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.RedBness, "External database has updates");
            else if (f.syncstateH._syncstate == syncstate.NotConnected)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.NotConnected, "Not connected");
            else
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.Unknown, "Unknown");
        }

        /// <summary>
        /// Checks run in priority order: all offline, all equal, all unknown, any update required,
        /// and otherwise a mix. Examples: {equal, UpdateRequired} gives Need update, while {equal,
        /// Unkown} and {equal, NotConnected} both fall through to Some need update.
        /// </summary>
        static SelroNor.StatusBulb getUpdateBulb(bool anyred, bool allgreen, bool alloffline, bool allunknown)
        {
            if (alloffline) 
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.NotConnected, "Not connected");
            if (allgreen) 
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.GreenOk, "All updated");
            if (allunknown)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.YellowMaybe, "Unknown");
            if (anyred)
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.RedBness, "Need update");
            else
                return new SelroNor.StatusBulb(SelroNor.StatusBulbs.Type.YellowMaybe, "Some need update");
        }

        /// <summary>
        /// Returns false and leaves both fields unchanged when nothing differs; stores the new pair
        /// and returns true otherwise.
        /// </summary>
        internal bool set(SyncState.syncstate s, bool writebackRequired)
        {
            if (s == _syncstate && writebackRequired == this.writebackRequired)
                return false;
            _syncstate = s;
            this.writebackRequired = writebackRequired;
            return true;
        }
    }

    /// <summary>
    /// Each method builds SyncState inputs, runs addParentBulps on a fresh StatusBulbs and returns
    /// true when its expectations hold. The checks are joined with &amp; on 0/1 ints, so every
    /// check is evaluated.
    /// </summary>
    public class SyncStateQuickTest
    {
        /// <summary>
        /// A lone irrelavant entry yields no bulbs at all, even though its writeback flag is set.
        /// </summary>
        public static bool addParentBulps_IsIrrelavent_DoNothing()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.irrelavant, true));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == 
                (v.status_bulps.Count == 0 ? 1:0);                                              // The single file is irrelavant, don't display anything
        }

        public static bool addParentBulps_OneFile_Uptodate_AllGreen()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.equal, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_not_required(v) ? 1 : 0) &                                           // No writeback is required
                (update_not_required(v) ? 1 : 0));                                              // The file is up to date
        }

        public static bool addParentBulps_OneFile_WritbackRequired()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.equal, true));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_required(v) ? 1 : 0) &                                               // Writeback is required
                (update_not_required(v) ? 1 : 0));                                              // The file is up to date
        }

        public static bool addParentBulps_OneFile_WritbackRequired_UpdateRequired()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.UpdateRequired, true));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_required(v) ? 1 : 0) &                                               // Writeback is required
                (update_required(v) ? 1 : 0));                                                  // The file is not up to date
        }

        /// <summary>
        /// Writeback is an any-of flag, so one flagged file marks the parent.
        /// </summary>
        public static bool addParentBulps_TwoFiles_OneOfTwoRequiresWriteback_WritebackRequired()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.equal, true));
            input.Add(new SyncState(SyncState.syncstate.equal, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_required(v) ? 1 : 0) &                                               // Writeback is required
                (update_not_required(v) ? 1 : 0));                                              // The parent file is up to date
        }

        public static bool addParentBulps_TwoFiles_OneOfTwoRequiresUpdate_UpdateRequired()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.equal, false));
            input.Add(new SyncState(SyncState.syncstate.UpdateRequired, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_not_required(v) ? 1 : 0) &                                           // Writeback is not required
                (update_required(v) ? 1 : 0));                                                  // The parent file needs update
        }

        /// <summary>
        /// The irrelavant entry is ignored for the update bulb, so the remaining UpdateRequired
        /// decides: Need update.
        /// </summary>
        public static bool addParentBulps_TwoFiles_OneUpdateRequired_OneIrrelavant()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.irrelavant, false));
            input.Add(new SyncState(SyncState.syncstate.UpdateRequired, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_not_required(v) ? 1 : 0) &                                           // Writeback is not required
                (update_required(v) ? 1 : 0));                                                  // The file is not up to date
        }

        /// <summary>
        /// Two Unkown entries take the all-unknown branch, whose YellowMaybe bulb must report
        /// Yellow.
        /// </summary>
        public static bool addParentBulps_TwoFiles_Unknown_MakesParentUnknown()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.Unkown, false));
            input.Add(new SyncState(SyncState.syncstate.Unkown, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_not_required(v) ? 1 : 0) &                                           // No writeback is required
                (update_unknown(v) ? 1 : 0));                                               // The file status is unknown
        }

        /// <summary>
        /// Two NotConnected entries take the first branch of getUpdateBulb, whose bulb must report
        /// Grey.
        /// </summary>
        public static bool addParentBulps_TwoFiles_NotConnected_MakesParentNotConnected()
        {
            var input = new List<SyncState>();
            input.Add(new SyncState(SyncState.syncstate.NotConnected, false));
            input.Add(new SyncState(SyncState.syncstate.NotConnected, false));

            var v = new SelroNor.StatusBulbs();
            SyncState.addParentBulps(input, v);

            return 1 == (
                (v.status_bulps.Count == 2 ? 1 : 0) &                                           // There should be 2 status bulbs
                (writeback_not_required(v) ? 1 : 0) &                                           // No writeback is required
                (update_offline(v) ? 1 : 0));                                              // The file status is not connected
        }

        /// <summary>
        /// These helpers pick bulbs by position and expect GreenOk, RedBness, NotConnected and
        /// YellowMaybe bulbs to report Green, Red, Grey and Yellow.
        /// </summary>
        static bool writeback_required(SelroNor.StatusBulbs v) { return getBulp_WB(v).GetColor() == Alvetro.Utils.CoreColors.Red; }
        static bool writeback_not_required(SelroNor.StatusBulbs v) { return getBulp_WB(v).GetColor() == Alvetro.Utils.CoreColors.Green; }

        static bool update_offline(SelroNor.StatusBulbs v) { return getBulp_SY(v).GetColor() == Alvetro.Utils.CoreColors.Grey; }
        static bool update_required(SelroNor.StatusBulbs v) { return getBulp_SY(v).GetColor() == Alvetro.Utils.CoreColors.Red; }
        static bool update_not_required(SelroNor.StatusBulbs v) { return getBulp_SY(v).GetColor() == Alvetro.Utils.CoreColors.Green; }
        static bool update_unknown(SelroNor.StatusBulbs v) { return getBulp_SY(v).GetColor() == Alvetro.Utils.CoreColors.Yellow; }

        
        /// <summary>
        /// Index 0 is the writeback bulb and index 1 the update bulb, following the order in which
        /// addParentBulps adds them.
        /// </summary>
        static SelroNor.StatusBulb getBulp_WB(SelroNor.StatusBulbs k) { return k.status_bulps[0] as SelroNor.StatusBulb; }
        static SelroNor.StatusBulb getBulp_SY(SelroNor.StatusBulbs k) { return k.status_bulps[1] as SelroNor.StatusBulb; }
    }
}
