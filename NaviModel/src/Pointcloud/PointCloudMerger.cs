/*
 * Dialog that aligns one point cloud (pcIn) onto another (pcTarget) from three pairs of matching
 * points picked by the user, then groups both under a new merged cloud. Picks go into six slots:
 * even slots belong to pcIn, odd slots to pcTarget, and the pairs are (0,1), (2,3) and (4,5).
 * ActivePC names the cloud the next pick must come from, and each pick arrives through
 * MergePointSelected. IsValidTarget and HideSomePoint filter candidate picks, and drawGl marks the
 * stored ones. Preview applies the computed rigid transform to pcIn, Undo or closing the dialog
 * reverses it, and Merge keeps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using CaltaTec;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud.Memory;
using SelroNor;
using static System.Math;

namespace NaviModel.Pointcloud
{
    public class PointCloudMerger : Form
    {
        //Input pointclouds
        private MemoryPointCloud pcIn, pcTarget;

        //Resulting pointcloud
        private MemoryPointCloud pcMerged;

        //Images
        private readonly Image _imgDone = SelroNor.Properties.Resources.mb_check,
            _imgCur = SelroNor.Properties.Resources.mb_question,
            _imgNone = SelroNor.Properties.Resources.mb_warning;
        /// <summary>
        /// One picture box per slot: warning image for not yet picked, question image for the slot
        /// being picked, check image for a stored pick.
        /// </summary>
        private PictureBox[] _imgs = new PictureBox[6];

        //Selected points
        private int _selectedPoints;
        /// <summary>
        /// A null entry means the slot is not picked or was cleared for reselection.
        /// </summary>
        private EVector3D[] _points = new EVector3D[6];
        /// <summary>
        /// -1 during normal sequential picking, otherwise the slot index being picked again.
        /// </summary>
        private int _reselect = -1;

        //ActivePC
        public MemoryPointCloud ActivePC;

        //Preview
        EMatrix3D _previewRotation;
        /// <summary>
        /// _previewRotation is non-null exactly while a preview is applied; drawGl, btnMerge_Click
        /// and OnClosed test it.
        /// </summary>
        EVector3D _previewTranslation;

        //Controls
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private TextBox tbInfo;
        private Button btnMerge;
        private Label label1;
        private Label label2;
        private PictureBox p1;
        private PictureBox p2;
        private PictureBox p3;
        private PictureBox p4;
        private PictureBox p5;
        private PictureBox p6;
        private Button btn_Cancel;
        private Button btn_Preview;

        /// <summary>
        /// Both clouds get DisplayDisabled for the whole session, and picking starts at slot 0 in
        /// pcIn.
        /// </summary>
        public PointCloudMerger(MemoryPointCloud pcIn, MemoryPointCloud pcTarget)
        {
            this.pcIn = pcIn;
            this.pcTarget = pcTarget;

            InitializeComponent();
            _imgs[0] = p1;
            _imgs[1] = p2;
            _imgs[2] = p3;
            _imgs[3] = p4;
            _imgs[4] = p5;
            _imgs[5] = p6;
            foreach(PictureBox p in _imgs)
            {
                p.Image = _imgNone;
            }

            label1.Text = pcIn.GetLabel();
            label2.Text = pcTarget.GetLabel();
            _selectedPoints = 0;

            _imgs[0].Image  = _imgCur;
            tbInfo.Text     = "Select an easily recognizable point in the first point cloud, visible in both point clouds";

            pcIn    .DisplayDisabled = true;
            pcTarget.DisplayDisabled = true;

            ActivePC                 = pcIn;
        }

        /// <summary>
        /// ActivePC is cleared first and set again only when another pick is expected. A reselected
        /// slot does not advance _selectedPoints, so sequential picking resumes where it stopped.
        /// </summary>
        public void MergePointSelected(EVector3D point)
        {
            ActivePC = null;

            if(_reselect != -1)
            {
                _imgs[_reselect].Image = _imgDone;
                _points[_reselect] = point;
                _reselect = -1;
            }
            else
            {
                _imgs[_selectedPoints].Image = _imgDone;
                _points[_selectedPoints] = point;
                _selectedPoints++;
            }



            if(_selectedPoints == 6)    //If all points are selected
            {
                tbInfo.Text = "All points selected, click on a checkmark to reselect that point";
                // After all six picks, a slot left null is requested again before Merge and
                // Preview are enabled.
                for(int i = 0; i < 6; i++)  //if a point is missing, reselect that point
                {
                    if(_points[i] == null)
                    {
                        ReselectPoint(i);
                        return;
                    }
                }

                btnMerge    .Enabled = true;    //If all points are selected, allow merging
                btn_Preview .Enabled = true;
            }
            else
            {
                _imgs[_selectedPoints].Image = _imgCur;

                // The parity of the next slot picks the cloud: after the first pick
                // _selectedPoints is 1, which is odd, so pcTarget is asked for.
                if(_selectedPoints % 2 == 0)
                {
                    tbInfo.Text = "Select a new point in the first pointcloud. Again: this point should be visible in both pointclouds";
                    ActivePC = pcIn;
                }
                else
                {
                    tbInfo.Text = "Find the approximate same point in the second pointcloud, and select it.";
                    ActivePC = pcTarget;
                }
            }
        }

        /// <summary>
        /// Draws only the picks that belong to the given cloud. Each sphere is drawn by moving to
        /// the point relative to the camera target and then moving back by the same offset, so the
        /// GL transform ends where it started.
        /// </summary>
        public void drawGl(MemoryPointCloud pointCloud)
        {
            if (_previewRotation != null)  //Do not draw spheres when previewing
                return;

            GLParameters glp = GlobalSingleton.glp;
            if (_selectedPoints > 0)
            {
                for (int point = pointCloud == pcIn ? 0 : 1; point < _selectedPoints; point += 2)   //relevant points are different per pointcloud
                {
                    if (_points[point] != null)
                    {
                        if (point == 0 || point == 1)           //Draw the three relevant points in  the correct color.   (first two, next two etc.)
                            eGl.glColor(1, 1, 0);
                        else if (point == 2 || point == 3)
                            eGl.glColor(0, 1, 1);
                        else
                            eGl.glColor(1, 0, 1);


                        eGl.glTranslate(_points[point] - glp.Camera.TargetENZ_cm);

                        glp.DrawSphere(glp.Camera.LogicSizeFast_cm(GLParameters.mouseTouchDistance_px * 4, _points[point]), true);

                        eGl.glTranslate(glp.Camera.TargetENZ_cm - _points[point]);
                    }
                }
                // The colour is reset so later drawing is not tinted by the last pair's colour.
                eGl.glColor(1, 1, 1);
            }
        }


        /// <summary>
        /// Makes sure the transform is applied, then drops the preview fields. With those fields
        /// null, OnClosed no longer undoes the transform, so it stays on pcIn.
        /// </summary>
        private void btnMerge_Click(object sender, EventArgs e)
        {
            if (_previewRotation == null)  //Preview if not done already
                btn_Preview_Click(null, null);
            _previewRotation    = null;
            _previewTranslation = null;

            ESelectable parent = pcIn.m_Parent;
            // The parent's child list is changed under its own lock, and both inputs are then
            // reattached under the new merged cloud.
            lock(parent.m_Children)
            {
                parent.m_Children.Remove(pcIn); //Remove from parent and add as children in new merged pointcloud
                parent.m_Children.Remove(pcTarget);
            }

            pcMerged = new NaviModel.Pointcloud.Memory.MemoryPointCloud();
            pcMerged.AddChild(pcIn);
            pcMerged.AddChild(pcTarget);

            parent.AddChild(pcMerged);  //Add merged pointcloud to the parent of inputted pointcloud
            Close();
        }

        private void GetRotationAndTransformation(ref EMatrix3D rot, ref EVector3D move)
        {
            // Builds two edge vectors per cloud from its three picks, each measured from the third
            // pair (slots 4 and 5). Every slot must be non-null.
            EVector3D A = (_points[0] - _points[4]),
                        B = (_points[2] - _points[4]),
                        C = (_points[1] - _points[5]),
                        D = (_points[3] - _points[5]);

            // Each cloud's current rotation is applied so that both sets of edges are compared in
            // the same world orientation.
            A = pcIn.rotation * A;
            B = pcIn.rotation * B;
            C = pcTarget.rotation * C;
            D = pcTarget.rotation * D;


            // Each frame is completed with the cross product of its two edges, so the picks must
            // not be collinear or T2 has no inverse.
            EVector3D cA = A.cross(B),
                        cC = C.cross(D);
            EMatrix3D T1 = new EMatrix3D(C, D, cC);   // Sets x -> c, y -> d, z-> cross
            EMatrix3D T2 = (new EMatrix3D(A, B, cA)).Inverse(); // same for a, then inverts

            // T1 * T2 maps pcIn's frame onto pcTarget's frame. With imprecise picks this matrix
            // may also scale or shear.
            EMatrix3D result = T1 * T2;
            // The matrix is made orthonormal: the x column keeps its direction, z = x×y and y =
            // z×x are rebuilt, and all three are normalized, which leaves a pure rotation.
            EVector3D rx = result.col(0), ry = result.col(1);
            EVector3D rz = rx.cross(ry);
            ry = rz.cross(rx);
            rx.normalize();
            ry.normalize();
            rz.normalize();
            result.set(rx, ry, rz);

            rot = result;
            // Translation from the world position of pcIn's slot 4, after rot is applied about pcIn's
            // manipulator position, to the world position of pcTarget's slot 5.
            move = pcTarget.rotation * (_points[5] - pcTarget.GetManipulatorPosition()) + pcTarget.GetManipulatorPosition() - ((result * (pcIn.rotation * (_points[4] - pcIn.GetManipulatorPosition())) + pcIn.GetManipulatorPosition()));
        }

        private void p1_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the first point in the first pointcloud";
            ReselectPoint(0);
        }
        private void p2_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the first point in the target pointcloud";
            ReselectPoint(1);
        }
        private void p3_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the second point in the first pointcloud";
            ReselectPoint(2);
        }
        private void p4_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the second point in the target pointcloud";
            ReselectPoint(3);
        }
        private void p5_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the third point in the first pointcloud";
            ReselectPoint(4);
        }
        private void p6_Click(object sender, EventArgs e)
        {
            tbInfo.Text = "Reselect the third point in the target pointcloud";
            ReselectPoint(5);
        }

        /// <summary>
        /// Clears the slot and disables Merge and Preview until it is filled again; slot parity
        /// selects the cloud to pick in.
        /// </summary>
        private void ReselectPoint(int point)
        {
            btnMerge.Enabled = false;
            btn_Preview.Enabled = false;

            _reselect = point;
            _imgs[_reselect].Image = _imgCur;
            _points[_reselect] = null;
            ActivePC = _reselect % 2 == 0 ? pcIn : pcTarget;


        }

        /// <summary>
        /// Closing without Merge, through Cancel or the window frame, reverts an active preview
        /// before display and point-select mode are restored on both clouds.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (_previewRotation != null)  //Undo preview if not done already
                btn_Preview_Click(null, null);

            pcIn.DisplayDisabled = false;
            pcTarget.DisplayDisabled = false;
            pcIn.PointSelectMode = false;
            pcTarget.PointSelectMode = false;
            if (pcMerged != null)   //If a merge has been performed (instead of cancelling), select the merged pointcloud
                pcMerged.SetSelected(true);
            else
                pcIn.SetSelected(true);
            base.OnClosed(e);
        }

        /// <summary>
        /// Returns true when the slot being picked already has its pair partner stored and
        /// parent.InGroup holds for the cloud that owns that slot.
        /// </summary>
        public bool HideSomePoint(MemoryPointCloud parent)  //Return whether or not this pointcloud coordinate does not refer to a point in this pointcloud
        {
            if((_selectedPoints > 2 && _selectedPoints != 6) || _reselect != -1) //Only useful to test when some points are adjacent to another point
            {
                int point = (_reselect == -1 ? _selectedPoints : _reselect);
                if (point % 2 == 0 && _points[point + 1] != null && parent.InGroup(pcIn))   //Even = first pc, others second
                    return true;
                if (point % 2 == 1 && _points[point - 1] != null && parent.InGroup(pcTarget))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Rigid motion keeps distances, so a candidate is rejected when its distance to an earlier
        /// pick in the same cloud differs by more than range from the matching distance in the
        /// other cloud. A slot whose partner is not yet picked accepts anything.
        /// </summary>
        public bool IsValidTarget(double x, double y, double z)
        {
            double range = 50; // how much distance does the target point have to differ from the original (mergepoint) distance
            int point = (_reselect == -1 ? _selectedPoints : _reselect);

            if(point == 1 || point == 3 || point == 5) //Returning true is the default behavior for all three "non-base merge" points
            {
                if (_points[point - 1] == null)
                    return true;

                // For odd slot 5, mergepoint is slot 4, adj1 is slot 0 and adj2 is slot 1, so
                // |slot1 − candidate| is compared with |slot0 − slot4|; the second check uses
                // slots 2 and 3.
                EVector3D mergepoint = _points[point - 1], adj1 = _points[(point + 1) % 6], adj2 = _points[(point + 2) % 6];
                double distance;
                if (adj1 != null && adj2 != null)
                {
                    distance = adj1.Distance(mergepoint);
                    if (Abs(adj2.Distance(new EVector3D(x, y, z)) - distance) > range)
                        return false;
                }
                EVector3D adj3 = _points[(point + 3) % 6], adj4 = _points[(point + 4) % 6];
                if (adj3 != null && adj4 != null)
                {
                    distance = adj3.Distance(mergepoint);
                    if (Abs(adj4.Distance(new EVector3D(x, y, z)) - distance) > range)
                        return false;
                }
            }
            else
            {
                if (_points[point + 1] == null)
                    return true;

                // For even slot 0, mergepoint is slot 1, adj1 is slot 3 and adj2 is slot 2, so
                // |slot2 − candidate| is compared with |slot3 − slot1|; the second check uses
                // slots 5 and 4.
                EVector3D mergepoint = _points[point + 1], adj1 = _points[(point + 3) % 6], adj2 = _points[(point + 2) % 6];
                if (adj1 != null && adj2 != null)
                {
                    double distance = adj1.Distance(mergepoint);
                    if (Abs(adj2.Distance(new EVector3D(x, y, z)) - distance) > range)
                        return false;
                }
                EVector3D adj3 = _points[(point + 5) % 6], adj4 = _points[(point + 4) % 6];
                if (adj3 != null && adj4 != null)
                {
                    double distance = adj3.Distance(mergepoint);
                    if (Abs(adj4.Distance(new EVector3D(x, y, z)) - distance) > range)
                        return false;
                }
            }
            return true;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The button text acts as the toggle state, and btnMerge_Click and OnClosed call this
        /// handler directly. Apply rotates pcIn about its manipulator position, translates it, and
        /// shows both clouds so the fit can be judged.
        /// </summary>
        private void btn_Preview_Click(object sender, EventArgs e)
        {
            if (btn_Preview.Text == "Preview")
            {
                _previewRotation = new EMatrix3D();
                _previewTranslation = new EVector3D();

                GetRotationAndTransformation(ref _previewRotation, ref _previewTranslation);
                pcIn.Rotate(_previewRotation, pcIn.GetManipulatorPosition());
                pcIn.Translate(_previewTranslation);
                pcIn.RequireRotationUpdate();

                pcIn.DisplayDisabled = false; //Reappear to accept
                pcTarget.DisplayDisabled = false;

                GlobalSingleton.updateAllViews();
                btn_Preview.Text = "Undo";
            }
            else
            {
                // The transpose is the inverse because the rotation was orthonormalized, and the
                // translation is negated.
                pcIn.Rotate(_previewRotation.t(), pcIn.GetManipulatorPosition());
                pcIn.Translate(_previewTranslation * -1);
                pcIn.RequireRotationUpdate();

                _previewRotation = null;
                _previewTranslation = null;

                pcIn.DisplayDisabled = true;  //disappear again to allow other operations on points
                pcTarget.DisplayDisabled = true;


                GlobalSingleton.updateAllViews();
                btn_Preview.Text = "Preview";
            }


        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout of the dialog. Merge and Preview start disabled, the left column (p1, p3, p5)
        /// holds pcIn's slots and the right column (p2, p4, p6) holds pcTarget's.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            tbInfo = new TextBox();
            btnMerge = new Button();
            label1 = new Label();
            label2 = new Label();
            p1 = new PictureBox();
            p2 = new PictureBox();
            p3 = new PictureBox();
            p4 = new PictureBox();
            p5 = new PictureBox();
            p6 = new PictureBox();
            btn_Cancel = new Button();
            btn_Preview = new Button();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)p1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)p2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)p3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)p4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)p5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)p6).BeginInit();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(tbInfo);
            groupBox1.Location = new Point(12, 301);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(260, 95);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Info";
            // 
            // tbInfo
            // 
            tbInfo.Location = new Point(6, 19);
            tbInfo.Multiline = true;
            tbInfo.Name = "tbInfo";
            tbInfo.ReadOnly = true;
            tbInfo.Size = new Size(248, 70);
            tbInfo.TabIndex = 0;
            tbInfo.TabStop = false;
            // 
            // btnMerge
            // 
            btnMerge.Enabled = false;
            btnMerge.Location = new Point(56, 272);
            btnMerge.Name = "btnMerge";
            btnMerge.Size = new Size(75, 23);
            btnMerge.TabIndex = 1;
            btnMerge.Text = "Merge";
            btnMerge.UseVisualStyleBackColor = true;
            btnMerge.Click += new EventHandler(btnMerge_Click);
            // 
            // label1
            // 
            label1.Location = new Point(18, 9);
            label1.Name = "label1";
            label1.Size = new Size(78, 44);
            label1.TabIndex = 2;
            label1.Text = "Cloud1";
            label1.TextAlign = ContentAlignment.TopCenter;
            // 
            // label2
            // 
            label2.Location = new Point(151, 9);
            label2.Name = "label2";
            label2.Size = new Size(115, 44);
            label2.TabIndex = 3;
            label2.Text = "Cloud2";
            label2.TextAlign = ContentAlignment.TopCenter;
            // 
            // p1
            // 
            p1.Location = new Point(56, 56);
            p1.Name = "p1";
            p1.Size = new Size(40, 40);
            p1.SizeMode = PictureBoxSizeMode.StretchImage;
            p1.TabIndex = 4;
            p1.TabStop = false;
            p1.Click += new EventHandler(p1_Click);
            // 
            // p2
            // 
            p2.Location = new Point(190, 56);
            p2.Name = "p2";
            p2.Size = new Size(40, 40);
            p2.SizeMode = PictureBoxSizeMode.StretchImage;
            p2.TabIndex = 5;
            p2.TabStop = false;
            p2.Click += new EventHandler(p2_Click);
            // 
            // p3
            // 
            p3.Location = new Point(56, 116);
            p3.Name = "p3";
            p3.Size = new Size(40, 40);
            p3.SizeMode = PictureBoxSizeMode.StretchImage;
            p3.TabIndex = 6;
            p3.TabStop = false;
            p3.Click += new EventHandler(p3_Click);
            // 
            // p4
            // 
            p4.Location = new Point(190, 116);
            p4.Name = "p4";
            p4.Size = new Size(40, 40);
            p4.SizeMode = PictureBoxSizeMode.StretchImage;
            p4.TabIndex = 7;
            p4.TabStop = false;
            p4.Click += new EventHandler(p4_Click);
            // 
            // p5
            // 
            p5.Location = new Point(56, 177);
            p5.Name = "p5";
            p5.Size = new Size(40, 40);
            p5.SizeMode = PictureBoxSizeMode.StretchImage;
            p5.TabIndex = 8;
            p5.TabStop = false;
            p5.Click += new EventHandler(p5_Click);
            // 
            // p6
            // 
            p6.Location = new Point(190, 177);
            p6.Name = "p6";
            p6.Size = new Size(40, 40);
            p6.SizeMode = PictureBoxSizeMode.StretchImage;
            p6.TabIndex = 9;
            p6.TabStop = false;
            p6.Click += new EventHandler(p6_Click);
            // 
            // btn_Cancel
            // 
            btn_Cancel.Location = new Point(155, 272);
            btn_Cancel.Name = "btn_Cancel";
            btn_Cancel.Size = new Size(75, 23);
            btn_Cancel.TabIndex = 10;
            btn_Cancel.Text = "Cancel";
            btn_Cancel.UseVisualStyleBackColor = true;
            btn_Cancel.Click += new EventHandler(btn_Cancel_Click);
            // 
            // btn_Preview
            // 
            btn_Preview.Enabled = false;
            btn_Preview.Location = new Point(105, 243);
            btn_Preview.Name = "btn_Preview";
            btn_Preview.Size = new Size(75, 23);
            btn_Preview.TabIndex = 11;
            btn_Preview.Text = "Preview";
            btn_Preview.UseVisualStyleBackColor = true;
            btn_Preview.Click += new EventHandler(btn_Preview_Click);
            // 
            // PointCloudMerger
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 408);
            Controls.Add(btn_Preview);
            Controls.Add(btn_Cancel);
            Controls.Add(p6);
            Controls.Add(p5);
            Controls.Add(p4);
            Controls.Add(p3);
            Controls.Add(p2);
            Controls.Add(p1);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(btnMerge);
            Controls.Add(groupBox1);
            Name = "PointCloudMerger";
            Text = "PointCloudMerger";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)p1).EndInit();
            ((System.ComponentModel.ISupportInitialize)p2).EndInit();
            ((System.ComponentModel.ISupportInitialize)p3).EndInit();
            ((System.ComponentModel.ISupportInitialize)p4).EndInit();
            ((System.ComponentModel.ISupportInitialize)p5).EndInit();
            ((System.ComponentModel.ISupportInitialize)p6).EndInit();
            ResumeLayout(false);
        }
    }
}
