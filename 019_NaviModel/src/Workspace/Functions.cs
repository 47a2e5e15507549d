using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using static WeifenLuo.WinFormsUI.Docking.DockPanel;

namespace NaviModel.Workspace
{
    public partial class Functions
    {
        /// <summary>
        /// Gets the icon from the icon list.
        /// </summary>
        /// <param name="name">The name of the Icon.</param>
        /// <returns></returns>
        public static IWorkspaceIcon getIconImage(string name)
        {
            return new HardIcon(EUtil.getIconImage(name));
        }

        /// <summary>
        /// Gets the theme icon.
        /// </summary>
        /// <param name="resource">Name of the icon.</param>
        /// <returns></returns>
        public static Bitmap GetThemeIcon(string resource)
        {
            return ThemeManager.current.GetThemeBitmap(resource);
        }

        /// <summary>
        /// Gets a resized icon using the theme manager.
        /// </summary>
        /// <param name="resource">Name of the Icon.</param>
        /// <param name="size">Width and Height of the Icon in pixel.</param>
        /// <returns></returns>
        public static Bitmap GetThemeIcon(string resource, int size)
        {
            return ThemeManager.current.GetThemeBitmap(resource, size);
        }

        /// <summary>
        /// Gets a 64x64 icon using the theme mananger but as a WorkspaceIcon.
        /// </summary>
        /// <param name="resource">Name of the theme icon.</param>
        /// <returns></returns>
        public static IWorkspaceIcon GetThemeIcon2(string resource)
        {
            return new ResourceIcon(resource);
        }

        //
        //
        // BOOLEAN FUNCTIONS
        //
        //

        private static bool currentViewExists(System.Collections.Generic.Dictionary<string, string> pars)
        {
            // The parameters are ignored; enablement depends only on whether a view has been set
            // up.
            if (GlobalSingleton.glp != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public static WorkspaceFunction GetFunction(string sKey)
        {
            // Keys are lowercased before lookup, so callers may pass any casing, but a key only
            // matches if it was stored in lowercase. A null key throws rather than returning null.
            return FunctionList.TryGetValue(sKey.ToLower(), out var value) ? value : null;
        }

        private static readonly Dictionary<string, WorkspaceFunction> FunctionList = new Dictionary<string, WorkspaceFunction>()
        {

        };

        public static Dictionary<string, WorkspaceFunction> getFunctions()
        {
            // Returns the live dictionary, so callers that add or remove entries change the
            // registry that lookups use.
            return FunctionList;
        }

        private static bool IsPointCloudToolEqual(PointCloudTools tool)
        {
            var cloud = DataModel.getSelectedPointCloud();
            // A missing selection counts as a different tool, so the check is false rather than
            // throwing.
            return cloud != null && cloud.GetCurrentTool() == tool;
        }

        private static bool HasSurvey(System.Collections.Generic.Dictionary<string, string> pars)
        {
            // The parameters are ignored.
            return GlobalSingleton.DataModel.getDbSurvey() != null;
        }

        private static bool AnySelectedPointCloud(System.Collections.Generic.Dictionary<string, string> pars)
        {
            return DataModel.getSelectedPointCloud() != null;
        }
        private static bool CheckPointcloudType(Dictionary<string, string> pars)
        {
            // Also true when nothing is selected, since null is never a DatabasePointcloud.
            return DataModel.getSelectedPointCloud() is DatabasePointcloud ? false : true;
        }
        private static bool AnySelectedPointCloudLeaf(System.Collections.Generic.Dictionary<string, string> pars)
        {
            var ptc = DataModel.getSelectedPointCloud();
            // The null-conditional makes a null child list compare unequal to zero, so a cloud
            // with no child list counts as not a leaf.
            return ptc != null && ptc.GetChildren()?.Count == 0;
        }

        private static bool MultiplePointCloudsSelected(System.Collections.Generic.Dictionary<string, string> pars)
        {
            var ptc = DataModel.getSelectedPointCloud();
            // True only when the selected cloud has more than one child and its select tool
            // reports a selection; a cloud with zero or one child never qualifies.
            return ptc != null && ptc.GetChildren() != null && ptc.GetChildren().Count > 1 && ptc.GetSelectTool() != null && ptc.GetSelectTool().SomethingSelected();
        }

        internal static WorkspaceFunction getFunctionFromText(string text)
        {
            // Matches display text exactly and case-sensitively, returning the first match in
            // dictionary order, or null if none matches.
            return FunctionList.Values.FirstOrDefault(x => x.Text == text);
        }
    }
}
