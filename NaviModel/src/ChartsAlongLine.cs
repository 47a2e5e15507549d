/*
 * Creates a new chart series by placing evenly spaced chart rectangles along a polyline the user
 * picks. s_onChartsAlongLine gets the line, and onCreateChartsAlongLine handles each of its point
 * lists separately. createChartsAlongLine flattens a list, asks for settings until they validate
 * or the user cancels, then computes chart centres, headings and names. Each point list with
 * accepted settings becomes its own series, which is draped and added to the project.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Utils;
using static SelroNor.AutoControl;

namespace NaviModel {
    internal class ChartsAlongLine {
        public static void s_onChartsAlongLine() {
            var line = GlobalSingleton.DataModel.getSingleLineFromUser();
            if (line == null) return;

            PolylineCollectionParameters pcp = line.getPolylines();
            onCreateChartsAlongLine(pcp);
        }

        internal static void onCreateChartsAlongLine(PolylineCollectionParameters pcp) {
            foreach (List<EVector3D> list in pcp.getPointLists()) {
                createChartsAlongLine(list);
            }
        }
        /// <summary>
        /// Each call builds fresh settings: start defaults to 0 and end to the summed horizontal
        /// length of the line. The result is null when the dialog is cancelled.
        /// </summary>
        private static ChartSeriesSettings getChartSeriesSettings(List<EVector3D> line) {
            var settings = new ChartSeriesSettings();
            settings.start = double.MaxValue;
            settings.end = double.MaxValue;

            if (settings.start == double.MaxValue || settings.end == double.MaxValue) {
                double tot = 0;
                for (int i = 1; i < line.Count; i++) {
                    tot += line[i].horizontalDistance(line[i - 1]);
                }
                settings.start = 0;
                settings.end = tot;
            }

            var af = new AutoForm(settings, "Create Charts");
            if (!af.ShowDialog(GlobalSingleton.MF)) {
                return null;
            }

            return settings;
        }
        private static void createChartsAlongLine(List<EVector3D> line) {
            for (int i = 0; i < line.Count; i++) {
                // Heights are cleared so that distances and positions along the line are worked
                // out in plan view.
                line[i].z = 0;
            }
            ChartSeriesSettings settings;
            while (true) {
                settings = getChartSeriesSettings(line);
                if (settings == null) return;

                string errors = "";
                if (settings.name == "") {
                    errors += "Invalid name\n";
                }
                if (settings.w <= 0) {
                    errors += "Invalid width\n";
                }
                if (settings.h <= 0) {
                    errors += "Invalid height\n";
                }
                if (settings.overlap > 99) {
                    errors += "Overlap too big\n";
                }
                if (settings.start >= settings.end) {
                    errors += "Start/End mismatch\n";
                }
                if (errors.Length > 0) {
                    // Any button other than index 1 reopens the settings dialog; index 1 returns
                    // without creating charts.
                    int btn = EMessageBox.Show(errors.Trim(), "Charts Along Line", "Retry|Cancel", MessageIcon.Exclamation);
                    if (btn != 1) continue;
                    return;
                }
                break;
            } 

            var dal = Geometry.calculateDal(line);
            // This equals the width times (1 - overlap/100): a 100 m width with 10 % overlap puts
            // chart centres 90 m apart.
            double distbetween = (settings.w * 0.01) * (100 - settings.overlap);
            if (distbetween <= 0) {
                EMessageBox.ShowError("No distance!", "Create Charts");
                return;
            }
            // The count rounds up, so a 1000 m stretch at 90 m spacing gives 12 charts, and the
            // last one may extend past the end.
            int count = (int)Math.Ceiling((settings.end - settings.start) / distbetween);
            if (count <= 0) {
                EMessageBox.ShowError("No charts!", "Create Charts");
                return;
            }

            List<EVector3D> list = new List<EVector3D>(count);
            List<double> lstKp = new List<double>(count);
            // The first centre sits half a spacing after the start, so with a start of 0 and 90 m
            // spacing the centres fall at 45, 135 and so on.
            double kp = settings.start + distbetween * 0.5;

            for (int i = 0; i < count; i++) {
                EVector3D newpoint = Geometry.PointAlongLine(line, dal, kp);
                lstKp.Add(kp);
                list.Add(newpoint);
                kp += distbetween;
            }
            List<double> listDirections = new List<double>(count);
            // Each chart's angle comes from the negated heading of its reversed normal at that
            // centre.
            var listNormals = Geometry.CalculateNormalList(list);
            for (int i = 0; i < count; i++) {
                EVector2D newpoint = new EVector2D(listNormals[i] * -1);
                listDirections.Add(-newpoint.heading_deg());
            }

            var series = new ChartSeries();
            for (int i = 0; i < count; i++) {
                var newpoint = list[i];
                double angle = listDirections[i];

                // Names carry the rounded KP span of the chart: a 100 m wide chart centred at 45
                // becomes "name_-5_95".
                double kpstart = Math.Round(lstKp[i] - settings.w * 0.5);
                double kpend = Math.Round(lstKp[i] + settings.w * 0.5);
                string s = settings.name;
                s += "_" + kpstart.ToString() + "_" + kpend.ToString();
                // Positions and sizes are given in metres and scaled by 100 to the centimetres
                // Chart expects.
                var chart = new Chart(newpoint.x * 100, newpoint.y * 100, settings.w * 100, settings.h * 100, angle, s);
                series.AddChild(chart);
            }
            series.onDrapeToTerrain();
            series.addToProject();
        }
        class ChartSeriesSettings : AutoForm.Host
        {
            public string name;
            public double w;
            public double h;
            public double overlap;
            public double start;
            public double end;
            /// <summary>
            /// Computed only on the first ExposeGui call, from the end value, which at that point
            /// is the line length.
            /// </summary>
            string length;

            public void ExposeGui(Handler v) {
                if (length == null) length = EUtil.FormatWithXYUnit(end);

                v.String("Name", ref name);
                v.DoubleWithXYUnit("Width", ref w, 1.0, w <= 0 ? "Width has to be larger than 0" : null);
                v.DoubleWithXYUnit("Height", ref h, 1.0, h <= 0 ? "Height has to be larger than 0" : null);
                v.Double("Overlap", ref overlap, "%", 1.0, overlap < 0 || overlap > 50 ? "Overlap has to be in the range 0..50%" : null);
                v.DoubleWithXYUnit("Start", ref start);
                v.DoubleWithXYUnit("End", ref end);
                v.String("Line length", length);
            }
        }
    }
}
