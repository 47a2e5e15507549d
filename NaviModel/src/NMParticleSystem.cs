/*
 * Simulates a hanging chain of point masses joined by springs, strung between the first and last
 * points of a chosen digitized line, and draws it in profile and in 3D with force labels at both
 * ends. On each OnTimer call the chain is rebuilt only when the point count or the chosen line
 * changes. The current slider values are then copied into the particles and springs, the two ends
 * are pinned to the line's endpoints, and one simulation step runs. Drawing reads the shared
 * particlesystem, including the per-particle forces from the most recent step.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class NMParticleSystem : ENMSelectable
    {
        /// <summary>
        /// Creates a system with default settings and adds it to the project; its particle chain
        /// stays empty until OnTimer rebuilds it.
        /// </summary>
        public static void s_onParticleSystem()
        {
            NMParticleSystem particleSystem = new NMParticleSystem();
            particleSystem.addToProject();
        }

        /// <summary>
        /// The first and last points of this line, stored in centimetres, anchor the two ends of
        /// the chain.
        /// </summary>
        NMReference<EDigitizedLine> line = new NMReference<EDigitizedLine>();
        /// <summary>
        /// Total particle count including both fixed ends: 12 gives 10 free particles and 11
        /// springs.
        /// </summary>
        int numpoints = 12;
        /// <summary>
        /// Mass of each free particle; OnTimer copies it into every particle with positive mass on
        /// each tick.
        /// </summary>
        double particle_weight_kg = 0.1;
        double spring_constant = 1;
        double damping = 1;

        public NMParticleSystem()
        {

        }

        /// <summary>
        /// Simulation state shared by the timer, both draw paths and the settings form; newps
        /// replaces it as a whole.
        /// </summary>
        particlesystem ps = new particlesystem();

        /// <summary>
        /// Each particle is projected to a pixel position first, so the segment pass and drawForces
        /// can share one list.
        /// </summary>
        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);
            var pen = g.CreatePen(System.Drawing.Color.Red);

            // Flat list holding the x and y of particle i at indices 2i and 2i+1, so particle 3
            // sits at 6 and 7.
            List<double> xys = new List<double>();
            for (int i = 0; i < ps.particles.Count; i++)
            {
                var p = ps.particles[i].p;
                double x = 0; double y = 0;
                if (!profile.getPixelPosition(p, ref x, ref y))
                {
                    // An unprojectable particle keeps its slot as a NaN pair so later indices stay
                    // aligned with the particle list.
                    x = double.NaN;
                    y = double.NaN;
                }
                xys.Add(x);
                xys.Add(y);
            }

            // A segment is drawn only when both of its endpoints could be projected.
            for (int i = 1; i < ps.particles.Count; i++)
            {
                var x0 = xys[(i - 1)*2];
                var y0 = xys[(i - 1)*2 +1];
                var x1 = xys[i*2];
                var y1 = xys[i*2 +1];
                if (!double.IsNaN(x0) && !double.IsNaN(y0) && !double.IsNaN(x1) && !double.IsNaN(y1))
                {
                    g.DrawLine(pen, x0, y0, x1, y1);
                }
            }

            foreach(var p in ps.particles)
            {
                profile.drawPoint(g, p.p, null, EProfile.profileDefinition.PointSymbol.Point, 3, System.Drawing.Color.Red, true, this);
            }

            drawForces(g, xys);
        }

        /// <summary>
        /// Labels the total force magnitude at the two end particles; their mass is negative, so
        /// gravity is never part of that total.
        /// </summary>
        private void drawForces(GraphicsWrapper g, List<double> xy)
        {
            // A fresh system has no particles and a null forces list, so this check also keeps the
            // forces lookups below from running before any tick.
            if (ps.particles.Count < 2)
            {
                return;
            }

            int first = 0;
            int last = ps.particles.Count - 1;
            // forces has one entry per particle, in particle order, once tick has run.
            double firstF = ps.forces[first].F().len();
            double lastF = ps.forces[last].F().len();
            double firstX = xy[first * 2];
            double firstY = xy[first * 2 + 1];
            double lastX = xy[last * 2];
            double lastY = xy[last * 2 + 1];

            var font = g.CreateFont("Roboto", 12);
            var brush = g.CreateBrush(System.Drawing.Color.White);

            g.DrawString(Geometry.formatSignificantDigits(firstF, 3) + "N", font, brush, firstX, firstY, 1, 2);
            g.DrawString(Geometry.formatSignificantDigits(lastF, 3) + "N", font, brush, lastX, lastY, 1, 2);
        }

        /// <summary>
        /// Discards the current chain even when no usable line is set, which leaves an empty
        /// system. The particles are spaced evenly on the straight segment between the line's
        /// endpoints, converted from centimetres to metres, and intermediate line points are
        /// ignored.
        /// </summary>
        private void newps()
        {
            ps = new particlesystem();

            var edi = line.Target;
            if (edi == null)
            {
                return;
            }

            var xyz = edi.m_vPointList_cm;
            if (xyz.Count < 2)
            {
                return;
            }
            var first = xyz.First();
            var last = xyz.Last();
            
            EVector3D start = (first) * 0.01;
            EVector3D end = (last) * 0.01;

            // Every spring gets a rest length of zero, so any spring whose ends are apart pulls
            // them together.
            double springLen_m = 0;

            for (int i = 0; i < numpoints; i++)
            {
                double weight = particle_weight_kg;
                // A weight of -1 marks an end as fixed: particle.apply skips it, gravity is not
                // added to it, and OnTimer does not overwrite its mass.
                if (i == 0) { weight = -1; }
                if (i == numpoints - 1) { weight = -1;}
                // With 12 points, i = 3 gives 3/11, about 0.273 of the way from start to end.
                double ratio = 1.0 * i / (numpoints - 1);
                var p = (end - start) * ratio + start;
                ps.addParticle(p, weight);
            }

            // Each spring joins neighbours i-1 and i, so 12 points give 11 springs.
            for (int i = 1; i < numpoints; i++)
            {
                ps.addSpring(i - 1, i, springLen_m, spring_constant);
            }
        }
        
        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);

            // Only the point count and the line's GUID are watched, so changes to weight,
            // stiffness or damping keep the running chain and are copied in below.
            if (DirtyCheck.begin(this, "wetr").add(this.numpoints).add(this.line.guid).isDirty())
            {
                newps();
            }
            
            foreach(var p in ps.particles)
            {
                // The positive-mass test leaves the -1 markers of both fixed ends untouched.
                if (p.m > 0)
                {
                    p.m = particle_weight_kg;
                }
            }

            foreach(var s in ps.springs)
            {
                s.k = spring_constant;
            }

            // Re-pinning both ends to the line's current endpoints on every tick makes the chain
            // follow when the line is edited; the free particles are left in place.
            var edi = line.Target;
            if (edi != null)
            {
                var xyz = edi.m_vPointList_cm;
                if (xyz.Count >= 2 && ps.particles.Count > 0)
                {
                    int first = 0;
                    // Only reached when the particle list is not empty.
                    int last = ps.particles.Count - 1;
                    ps.particles[first].p = xyz.First() * 0.01;
                    ps.particles[last].p = xyz.Last() * 0.01;
                }
            }
            
            // Damping is copied in before the step so tick computes forces with the current slider
            // value.
            ps.damping = damping;

            // Moves the particles with the previous tick's forces and then recomputes forces for
            // the new positions.
            ps.tick();
            
            return true;
        }

        /// <summary>
        /// The second argument of each numeric entry matches the name of the field in this class
        /// that it edits.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference<EDigitizedLine>("Line", this.line, "");
            dgc.addInt("Points", "numpoints", "", 1, "");
            dgc.addSlider("Particle weight", "particle_weight_kg", "kg", 1, 0.1, 100, "");
            dgc.addSlider("Spring constant", "spring_constant", "N/m", 1, 0.1, 100, "");
            dgc.addSlider("Damping", "damping", "", 1, 1, 100, "");
        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            new ContextWrap(this, items)
                .add("Settings", onSettings);
        }
        
        public void onSettings()
        {
            // The form hosts a settings object that edits this instance's fields by reference.
            new AutoForm(new settings(this), "Particles", 300, false, null, null, 600).Show(GlobalSingleton.MF, true, null);
        }

        /// <summary>
        /// Positions are stored in metres and scaled by 100 to centimetres. The line vertices are
        /// drawn relative to the camera target by subtracting it from each point.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            eGl.PushAttributes(eGl.AttributeMask.LightingBit, eGl.AttributeMask.EnableBit);
            eGl.PushMatrix();
            var cameraPosition = Glp.Camera.TargetENZ_cm;
            Glp.CameraLightBeg();
            foreach (var p in ps.particles)
            {
                Glp.DrawSphereManip(p.p*100, 1);
            }

            Glp.CameraLightEnd();

            eGl.glColor(0xffffff);

            eGl.LineWidth(5);
            eGl.BeginLines();
            // Thick pass: a segment centred on each spring's midpoint and spanning its rest length
            // len_m, so the thin full-length line drawn over it shows how far the spring is
            // stretched past rest.
            foreach (var s in ps.springs)
            {
                EVector3D from = ps.particles[s.p0].p*100;
                EVector3D to = ps.particles[s.p1].p*100;
                EVector3D center = (from + to) * 0.5;
                EVector3D dir = (to - from).normalize();
                dir.Scale(s.len_m*100*0.5);
                from = center-dir;
                to = center+dir;
                eGl.glVertex(from - cameraPosition);
                eGl.glVertex(to - cameraPosition);
            }
            eGl.End();

            eGl.glColor(0xffffff);
            eGl.LineWidth(2);
            eGl.BeginLines();
            foreach (var s in ps.springs)
            {
                EVector3D from = ps.particles[s.p0].p*100;
                EVector3D to = ps.particles[s.p1].p*100;
                eGl.glVertex(from - cameraPosition);
                eGl.glVertex(to - cameraPosition);
            }
            eGl.End();
            
            eGl.PopAttributes();
            eGl.PopMatrix();

            // The end forces are read into locals before the label callbacks are created, and
            // these labels use two significant digits where the profile labels use three.
            if (ps.particles.Count >= 2)
            {
                int first = 0;
                int last = ps.particles.Count - 1;
                EVector3D firstP = ps.particles[first].p * 100;
                EVector3D lastP = ps.particles[last].p * 100;
                var firstF = ps.forces[first].F().len();
                var lastF = ps.forces[last].F().len();
                eGl.PushMatrix();
                Glp.DrawStringClustered(firstP, () => { return Geometry.formatSignificantDigits(firstF, 2) + "N"; }, null, null, 2);
                eGl.PopMatrix();
                eGl.PushMatrix();
                Glp.DrawStringClustered(lastP, () => { return Geometry.formatSignificantDigits(lastF, 2) + "N"; }, null, null, 2);
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// AutoForm host that exposes the owner's simulation settings as sliders bound by
        /// reference, plus derived length and weight figures.
        /// </summary>
        class settings : AutoForm.Host
        {
            private NMParticleSystem ps;

            public settings(NMParticleSystem ps)
            {
                this.ps = ps;
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                // Only the numpoints-2 free particles carry mass: 12 points at 0.1 kg give 1.0 kg,
                // and over a 2 m chain that is 0.5 kg/m. These values are computed before the
                // slider calls in this pass.
                double weight = ps.particle_weight_kg * (ps.numpoints - 2);
                double len = ps.ps.length();
                double weightperlen = weight / len;


                v.Slider("Particle weight", ref ps.particle_weight_kg, 0.1, 1000, true, true, "", 5);
                v.Slider("Spring constant", ref ps.spring_constant, 0.1, 10000, true, true, "", 5);
                v.Slider("Damping", ref ps.damping, 1, 1000, true, true, "", 5);
                v.String("Length", Geometry.formatSignificantDigits(len, 4)+" m");
                v.String("Weight", Geometry.formatSignificantDigits(weightperlen, 3)+" kg/m");
                v.String("Total weight", Geometry.formatSignificantDigits(weight, 2)+" kg");
            }
        }

    }

    /// <summary>
    /// A mass-spring system in which springs refer to particles by index into the particle list,
    /// and the forces list runs parallel to the particle list.
    /// </summary>
    class particlesystem
    {
        public List<particle> particles = new List<particle>();
        public List<spring> springs = new List<spring>();
        public double damping = 1;

        public particlesystem()
        {

        }

        public void addParticle(double x, double y, double z, double weight)
        {
            particles.Add(new particle(x, y, z, weight));
        }

        public void addParticle(EVector3D p, double weight)
        {
            particles.Add(new particle(p, weight));
        }

        /// <summary>
        /// p0 and p1 are indices into the particle list and are not checked here.
        /// </summary>
        public void addSpring(int p0, int p1, double len_m, double fjederkonstant)
        {
            springs.Add(new spring(p0, p1, len_m, fjederkonstant));
        }

        /// <summary>
        /// Length of the polyline through the current particle positions, in metres.
        /// </summary>
        public double length()
        {
            return Geometry.calculateLength(particles.Select(k => k.p).ToList(), false);
        }

        public class particle
        {
            /// <summary>
            /// Position in metres; apply changes this vector in place.
            /// </summary>
            public EVector3D p;
            public EVector3D speed = new EVector3D();
            /// <summary>
            /// Mass in kg; a negative value marks a fixed particle.
            /// </summary>
            public double m;

            public particle(double x, double y, double z, double mass)
            {
                p = new EVector3D(x, y, z);
                m = mass;
            }

            public particle(EVector3D p, double mass)
            {
                this.p = p;
                this.m = mass;
            }

            /// <summary>
            /// Speed is advanced by a times dt, and the position then moves by the whole updated
            /// speed vector. For example, m = 0.1 kg and F = (0, 0, 0.982) N give a = 9.82, adding
            /// 0.0982 to speed on each call.
            /// </summary>
            public void apply(force force)
            {
                if (m < 0)
                {
                    return;
                }
                double dt = 0.01;
                EVector3D a = force.F() * (1 / m);
                speed.Add(a * dt);
                p.Add(speed);
            }
        }

        public class spring
        {
            public int p0;
            public int p1;
            /// <summary>
            /// Rest length in metres; the spring pulls its ends together by k times the stretch
            /// beyond this length.
            /// </summary>
            public double len_m;
            public double k;

            public spring(int p0, int p1, double len_m, double fjederkonstant)
            {
                this.p0 = p0;
                this.p1 = p1;
                this.len_m = len_m;
                this.k = fjederkonstant;
            }
        }

        /// <summary>
        /// Null until the first tick; after that it holds one accumulator per particle, computed
        /// from the positions at the end of that tick.
        /// </summary>
        public List<force> forces;
        /// <summary>
        /// The first tick after a rebuild only computes forces, because there are none yet to
        /// apply. Each later tick applies the stored set before recomputing it.
        /// </summary>
        public void tick()
        {
            if (forces != null)
            {
                for (int i = 0; i < particles.Count; i++)
                {
                    particles[i].apply(forces[i]);
                }
            }

            forces = getForces();
        }

        /// <summary>
        /// Builds one empty accumulator per particle, then appends the gravity, damping and spring
        /// terms in that order.
        /// </summary>
        private List<force> getForces()
        {
            List<force> f = new List<force>(particles.Count);
            for (int i = 0; i < particles.Count; i++)
            {
                f.Add(new force());
            }
            addGravityForce(f);
            addDampingForce(f);
            addSpringForces(f);

            return f;
        }

        /// <summary>
        /// Force magnitude is the stretch times k: a distance of 0.5 m with rest 0 and k = 1 gives
        /// 0.5 N. The particle at p0 is pushed toward p1, and p1 gets the opposite vector, so each
        /// spring's two terms cancel in total.
        /// </summary>
        private void addSpringForces(List<force> a)
        {
            foreach (spring s in springs)
            {
                EVector3D to = particles[s.p0].p;
                EVector3D from = particles[s.p1].p;
                double d = (to.Distance(from) - s.len_m) * s.k;

                EVector3D f = (from - to).normalize()*d;

                a[s.p0].forces.Add(f);
                a[s.p1].forces.Add(f*-1);
            }
        }

        /// <summary>
        /// Opposes each particle's speed in proportion to the damping value, and is added for fixed
        /// particles as well.
        /// </summary>
        private void addDampingForce(List<force> a)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                EVector3D f = particles[i].speed * -damping;
                a[i].forces.Add(f);
            }
        }

        /// <summary>
        /// Only particles with positive mass get a term; 0.1 kg gives 0.982 N along +z.
        /// </summary>
        private void addGravityForce(List<force> a)
        {
            for (int i = 0; i < this.particles.Count; i++)
            {
                double mass = particles[i].m;
                if (mass > 0)
                {
                    double Fg_n = mass * 9.82;
                    a[i].forces.Add(new EVector3D(0, 0, Fg_n));
                }
            }
        }

        /// <summary>
        /// Keeps each contribution as a separate entry, and F sums them into a new vector on every
        /// call.
        /// </summary>
        public class force
        {
            public List<EVector3D> forces = new List<EVector3D>();

            public EVector3D F()
            {
                EVector3D F = new EVector3D();
                foreach (var f in forces)
                {
                    F.Add(f);
                }
                return F;
            }
        }
    }
}
