/*
 * Holds the interchangeable freespan calculators that re-drape a route's cable points, the cable
 * and route data they work on, and console helpers for the tree view and fonts. Each calculator
 * rewrites z values in the given list in place. Equilibrium, springs and catenary work at 1/100 of
 * the input scale and treat each point's incoming z as a level the cable may not pass. clone
 * copies a calculator's settings, and getDirtyHash folds those settings into one value. Route
 * keeps one RoutePoint per sample with matching distance lists, and getRangeIndices searches those
 * distances for plotting.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Common.DTM;
using static Alvetro.Common.MGeometry.Geometry;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Settings handed to drapeWithConstrains: turnRadius is read by the turn-radius calculator and
    /// cp by the catenary calculator.
    /// </summary>
    class FSSettings
    {
        public double turnRadius;
        public CableProperties cp;
    }

    abstract class FreespanCalculator : DynamicGridOption
    {
        /// <summary>
        /// Implementations change the points in v in place; the list keeps its length and order.
        /// </summary>
        public abstract void drapeWithConstrains(List<EVector3D> v, FSSettings fss);
        public abstract FreespanCalculator clone();

        public abstract int getDirtyHash();
    }

    class NoneFreespanCalculator : FreespanCalculator
    {
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        public override void Serialize(ESerializer ser)
        {
        }

        public override void drapeWithConstrains(List<EVector3D> v, FSSettings fss)
        {
        }

        public override FreespanCalculator clone()
        {
            return new NoneFreespanCalculator();
        }

        public override string getOptionName()
        {
            return "None";
        }

        public override int getDirtyHash()
        {
            return 0;
        }
    }

    class TurnRadiusFreespanCalculator : FreespanCalculator
    {
        bool applyStiffness = false;
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addBool("Stiffness", "applyStiffness", "");
        }
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref applyStiffness, "ApplyStiffness", false);
        }
        public override void drapeWithConstrains(List<EVector3D> v, FSSettings fss)
        {
            
            if (applyStiffness)
            {
                // Softening runs before lifting, so the lift works on the softened line.
                Geometry.SoftenToTurnradiusTop(v, fss.turnRadius);
            
            }
            Geometry.LiftToTurnRadius(v, fss.turnRadius);
        }

        public override FreespanCalculator clone()
        {
            return new TurnRadiusFreespanCalculator() { applyStiffness = this.applyStiffness };
        }

        public override string getOptionName()
        {
            return "Turn radius";
        }
        public override int getDirtyHash()
        {
            return 123.xorWithHash(applyStiffness.GetHashCode());
        }
    }

    class Equilibrium : FreespanCalculator
    {
        int numIterations = 1;
        double spring_constant = 200;

        public override FreespanCalculator clone()
        {
            return new Equilibrium()
            {
                numIterations = this.numIterations,
                spring_constant = this.spring_constant
            };
        }

        public override void drapeWithConstrains(List<EVector3D> v, FSSettings fss)
        {
            // Points are scaled to 1/100 for the iterations and scaled back by 100 at the end.
            foreach (var p in v) p.Scale(0.01);

            // Each point's starting z is kept as a ceiling: no interior point ends above it.
            var terrainz = v.Select(k => k.z).ToArray();
            double[] lower = new double[v.Count];
            double[] upper = new double[v.Count];
            // limiter stays 1.0, so gravity adds a constant 9.8 to each interior point's z force.
            var limiter = 1.0;
            for (int it = 0; it < numIterations; it++)
            {
                var dzz = new double[v.Count];
                // All forces are computed from the positions at the start of the iteration before
                // any point moves, so the order of updates along the list does not matter.
                // Endpoints never move. Each interior point feels gravity plus a pull of fixed
                // size spring_constant toward each neighbour, whatever the distance to it.
                for (int i = 1; i < v.Count - 1; i++)
                {
                    var A = v[i - 1];
                    var B = v[i];
                    var C = v[i + 1];
                    var Fgrav = new EVector3D(0, 0, limiter * 9.8);
                    var TA = (A - B).normalize() * spring_constant;
                    var TC = (C - B).normalize() * spring_constant;
                    var F = new EVector3D();
                    F.Add(Fgrav);
                    F.Add(TA);
                    F.Add(TC);
                    var dz = F.z;
                    dzz[i] = dz;
                }
                for (int i = 1; i < v.Count - 1; i++)
                {
                    var z0 = v[i - 1].z;
                    var z1 = v[i].z;
                    var z2 = v[i + 1].z;
                    var dal1 = Math.Abs(z0 - z1);
                    var dal2 = Math.Abs(z2 - z1);
                    // Each step is limited to 2% of the larger vertical gap to a neighbour. For
                    // example, neighbours at z 0 and 5 around z1 = 0 give m = 0.1, so the point
                    // moves at most 0.1. Three equal z values give m = 0, and the point stays
                    // where it is.
                    var m = Math.Max(dal1, dal2)*0.02;
                    lower[i] = z1 - m;
                    upper[i] = z1 + m;
                }
                for (int i = 1; i < v.Count - 1; i++)
                {
                    v[i].z += dzz[i];
                    // The bounds are taken before this update loop, so a neighbour that moves in
                    // the same pass does not widen them.
                    v[i].z = v[i].z.limit(lower[i], upper[i]);
                    if (v[i].z > terrainz[i])
                    {
                        v[i].z = terrainz[i];
                    }
                }               
            }

            foreach (var p in v) p.Scale(100);
        }

        public override int getDirtyHash()
        {
            return (123.xorWithHash(numIterations.GetHashCode())).xorWithHash(spring_constant.GetHashCode());
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addSlider("Iterations", "numIterations", "", 1, 0, 200, "", false);
            dgc.addSlider("Spring constant", "spring_constant", "", 1, 1, 1000);

        }

        public override void Serialize(ESerializer ser)
        {
        }
    }
    class SpringCalculator : FreespanCalculator
    {
        double w = 1;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addSlider("Particle weight", "w", "kg", 1, 1, 10);
        }

        public override void Serialize(ESerializer ser)
        {
        }

        public override void drapeWithConstrains(List<EVector3D> v, FSSettings fss)
        {
            // terrain holds the input points at 1/100 scale, and the particles start at those same
            // positions.
            var terrain = Geometry.scale(v, 0.01);
            particlesystem ps = new particlesystem();
            ps.damping = 1;
            for (int i = 0; i < v.Count; i++)
            {
                // There is one particle per point with weight w, and consecutive particles are
                // joined by springs.
                ps.addParticle(v[i] * 0.01, w);
            }
            for (int i = 1; i < v.Count; i++)
            {
                ps.addSpring(i - 1, i, 0, 1);
            }
            // The simulation runs 1000 steps. After each step every particle is pinned back to its
            // own x and y, so it moves only vertically, and its z is capped at its starting z.
            for (int i = 0; i < 1000; i++)
            {
                ps.tick();
                for (int j = 0; j < v.Count; j++)
                {
                    ps.particles[j].p.x = terrain[j].x;
                    ps.particles[j].p.y = terrain[j].y;
                    ps.particles[j].p.z = Math.Min(ps.particles[j].p.z, terrain[j].z);
                }
            }
            for (int i = 0; i < v.Count; i++)
            {
                v[i].z = ps.particles[i].p.z * 100;
            }

            // Prints the ten largest force magnitudes to the console from largest down, each line
            // giving the rank, the particle index and the force.
            List<ii> F = new List<ii>();
            for (int i = 0; i < ps.particles.Count; i++)
            {
                ii x = new ii();
                x.i = i;
                x.F = ps.forces[i].F().len();
                F.Add(x);
            }
            F = F.OrderByDescending(k => k.F).ToList();
            for (int i = 0; i < Math.Min(10, F.Count); i++)
            {
                string s0 = (i.ToString("00"));
                string s1 = (F[i].i.ToString("00"));
                string s2 = (F[i].F.ToString("0.0"));
                Console.WriteLine(s0+" "+s1+" "+s2);
            }
        }

        public override FreespanCalculator clone()
        {
            return new SpringCalculator() { w = w };
        }

        public override string getOptionName()
        {
            return "Springs";
        }
        public override int getDirtyHash()
        {
            return 123.xorWithHash(this.w.GetHashCode());
        }
        class ii
        {
            public int i;
            public double F;
        }
    }

    /// <summary>
    /// Lays the line as a chain of static catenary spans computed from the cable weights and
    /// tension. Its hash is a constant because it has no settings of its own.
    /// </summary>
    class CatenaryFreespanCalculator : FreespanCalculator
    {
        public override FreespanCalculator clone()
        {
            return new CatenaryFreespanCalculator();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        public override void Serialize(ESerializer ser)
        {
        }

        public override void drapeWithConstrains(List<EVector3D> v, FSSettings fss)
        {
            foreach (var p in v) p.Scale(0.01);

            try
            {
                // Any exception inside qq is dropped. The points keep whatever z qq had already
                // written and are then scaled back.
                qq(v, fss.cp);
            }

            catch (Exception) { }

            foreach (var p in v) p.Scale(100);
        }

        void qq (List<EVector3D> v, CableProperties cp)
        {
            // terrain and seafloorz hold the same starting z values. Neither is updated as spans
            // are laid, so every test compares against the original points.
            var terrain = v.Select(k => k.z).ToArray();
            // Differences between these calculateDal values give each span's horizontal offset hd
            // from its start point.
            var chelper = Geometry.calculateDal(v, true).ToArray();
            var seafloorz = v.Select(k => k.z).ToArray();
            // The reference level sits 1 below the lowest starting z, and each span's depth Dt is
            // measured from it.
            var minterxz = terrain.Min() - 1;
            StaticCatenary cat = new StaticCatenary();
            cat.Wcd = cp.cableWeightDry;
            cat.Wcw = cp.cableWeightWet;
            cat.hc = 0;
            // Each pass starts a span at point i. After the span is laid, i jumps so that the next
            // span starts where this one met the terrain.
            for (int i = 0; i < v.Count - 1; i++)
            {
                cat.Dt = v[i].z - minterxz;
                cat.Ht = cp.tension_kg;
                // Horizontal tension starts at tension_kg and grows by 1% until a curve leaving at
                // -45 degrees reaches the terrain somewhere ahead.
                while (true)
                {
                    bool overseafloor = curveIsOverSeafloor(-45, cat, minterxz, i, chelper, terrain);
                    if (!overseafloor) break;
                    cat.Ht *= 1.01;
                }

                // Brackets the departure angle at which the curve just meets the terrain. The
                // first angle tried is -20, and g climbs in steps of 10 until the curve clears the
                // terrain, then steps back by 5 until it touches, then forward by 2.5, and so on.
                // Six rounds halve the step twelve times, so the last step is 10/2048, about 0.005
                // degrees.
                double g0 = -20, a0 = g0, dg = 10;
                double g = a0 - dg;
                for (int j = 0; j < 6; j++)
                {
                    for (int k = 0; k < 100; k++)
                    {
                        g += dg;
                        bool overseafloor = curveIsOverSeafloor(g, cat, minterxz, i, chelper, seafloorz);
                        if (overseafloor) break;
                    }
                    dg = -dg / 2;
                    for (int k = 0; k < 100; k++)
                    {
                        g += dg;
                        bool underseafloor = curveIsUnderSeafloor(g, cat, minterxz, i, chelper, seafloorz);
                        if (underseafloor) break;
                    }
                    dg = -dg / 2;
                }

                cat.Bs_deg = g;
                cat.updateConstants();
                for (int j = i + 1; j < chelper.Length; j++)
                {
                    var hd = chelper[j] - chelper[i];
                    var curvez = minterxz - cat.gety(hd);
                    // Writes the curve's z into the points until the curve reaches the terrain at
                    // j. Setting i to j - 1 lets the loop's i++ start the next span at j, so
                    // contact at j = 7 makes point 7 the next start. If the curve never makes
                    // contact, every later point takes the curve's z and i only advances by one.
                    if (curvez >= terrain[j])
                    {
                        i = j - 1;
                        break;
                    }
                    v[j].z = curvez;
                }
            }
        }

        bool curveIsOverSeafloor(double angle, StaticCatenary cat, double z0, int i, double[] dal, double[] seafloorz)
        {
            return !curveIsUnderSeafloor(angle, cat, z0, i, dal, seafloorz);
        }

        /// <summary>
        /// Returns true once the curve's z reaches or passes a point's z ahead of i. It returns
        /// false if the curve first drops below z0 or the points run out. curveIsOverSeafloor is
        /// its plain negation.
        /// </summary>
        bool curveIsUnderSeafloor(double angle, StaticCatenary cat, double z0, int i, double[] dal, double[] seafloorz)
        {
            cat.Bs_deg = angle;
            cat.updateConstants();
            for (int j = i + 1; j < dal.Length; j++)
            {
                var hd = dal[j] - dal[i];
                var curvez = z0 - cat.gety(hd);
                if (curvez >= seafloorz[j]) return true;
                if (curvez < z0) return false;
            }
            return false;
        }

        public override string getOptionName()
        {
            return "Catenary";
        }

        public override int getDirtyHash()
        {
            return 123;
        }
    }

    class CableProperties
    {
        /// <summary>
        /// The catenary reads these values: the dry and wet weights go to Wcd and Wcw, and
        /// tension_kg is its starting horizontal tension.
        /// </summary>
        public double cableWeightDry = 80; //kg
        public double cableWeightWet = 48;
        public double tension_kg = 750; //kg

        public CableProperties clone()
        {
            return new CableProperties()
            {
                cableWeightDry = cableWeightDry,
                cableWeightWet = cableWeightWet,
                tension_kg = tension_kg
            };
        }

        public int getDirtyHash()
        {
            return (123.xorWithHash(cableWeightDry.GetHashCode())).xorWithHash(cableWeightWet.GetHashCode()).xorWithHash(tension_kg.GetHashCode());
        }
    }

    class NMUtil
    {
        /// <summary>
        /// Returns false only when the user cancels or picks nothing from the list. True with a
        /// null hostLine means going on without a host line, which is also the result when the
        /// project has no digitized lines. Button result 0 means Yes or Select, 1 means No and 2
        /// means Cancel.
        /// </summary>
        public static bool getInitialHostLineFromUser(out EDigitizedLine hostLine, string task)
        {
            hostLine = null;
            var lines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
            if (lines.Count == 0)
            {
                return true;
            }
            else if (lines.Count == 1)
            {
                int result = Alvetro.Utils.EMessageBox.Show("Use " + lines[0].GetLabel() + " as host line?", task, "Yes|No|Cancel");
                if (result == 2) return false;
                if (result == 0) hostLine = lines[0];
            }
            else
            {
                int result = Alvetro.Utils.EMessageBox.Show("There are multiple digitized lines in the project, do you want to use one of those as a host line?", task, "Select a host line...|No|Cancel");
                if (result == 2) return false;
                if (result == 0)
                {
                    hostLine = GlobalSingleton.DataModel.getSelectableFromUser<EDigitizedLine>("Select host line", GlobalSingleton.MF, lines);
                    if (hostLine == null) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The collection is static, so font files added through s_onFont stay in it for the life
        /// of the process.
        /// </summary>
        static System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();
        /// <summary>
        /// Console command: "nodeh" sets the tree's item height and "rendering" its text rendering
        /// method, taking "+", "-" or a number as the second argument. The first word is matched
        /// case-insensitively. With no value the current setting is only logged, and anything else
        /// prints the usage.
        /// </summary>
        public static void s_onTreeView(ENMSelectable.logWindowParams arg)
        {
            if (arg.Length > 0)
            {
                if (arg[0].ToLower() == "nodeh")
                {
                    if (arg.Length > 1)
                    {
                        if (arg[1] == "+") GlobalSingleton.MF._TreeForm.Tree.ItemHeight++;
                        if (arg[1] == "-") GlobalSingleton.MF._TreeForm.Tree.ItemHeight--;
                        int n;
                        if (int.TryParse(arg[1], out n))
                        {
                            GlobalSingleton.MF._TreeForm.Tree.ItemHeight = n;
                        }
                        else
                        {
                            GlobalSingleton.LogError("number expected");
                        }
                    }
                    GlobalSingleton.LogMessage("nodeh=" + GlobalSingleton.MF._TreeForm.Tree.ItemHeight);
                    return;
                }
                if (arg[0].ToLower() == "rendering")
                {
                    if (arg.Length > 1)
                    {
                        // The rendering method steps through three values, and Invalidate repaints
                        // the tree so the change shows at once.
                        if (arg[1] == "+") { GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod = (GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod + 1) % 3; GlobalSingleton.MF._TreeForm.Tree.Invalidate(); }
                        if (arg[1] == "-") { GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod = (GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod - 1) % 3; GlobalSingleton.MF._TreeForm.Tree.Invalidate(); }
                        int n;
                        if (int.TryParse(arg[1], out n))
                        {
                            GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod = n;
                            GlobalSingleton.MF._TreeForm.Tree.Invalidate();
                        }
                        else
                        {
                            GlobalSingleton.LogError("number expected");
                        }
                    }
                    GlobalSingleton.LogMessage("rendering=" + GlobalSingleton.MF._TreeForm.Tree.textRenderingMethod);
                    return;
                }
            }
            GlobalSingleton.LogMessage("Usage:");
            GlobalSingleton.LogMessage("treeview nodeh <n>");
            GlobalSingleton.LogMessage("treeview rendering <n>");
        }

        /// <summary>
        /// With one argument, "+" or "-" changes the current size by one, a whole number sets the
        /// size in the current family, and anything else is tried as a family name. With two
        /// arguments, a .ttf path and a size load that file; otherwise the method returns with no
        /// change. Any other case, including a family name that is not found, opens a font dialog
        /// seeded with the current font.
        /// </summary>
        public static void s_onFont(ENMSelectable.logWindowParams arg)
        {
            var font = Alvetro.Utils.EUtil.programfont;
            // Falls back to the main form's font when no program font has been set.
            if (font == null) font = GlobalSingleton.MF.Font;
            if (arg.Length == 1)
            {
                if (arg[0]=="+" || arg[0]=="-")
                {
                    float ps = font.Size;
                    ps += arg[0] == "+" ? 1 : -1;
                    font = Alvetro.Utils.AlvetroFonts.getFont(font.FontFamily.Name, ps, false);
                    setall(font);
                    return;
                }
                int n;
                if (int.TryParse(arg[0], out n))
                {
                    font = new System.Drawing.Font(font.FontFamily.Name, n);
                    setall(font);
                    return;
                }
                font = Alvetro.Utils.AlvetroFonts.getFont(arg[0], font.Size, false);
                if (font != null)
                {
                    setall(font);
                    return;
                }               
                
            }
            if (arg.Length == 2)
            {
                int n;
                if (arg[0].EndsWith(".ttf") && int.TryParse(arg[1], out n))
                {
                    System.Drawing.Font f;
                    try
                    {
                        pfc.AddFontFile(arg[0]);
                        var name = System.IO.Path.GetFileNameWithoutExtension(arg[0]);
                        f = new System.Drawing.Font(pfc.Families[0], n);
                       
                        setall(f);
                        return;
                    }

                    catch (Exception) { }
                }
                return;
            }

            var r = new System.Windows.Forms.FontDialog();
            r.Font = font;
            if (r.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            setall(r.Font);
        }

        /// <summary>
        /// Stores the font as the program font, then applies it to every open form and to each
        /// form's direct child controls. Nested controls get it only by inheriting it from their
        /// parent. AutoScaleMode None stops forms from rescaling their layout when the font
        /// changes.
        /// </summary>
        static void setall(System.Drawing.Font f)
        {
            Alvetro.Utils.EUtil.enableFontFixing = true;
            Alvetro.Utils.EUtil.programfont = f;
            foreach (var form0 in System.Windows.Forms.Application.OpenForms)
            {
                var form = form0 as System.Windows.Forms.Form;
                if (form == null) continue;
                form.Font = Alvetro.Utils.EUtil.programfont;
                form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
                foreach (var cntr0 in form.Controls)
                {
                    var cntr = cntr0 as System.Windows.Forms.Control;
                    if (cntr == null) continue;
                    cntr.Font = f;
                }
            }            
        }

   
    }

    /// <summary>
    /// v, dal2d and dal3d are supplied together, and the profiles index v and dal2d with the same
    /// index. cablett is null until a cable polyline is set.
    /// </summary>
    public class Route
    {
        public int revision;
        public Alvetro.Common.MGeometry.ETouchTree cablett
        {
            get
            {
                return cablePolyline3D?.m_TouchTree;
            }
        }
        public readonly List<RoutePoint> v;
        public readonly List<double> dal2d;
        public readonly List<double> dal3d;
        public EPolyline3D cablePolyline3D;
        public EPolyline3D chutePolyline3D;
        public int numOriginalPoints;
        internal List<freespan> freespans;

        public Route(List<RoutePoint> res, List<double> dal2d, List<double> dal3d)
        {
            v = res;
            this.dal2d = dal2d;
            this.dal3d = dal3d;
        }

        /// <summary>
        /// dal2d must be sorted ascending for the binary search. The range found covers [xlef,
        /// xrig], widened by one sample on the left. With dal2d 0, 10, 20, 30, xlef 15 and xrig 25
        /// give i0 = 1 and i1 = 3, and xrig 35 is held to i1 = 3. Fewer than two samples returns
        /// false and leaves i0 and i1 unchanged.
        /// </summary>
        public bool getRangeIndices(double xlef, double xrig, ref int i0, ref int i1)
        {
            if (dal2d.Count<2) return false;
            i0 = dal2d.BinarySearch(xlef);
            if (i0 < 0) i0 = ~i0;
            if (i0 > 0) i0 = i0 - 1;
            i1 = dal2d.BinarySearch(xrig);
            if (i1 < 0) i1 = ~i1;
            if (i1 == dal2d.Count) i1 = i1 - 1;
            return true;
        }
    }

    public class DTMCrossProfile
    {
        public EVector3D left = new EVector3D();
        public EVector3D center = new EVector3D();
        public EVector3D right = new EVector3D();

        public DTMCrossProfile()
        {
        }
    }

    public class RoutePoint
    {
        public PathPoint pp2d;

        public DTMCrossProfile xp;

        public EVector3D cable_bottom_pos_cm;

        public EVector3D chutePosition_m;

        public bool goodArea;

        public bool interpolated;

        /// <summary>
        /// The gap between the terrain centre z and the cable bottom z, scaled by 0.01. It is
        /// positive when the cable bottom z is the smaller of the two.
        /// </summary>
        public double freespan { get { var a = xp.center; var b = this.cable_bottom_pos_cm; return (a.z - b.z) * 0.01; } }

        /// <summary>
        /// Bending above 0.01 counts as a curve, so a bending still at its 1e300 starting value
        /// also counts as one.
        /// </summary>
        public bool inCurve { get { return cableBending2D > 0.01; } }

        public double terrainSlopeAlong = 1e300;
        public double terrainSlopeAcross = 1e300;
        public double cableSlopeAlong = 1e300;
        public double cableBending2D = 1e300;
        public double cableBending3D = 1e300;
    }

    /// <summary>
    /// One freespan as a range of point indices i0 to i1, with its height, its length and whether
    /// it includes a curve.
    /// </summary>
    public class freespan
    {
        public int i0;
        public int i1;
        public int iheighest;
        public double height_m;
        public double length_m;
        public bool hasCurve;
    }

}
