/*
 * Builds, previews and commits a lawn-mower coverage pattern inside a selected boundary line.
 * ExposeGui runs DoDirtyCheck on every GUI pass. When the boundary points or this object's hash
 * code change, DoDirtyCheck starts GetLawnMowerPattern on a background task, which stores the
 * resulting lines, in metres, in LawnMowerPatterns for the draw methods to read. The static
 * GetLawnMowerPattern cuts parallel lines around enlarged no-go zones. When split is off, it joins
 * those lines with arc or single-point connectors into one polyline. OnLawnMowerPatternOK turns
 * the stored lines into digitized lines or runlines, and detaches these settings from the
 * boundary.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using CaltaTec;
using NaviModel.Geofences;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel
{
    public class LawnMowerLineSettings : Geometry.LawnMowerLineSettings, Host
    {
        /// <summary>
        /// Set to false by the two-argument constructor, which fixes the output type; ExposeGui
        /// then hides the Output radio selector.
        /// </summary>
        private bool showOutputType = true;
        /// <summary>
        /// Latest computed pattern lines, in metres. The background task replaces the whole list
        /// rather than editing it in place.
        /// </summary>
        private List<List<EVector2D>> LawnMowerPatterns = new List<List<EVector2D>>();
        private NMReference<ENMSelectable> boundaryRef = new NMReference<ENMSelectable>();
        /// <summary>
        /// Returns null when the referenced target is missing or is not an EDigitizedLine, and
        /// every caller checks for that.
        /// </summary>
        public EDigitizedLine Boundary { get { return boundaryRef.Target as EDigitizedLine; } set { boundaryRef.Target = value; } }

        public LawnMowerLineSettings()
                        : base()
        {

        }

        /// <summary>
        /// Used when the caller already knows the output kind, so the user cannot change it here.
        /// </summary>
        public LawnMowerLineSettings(OutputType output, ENMSelectable boundary)
        {
            outputType = output;
            showOutputType = false;

            boundaryRef.Target = boundary;
        }

        /// <summary>
        /// Used as metres per second: ExposeGui divides TotalDistance_m by it and shows the result
        /// as seconds.
        /// </summary>
        public double speed = 1;
        public OutputType outputType;

        public enum OutputType
        {
            [FriendlyName("Digitized Lines")]
            DigitizedLines,
            Runline
        }


        /// <summary>
        /// Hashes the boundary points. Key "BB" re-attaches these settings to the boundary when the
        /// points change. Key "AA" also includes this object's own GetHashCode and triggers a
        /// recompute. Nothing is hashed or recomputed while Boundary is null.
        /// </summary>
        private void DoDirtyCheck()
        {
            DirtyCheck.DirtyList dc = DirtyCheck.getList(this);
            Hash hash = new Hash();

            if (Boundary == null)
                return;

            foreach (var v in Boundary.m_vPointList_cm)
            {
                hash.add(v.GetHashCode());
            }

            if (dc.begin("BB")
                .add(hash.val)
                .isDirty())
            {
                if (Boundary != null)
                    Boundary.LawnMowerLineSettings = this;
            }


            if (dc.begin("AA")
                    .add(GetHashCode())
                    .add(hash.val)
                    .isDirty())
            {
                // Not awaited: the views refreshed on the next line may still show the previous
                // pattern, and the new one appears on a later redraw.
                Task.Run(GetLawnMowerPattern);

                GlobalSingleton.updateAllViews();
            }
        }


        public Hash GetHash()
        {
            Hash hash = new Hash();

            hash.add(lineDistance);
            hash.add(turnRadius);
            hash.add(direction_deg);
            hash.add(avoideZoneOffset);
            hash.add(split);
            // ConnectionType enters through its enum hash code, so switching between arc and
            // single-point connectors changes the result.
            hash.add(ConnectionType.GetHashCode());

            return hash;
        }
        
        public virtual void ExposeGui(Handler v)
        {
            // Runs before the fields below are edited, so any change made in this pass is only
            // picked up on the next call.
            DoDirtyCheck();

            // Trimming keeps a null name null.
            v.String("Name", ref name); name = name?.Trim();
            BoundarySelectContextButtonHelper.addBoundary2(v, nameof(Boundary), boundaryRef);
            
            LawnMowerModelView.ExposeGui(v, this);

            v.DoubleWithSpeedUnit("Speed", ref speed);

            if (showOutputType)
            {
                v.RadioEnum("Output", ref outputType, show: true);
            }

            // Start and end KP only matter for runline output, so they are shown only then.
            if(outputType == OutputType.Runline)
            {
                v.Section("Runline", false);
                v.DoubleWithKPUnit("Start " + GlobalUnitScheme.GetKPUnit(), ref startKP);
                v.DoubleWithKPUnit("End " + GlobalUnitScheme.GetKPUnit(), ref endKP);
            }

            v.Section("Result", false);

            v.String("Total Distance", EUtil.FormatWithXYUnit(TotalDistance_m));
            v.String("Total Straights", TotalTurns.ToString());

            // With zero distance or speed the previous TravelTime is kept. Example: 1200 m at 2
            // gives 600 s, shown as 0:10:00.
            if(TotalDistance_m > 0 && speed > 0)
            {
                TravelTime = TotalDistance_m / speed;
            }
            v.String("Total Time", string.Format("{0:g}", TimeSpan.FromSeconds(TravelTime)));
        }

        public virtual void DrawLawnMowerPattern(GLParameters Glp)
        {
            if(split)
            {
                DrawSplitLines(Glp);
            }
            else
            {
                DrawReroutedLine(Glp);
            }
        }

        /// <summary>
        /// Draws only the first pattern, which is the single joined polyline when split is off. Its
        /// length becomes TotalDistance_m.
        /// </summary>
        private void DrawReroutedLine(GLParameters Glp)
        {
            if (Boundary == null)
                return;

            // Drawing height comes from the first boundary point, in centimetres, scaled by 0.01.
            double z_cm = Boundary?.m_vPointList_cm[0]?.z ?? 0;

            if (!LawnMowerPatterns.Any())
                return;

            var lrl = new EPolyline3D(Geometry.SimplifyPolyline(LawnMowerPatterns.FirstOrDefault(), 0.01)
                                        ?.ConvertTo3D(z_cm * 0.01).ToList(), 0.01)
            {
                lineColor = Color.FromArgb(22, 219, 101)
            };
            this.TotalDistance_m = lrl.getLength();

            lrl.m_bDrawAttributeDirection = true;
            lrl.m_aAttributeArray = Geometry.calculateDal(lrl.m_vPoints);

            lrl.Update();
            lrl.DrawGL(Glp);
        }

        /// <summary>
        /// Draws every pattern line separately. TotalDistance_m ends up as the length of the last
        /// line drawn, and min tracks the shortest.
        /// </summary>
        private void DrawSplitLines(GLParameters Glp)
        {
            if (Boundary == null)
                return;

            double z_cm = Boundary?.m_vPointList_cm[0]?.z ?? 0;

            double min = double.MaxValue;

            for (int i = 0; i < LawnMowerPatterns.Count; i++)
            {
                var lrl = new EPolyline3D(Geometry.SimplifyPolyline(LawnMowerPatterns[i], 0.01)
                                            .ConvertTo3D(z_cm * 0.01).ToList(), 0.01)
                {
                    lineColor = Color.FromArgb(22, 219, 101)
                };
                var temp = lrl.getLength();
                TotalDistance_m = temp;
                if (temp < min) min = temp;

                lrl.m_aAttributeArray = Geometry.calculateDal(lrl.m_vPoints);

                lrl.m_bDrawAttributeDirection = true;
                lrl.Update();
                lrl.DrawGL(Glp);
            }

            // Example: if the shortest line measures 250, endKP becomes 2.5. With no lines at all,
            // min stays double.MaxValue.
            if (startKP == 0)
                endKP = min * 0.01;
        }

        /// <summary>
        /// Builds the digitized lines first; that call also detaches the settings from the
        /// boundary. The lines are then either added to the digitized line manager, or turned into
        /// runlines in one new container named after pls.name.
        /// </summary>
        public static void OnLawnMowerPatternOK(LawnMowerLineSettings pls)
        {
            // Digi lines
            var lines = OnLawnMowerPatternSettingsOK(pls);

            if (pls == null)
                return;

            if(pls.outputType == OutputType.DigitizedLines)
            {
                var dlm = GlobalSingleton.DataModel.GetDigitizedLineManager();

                foreach (var l in lines)
                {
                    dlm.AddChild(l);
                }
            }
            else
            {
                var rlm = GlobalSingleton.DataModel.GetRunlineManager(true);

                var container = rlm.AddNewContainer(pls.name);
                for (int i = 0; i < lines.Count; i++)
                {
                    // Only a zero-length KP range is filled in. Example: startKP 0 and
                    // TotalDistance_m 1500 give endKP 1.5. After that the two values differ, so
                    // later lines keep it.
                    if (pls.startKP == pls.endKP)
                    {
                        var length = lines[i].m_vSortedPoints.calculateLength(true);
                        pls.endKP = pls.startKP + pls.TotalDistance_m * 0.001;
                    }

                    // Rewritten on every pass, after the container has already been named. The
                    // first runline gets this timestamped name and the Centerline flag. Later
                    // runlines are labelled with their offset, e.g. lineDistance 5 and i = 2 give
                    // "10" plus the XY unit short name.
                    pls.name = "Lawn Mower Pattern " + DateTime.Now.ToStringFilename();

                    container?.AddNewRunlineFromPoints(lines[i].m_vPointList_cm,
                                                        pls.startKP,
                                                        pls.endKP,
                                                        GRunline.RunlineTypes.SwitchFirstLast
                                                        | ( i==0 ? GRunline.RunlineTypes.Centerline : GRunline.RunlineTypes.NONE),
                                                        pls.lineDistance,
                                                        (i == 0 ? pls.name : GlobalUnitScheme.GetXYValue(i * pls.lineDistance) + " " + GlobalUnitScheme.GetXYUnitShortName()), true);
                }
            }
        }


        private void GetLawnMowerPattern()
        {
            // Reads Boundary once into a local so that the rest of this background run uses one
            // boundary; with none, the stored patterns are cleared.
            var d = Boundary;
            if (d == null)
            {
                this.LawnMowerPatterns = new List<List<EVector2D>>();
                return;
            }

            var boundaryPoints = d.m_vPointList_cm;

            var LawnMowerPatterns = GetLawnMowerPattern(this, boundaryPoints);
            this.LawnMowerPatterns = LawnMowerPatterns;
        }

        /// <returns>List of lawnmower patterns each being a list of 2d points in m</returns>
        public static List<List<EVector2D>> GetLawnMowerPattern(LawnMowerLineSettings pls, List<EVector3D> boundaryPoints)
        {
            // Converts boundary points from centimetres to metres and drops z.
            var boundaryList = boundaryPoints.Select(o => o * 0.01).ConvertTo2D().ToList();

            // Collects every no-go zone in the project as a polygon in metres.
            // GetLawnMowerPatternSplit_m then keeps only those that lie inside the boundary.
            var polygonList = ExclusionZone.GetAllNoGoZonesInProject()
                .Select(o => o.GetHostBoundaryPolygon_cm())
                .Select(z => new EPolygon2D(Geometry.scale(z.getPoints(), 0.01))) // Convert to m
                .ToList();

            var LawnMowerPatternsList = GetLawnMowerPatternSplit_m(boundaryList, polygonList, pls);

            // With split off, each pair of neighbouring lines gets a connector inserted between
            // them, and everything is then flattened into one line.
            if (!pls.split)
            {
                try
                {
                    if (pls.ConnectionType == Geometry.LawnMowerLineSettings.ConnectionTypes.Arc)
                    {
                        // Each step normally inserts a connector after line i, so i += 2 moves to
                        // the next original line; a step that inserts none first steps back by one.
                        // The loop bound is read each pass and so takes the inserted items into
                        // account.
                        for (int i = 0; i < LawnMowerPatternsList.Count - 1; i += 2)
                        {
                            // The last two points of line i and the first two of line i + 1 give
                            // the end and start headings for the turn. Each line therefore needs
                            // at least two points.
                            var p = LawnMowerPatternsList[i][LawnMowerPatternsList[i].Count - 2];
                            var a = LawnMowerPatternsList[i].Last();

                            var b = LawnMowerPatternsList[i + 1].First();
                            var c = LawnMowerPatternsList[i + 1][1];

                            var l = ShortestPathFactory.create(p, a, b, c, pls.turnRadius).getShortestPath().ToList();

                            var v3l = l.ConvertTo3D(0).ToList();
                            // The arc is scaled to centimetres for the ExclusionZone calls. Those
                            // calls also receive turnRadius and avoideZoneOffset times 100 as
                            // integers, e.g. 2.5 becomes 250.
                            v3l = Geometry.scale(v3l, 100);

                            ExclusionZone ez;
                            if (ExclusionZone.LinePassesThroughNoGoZone(v3l, null, out ez))
                            {
                                var newLine = ExclusionZone.GetReRoutedLine(
                                            boundaryPoints.ConvertTo2D().ToList(), v3l,
                                            (int)(pls.turnRadius * 100), (int)(pls.avoideZoneOffset * 100));

                                // One rerout is enough. No need to implement infinite loop here
                                if (!ExclusionZone.LinePassesThroughNoGoZone(newLine, null, out ez))
                                {
                                    newLine = Geometry.scale(newLine, 0.01);
                                    LawnMowerPatternsList.Insert(i + 1, (newLine.ConvertTo2D()).ToList());
                                }
                                else
                                {
                                    i--;
                                }
                            }
                            else
                            {
                                // The arc clears all no-go zones, so it is used unchanged as the
                                // connector.
                                LawnMowerPatternsList.Insert(i + 1, l);
                            }
                        }
                    }
                    else if (pls.ConnectionType == Geometry.LawnMowerLineSettings.ConnectionTypes.SinglePoint)
                    {
                        // Places one connector point midway between a point turnRadius beyond the
                        // end of line i and a point turnRadius before the start of line i + 1.
                        // Example: b = (10,0) heading east, c = (10,5) heading west, radius 2
                        // gives pb = (12,0), cp = (12,5) and middle = (12,2.5).
                        for (int i = 0; i < LawnMowerPatternsList.Count - 1; i += 2)
                        {
                            var a = LawnMowerPatternsList[i][LawnMowerPatternsList[i].Count - 2];
                            var b = LawnMowerPatternsList[i].Last();

                            var c = LawnMowerPatternsList[i + 1].First();
                            var d = LawnMowerPatternsList[i + 1][1];

                            var pb = (b - a).normalize() * pls.turnRadius + b;
                            var cp = (c - d).normalize() * pls.turnRadius + c;
                            var middle = (pb + cp) / 2;

                            LawnMowerPatternsList.Insert(i + 1, new List<EVector2D>() { middle });
                        }
                    }

                    // Joins lines and connectors in order into one polyline, which
                    // DrawReroutedLine reads as the first pattern.
                    LawnMowerPatternsList = new List<List<EVector2D>>() { LawnMowerPatternsList.SelectMany(o => o).ToList() };
                }
                catch (Exception e)
                {
                    // After a failure, the list is returned as the failure left it, possibly with
                    // some connectors inserted and not flattened.
                    ECrashLog.writeLogLine(e.ToString());
                    GlobalSingleton.LogMessage("Connecting Parallel lines failed");
                }
            }

            return LawnMowerPatternsList;
        }

        /// <summary>
        /// Each stored line is simplified, scaled from metres to centimetres with z set to 0, and
        /// wrapped as a digitized line. An index is appended to the name only when there is more
        /// than one line. When pls or its patterns are null, the boundary is not detached.
        /// </summary>
        public static List<EDigitizedLine> OnLawnMowerPatternSettingsOK(LawnMowerLineSettings pls)
        {
            var list = new List<EDigitizedLine>();

            if (pls == null)
                return new List<EDigitizedLine>();

            var lmp = pls.LawnMowerPatterns;

            if (lmp == null)
                return new List<EDigitizedLine>();

            for (int i = 0; i < lmp.Count; i++)
            {
                var points = Geometry.SimplifyPolyline(lmp[i], 0.01)
                    .Select(o => o * 100)
                    .ConvertTo3D(0)
                    .ToList();

                EDigitizedLine dl = new EDigitizedLine(EDigitizedLine.Types.None, points);
                var count = lmp.Count > 1 ? " " + i.ToString() : "";
                dl.EModel.Name = pls.name + count;
                list.Add(dl);
            }

            var el = pls.Boundary;
            if (el != null)
                el.LawnMowerLineSettings = null;

            return list;
        }

        /// <summary>
        /// Only no-go zones whose bounding box lies inside the boundary are enlarged by
        /// avoideZoneOffset and cut out; other zones are ignored. An empty boundary gives an empty
        /// result.
        /// </summary>
        public static List<List<EVector2D>> GetLawnMowerPatternSplit_m(List<EVector2D> boundaryList_m, List<EPolygon2D> exclusionZones_m, LawnMowerLineSettings lawnMowerLineSettings)
        {
            var polygonsToCut = new List<List<EVector2D>>();
            if (boundaryList_m.Count == 0)
                return new List<List<EVector2D>>();

            var boundary = new EPolygon2D(boundaryList_m);

            foreach (var polygon in exclusionZones_m)
            {
                var points = polygon.getPoints();
                var tzPol = new EPolygon2D(points);

                if (boundary.boundingBoxInside(tzPol.getBoundingBox()))
                {
                    var tzList = new EPolygon2D(points).GetEnlargedPolygon(lawnMowerLineSettings.avoideZoneOffset);
                    polygonsToCut.Add(tzList);
                }
            }

            if (boundaryList_m.Count > 0)
            {
                return Geometry.MakeLawnMoverPatternSplit(boundaryList_m, polygonsToCut, lawnMowerLineSettings);
            }

            return new List<List<EVector2D>>();
        }

        public static void OnCancelLawnMowerPatternClicked(LawnMowerLineSettings pls)
        {
            // Cancelling only detaches these settings from the boundary; the computed pattern is
            // left in place.
            var el = pls.Boundary;
            if (el != null)
                el.LawnMowerLineSettings = null;
        }
    }
}
