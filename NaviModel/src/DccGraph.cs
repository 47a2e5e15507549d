/*
 * Produces one curve of the along-line graph: the distance from a chosen line to the parent
 * AlongLineGraphNode's reference line, plotted against the reference axis value. A selectable
 * sampling method turns the reference points, their axis values and this line's points into
 * DistanceRecords. A separate distance function then reduces each record to a horizontal, vertical
 * or 3D value. The curve is rebuilt only while visible, and only when the reference revision, this
 * line, the two method choices or the sampling method's own state change. The records are kept so
 * they can optionally be drawn in 3D.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public class DccGraph : NMGraphLine
    {
        public NMReference<ENMSelectable> line = new NMReference<ENMSelectable>();

        /// <summary>
        /// The order must match dmethods, since the constructor indexes that array with the enum
        /// value: H gives "Horizontal (XY)".
        /// </summary>
        public enum eDistanceMethod
        {
            H, V, ThreeD
        };

        /// <summary>
        /// Stored and shown as strings; each string's position pairs it with the method instance at
        /// the same index in dms.
        /// </summary>
        static string[] methods = {
                                      "Distance to reference axis",
                                      "From all to all",
                                      "Smooth reference"
                                  };
        
        DistanceMethod[] dms = {
            new DistanceToReference(),
            new FromAllToAllMethod(),
            new SmoothReference()
        };


        /// <summary>
        /// Paired by index with dfuncs, so both arrays must keep the same order.
        /// </summary>
        static string[] dmethods = {
            "Horizontal (XY)",
            "Vertical (Z)",
            "3D Distance (XYZ)"
        };

        static Func<DistanceRecord,double>[] dfuncs = {
            dm_horizontal,
            dm_vertical,
            dm_3d
        };


        bool drawDistanceRecords = false;
        List<DistanceRecord> records = new List<DistanceRecord>();
        string method = methods[0];

        string dmethod = dmethods[0];

        /// <summary>
        /// Resolves the selected sampling string to its instance by position, so "From all to all"
        /// gives dms[1].
        /// </summary>
        DistanceMethod currentMethod
        {
            get
            {
                if (method == methods[0]) return dms[0];
                if (method == methods[1]) return dms[1];
                if (method == methods[2]) return dms[2];
                // A method string that matches no entry yields null, and the later calculation
                // then produces an empty curve.
                return null;
            }
        }

        public static string s_GetTypeName() { return "DccGraph"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public DccGraph()
        {
        }

        public DccGraph(ENMSelectable line, eDistanceMethod dm=eDistanceMethod.H)
        {
            this.line.Target = line;
            this.EModel.Name = line?.GetLabel();
            this.dmethod = dmethods[(int)dm];
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addSingleLine("Line object", line);
            dgc.addBool("Draw calculation information", "drawDistanceRecords");

            dgc.addCategory("Distance calculation");
            dgc.addList("Sampling", "method", methods);
            dgc.addList("Distance", "dmethod", dmethods);
            dgc.addClass(currentMethod);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(line, "Line");
            ser.SerializeBool(ref drawDistanceRecords, "DrawRecords", false);
            ser.SerializeString(ref method, "Sampling", methods[0]);
            ser.SerializeString(ref dmethod, "Distance", dmethods[0]);

            // Every sampling method is saved under its class name, not only the selected one, so
            // switching methods keeps each one's settings.
            for (int i = 0; i < dms.Length; i++)
            {
                DistanceMethod dm = dms[i];
                string name = dm.GetType().Name;
                ser.SerializeSerializable(dm, name);
            }
        }

        /// <summary>
        /// Red text flags a graph whose line reference is empty.
        /// </summary>
        public override Color GetTextColor()
        {
            if(line.Target != null)
            {
                return base.GetTextColor();
            }
            return Color.Red;
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (drawDistanceRecords)
            {
                doDrawDistanceRecords(Glp);
            }
        }

        /// <summary>
        /// Each record is drawn as a green segment from p0 to p1, scaled by 100, and only while the
        /// measured line is visible.
        /// </summary>
        void doDrawDistanceRecords(GLParameters Glp)
        {
            ENMSelectable e = line.Target;
            if (e != null && e.m_bVisible)
            {
                if (records != null)
                {
                    foreach (DistanceRecord dr in records)
                    {
                        Glp.DrawLine(dr.p0 * 100, dr.p1 * 100, Color.Green, 2);
                    }

                    currentMethod?.DrawGL(Glp);
                }
            }
        }

        /// <summary>
        /// The record's xy.y component is used as the horizontal distance, while its xy.x is the
        /// graph x.
        /// </summary>
        static double dm_horizontal(DistanceRecord dr)
        {
            return dr.xy.y;
        }

        /// <summary>
        /// Signed: positive when p1 lies above p0, so z values of 5 and 2 give 3.
        /// </summary>
        static double dm_vertical(DistanceRecord dr)
        {
            return dr.p1.z - dr.p0.z;
        }

        /// <summary>
        /// Unsigned straight-line distance between the two record points.
        /// </summary>
        static double dm_3d(DistanceRecord dr)
        {
            return dr.p0.Distance(dr.p1);
        }

        /// <summary>
        /// An unknown distance string falls back to the horizontal function.
        /// </summary>
        Func<DistanceRecord,double> getMethod()
        {
            for (int i = 0; i < dmethods.Length; i++)
            {
                if (dmethod == dmethods[i])
                {
                    return dfuncs[i];
                }
            }
            return dfuncs[0];
        }

        /// <summary>
        /// Reads the parent's reference data on each tick; if the parent, its data or this line is
        /// missing or empty, the records and the curve are cleared and only the base result is
        /// returned.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool dirty = base.OnTimer(ticks);

            AlongLineGraphNode part = getParent<AlongLineGraphNode>();
            int refline_revision = part?.refline_revision ?? 0;

            List<EVector3D> refline_points = part?.refline_points;
            List<double> refline_s = part?.refline_s;
            List<EVector3D> thisline_points = line?.Target?.getPolylineCollectionLine();

            if (refline_points == null || refline_s == null || thisline_points == null || refline_points.Count == 0 || refline_s.Count == 0 || thisline_points.Count == 0)
            {
                records = new List<DistanceRecord>();
                graphLine.clear();
                return dirty;
            }


            Func<DistanceRecord,double> f = getMethod();

            // Hidden graphs skip recomputation and keep their last curve.
            if (m_bVisible)
            {
                bool methodCacheDirty = (currentMethod != null && currentMethod.isDirty());
                // All three dirty checks are evaluated before the condition below, so none of them
                // is skipped by short-circuiting.
                bool otherCacheDirty = DirtyCheck.begin(this, "mm")
                    .add(method)
                    .add(dmethod)
                    .isDirty();
                if (DirtyCheck.begin(this, "g")
                    .add(refline_revision)
                    .add(thisline_points)
                    .isDirty() || otherCacheDirty || methodCacheDirty)
                {
                    // A null sampling method gives no records; the records are then sorted by xy.x
                    // so the curve points ascend in graph x.
                    records = currentMethod?.calc(refline_points, refline_s, thisline_points) ?? new List<DistanceRecord>();
                    IOrderedEnumerable<DistanceRecord> recs = records.OrderBy(aa => aa.xy.x);
                    eList<EVector2D> pts = new eList<EVector2D>();
                    foreach (DistanceRecord item in recs)
                    {
                        double v2 = f(item);
                        EVector2D p2 = new EVector2D(item.xy.x, v2);
                        pts.Add(p2);
                    }

                    graphLine.pts = pts;
                    // Reports a change after every rebuild.
                    return true;
                }
            }

            return dirty;
        }
    }
}
