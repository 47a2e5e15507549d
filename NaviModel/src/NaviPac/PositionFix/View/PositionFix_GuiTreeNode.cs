/*
 * Shows a single position fix as a tree node. The node stores only the fix's Guid and reaches the
 * fix data through its parent list node's manager on every access. Every lookup yields null when
 * the parent is not a PositionFixList_GuiTreeNode or the manager has no fix with that id. The
 * context menu drives edit, waypoint creation and delete. Delete goes through the parent's
 * RemoveChild, whose user-removal path asks the manager to drop the fix. The view form is created
 * lazily once data exists, and its stop event marks sampling complete. The label and the property
 * grid reflect sampling progress.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Windows.Forms;
using NaviModel;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using NaviModel.NaviPac.PositionFix.View;
using NaviModel.NaviPac.PositionFix.View.PositionFixUI;
using System.Drawing.Drawing2D;
using CaltaTec;

namespace NaviModel.NaviPac.PositionFix.View
{
    public class PositionFix_GuiTreeNode : ENMSelectable
    {
        public Guid posFixId { get; private set; }

        public IPositionFixManager ManagerModel
        {
            // The manager is resolved from m_Parent on each call, so it changes if the node is
            // moved and is null while the node has no list parent.
            get { return (this.m_Parent as PositionFixList_GuiTreeNode)?.GetManager(); }
        }

        public IPositionFix PosFixModel
        {
            // Looked up on every access, not cached, so it always reflects the manager's current
            // state.
            get { return ManagerModel?.GetPositionFix(posFixId); }
        }

        private PositionFixViewForm _positionFixView;

        public PositionFix_GuiTreeNode()
        {
        }

        public PositionFix_GuiTreeNode(Guid id)
        {
            this.posFixId = id;
        }

        public override string GetLabel()
        {
            return PosFixModel?.GetLabel;
        }

        public override SelroNor.EDockForm getForm()
        {
            // The form is created once and reused. It stays null, and null is returned, until the
            // fix has Data, so callers must handle a null form. OnStopped is subscribed only here,
            // so it is subscribed once per form.
            if (_positionFixView == null)
            {
                if (PosFixModel?.Data != null)
                {
                    _positionFixView = new PositionFixViewForm(PosFixModel.Data, ManagerModel, posFixId);
                    _positionFixView.OnStopped += OnStopped;
                }
            }
            return _positionFixView;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Edit");
            items.Add(new ToolStripSeparator());
            items.Add("Create waypoint");
            items.Add(new ToolStripSeparator());
            items.Add("Delete");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // Each test compares and then decrements, so indices 0, 1 and 2 map to Edit, Create
            // waypoint and Delete. For example, nIndex 1 fails the first test, matches the second
            // (0) and ends at -2. The return value is always the input minus 3.
            if (nIndex-- == 0)
            {
                OnEdit();
            }
            if (nIndex-- == 0)
            {
                OnCreateWaypoint();
            }
            if (nIndex-- == 0)
            {
                OnDelete();
            }

            return nIndex;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            // Only a user removal deletes the fix from the manager. Other modes just drop the
            // node.
            if (mode == ESelectable.RemoveEvents.RemovedByUser)
            {
                ManagerModel?.RemovePositionalFix(posFixId);
            }
            base.OnRemoved(mode);
        }

        private void OnDelete()
        {
            // A result of 1 returns without removing anything. Any other result proceeds to
            // removal.
            if (EUtil.ShowMessageBox(
                "You are about to remove a Position fix and the samples it is based upon. This action is permanent and cannot be reverted.\nAre you sure you want to continue?",
                "Delete group",
                "Yes|No",
                MessageIcon.Warning) == 1)
            {
                return;
            }
            // Removing through the parent with RemovedByUser makes OnRemoved above also remove the
            // fix from the manager.
            this.m_Parent.RemoveChild(this, ESelectable.RemoveEvents.RemovedByUser);
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (PosFixModel?.SamplingIsComplete == true)
            {
                var positionFixResults = PosFixModel.Results;
            }
        }

        private void OnEdit()
        {
            // Only a warning is shown when sampling is incomplete or there is no data, and the
            // node is made visible regardless.
            if (!PosFixModel.SamplingIsComplete || PosFixModel.Data == null)
            {
                EMessageBox.ShowWarning("Small sample set", "Edit Position Fix");
            }
            this.visible = true;
        }

        /// <summary>
        /// Builds a 4×4 grid of 16 used samples, with x and y each taking 249, 249.5, 250 and
        /// 250.5. Units are 1 m per unit and z is 0.
        /// </summary>
        public static void s_onPosFixTest(logWindowParams parameters)
        {
            PositionalFixDataContainer seedData = new PositionalFixDataContainer();
            for (double x = 249; x < 251; x += 0.5)
            {
                for (double y = 249; y < 251; y += 0.5)
                {
                    seedData.AddFixSample(new PositionalFixData()
                    {
                        IsUsed = true,
                        position_m = new EVector3D(x, y, 0),
                        npu = new NaviPacUnits() { m_per_u_xy = 1, m_per_u_z = 1 },
                        TimeStamp = DateTime.Now
                    });
                }
            }
        }

        /// <summary>
        /// Handler for the form's stop event. Sampling is marked complete and the name refreshed
        /// only on the first stop; later stops, or a missing fix, return early.
        /// </summary>
        private void OnStopped(object sender, EventArgs e)
        {
            var posFixData = PosFixModel?.Data;
            if (posFixData == null) return;
            if (posFixData.SamplingIsComplete) return;
            posFixData.SamplingIsComplete = true;
            SetName();
        }

        private void OnCreateWaypoint()
        {
            // A waypoint needs both finished sampling and computed Results. Otherwise the user is
            // told and nothing is created.
            if (!PosFixModel.SamplingIsComplete || PosFixModel.Results == null)
            {
                EUtil.ShowMessageBox("Cannot create waypoint yet, because all position fix data is not yet collected and computed.", "Info",
                    "OK", MessageIcon.Info);
                return;
            }

            // The waypoint is created through the view form, which getForm creates if it has not
            // been opened yet.
            getForm();
            // The form can still be null here when the fix has no Data.
            _positionFixView?.CreateWaypoint();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = true;
            // Only the fix id is saved for this node; its data lives in the parent's model.
            pf.saveChildren = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            var neeme = PosFixModel?.VesselName;
            if (neeme != null)
            {
                dgc.addStringReadOnly("Vessel", neeme);
            }

            // For example, 12 of 50 samples gives "12/50". Without a fix the text is just "/".
            var progress = $"{PosFixModel?.SamplesTaken}/{PosFixModel?.SamplesRequested}";
            dgc.addStringReadOnly("Sampling progress", progress);
            var samplingComplete = PosFixModel?.SamplingIsComplete ?? false;
            dgc.addStringReadOnly("Sampling complete", samplingComplete ? "Yes" : "No");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The id is written and read back under "id" through the getter and setter lambdas.
            ser.SerializeGuid(() => posFixId, (g) => posFixId = g, "id", posFixId);
        }

        public static string s_GetTypeName()
        {
            return "PositionFix";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public void SetName()
        {
            // The name becomes null when the fix can't be found, because GetLabel returns
            // PosFixModel?.GetLabel.
            EModel.Name = this.GetLabel();
            Refresh(this);
        }

        public void NotifyCompleted()
        {
            _positionFixView?.NotifyOnStopped();
        }
    }
}
