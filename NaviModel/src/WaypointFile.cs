/*
 * Manages a container of waypoints: importing them from delimited text through a column template,
 * loading them from several text formats chosen by file extension or from a serialized XML form,
 * and writing them back out as text or serialized data. Most loaders add new points through
 * AddWayPointFromLoop, which gives an unset ID the next child count, and then call Refresh once at
 * the end. The serialized path first creates or reuses one child per GUID element, then swaps in
 * an ObjFac so that deserialization fills those children in order. Menu labels added in
 * GetContextMenuItems are handled by position in OnContextMenuCommand, so the two must change
 * together.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoForm;
using CaltaTec;
using Alvetro.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using OpenTK.Graphics.OpenGL;
using NaviModel.ActionItems;
using Alvetro.Common.MGeometry;
using Boolean = System.Boolean;

namespace NaviModel
{
    /// <summary>
    /// Container whose children are Waypoint objects, possibly mixed with other children such as
    /// SeaFloorDistance, which is why child counts and IDs are not always waypoint counts.
    /// </summary>
    public class WaypointFile : NaviPacStaticObjectFile, Alvetro.Utils.Importable, PolylineCollectionParameters.IExportPolylineExtras
    {
        /// <summary>
        /// Column mapping for LoadFromTemplate; each string holds the name of the source column for
        /// one field, and the bool says whether easting and northing are to be read as geographic
        /// degrees.
        /// </summary>
        public class ImportTemplate : Alvetro.Utils.EImportTemplate
        {
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public string m_sR = "";
            public string m_sP = "";
            public string m_sH = "";
            public string m_sName = "";
            public bool m_bGeographical;

            /// <summary>
            /// The base is given null here; the column names are filled in later through the
            /// properties or by Serialize.
            /// </summary>
            public ImportTemplate() : base(null)
            {
            }

            [DisplayName("Easting")]
            [Category("1 Required")]
            [PropertyOrder(0)]
            [Description("Easting Column")]
            public string Easting
            {
                get { return m_sE; }
                set { m_sE = value; }
            }

            [DisplayName("Northing")]
            [Category("1 Required")]
            [PropertyOrder(1)]
            [Description("Northing Column")]
            public string Northing
            {
                get { return m_sN; }
                set { m_sN = value; }
            }

            [DisplayName("Name")]
            [Category("2 Optional")]
            [PropertyOrder(0)]
            [Description("Name column. Leave empty and name will be line number in file.")]
            public string Name
            {
                get { return m_sName; }
                set { m_sName = value; }
            }

            [DisplayName("Depth")]
            [Category("2 Optional")]
            [PropertyOrder(1)]
            [Description("Depth column. Leave empty and waypoint will be assigned depth=0.")]
            public string Depth
            {
                get { return m_sD; }
                set { m_sD = value; }
            }

            [DisplayName("Roll")]
            [Category("2 Optional")]
            [PropertyOrder(2)]
            [Description("Roll column. Leave empty and waypoint will be assigned roll=0.")]
            public string Roll
            {
                get { return m_sR; }
                set { m_sR = value; }
            }

            [DisplayName("Pitch")]
            [Category("2 Optional")]
            [PropertyOrder(3)]
            [Description("Pitch column. Leave empty and waypoint will be assigned pitch=0.")]
            public string Pitch
            {
                get { return m_sP; }
                set { m_sP = value; }
            }

            [DisplayName("Heading")]
            [Category("2 Optional")]
            [PropertyOrder(4)]
            [Description("Heading column. Leave empty and waypoint will be assigned heading=0.")]
            public string Heading
            {
                get { return m_sH; }
                set { m_sH = value; }
            }

            [DisplayName("Lat/Long")]
            [Category("3 Geodesy")]
            [PropertyOrder(2)]
            [Description("If the easting and northings are inface geographical coordinates in degrees.")]
            public bool Geographical
            {
                get { return m_bGeographical; }
                set { m_bGeographical = value; }
            }

            /// <summary>
            /// Pairs each configured column name with a fixed field label; Geographical is left out
            /// because it is a flag, not a column.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sE, "Easting");
                cl.Add(m_sN, "Northing");
                cl.Add(m_sD, "Depth");
                cl.Add(m_sR, "Roll");
                cl.Add(m_sP, "Pitch");
                cl.Add(m_sH, "Heading");
                cl.Add(m_sName, "Name");
            }

            /// <summary>
            /// The base state is handled first, then each column name under a fixed tag; renaming a
            /// tag stops earlier saved templates from restoring that column.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);

                ser.SerializeString(ref m_sE, "EastingColumn");
                ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "DepthColumn");
                ser.SerializeString(ref m_sR, "RollColumn");
                ser.SerializeString(ref m_sP, "PitchColumn");
                ser.SerializeString(ref m_sH, "HeadingColumn");
                ser.SerializeString(ref m_sName, "NameColumn");
                ser.SerializeBool(ref m_bGeographical, "Geographical");
            }
        }

        /// <summary>
        /// Factory that the import framework uses to label this object type and to create a fresh
        /// template and an empty WaypointFile that the template is then loaded into.
        /// </summary>
        public class ImportableBuilder : Alvetro.Utils.EImportableBuilder
        {
            public override string GetObjectName()
            {
                return "Waypoints";
            }


            public override Alvetro.Utils.EImportTemplate CreateImportableTemplate()
            {
                return new WaypointFile.ImportTemplate();
            }


            public override Alvetro.Utils.Importable CreateImportableInstance()
            {
                return new WaypointFile();
            }
        }

        /// <summary>
        /// Filled by ReadSerializedWaypointFromFile with the container GUID, revision and waypoint
        /// list of the last serialized load.
        /// </summary>
        public WaypointProperties waypointProperties;

        /// <summary>
        /// The setter pushes the colour to every Waypoint child present at that moment; waypoints
        /// added later keep whatever colour they were built with.
        /// </summary>
        public Color WPColor
        {
            get { return m_WPColor; }
            set
            {
                m_WPColor = value;
                List<Waypoint> wps = GetChildren<Waypoint>();
                foreach (Waypoint wp in wps)
                {
                    wp.WPColor = value;
                }
            }
        }
        private Color m_WPColor = Color.White;

        public Color WPLabelColor
        {
            get { return m_WPLabelColor; }
            set
            {
                m_WPLabelColor = value;
                List<Waypoint> wps = GetChildren<Waypoint>();
                foreach (Waypoint wp in wps)
                {
                    wp.WPLabelColor = value;
                }
            }
        }

        private Color m_WPLabelColor = Color.FromArgb(20, 20, 20);

        /// <summary>
        /// Static form of the type name, so callers can compare type names without an instance;
        /// GetTypeName returns the same string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "WAYPOINTS";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public WaypointFile()
        {
            EModel.Name = "Waypoints";
        }

        public WaypointFile(string name)
        {
            EModel.Name = name;
        }

        #region Importable
        /// <summary>
        /// Answers true, so this container is flagged to go once its last child has been deleted.
        /// </summary>
        public override bool deleteWhenLastChildIsDeleted()
        {
            return true;
        }
        
        /// <summary>
        /// Reads the text file line by line and turns every row whose easting and northing parse
        /// into a waypoint; the cast throws if a different template type is passed in.
        /// </summary>
        public void LoadFromTemplate(Alvetro.Utils.EImportTemplate it, string sFile)
        {
            ImportTemplate dit = (ImportTemplate)it;

            StreamReader sr = Alvetro.Utils.EFile.readTextFile(sFile);

            // An unreadable file leaves the container unnamed and empty, with no Refresh.
            if (sr == null)
            {
                return;
            }

            // The container takes the file name including its extension.
            EModel.Name = Path.GetFileName(sFile);

            // Geodesy is only fetched for geographic input; with null, ParseEN gets no geodesy to
            // convert with.
            Alvetro.MGeodesy.SimpleGeodesy geodesy = dit.m_bGeographical ? GlobalSingleton.DataModel.GetGeodesy() : null;

            int lineNo = 0;
            while (true)
            {
                string line = sr.ReadLine();

                if (line == null)
                {
                    break;
                }

                lineNo++;

                string[] r = dit.SplitLine(line);

                double e;
                double n;
                // Rows without parseable easting and northing are skipped entirely, which lets
                // header rows pass through harmlessly.
                if (!dit.ParseEN(r, dit.m_sE, dit.m_sN, out e, out n, geodesy))
                {
                    continue;
                }

                double z;
                // Missing optional fields default to 0 here and below; depth goes through the
                // Z-unit parse, unlike roll, pitch and heading.
                dit.ParseDoubleWithZUnit(r, dit.m_sD, out z, 0);

                double roll;
                dit.ParseDouble(r, dit.m_sR, out roll, 0);

                double pitch;
                dit.ParseDouble(r, dit.m_sP, out pitch, 0);

                double heading;
                dit.ParseDouble(r, dit.m_sH, out heading, 0);

                string name;
                dit.ParseString(r, dit.m_sName, out name, lineNo.ToString());

                // Can't allow for quotation char in name
                name = name.Replace("\"", "");
                name = name.Trim();

                // The second vector carries roll, pitch and heading in that order.
                Waypoint wp = new Waypoint(new EVector3D(e, n, z), new EVector3D(roll, pitch, heading));

                wp.EModel.Name = name;

                // AddWayPointFromLoop does no refresh, so the view is updated only once after the
                // whole file is read.
                AddWayPointFromLoop(wp);
            }

            Refresh();
        }
        #endregion

        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetWaypointManager(true);
        }


        /// <summary>
        /// Serves three polyline tasks: report capabilities, publish each E3DLink as its own
        /// one-point line, and write edited points back. Any other task returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                pcp.isBoundary = false;
                pcp.isSingleLine = false;
                return true;
            }

            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Each link becomes a separate line holding one point, named by the link's label.
                List<E3DLink> links = getSelectables<E3DLink>();

                foreach (E3DLink link in links)
                {
                    PolylineCollectionParameters.PCLine pcl = pcp.addLine(link, "");

                    pcl.name = link.GetLabel();
                    pcl.addPoint(link.Easting, link.Northing, link.Depth);
                }

                return true;
            }

            if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                // Links are fetched again in the same order used to publish them, because the
                // edited points are matched back to links only by position.
                List<E3DLink> links = getSelectables<E3DLink>();
                
                List<PolylineCollectionParameters.PCLine> lines = pcp.getLines();

                // Points from all lines are flattened in order; for example, three one-point lines
                // give three points for three links.
                List<EVector3D> pts = new List<EVector3D>();
                for (int li = 0; li < lines.Count; li++)
                {
                    pts.AddRange(lines[li].getPoints());
                }

                // If the editor added or removed points, the index pairing no longer holds, so
                // nothing is applied; for example, deleting one point of three gives 2 points
                // against 3 links.
                if (links.Count != pts.Count)
                {
                    Alvetro.Utils.EMessageBox.ShowError("Couldn't apply changes, number of points was changed!", "Apply Change");

                    return false;
                }

                for (int i = 0; i < pts.Count; i++)
                {
                    // Points arrive in meters and SetPositionEND_cm takes centimeters, hence the
                    // factor 100: 12.5 m becomes 1250 cm.
                    links[i].SetPositionEND_cm(pts[i] * 100.0);
                }

                return true;
            }


            return false;
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // Shows the total child count, which includes any non-waypoint children.
            tni.sequenceMessage = m_Children.Count.ToString();
        }

        /// <summary>
        /// Adds a new seafloor-distance child and refreshes this container before handing it back
        /// to the caller.
        /// </summary>
        public SeaFloorDistance AddSeafloorDistance()
        {
            SeaFloorDistance sfd = new SeaFloorDistance();

            AddChild(sfd);

            Refresh(this);

            return sfd;
        }

        /// <summary>
        /// The order and conditions of these items must match OnContextMenuCommand exactly, because
        /// commands are resolved by index. Separators do not take part in that matching.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Show/Hide Waypoints");

            // "New Waypoint..." is offered only for a locally selectable container.
            if (IsLocalSelectable())
            {
                items.Add("New Waypoint...");
            }

            items.Add("Export Positional Fix Data");

            items.Add(new ToolStripSeparator());

            // Activation is offered only when this container is not already current, and only
            // locally or for a supervisor.
            if (!isActive())
            {
                if (IsLocalSelectable() || SyncRoot.IsSupervisor())
                {
                    items.Add("Set As Active File");
                }
            }

            items.Add("Create Track from Waypoints");
        }

        /// <summary>
        /// Should the node in the treeview be bold ?
        /// </summary>
        /// <returns></returns>
        public override bool IsBold()
        {
            return isActive();
        }

        /// <summary>
        /// Active means this container is the data model's current waypoint container; the false
        /// argument is passed through unchanged.
        /// </summary>
        private bool isActive()
        {
            return (GlobalSingleton.DataModel.GetCurrentWaypointContainer(false) == this);
        }

        /// <summary>
        /// Palette indexed by fetchColor; entries are 24-bit RGB values and get a full alpha
        /// channel when applied.
        /// </summary>
        public static int[] HD_Waypoint_Colors = new int[]
        {
            0x000000,
            0xFFFFFF,
            0xDB0008,
            0xFF6600,
            0x008708,
            0x96D1B2,
            0x0046BB,
            0xB7F3FF,
            0xD0F0FF,
            0xEFF5FF,
            0xFFC300,
            0xFFD300,
            0xDDDBB4,
            0xA36A42,
            0xFF00B7,
            0xFFABCB,
            0xC3C393
        };

        /// <summary>
        /// The .wp3 export is gated by the same feature flag as .wpt.
        /// </summary>
        public void AddExportActionItems(ActionCollection ac)
        {
            ac.AddSeparator();
            ac.Add("Save as .wpt...", DataModel.programFeatures.ExportWpt, () => { onSaveAsWpt(); } );
            ac.Add("Save as .wp3...", DataModel.programFeatures.ExportWpt, onSaveAsWp3);
            ac.Add("Save as .csv...", DataModel.programFeatures.ExportCsv, onSaveAsCsv);
            ac.Add("Save as .evt (NaviPlot)...", DataModel.programFeatures.ExportEvt, onSaveAsEvt);
        }

        /// <summary>
        /// A remote session ignores the request unless this container is locally selectable.
        /// </summary>
        private void OnActivateThisFile(object sender, EventArgs e)
        {
            if (SyncRoot.IsRemote() && !IsLocalSelectable()) return;

            GlobalSingleton.DataModel.SetCurrentWaypointContainer(this);
        }

        /// <summary>
        /// The base consumes its own items and returns what remains of the index. Each "nIndex-- ==
        /// 0" both tests and uses up one slot, and the same conditions as in GetContextMenuItems
        /// decide which slots exist. Example, local and not active: an index of 2 skips Show/Hide
        /// (2→1) and New Waypoint (1→0), then runs the export and leaves -1, so no later test
        /// matches.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            
            if (nIndex-- == 0)
            {
                OnShowHideSubnodes();
            }

            if (IsLocalSelectable())
            {

                if (nIndex-- == 0)
                {
                    onNewWaypoint();
                }
            }

            if (nIndex-- == 0)
            {
                ExportPositionalDataAttributesToFile();
            }

            if (!isActive() && (IsLocalSelectable() || SyncRoot.IsSupervisor()))
            {
                if (nIndex-- == 0)
                {
                    OnActivateThisFile(this, EventArgs.Empty);
                }
            }

            if (nIndex-- == 0)
            {                
                WaypointsToTrack();
            }
            
            // A negative result means one of these items handled the command; a non-negative value
            // is the index left over for other handlers.
            return nIndex;
        }


        /// <summary>
        /// Builds a container for the given path and returns null if Load refuses or fails.
        /// </summary>
        public static ESelectable LoadFile(string sFile)
        {
            WaypointFile wf = new WaypointFile();

            wf.SetFilePath(sFile);

            if (!wf.Load())
            {
                return null;
            }

            return wf;
        }

        /// <summary>
        /// Dispatches on the lower-cased extension (.wpt, .wp2, .cir or .wp3); any other extension
        /// leaves the result false. Any exception is logged and turned into false.
        /// </summary>
        protected override bool Load()
        {
            try
            {
                FileInfo info = new FileInfo(selFileInfo.filepath);

                // A zero-length file is treated as an emptied file: the loaded container with the
                // same path is removed from the parent, and the load reports failure.
                if (info.Length == 0)
                {
                    //If existing file is overwritten by an empty file
                    try
                    {
                        WaypointFile selectedWaypoint = GlobalSingleton.DataModel.getSelectables<WaypointFile>().Select(o => o).FirstOrDefault(o => o.selFileInfo.filepath == FilePath);
                        if (selectedWaypoint != null)
                        {
                            m_Parent.RemoveChild(selectedWaypoint, RemoveEvents.OnlyRemove);
                        }
                    }
                    catch
                    {
                        // Any failure while looking up or removing the existing container also
                        // ends in false.
                        return false; 
                    }

                    return false;
                }

                bool res = false;

                if(selFileInfo.filepath.ToLower().EndsWith(".wpt"))
                {
                    res = loadWpt(selFileInfo.filepath);

                }
                else if(selFileInfo.filepath.ToLower().EndsWith(".wp2"))
                {
                    res = loadWp2(selFileInfo.filepath);
                }
                else if (selFileInfo.filepath.ToLower().EndsWith(".cir"))
                {
                    res = loadCir(selFileInfo.filepath);
                }
                else if (selFileInfo.filepath.ToLower().EndsWith(".wp3"))
                {
                    res = loadWaypoints(selFileInfo.filepath);
                }

                if (!res)
                {
                    return false;
                }


                // Name uniqueness is enforced only in a non-remote data model.
                if (!GlobalSingleton.DataModel.isRemote())
                {
                    EnsureUniqueFileContainerName();
                }


                return true;
            }
            catch (Exception ex)
            {
                Alvetro.Utils.ECrashLog.writeLogLine("Waypoint load Error:" + ex.Message);
            }

            return false;
            
        }

        /// <summary>
        /// Adds the default waypoint to the project. This should not be used as a general way of adding waypoints.
        /// </summary>
        /// <param name="targetPosition_cm">If null, target position in cm will be found from others.</param>
        public Waypoint AddStaticObject(string name, EVector3D targetPosition_cm = null)
        {
            // The target is given in centimeters and the Waypoint takes meters, so it is scaled by
            // 0.01: 250 cm becomes 2.5 m. Without a target, a position from getTargetENZ_cm for
            // the origin is used.
            Waypoint pt = new Waypoint((targetPosition_cm ?? GlobalSingleton.getTargetENZ_cm(new EVector3D(0.0, 0.0, 0.0))) * 0.01);
            pt.EModel.Name = name;
            AddWaypointToProject(pt);
            return pt;
        }

        public Waypoint onNewWaypoint()
        {
            return NewThings.onNewWaypoint(this);
        }


        /// <summary>
        /// Always overwrites the ID with the child count plus one, then adds the point and selects
        /// it.
        /// </summary>
        private void AddWaypointToProject(Waypoint waypoint)
        {
            int pos = m_Children.Count + 1;
            waypoint.ID = pos;
            AddChild(waypoint, true);
            Select(waypoint);
        }

        /// <summary>
        /// Keeps an existing ID and only assigns the next child count when the ID is -1: with three
        /// children, a new point gets 4. IDs can skip numbers because non-waypoint children are
        /// counted, and OnFinishedLoadingOrSaving renumbers them.
        /// </summary>
        public void AddWayPoint(Waypoint so)
        {
            int pos = m_Children.Count + 1;
            if (so.ID == -1)
            {
                so.ID = pos;
            }
            AddChildNoLog(so);

        }

        /// <summary>
        /// Always reports success; problems in the serialized file surface as exceptions that Load
        /// catches.
        /// </summary>
        private bool loadWaypoints(string filepath)
        {
            ReadSerializedWaypointFromFile(filepath);

            return true;
        }


        /// <summary>
        /// A single waypoint that refuses deletion blocks the whole container; after that, a local
        /// container may always be deleted, and otherwise the base decides.
        /// </summary>
        public override bool canBeDeleted()
        {
            if (m_Children.OfType<Waypoint>().Any(x => !x.canBeDeleted()))
            {
                return false;
            }

            if (IsLocalSelectable())
            {
                return true;
            }

            return base.canBeDeleted();
        }
        
        protected override string GetSaveFolderName()
        {
            return ProjectTree.WaypointManager.savefolder;
        }

        public override string GetFileExtension()
        {
            return ProjectTree.WaypointManager.fileExtension;
        }

        public override string GetFileName()
        {
            return Path.GetFileNameWithoutExtension(EModel.Name);
        }

        /// <summary>
        /// Refuses if the export feature is off or there is no path; otherwise writes all waypoints
        /// in the serialized form.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportWpt) || absolutePath == null) return false;

            return SearializeWaypointToFile(getSelectables<Waypoint>(), absolutePath);
        }

        protected override void Save()
        {
        }
        /// <summary>
        /// Public entry point for the .wpt export; fileName is only a suggestion passed to the save
        /// dialog.
        /// </summary>
        public void SaveAsWpt(string fileName = null)
        {
            onSaveAsWpt(fileName);
        }

        /// <summary>
        /// Checks the feature, asks for a path, and reports an error if the dialog gives none.
        /// </summary>
        private void onSaveAsWpt(string fileName = null)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportWpt))
            {
                return;
            }

            string fn = EFile.saveFileDialog("Waypoints (*.wpt)|*.wpt", null, null, fileName);
            
            if (fn == null)
            {
                EMessageBox.ShowError("Couldn't create save path", "Save waypoints");
                return;
            }
            
            OnSaveWpt(fn);

            EUtil.showFileReadyMessage(fn);
        }

        private void onSaveAsWp3()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportWpt))
            {
                return;
            }

            string fn = EFile.saveFileDialog("Waypoints (*.wp3)|*.wp3", null, null, null);

            if (fn == null)
            {
                EMessageBox.ShowError("Couldn't create save path", "Save waypoints");
                return;
            }

            SearializeWaypointToFile(getSelectables<Waypoint>(), fn);

            EUtil.showFileReadyMessage(fn);
        }


        /// <summary>
        /// Writes one line per waypoint: the quoted name, then easting, northing and depth
        /// converted to display units with three decimals in invariant culture, for example
        /// "WP1",100.000,200.500,15.250.
        /// </summary>
        private void OnSaveWpt(string fn)
        {
            StringBuilder sb = new StringBuilder();

            foreach (Waypoint so in this.getSelectables<Waypoint>())
            {
                string e = GlobalUnitScheme.GetXYValue(so.Easting).ToString("F3", CultureInfo.InvariantCulture);
                string n = GlobalUnitScheme.GetXYValue(so.Northing).ToString("F3", CultureInfo.InvariantCulture);
                string d = GlobalUnitScheme.GetZValue(so.Depth).ToString("F3", CultureInfo.InvariantCulture);

                //Adding quotation char to name to allow for comma char in name
                string line = $"\"{so.EModel.Name}\",{e},{n},{d}";
                sb.AppendLine(line);
            }

            try
            {
                File.WriteAllText(fn, sb.ToString());
            }
            catch (Exception ex)
            {
                // A write failure is reported through MF_BeginInvoke, so the message box is shown
                // through the main form rather than directly from this call.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    EMessageBox.ShowError("Failed to save waypoint with this error message: " + ex.Message, "Export Failed");
                });
                return;
            }
        }

        /// <summary>
        /// Removal is refused with a warning while any waypoint reports that it cannot be deleted.
        /// </summary>
        protected override void onRemoveSubnodes()
        {
            if (!canBeDeleted())
            {
                EMessageBox.ShowWarning("File has a navigating/surveying vehicle", "can not remove waypoints");
                return;
            }

            base.onRemoveSubnodes();
        }

        /// <summary>
        /// Renumbers waypoints 1..n in list order and bumps the revision only of those whose ID
        /// changed: IDs 1, 3, 4 become 1, 2, 3, with the last two bumped. Every waypoint also gets
        /// the relative path of this file.
        /// </summary>
        protected override void OnFinishedLoadingOrSaving()
        {
            base.OnFinishedLoadingOrSaving();
            int id = 1;
            foreach (Waypoint wp in this.getSelectables<Waypoint>())
            {
                if (wp.ID != id)
                {
                    wp.ID = id;
                    wp.UpdateRevisionNumber();
                }

                id++;

                wp.SetRelativePath(GlobalSingleton.DataModel.getRelativePath(selFileInfo.filepath));
            }
        }

        
        /// <summary>
        /// Loads a .cir file, where each record is a name, easting, northing and radius. Records
        /// whose name matches an existing waypoint move that waypoint; all others are appended.
        /// </summary>
        private bool loadCir(string fn)
        {
            System.Text.Encoding encoding = null;
            // The first four bytes are checked against byte-order-mark patterns only to pick the
            // encoding; the stream is closed again before ReadAllLines reopens the file.
            using (var fileStream = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (fileStream.CanSeek)
                {
                    byte[] bom = new byte[4];
                    fileStream.Read(bom, 0, 4);

                    // Analyze the BOM
                    if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf ||
                        bom[0] == 0xff && bom[1] == 0xfe ||
                        bom[0] == 0xfe && bom[1] == 0xff ||
                        bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xfe && bom[3] == 0xff)
                    {
                        encoding = System.Text.Encoding.Unicode;
                    }
                    else
                    {
                        encoding = System.Text.Encoding.Default;
                    }

                    fileStream.Seek(0, SeekOrigin.Begin);
                }
                else
                {
                    encoding = System.Text.Encoding.Default;
                }
            }

            string[] records = File.ReadAllLines(fn, encoding);

            if (records == null)
            {
                return false;
            }

            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint))
            {
                return false;
            }

            // Captured before the loop, so points appended during this load are not matched; two
            // records with the same new name both get added.
            List<Waypoint> loadWPts = this.getSelectables<Waypoint>();
            foreach(string rec in records)
            {
                if(rec == null)
                {
                    break;
                }

                string l = rec;
                string[] records2 = Alvetro.Utils.EUtil.SplitString(l);

                // Records with fewer than four fields are ignored without notice.
                if (records2.Length >= 4)
                {
                    double e, n, r;
                    string name = records2[0].Trim();

                    Boolean validEntry = true;
                    // The non-short-circuit & runs every TryParse even after one fails, and any
                    // failure drops the record.
                    validEntry = validEntry & name.Length > 0;
                    validEntry = validEntry & double.TryParse(records2[1], NumberStyles.Any, CultureInfo.InvariantCulture, out e);
                    validEntry = validEntry & double.TryParse(records2[2], NumberStyles.Any, CultureInfo.InvariantCulture, out n);
                    validEntry = validEntry & double.TryParse(records2[3], NumberStyles.Any, CultureInfo.InvariantCulture, out r);

                    if (validEntry)
                    {
                        // Only two components are given here, so .cir records carry no depth.
                        Waypoint wp = new Waypoint(new EVector3D(e, n), null);
                        wp.EModel.Name = name;
                        wp.setRadius(r);

                        if (loadWPts != null)
                        {
                            if (loadWPts.Select(o => o.EModel.Name).ToList().Contains(wp.EModel.Name))
                            {
                                int index = loadWPts.Select(o => o.EModel.Name).ToList().IndexOf(wp.EModel.Name);
                                // Positions are stored in centimeters, so the meter values are
                                // multiplied by 100 before the existing point is moved.
                                loadWPts[index].SetPositionEND_cm(new EVector3D(e, n) * 100.0);
                                loadWPts[index].setRadius(r);
                                loadWPts[index].updateLivaeDataPosition();
                            }
                            else
                            {
                                AddWayPointFromLoop(wp);
                            }
                        }
                        else
                        {
                            AddWayPointFromLoop(wp);
                        }
                    }
                    
                }

            }
            
            Refresh();

            return true;
        }


        /// <summary>
        /// Reads field 5 as a palette index: the value is rounded to tenths and then divided by 10
        /// as an integer, so 3.96 → 40 → 4 and 3.94 → 39 → 3. Integer division truncates toward
        /// zero, so -0.5 → -5 → 0. Indices outside the palette leave the colour unchanged.
        /// </summary>
        private static void fetchColor(string[] wp2Record, Waypoint so)
        {
            if (wp2Record.Length <= 5)
            {
                return;
            }

            double uts;
            if (double.TryParse(wp2Record[5], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out uts))
            {
                int c = (int)Math.Round(uts * 10);
                int colorIndex = c / 10;

                if (0 <= colorIndex && colorIndex < HD_Waypoint_Colors.Length)
                {
                    // The palette entry has no alpha, so 0xFF000000 is OR-ed in to make the colour
                    // fully opaque.
                    so.WPColor = Color.FromArgb((int)(0xFF000000 | (uint)HD_Waypoint_Colors[colorIndex]));
                }
            }
        }


        /// <summary>
        /// Field 14 is read as a safety-zone radius; it needs at least 15 fields, and only positive
        /// values are applied, passed on without unit conversion.
        /// </summary>
        private static void fetchSafetyZone(string[] wp2Record, Waypoint so)
        {
            if (wp2Record.Length <= 14)
            {
                return;
            }

            double safetyZone_lm = 0.0;
            if (double.TryParse(wp2Record[14], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out safetyZone_lm))
            {
                if (safetyZone_lm > 0.0)
                    so.setRadius(safetyZone_lm);
            }
        }

        /// <summary>
        /// Loads a .wp2 file, where each record holds a name, easting, northing and depth in
        /// display units. These are converted to meters, and optional fields carry the colour, an
        /// ellipse and a safety zone. Name matches update existing points; the rest are appended.
        /// </summary>
        private bool loadWp2(string fn)
        {
            string[] records = File.ReadAllLines(fn);

            if (records == null)
            {
                return false;
            }

            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint))
            {
                return false;
            }

            List<Waypoint> loadWPts = this.getSelectables<Waypoint>();
            foreach(string rec in records)
            {
                if (rec == null)
                {
                    break;
                }
                string[] records2 = Alvetro.Utils.EUtil.SplitString(rec);

                if (records2.Length >= 4)
                {
                    double e, n, d;
                    string name = records2[0].Trim();

                    Boolean validEntry = true;
                    validEntry = validEntry & name.Length > 0;
                    validEntry = validEntry & double.TryParse(records2[1], NumberStyles.Any, CultureInfo.InvariantCulture, out e);
                    validEntry = validEntry & double.TryParse(records2[2], NumberStyles.Any, CultureInfo.InvariantCulture, out n);
                    validEntry = validEntry & double.TryParse(records2[3], NumberStyles.Any, CultureInfo.InvariantCulture, out d);

                    if (validEntry)
                    {
                        Waypoint wp = new Waypoint(new EVector3D(GlobalUnitScheme.GetXYValueInMeter(e), GlobalUnitScheme.GetXYValueInMeter(n), GlobalUnitScheme.GetZValueInMeter(d)), null);
                        wp.EModel.Name = name;

                        fetchColor(records2, wp);
                        fetchSafetyZone(records2, wp);


                        // Field 12 holds the ellipse: '#', the EEX/EEY/EEZ/EEA labels and spaces
                        // are removed, the rest is split on '$', and parts 1 to 3 are read as the
                        // X, Y and Z extents.
                        if (records2.Length >= 13)
                        {
                            double eex, eey, eez;
                            eex = 0;
                            eey = 0;
                            eez = 0;

                            string[] eellip = EUtil.SplitString(records2[12].Replace("#", "").Replace("EEX=", "").Replace("EEY=", "").Replace("EEZ=", "").Replace("EEA=", "").Replace(" ","").Trim(), "$");
                            
                            if (eellip.Length >= 4)
                            {
                                // Here && stops at the first failed parse, and any failure means
                                // no ellipse is set.
                                validEntry = validEntry && double.TryParse(eellip[1], NumberStyles.Number, CultureInfo.InvariantCulture, out eex);
                                validEntry = validEntry && double.TryParse(eellip[2], NumberStyles.Number, CultureInfo.InvariantCulture, out eey);
                                validEntry = validEntry && double.TryParse(eellip[3], NumberStyles.Number, CultureInfo.InvariantCulture, out eez);

                                if (validEntry)
                                {
                                    wp.SetEllipse(
                                        new EVector3D(
                                            GlobalUnitScheme.GetXYValueInMeter(eex),
                                            GlobalUnitScheme.GetXYValueInMeter(eey),
                                            GlobalUnitScheme.GetZValueInMeter(eez)
                                        )
                                    );
                                }
                            }

                        }

                        if (loadWPts != null)
                        {
                            // For a name match, the temporary waypoint is used only as a carrier:
                            // position, colour, safety zone and ellipses are copied onto the
                            // existing point, and the temporary one is discarded.
                            if (loadWPts.Select(o => o.EModel.Name).ToList().Contains(wp.EModel.Name))
                            {
                                int index = loadWPts.Select(o => o.EModel.Name).ToList().IndexOf(wp.EModel.Name);
                                loadWPts[index].SetPositionEND_cm(new EVector3D(GlobalUnitScheme.GetXYValueInMeter(e), GlobalUnitScheme.GetXYValueInMeter(n), GlobalUnitScheme.GetZValueInMeter(d)) * 100.0);
                                fetchColor(records2, loadWPts[index]);
                                fetchSafetyZone(records2, loadWPts[index]);
                                foreach (Ellipse el in wp.Ellipses)
                                {
                                    loadWPts[index].SetEllipse(el.Ellipse_m);
                                }
                                loadWPts[index].updateLivaeDataPosition();
                            }
                            else
                            {
                                AddWayPointFromLoop(wp);
                            }
                        }
                        else
                        {
                            AddWayPointFromLoop(wp);
                        }
                    }

                }

            }

            Refresh();

            return true;
        }

        /// <summary>
        /// Loads a .wpt file by position rather than by name: the k-th valid record renames and
        /// moves the k-th existing waypoint, extra records are appended, and existing waypoints
        /// beyond the last valid record are removed afterwards.
        /// </summary>
        public bool loadWpt(string fn, bool requireSave = true)
        {
            string[] records = File.ReadAllLines(fn);

            if (records == null)
            {
                return false;
            }

            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint))
            {
                return false;
            }

            List<Waypoint> loadWPts = this.getSelectables<Waypoint>();
            int wpCounter = 0;
            foreach(string rec in records)
            {
                if(rec == null)
                {
                    break;
                }

                string[] records2 = Alvetro.Utils.EUtil.SplitString(rec);

                // Only records with 3 to 5 fields are accepted; depth (field 3) and radius (field
                // 4) are optional and default to 0.
                if (records2.Length >= 3 && records2.Length <= 5)
                {
                    double e, n;
                    double d = 0, r = 0;

                    bool validEntry = true;
                    validEntry = validEntry & double.TryParse(records2[1], NumberStyles.Any, CultureInfo.InvariantCulture, out e);
                    validEntry = validEntry & double.TryParse(records2[2], NumberStyles.Any, CultureInfo.InvariantCulture, out n);
                    if (records2.Length >= 4)
                    {
                        validEntry = validEntry & double.TryParse(records2[3], NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                    }

                    if (records2.Length == 5)
                    {
                        validEntry = validEntry & double.TryParse(records2[4], NumberStyles.Any, CultureInfo.InvariantCulture, out r);
                    }

                    if (validEntry)
                    {
                        // The file holds display units; every value is converted to meters, and
                        // the radius uses the XY conversion.
                        e = GlobalUnitScheme.GetXYValueInMeter(e);
                        n = GlobalUnitScheme.GetXYValueInMeter(n);
                        d = GlobalUnitScheme.GetZValueInMeter(d);
                        r = GlobalUnitScheme.GetXYValueInMeter(r);

                        Waypoint wp = new Waypoint(new EVector3D(e, n, d), null);
                        wp.setRadius(r);
                        wp.EModel.Name = records2[0];

                        if (loadWPts.Count > 0 && wpCounter < loadWPts.Count)
                        {
                            loadWPts[wpCounter].Name = records2[0];
                            // The meter values are scaled by 100 because SetPositionEND_cm takes
                            // centimeters.
                            loadWPts[wpCounter].SetPositionEND_cm(new EVector3D(e*100, n*100, d * 100));

                        }
                        else 
                            AddWayPointFromLoop(wp);

                        // Only valid records advance the counter, so invalid lines do not shift
                        // the positional matching.
                        wpCounter += 1;

                    }

                }

            }

            if (wpCounter < loadWPts.Count)
            {
                // Removal runs from the end toward wpCounter, so the indices still to visit stay
                // valid: with 5 existing and 3 valid records, indices 4 and then 3 are removed.
                for (int i = loadWPts.Count - 1; i >= wpCounter; i--)
                {
                    RemoveChild(loadWPts[i] as ENMSelectable, RemoveEvents.OnlyRemove);
                }
            }


            Refresh();
            return true;
        }

        /// <summary>
        /// Same ID rule as AddWayPoint: keeps a set ID, otherwise uses the child count plus one. It
        /// adds without logging and without a refresh.
        /// </summary>
        public void AddWayPointFromLoop(Waypoint so)
        {
            int pos = m_Children.Count + 1;
            if (so.ID == -1)
            {
                so.ID = pos;
            }
            AddChildNoLog(so);
        }

        /// <summary>
        /// Two passes over the file. The XML pass makes sure there is one child per GUID element
        /// and records them in file order, and the root element's name becomes the type name for
        /// the serializer. The serializer pass then fills the children through ObjFac.
        /// </summary>
        private void ReadSerializedWaypointFromFile( string filepath)
        {
            GlobalSingleton.LogMessage("Reading Waypoint Properties");
            List<Waypoint> addedWaypoints = getSelectables<Waypoint>();
            List<Waypoint> filteredWaypoints = new List<Waypoint>();
            string fileType = "wp3";

            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (StreamReader sr = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var doc = XDocument.Load(sr);
                    List<XElement> propName = doc.Root?.Descendants("GUID").ToList();
                    fileType = doc.Root?.Name.LocalName;
                    if (propName != null)
                    {
                        foreach (XElement element in propName)
                        {
                            AddPlaceHolderWaypoint(element, addedWaypoints, filteredWaypoints);
                        }
                    }
                }
            }

            // A missing or unreadable path still leaves waypointProperties set, with an empty
            // list.
            waypointProperties = new WaypointProperties(filteredWaypoints, GUID, RevisionNumber);
            ESerializer Ser = new ESerializer(filepath);
            if (File.Exists(filepath))
            {
                // A RefManager shared under "refmanager" is reused if an outer load already
                // created one; only the call that created it removes it and runs apply, after its
                // own load has finished.
                ENMSelectable.RefManager rm = Alvetro.Common.Utils.Temp.get("refmanager", false) as ENMSelectable.RefManager;
                bool bNew = false;
                if (rm == null)
                {
                    rm = new ENMSelectable.RefManager();
                    Alvetro.Common.Utils.Temp.set("refmanager", rm);
                    bNew = true;
                }

                IObjectFactory objfac = GlobalSingleton.DataModel.objfac;
                // ObjFac hands out the existing children in order, so deserialized Waypoint
                // entries are written into the placeholders instead of new objects; the previous
                // factory is put back right after.
                GlobalSingleton.DataModel.objfac = new ObjFac(m_Children);
                Ser.Load(waypointProperties, fileType, GetDataModel());
                // Distinct drops repeated references to the same waypoint object in the loaded
                // list.
                waypointProperties.waypoints = waypointProperties.waypoints.Distinct().ToList();
                GlobalSingleton.DataModel.objfac = objfac;

                if (bNew)
                {
                    Alvetro.Common.Utils.Temp.remove("refmanager");
                    rm.apply();
                }
            }



            // With a remote service, the container takes its revision and GUID from the file, and
            // waypoints that were already loaded get their previous visibility back, matched by
            // GUID.
            if (SyncRoot.UsesRemoteService())
            {
                SetRevisionNumberOnRemoteControlledHMD(waypointProperties.ContainerRevisionNumber);
                SetGUID(waypointProperties.ContainerGuid);
                foreach (Waypoint waypoint in addedWaypoints) //To ensure all previously loaded WPs are visible
                {
                    Waypoint wp = getSelectables<Waypoint>().FirstOrDefault(o => o.GUID.Equals(waypoint.GUID));
                    if (wp != null)
                    {
                        wp.Visible = waypoint.Visible;
                    }
                }
            }

        }

        /// <summary>
        /// Ensures a child exists for one GUID element and adds it to filteredWps. An empty value
        /// gets a fresh GUID, and malformed text makes the Guid constructor throw.
        /// </summary>
        private void AddPlaceHolderWaypoint(XElement element, List<Waypoint> waypoints, List<Waypoint> filteredWps)
        {
            Guid guid;
            if (string.IsNullOrEmpty(element.Value))
            {
                guid = Guid.NewGuid();
            }
            else
            {
                guid = new Guid(element.Value); 
            }
            // A child that already has this GUID is reused as is.
            Waypoint wp = waypoints.FirstOrDefault(o => o.GUID.Equals(guid));
            if (wp == null)
            {
                wp = new Waypoint();
                // If the data model already holds an object with this GUID, the placeholder gets a
                // fresh one so that no two objects share a GUID.
                if (GlobalSingleton.DataModel.GetSelectableByGUID(guid) != null )
                {
                    guid = Guid.NewGuid();
                }
                wp.SetGUID(guid);
                AddWayPointFromLoop(wp);
            }
            filteredWps.Add(wp);
        }
        
        /// <summary>
        /// Writes the given waypoints with the container GUID and revision under the root type
        /// "wp3", but only if the target file is closed or absent; otherwise it logs and returns
        /// false.
        /// </summary>
        private bool SearializeWaypointToFile(List<Waypoint> v, string filepath)
        {
            WaypointProperties wpp = new WaypointProperties(v, this.GUID, RevisionNumber);
            ESerializer Ser = new ESerializer(filepath);
            if (SyncRoot.IsFileClosedOrNotExist(filepath))
            {
                // Same RefManager sharing as in loading, except that nothing is applied after a
                // save.
                ENMSelectable.RefManager rm = Alvetro.Common.Utils.Temp.get("refmanager", false) as ENMSelectable.RefManager;
                bool bNew = false;
                if (rm == null)
                {
                    rm = new ENMSelectable.RefManager();
                    Alvetro.Common.Utils.Temp.set("refmanager", rm);
                    bNew = true;
                }
                Ser.Save(wpp, "wp3", "");
                if (bNew)
                {
                    Alvetro.Common.Utils.Temp.remove("refmanager");
                }

                return true; 
            }

            GlobalSingleton.LogMessage("Failed to write metaData : File in use by another process ");
            return false;

        }

        /// <summary>
        /// Root object for the serialized waypoint format: container GUID, container revision and
        /// the waypoint list.
        /// </summary>
        public class WaypointProperties : ESerializable
        {

            public Guid ContainerGuid;
            public int ContainerRevisionNumber;
            public List<Waypoint> waypoints;

            public WaypointProperties(List<Waypoint> v, Guid g, int containerRevisionNumber)
            {
                ContainerGuid = g;
                waypoints = v;
                ContainerRevisionNumber = containerRevisionNumber;
            }

            /// <summary>
            /// Field order and tag names define the file layout that ReadSerializedWaypointFromFile
            /// reads back.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeGuid(ref this.ContainerGuid, "ContainerGuid", this.ContainerGuid);
                ser.SerializeInt(ref ContainerRevisionNumber, "ContainerRev");
                ser.SerializeList<Waypoint>(ref this.waypoints, "Waypoint");                
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName()
            {
                return "WaypointProperties";
            }
        }

        /// <summary>
        /// Writes easting, northing and depth as stored, without the display-unit conversion used
        /// for .wpt, then the name and one X,Y,Z triple per ellipse. The trailing comma is trimmed,
        /// so one ellipse gives 10.000,20.000,5.000,WP1,1.000,2.000,0.500.
        /// </summary>
        private void onSaveAsCsv()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportCsv))
            {
                return;
            }
 
            string fn = EFile.saveFileDialog("Waypoints (*.csv)|*.csv", null, null, null);
            if (fn == null)
            {
                return;
            }
            // A null writer from EFile.writeFile ends the export without the ready message.
            StreamWriter outFile = EFile.writeFile(fn);

            if (outFile == null)
            {
                return;
            }
            
            foreach (Waypoint so in this.getSelectables<Waypoint>())
            {
                string e = so.Easting.ToString("F3", CultureInfo.InvariantCulture);
                string n = so.Northing.ToString("F3", CultureInfo.InvariantCulture);
                string d = so.Depth.ToString("F3", CultureInfo.InvariantCulture);

                string ellips = "";

                foreach (Ellipse E in so.Ellipses)
                {
                    string ex = E.Ellipse_m.X.ToString("F3", CultureInfo.InvariantCulture);
                    string ey = E.Ellipse_m.Y.ToString("F3", CultureInfo.InvariantCulture);
                    string ez = E.Ellipse_m.Z.ToString("F3", CultureInfo.InvariantCulture);
                    ellips += ex + "," + ey + "," + ez + ",";
                }

                string line = e + "," + n + "," + d + "," + so.EModel.Name + "," + ellips;
                line = line.TrimEnd(',');
                outFile.WriteLine(line);
            }
            outFile.Close();
            EUtil.showFileReadyMessage(fn);
        }


        /// <summary>
        /// Writes one line per waypoint: easting and northing as stored, space-separated, followed
        /// by the quoted name; depth is not written.
        /// </summary>
        private void onSaveAsEvt()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportEvt))
            {
                return;
            }

            string fn = Alvetro.Utils.EFile.saveFileDialog("Waypoints for NaviPlot (*.evt)|*.evt", null, null, null);
            if (fn == null)
            {
                return;
            }
            StreamWriter outFile = Alvetro.Utils.EFile.writeFile(fn);

            if (outFile == null)
            {
                return;
            }

            foreach (Waypoint so in this.getSelectables<Waypoint>())
            {
                string e = so.Easting.ToString("F3", CultureInfo.InvariantCulture);
                string n = so.Northing.ToString("F3", CultureInfo.InvariantCulture);

                outFile.WriteLine(e + " " + n + " \"" + so.EModel.Name + "\"");
            }
            outFile.Close();
            EUtil.showFileReadyMessage(fn);
        }


        public override bool CanRemoveChild(ESelectable selectedObject)
        {
            return true;
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);
        }

        /// <summary>
        /// Writes a .txt file next to the waypoint file, with the same base name and replacing any
        /// existing file. Each waypoint that returns a table gets its name on one line, then one
        /// line per row with the first three columns separated by commas.
        /// </summary>
        public void ExportPositionalDataAttributesToFile()
        {
            string exportFolder = Path.GetDirectoryName(selFileInfo.filepath);
            if (exportFolder == null)
            {
                // With no directory to write to, the error is logged through MF_BeginInvoke and
                // nothing is written.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(delegate ()
                {
                    GlobalSingleton.LogError("Failed to export positional data attributes to file because export directory was null");
                }));
                return;
            }

            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }

            string filename = Path.GetFileNameWithoutExtension(selFileInfo.filepath);
            if (filename == null)
            {
                return;
            }

            string path = Path.Combine(exportFolder,
                filename + ".txt");

            using (StreamWriter outputFile = File.CreateText(path))
            {
                foreach (Waypoint wp in m_Children.OfType<Waypoint>())
                {
                    System.Data.DataTable dataTable = wp.GetPositionalAttributeTableForViewing();
                    if (dataTable != null)
                    {
                        outputFile.WriteLine($"{wp.Name ?? ""}");
                        foreach (DataRow row in dataTable.Rows)
                        {
                            outputFile.WriteLine(string.Format("{0},{1},{2}", row[0], row[1], row[2]));
                        }
                    }
                }
            }

            Alvetro.Utils.EUtil.showFileReadyMessage(path, "File Exported", true, false);
        }

        /// <summary>
        /// Builds track records from the waypoint children using parameters from the user; a
        /// cancelled dialog returns null and stops here.
        /// </summary>
        public void WaypointsToTrack()
        {
            CreateTrackParameters parameters = CreateTrackParameters.FromUser();
            if (parameters == null)
            {
                return;
            }

            List<TrackRecord> track = ETrack.createTrackDataFromWaypoints(m_Children.OfType<Waypoint>(), parameters);

            ETrack selected_track = null;

            // The track is matched by this container's name; if several tracks share that name,
            // the last one found is used.
            foreach (ETrack pt in GlobalSingleton.DataModel.getSelectables<ETrack>())
            {
                if (pt.EModel.Name == this.Name)
                {
                    selected_track = pt;
                }
            }

            if (selected_track == null)
            {
                GlobalSingleton.DataModel.addTrackData(track, this.Name);
                return;
            }

            // An existing track is emptied and refilled, not replaced, so it keeps its place and
            // identity.
            selected_track.Clear();
            selected_track.addData(track);
        }

        /// <summary>
        /// Returns this container whatever type name is asked for.
        /// </summary>
        public ESerializable CreateSerializable(string sTypeName)
        {
            return this;
        }

        /// <summary>
        /// Object factory installed during a serialized load so that Waypoint entries reuse
        /// existing children in sequence.
        /// </summary>
        public class ObjFac : IObjectFactory
        {
            /// <summary>
            /// Index of the next child to hand out; it only moves forward, so each child is given
            /// out at most once.
            /// </summary>
            private int i;
            private ArrayList m_Children;

            public ObjFac(ArrayList m_Children)
            {
                this.m_Children = m_Children;
            }

            public ESerializable CreateSerializable(string sTypeName, string guid)
            {
                // For any type other than Waypoint, the data model's factory is cleared while the
                // data model creates the object, so that creation does not come back into this
                // factory; it is then restored.
                if (sTypeName != Waypoint.s_GetTypeName())
                {
                    IObjectFactory of = GlobalSingleton.DataModel.objfac;
                    GlobalSingleton.DataModel.objfac = null;
                    ESerializable ser = GlobalSingleton.DataModel.CreateSerializable(sTypeName, guid);
                    GlobalSingleton.DataModel.objfac = of;
                    return ser;
                }

                // Once all children have been handed out, further Waypoint entries get null.
                if (i >= m_Children.Count)
                {
                    return null;
                }



                // The guid argument is ignored for waypoints: children are matched by order alone,
                // and a non-serializable child yields null.
                return m_Children[i++] as ESerializable;
            }
        }

        /// <summary>
        /// Builds a GeoJSON FeatureCollection by string concatenation, with the container name as a
        /// property and each waypoint's own feature text joined by commas, none after the last.
        /// </summary>
        public string GetGeoJsonCoordinates(double minSegmentLength_m)
        {
            string coords = "{ \"type\": \"FeatureCollection\",\"properties\": " +
                    "{" +
                    $"\"Name\": \"{Name}\"" +
                    "}," +
                    $"\"features\": [";

            List<Waypoint> waypoints = getSelectables<Waypoint>();
            for (int i = 0; i < waypoints.Count; i++)
            {
                Waypoint waypoint = waypoints[i];
                coords += waypoint?.GetGeoJsonCoordinates(minSegmentLength_m) + (i == waypoints.Count - 1 ? "" : ",");
            }

            coords += "]}";

            return coords;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // These toggles are bound by member name to the E3DLink items of this container.
            MultiBoolProperty<E3DLink> showAxises = new MultiBoolProperty<E3DLink>("Show axises", this, "ShowAxises");
            MultiBoolProperty<E3DLink> showName = new MultiBoolProperty<E3DLink>("Show name", this, "ShowName");
            MultiBoolProperty<E3DLink> clusterLabels = new MultiBoolProperty<E3DLink>("Cluster labels", this, "ClusterLabels");

            // The second argument must match the WPColor and WPLabelColor property names, so
            // renaming those properties breaks these entries.
            dgc.addColor("Colors", "WPColor", "Color of waypoint spheres");
            dgc.addColor("Labels Color", "WPLabelColor", "Color of waypoint labels");

            dgc.addClass(showAxises);
            dgc.addClass(showName);
            dgc.addClass(clusterLabels);
        }

        /// <summary>
        /// Dialog model for creating a waypoint: a name, a position editor whose format and source
        /// are restored from recent settings, and an optional orientation taken from the view.
        /// </summary>
        public class NewWaypointSettings : Host
        {
            public string name;
            public ENBrick position;
            /// <summary>
            /// Static, so the choice is shared by all instances and persists between dialogs in the
            /// same session.
            /// </summary>
            public static bool copyOrientationfromCamera;
            public NewWaypointSettings(string name, EVector3D p_m)
            {
                const int brickFlags = 15;
                this.name = name;
                this.position = new ENBrick(p_m, brickFlags);
                // Format and source are restored from the recent-settings store with 0 as the
                // default; SetRecentSettings writes them back.
                int cp = Alvetro.Utils.Recent.getInt("PositionFormat", 0);
                this.position.SetFormat(cp);
                cp = Alvetro.Utils.Recent.getInt("WaypointSource", 0);
                this.position.SetSource(cp, 2);
            }

            public virtual void ExposeGui(AutoControl.Handler v)
            {
                v.String("Name", ref this.name, null, true, null);
                // The orientation checkbox appears only for source 2; any other source clears the
                // shared flag so GetOrientation returns null.
                if (this.position.GetSource() == 2) {
                    v.Check("Orientation from view", ref NewWaypointSettings.copyOrientationfromCamera);
                } else {
                    NewWaypointSettings.copyOrientationfromCamera = false;
                }

                this.position.ExposeGui(v);
            }
            public void SetRecentSettings()
            {
                Alvetro.Utils.Recent.setInt("PositionFormat", this.position.GetFormat());
                Alvetro.Utils.Recent.setInt("WaypointSource", this.position.GetSource());
            }

            public EVector3D GetLocation()
            {
                return this.position.p;
            }

            /// <summary>
            /// Returns null unless copying from the view is enabled and a camera exists; otherwise
            /// it returns roll 0 with the camera's X and Z angles in degrees as pitch and heading.
            /// </summary>
            public EVector3D GetOrientation()
            {
                if (!copyOrientationfromCamera) return null;
                ECamera c = GlobalSingleton.glp?.Camera;
                    
                EVector3D angles = null;
                if (c != null)
                {
                    angles = new EVector3D(0, c.XAngle_deg, c.ZAngle_deg);
                }
                
                return angles;
            }
        }
    }
}
