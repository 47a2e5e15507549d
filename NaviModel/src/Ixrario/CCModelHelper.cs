/*
 * Builds an "Attach Vehicle" submenu of 3D model files and turns a click on it into an attached
 * model reference. The list starts with files already held by the 3D model manager, then a
 * separator marker, then .3ds, .fbx and .obj files found recursively under the 3D models
 * directory. Each entry shows a same-named .png thumbnail when one exists, scaled to a size worked
 * out from the screen height and the number of entries. The file path goes into the item's Tag.
 * TryAttach3DObject reads it back, loads the file and resolves the object by GUID through the
 * model manager, writing the result into the caller's ref variable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Alvetro.Utils;
using NaviModel.ProjectTree;

namespace NaviModel.Ixrario
{
    internal static class CCModelHelper
    {
        public static void modelAttachMenu(ToolStripItemCollection items, EventHandler customItemClick)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)items.Add("Attach Vehicle");
            string path = DataModel.get3DModelsDir();

            List<string> modelChoices = new List<string>();
            addModelManagerModels(ref modelChoices);
            if (modelChoices.Count > 0)
            {
                // This marker is recognised further down by its "----" prefix and becomes a
                // ToolStripSeparator rather than a model entry.
                modelChoices.Add("-----"); // Separator
            }
            collect3dsFiles(path, modelChoices);

            // Clculate max thumb size given the array of models and monitor's dimensions
            int thumbSize = calculateThumbSize(modelChoices);

            // Attach NONE
            ToolStripMenuItem noneItem = (ToolStripMenuItem)item.DropDownItems.Add("<NONE>");
            // The "<NONE>" item gets no Tag, and TryAttach3DObject treats a null Tag as a request
            // to clear the attached model.
            noneItem.Click += customItemClick;
            item.DropDownItems.Add(new ToolStripSeparator());

            for (int i = 0; i < modelChoices.Count; i++)
            {
                if (modelChoices[i].StartsWith("----"))
                {
                    item.DropDownItems.Add(new ToolStripSeparator());
                }
                else
                {
                    string name = Path.GetFileName(modelChoices[i]);

                    // The noneItem variable is reused here to hold each model's menu item; the
                    // "<NONE>" item has already been added and wired.
                    noneItem = (ToolStripMenuItem)item.DropDownItems.Add(name);
                    try
                    {
                        // The thumbnail is looked up as the model path passed through
                        // EUtil.removeExtension with ".png" appended; a missing or unreadable
                        // image just leaves the item without a picture.
                        string thumb = EUtil.removeExtension(modelChoices[i]) + ".png";
                        if (File.Exists(thumb))
                        {
                            noneItem.ImageScaling = ToolStripItemImageScaling.None;
                            Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(thumb);
                            noneItem.Image = EUtil.resizeImage(bmp, thumbSize, thumbSize);
                            // Disposes the bitmap loaded from disk once resizeImage has produced
                            // the item's image.
                            bmp.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore error
                    }
                    // The full path stored here is what TryAttach3DObject casts back to a string
                    // and loads.
                    noneItem.Tag = modelChoices[i];
                    noneItem.Click += customItemClick;
                }
            }
        }

        /// <summary>
        /// The sender must be a ToolStripDropDownItem. A null Tag resets the model. An unreadable
        /// file shows an error and leaves the model as it was. Otherwise the file is loaded and
        /// attached.
        /// </summary>
        public static void TryAttach3DObject(object sender, ref NM3DObject model)
        {
            ToolStripDropDownItem mi = (ToolStripDropDownItem)sender;
            if (mi.Tag == null)
            {
                AttachObject(null, ref model); // Reset
                return;
            }
            string fileName = (string)mi.Tag;

            // Sanity check : the model file can be read:
            if (!NM3DObject.CanReadFile(fileName))
            {
                EMessageBox.ShowError("Can't read file " + fileName, "Can't Attach Object");
                return;
            }

            // Its the right time to create it and attach it to the vehicle
            AttachObject(NM3DObject.Load3DModelInfo(fileName, null, NM3DObject.ImportOptions.Target, false), ref model);

        }

        /// <summary>
        /// The model is first set to o and then overwritten by AssignGObject, so the value the
        /// caller ends up with is the manager's lookup by o's GUID, not o itself.
        /// </summary>
        static void AttachObject(NM3DObject o, ref NM3DObject model)
        {
            model = o;
            if (o == null)
            {
                AssignGObject(null, ref model);
                return;
            }
            AssignGObject(o.GUID.ToString(), ref model);
        }

        static void AssignGObject(string guid, ref NM3DObject model)
        {
            model = (string.IsNullOrEmpty(guid) ? null : GlobalSingleton.DataModel.get3DModelManager(true).GetObjectByGUID(guid));
        }

        /// <summary>
        /// Adds each manager child's m_sFile at most once. When the manager is null, nothing is
        /// added.
        /// </summary>
        static void addModelManagerModels(ref List<string> models)
        {
            E3DModelManager modelsmgr = GlobalSingleton.DataModel.get3DModelManager(false);
            if (modelsmgr == null)
            {
                return;
            }
            for (int i = 0; i < modelsmgr.m_Children.Count; i++)
            {
                NM3DObject m = (NM3DObject)modelsmgr.m_Children[i];
                if (!models.Contains(m.m_sFile))
                {
                    models.Add(m.m_sFile);
                }
            }
        }

        /// <summary>
        /// Collects matching files in this directory, skipping any whose file name already appears.
        /// It then recurses into subdirectories, which append their own sorted results to the same
        /// local list, sorts the combined list and appends it to v. An exception anywhere at this
        /// level drops this level's results.
        /// </summary>
        private static void collect3dsFiles(string path, List<string> v)
        {
            try
            {
                List<string> files = new List<string>();
                string[] tmp = Directory.GetFiles(path, "*.3ds").Concat(Directory.GetFiles(path, "*.fbx")).Concat(
                    Directory.GetFiles(path, "*.obj")).ToArray();
                for (int i = 0; i < tmp.Length; i++)
                {
                    if (!fileExistsInList(tmp[i], files))
                    {
                        files.Add(tmp[i]);
                    }
                }

                string[] dirs = Directory.GetDirectories(path);
                foreach (string d in dirs)
                {
                    collect3dsFiles(d, files);
                }
                files.Sort();

                v.AddRange(files);
            }
            catch (Exception)
            {
                // Carry on if error raised (maybe the path does not exist)
            }
        }

        /// <summary>
        /// Compares by file name only: "D:\a\car.3ds" counts as present if any entry ends with
        /// "\car.3ds", whatever folder it is in.
        /// </summary>
        private static bool fileExistsInList(string fn, List<string> files)
        {
            string teststr = "\\" + Path.GetFileName(fn);
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].EndsWith(teststr))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives 70% of the working-area height divided by the entry count (separators included),
        /// limited between 16 and 64. For example, a height of 1040 with 20 entries gives 1040/20 =
        /// 52, then 52*70/100 = 36 in integer arithmetic. An empty list divides by zero, and that
        /// exception is caught here.
        /// </summary>
        private static int calculateThumbSize(List<string> models)
        {
            try
            {
                Rectangle monitorDim = Screen.FromPoint(Cursor.Position).WorkingArea;
                return Alvetro.Common.MGeometry.Geometry.limit(monitorDim.Height / models.Count * 70 / 100, 16, 64);
            }
            catch (Exception)
            {
                // Ignore error (may be because Cursor is not within "Working Area"
            }
            // Fallback size used whenever the calculation above throws.
            return 40;
        }
    }
}
