/*
 * Defines a box-shaped inspection step built on RovBox, in which six flags choose the faces of the
 * box to inspect. The flags are edited as checkboxes, saved as booleans, drawn as translucent
 * quads on the chosen faces and packed into a bit mask. The inspection path is not computed here:
 * MerlinDesktop builds it from a JSON description of this step. It is cached until the step's hash
 * changes and is drawn as a directed polyline with start and end markers.
 */
using System.Collections.Generic;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using JInspect = JsonRovMissionClasses.JInspect;

namespace NaviModel
{
    class RovInspect : RovBox
    {
        /// <summary>
        /// Typed view of base.EModel. The cast throws if the base model is not a RovInspectModel,
        /// which the constructor sets up.
        /// </summary>
        new public MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectModel EModel
        {
            get { return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectModel)base.EModel; }
            set { base.EModel = value; }
        }

        /// <summary>
        /// Cache of the last computed path; getPath replaces it when the dirty check fires.
        /// </summary>
        private EPolyline3D path = new EPolyline3D();

        public RovInspect()
        {
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectModel(base.EModel);
        }
        public static string s_GetTypeName()
        {
            return "InspectBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override void OnSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnSettings(v);
            v.Section("Sides");
            v.Check2("Top", () => EModel.top, (newValue) => EModel.top = newValue);
            v.Check2("Bottom", () => EModel.bottom, (newValue) => EModel.bottom = newValue);
            v.Check2("Left", () => EModel.left, (x) => EModel.left = x);
            v.Check2("Right", () => EModel.right, (x) => EModel.right = x);
            v.Check2("Front", () => EModel.front, (x) => EModel.front = x);
            v.Check2("Back", () => EModel.back, (x) => EModel.back = x);
        }
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            // false is passed as the default value for each side flag.
            ser.SerializeBool(() => EModel.top, (newValue) => EModel.top = newValue, "Top", false);
            ser.SerializeBool(() => EModel.bottom, (newValue) => EModel.bottom = newValue, "Bottom", false);
            ser.SerializeBool(() => EModel.left, (newValue) => EModel.left = newValue, "Left", false);
            ser.SerializeBool(() => EModel.right, (newValue) => EModel.right = newValue, "Right", false);
            ser.SerializeBool(() => EModel.front, (newValue) => EModel.front = newValue, "Front", false);
            ser.SerializeBool(() => EModel.back, (newValue) => EModel.back = newValue, "Back", false);
        }
        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);
            
            // This local shadows the cached field and holds what getPath just returned.
            EPolyline3D path = getPath();
            if (path != null)
            {
                // The line width is pushed and popped around the draw, so the changed width does
                // not carry over into later drawing.
                eGl.PushAttributes(eGl.AttributeMask.LineBit);
                eGl.LineWidth(getCurrentLineWidth(this, 1));
                path.m_bDrawAttributeDirection = true;
                path.DrawGL(glp);
                eGl.PopAttributes();

                glp.drawStartAndEndPoints(path);
            }
        }
        EPolyline3D getPath()
        {
            // The MerlinDesktop call runs only when the dirty check keyed "rr" reports getHash()
            // as changed; otherwise the cached path is returned.
            if (DirtyCheck.begin(this, "rr").add(getHash()).isDirty())
            {
                path = getPathFromMerlinDesktop();
            }
            return path;
        }

        EPolyline3D getPathFromMerlinDesktop()
        {
            MerlinDesktop m = new MerlinDesktop();
            JInspect inspect = JsonUtil.getInspect(this);
            List<EVector3D> p = m.getPathForInspect(inspect);
            // The calculateDal values become the attribute array and direction drawing is switched
            // on; DrawGL sets the flag again before drawing.
            return new EPolyline3D(p)
            {
                m_aAttributeArray = Geometry.calculateDal(p),
                m_bDrawAttributeDirection = true
            };
        }

        public override void DrawTransparentGL(GLParameters glp)
        {
            base.DrawTransparentGL(glp);
            // The matrix is pushed before moveToBox, so the box transform applies only to the
            // sides. The colour push keeps the translucent blue (alpha 0.3) from affecting later
            // drawing, and the pops run in the reverse order of the pushes.
            eGl.PushMatrix();
            moveToBox(glp);
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(0.1, 0.6, 0.8, 0.3);
            drawSides();
            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        public int getPlanesMask()
        {
            // The bits from high to low are top 5, bottom 4, left 3, right 2, back 1 and front 0.
            // For example, top and front give 32 | 1 = 33, all six give 63 and none gives 0.
            int mask = 0;
            if (EModel.top)
                mask |= (1 << 5);
            if (EModel.bottom)
                mask |= (1 << 4);
            if (EModel.left)
                mask |= (1 << 3);
            if (EModel.right)
                mask |= (1 << 2);
            if (EModel.back)
                mask |= (1 << 1);
            if (EModel.front)
                mask |= (1 << 0);
            return mask;
        }

        void drawSides()
        {
            // Each face is a quad on the unit cube with corners at ±0.5, scaled by the box
            // dimensions so it spans the box. Every face pushes and pops its own matrix; without
            // the pop the scales would multiply, and the second face drawn would be scaled twice.
            // Bottom lies at z = +0.5 and top at z = -0.5; left and right sit at x = -0.5 and
            // +0.5, and front and back at y = -0.5 and +0.5.
            if (EModel.bottom)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(-0.5, -0.5, 0.5);
                eGl.glVertex(0.5, -0.5, 0.5);
                eGl.glVertex(0.5, 0.5, 0.5);
                eGl.glVertex(-0.5, 0.5, 0.5);
                eGl.End();
                eGl.PopMatrix();
            }
            if (EModel.top)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(-0.5, -0.5, -0.5);
                eGl.glVertex(0.5, -0.5, -0.5);
                eGl.glVertex(0.5, 0.5, -0.5);
                eGl.glVertex(-0.5, 0.5, -0.5);
                eGl.End();
                eGl.PopMatrix();
            }
            if (EModel.left)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(-0.5, -0.5, -0.5);
                eGl.glVertex(-0.5, 0.5, -0.5);
                eGl.glVertex(-0.5, 0.5, 0.5);
                eGl.glVertex(-0.5, -0.5, 0.5);
                eGl.End();
                eGl.PopMatrix();
            }
            if (EModel.right)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(0.5, -0.5, -0.5);
                eGl.glVertex(0.5, 0.5, -0.5);
                eGl.glVertex(0.5, 0.5, 0.5);
                eGl.glVertex(0.5, -0.5, 0.5);
                eGl.End();
                eGl.PopMatrix();
            }

            if (EModel.front)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(-0.5, -0.5, -0.5);
                eGl.glVertex(0.5, -0.5, -0.5);
                eGl.glVertex(0.5, -0.5, 0.5);
                eGl.glVertex(-0.5, -0.5, 0.5);
                eGl.End();
                eGl.PopMatrix();
            }
            if (EModel.back)
            {
                eGl.PushMatrix();
                eGl.Scale(EModel.dx_m, EModel.dy_m, EModel.dz_m);
                eGl.BeginQuads();
                eGl.glVertex(-0.5, 0.5, -0.5);
                eGl.glVertex(0.5, 0.5, -0.5);
                eGl.glVertex(0.5, 0.5, 0.5);
                eGl.glVertex(-0.5, 0.5, 0.5);
                eGl.End();
                eGl.PopMatrix();
            }
        }

        public static string GetMenuName()
        {
            return "Inspect";
        }
    }
}
