/*
 * Reads a delimited text file of pipe survey rows into an EPipeLine and four seabed flag lines.
 * ImportTemplate holds the chosen column names, shows them in a property grid and persists them.
 * ImportableBuilder creates that template and a new pipe already attached to the pipes manager.
 * LoadFromTemplate parses each line into a PipeRecord, drops rows without a position, fills
 * missing depths and recomputes headings. It then hands the list to createPipeFromRecords, which
 * scales values into the _cm lists and places the marker points. fromRecords runs the same build
 * for records made in code, as the test routines do.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NaviModel
{
    public class PipeImporter : Importable
    {
        /// <summary>
        /// Target pipe from the builder; LoadFromTemplate fills it in place instead of returning a
        /// new one.
        /// </summary>
        EPipeLine pipe;

        public PipeImporter(EPipeLine pipe)
        {
            this.pipe = pipe;
        }

        /// <summary>
        /// Each m_s field stores the file column name that LoadFromTemplate passes to ParseDouble
        /// for one record value; the attributed properties below only expose these fields to the
        /// grid.
        /// </summary>
        public class ImportTemplate : EImportTemplate, dynamicGridContent.IPropertyHost
        {
            // #pipe definitions
            public string m_sE = "";
            public string m_sN = "";
            public string m_sZ = "";
            public string m_sKP = "";
            public string m_sHeading = "";

            // #seabed marker defintions
            public string m_sRI_x = "";
            public string m_sRI_z = "";

            /// <summary>
            /// Each marker has an _x column, read as a signed sideways offset from the pipe, and a
            /// _z column, read as an absolute depth; addFlag scales both by 100.
            /// </summary>
            public string m_sRO_x = "";
            public string m_sRO_z = "";

            public string m_sLI_x = "";
            public string m_sLI_z = "";

            public string m_sLO_x = "";
            public string m_sLO_z = "";

            /// <summary>
            /// One diameter for the whole import, edited through the Diameter property.
            /// createPipeFromRecords adds half of it to every point depth and passes it to
            /// setDiameterGeneral; Serialize defaults it to 0.5.
            /// </summary>
            public double diameter_m;
            /// <summary>
            /// When true, fixpos treats the E and N columns as longitude and latitude in degrees
            /// and converts them to easting and northing before the row is kept.
            /// </summary>
            public bool m_bGeographic = false;

            /// <summary>
            /// The numeric prefixes decide the order of these two categories when GetDynamicGrid
            /// sorts by category text.
            /// </summary>
            const string pp = "1 Pipe";
            const string ff = "2 Seabed markers";

            #region dynamicgrid
            [DisplayName("X")]
            [Category(pp)]
            [PropertyOrder(0)]
            [Description("Top of pipe x column")]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [DisplayName("Y")]
            [Category(pp)]
            [PropertyOrder(1)]
            [Description("Top of pipe y column")]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [DisplayName("Z")]
            [Category(pp)]
            [PropertyOrder(2)]
            [Description("Top of pipe depth column")]
            public string Depth { get { return m_sZ; } set { m_sZ = value; } }

            [DisplayName("KP")]
            [Category(pp)]
            [PropertyOrder(5)]
            [Description("")]
            public string KP { get { return m_sKP; } set { m_sKP = value; } }

            [DisplayName("Heading")]
            [Category(pp)]
            [PropertyOrder(6)]
            [Description("")]
            public string Heading { get { return m_sHeading; } set { m_sHeading = value; } }

            /// <summary>
            /// Shown as text: the getter formats diameter_m with the XY unit, and the setter parses
            /// the typed text back into diameter_m through ParseWithXYUnit.
            /// </summary>
            [DisplayName("Diameter")]
            [Category(pp)]
            [PropertyOrder(7)]
            [Description("")]
            public string Diameter { get { return diameter_m.FormatWithXYUnit(true); } set { EUtil.ParseWithXYUnit(value, ref diameter_m, 1.0); } }

            [DisplayName("Lat/Long")]
            [Category("Geodesy")]
            [PropertyOrder(0)]
            [Description("If the file you are importing is geographical coordinates, in degrees.")]
            public bool damnedshit { get { return m_bGeographic; } set { m_bGeographic = value; } }

            #endregion dynamicgrid

            #region dynamicgrid
            [DisplayName("Left Outer dX")]
            [Category(ff)]
            [PropertyOrder(0)]
            [Description("")]
            public string LeftOuter_x { get { return m_sLO_x; } set { m_sLO_x = value; } }
            [DisplayName("Left Outer Z")]
            [Category(ff)]
            [PropertyOrder(1)]
            [Description("")]
            public string LeftOuter_z { get { return m_sLO_z; } set { m_sLO_z = value; } }

            [DisplayName("Left Inner dX")]
            [Category(ff)]
            [PropertyOrder(2)]
            [Description("")]
            public string LeftInner_x { get { return m_sLI_x; } set { m_sLI_x = value; } }
            [DisplayName("Left Inner Z")]
            [Category(ff)]
            [PropertyOrder(3)]
            [Description("")]
            public string LeftInner_z { get { return m_sLI_z; } set { m_sLI_z = value; } }

            [DisplayName("Right Inner dX")]
            [Category(ff)]
            [PropertyOrder(4)]
            [Description("")]
            public string RightInner_x { get { return m_sRI_x; } set { m_sRI_x = value; } }
            [DisplayName("Right Inner Z")]
            [Category(ff)]
            [PropertyOrder(5)]
            [Description("")]
            public string RightInner_z { get { return m_sRI_z; } set { m_sRI_z = value; } }

            [DisplayName("Right Outer dX")]
            [Category(ff)]
            [PropertyOrder(6)]
            [Description("")]
            public string RightOuter_x { get { return m_sRO_x; } set { m_sRO_x = value; } }
            [DisplayName("Right Outer Z")]
            [Category(ff)]
            [PropertyOrder(7)]
            [Description("")]
            public string RightOuter_z { get { return m_sRO_z; } set { m_sRO_z = value; } }
            #endregion dynamicgrid

            public ImportTemplate() : base(null)
            {
            }

            /// <summary>
            /// One row per property of the region above, grouped by category and ordered by
            /// PropertyOrder, with its display name and description.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Only properties declared on ImportTemplate and carrying PropertyOrder are
                // listed; sorting is by category text first, then by PropertyOrder inside each
                // category.
                var rows = TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>()
                    .Where(p => p.ComponentType == typeof(ImportTemplate) && p.Attributes[typeof(PropertyOrderAttribute)] != null)
                    .OrderBy(p => p.Category).ThenBy(p => ((PropertyOrderAttribute)p.Attributes[typeof(PropertyOrderAttribute)]).Order);
                foreach (PropertyDescriptor p in rows)
                {
                    dgc.addCategory(p.Category);
                    // The Lat/Long flag is the only bool property among these, so it alone becomes
                    // a checkbox row; each column property becomes a text row bound by its
                    // property Name.
                    if (p.PropertyType == typeof(bool))
                        dgc.addBool(p.DisplayName, p.Name, p.Description);
                    else
                        dgc.addString(p.DisplayName, p.Name, p.Description);
                }
            }

            /// <summary>
            /// Registers each chosen column name under a fixed label: pipe values first, then the
            /// four marker X columns and the four marker Z columns, with heading last.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                // #pipe definitions
                cl.Add(m_sE, "TOP X");
                cl.Add(m_sN, "TOP Y");
                cl.Add(m_sZ, "TOP Z");
                cl.Add(m_sKP, "KP");

                // #seabed marker defintions
                cl.Add(m_sRI_x, "Right Inner X");
                cl.Add(m_sRO_x, "Right Outer X");
                cl.Add(m_sLI_x, "Left Inner X");
                cl.Add(m_sLO_x, "Left Outer  X");

                // #seabed marker defintions
                cl.Add(m_sRI_z, "Right Inner Z");
                cl.Add(m_sRO_z, "Right Outer Z");
                cl.Add(m_sLI_z, "Left Inner Z");
                cl.Add(m_sLO_z, "Left Outer Z");

                cl.Add(m_sHeading, "Heading");
            }

            /// <summary>
            /// Base state goes first, then each column name under a short key. A template stored
            /// without one of these keys reads back the default given here: empty column, diameter
            /// 0.5, geographic false.
            /// </summary>
            public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                base.Serialize(ser);

                ser.SerializeString(ref m_sE, "E", "");
                ser.SerializeString(ref m_sN, "N", "");
                ser.SerializeString(ref m_sZ, "Z", "");
                ser.SerializeString(ref m_sKP, "KP", "");
                ser.SerializeString(ref m_sHeading, "Heading", "");
                ser.SerializeDouble(ref diameter_m, "Diameter", 0.5);

                ser.SerializeString(ref m_sRI_x, "RIX", "");
                ser.SerializeString(ref m_sRO_x, "ROX", "");
                ser.SerializeString(ref m_sLI_x, "LIX", "");
                ser.SerializeString(ref m_sLO_x, "LOX", "");

                ser.SerializeString(ref m_sRI_z, "RIZ", "");
                ser.SerializeString(ref m_sRO_z, "ROZ", "");
                ser.SerializeString(ref m_sLI_z, "LIZ", "");
                ser.SerializeString(ref m_sLO_z, "LOZ", "");

                ser.SerializeBool(ref m_bGeographic, "Geographic", false);
            }

        }

        /// <summary>
        /// Factory for this import: GetObjectName labels it, CreateImportableTemplate supplies
        /// empty settings, and CreateImportableInstance supplies the receiving pipe.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName()
            {
                return "Pipe";
            }

            public override EImportTemplate CreateImportableTemplate()
            {
                return new PipeImporter.ImportTemplate();
            }

            public override Importable CreateImportableInstance()
            {
                // The new pipe joins the pipes manager before any file is read, so it is present
                // even if LoadFromTemplate later reads no rows.
                var pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
                GlobalSingleton.DataModel.GetPipesManager(true).AddChild(pipe);

                return new PipeImporter(pipe);
            }
        }

        /// <summary>
        /// One parsed file row. Every value starts as NaN, so a column that was not read can be
        /// detected later by fixpos, fixz and finish.
        /// </summary>
        public class PipeRecord
        {
            public double top_e = double.NaN;
            public double top_n = double.NaN;
            public double top_z = double.NaN;
            public double kp = double.NaN;
            public double heading = double.NaN;
            public double dcc = double.NaN;
            /// <summary>
            /// Marker slots in order left outer, left inner, right inner, right outer, matching the
            /// flags array built in createPipeFromRecords.
            /// </summary>
            public flag[] llrr = new flag[4];

            /// <summary>
            /// Each slot needs an instance before LoadFromTemplate writes pr.llrr[k].dx through
            /// out; writing into a null slot would throw.
            /// </summary>
            public PipeRecord()
            {
                llrr[0] = new flag();
                llrr[1] = new flag();
                llrr[2] = new flag();
                llrr[3] = new flag();
            }

            internal bool hasEN()
            {
                return !double.IsNaN(top_e) && !double.IsNaN(top_n);
            }
            public EVector3D getPosition()
            {
                return new EVector3D(top_e, top_n, top_z);
            }

            bool valid_en()
            {
                if (double.IsNaN(top_e)) return false;
                if (double.IsNaN(top_n)) return false;
                return true;
            }

            /// <summary>
            /// Returns false, so the row is dropped, when easting or northing is NaN. With
            /// geographic set, top_e and top_n are read as longitude and latitude and replaced by
            /// the project geodesy's easting and northing; top_z is left as read.
            /// </summary>
            internal bool fixpos(bool geographic)
            {
                if (!valid_en()) return false;
                if (geographic)
                {
                    var gd = GlobalSingleton.DataModel.GetGeodesy();
                    var lonlat = new EVector2D(top_e, top_n);
                    var en = gd.LonLat2EN_m(lonlat);
                    top_e = en.x;
                    top_n = en.y;
                }
                return true;
            }
        }

        /// <summary>
        /// A marker point: dx is a sideways offset along the heading-derived vector, and z is an
        /// absolute depth; both are scaled by 100 in addFlag.
        /// </summary>
        public class flag
        {
            public double dx;
            public double z;

            public flag() { }
            public flag(double dx, double z)
            {
                this.dx = dx;
                this.z = z;
            }
        }

        /// <summary>
        /// Fills the pipe given to the constructor. After reading, fixz runs before fixheading
        /// because fixheading works from getPosition, which includes top_z. Both run before
        /// createPipeFromRecords uses the headings to place markers.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, String sFile)
        {
            var template = (ImportTemplate)it;

            var sr2 = EFile.readTextFile(sFile, false, null);
            List<PipeRecord> list = new List<PipeRecord>();
            while (true)
            {
                string line = sr2.ReadLine();

                if (line == null)
                {
                    break;
                }

                string[] sLine = template.SplitLine(line);

                PipeRecord pr = new PipeRecord();
                // Each value falls back to NaN when its column cannot be read, and later steps
                // treat NaN as missing.
                template.ParseDouble(sLine, template.m_sE, out pr.top_e, double.NaN);
                template.ParseDouble(sLine, template.m_sN, out pr.top_n, double.NaN);
                template.ParseDouble(sLine, template.m_sZ, out pr.top_z, double.NaN);
                template.ParseDouble(sLine, template.m_sKP, out pr.kp, double.NaN);
                template.ParseDouble(sLine, template.m_sHeading, out pr.heading, double.NaN);
                template.ParseDouble(sLine, template.m_sLO_x, out pr.llrr[0].dx, double.NaN);
                template.ParseDouble(sLine, template.m_sLO_z, out pr.llrr[0].z, double.NaN);
                template.ParseDouble(sLine, template.m_sLI_x, out pr.llrr[1].dx, double.NaN);
                template.ParseDouble(sLine, template.m_sLI_z, out pr.llrr[1].z, double.NaN);
                template.ParseDouble(sLine, template.m_sRI_x, out pr.llrr[2].dx, double.NaN);
                template.ParseDouble(sLine, template.m_sRI_z, out pr.llrr[2].z, double.NaN);
                template.ParseDouble(sLine, template.m_sRO_x, out pr.llrr[3].dx, double.NaN);
                template.ParseDouble(sLine, template.m_sRO_z, out pr.llrr[3].z, double.NaN);

                // Any line whose easting or northing comes out NaN is left out of the list here.
                if (pr.fixpos(template.m_bGeographic))
                {
                    list.Add(pr);
                }
            }
            sr2.Close();
            fixz(list);
            // Replaces every heading, including one read from the Heading column, with one derived
            // from the positions.
            fixheading(list);

            // flagSettings is null when the data model or project settings are absent; it only
            // reaches GetColorfromFlagType in finish.
            createPipeFromRecords(pipe, list, template.diameter_m, GlobalSingleton.DataModel?.projectSettings?.flagSettings);
        }

        /// <summary>
        /// Builds a pipe from records prepared elsewhere. Unlike LoadFromTemplate, it skips fixz
        /// and fixheading, so the records' own depths and headings are used. The pipe is not
        /// attached to any manager, so the caller must add it.
        /// </summary>
        public static EPipeLine fromRecords(List<PipeRecord> v, double diameter_m)
        {
            EPipeLine pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            createPipeFromRecords(pipe, v, diameter_m, GlobalSingleton.DataModel?.projectSettings?.flagSettings);
            return pipe;
        }

        /// <summary>
        /// For each record, appends to four parallel pipe lists (points, KP, point type, dirty
        /// flag), which must stay the same length. It also adds one point to each of the four flag
        /// lines.
        /// </summary>
        private static void createPipeFromRecords(EPipeLine pipe, List<PipeRecord> v, double diameter_m, ProjectSettings.FlagSettings fs)
        {
            var flags = new EFlagLine[] {
                createFlagline(pipe, EDigitizedLine.Types.LeftSeabedOuter),
                createFlagline(pipe, EDigitizedLine.Types.LeftSeabedInner),
                createFlagline(pipe, EDigitizedLine.Types.RightSeabedInner),
                createFlagline(pipe, EDigitizedLine.Types.RightSeabedOuter)
            };

            for (int i = 0; i < v.Count; i++)
            {
                var d = v[i];
                // Values are scaled by 100 into the _cm list, and half the diameter is added to
                // depth. For example, top_z 2 with diameter 1 gives z = 200 + 50 = 250.
                var pos = new EVector3D();
                pos.x = d.top_e * 100.0;
                pos.y = d.top_n * 100.0;
                pos.z = d.top_z * 100.0 + diameter_m / 2.0 * 100.0;
                pipe.m_vPoints_cm.Add(pos);
                pipe.m_vKPList.Add(d.kp);
                pipe.m_vPointList_Types.Add("Unknown");
                pipe.m_vDirtyPointList.Add(false);
                // r comes from the record heading through hatcw and is shared by all four markers
                // of this row.
                EVector3D r = new EVector3D(d.heading).hatcw();
                for (int j = 0; j < 4; j++)
                {
                    addFlag(pos, flags[j], r, d.llrr[j]);
                }

            }

            // Diameter and polyline are set only after every point exists.
            pipe.setDiameterGeneral(diameter_m);
            pipe.m_polyline.SetPoints(pipe.m_vPoints_cm, 0.01);

            var pointCount = pipe.m_vPoints_cm.Count;
            // One PipeInformation per point, each starting with quality OK. calculateFlexionAt
            // runs in this second loop, after the full point list, polyline and diameter are set
            // and after its own slot is filled.
            pipe.m_PipeInformation = new EPipeLine.PipeInformation[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                pipe.m_PipeInformation[i] = new EPipeLine.PipeInformation();
                pipe.m_PipeInformation[i].m_sQuality = "OK";
                pipe.calculateFlexionAt(i);
            }

            pipe.SetBoundingBox();

            // Flag lines are finished last. finish reads the pipe colour and skips lines that have
            // no depths.
            foreach (var f in flags)
            {
                finish(f, fs);
            }
        }

        /// <summary>
        /// Three cases. With no NaN depths, the list is left alone. With all depths NaN, every
        /// depth becomes 0. With a mix, depths are copied out, InterpolateInvalid_z fills the NaN
        /// entries, and the results are written back by index.
        /// </summary>
        private void fixz(List<PipeRecord> v)
        {
            if (!v.Any(k => double.IsNaN(k.top_z))) return;
            if (v.All(k => double.IsNaN(k.top_z)))
            {
                foreach (var r in v)
                {
                    r.top_z = 0;
                }
                return;
            }
            var vz = v.Select(k => k.top_z).ToList();
            Geometry.InterpolateInvalid_z(vz, double.NaN);
            for (int i = 0; i < v.Count; i++)
            {
                v[i].top_z = vz[i];
            }
        }

        /// <summary>
        /// Sets each heading to the heading of the normalised vector that Geometry.getNormal
        /// returns at that index of the position list.
        /// </summary>
        private void fixheading(List<PipeRecord> v)
        {
            var points = v.Select(k => k.getPosition()).ToList();
            for (int i = 0; i < v.Count; i++)
            {
                v[i].heading = Geometry.getNormal(points, i).hat().heading_deg();
            }
        }

        /// <summary>
        /// Each line gets its own empty point and dirty lists; it refers to the pipe but only
        /// becomes its child in finish.
        /// </summary>
        private static EFlagLine createFlagline(EPipeLine pipe, EDigitizedLine.Types type)
        {
            return new EFlagLine(pipe)
            {
                m_vPointList_cm = new Alvetro.Utils.trackedList<EVector3D>("flagline"),
                m_vDirtyPointList = new List<bool>(),
                m_type = type
            };
        }

        /// <summary>
        /// The marker starts at the pipe point and moves dx×100 along r; its z is then replaced by
        /// the marker's own depth×100, so depth is absolute, not relative to the pipe. With dx -8,
        /// the point moves 800 against r.
        /// </summary>
        private static void addFlag(EVector3D pipepos, EFlagLine flag, EVector3D r, flag ff)
        {
            var lo = pipepos + r * ((ff.dx) * 100.0);
            lo.z = ff.z * 100.0;
            flag.m_vPointList_cm.Add(lo);
            flag.m_vDirtyPointList.Add(false);
        }

        /// <summary>
        /// Empty flag lines, and lines whose points all lack a depth, are skipped, so a file with
        /// no marker columns adds no flag children to the pipe.
        /// </summary>
        private static void finish(EFlagLine f, ProjectSettings.FlagSettings fs)
        {
            if (f.m_vPointList_cm.All(p => double.IsNaN(p.z))) return;
            f.m_polyline = new CaltaTec.EPolyline3D();
            f.m_polyline.SetPoints(f.m_vPointList_cm, 0.01);

            // Colour comes from the pipe colour, the line type and the flag settings. It is
            // applied to the polyline and updated before the line joins the pipe.
            f.m_nColor = EPipeLineSaveLoad.GetColorfromFlagType(f.m_pipe.m_aColor, f.m_type, fs);
            f.m_polyline.SetColor((uint)f.m_nColor);
            f.m_polyline.Update();
            f.m_pipe.AddChild(f);
        }

        public string GetFolderTypeName()
        {
            return null;
        }

        #region testcode

        /// <summary>
        /// Builds a three-point pipe by hand at one easting, filling the same parallel lists as
        /// createPipeFromRecords. It adds one left inner flag line at x 9900, 100 below the pipe's
        /// x, and then adds the pipe to the pipes manager.
        /// </summary>
        public static void s_onPipeTest(ENMSelectable.logWindowParams parameters)
        {
            EPipeLine pipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            pipe.setDiameterGeneral(.5);
            pipe.m_vPoints_cm.Add(new EVector3D(10000, 1000, 0));
            pipe.m_vPoints_cm.Add(new EVector3D(10000, 1100, 0));
            pipe.m_vPoints_cm.Add(new EVector3D(10000, 1200, 0));
            pipe.m_vPointList_Types.Add("");
            pipe.m_vPointList_Types.Add("");
            pipe.m_vPointList_Types.Add("");
            pipe.m_vDirtyPointList.Add(false);
            pipe.m_vDirtyPointList.Add(false);
            pipe.m_vDirtyPointList.Add(false);
            pipe.m_vKPList.Add(0);
            pipe.m_vKPList.Add(0.001);
            pipe.m_vKPList.Add(0.002);
            pipe.m_polyline.SetPoints(pipe.m_vPoints_cm, 0.01);

            pipe.m_PipeInformation = new EPipeLine.PipeInformation[pipe.m_vPoints_cm.Count];
            pipe.m_PipeInformation[0] = new EPipeLine.PipeInformation();
            pipe.m_PipeInformation[1] = new EPipeLine.PipeInformation();
            pipe.m_PipeInformation[2] = new EPipeLine.PipeInformation();
            pipe.m_PipeInformation[0].m_sQuality = "OK";
            pipe.m_PipeInformation[1].m_sQuality = "OK";
            pipe.m_PipeInformation[2].m_sQuality = "OK";

            pipe.SetBoundingBox();

            EFlagLine flagline = new EFlagLine(pipe);
            flagline.m_vPointList_cm = new Alvetro.Utils.trackedList<EVector3D>("flagline");
            flagline.m_vDirtyPointList = new List<bool>();
            flagline.m_vPointList_cm.Add(new EVector3D(9900, 1000, 0));
            flagline.m_vPointList_cm.Add(new EVector3D(9900, 1100, 0));
            flagline.m_vPointList_cm.Add(new EVector3D(9900, 1200, 0));
            flagline.m_vDirtyPointList.Add(false);
            flagline.m_vDirtyPointList.Add(false);
            flagline.m_vDirtyPointList.Add(false);
            flagline.m_type = EDigitizedLine.Types.LeftSeabedInner;
            flagline.m_polyline = new CaltaTec.EPolyline3D();
            flagline.m_polyline.SetPoints(flagline.m_vPointList_cm, 0.01);
            flagline.m_nColor = EPipeLineSaveLoad.GetColorfromFlagType(pipe.m_aColor, flagline.m_type, GlobalSingleton.DataModel?.projectSettings?.flagSettings);
            flagline.m_polyline.SetColor((uint)flagline.m_nColor);
            flagline.m_polyline.Update();
            pipe.AddChild(flagline);

            GlobalSingleton.DataModel.GetPipesManager(true).AddChild(pipe);
        }

        /// <summary>
        /// Makes 100 records one unit apart in northing, with markers at ±1 and ±8. It builds them
        /// through fromRecords with diameter 1, so headings stay 0, then adds the pipe and saves it
        /// to a fixed file.
        /// </summary>
        public static void s_onPipeSaveTest(ENMSelectable.logWindowParams parameters)
        {
            List<PipeRecord> v = new List<PipeRecord>();
            for (int i = 0; i < 100; i++)
            {
                var p = new PipeRecord();
                p.top_e = 500;
                p.top_n = 100 + i;
                p.top_z = 2;
                p.heading = 0;
                p.kp = 0;
                p.llrr[0].dx = -8;
                p.llrr[0].z = 2;
                p.llrr[1].dx = -1;
                p.llrr[1].z = 2;
                p.llrr[2].dx = 1;
                p.llrr[2].z = 2;
                p.llrr[3].dx = 8;
                p.llrr[3].z = 2;
                v.Add(p);
            }
            var pl = fromRecords(v, 1);
            GlobalSingleton.DataModel.GetPipesManager(true).AddChild(pl);
            EPipeLineSaveLoad.Save(pl, @"c:\temp\test.eff");
        }
        #endregion testcode

    }
}
