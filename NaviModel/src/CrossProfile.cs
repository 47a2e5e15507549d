/*
 * Imports a text file of cross-section scans into 3D polylines and draws them. Each row gives a
 * position as easting and northing, a heading, an optional scan point counter and a run of
 * alternating Dx/Dz columns. LoadFromTemplate turns each Dx/Dz pair into a point offset across the
 * heading from that position, with its height taken as absolute or from a reference depth column,
 * and stores one polyline per row. ImportTemplate holds and serializes the column choices,
 * ImportableBuilder hands the import framework a template and an empty profile, and DrawGL draws
 * whatever the last load stored.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ProjectTree;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class EFormats
    {
        public class CrossProfile : ETopping, Importable
        {
            public static string s_GetTypeName() { return "CrossProfileFormat"; }
            public override string GetTypeName() { return s_GetTypeName(); }           

            /// <summary>
            /// One polyline per row that yielded at least one valid pair, in file order; cleared
            /// and refilled by LoadFromTemplate and read by DrawGL.
            /// </summary>
            private List<EPolyline3D> m_PolyLines = new List<EPolyline3D>();
                                
            public CrossProfile()
            {               
                EModel.Name = "Cross Profile";
            }

             ///<summary>
            ///Importable interface
            ///</summary>
            public class ImportTemplate : EImportTemplate
            {
                /// <summary>
                /// Column selectors as set by the user; each split row is resolved against them
                /// through ParseDouble, ParseInt and CommandToIndex, and an empty string is the
                /// starting value.
                /// </summary>
                public string m_iE = "", m_iN = "", m_iH = "", m_iRd = "";
                public string m_iDx = "", m_iDz = "", m_iNr = "";
                public bool m_bAbsoluteDepth = true;
                /// <summary>
                /// Consulted only when m_bAbsoluteDepth is false; it decides whether Dz is added to
                /// or subtracted from the reference depth.
                /// </summary>
                public bool m_bPositiveDownwards = false;

                public ImportTemplate() : base(null) { }

                [System.ComponentModel.DisplayName("Easting")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(0), System.ComponentModel.Description("Easting Column")]
                public string Easting { get => m_iE; set => m_iE = value; }

                [System.ComponentModel.DisplayName("Northing")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(1), System.ComponentModel.Description("Northing Column")]
                public string Northing { get => m_iN; set => m_iN = value; }

                [System.ComponentModel.DisplayName("Heading")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(2), System.ComponentModel.Description("Heading Column")]
                public string Heading { get => m_iH; set => m_iH = value; }

                [System.ComponentModel.DisplayName("Reference Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(3), System.ComponentModel.Description("Reference Column, Only used if \"Absolute Depth\" is false")]
                public string ReferenceDepth { get => m_iRd; set => m_iRd = value; }

                [System.ComponentModel.DisplayName("DeltaX")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Start of DeltaX Columns")]
                public string DeltaX { get => m_iDx; set => m_iDx = value; }

                [System.ComponentModel.DisplayName("Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(5), System.ComponentModel.Description("Start of Depth Columns, relative or absolute")]
                public string DeltaZ { get => m_iDz; set => m_iDz = value; }

                [System.ComponentModel.DisplayName("Number of Scan Points")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(5), System.ComponentModel.Description("Number of Scan Points Column, leave as -1 if no counter is present")]
                public string Nr { get => m_iNr; set => m_iNr = value; }

                [System.ComponentModel.DisplayName("Absolute Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(5), System.ComponentModel.Description("Is the \"Depth\" in absolute or relative values?")]
                public bool AbsoluteDepth { get => m_bAbsoluteDepth; set => m_bAbsoluteDepth = value; }

                [System.ComponentModel.DisplayName("Positive Downwards")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(5), System.ComponentModel.Description("Does the format use Depth (Positive value downwards) or Height (Negative values downwards)?")]
                public bool PositiveDownwards { get => m_bPositiveDownwards; set => m_bPositiveDownwards = value; }

                /// <summary>
                /// Lists the chosen columns with labels; the reference depth column appears only
                /// for relative depth, the one case in which LoadFromTemplate reads it.
                /// </summary>
                public override void GetColumnNames(ColumnList cl)
                {
                    cl.Add(m_iE, "Easting");
                    cl.Add(m_iN, "Northing");
                    cl.Add(m_iH, "Heading");
                    if (!m_bAbsoluteDepth) { cl.Add(m_iRd, "ReferenceDepth"); }
                    cl.Add(m_iDx, "Dx Start");
                    cl.Add(m_iDz, "Dz Start");
                    cl.Add(m_iNr, "Count");
                }

                /// <summary>
                /// Writes base template state first, then every column selector and both depth
                /// switches, each with the same default its field starts with.
                /// </summary>
                public override void Serialize(ESerializer ser)
                {
                    base.Serialize(ser);
                    ser.SerializeString(ref m_iE, "EastingColumn", "");
                    ser.SerializeString(ref m_iN, "NorthingColumn", "");
                    ser.SerializeString(ref m_iH, "HeadingColumn", "");
                    ser.SerializeString(ref m_iRd, "ReferenceDepth", "");
                    ser.SerializeString(ref m_iDx, "DeltaXColumn", "");
                    ser.SerializeString(ref m_iDz, "DeltaZColumn", "");
                    ser.SerializeString(ref m_iNr, "NumberOfScanPoint", "");
                    ser.SerializeBool(ref m_bAbsoluteDepth, "RelativDepth", true);
                    ser.SerializeBool(ref m_bPositiveDownwards, "PositiveDown", false);
                }
            }

            /// <summary>
            /// Gives the import framework a fresh template for the user to fill in and a blank
            /// CrossProfile to load into.
            /// </summary>
            public class ImportableBuilder : EImportableBuilder
            {
                public override string GetObjectName() { return "Cross profile"; }
                public override EImportTemplate CreateImportableTemplate()
                { return new ImportTemplate(); }
                public override Importable CreateImportableInstance()
                { return new CrossProfile(); }
            }

            /// <summary>
            /// Reads every line of sFile and turns each row that yields at least one valid Dx/Dz
            /// pair into a polyline in centimetre coordinates, growing the bounding box with every
            /// point. Old polylines are dropped only after the file has opened, so a file that
            /// can't be read leaves the previous contents in place.
            /// </summary>
            public void LoadFromTemplate(EImportTemplate it, string sFile)
            {
                ImportTemplate t = (ImportTemplate)it;
                // Set before the read, so GetFileExtension reports this file's extension even when
                // reading returns early.
                selFileInfo.filepath = sFile;
                StreamReader sr = Alvetro.Utils.EFile.readTextFile(sFile);
                if (sr == null) return;

                m_PolyLines.Clear();
                double easting, northing, heading;
                double reference = 0;               
                // -1 means no limit on scan points; a parsed counter caps how many pairs are read
                // from the row.
                int count = -1;
                List<double> list_dx = new List<double>();
                List<double> list_dz = new List<double>();
                while (true)
                {
                    string sLine = sr.ReadLine();
                    if (sLine == null) break;

                    string[] data = t.SplitLine(sLine);
                    bool bValid = true;
                    // bValid accumulates over every parse in the row, so a failure here keeps
                    // every pair of this row out of the lists.
                    bValid &= t.ParseDouble(data, t.m_iE, out easting);
                    bValid &= t.ParseDouble(data, t.m_iN, out northing);
                    bValid &= t.ParseDouble(data, t.m_iH, out heading);

                    // The counter column is parsed only when it resolves to an index above zero;
                    // otherwise count keeps whatever value it already has.
                    if (EImportTemplate.CommandToIndex(data, t.m_iNr) > 0)
                    {
                        bValid &= t.ParseInt(data, t.m_iNr, out count);
                    }
                    if (!t.m_bAbsoluteDepth)
                    {
                        bValid &= t.ParseDouble(data, t.m_iRd, out reference);
                    }


                    // Dx and Dz columns interleave in steps of two from their start indices; e.g.
                    // Dx start 5 and Dz start 6 on an 11-column row read pairs (5,6), (7,8) and
                    // (9,10), then stop when ix reaches 11.
                    int ix = EImportTemplate.CommandToIndex(data, t.m_iDx);
                    int iz = EImportTemplate.CommandToIndex(data, t.m_iDz);
                    list_dx.Clear(); list_dz.Clear();
                    // Ends as soon as either index is negative or runs past the end of the row.
                    for (int i = 0; ix < data.Length && iz < data.Length && ix >= 0 && iz >= 0; i++)
                    {
                        // With a counter of 2, only the first two pairs are read even if more
                        // columns follow.
                        if (count != -1 && i >= count) break;

                        double dx;
                        bValid &= System.Double.TryParse(data[ix], NumberStyles.Float, CultureInfo.InvariantCulture, out dx);
                        double dz;
                        bValid &= System.Double.TryParse(data[iz], NumberStyles.Float, CultureInfo.InvariantCulture, out dz);
                        ix += 2; iz += 2;
                        // After the first bad value every later pair is skipped as well, so the
                        // row keeps only the pairs read before it.
                        if (bValid) { list_dx.Add(dx);  list_dz.Add(dz); }
                    }

                    // A row with no valid pair adds no polyline.
                    if (list_dx.Count > 0)
                    { 
                        var poly = new EPolyline3D();
                        for (int i = 0; i < list_dx.Count; i++)
                        {
                            // Heading is in degrees from north towards east: (sin, cos) gives the
                            // east and north parts, e.g. 90° gives (1, 0).
                            double s_h = System.Math.Sin((heading * System.Math.PI) / 180.0);
                            double c_h = System.Math.Cos((heading * System.Math.PI) / 180.0);
                            EVector2D dir = new EVector2D(s_h, c_h);
                            // A quarter turn makes dir perpendicular to the heading, so each Dx is
                            // an offset across the heading from the row's position.
                            dir.rotateDEG(-90);
                            EVector2D pt = new EVector2D(easting, northing) + dir * list_dx[i];
                            double z;
                            // Relative: reference plus Dz when depth is positive downwards, minus
                            // Dz otherwise; e.g. reference 10 with Dz 2 gives 12 or 8. Absolute:
                            // Dz is used as is and PositiveDownwards has no effect.
                            if(!t.m_bAbsoluteDepth)
                            {
                                if(t.m_bPositiveDownwards){z = reference + list_dz[i];}
                                else {z = reference - list_dz[i];}  
                            }                         
                            else{z = list_dz[i];}
                            // Scaled by 100 into the centimetre units that the polyline and
                            // m_BoundingBox_cm use.
                            EVector3D pos_cm = new EVector3D(pt.x * 100.0, pt.y * 100.0, z * 100.0);
                            poly.Add(pos_cm);

                            //bounding box
                            m_BoundingBox_cm.Add(pos_cm);
                        }
                        // Update runs once, after all of the row's points have been added and
                        // before the polyline is stored.
                        poly.Update();
                        m_PolyLines.Add(poly);
                    }
                }
                sr.Close();
            }

            public string GetFolderTypeName() { return null; }
            /// <summary>
            /// The default tree location is the cross profile manager, fetched by the same call
            /// that addToProject uses.
            /// </summary>
            public override ENMSelectable getDefaultLocationInTree()
            { return GlobalSingleton.DataModel.GetCrossProfManager(true); }

            protected override void Save() {}
            protected override string GetSaveFolderName()
            { return CrossProfManager.savefolder; }
            public override void addToProject()
            {
                GlobalSingleton.DataModel.GetCrossProfManager(true).AddChild(this);
                Select(this);
            }

            /// <summary>
            /// Draws each stored row polyline; nothing is drawn until a load has stored one.
            /// </summary>
            public override void DrawGL(GLParameters Glp)
            {
                foreach (var poly in m_PolyLines)
                {
                    poly.DrawGL(Glp);
                }
            }
            /// <summary>
            /// Extension of the path last given to LoadFromTemplate, with the leading dot as
            /// Path.GetExtension returns it.
            /// </summary>
            public override string GetFileExtension()
            {
                return Path.GetExtension(selFileInfo.filepath);
            }        
        }
    }
}
