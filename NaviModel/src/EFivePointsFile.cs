/*
 * Reads a delimited text file of survey records, each holding a centre seabed point, four side
 * points with depths and a cover value, and turns them into five point polylines in centimetres, a
 * top-of-pipe line and a pipe centreline drawn as a tube in OpenGL. Load parses the records and
 * then runs CalculateNormals, CalculateLines, UpdateBoundingBox, CalculatePipeDiameter and
 * BuildPipe in that order, because the side points are placed along the normals and the tube needs
 * the diameter. The Inner and Outer setters overwrite every record's side offsets and rebuild the
 * lines, and PipeDiameter rebuilds the tube. OnMouseUp writes m_DraggedPoint back into the touched
 * point of one polyline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public class EFivePointsFile : ETopping
    {
        public class FivePointRecord
        {
            public string sDate;

            public string sTime;

            public double dE_m;

            public double dN_m;

            /// <summary>
            /// Horizontal offsets in metres by slot: 0 is the centre and is set to zero on load, 1
            /// and 2 are the outer left and right, and 3 and 4 are the trench left and right,
            /// matching the order used by drawCrossLines and UpdateFlagDistances.
            /// </summary>
            public double[] aX_m = new double[5];

            /// <summary>
            /// Depths in metres for the same five slots; slot 0 is the seabed at the centre.
            /// </summary>
            public double[] aZ_m = new double[5];

            public double dKp;

            public double TrenchXL => aX_m[3];

            public double TrenchXR => aX_m[4];

            public string sDepthIndicator;

            /// <summary>
            /// Added to the seabed depth to give the top of the pipe.
            /// </summary>
            public double m_dCover_m;

            public string sText;

            /// <summary>
            /// Scales metres to centimetres and uses the seabed depth as z, without the cover.
            /// </summary>
            public EVector3D GetPosition_cm()
            {
                return new EVector3D(dE_m * 100.0, dN_m * 100.0, aZ_m[0] * 100.0);
            }
        }

        public double m_dKp;

        /// <summary>
        /// One polyline per record slot, so index i holds slot i of every record in file order; the
        /// elements stay null until CalculateLines first runs.
        /// </summary>
        private EPolyline3D[] m_aFlagLists_cm = new EPolyline3D[5];

        /// <summary>
        /// Seabed plus cover for each record, in centimetres.
        /// </summary>
        private EPolyline3D m_TopOfPipe = new EPolyline3D();

        /// <summary>
        /// Top of pipe raised by half the pipe diameter; its line diameter makes it draw as a tube.
        /// </summary>
        private EPolyline3D m_PipeCenter = new EPolyline3D();

        private bool m_bDrawPipeTube;

        /// <summary>
        /// Horizontal direction per record, read in step with the records by CalculateLines to
        /// offset the side points.
        /// </summary>
        private List<EVector2D> m_vNormals = new List<EVector2D>();

        private List<FivePointRecord> m_vFivePointRecords = new List<FivePointRecord>();

        /// <summary>
        /// When non-null it is drawn as a flag and copied into the touched point on mouse up.
        /// </summary>
        private EVector3D m_DraggedPoint;

        /// <summary>
        /// Replaced on load by the narrowest trench width.
        /// </summary>
        private double m_dPipeDiameter_cm = 10.0;

        /// <summary>
        /// Half-widths in metres that UpdateFlagDistances writes into every record.
        /// </summary>
        private double m_dInner_m = 1.0;

        private double m_dOuter_m = 5.0;

        /// <summary>
        /// -1 in either index means no point is touched.
        /// </summary>
        private int m_nTouchedList = -1;

        private int m_nTouchedIndex = -1;

        /// <summary>
        /// Only the two half-widths are stored here, with defaults 1 and 5; the records themselves
        /// come from the text file.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref m_dInner_m, "Inner", 1.0);
            ser.SerializeDouble(ref m_dOuter_m, "Outer", 5.0);
        }

        public static new string s_GetTypeName()
        {
            return "FivePointFlags";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        protected override string GetSaveFolderName()
        {
            return FivePointsManager.savefolder;
        }

        public override string GetFileExtension()
        {
            return FivePointsManager.fileExtension;
        }

        public override string GetFileName()
        {
            return Path.GetFileNameWithoutExtension(EModel.Name);
        }

        /// <summary>
        /// Load replaces this name with the file's name.
        /// </summary>
        public EFivePointsFile()
        {
            EModel.Name = "FivePointFlags";
        }

        public override void addToProject()
        {
            // The true argument is passed to GetFivePointsManager before adding this object as its
            // child and selecting it.
            GlobalSingleton.DataModel.GetFivePointsManager(true).AddChild(this);
            Select(this);
        }

        protected override void Save()
        {
        }

        private void UpdateBoundingBox()
        {
            // Rebuilt only from the five flag polylines, which replaces the box that Load built
            // from the top-of-pipe positions.
            m_BoundingBox_cm.Reset();
            EPolyline3D[] aFlagLists_cm = m_aFlagLists_cm;
            foreach (EPolyline3D ePolyline3D in aFlagLists_cm)
            {
                ePolyline3D.ExpandBounds(m_BoundingBox_cm);
            }
        }

        protected void CalculateLines()
        {
            // The first call creates the polylines and later calls empty them, so the loop below
            // always appends to empty lists.
            for (int i = 0; i < 5; i++)
            {
                if (m_aFlagLists_cm[i] == null)
                {
                    m_aFlagLists_cm[i] = new EPolyline3D();
                    continue;
                }
                m_aFlagLists_cm[i].Clear();
            }
            m_TopOfPipe.Clear();
            int normalIndex = 0;
            foreach (FivePointRecord vFivePointRecord in m_vFivePointRecords)
            {
                EVector3D seabedPoint = new EVector3D(vFivePointRecord.dE_m * 100.0, vFivePointRecord.dN_m * 100.0, vFivePointRecord.aZ_m[0] * 100.0);
                m_aFlagLists_cm[0].Add(seabedPoint);
                EVector3D topOfPipe = new EVector3D(seabedPoint);
                topOfPipe.z += vFivePointRecord.m_dCover_m * 100.0;
                m_TopOfPipe.Add(topOfPipe);
                // With no normals only slot 0 and the top-of-pipe line get points, so lists 1 to 4
                // stay empty.
                if (m_vNormals.Count > 0)
                {
                    EVector2D eVector2D = m_vNormals[normalIndex++];
                    for (int j = 1; j < 5; j++)
                    {
                        // Side points are placed horizontally from the top-of-pipe position but
                        // keep their own depth; for example a normal of (0, 1) and aX_m[2] of 5 m
                        // put slot 2 500 cm north of the centre.
                        double dist = vFivePointRecord.aX_m[j] * 100.0;
                        double eastOffset = eVector2D.x * dist;
                        double northOffset = eVector2D.y * dist;
                        EVector3D item = new EVector3D(topOfPipe.x + eastOffset, topOfPipe.y + northOffset, vFivePointRecord.aZ_m[j] * 100.0);
                        m_aFlagLists_cm[j].Add(item);
                    }
                }
            }
            EPolyline3D[] aFlagLists_cm = m_aFlagLists_cm;
            foreach (EPolyline3D ePolyline3D in aFlagLists_cm)
            {
                // Flags draw as points only, with no connecting line.
                ePolyline3D.m_bDrawLine = false;
                ePolyline3D.SetResolution(0.01);
                ePolyline3D.SetColor(4294901760u);
                ePolyline3D.Update();
            }
            m_TopOfPipe.SetResolution(0.01);
            m_TopOfPipe.SetColor(10526880u);
            m_TopOfPipe.Update();
        }

        protected override bool Load()
        {
            FileInfo fileInfo = new FileInfo(selFileInfo.filepath);
            EModel.Name = fileInfo.Name;
            StreamReader streamReader = null;
            NumberStyles style = NumberStyles.Float;
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            try
            {
                // A null reader makes Load fail before any record is read.
                streamReader = EFile.readTextFile(selFileInfo.filepath, isverbose: false);
                if (streamReader == null)
                {
                    return false;
                }
                string line = null;
                int lineCount = 0;
                do
                {
                    line = streamReader.ReadLine();
                    lineCount++;
                    if (line == null)
                    {
                        break;
                    }
                    // Runs of spaces, commas, semicolons and tabs count as one separator, so blank
                    // fields cannot be expressed.
                    string[] fields = line.Split(new char[4] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // Lines with fewer than 16 fields, such as headers, are skipped.
                    if (fields.Length < 16)
                    {
                        continue;
                    }
                    FivePointRecord fivePointRecord = new FivePointRecord();
                    bool parsedOk = true;
                    fivePointRecord.sDate = fields[0];
                    // Field 1 is kept as the text unless a 17th field is present and replaces it.
                    fivePointRecord.sText = fields[1];
                    // The && chain stops at the first field that fails to parse, and a record with
                    // any failed field is dropped.
                    parsedOk = parsedOk && double.TryParse(fields[2], style, invariantCulture, out fivePointRecord.dE_m) && double.TryParse(fields[3], style, invariantCulture, out fivePointRecord.dN_m) && double.TryParse(fields[4], style, invariantCulture, out fivePointRecord.dKp) && double.TryParse(fields[5], style, invariantCulture, out fivePointRecord.aZ_m[0]);
                    fivePointRecord.sDepthIndicator = fields[6];
                    // File columns come in the order trench left, trench right, outer left, outer
                    // right, each as depth then offset, and are stored into slots 3, 4, 1 and 2.
                    parsedOk = parsedOk && double.TryParse(fields[7], style, invariantCulture, out fivePointRecord.aZ_m[3]) && double.TryParse(fields[8], style, invariantCulture, out fivePointRecord.aX_m[3]) && double.TryParse(fields[9], style, invariantCulture, out fivePointRecord.aZ_m[4]) && double.TryParse(fields[10], style, invariantCulture, out fivePointRecord.aX_m[4]) && double.TryParse(fields[11], style, invariantCulture, out fivePointRecord.aZ_m[1]) && double.TryParse(fields[12], style, invariantCulture, out fivePointRecord.aX_m[1]) && double.TryParse(fields[13], style, invariantCulture, out fivePointRecord.aZ_m[2]) && double.TryParse(fields[14], style, invariantCulture, out fivePointRecord.aX_m[2]) && double.TryParse(fields[15], style, invariantCulture, out fivePointRecord.m_dCover_m);
                    if (fields.Length > 16)
                    {
                        fivePointRecord.sText = fields[16];
                    }
                    fivePointRecord.aX_m[0] = 0.0;
                    if (parsedOk)
                    {
                        // The box grows by each record's top of pipe, seabed plus cover, scaled to
                        // centimetres.
                        m_BoundingBox_cm.Add(fivePointRecord.dE_m * 100.0, fivePointRecord.dN_m * 100.0, (fivePointRecord.aZ_m[0] + fivePointRecord.m_dCover_m) * 100.0);
                        m_vFivePointRecords.Add(fivePointRecord);
                    }
                }
                while (lineCount <= 10 || m_vFivePointRecords.Count != 0);
            }
            catch (Exception ex)
            {
                // Errors are printed and swallowed, and records parsed before the error are kept.
                Console.WriteLine("*** " + ex.Message);
            }
            if (streamReader != null)
            {
                streamReader.Close();
                streamReader = null;
            }
            if (m_vFivePointRecords.Count > 0)
            {
                // Geometry is built only when at least one record was read, which
                // CalculatePipeDiameter needs for its list[0].
                CalculateNormals();
                CalculateLines();
                UpdateBoundingBox();
                CalculatePipeDiameter();
                BuildPipe();
            }
            return m_vFivePointRecords.Count > 0;
        }

        private void CalculateNormals()
        {
            m_vNormals.Clear();
            List<EVector3D> list = new List<EVector3D>();
            for (int i = 0; i < m_vFivePointRecords.Count; i++)
            {
                list.Add(m_vFivePointRecords[i].GetPosition_cm());
            }
            List<EVector3D> aPointOut = null;
            // Normals are computed from the seabed positions over index 0 to the last point, and
            // only their x and y parts are kept.
            aPointOut = Geometry.CalculateNormalList(list, aPointOut, 0, list.Count - 1);
            for (int j = 0; j < aPointOut.Count; j++)
            {
                m_vNormals.Add(new EVector2D(aPointOut[j].x, aPointOut[j].y));
            }
        }

        protected void CalculatePipeDiameter()
        {
            List<double> list = new List<double>();
            foreach (FivePointRecord vFivePointRecord in m_vFivePointRecords)
            {
                // Trench width in metres, slot 4 offset minus slot 3 offset.
                list.Add(vFivePointRecord.TrenchXR - vFivePointRecord.TrenchXL);
            }
            list.Sort();
            // The narrowest width becomes the diameter; for widths of 0.8 m and 0.6 m this gives
            // 60 cm.
            m_dPipeDiameter_cm = list[0] * 100.0;
        }

        protected void BuildPipe()
        {
            m_PipeCenter.Clear();
            foreach (FivePointRecord vFivePointRecord in m_vFivePointRecords)
            {
                EVector3D eVector3D = new EVector3D(vFivePointRecord.dE_m, vFivePointRecord.dN_m, vFivePointRecord.aZ_m[0] + vFivePointRecord.m_dCover_m);
                eVector3D *= 100.0;
                // For example a seabed at -40 m, 1.5 m of cover and a 60 cm diameter give a centre
                // z of -3850 + 30 = -3820 cm.
                eVector3D.z += m_dPipeDiameter_cm * 0.5;
                m_PipeCenter.Add(eVector3D);
            }
            m_PipeCenter.SetResolution(0.01);
            m_PipeCenter.SetColor(10526880u);
            m_PipeCenter.m_dLineDiameter_cm = m_dPipeDiameter_cm;
            m_PipeCenter.Update();
        }

        public override void DrawGL(GLParameters Glp)
        {
            // The attribute push and pop keep the colour and polygon state set while drawing from
            // leaking into later drawing.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PolygonBit);
            drawPipeTube(Glp);
            drawPolylines(Glp);
            drawDraggedPoint(Glp);
            drawCrossLines(Glp);
            eGl.PopAttributes();
        }

        private void drawPolylines(GLParameters Glp)
        {
            EPolyline3D[] aFlagLists_cm = m_aFlagLists_cm;
            foreach (EPolyline3D ePolyline3D in aFlagLists_cm)
            {
                if (ePolyline3D != null)
                {
                    // The point style and lighting flag are set again before every draw.
                    ePolyline3D.SetPointCallList(EPolyline3D.DrawMode.ELLIPSE, 1.0);
                    ePolyline3D.m_nFlagLight = 2;
                    ePolyline3D.DrawGL(Glp);
                }
            }
        }

        private void drawPipeTube(GLParameters Glp)
        {
            if (m_bDrawPipeTube)
            {
                // The top-of-pipe line is one tenth of the pipe diameter wide, and its point size
                // is 1.1 times that width, converted from centimetres to metres.
                m_TopOfPipe.m_dLineDiameter_cm = m_dPipeDiameter_cm * 0.1;
                m_TopOfPipe.m_dPointSize_m = 1.1 * m_TopOfPipe.m_dLineDiameter_cm / 100.0;
                m_TopOfPipe.SetColor(4292898960u);
                m_TopOfPipe.DrawGL(Glp);
                m_PipeCenter.DrawGL(Glp);
            }
        }

        private void drawDraggedPoint(GLParameters Glp)
        {
            if (m_DraggedPoint != null)
            {
                EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
                eGl.PushMatrix();
                Glp.CameraLightBeg();
                // The flag is placed relative to the camera target, like all vertices drawn here.
                eGl.glTranslate(m_DraggedPoint.x - targetENZ_cm.x, m_DraggedPoint.y - targetENZ_cm.y, m_DraggedPoint.z - targetENZ_cm.z);
                Glp.DrawFlag();
                Glp.CameraLightEnd();
                eGl.PopMatrix();
            }
        }

        private void drawCrossLines(GLParameters Glp)
        {
            EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
            // Lists 1 to 4 are indexed with the counts of list 0, so each must hold as many points
            // as there are records.
            int count = m_aFlagLists_cm[0].m_vPoints.Count;
            for (int i = 0; i < count; i++)
            {
                // One strip per record runs outer left, trench left, centre, trench right, outer
                // right; Begin and End are called even when no vertex is sent.
                eGl.BeginLineStrip();
                EVector3D leftOuter = m_aFlagLists_cm[1].m_vPoints[i];
                EVector3D leftTrench = m_aFlagLists_cm[3].m_vPoints[i];
                EVector3D centre = m_aFlagLists_cm[0].m_vPoints[i];
                EVector3D rightTrench = m_aFlagLists_cm[4].m_vPoints[i];
                EVector3D rightOuter = m_aFlagLists_cm[2].m_vPoints[i];
                double dist = leftOuter.Distance(rightOuter);
                // The profile is drawn only when its outer-to-outer width covers more than 200
                // pixels on screen.
                if (Glp.Camera.ScreenSize_px(dist, (leftOuter + rightOuter) * 0.5) > 200.0)
                {
                    eGl.glVertex(leftOuter.x - targetENZ_cm.x, leftOuter.y - targetENZ_cm.y, leftOuter.z - targetENZ_cm.z);
                    eGl.glVertex(leftTrench.x - targetENZ_cm.x, leftTrench.y - targetENZ_cm.y, leftTrench.z - targetENZ_cm.z);
                    eGl.glVertex(centre.x - targetENZ_cm.x, centre.y - targetENZ_cm.y, centre.z - targetENZ_cm.z);
                    eGl.glVertex(rightTrench.x - targetENZ_cm.x, rightTrench.y - targetENZ_cm.y, rightTrench.z - targetENZ_cm.z);
                    eGl.glVertex(rightOuter.x - targetENZ_cm.x, rightOuter.y - targetENZ_cm.y, rightOuter.z - targetENZ_cm.z);
                }
                eGl.End();
            }
        }

        public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            bool result = false;
            if (e.Button == MouseButtons.Left && m_nTouchedIndex != -1)
            {
                // Left-button camera rotation is turned off while a point is held and turned back
                // on in OnMouseUp.
                Glp.Camera.m_bLeftMouseRotation = false;
                EVector3D left = m_aFlagLists_cm[1].m_vPoints[m_nTouchedIndex];
                EVector3D right = m_aFlagLists_cm[2].m_vPoints[m_nTouchedIndex];
                EVector3D eVector3D = (left + right) * 0.5;
                EVector2D eVector2D = m_vNormals[m_nTouchedIndex];
                // Rotates the stored horizontal normal by a quarter turn, from (x, y) to (-y, x).
                EVector3D normal = new EVector3D(0.0 - eVector2D.y, eVector2D.x, 0.0);
                result = true;
            }
            return result;
        }

        public string Inner
        {
            get
            {
                return EUtil.FormatWithXYUnit(m_dInner_m, true);
            }
            set
            {
                // Parsed with factor 1.0, so the value stays in metres; on a failed parse nothing
                // is rebuilt.
                if (EUtil.ParseWithXYUnit(value, ref m_dInner_m, 1.0))
                {
                    UpdateFlagDistances();
                }
            }
        }

        public string Outer
        {
            get
            {
                return EUtil.FormatWithXYUnit(m_dOuter_m, true);
            }
            set
            {
                if (EUtil.ParseWithXYUnit(value, ref m_dOuter_m, 1.0))
                {
                    UpdateFlagDistances();
                }
            }
        }

        private void UpdateFlagDistances()
        {
            foreach (FivePointRecord vFivePointRecord in m_vFivePointRecords)
            {
                // Replaces the loaded offsets with symmetric ones; for inner 1 m and outer 5 m the
                // slots become 0, -5, 5, -1 and 1.
                vFivePointRecord.aX_m[1] = 0.0 - m_dOuter_m;
                vFivePointRecord.aX_m[2] = m_dOuter_m;
                vFivePointRecord.aX_m[3] = 0.0 - m_dInner_m;
                vFivePointRecord.aX_m[4] = m_dInner_m;
            }
            CalculateLines();
            UpdateBoundingBox();
        }

        public string PipeDiameter
        {
            get
            {
                return EUtil.FormatWithXYUnit(m_dPipeDiameter_cm / 100.0, true);
            }
            set
            {
                // Parsed with factor 100 so the field holds centimetres, which the getter divides
                // back into metres.
                if (EUtil.ParseWithXYUnit(value, ref m_dPipeDiameter_cm, 100.0))
                {
                    BuildPipe();
                }
            }
        }

        public bool DrawPipeTube
        {
            get
            {
                return m_bDrawPipeTube;
            }
            set
            {
                m_bDrawPipeTube = value;
            }
        }

        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            if (m_DraggedPoint != null && m_nTouchedIndex != -1)
            {
                EPolyline3D ePolyline3D = m_aFlagLists_cm[m_nTouchedList];
                // The stored vector is changed in place, and UpdateRange refreshes only that one
                // point.
                EVector3D eVector3D = ePolyline3D.m_vPoints[m_nTouchedIndex];
                eVector3D.x = m_DraggedPoint.x;
                eVector3D.y = m_DraggedPoint.y;
                eVector3D.z = m_DraggedPoint.z;
                ePolyline3D.UpdateRange(m_nTouchedIndex, m_nTouchedIndex);
            }
            // Rotation is restored and the drag cleared on every mouse up, and the event is always
            // reported as handled.
            Glp.Camera.m_bLeftMouseRotation = true;
            m_DraggedPoint = null;
            return true;
        }
    }
}
