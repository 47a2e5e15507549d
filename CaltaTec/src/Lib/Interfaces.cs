using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CaltaTec
{
    /// <summary>The scene a MapView3D draws and hands its input to.</summary>
    public interface IDrawRoot
    {
        void BeginRender(GLParameters glp);
        void DrawGL(GLParameters glp);
        void DrawOverlay(GLParameters glp);
        void OnEndDraw();
        bool OnMouseMove(GLParameters glp, MouseEventArgs e);
        bool OnMouseDown(GLParameters glp, MouseEventArgs e);
        bool OnMouseUp(GLParameters glp, MouseEventArgs e);
        bool OnMouseWheel(GLParameters glp, MouseEventArgs e);
        bool OnDoubleClick(GLParameters glp, EventArgs e);
        void OnMouseLeave(GLParameters glp);
        bool OnKeyDown(KeyEventArgs e);
        void OnDragDrop(IEnumerable<string> files, bool userDrop = false);
    }

    /// <summary>An object that casts a shadow in the frame it registered in (GLParameters.m_vShadowObjects).</summary>
    public interface IShadowObject
    {
    }

    /// <summary>Settings stored per tile (x, y, level) and key.</summary>
    public interface ISettingsManager
    {
        void setSetting(int x, int y, int z, string key, string value);
        string getSetting(int x, int y, int z, string key);
        void deleteSetting(int x, int y, int z, string key);
    }

    /// <summary>A database one user at a time may change: MonitorLockDB/MonitorUnLockDB take and free the lock.</summary>
    public interface IExclusiveDatabaseAccess
    {
        void MonitorLockDB();
        void MonitorUnLockDB();
    }

    /// <summary>The numbering of the files whose data a database holds.</summary>
    public interface IFileNamesManager
    {
        int getFileID(string fileName, bool create = true);
        string getFileName(int fileID);
    }

    /// <summary>Which level of detail a model node is drawn with.</summary>
    public enum LODenum
    {
        notSet,
        fullRender,
        LOD1,
        doNotRender,
        noMeshPresentInNodeButPlzStillDrawChilds
    }

    /// <summary>Frame timing: the frame number and when it began.</summary>
    public class TimeTaker
    {
        private readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();

        public int Frame { get; private set; }
        public double FrameStart_ms { get; private set; }

        public void BeginFrame(int frame)
        {
            Frame = frame;
            FrameStart_ms = _watch.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>Points per connected chunk and the box they cover.</summary>
    public class BoxCount
    {
        public int count;
        public Alvetro.Common.MGeometry.EBoundingBox bb;
    }
}
