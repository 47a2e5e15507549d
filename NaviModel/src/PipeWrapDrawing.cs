/*
 * Wraps images from an imaging series onto a tube drawn along a chosen pipe or digitized line, and
 * adds edge-detection actions for those images. The chosen line object lives in a serialized
 * reference, guarded by a mode string, and the property grid edits it through the string property
 * `wo_property`. On each draw the line points and per-point diameters are read, lifted to a centre
 * line and turned into a textured `EPolyline3D`, which is cached until its inputs change. Edge
 * diagnostics read one text file per image and plot the values over time; double-clicking a graph
 * moves the camera to the track position at that time.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    public class PipeWrapDrawing : dynamicGridContent.IPropertyHost, ActionItems.ActionCollection.IActionOwner
    {
        /// <summary>
        /// Owning series; it supplies the image paths for texturing and edge detection, and is
        /// refreshed when the wrap target changes.
        /// </summary>
        public ImagingSeries imagingOwner;
        
        /// <summary>
        /// Tube diameter in metres, used only for digitized lines; pipelines supply their own
        /// diameters.
        /// </summary>
        double m_diameter_m = 1;
        /// <summary>
        /// Mode string saved as "WrapMode": "Nothing" means no target, "Object" means
        /// `wo_selectable` holds one.
        /// </summary>
        string wo_string = "Nothing";
        NMReference<ENMSelectable> wo_selectable = new NMReference<ENMSelectable>();
        /// <summary>
        /// The getter returns null while the mode is "Nothing". If the referenced object is gone or
        /// has no parent, it also resets both the reference and the mode, so a deleted line
        /// silently clears the wrap.
        /// </summary>
        public ENMSelectable wrapSelectable
        {
            get
            {
                if (wo_string == "Nothing")
                    return null;

                var er = wo_selectable.Target;
                if (er == null || er.m_Parent == null)
                {
                    wo_selectable.Target = null;
                    wo_string = "Nothing";
                    return null;
                }

                return er;
            }
            set
            {
                wo_selectable.Target = value;
                if (value == null)
                    wo_string = "Nothing";
                else
                    wo_string = "Object";
            }
        }

        /// <summary>
        /// Bound by name in `GetDynamicGrid`. It shows the target's label, or "Nothing" when there
        /// is no target.
        /// </summary>
        string wo_property
        {
            get
            {
                if (wrapSelectable != null)
                    return wrapSelectable.GetLabel();
                return "Nothing";
            }
            // "Nothing" clears the target and "Select..." opens the picker. Cancelling the picker
            // returns before the refresh and keeps the old target. Any other value, such as the
            // current label echoed back, only triggers the refresh.
            set
            {
                if (value == "Nothing")
                    wrapSelectable = null;

                if (value == "Select...")
                {
                    var l = getWrapObjectFromUser();
                    if (l == null)
                        return;
                    wrapSelectable = l;
                }

                imagingOwner.Refresh();
            }
        }

        /// <summary>
        /// Builds two parallel lists, one of display rows [type, label] and one of objects, so the
        /// dialog's selected row index maps straight to the object. Only pipes and digitized lines
        /// are offered. Returns null if there are none or the dialog is not confirmed with OK.
        /// </summary>
        private ENMSelectable getWrapObjectFromUser()
        {
            List<List<string>> possibles = new List<List<string>>();
            List<ENMSelectable> selectables = new List<ENMSelectable>();

            foreach (var selectable in GlobalSingleton.DataModel.getSelectables<ENMSelectable>())
            {
                string type = null;
                if (selectable is EPipeLine)
                    type = "Pipe";
                if (selectable is EDigitizedLine)
                    type = "Digitized Line";
                if (type != null)
                {
                    possibles.Add(new List<string>() { type, selectable.GetLabel() });
                    selectables.Add(selectable);
                }
            }

            if (possibles.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowWarning("No digitized lines or pipes in the project!", "Wrap images to...");
                return null;
            }

            var form = new Alvetro.Utils.ListSelectWindow(new List<string>() { "Type", "Name" }, possibles, false, "Wrap images to...");
            if (form.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK)
                return null;

            return selectables[form.selectedIndex];
        }

        /// <summary>
        /// The diameter field appears only for a digitized line, because pipelines carry their own
        /// diameters.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Pipe Wrap");
            dgc.addList("Wrap to line", "wo_property", new string[] { "Nothing", "Select..." }, "Select a line object to wrap images to");
            if (wrapSelectable is EDigitizedLine)
                dgc.addDoubleWithXYUnit("Diameter", "m_diameter_m", 1, "Diameter of tube to draw along the line");
        }


        /// <summary>
        /// Cached textured tube, rebuilt in `drawTextureMappedTube` when the line or diameters
        /// change.
        /// </summary>
        EPolyline3D texturedPolyline;
        internal void DrawGl(GLParameters Glp)
        {
            // Dropping the cache here means a later target always gets a freshly built tube.
            if (wrapSelectable == null)
            {
                texturedPolyline = null;
                return;
            }

            drawTextureMappedTube(Glp);
        }

        void drawTextureMappedTube(GLParameters Glp)
        {
            List<double> diameters_m;
            var top = getWrapLine(out diameters_m);

            // Rebuilds when there is no cache yet or when the dirty check under key "tpline"
            // reports a change in the points or the diameters.
            if (texturedPolyline == null || DirtyCheck.begin(this, "tpline").add(top).add(diameters_m).isDirty())
                texturedPolyline = createPolyline(top, diameters_m);

            texturedPolyline.DrawGL(Glp);
        }

        /// <summary>
        /// Orders the centre line so its attributes increase from first to last. If the first
        /// attribute is not smaller than the last, the attributes, points and diameters are all
        /// reversed together so they stay aligned index by index.
        /// </summary>
        EPolyline3D createPolyline(List<EVector3D> top, List<double> diameters_m)
        {
            var center = getCenterLine(top, diameters_m);

            var attrib = getAttributes(top);
            if (attrib.First() >= attrib.Last())
            {
                attrib = attrib.reverse();
                center = center.reverse();
                diameters_m = diameters_m.reverse();
            }
            
            // The mean diameter is converted from metres to centimetres; diameters of 0.5 and 1.5
            // m give an average of 1.0 m, so 100 cm.
            double lineDiameter_cm = Geometry.calcAverage(diameters_m.ToArray()) * 100;
            var texPline = new EPolyline3D(center, 0.01)
            {
                m_dLineDiameter_cm = lineDiameter_cm,
                m_dPointSize_m = 0.1,
                m_bDrawPoints = false,
                m_aAttributeArray = attrib,
                m_aDiameter_m = diameters_m.ToArray(),
                pixelGetter = new VideoImagePixelGetter(lineDiameter_cm, imagingOwner.ImagePaths)
            };
            
            return texPline;
        }

        /// <summary>
        /// Raises each point by half its diameter, converted from metres to cm, so the tube's top
        /// touches the given line. A point at z = 200 cm with a 1 m diameter gives a centre z of
        /// 200 + 1·100·0.5 = 250 cm.
        /// </summary>
        List<EVector3D> getCenterLine(List<EVector3D> top, List<double> diameters_m)
        {
            List<EVector3D> center = new List<EVector3D>(top.Count);
            for (int i = 0; i < top.Count; i++)
            {
                var vi = top[i];
                center.Add(new EVector3D(vi.x, vi.y, vi.z + diameters_m[i] * 100 * 0.5));
            }

            return center;
        }

        /// <summary>
        /// With no track, the attributes come from `Geometry.calculateDal` on the points. Otherwise
        /// each point gets the seconds between the data model's time for that position and a fixed
        /// reference time.
        /// </summary>
        List<double> getAttributes(List<EVector3D> top_cm)
        {
            if (GlobalSingleton.DataModel.getTrack(null) == null)
                return Geometry.calculateDal(top_cm);

            List<double> attributes = new List<double>(top_cm.Count);
            DateTime t0 = new DateTime(2010, 1, 1);
            foreach (var vec in top_cm)
            {
                var t = GlobalSingleton.DataModel.getTimeForPosition(vec);
                if (t0 == DateTime.MinValue)
                    t0 = t;

                double attri = (t - t0).TotalSeconds;
                attributes.Add(attri);
            }

            return attributes;
        }

        /// <summary>
        /// Returns the points in cm together with a diameter list of the same length. A digitized
        /// line repeats `m_diameter_m` for every point; a pipeline uses `getDiameters_m()`. Both
        /// outputs are null when there is no target or it is of another type.
        /// </summary>
        List<EVector3D> getWrapLine(out List<double> diameters_m)
        {
            diameters_m = null;

            if (wrapSelectable is EDigitizedLine digi)
            {
                var line = digi.m_vPointList_cm;
                diameters_m = new List<double>(line.Count);
                for (int i = 0; i < line.Count; i++)
                    diameters_m.Add(this.m_diameter_m);
                return line;
            }

            if (wrapSelectable is EPipeLine pipeline)
            {
                var line = pipeline.m_vPoints_cm;
                diameters_m = new List<double>(line.Count);
                for (int i = 0; i < line.Count; i++)
                    diameters_m = pipeline.getDiameters_m();
                return line;
            }

            return null;
        }

        /// <summary>
        /// Keys and defaults here must match earlier saved files; the reference is saved separately
        /// from the mode string that the `wrapSelectable` getter checks first.
        /// </summary>
        internal void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref wo_string, "WrapMode", "Nothing");
            ser.SerializeReference(wo_selectable, "WrapObject");
            ser.SerializeDouble(ref m_diameter_m, "Diameter", 1);
        }

        public void GetActions(ActionCollection ac)
        {
            ac.Add("Edge detection", onEdgeDetection);
            ac.Add("Edge diagnostics graph", onEdgeDiagnosticsGraph);
            if (wrapSelectable is EDigitizedLine)
                ac.Add("Diameter slider...", onDiameterSlider);
        }

        /// <summary>
        /// For each image, reads the first line of "&lt;image path&gt;.txt", split on '|'. Fields 1
        /// to 4 are parsed with the invariant culture as left edge, left slope, right edge and
        /// right slope. The time comes from the image file name in the format
        /// "yyyyMMdd-HHmmss.fff", measured in seconds from a fixed reference. Files that are
        /// missing, empty, unparsable or short of fields are skipped.
        /// </summary>
        void onEdgeDiagnosticsGraph()
        {
            string errTitle = "Edge Diagnostics";

            if (imagingOwner == null || imagingOwner.ImagePaths == null || imagingOwner.ImagePaths.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No images", errTitle);
                return;
            }

            var l0 = new List<EVector2D>();
            var l1 = new List<EVector2D>();
            var l2 = new List<EVector2D>();
            var l3 = new List<EVector2D>();
            
            var t0 = new DateTime(2015, 1, 1);

            for (int i = 0; i < imagingOwner.ImagePaths.Count; i++)
            {
                string apath = imagingOwner.ImagePaths[i] + ".txt";
                if (System.IO.File.Exists(apath))
                {
                    try
                    {
                        string[] lines = System.IO.File.ReadAllLines(apath);
                        if (lines.Length == 0)
                            continue;
                        var parts = lines[0].Split('|');
                        double xl, cl, xr, cr;
                        if (!double.TryParse(parts[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out xl)) continue;
                        if (!double.TryParse(parts[2], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out cl)) continue;
                        if (!double.TryParse(parts[3], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out xr)) continue;
                        if (!double.TryParse(parts[4], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out cr)) continue;
                        var t = (Alvetro.Common.Utils.ParsingTool.parseTime(System.IO.Path.GetFileNameWithoutExtension(apath), "yyyyMMdd-HHmmss.fff") - t0).TotalSeconds;
                        l0.Add(new EVector2D(t, xl));
                        l1.Add(new EVector2D(t, cl));
                        l2.Add(new EVector2D(t, xr));
                        l3.Add(new EVector2D(t, cr));
                    } catch (Exception)
                    {
                    }
                }

            }
            // No data points means no readable edge file was found for any image.
            if (l0.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No edges found, did you calculate it?", errTitle);
                return;
            }

            var gl0 = new Alvetro.Utils.GraphPainter.GraphLine(l0);
            var gl1 = new Alvetro.Utils.GraphPainter.GraphLine(l1);
            var gl2 = new Alvetro.Utils.GraphPainter.GraphLine(l2);
            var gl3 = new Alvetro.Utils.GraphPainter.GraphLine(l3);
            gl0.Name = "Left edge (pixels)";
            gl1.Name = "Left edge slope (dy/dx)";
            gl2.Name = "Right edge (pixels)";
            gl3.Name = "Right edge slope (dy/dx)";

            // One handler serves both graph windows; it shares the reference time so graph x
            // values turn back into absolute times.
            var clicker = new DoubleClickHandler() { t0 = t0 };

            var form0 = new SelroNor.EGraphForm("Edge Positions");
            form0.painter.addLine(gl0);
            form0.painter.addLine(gl2);
            form0.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.dateTimeNumberFormatter(t0);
            form0.setDoubleClickMethod(clicker.onDoubleClick);
            form0.Show(GlobalSingleton.MF);
            
            var form1 = new SelroNor.EGraphForm("Edge Slopes");
            form1.painter.addLine(gl1);
            form1.painter.addLine(gl3);
            form1.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.dateTimeNumberFormatter(t0);
            form1.setDoubleClickMethod(clicker.onDoubleClick);
            form1.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Turns a clicked graph x value (seconds since `t0`) back into a time, finds the position
        /// on the active track at that time and points the camera at it.
        /// </summary>
        class DoubleClickHandler
        {
            public DateTime t0;
            public void onDoubleClick(EVector2D k)
            {
                var t = t0.AddSeconds(k.x);
                var pos = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(t);
                GlobalSingleton.glp.Camera.SetTarget(pos);
            }
        }

        /// <summary>
        /// The slider works in whole millimetres from 10 to 2000, so 0.01 m to 2 m, and starts at
        /// the current diameter; 0.25 m starts it at 250.
        /// </summary>
        void onDiameterSlider()
        {
            var window = new Alvetro.Utils.SliderWindowWithXYValue("Wrap tube diameter", 10, 2000, (int)(m_diameter_m * 1000), false, 0.001);
            window.onSliderValueChanged += nyfunc;
            window.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Converts the slider value back to metres (250 → 0.25 m) and redraws all views; the
        /// changed diameter then marks the cached tube dirty.
        /// </summary>
        void nyfunc(int index, int value)
        {
            m_diameter_m = value * 0.001;
            GlobalSingleton.updateAllViews();
        }

        void onEdgeDetection()
        {
            var answer = Alvetro.Utils.EMessageBox.Show($"Detecting edges can be a long process, are you sure you want to continue for {imagingOwner.ImagePaths.Count} images?", "Edge Detection", "Yes|Cancel");
            // 1 is the second button, "Cancel", of "Yes|Cancel".
            if (answer == 1)
                return;

            Alvetro.Utils.ProgressForm.Start("Edge Detection", "Looking through images to detect edges", x => wFindEdges(x), false, null, GlobalSingleton.MF);
        }

        /// <summary>
        /// Runs on the progress form's worker and passes it the thread info together with every
        /// image path.
        /// </summary>
        void wFindEdges(Alvetro.Utils.ProgressForm.ThreadInfo ti)
        {
            new Alvetro.Utils.DetectManager(false).wRun(ti, imagingOwner.ImagePaths);
        }
    }
}
