/*
 * Provides a dredging cross-section view and the outline shapes drawn inside it. The section line
 * is built from a linked centre position, a linked heading and a width. getProfilePath turns these
 * into two endpoints and the horizontal range. Nested ProfileShape children are added from the
 * context menu. Each one loads an outline file and stretches it between two linked positions,
 * projected into the profile's pixel space when the owning profile is drawn. Serialize keeps the
 * links, colour and width, and the shape state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.MGeodesy;
using Newtonsoft.Json;

namespace NaviModel.Dredging.ExcavatorSetup
{
    public class ExcavationProfile : EProfile
    {
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "ExcavationProfile";
        }

        /// <summary>
        /// Setup replaces these objects with links owned by the caller, and getProfilePath reads
        /// their current val on each call.
        /// </summary>
        LinkedPosition _position = new LinkedPosition();
        LinkedDouble _heading = new LinkedDouble();
        /// <summary>
        /// Full section width, centred on the position; the field starts at 30, the same as the
        /// serialization default.
        /// </summary>
        double _width = 30;

        public ExcavationProfile()
        {
            m_BackGroundColor = Color.FromArgb(19, 71, 124);
            m_bDrawGrid = false;
            profile.allowDiskAccess = true;
        }

        /// <summary>
        /// Shares the caller's position and heading link objects instead of this profile's own; the
        /// integer width is stored as a double.
        /// </summary>
        public void Setup(string name, LinkedPosition position, LinkedDouble heading, int width)
        {
            EModel.Name = name;
            _position = position;
            _heading = heading;
            _width = width;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Position is passed by ref, so the grid may put a different link object in the field;
            // heading is not.
            dgc.addVectorLiveDataLinked("Position", ref _position, String.Empty, "Position of the Profile");
            dgc.addDoubleLiveDataLinked("Heading", _heading, string.Empty, "Heading of the profile");
            dgc.addBool("Show Hidden Objects", nameof(ShowHiddenObjects), "Disregards Visibility Status");
        }

        protected override bool hasTopMenu()
        {
            return false;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The colour and width defaults match the constructor and the field initialiser.
            ser.SerializeColor(ref m_BackGroundColor, "BackgroundColor", Color.FromArgb(19, 71, 124));
            ser.LinkedPosition(_position, "position");
            ser.LinkedDouble(_heading, "heading");
            ser.SerializeDouble(ref _width, "width", 30);
        }

        /// <summary>
        /// With a heading of 0 and width 30, the side axis stays (0,1,0), the endpoints are the
        /// position minus and plus 15 along it, and xmin/xmax become -15/15.
        /// </summary>
        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            if (_heading.HasValue)
            {
                var right = new EVector3D(0, 1, 0);

                // Turns the side axis about the vertical axis, so the section runs across the
                // heading direction.
                right = right.rotate(_heading.val, new EVector3D(0, 0, 1));

                var p0 = _position.val + right * -_width * 0.5;
                var p1 = _position.val + right * _width * 0.5;

                xmin = -_width * 0.5;
                xmax = _width * 0.5;

                // Only the returned points are scaled by 100, matching the centimetre units of the
                // profile drawing; xmin/xmax stay unscaled.
                return new List<EVector3D>() { p0 * 100.0, p1 * 100.0 };
            }

            // Without a heading the path is empty and xmin/xmax keep the values the caller passed
            // in.
            return new List<EVector3D>();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Add new Profile Shape");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base call's result is used as an index into the items added here; 0 picks "Add
            // new Profile Shape", and the decremented value is returned.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                AddNewProfileShape();
            }

            return nIndex;
        }

        public void AddNewProfileShape()
        {
            var s = EUtil.showOpenFileDialog(EUtil.GetProgramDataFolder() + @"\Outlines", "DisplayLinePath", "DisplayLine (*.dis)|*.dis|All Files|*.*");
            
            // A null result from the dialog adds nothing.
            if (s != null)
            {
                this.AddChild(new ProfileShape(s), doRefresh: true);
            }
        }

        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            base.drawProfile(g, profile);
        }

        /// <summary>
        /// Takes vec relative to origin t along the axes xx and yy and divides by cm per pixel; tmp
        /// (500,0,200), xx (1,0,0), yy (0,0,1) and 10/5 cm per pixel give (50,40).
        /// </summary>
        static EVector2D GetProfileShapePos(profileDefinition profile, EVector3D vec, EVector3D t, EVector3D xx, EVector3D yy)
        {
            EVector3D tmp = vec - t;

            var x = xx.dot(tmp) / profile.x_cm_pr_pixel;
            var z = yy.dot(tmp) / profile.z_cm_pr_pixel;

            return new EVector2D(x, z);
        }

        /// <summary>
        /// An outline from a .dis file, drawn between two linked positions in its parent profile.
        /// </summary>
        class ProfileShape : ETopping
        {
            NaviPacShape _shape;

            protected override bool Load()
            {
                // Rebuilds the shape and name from the stored file path before the base load runs.
                _shape = new NaviPacShape(this.selFileInfo.filepath);
                EModel.Name = Path.GetFileNameWithoutExtension(this.selFileInfo.filepath);
                return base.Load();
            }

            LinkedPosition _p1 = new LinkedPosition();
            LinkedPosition _p2 = new LinkedPosition();
            public ProfileShape() : base()
            {
            }
            public string Name { get { return EModel.Name; } set { EModel.Name = value; } }

            public ProfileShape(string shapePath) : base()
            {
                selFileInfo.filepath = shapePath;
                EModel.Name = Path.GetFileNameWithoutExtension(this.selFileInfo.filepath);
                _shape = new NaviPacShape(this.selFileInfo.filepath);
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addString("Name", nameof(Name), "Name");
                var fileSelection = dgc.addFile("File Path", nameof(this.selFileInfo.filepath), "*.dis", "Display Line (*.dis)|*.dis", "Path to the shape object");
                // Rereads the shape when the path changes so the next draw uses the new file.
                fileSelection.onChanged += ()=> { 
                    _shape = new NaviPacShape(this.selFileInfo.filepath);
                };

                dgc.addVectorLiveDataLinked("Position 1", ref _p1, string.Empty, "Link Position 1");
                dgc.addVectorLiveDataLinked("Position 2", ref _p2, string.Empty, "Link Position 2");
            }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);

                ser.LinkedPosition(_p1, "p1");
                ser.LinkedPosition(_p2, "p2");
            }

            public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
            {
                base.drawProfile(g, profile);

                // Draws only into the profile whose parent is this shape's parent, and only when
                // both positions are linked.
                if(_shape != null && _p1.HasValue && _p2.HasValue && profile.parent == m_Parent && visible)
                {
                    EVector3D t = new EVector3D(profile.segments[0].globalBegin);
                    // The origin is the first segment's start, lowered to the bottom edge of the
                    // visible height band.
                    t.z = profile.z_center_cm - profile.z_height_cm * 0.5;

                    // The horizontal axis follows the first segment and is normalised, so the
                    // projected x is a distance along it.
                    EVector3D xx = new EVector3D(profile.segments[0].globalEnd - profile.segments[0].globalBegin);
                    EVector3D yy = new EVector3D(0.0, 0.0, 1.0);
                    xx.normalize(1.0);

                    var p1 = ExcavationProfile.GetProfileShapePos(profile, _p1.val * 100.0, t, xx, yy);
                    var p2 = ExcavationProfile.GetProfileShapePos(profile, _p2.val * 100.0, t, xx, yy);

                    DrawOutline(g, _shape, p1, p2);
                }
            }
            /// <summary>
            /// Shape coordinates are local: x runs along p0 to p1, so x 0 is p0 and x 1 is p1, and
            /// y goes along the reversed hat() of that span.
            /// </summary>
            private void DrawOutline(GraphicsWrapper g, NaviPacShape shape, EVector2D p0, EVector2D p1)
            {
                if (shape == null)
                    return;

                var right = p1 - p0;
                var normal = right.hat();

                normal.scale(-1.0);

                GraphicsWrapper.GraphicsPen p = g.CreatePen(Color.Black);
                p.Width = 2.0;

                foreach (var l in shape.lines)
                {
                    var points = new List<EVector2D>();
                    foreach (var v in l.v)
                    {
                        // A vertex (0.5, 0) lands halfway between p0 and p1.
                        EVector2D tmp = p0 + right * v.x + normal * v.y;
                        points.Add(tmp);
                    }

                    // The fill is drawn before the black outline so the outline stays on top.
                    g.FillPolygon(g.CreateBrush(Color.FromArgb(182, 147, 16)), points);
                    g.DrawLines(p, points);
                }
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "ProfileShape";
            }
        }
    }
}
