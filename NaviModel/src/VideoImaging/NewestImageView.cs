/*
 * Shows the most recently created or changed image file under a chosen directory in a docked
 * drawing form. A FileSystemWatcher, including subdirectories, records the latest path in newfile.
 * A background thread polls every 20 ms, loads that file, applies the chosen rotation and stores
 * the result in newimage. OnTimer points the watcher at dir whenever dir changes, moves newimage
 * into currentimage, disposes the previous bitmap and invalidates the form, which onPaint draws.
 * Removing the node disposes the watcher and nulls it, which also ends the load thread's loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.VideoImaging
{
    public class NewestImageView  : ENMSelectable , FreeDrawGraphicsForm.IOwner
    {
        /// <summary>
        /// Directory to monitor. OnTimer repoints the watcher when this value changes, and
        /// Serialize persists it.
        /// </summary>
        public string dir = "";

        private FileSystemWatcher fsw = new FileSystemWatcher();
        private string newfile;
        private imagefile currentimage;
        private int irot;
        /// <summary>
        /// Set by change events and by a failed load to make the load thread retry the same path.
        /// It is volatile because watcher callbacks write it while the load thread reads it.
        /// </summary>
        private volatile bool reload;

        /// <summary>
        /// The load thread starts at once, but the watcher raises no events until OnTimer finds
        /// that dir exists.
        /// </summary>
        public NewestImageView()
        {
            fsw.Created += oncreated;
            fsw.Changed += onchanged;
            fsw.IncludeSubdirectories = true;
            fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime;
            new Thread(loadthread) { IsBackground = true }.Start();
        }
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (fsw != null)
            {
                // The status bulb shows whether the watcher is raising events, which OnTimer turns
                // on only for an existing dir.
                tni.status_bulps.Add(fsw.EnableRaisingEvents, "Monitoring " + dir, "Directory does not exist");
            }
        }
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            if (fsw != null)
            {
                // Nulling fsw also stops loadthread, whose loop runs only while fsw is non-null.
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
                fsw = null;
            }
        }
        FreeDrawGraphicsForm f;
        public override EDockForm getForm()
        {
            if (f == null)
            {
                f = new FreeDrawGraphicsForm(this, DockState.DockRight);
            }
            return f;
        }

        public void keydown(KeyEventArgs e)
        {
        }

        public void keydown(PreviewKeyDownEventArgs e)
        {
        }

        public void mousedown(MouseEventArgs e)
        {
        }

        public void mouseleave()
        {
        }

        public void mousemove(MouseEventArgs e)
        {
        }

        public void mouseup(MouseEventArgs e)
        {
        }

        public void mousewheel(MouseEventArgs e)
        {
        }
        public void onPaint(GraphicsWrapper gw)
        {
            if (currentimage == null) return;
            // FitImageInside fits the bitmap's width and height into the form's full rectangle
            // before drawing.
            var bm = currentimage?.bm;
            var rect = new ERectangle(0, 0, gw.Width, gw.Height);
            rect = rect.FitImageInside(bm.Width, bm.Height);
            gw.DrawBitmap(bm, rect);
        }
        public override bool OnTimer(int ticks)
        {
            // The watcher is reconfigured only when DirtyCheck reports dir as dirty, and a missing
            // directory turns monitoring off.
            if(DirtyCheck.begin(this, "dir").add(dir).isDirty())
            {
              if (Directory.Exists(dir))
                {
                    fsw.Path = dir;
                    fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                    fsw.EnableRaisingEvents = true;
                }
              else fsw.EnableRaisingEvents = false;
            }
            // Hands over the bitmap built by the load thread: the old bitmap is disposed, and
            // newimage is cleared so each loaded image is taken once.
            if (newimage != null)
            {
                currentimage?.bm.Dispose();
                currentimage = newimage;
                newimage = null;
                getForm().Invalidate();
            }
            return false;
        }
        private void oncreated(object sender, FileSystemEventArgs e)
        {
            // A created file only replaces the path, so it is skipped if it equals the last loaded
            // path. onchanged also forces a reload.
            newfile = e.FullPath;
        }
        private void onchanged(object sender, FileSystemEventArgs e)
        {
            newfile = e.FullPath;
            reload = true;
        }
        private void loadthread()
        {
            string lastfile = null;
            while(fsw != null)
            {
                // Compares to the last attempted path; a changed or failed file is loaded
                // again on a later pass.
                if (newfile != lastfile || reload)
                {
                    lastfile = newfile;
                    reload = false;
                    try
                    {
                        // newfile is read once, so the load, name and timestamp all use one path
                        // even if an event replaces newfile meanwhile.
                        var f = newfile;
                        var map = EUtil.FastLoadImageFromFile(f);
                        if (irot!=0)
                        {
                            // The rotated bitmap replaces the loaded one, whose original is
                            // disposed.
                            var n = EUtil.rotateBitmap(map, irot);
                            map.Dispose();
                            map = n;
                        }
                        var name = Path.GetFileName(f);
                        var t = File.GetLastWriteTime(f);
                        newimage = new imagefile(map,name,t);
                    }
                    catch (Exception)
                    {
                        reload = true;
                    }
                }
                // The 20 ms sleep limits how often the loop polls for a new path and retries
                // failed loads.
                Thread.Sleep(20);
            }
        }
        /// <summary>
        /// Written by the load thread and consumed by OnTimer.
        /// </summary>
        imagefile newimage;
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDirectory("Directory", "dir","");
            // The chosen rotation is stored in irot and applies only to images loaded after the
            // change.
            dgc.addList("Rotation", "irot", new string[] { "0", "90", "180", "270" },"");
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref dir, "Dir");
        }
        public static void s_onNewestImageView()
        {
            // Asks for a folder and adds a new view monitoring it to the data model's views.
            var folder = EUtil.GetUserString("Folder to monitor for new images?", "Newest image view", "", "newestimagedir");
            var m = new NewestImageView();
            m.dir = folder;
            GlobalSingleton.DataModel.GetViews().AddChild(m);
        }

        private class imagefile
        {
            public Bitmap bm;
            public string name;
            public DateTime t;
            public imagefile(Bitmap bm, string name,DateTime t)
            {
                this.bm = bm;
                this.name = name;
                this.t = t;
            }
        }
    }
}
