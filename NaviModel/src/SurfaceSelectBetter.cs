/*
 * Shows a modal settings form where the user picks a reference surface, a comparison surface and
 * an optional boundary, and returns them as SurfaceSettings2, or null if the form is cancelled.
 * The nested QQ host supplies the form's three rows, each with a label, a "..." button, a save-key
 * pair for restoring a choice and, for surfaces, a validation message. Surface choices come from a
 * list rebuilt from the project on each use, so a stored choice is found again by matching its
 * descriptor text. With no boundary chosen, the area is the overlap of the two surfaces' bounding
 * boxes.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    class SurfaceSelectBetter
    {
        internal static SurfaceSettings2 getSurfaceSettings()
        {
            QQ qq = new QQ();
            AutoForm af = new AutoForm(qq, "Volume report settings", 300, true, null, null, 600);
            // A false dialog result means the user cancelled, so the caller gets null and must
            // handle that.
            if (af.ShowDialog(GlobalSingleton.MF) == false)
                return null;
            SurfaceSettings2 ss = new SurfaceSettings2();
            ss.s0 = qq.s0;
            ss.s1 = qq.s1;
            if (qq.boundary == null)
            {
                // No boundary chosen: the region becomes the overlap of the two surfaces' bounding
                // boxes, labelled "N/A" both in the settings and in the polygon's own name.
                ss.boundary = calculateIntersection(qq.s0, qq.s1);
                ss.boundaryname = "N/A";
                ss.boundary.m_sName = "N/A";
            }
            else
            {
                // The chosen boundary object is converted to a polygon, and its model name is kept
                // for the report.
                ss.boundary = qq.boundary.getPolylineCollectionBoundary(0.01);
                ss.boundaryname = qq.boundary.EModel.Name;
            }
            return ss;
        }

        /// <summary>
        /// Returns the rectangle shared by both surfaces' axis-aligned bounding boxes, as a
        /// polygon.
        /// </summary>
        private static EPolygon2D calculateIntersection(SomeSurface s0, SomeSurface s1)
        {
            EBoundingBox bb0 = s0.getBoundingBox();
            EBoundingBox bb1 = s1.getBoundingBox();
            EBoundingBox intersection = Alvetro.Utils.LocalGeometry.calculateIntersection(bb0, bb1);
            return intersection.getPolygon();
        }
        class QQ : AutoForm.Host
        {
            /// <summary>
            /// Both surfaces start as NoSurface, so getError shows "A surface must be selected"
            /// until the user picks one.
            /// </summary>
            public SomeSurface s0 = new NoSurface();
            public SomeSurface s1 = new NoSurface();
            public ENMSelectable boundary = null;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // The descriptor holds '|'-separated fields (type, model, surface); for display
                // they are joined with " - ".
                v.StringButtonsReadOnly("Reference", new string[] { "..." },
                    () => { return s0.getSelectDescriptor().Replace("|", " - "); },
                    (int i) => { onClickForSurface(ref s0, "Reference surface"); },
                    () => { return getSaveKey(s0); },
                    (string s) => { setSelected(s, ref s0); },
                    () => { return getError(s0); }
                );

                v.StringButtonsReadOnly("Comparison", new string[] { "..." },
                    () => { return s1.getSelectDescriptor().Replace("|", " - "); },
                    (int i) => { onClickForSurface(ref s1, "Comparison surface"); },
                    () => { return getSaveKey(s1); },
                    (string s) => { setSelected(s, ref s1); },
                    () => { return getError(s1); }
                );
                v.StringButtonsReadOnly("Boundary", new string[] { "..." },
                    () => { return ObjectSelector.getLabel(boundary); },
                    (int i) => { ObjectSelector.selectBoundary(ref boundary); },
                    () => { return ObjectSelector.getSaveKey(boundary); },
                    (string s) => { ObjectSelector.set(s, ref boundary); }
                );
            }

            private string getError(SomeSurface ss)
            {
                if (ss is NoSurface)
                    return "A surface must be selected";
                return null;
            }

            /// <summary>
            /// Restores a saved choice by looking for a project surface whose descriptor equals the
            /// key; the first match wins, and with no match the field keeps its current value.
            /// </summary>
            private void setSelected(string savekey, ref SomeSurface k)
            {
                List<SomeSurface> ss = getSurfacesInProject();
                foreach (SomeSurface t in ss)
                {
                    if (t.getSelectDescriptor() == savekey)
                    {
                        k = t;
                        break;
                    }
                }
            }

            string getSaveKey(SomeSurface s)
            {
                return s.getSelectDescriptor();
            }

            
            /// <summary>
            /// Each descriptor is split on '|' into the Type, Model and Surface columns, so row x
            /// of the list matches sl[x]; on cancel the referenced surface is left unchanged.
            /// </summary>
            private void onClickForSurface(ref SomeSurface ss, string caption)
            {
                List<SomeSurface> sl = getSurfacesInProject();
                List<string> hdr = new List<string>();
                hdr.Add("Type");
                hdr.Add("Model");
                hdr.Add("Surface");
                List<List<string>> contents = new List<List<string>>();
                foreach (SomeSurface ssx in sl)
                {
                    contents.Add(ssx.getSelectDescriptor().Split('|').ToList());
                }
                ListSelectWindow lsw = new ListSelectWindow(hdr, contents, false, caption);
                if (lsw.ShowDialog() != DialogResult.OK)
                    return;
                int x = lsw.selectedIndex;
                ss = sl[x];
            }
            /// <summary>
            /// Builds new surface objects on each call: one DTMSurface per map displayer of every
            /// survey with a tree, one TINSurface per TIN survey, then one PlaneSurface last.
            /// </summary>
            static List<SomeSurface> getSurfacesInProject()
            {
                List<SomeSurface> sl = new List<SomeSurface>();
                List<DBSurvey> dsl = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
                foreach (DBSurvey ds in dsl) 
                {
                    if (ds.tree != null)
                    {
                        List<Alvetro.Common.DTM.Maps.GeometryMapDisplayer> l2 = Alvetro.Common.DTM.Maps.GeometryMapDisplayer.getDisplayers(ds.tree.db);
                        foreach (Alvetro.Common.DTM.Maps.GeometryMapDisplayer gmd in l2)
                        {
                            // Displayers named "Count" backed by "count.map" and "Flat" displayers
                            // with no map file are not offered as surfaces.
                            if (gmd.name() == "Count" && gmd.GetMapFilename() == "count.map") { continue; }
                            if (gmd.name() == "Flat" && gmd.GetMapFilename() == null) { continue; }
                            DTMSurface d = new DTMSurface(ds, gmd);
                            sl.Add(d);
                        }
                    }
                }
                List<TinSurvey> dt = GlobalSingleton.DataModel.getSelectables<TinSurvey>();
                foreach (TinSurvey ts in dt)
                {
                    TINSurface tins = new TINSurface(ts);
                    sl.Add(tins);
                }
                PlaneSurface z = new PlaneSurface();
                sl.Add(z);
                return sl;
            }
        }
    }
}
