/*
 * Holds a 2D outline as a list of polylines read from a text file of "x y code" rows. It can draw
 * the outline to a square bitmap, to a GraphicsWrapper at a given pixels-per-metre scale (also
 * used for profiles), as a recorded OpenGL play list, and as a rotated, offset polygon. bbox
 * covers every point added through AddLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using System.IO;
using Alvetro.Utils;
using CaltaTec;
using System.Drawing;
using System.Drawing.Imaging;
using NaviModel;
using Alvetro.Common.Utils;
using static Alvetro.Utils.GraphicsWrapper;

namespace NaviModel
{
    public class NaviPacShape
    {
        public class Line
        {
            public List<EVector2D> v = new List<EVector2D>();
            internal void Add(EVector2D p)
            {
                v.Add(p);
            }
        }
        public void AddLine(Line line)
        {
            lines.Add(line);
            foreach(var p in line.v)
            {
                bbox.Add(new EVector3D(p.x, p.y,0));
            }
        }
        public EBoundingBox bbox = new EBoundingBox();
        public List<Line> lines = new List<Line>();
        
        public NaviPacShape()
        {

        }
        public NaviPacShape(string file)
        {
            load(file);
        }
        /// <summary>
        /// Only rows that parse into three numbers carry points. Code -2 starts a new line at that
        /// point, first storing the current line if it is non-empty; -1 appends a point; 10 or 11
        /// marks the shape closed; 7 appends a copy of the first vertex only when closed. Once set,
        /// closed stays set for the rest of the file. For example, the rows "0 0 -2", "5 0 -1" and
        /// "5 5 -1", a row coded 10, then a row coded 7 give a line ending back at (0,0).
        /// </summary>
        bool load(string file)
        {
            if (file == null) return false;
            if (file == "") return false;
            // Surrounding quotes are trimmed. lines is reset before the file is opened, so a
            // failed open leaves the shape empty and returns false.
            file = file.Trim('\"');
            lines = new List<Line>();
            StreamReader sw = EUtil.openStreamReader(file);
            if (sw == null) return false;
            Line line = new Line();
            bool closed = false;
            while(true)
            {
                string L = sw.ReadLine();
                if (L == null) break;
                List<double> numbers = Geometry.parseLine(L);
                if (numbers.Count != 3)
                {
                    L = L.Trim();
                    // A row that is not three numbers but ends in "7" closes the current line
                    // whether or not closed is set.
                    if(L.EndsWith("7"))
                    {
                        if(line != null)
                        {
                            if (line.v.Count > 0)
                            {
                                line.Add(line.v[0]);
                            }
                        }
                    }
                    
                    continue;
                }
                if (numbers[2] == 10) closed = true;
                if (numbers[2] == 11) closed = true;
                if(numbers[2] == -2)
                {
                    if (line.v.Count > 0)
                    {
                        AddLine(line);
                        line = new Line();
                    }
                    line.Add(new EVector2D(numbers[0], numbers[1]));
                }
                if (numbers[2] == -1)
                {
                    line.Add(new EVector2D(numbers[0], numbers[1]));
                }
                if (numbers[2] == 7)
                {
                    if (closed)
                    {
                        line.Add(new EVector2D(line.v[0]));
                    }
                }
            }
            if (line.v.Count > 0)
            {
                AddLine(line);
            }
            sw.Close();
            return true;
        }
        /// <summary>
        /// Centres the outline in an s-by-s bitmap, scaled so its larger side fills 90% of it. For
        /// a 20 m by 10 m shape at 100 px, the scale is 0.9·100/20 = 4.5 px per metre, so the shape
        /// spans 90 px across.
        /// </summary>
        internal Bitmap createImage(int size_px, Color color)
        {
            int s = size_px;
            Bitmap bm = new Bitmap(s, s, PixelFormat.Format32bppArgb);
            FormGraphicsWrapper g = new FormGraphicsWrapper(Graphics.FromImage(bm),
                new Rectangle(0, 0, s, s));
            EBoundingBox bbox = new EBoundingBox();
            foreach (var l in lines) bbox.Add(l.v);
            double cx = bbox.Center.x;
            double cy = bbox.Center.y;
            double max_d = Math.Max(bbox.dx, bbox.dy);
            double pxpermeter = 0.9*s / max_d;
            drawShape(g, s*0.5 - pxpermeter * cx, s * 0.5 + pxpermeter * cy, pxpermeter, pxpermeter, color, 4);
            return bm;
        }
        /// <summary>
        /// Model x runs right and y runs up, so screen y is y_px minus y times the scale.
        /// Consecutive vertices are joined, and a line with fewer than two points draws nothing.
        /// </summary>
        public void drawShape(GraphicsWrapper g, double x_px, double y_px, double pxpermx, double pxpermy, Color color,double penWidth)
        {
            GraphicsPen pen = g.CreatePen(color);
            pen.Width = penWidth;
            foreach (var line in lines)
            {
                for (int i = 1; i < line.v.Count; i++)
                {
                    EVector2D A = line.v[i - 1];
                    EVector2D B = line.v[i];
                    double x0 = x_px + A.x * pxpermx;
                    double y0 = y_px - A.y * pxpermy;
                    double x1 = x_px + B.x * pxpermx;
                    double y1 = y_px - B.y * pxpermy;
                    g.DrawLine(pen, x0, y0, x1, y1);
                }
            }
        }
        /// <summary>
        /// Turns the profile's centimetres per pixel into pixels per metre; for example, 5 cm per
        /// pixel gives 20.
        /// </summary>
        internal void drawProfile(GraphicsWrapper g,EProfile.profileDefinition profile,double x_px,double y_px)
        {
            double pxpermx = 100 / profile.x_cm_pr_pixel;
            double pxpermy = 100 / profile.z_cm_pr_pixel;
            drawShape(g, x_px, y_px, pxpermx, pxpermy, Color.Yellow, 2);
        }
        EPolygon2D p = new EPolygon2D();
        /// <summary>
        /// The result is cached under a hash of the centre and heading. On a change, the points are
        /// copied, rotated by minus the heading, scaled by 100 and offset by the centre's x and y.
        /// Copying first leaves lines itself untouched.
        /// </summary>
        public EPolygon2D getPoints(EVector3D c,double gyro_deg)
        {
            if (!lines.Any()) return new EPolygon2D();
            Hash h = new Hash();
            h.add(c.GetHashCode());
            h.add(gyro_deg);
            if(DirtyCheck.begin(this,"poly").add(h.val).isDirty())
            {
                EVector2D cc = new EVector2D(c);
                var pol = lines.SelectMany(o => o.v).ToList();
                pol = pol.Select(o => new EVector2D(o)).ToList();
                foreach (var x in pol) x.rotateDEG(-gyro_deg);
                p = new EPolygon2D(pol.Select(o => o * 100 + cc).ToList());
            }
            return p;
        }



        /// <summary>
        /// The strips are recorded into the play list when isRecorded reports false and replayed
        /// afterwards. Width and colour are set outside the recording, so selection and colour
        /// changes still apply on replay.
        /// </summary>
        GLPlayList vessel_playlist = new GLPlayList();
        public void DrawGL(GLParameters glp, bool selected,Color waypointColor)
        {
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
                eGl.LineWidth(selected ? 3 : 2);
                eGl.glColor(waypointColor);
                if(vessel_playlist?.isRecorded() == false)
                {
                    vessel_playlist?.beginRecord();
                    foreach(var v in lines)
                    {
                        eGl.BeginLineStrip();
                        for(int i=0;i<v?.v?.Count;i++)
                        {
                            if(v.v[i] != null)
                            eGl.glVertex(v.v[i]);
                        }
                        eGl.End();
                    }
                    vessel_playlist?.endRecord();
                }
                vessel_playlist?.play();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Appends without extending bbox, unlike AddLine.
        /// </summary>
        public void Add(Line v)
        {
            lines.Add(v);
        }
    }
}
