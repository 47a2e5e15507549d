/*
 * Keeps the list of position fixes as a tree node and mirrors the fix manager's contents into
 * child PositionFix_GuiTreeNode nodes, each keyed by the fix's Guid. The constructor builds a
 * manager over this node's model and registers the node as its observer. Manager notifications
 * arrive through Update, which moves onto the main form's thread before it adds, removes, clears
 * or renames children. When the node enters the tree it loads children for every existing fix.
 * When it leaves the tree it detaches from the manager. Serialization writes the model together
 * with the child nodes.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Linq;
using System.Windows.Forms;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using NaviModel.NaviPac.PositionFix.View.PositionFixUI;
using Alvetro.Utils;

namespace NaviModel.NaviPac.PositionFix.View
{
    public class PositionFixList_GuiTreeNode : ENMSelectable, IPositionFixObserver
    {
        private IPositionFixManager _positionFixManager;

        /// <summary>
        /// The same instance is given to the manager and written by Serialize, so the manager works
        /// on exactly the data this node saves.
        /// </summary>
        private PositionFixModel _positionFixModel = new PositionFix.Model.PositionFixModel();
        public PositionFixList_GuiTreeNode()
        {
            EModel.Name = "Position fix list";
            IPositionFixFactory factory = new PositionFixFactory();
            _positionFixManager = new PositionFixManager(_positionFixModel, factory);
            // After this call the manager reports changes through Update. OnRemoved undoes the
            // registration.
            _positionFixManager.Attach(this);
        }

        public IPositionFixManager GetManager()
        {
            return _positionFixManager;
        }

        private delegate void UpdateDelegate(PositionFixUpdateType actionThatHappened, Guid positionFixId);

        public void Update(PositionFixUpdateType actionThatHappened, Guid positionFixId)
        {
            // A notification raised off the UI thread is re-posted with BeginInvoke and the method
            // returns at once. The tree is therefore only changed on the main form's thread, later
            // and asynchronously.
            if (GlobalSingleton.MF.InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(
                    new UpdateDelegate(Update), new object[] { actionThatHappened, positionFixId });
                return;
            }

            switch (actionThatHappened)
            {
                case PositionFixUpdateType.PositionFixAdded:
                    // The add is skipped when a child with this id already exists, for example one
                    // created by FillChildrenListFromManager. This keeps a fix from appearing
                    // twice.
                    if (getSelectables<PositionFix_GuiTreeNode>().Where(x => x.posFixId == positionFixId).Count() <= 0)
                    {
                        var positionFix = _positionFixManager.GetPositionFix(positionFixId);
                        if (positionFix != null)
                        {
                            var posFixChild = this.AddPosFixChild(positionFix.id);
                            posFixChild.m_bVisible = true;
                        }
                    }
                    break;
                case PositionFixUpdateType.PositionFixRemoved:
                    {
                        var positionFixesWithId = getSelectables<PositionFix_GuiTreeNode>().Where(x => x.posFixId == positionFixId);
                        if (positionFixesWithId.Count() > 0)
                        {
                            // Only the first match is removed. RemovedByUser is the mode in which
                            // PositionFix_GuiTreeNode.OnRemoved asks the manager to remove the
                            // fix.
                            RemoveChild(positionFixesWithId.First(), ESelectable.RemoveEvents.RemovedByUser);
                        }
                    }
                    break;
                case PositionFixUpdateType.PositionFixAllRemoved:
                    this.ClearChildren();
                    break;
                case PositionFixUpdateType.PositionFixSamplingComplete:
                    // The node may be missing, and then both calls do nothing. NotifyCompleted
                    // only reaches a view form that has already been opened.
                    var positionFixNode = getSelectables<PositionFix_GuiTreeNode>().FirstOrDefault(x => x.posFixId == positionFixId);
                    positionFixNode?.SetName();
                    positionFixNode?.NotifyCompleted();
                    break;

                case PositionFixUpdateType.PositionFixUpdated:
                    var node = getSelectables<PositionFix_GuiTreeNode>().FirstOrDefault(x => x.posFixId == positionFixId);
                    if (node == null) break;
                    node.SetName();
                    break;
            }
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            _positionFixManager?.Detach(this);
            base.OnRemoved(mode);
        }

        private PositionFix_GuiTreeNode AddPosFixChild(Guid id)
        {
            var newNode = new PositionFix_GuiTreeNode(id);
            // Index 0 puts each new child on top. FillChildrenListFromManager inserts in ascending
            // StartTimestamp order, so fixes starting at t1<t2<t3 end up listed as t3, t2, t1.
            this.AddChildAt(newNode, 0);
            return newNode;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // Runs after base.OnAdded and adds one child per fix that the manager currently holds.
            this.FillChildrenListFromManager(_positionFixManager);
        }

        private void FillChildrenListFromManager(IPositionFixManager manager)
        {
            var existingPosFixes = manager?.GetAllPositionFixes()?.OrderBy(y => y.StartTimestamp).ToList();
            existingPosFixes.ForEach(x => { this.AddPosFixChild(x.id); });
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = true;
            // Children are saved with the list, and each child saves only its fix id.
            pf.saveChildren = true;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeSerializable(_positionFixModel, "PositionFixModel");
        }

        public static string s_GetTypeName()
        {
            return "PositionFixList";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
