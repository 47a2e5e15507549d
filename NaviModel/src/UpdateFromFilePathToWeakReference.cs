/*
 * A timer task that delays attaching a 3D model to an E3DLink. create reads a "FILE" string and
 * returns null when the key is absent or the value is empty; otherwise it stores the path as
 * resolved by the data model. When the task runs, execute passes that path to the owner's
 * Attach3DModel.
 */
using System;
using Alvetro.Common.ESerializer;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using Alvetro.Common.BasicStructure;
using System.Windows.Forms;
using Alvetro.Common.PointCloud;
using static SelroNor.AutoControl;
using static Alvetro.Utils.GraphicsWrapper;
namespace NaviModel
{
    public class UpdateFromFilePathToWeakReference : TimerTask
    {
        E3DLink owner;
        public string file;
        public static UpdateFromFilePathToWeakReference create(E3DLink owner,ESerializer ser)
        {
            string path = null;
            if (!ser.SerializeString(ref path, "FILE")) return null;
            if (String.IsNullOrEmpty(path)) return null;
            // The stored path goes through the data model's getAbsolutePath before use, so a
            // relative value is resolved by the data model.
            return new UpdateFromFilePathToWeakReference() { file = GlobalSingleton.DataModel.getAbsolutePath(path),owner = owner};
        }
        public override void execute()
        {
            owner.Attach3DModel(file);
        }
    }
}
