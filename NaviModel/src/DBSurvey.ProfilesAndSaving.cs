/*
 * Extends the terrain-model survey with profile cleaning and drawing, saving and loading,
 * colour-mode upkeep, touch info, and the start-up of cleaning tools. Profile work walks each
 * profile segment, collects raw database points in that segment's global rectangle, and maps them
 * to local profile coordinates before testing or drawing them. Saving decides whether the database
 * path is stored relative to the project or the file stays external, and loading reverses this by
 * resolving the path, asking the user to browse if the file is missing, and calling Load. Colour
 * modes are kept per view-settings entry and synced with which map files the database holds. Tool
 * commands first check a program feature and then install a tool as the input listener.
 */
using static NaviModel.EProfile;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Model.Survey;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.SVProfiles;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Alvetro.Utils;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Alvetro.Utils.Importable, Alvetro.Common.MGeometry.IAnimatable, CaltaTec.IPaletteHost, IPointDBHost
    {
        /// <summary>
        /// Accepts or rejects every raw point whose local profile position lies inside the polygon
        /// localCoords. With accept false, points already rejected are skipped and the rest inside
        /// get deleted = true; with accept true only rejected points are looked at and restored.
        /// localCoords must hold at least one vertex, because its first entry is read to close the
        /// ring.
        /// </summary>
        public override void cleanProfile(profileDefinition profile, List<EVector2D> localCoords, bool accept)
        {
            bool delete = !accept;
            NaviModelBaseDB db = tree.db;

            // Closes the polygon by repeating the first vertex so the loop below also tests the
            // last edge; the extra vertex is removed again at the end so the caller's list comes
            // back unchanged.
            localCoords.Add(localCoords[0]);

            foreach (var seg in profile.segments)
            {
                List<DatabaseRecord> points = new List<DatabaseRecord>();
                // Only points inside this segment's global bounding rectangle are fetched, so the
                // polygon test runs on a small candidate set.
                ERect b = profile.getGlobalCoords(seg);
                tree.collectRawPoints(points, b, false, GlobalSingleton.glp, false);

                List<DatabaseRecord> delpoints = new List<DatabaseRecord>();
                foreach (var point in points)
                {
                    // Points already in the target state need no change; this keeps them out of
                    // delpoints and out of the database write.
                    if (point.IsRejected == delete)
                        continue;
                    double x, y;
                    profile.globalToLocalCoordinate(point.E_cm, point.N_cm, point.depth_cm, seg, out x, out y);

                    // Even-odd ray test: counts edges crossed by a horizontal ray going from (x,
                    // y) toward +x; an odd count means inside.
                    int cnt = 0;
                    for (int i = 0; i < localCoords.Count - 1; i++)
                    {
                        // A horizontal edge has dd.y of zero and would divide by zero below; it
                        // can never cross a horizontal ray anyway.
                        if (localCoords[i].y == localCoords[i + 1].y)
                            continue;
                        // An edge is counted only if one end is below y and the other is at or
                        // above it, so a vertex lying exactly on the ray is counted once, not
                        // twice.
                        if ((localCoords[i].y >= y) && (localCoords[i + 1].y >= y))
                            continue;
                        if ((localCoords[i].y < y) && (localCoords[i + 1].y < y))
                            continue;

                        var dd = localCoords[i + 1] - localCoords[i];
                        // Computes the edge's x at height y as localCoords[i].x + dd.x*(y -
                        // localCoords[i].y)/dd.y and counts it when that lies right of x. Square
                        // (0,0),(10,0),(10,10),(0,10) with point (5,5): the right edge crosses at
                        // x = 10 (counted), the left at x = 0 (not), so cnt = 1 and the point is
                        // inside.
                        if (((dd.x * (y - (localCoords[i].y))) / dd.y - (x - localCoords[i].x)) > 0)
                            cnt++;
                    }

                    if ((cnt & 1) == 1)
                    {
                        point.deleted = delete;
                        delpoints.Add(point);
                    }


                }
                // The database is written and the tree reset once per segment, and only when that
                // segment changed something, so unchanged segments cost no reload.
                if (delpoints.Count > 0)
                {
                    db.modifyPoints(delpoints, null, false, null, true);
                    tree.Reset(GlobalSingleton.glp, true);
                }
            }
            localCoords.RemoveAt(localCoords.Count - 1);
        }

        /// <summary>
        /// Builds a cross profile with the display whose ToString() equals geoMode; an unknown name
        /// gives an empty list, not an exception.
        /// </summary>
        public List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end, string geoMode)
        {
            var selDisp = disps.FirstOrDefault(x => x.ToString() == geoMode);
            if (selDisp == null)
            {
                return new List<EVector3D>();
            }
            return tree.getCrossProfile(begin, end, selDisp);
        }

        public override List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end)
        {
            return tree.getCrossProfile(begin, end, m_currentGeometryMode);
        }

        /// <summary>
        /// The DTM surface and the raw points are separate layers, each drawn only when the profile
        /// asks for it.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            if (profile.drawDTM())
            {
                base.drawProfile(g, profile);
            }
            if (profile.drawRawPoints())
            {
                drawRawPoints(g, profile);
            }

        }
        /// <summary>
        /// Draws raw points on the "POINTS" layer with the size and colour stored in this survey's
        /// model.
        /// </summary>
        void drawRawPoints(GraphicsWrapper g, profileDefinition profile)
        {
            double pointSize_px = EModel.profile_dot_size_px;
            Color m_ProfilePointsColor = EModel.m_ProfilePointsColor;

            g.setLayer("POINTS");

            // Any exception from drawing is caught, so setLayer(null) still runs and later drawing
            // is not left on the points layer.
            try
            {
                drawRawPoints(g, profile, tree, pointSize_px, m_ProfilePointsColor);
            }
            catch (Exception)
            {

            }
            g.setLayer(null);
        }

        /// <summary>
        /// Static so it depends only on its arguments; returns silently when tree, profile or
        /// database is missing.
        /// </summary>
        static void drawRawPoints(GraphicsWrapper g, profileDefinition profile, DBTree tree, double pointSize_px, Color m_ProfilePointsColor)
        {
            if (tree == null)
                return;

            if (profile == null)
                return;

            Alvetro.Common.DTM.NaviModelBaseDB db = tree.db;
            if (db == null)
                return;

            // Hides raw points on long profiles, where the limit grows with the database cell
            // size: with cellSize 10 a profileWidth_cm above 50000 shows a red legend entry in
            // place of the points.
            if (profile.profileWidth_cm > db.cellSize * 5000)
            {
                profile.addLegend(new legendInfo(Color.Red, "Points hidden due to profile length", profileDefinition.PointSymbol.None));
                return;
            }

            bool bDrawDeleted = profile.drawDeleted();

            // Source IDs already given a legend entry, shared over all segments so each source
            // file gets one entry per profile.
            List<int> sources = new List<int>();

            double pointSize = pointSize_px;
            // Half the point size, used to centre each square on its point.
            double pointSize2 = pointSize * 0.5;
            foreach (var seg in profile.segments)
            {
                List<DatabaseRecord> points = new List<DatabaseRecord>();
                ERect b = profile.getGlobalCoords(seg);
                tree.collectRawPoints(points, b, !profile.allowDiskAccess, GlobalSingleton.glp, profile.cleanAllAfterUse);

                var gb = g.CreateBrush(Color.White);
                // Hash of the database name, passed with the source ID so per-source colours
                // depend on both.
                int dbHash = db.getDbName().GetHashCode();
                foreach (var point in points)
                {
                    if (point.IsRejected)
                    {
                        if (!bDrawDeleted)
                            continue;
                        gb.Color = profile.ProfileOptions.m_DeletedPointColor;
                    }
                    else
                    {
                        // If PointColorMode is none of the three cases, the brush keeps its last
                        // colour (white for the first point).
                        switch (profile.ProfileOptions.PointColorMode)
                        {
                            case ExportPDFOptions.PointColorModes.PerSourceFile:
                                // OR-ing 0xFF000000 forces the alpha byte to full so the colour is
                                // opaque; unchecked is needed because that constant is larger than
                                // int.MaxValue.
                                gb.Color = Color.FromArgb(DBNode.getColor(point.sourceID, dbHash) | unchecked((int)0xFF000000));
                                break;
                            case ExportPDFOptions.PointColorModes.PerDTM:
                                gb.Color = m_ProfilePointsColor;
                                break;
                            case ExportPDFOptions.PointColorModes.AllSame:
                                gb.Color = profile.ProfileOptions.m_RawPointsColor;
                                break;
                        }
                    }

                    double x, y;
                    profile.globalToLocalCoordinate(point.E_cm, point.N_cm, point.depth_cm, seg, out x, out y);
                    g.FillRectangle(gb, x - pointSize2, y - pointSize2, pointSize, pointSize);
                    // A source's legend entry takes the colour of the first point drawn from that
                    // source.
                    if (!sources.Contains(point.sourceID))
                    {
                        sources.Add(point.sourceID);
                        profile.addLegend(new legendInfo(gb.Color, db.getFileName(point.sourceID), profileDefinition.PointSymbol.Point));
                    }
                }
            }
        }

        /// <summary>
        /// Write-only entry point that stores a colour mode name through m_colorMode into the view
        /// settings model.
        /// </summary>
        public string robotcolormode
        {
            set
            {
                m_colorMode = value;
            }
        }
        /// <summary>
        /// Kept in m_vs.EModel rather than in a field, so the value belongs to the current view
        /// settings.
        /// </summary>
        public String m_colorMode
        {
            get
            {
                return m_vs.EModel.colormode;
            }
            set
            {
                m_vs.EModel.colormode = value;
            }
        }

        private CaltaTec.Maps.ContourSettings contourSettings
        {
            get { return m_vs.contourSettings; }
        }

        /// <summary>
        /// The nested initializer sets surface on the EModel object the constructor already
        /// created; it does not make a new EModel, so EModel must be non-null after construction.
        /// </summary>
        public override ENMSelectableViewSettings getNewViewSettingsInstance()
        {
            return new ENMDBSurveyViewSettings()
            {
                EModel =
                {
                    surface = NaviModelOptions.getDefaultSurface()
                }
            };
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            // Children are not written with this survey; the database file carries the data.
            pf.saveChildren = false;
        }

        protected override string GetSaveFolderName()
        {
            return SurveysManager.savefolder;
        }
        public override string GetFileExtension()
        {
            return SurveysManager.fileExtension;
        }
        /// <summary>
        /// Returns the database file name without folder or extension, or null when no database is
        /// open.
        /// </summary>
        public override string GetFileName()
        {
            if (tree == null || tree.db == null)
            {
                return null;
            }
            return Path.GetFileNameWithoutExtension(tree.db.FileName);
        }

        /// <summary>
        /// Decides how the database path is stored when the project is saved; returns false only
        /// when no tree is loaded. The default stored path is RepositoryPath, which remains in
        /// place when the file ends up external.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            if (tree == null)
            {
                return false;
            }

            EModel.dbpath = RepositoryPath;

            // A file name with a scheme separator is not a local path, so it is always treated as
            // external.
            if (tree.db.FileName.Contains("://"))
            {
                EModel.externalFile = true;
            }

            if (!EModel.externalFile)
            {
                string fname = Path.GetFileName(tree.db.FileName);
                string localabs = absolutePath;
                if (localabs != null)
                {
                    // Path of the target relative to the project folder, stored when the database
                    // is or becomes the target file.
                    string localrel = PathTool.getRelativePath(localabs, DataModel.getProjectPath());

                    // Case-insensitive compare, so the same file written with different letter
                    // case counts as already in place.
                    if (localabs.ToLower() == tree.db.FileName.ToLower())
                    {
                        EModel.dbpath = localrel;
                    }
                    else
                    {
                        var dbf = new FileInfo(tree.db.FileName);
                        {

                            string q = "The terrain model " + GetLabel() + " is located outside the project data folder, but is not marked external.\n\n"
                               + "Current location: " + tree.db.FileName + "\n"
                                    + "Target location: " + localabs;
                            // Button 0 copies the database into the project and stores the
                            // relative path; any other answer marks the model external and leaves
                            // the path as set above.
                            if (EMessageBox.Show(q, "External DTM", "Copy to project|Mark it external", MessageIcon.Warning) == 0)
                            {
                                copyDbToProject(localabs);
                                EModel.dbpath = localrel;
                            }
                            else
                            {
                                EModel.externalFile = true;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes or reads the survey's own fields after the base fields; on load it then opens the
        /// database file the stored path points to.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeBool(() => EModel.externalFile, (bool n) => EModel.externalFile = n, "External", false);

            ser.SerializeString(() => EModel.dbpath, (string n) => EModel.dbpath = n, "DBFile", "");

            // A file without a points colour falls back to the profile DTM colour; a missing point
            // size keeps the current value.
            ser.SerializeColor(() => EModel.m_ProfilePointsColor, (Color n) => EModel.m_ProfilePointsColor = n, "ProfilePointsColor", EModel.m_ProfileDTMColor);
            ser.SerializeDouble(() => EModel.profile_dot_size_px, (double n) => EModel.profile_dot_size_px = n, "ProfilePointsSize", EModel.profile_dot_size_px);
            if (ser.IsLoading())
            {
                // The stored path is resolved against the project folder; an absolute stored path
                // is used as given by getAbsolutePath.
                string localabs = PathTool.getAbsolutePath(DataModel.getProjectPath(), EModel.dbpath);
                try
                {
                    // The browse prompt is skipped when a remote service is in use, since the file
                    // may not be local then.
                    if (!File.Exists(localabs) && !SyncRoot.UsesRemoteService())
                    {
                        string message = localabs + "\n\nFile does not exist, browse for " + EModel.Name + "? ";
                        if (EMessageBox.Show(message, "Survey file not found", "Yes|No", MessageIcon.Question) == 0)
                        {
                            var ofd = new OpenFileDialog();
                            ofd.Filter = "NaviModel DTM (*.db)|*.db";
                            // The dialog opens on the expected path; if it is cancelled, localabs
                            // keeps the original path and Load is tried with it.
                            ofd.FileName = localabs;
                            if (ofd.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                            {
                                localabs = ofd.FileName;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                if (localabs != null)
                {
                    // Load can replace the model name, so the name read from the project is saved
                    // here and put back after a successful load.
                    var name = EModel.Name;
                    if (Load(localabs))
                    {
                        addToRecent(localabs);
                        EModel.Name = name;
                    }
                    else
                    {
                        // Problems are reported to the serializer and do not throw, so the rest of
                        // the project can still load.
                        ser.RegisterProblem("Could not initialize dtm");
                    }
                }
                else
                {
                    ser.RegisterProblem("Could not find dtm");
                }
            }
        }
        /// <summary>
        /// Adds the survey under the survey manager, makes it the current survey and selects it, in
        /// that order.
        /// </summary>
        public override void addToProject()
        {

            GlobalSingleton.DataModel.GetSurveyManager().AddChild(this);
            GlobalSingleton.DataModel.SetSurvey(this);
            Select(this);
        }
        /// <summary>
        /// Copies the database to localabs and, only if that works, copies its patch files and
        /// reloads every view instance from the new path, restoring the model name after each load.
        /// </summary>
        private void copyDbToProject(string localabs)
        {
            if (DataModel.copyToProject(tree.db.FileName, localabs))
            {
                string name = EModel.Name;
                // Runs before the instances are reloaded, because it finds the patches beside the
                // file named by tree.db.FileName.
                copyCleaningPatches(localabs);

                foreach (var vi in viewInstances)
                {
                    vi.Load(localabs);
                    vi.EModel.Name = name;
                }
            }
        }

        /// <summary>
        /// Copies patch files whose names start with the database file name, e.g. for "survey.db"
        /// the pattern "survey.db*.patch", into the folder of dtmpath, overwriting same-named
        /// files.
        /// </summary>
        private void copyCleaningPatches(string dtmpath)
        {
            string searchPattern = Path.GetFileName(tree.db.FileName) + "*.patch";
            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(tree.db.FileName));
            FileInfo[] files = info.GetFiles(searchPattern);
            string dtmparentfolder = Path.GetDirectoryName(dtmpath);
            foreach (var file in files)
            {
                EFile.Copy(file.FullName, dtmparentfolder + @"\" + file.Name, true);
            }
        }
        /// <summary>
        /// Same file selection as copyCleaningPatches, but moves the files, passing false where the
        /// copy passes true.
        /// </summary>
        private void moveCleaningPatches(string dtmpath)
        {
            string searchPattern = Path.GetFileName(tree.db.FileName) + "*.patch";
            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(tree.db.FileName));
            FileInfo[] files = info.GetFiles(searchPattern);
            string dtmparentfolder = Path.GetDirectoryName(dtmpath);
            foreach (var file in files)
            {
                EFile.Move(file.FullName, dtmparentfolder + @"\" + file.Name, false);
            }
        }

        /// <summary>
        /// Falls back to a cell size of 10 when no database is open.
        /// </summary>
        public override int GetCellsize()
        {
            if (tree == null || tree.db == null) return 10;
            return tree.db.cellSize;
        }

        List<NMColorMode> getColorModes()
        {
            return m_vs.cmodes;
        }

        /// <summary>
        /// Syncs the colour-mode list of every view-settings entry with the current database; needs
        /// tree.db to be loaded.
        /// </summary>
        void updateColorModes()
        {
            foreach (var vs in viewSettingsMap)
            {
                updateColorModes(ref ((ENMDBSurveyViewSettings)vs.Value).cmodes, tree.db);
            }
        }

        /// <summary>
        /// Fixes a colour-mode list in place: each mode type is added once if its data exists or it
        /// is always available, or removed if not. Modes for optional maps depend on getFileID for
        /// that map file name returning a value above zero. The list is passed by ref because the
        /// final sort builds a new list that replaces the caller's.
        /// </summary>
        static void updateColorModes(ref List<NMColorMode> cmodes, NaviModelBaseDB db)
        {
            if (cmodes == null)
            {
                cmodes = new List<NMColorMode>();
            }
            fixcmodelist<NMColorMode_depth>(cmodes, true);
            fixcmodelist<NMColorMode_density>(cmodes, true);
            fixcmodelist<NMColorMode_Backscatter>(cmodes, db.getFileID(BackscatterIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_BackscatterEqualized>(cmodes, db.getFileID(BackscatterEqualizedIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_Quality>(cmodes, db.getFileID(QualityIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_RejectedCount>(cmodes, db.getFileID(RejectedCountIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_DeletedCount>(cmodes, db.getFileID(DeletedCountIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_FileCount>(cmodes, db.getFileID(FileCountIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_slope>(cmodes, true);
            fixcmodelist<NMColorMode_relativeSlope>(cmodes, true);
            fixcmodelist<NMColorMode_cleaned>(cmodes, true);
            fixcmodelist<NMColorMode_difference>(cmodes, true);
            fixcmodelist<NMColorMode_kp>(cmodes, GlobalSingleton.DataModel.GetKpProvider() != null);
            fixcmodelist<NMColorMode_track>(cmodes, GlobalSingleton.DataModel.GetRovInfoProvider() != null);
            fixcmodelist<NMColorMode_Intensity>(cmodes, hasIntensity(db));
            fixcmodelist<NMColorMode_Transponder>(cmodes, true);
            fixcmodelist<NMColorMode_variance>(cmodes, db.getFileID(VarianceIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_Std>(cmodes, db.getFileID(StdIndexer.s_MapFileName()) > 0);
            fixcmodelist<NMColorMode_imagedrape>(cmodes, true);
            fixcmodelist<NMColorMode_Coverage>(cmodes, true);
            fixcmodelist<NMColorMode_GSUP>(cmodes, true);
            fixcmodelist<NMColorMode_THU>(cmodes, db.getFileID("THU.map") > 0);
            fixcmodelist<NMColorMode_TVU>(cmodes, db.getFileID("TVU.map") > 0);
            fixcmodelist<NMColorMode_Layer>(cmodes, true);
            fixcmodelist<NMColorMode_WorldTopography>(cmodes, true);
            fixcmodelist<NMColorMode_KeelClearance>(cmodes, true);

            // sort on name
            cmodes = cmodes.OrderBy(k => k.EModel.Name).ToList();
        }

        /// <summary>
        /// With souldbeinlist true there will be one instance of T; with false there will be none.
        /// </summary>
        static void fixcmodelist<T>(List<NMColorMode> cmodes, bool souldbeinlist) where T : NMColorMode
        {
            if (souldbeinlist)
            {
                addcmode<T>(cmodes);
            }
            else
            {
                removecmode<T>(cmodes);
            }
        }

        private static void addcmode<T>(List<NMColorMode> cmodes) where T : NMColorMode
        {
            // Uses "is T", so an instance of a subclass of T also counts as present and stops a
            // second one being added.
            if (cmodes.Find((k) => k is T) != null)
                return;
            // CreateInstance<T> needs a public parameterless constructor; the where clause doesn't
            // require one, so a T without it fails only at run time.
            cmodes.Add(Activator.CreateInstance<T>());
        }
        private static void removecmode<T>(List<NMColorMode> cmodes) where T : NMColorMode
        {
            for (var i = 0; i < cmodes.Count; i++)
            {
                if (cmodes[i] as T != null)
                {
                    // Decrementing i after removal re-checks the item that moved into slot i, so
                    // adjacent matches are all removed.
                    cmodes.RemoveAt(i--);
                }
            }
        }
        void sanitycheck()
        {
            foreach (var vs in viewSettingsMap)
            {
                var sur = ((ENMDBSurveyViewSettings)vs.Value).sur;
                if (sur != null)
                {
                }
            }
        }

        /// <summary>
        /// Adds an "External" mark when the database file lies outside the project; the ?. chain
        /// passes null when there is no tree or database.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (GetDataModel().fileIsExternalFromProject(tree?.db?.FileName))
            {
                tni.sequenceMessage = "External";
            }
            SyncState.addParentBulps(this, tni.status_bulps);
        }

        /// <summary>
        /// Delegates to the view instance for this GL context, passing this survey as owner so the
        /// touched object links back to it.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return getInstance(glp.id).doGetMouseTouchPoint(glp, this);
        }

        /// <summary>
        /// Raw points win over the terrain surface: a touched raw point is returned when point
        /// drawing is on, and only otherwise is the terrain ray intersection tried.
        /// </summary>
        public TouchedObject doGetMouseTouchPoint(GLParameters glp, DBSurvey owner)
        {
            // do points here
            if (glp.StaticPar.m_bDrawRawPoints && tree != null && tree.m_rawPoints != null)
            {
                var nmdr = tree.m_rawPoints.getTouchedPoint(glp);
                if (nmdr != null)
                {
                    NMRawPoint nmrp = new NMRawPoint(nmdr, owner);
                    return new TouchedObject(new EVector3D(nmdr.E_cm, nmdr.N_cm, nmdr.depth_cm), nmrp);
                }
            }

            var mi = getMouseIntersection(glp);
            if (mi != null)
            {
                return new TT(this, mi, owner);
            }
            return null;
        }
        /// <summary>
        /// Collects every terrain hit along the mouse ray and returns the first after sorting with
        /// EMouseIntersectionPoint3DComparer; null with no tree or no hit.
        /// </summary>
        public override EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp)
        {
            if (tree == null) return null;
            List<EMouseIntersectionPoint3D> List = new List<EMouseIntersectionPoint3D>();
            tree.root.CollectTerrainIntersections3D(Glp.Camera.MouseRaySource, Glp.Camera.MouseRayDirection, List);
            if (List.Count == 0)
            {
                return null;
            }
            List.Sort(new EMouseIntersectionPoint3DComparer());
            return List[0];
        }

        /// <summary>
        /// Same search as getMouseIntersection but for any ray, returning the first sorted hit as a
        /// plain point.
        /// </summary>
        public EVector3D getRayIntersection(EVector3D rayStart, EVector3D rayDirection)
        {
            if (tree == null) return null;
            List<EMouseIntersectionPoint3D> List = new List<EMouseIntersectionPoint3D>();
            tree.root.CollectTerrainIntersections3D(rayStart, rayDirection, List);
            if (List.Count == 0)
            {
                return null;
            }
            List.Sort(new EMouseIntersectionPoint3DComparer());
            return List[0];
        }

        public override bool IsValid()
        {
            return tree?.db != null;
        }

        /// <summary>
        /// Imports a text file into the open database with the given template, then reinitialises
        /// the survey and zooms to its new bounds. Returns early if the file can't be read or no
        /// template is given; the template must be a DBSurvey.ImportTemplate or the cast throws.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            StreamReader tr = EFile.readTextFile(sFile);
            if (tr == null || it == null) return;

            DBSurveyTemplateImporter importer = new DBSurveyTemplateImporter(tree.db, sFile);
            importer.LoadFromTemplate((DBSurvey.ImportTemplate)it, tr);
            importer.EndImport();
            Reinit();
            GlobalSingleton.ZoomTo(GetBoundingBox());
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetSurveyManager();
        }

        /// <summary>
        /// Expects a TT and forwards to the instance it holds, so the text comes from the view
        /// instance that was touched.
        /// </summary>
        public override string getTouchInfoText(TouchedObject to)
        {
            return (to as TT).instance.doGetTouchInfoText(to);
        }

        internal void onSelectPalette()
        {
            PaletteUtil.PickPalette(GetLabel(), setPalette);
        }

        /// <summary>
        /// Callback from the palette picker; does nothing when the current instance has no colour
        /// mode.
        /// </summary>
        void setPalette(string name)
        {
            getInstance().getColorMode()?.setPalette(name);
        }

        /// <summary>
        /// Joins the base text, the cell info and the touched file list, each section separated by
        /// ", ".
        /// </summary>
        public string doGetTouchInfoText(TouchedObject to)
        {
            var info = new StringBuilder();
            info.Append(base.getTouchInfoText(to));

            appendCellInfo(to, info);
            appendTouchedFiles(to, info);

            return info.ToString();
        }
        /// <summary>
        /// Lists labels of survey files whose 3D bounding box contains the touch point. Once the
        /// list passes 50 characters, further files are only counted: with 30-character labels A,
        /// B, C the text is "A, B (+1)", because after B the length is 62.
        /// </summary>
        public void appendTouchedFiles(TouchedObject to, StringBuilder info)
        {
            var p = (to.m_TouchPosition as EMouseIntersectionPoint3D);

            if (p == null)
            {
                return;
            }

            int extraCounter = 0;
            var sb = new StringBuilder();
            foreach (var file in base.getSelectables<DBSurveyFile>())
            {
                var box = file.GetBoundingBox();
                if (box != null && box.contains3D(p))
                {
                    if (sb.Length > 50)
                    {
                        extraCounter++;
                    }
                    else
                    {
                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append(file.GetLabel());
                    }
                }
            }
            if (sb.Length == 0)
            {
                return;
            }
            if (extraCounter > 0)
            {
                sb.Append(" (+" + extraCounter.ToString() + ")");
            }
            if (info.Length > 0)
                info.Append(", ");

            info.Append("FILES=");
            info.Append(sb.ToString());
        }

        /// <summary>
        /// Appends the cell height and a colour value for the touched cell; z of int.MinValue means
        /// no cell was hit and nothing is added.
        /// </summary>
        void appendCellInfo(TouchedObject to, StringBuilder info)
        {
            var p = (to.m_TouchPosition as EMouseIntersectionPoint3D);

            if (p == null)
            {
                return;
            }
            int z;
            double colorval;

            p.getTouchInfo(out z, out colorval);

            if (z == int.MinValue)
            {
                return;
            }
            var sb = new StringBuilder();
            // z is scaled by 0.01 before formatting, so z = 1234 is shown as 12.34 with the Z
            // unit.
            sb.Append("CELL Z=" + EUtil.FormatWithZUnit(z * 0.01, true));

            NMColorMode cdm = getColorMode();
            // In intensity mode the colour value is re-read through the mode's intensity
            // displayer, replacing the one from getTouchInfo.
            if (cdm is NMColorMode_Intensity)
            {
                var displayer = cdm.getDisplayer();
                p.getTouchInfoIntensity(displayer as ColMode_IntensityDisplayer, out colorval);
            }

            // Text from the colour mode comes first; otherwise 1e300 is shown as N/A and any other
            // value as a raw number.
            var dispname = cdm?.getTouchInfoForColorValue(colorval);
            if (dispname != null)
            {
                sb.Append(", " + dispname);
            }
            else if (colorval == 1e300)
            {
                sb.Append(", COLOR=N/A");
            }
            else
            {
                sb.Append(", COLOR=" + colorval.ToString());
            }

            if (sb.Length == 0)
            {
                return;
            }
            if (info.Length > 0)
                info.Append(", ");
            info.Append(sb.ToString());
        }
        /// <summary>
        /// Only "Opacity" is handled; other names are ignored. All views are redrawn so the new
        /// opacity shows.
        /// </summary>
        public void SetAnimatingVariable(string sName, double dValue)
        {
            if (sName == "Opacity")
            {
                this.m_dOpacity = dValue;
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Each tool command below checks its program feature first and stops if it is not
        /// available, then installs a tool as both input listeners with the named cursor.
        /// </summary>
        public void onScanScore()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SCAN)) return;

            ENMSelectable tool = new ScalgoTool(1);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        public void onScanComponents()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SCAN)) return;

            ENMSelectable tool = new ScalgoTool(2);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        public void onEC3D()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Ec3D)) return;

            NaviModel.EC3D.EC3DAreaTool t = new NaviModel.EC3D.EC3DAreaTool();
            GlobalSingleton.DataModel.SetInputListener(t, t, "AddFix.cur");
        }


        public void onHistogramPlaneCleaning()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningHistogram)) return;

            var tool = new HistogramCleaningTool();
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }
        public void onHistogramSpikeShooting()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningHistogram)) return;

            ENMSelectable tool = new SpikeShootingTool();
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "Circle.cur");
        }
        public void onDistanceToSurfaceCleaning()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningDistanceToSurface)) return;

            var chist = new DistanceToSurfaceCleaningTool(this);
            GlobalSingleton.DataModel.SetInputListener(chist, chist, "AddFix.cur");
        }
        public void onPointEditor()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningPointEdit)) return;

            var tool = new PointEditTool();
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        public void onReject()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningAcceptEverything)) return;

            // DeleteTool(true) rejects points; onAccept below passes false to accept them.
            ENMSelectable tool = new DeleteTool(true);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        public void onAccept()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningAcceptEverything)) return;

            ENMSelectable tool = new DeleteTool(false);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }

        public void onStencilReject()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningStencil)) return;

            // The pipe diameter is held in centimetres and divided by 100 for metres, e.g. 50 cm
            // gives 0.5.
            var stencil = new StencilDTMReject() { _diameter_m = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm / 100 };
            stencil.start();
        }
        public void onStencilAccept()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningStencil)) return;

            var stencil = new StencilDTMAccept() { _diameter_m = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm / 100 };
            stencil.start();
        }
        /// <summary>
        /// Queues the stencil cleaning as a "Stencil DTM" command; the arguments are captured by
        /// the lambda and the work runs when the command manager executes it, receiving its second
        /// argument as p.
        /// </summary>
        internal void StartStencil(List<EVector3D> v, double pipe_diameter_m, double thickness_m, List<int> blockedids, List<EVector3D> linePoints, bool accept)
        {
            GlobalSingleton.CmdManager.Add("Stencil DTM", (o, p) =>
            {
                wStencilCleaning(v, pipe_diameter_m, thickness_m, blockedids, linePoints, accept, p);
            });
        }
    }
}
