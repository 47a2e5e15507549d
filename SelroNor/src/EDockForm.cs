using System;
using WeifenLuo.WinFormsUI.Docking;

namespace SelroNor
{
    /// <summary>
    /// A dockable view of the document. The document tells its open views about selections
    /// (OnSelect), redraws of a node (OnRefresh), updates (OnUpdate) and general events (Notify);
    /// a view overrides the ones it reacts to. A view may belong to a tree node (getOwner).
    /// </summary>
    public class EDockForm : DockContent, IView
    {
        /// <summary>
        /// The data model sends TIMER_UPDATE every tick, CameraParameters on a camera change, NotifyProperty when the
        /// current map view changes and Activate over a KP line; the names that the views read stand for those.
        /// </summary>
        public enum NotifyCode
        {
            Activate, CameraParameters, NotifyProperty, TIMER_UPDATE,
            OnDataLoaded = TIMER_UPDATE, OnTimer = TIMER_UPDATE, Timer = TIMER_UPDATE, Run = TIMER_UPDATE, mycode_Tick = TIMER_UPDATE,
            ViewUpdate = TIMER_UPDATE, Paint = TIMER_UPDATE, NmLoadChanged = TIMER_UPDATE,
            CameraPositionChanged = CameraParameters, mycode_RunlineCameraChanged = CameraParameters,
            Refresh = NotifyProperty
        }

        protected IDocument document;

        public EDockForm()
        {
        }

        /// <summary>A view of doc (none when null), named name; it attaches itself to the document.</summary>
        public EDockForm(IDocument doc, string name)
        {
            Name = name;
            Text = name;
            doc?.Attach(this);
        }

        /// <summary>Names the view (its window caption and the name it is docked under).</summary>
        public void SetName(string name)
        {
            Name = name;
            Text = name;
        }

        public virtual void SetDocument(IDocument doc)
        {
            document = doc;
        }

        /// <summary>The key the layout file stores this view under.</summary>
        public string PublicGetPersistString() => GetPersistString();

        /// <summary>The tree node this view belongs to, null for a view of the whole document.</summary>
        public virtual ESelectable getOwner() => null;

        /// <summary>Called by the document; a view is not told about its own selections.</summary>
        public virtual void OnSelect(object sender, ESelectable selectedObject)
        {
            if (sender != this)
                OnSelect(selectedObject);
        }

        public virtual void OnSelect(ESelectable selectedObject) { }

        public virtual void OnRefresh(object sender, ESelectable selectedObject)
        {
            if (sender != this)
                OnRefresh(selectedObject);
        }

        public virtual void OnRefresh(ESelectable selectedObject) { }

        public virtual void OnUpdate(object sender, object param)
        {
            if (sender != this)
                OnUpdate(param);
        }

        public virtual void OnUpdate(object param) { }

        public virtual void Notify(NotifyCode nCode, IDocument doc) { }

        /// <summary>Size the view wants when it floats; by default its present client size.</summary>
        public virtual void GetPreferredFloatingSize(out float width, out float height)
        {
            width = ClientSize.Width;
            height = ClientSize.Height;
        }
    }
}
