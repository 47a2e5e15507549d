/*
 * Gives static access to the position fix manager and to the default sampling settings. When MF
 * reports InvokeRequired, GetManager re-runs itself through MF.Invoke, so the tree-node lookup
 * happens on MF's thread. The lookup is also serialised by a private lock. The sample count and
 * default technique are read from the general settings on each call.
 */
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using NaviModel.NaviPac.PositionFix.View;


namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    internal class PositionFixCentral
    {
        private delegate IPositionFixManager GetManagerDelegate();

		private static readonly object _PosFixTreeNodeLock = new object();

        public static IPositionFixManager GetManager()
        {
            if (GlobalSingleton.MF.InvokeRequired)
            {
                return (IPositionFixManager)GlobalSingleton.MF.Invoke((GetManagerDelegate)(() =>
                {
                    return PositionFixCentral.GetManager();
                }));
            }

            PositionFixList_GuiTreeNode gn = null;

            lock (_PosFixTreeNodeLock)
            {
                // The lock keeps concurrent callers from running the data-model lookup at the same
                // time.
                gn = GlobalSingleton.DataModel.GetManager<PositionFixList_GuiTreeNode>(true);
            }

            // Returns null when no tree node is returned.
            return gn?.GetManager();
        }

        public static void FindOrCreatePositionFixTreeNode()
        {
            // Called only for GetManager's side effect; the manager it returns is discarded.
            GetManager();
        }

        public static int GetDefaultSampleCount()
        {
            return GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_nNumberSamplesForFixPoints;
        }

        public static PositionalFixTechnique GetDefaultPositionFixTechnique()
        {
            return GlobalSingleton.NaviModelOptions.GetGeneralSettings().PositionalFixTechnique;
        }

        public static PositionalFixTechnique GetPositionalFixTechnique(PositionFixResult result)
        {
            // A technique stored on the result wins, and the settings default is used only when
            // none was stored.
            if (result.Technique != null)
            {
                return (PositionalFixTechnique)result.Technique;
            }
            return GetDefaultPositionFixTechnique();
        }
    }
}
