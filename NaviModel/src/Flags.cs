/*
 * Imports flag profiles into 3D polylines. Each row gives a reference position, an optional
 * heading, a reference depth, an offset and a depth for five flags (right outer, right inner,
 * cover, left inner and left outer) and a covered value, and LoadFromTemplate turns these into
 * centimetre points placed across the direction at that position. In Profile_View every accepted
 * row becomes its own five-point polyline; in Flagline_View five polylines each collect one flag
 * from every row. When no heading column is set, loadPositions first reads the whole file into a
 * position list, and the direction comes from Geometry.getNormal at a row counter that must stay
 * in step with that list. ImportTemplate holds and serializes the column choices,
 * ImportableBuilder creates template and instance, and DrawGL draws every polyline in m_Color.
 */
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using System.IO;
using NaviModel.ProjectTree;
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    //Format to describe flags/pipeduct profiles per line.
    public partial class EFormats
    {
        public class Flags : ETopping, Alvetro.Utils.Importable
        {       

            /// <summary>
            /// Applied to every polyline at the end of a load and, through the color setter, to
            /// polylines that are already loaded.
            /// </summary>
            private System.Drawing.Color  m_Color = System.Drawing.Color.Lime;      
            /// <summary>
            /// Holds the five flag polylines in Flagline_View, or one five-point polyline per
            /// accepted row in Profile_View.
            /// </summary>
            private List<EPolyline3D> m_PolyLines = new List<EPolyline3D>();                         
            /// <summary>
            /// One entry per accepted row, true when its covered value was above zero; replaced at
            /// the end of each load and read by the cover line's symbol function.
            /// </summary>
            private List<bool> m_Covered;                        
                                    

            public Flags()
            { 
                EModel.Name = "Flag Profile";                                                                    
            }

             /// <summary>
             /// Setting it recolours the loaded polylines at once, skipping null entries; later
             /// loads also use the new colour.
             /// </summary>
             public Color color
             {
                 get { return m_Color; }
                 set { m_Color = value;
                       foreach (EPolyline3D item in m_PolyLines)
                       {
                           if (item != null) item.SetColor(m_Color);
                       }
                 }
             }            

            /// <summary>
            /// Importable interface
            /// </summary>
            public class ImportTemplate : Alvetro.Utils.EImportTemplate
            {
                /// <summary>
                /// Chooses which polyline layout LoadFromTemplate builds: one polyline per row, or
                /// one per flag.
                /// </summary>
                public enum LoadAs { Profile_View, Flagline_View }

                /// <summary>
                /// Writes base template state first, then the layout choice, every column selector
                /// and the depth switch, each with the default its field starts with.
                /// </summary>
                public override void Serialize(ESerializer ser)
                {
                    base.Serialize(ser);
                    ser.SerializeEnum<LoadAs>(ref m_LoadAs, "LoadAs", LoadAs.Profile_View);
                    ser.SerializeString(ref m_sE, "EastingColumn", "");
                    ser.SerializeString(ref m_sN, "NorthingColumn", "");
                    ser.SerializeString(ref m_sH, "HeadingColumn", "");
                    ser.SerializeString(ref m_sRd, "ReferenceDepth", "");
                    ser.SerializeString(ref m_sRI_x, "RightInnerFlagDX", "");
                    ser.SerializeString(ref m_sRO_x, "RightOuterFlagDX", "");
                    ser.SerializeString(ref m_sLI_x, "LeftInnerFlagDX", "");
                    ser.SerializeString(ref m_sLO_x, "LeftOuterFlagDX", "");
                    ser.SerializeString(ref m_sCO_x, "CoverFlagDX", "");
                    ser.SerializeString(ref m_sRI_z, "RightInnerFlagDZ", "");
                    ser.SerializeString(ref m_sRO_z, "RightOuterFlagDZ", "");
                    ser.SerializeString(ref m_sLI_z, "LeftInnerFlagDZ", "");
                    ser.SerializeString(ref m_sLO_z, "LeftOuterFlagDZ", "");
                    ser.SerializeString(ref m_sCO_z, "CoverFlagDZ", "");
                    ser.SerializeString(ref m_sCover, "Covered", "");
                    ser.SerializeBool(ref m_bRelativDepths, "RelativDepth", true);
                }

                /// <summary>
                /// Column selectors that ParseDouble resolves against each split row; the flag
                /// columns come in DX/DZ pairs, one pair for each of the five flags.
                /// </summary>
                public string m_sE = "", m_sN = "", m_sH = "", m_sRd = "";
                public string m_sRI_x = "", m_sRI_z = "";
                public string m_sRO_x = "", m_sRO_z = "";
                public string m_sLI_x = "", m_sLI_z = "";
                public string m_sLO_x = "", m_sLO_z = "";
                public string m_sCO_x = "", m_sCO_z = "";
                public string m_sCover = "";
                /// <summary>
                /// True subtracts each flag depth from the reference depth; false takes the flag
                /// depth itself as the height.
                /// </summary>
                public bool m_bRelativDepths = true;
                
              
                public ImportTemplate() : base(null) { }

                [System.ComponentModel.DisplayName("Load as")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(0), System.ComponentModel.Description("Load as a profile view or a flagline view")]
                public LoadAs Load_as { get => m_LoadAs; set => m_LoadAs = value; }

                [System.ComponentModel.DisplayName("Covered")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(0), System.ComponentModel.Description("Covered column, describe if or how much the pipe is covered")]
                public string Cover { get => m_sCover; set => m_sCover = value; }

                [System.ComponentModel.DisplayName("Reference Easting")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(0), System.ComponentModel.Description("Reference Easting Column")]
                public string Easting { get => m_sE; set => m_sE = value; }

                [System.ComponentModel.DisplayName("Reference Northing")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(1), System.ComponentModel.Description("Reference Northing Column")]
                public string Northing { get => m_sN; set => m_sN = value; }

                [System.ComponentModel.DisplayName("Heading")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(2), System.ComponentModel.Description("Heading Column")]
                public string Heading { get => m_sH; set => m_sH = value; }

                [System.ComponentModel.DisplayName("Reference Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(3), System.ComponentModel.Description("Reference Column")]
                public string ReferenceDepth { get => m_sRd; set => m_sRd = value; }

                [System.ComponentModel.DisplayName("Right InnerFlag Delta X")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Right InnerFlag")]
                public string RightInner_x { get => m_sRI_x; set => m_sRI_x = value; }
                [System.ComponentModel.DisplayName("Right InnerFlag Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Right InnerFlag Depth")]
                public string RightInner_z { get => m_sRI_z; set => m_sRI_z = value; }

                [System.ComponentModel.DisplayName("Right OuterFlag Delta X")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Right OuterFlag")]
                public string RightOuter_x { get => m_sRO_x; set => m_sRO_x = value; }
                [System.ComponentModel.DisplayName("Right OuterFlag Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Right OuterFlag Depth")]
                public string RightOuter_z { get => m_sRO_z; set => m_sRO_z = value; }

                [System.ComponentModel.DisplayName("Left InnerFlag Delta X")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Left InnerFlag")]
                public string LeftInner_x { get => m_sLI_x; set => m_sLI_x = value; }
                [System.ComponentModel.DisplayName("Left InnerFlag Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Left InnerFlag Depth")]
                public string LeftInner_z { get => m_sLI_z; set => m_sLI_z = value; }

                [System.ComponentModel.DisplayName("Left OuterFlag Delta X")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Left OuterFlag")]
                public string LeftOuter_x { get => m_sLO_x; set => m_sLO_x = value; }
                [System.ComponentModel.DisplayName("Left OuterFlag Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Left OuterFlag Depth")]
                public string LeftOuter_z { get => m_sLO_z; set => m_sLO_z = value; }

                [System.ComponentModel.DisplayName("Cover Flag Delta X")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Cover Flag")]
                public string Cover_x { get => m_sCO_x; set => m_sCO_x = value; }
                [System.ComponentModel.DisplayName("Cover Flag Depth")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Cover Flag Depth")]
                public string Cover_z { get => m_sCO_z; set => m_sCO_z = value; }

                [System.ComponentModel.DisplayName("Relative Depths")]
                [System.ComponentModel.Category("Columns"), PropertyOrder(4), System.ComponentModel.Description("Use Relative Depths compared to Absolute Depths")]
                public bool RelativDepth { get => m_bRelativDepths; set => m_bRelativDepths = value; }

                /// <summary>
                /// Starts as Profile_View, the first enum member, until the user or a loaded
                /// template changes it.
                /// </summary>
                public LoadAs m_LoadAs;

                /// <summary>
                /// Lists all fifteen columns with labels; the layout choice and the depth switch
                /// are not columns and are left out.
                /// </summary>
                public override void GetColumnNames(ColumnList cl)
                { 
                    cl.Add(m_sE, "Reference Easting"); 
                    cl.Add(m_sN, "Reference Northing"); 
                    cl.Add(m_sH, "Heading"); 
                    cl.Add(m_sRd, "Reference Depth");
                    cl.Add(m_sRI_x, "RightInner Flag DX");
                    cl.Add(m_sRO_x, "RightOuter Flag DX");
                    cl.Add(m_sLI_x, "LeftInner Flag DX");
                    cl.Add(m_sLO_x, "LeftOuter Flag DX");
                    cl.Add(m_sCO_x, "Cover Flag DX");
                    cl.Add(m_sRI_z, "RightInner Flag DZ");
                    cl.Add(m_sRO_z, "RightOuter Flag DZ");
                    cl.Add(m_sLI_z, "LeftInner Flag DZ");
                    cl.Add(m_sLO_z, "LeftOuter Flag DZ");
                    cl.Add(m_sCO_z, "Cover Flag DZ");
                    cl.Add(m_sCover, "Covered");
                }
            }

            /// <summary>
            /// Gives the import framework a fresh template for the user to fill in and a blank
            /// Flags object to load into.
            /// </summary>
            public class ImportableBuilder : EImportableBuilder
            {
                public override string GetObjectName() { return "Flag profile"; }
                public override EImportTemplate CreateImportableTemplate()
                { return new ImportTemplate(); }
                public override Importable CreateImportableInstance()
                { return new Flags(); }
            }
            
            /// <summary>
            /// A row adds points only when position, reference depth, all ten flag values and the
            /// covered value parse; the heading is read but a failed heading parse does not reject
            /// the row. Polylines are cleared before the file is opened, so a file that can't be
            /// read leaves no polylines while m_Covered keeps its earlier list.
            /// </summary>
            public void LoadFromTemplate(EImportTemplate it, string sFile)
            {       
                ImportTemplate t = (ImportTemplate)it;
                selFileInfo.filepath = sFile;  
                m_PolyLines.Clear();

                StreamReader sr = Alvetro.Utils.EFile.readTextFile(sFile);
                if (sr == null) return;               
                double easting, northing, reference;
                // Indexed by place across the profile: 0 right outer, 1 right inner, 2 cover, 3
                // left inner, 4 left outer, so each row's points run from the right outer flag to
                // the left outer flag.
                double[] dx = new double[5];
                double[] dz = new double[5];
                
                // Gains one entry for each row that adds points, so its index equals the point
                // index in every Flagline_View polyline.
                List<bool> list_covered = new List<bool>();
                // Empty when a heading column is configured, since the direction then comes from
                // the heading itself.
                List<EVector3D> initialPositions = loadPositions(t, sFile);
                bool relativeDepths = t.m_bRelativDepths;

                
                // Counts rows with valid position columns, matching the position list. It is the
                // index passed to Geometry.getNormal.
                int counter = 0;
                while (true)
                {                   
                    string sLine = sr.ReadLine();
                    if (sLine == null) break;

                    string[] data = t.SplitLine(sLine);

                    bool bValid = true;
                    bValid &= t.ParseDouble(data, t.m_sE, out easting);
                    bValid &= t.ParseDouble(data, t.m_sN, out northing);
                    double heading;
                    // The result is ignored: the heading value is used only when a heading column
                    // is set.
                    t.ParseDouble(data, t.m_sH, out heading);
                    bValid &= t.ParseDouble(data, t.m_sRd, out reference);
                    // Records whether position and reference depth parsed, before the flag columns
                    // are checked; it decides whether a rejected row still advances counter.
                    bool bPosValid = bValid;
                    bValid &= t.ParseDouble(data, t.m_sRI_x, out dx[1]);
                    bValid &= t.ParseDouble(data, t.m_sRI_z, out dz[1]);
                    bValid &= t.ParseDouble(data, t.m_sRO_x, out dx[0]);
                    bValid &= t.ParseDouble(data, t.m_sRO_z, out dz[0]);
                    bValid &= t.ParseDouble(data, t.m_sLI_x, out dx[3]);
                    bValid &= t.ParseDouble(data, t.m_sLI_z, out dz[3]);
                    bValid &= t.ParseDouble(data, t.m_sLO_x, out dx[4]);
                    bValid &= t.ParseDouble(data, t.m_sLO_z, out dz[4]);
                    bValid &= t.ParseDouble(data, t.m_sCO_x, out dx[2]);
                    bValid &= t.ParseDouble(data, t.m_sCO_z, out dz[2]);
 

                    // Any failed flag value rejects the row: it adds no points and no covered
                    // entry.
                    if (!bValid) { if (bPosValid) counter++; continue; }

                    double covered;
                    bool isFlag = false;
                    // A covered value above zero marks the row as covered, zero or below as
                    // uncovered, and a value that can't be parsed drops the row.
                    if (t.ParseDouble(data, t.m_sCover, out covered))
                    {
                        isFlag = (covered > 0);
                        list_covered.Add(isFlag);
                    }
                    else { counter++; continue; }

                    EPolyline3D poly_pipe = null;

                    // The five flag polylines are made once, on the first accepted row; since the
                    // list was cleared at the start of the load, indices 0 to 4 are exactly these
                    // five.
                    if (t.m_LoadAs == ImportTemplate.LoadAs.Flagline_View && m_PolyLines.Count == 0)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            var poly = new EPolyline3D();
                            if (i == 2){
                                // The lambda reads m_Covered when a symbol is requested, not now;
                                // m_Covered is assigned only after the loop, so it sees the
                                // finished list. Covered rows get DIAMOND_TILLED, others DIAMOND.
                                poly.getSymbolAtIndexFunc = (ii) => { return m_Covered[ii] ? EPolyline3D.symbol.DIAMOND_TILLED : EPolyline3D.symbol.DIAMOND; };
                            }
                            else{
                                // The other four flag lines use DIAMOND_TILLED at every point.
                                poly.getSymbolAtIndexFunc = (ii) => { return EPolyline3D.symbol.DIAMOND_TILLED;};
                            }
                            m_PolyLines.Add(poly);
                        }
                    }
                    // Profile_View makes a new polyline for each accepted row, with a symbol
                    // function chosen from this row's covered state.
                    if(t.m_LoadAs == ImportTemplate.LoadAs.Profile_View)
                    {
                        poly_pipe = new EPolyline3D();  
                        if (isFlag){
                        // Covered row: both branches give DIAMOND_TILLED, so every point uses it.
                        poly_pipe.getSymbolAtIndexFunc = (ii) =>{ return (ii == 2) ? EPolyline3D.symbol.DIAMOND_TILLED : EPolyline3D.symbol.DIAMOND_TILLED; };
                        }           
                        else{
                        // Uncovered row: the cover point, index 2, gets DIAMOND and the other four
                        // get DIAMOND_TILLED.
                        poly_pipe.getSymbolAtIndexFunc = (ii) => { return (ii == 2) ? EPolyline3D.symbol.DIAMOND :  EPolyline3D.symbol.DIAMOND_TILLED; };
                        }
                        m_PolyLines.Add(poly_pipe);
                    }
                    EVector2D dir;
                    // An empty or "-1" heading selector means there is no heading column;
                    // loadPositions uses the same test to decide whether to read positions.
                    if(string.IsNullOrEmpty(t.m_sH) || t.m_sH.Equals("-1"))
                    { 
                        // counter is this row's index in initialPositions, so the direction comes
                        // from the position list at the matching row.
                        dir = Geometry.getNormal(initialPositions, counter); 
                    }
                    else
                    { 
                        // Heading in degrees from north towards east: (sin, cos) gives the east
                        // and north parts, e.g. 0° gives (0, 1); the quarter turn then makes the
                        // flag DX offsets run across the heading.
                        double s_h = Math.Sin((heading * Math.PI) / 180.0);
                        double c_h = Math.Cos((heading * Math.PI) / 180.0);
                        dir = new EVector2D(s_h, c_h);
                        dir.rotateDEG(-90); 
                    }

                    EVector2D origin = new EVector2D(easting, northing);
                    for (int i = 0; i < 5; i++)
                    {
                        EVector2D pt = origin + dir * dx[i];
                        // Relative: depth below the reference, e.g. reference 5 with DZ 1.5 gives
                        // 3.5. Absolute: DZ is used as is.
                        double z = reference - dz[i];
                        if(!relativeDepths){ z = dz[i]; } //absolute depths
                        // Scaled by 100 into the centimetre units used by the polylines and
                        // m_BoundingBox_cm.
                        EVector3D pos_cm = new EVector3D(pt.x * 100.0, pt.y * 100.0, z * 100.0);

                        // Flagline_View adds flag i to polyline i; Profile_View adds all five
                        // flags to this row's polyline in index order.
                        if (t.m_LoadAs == ImportTemplate.LoadAs.Flagline_View)
                        {
                            m_PolyLines[i].Add(pos_cm);
                        }
                        else
                        {
                            poly_pipe.Add(pos_cm);
                        }

                        //bounding box
                        m_BoundingBox_cm.Add(pos_cm);
                    }
                    // Rows skipped earlier also advance it when their position columns are valid,
                    // so it stays aligned with the position list.
                    counter++;

                }
                // Assigned after all rows, so the cover line's symbol function, called with a
                // point index, reads a list as long as that line's points.
                m_Covered = list_covered;
                // Update, point size and colour are applied to every polyline after loading,
                // whichever layout built them.
                foreach (var poly in m_PolyLines)
                {
                    poly.Update();
                    poly.m_dPointSize_m = 0.10;
                    poly.SetColor(m_Color);
               }                
            sr.Close();
            }


            /// <summary>
            /// Reads the file a second time and returns easting, northing and reference depth,
            /// unscaled, for each row in which all three parse, in file order, matching how
            /// LoadFromTemplate advances counter. It returns an empty list without reading rows
            /// when a heading column is set or the file can't be opened.
            /// </summary>
            private List<EVector3D> loadPositions(ImportTemplate t, string sFile)
            {
                    bool bValid = true;
                    List<EVector3D> posIn = new List<EVector3D>();
                    StreamReader sr = Alvetro.Utils.EFile.readTextFile(sFile);
                    if (sr == null) return posIn;

                    // The reader is closed before this early return, because positions are needed
                    // only for the getNormal direction.
                    if(!string.IsNullOrEmpty(t.m_sH) && !t.m_sH.Equals("-1")){ sr.Close(); return posIn;  }
                    while (true)
                    {
                        string sLine = sr.ReadLine();
                        if (sLine == null) break;

                        string[] data = t.SplitLine(sLine);
                        double easting, northing, depth;

                        if (bValid && t.ParseDouble(data, t.m_sE,  out easting)
                                   && t.ParseDouble(data, t.m_sN,  out northing)
                                   && t.ParseDouble(data, t.m_sRd, out depth)){
                            posIn.Add(new EVector3D(easting, northing, depth));
                        }
                    }
                sr.Close();
                return posIn;
            }

            /// <summary>
            /// Draws every polyline in m_PolyLines, whichever layout the last load built.
            /// </summary>
            public override void DrawGL(GLParameters Glp)
            {
                foreach (EPolyline3D poly in m_PolyLines)
                {
                    poly.DrawGL(Glp);
                }
            }

            public string GetFolderTypeName(){ return null; }
            /// <summary>
            /// The default tree location is the flags manager, fetched by the same call that
            /// addToProject uses.
            /// </summary>
            public override ENMSelectable getDefaultLocationInTree() 
            { return GlobalSingleton.DataModel.GetFlagsManager(true); }

            public static string s_GetTypeName() { return "ViewFlags"; }
            public override string GetTypeName() { return s_GetTypeName(); }
            public override void addToProject() 
            {
                GlobalSingleton.DataModel.GetFlagsManager(true).AddChild(this);
                Select(this);
            }
            protected override string GetSaveFolderName(){ return FlagsManager.savefolder; }
            /// <summary>
            /// The extension comes from FlagsManager, not from the file that was loaded.
            /// </summary>
            public override string GetFileExtension() { return FlagsManager.fileExtension; }
            protected override void Save() {}
            /// <summary>
            /// Setting the name writes it to EModel.Name and then calls Refresh(this).
            /// </summary>
            public string ToppingName 
            { 
                get { return EModel.Name; }
                set 
                { 
                    EModel.Name = value; 
                    Refresh(this); 
                } 
            }
        }        
    }
}
