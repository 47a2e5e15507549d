/*
 * Represents a loaded CAD drawing as a project tree node whose children are
 * DrawingPolylineCollection layers, and passes most work on to those layers: drawing, buffer
 * deletion, export and editing of polylines, unit rescaling and writing a protobuf file. Drawing,
 * deletion and the extra context menu entries stay disabled until drawingInfoReady is true, and
 * this class never sets that flag itself. The Unit Scale command opens a floating form. OnTimer
 * then polls that form on every tick, and when its unit differs from selectedUnit it rescales each
 * layer and refreshes all views. Saving writes only while infoUpdated is true and clears the flag
 * afterwards.
 */
using static CADManager.CADInfo;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.CADIntegration;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using static NaviModel.DrawingStructure.DrawingUtilities;

namespace NaviModel.DrawingStructure
{
    public class Drawing : ETopping
    {
        public static double cameraDistanceScale = 0.0000001;

        public enum GPUstate
        {
            init,
            update,
            ready
        };


        /// <summary>
        /// Form created by the last Unit Scale command and kept so that OnTimer can read its
        /// selectedUnit. It is null until that command is first used.
        /// </summary>
        private FloatingRadioForm unitForm;
        /// <summary>
        /// Window title of that form, used to ask DrawingUtilities whether the form is still open.
        /// It is empty until the first form is created.
        /// </summary>
        private string unitFormName = "";



        /// <summary>
        /// Dirty flag for DoFileSave. It starts true, so the first save writes the file, and every
        /// write clears it.
        /// </summary>
        public bool infoUpdated = true;


        /// <summary>
        /// Shown read-only as "Zoom level" in the property grid, where it is described as the pixel
        /// size on screen that layers need before they are drawn.
        /// </summary>
        public double requiredPixels;
        /// <summary>
        /// Name of the current unit. It is serialized, passed to the unit form as the initial
        /// choice and included in the saved file info.
        /// </summary>
        public string selectedUnit;
        /// <summary>
        /// Gates DrawGL, canBeDeleted and the extra context menu entries. While it is false the
        /// node draws nothing, cannot be deleted and shows no menu items.
        /// </summary>
        public bool drawingInfoReady;
        /// <summary>
        /// Serialized, and bound by its field name to the "Enable Entities Touch" grid entry.
        /// </summary>
        public bool getMouseTouch;

        public Drawing() {}
        /// <summary>
        /// Names the node after the file name without its extension, so a path ending in site.dxf
        /// gives the name site, and stores the full path in selFileInfo.
        /// </summary>
        public Drawing(string filePath)
        {
            EModel.Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
            selFileInfo.filepath = filePath;  
        }

        public static new string s_GetTypeName()
        {
            return "Drawing";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        //----------------------------------------------------------------------
        public override bool canBeDeleted()
        {
            // The base class must allow deletion and drawingInfoReady must also be true.
            if (base.canBeDeleted() && drawingInfoReady)
                return true;
            return false;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Frees the buffers of each layer once the node has been removed.
            DeleteBuffers();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Drawing Info");
            dgc.addDoubleReadOnly("Zoom level", this.requiredPixels, "", 1f, "Required layers/entities pixel size on screen before being able to drawn");
            // The second argument is the field name, so the grid reads and writes getMouseTouch
            // directly.
            dgc.addBool("Enable Entities Touch", "getMouseTouch", "Spcify if you want to get touch info for each individual entities within a layer. By enabling this option performance will be decreased");

        }

        /// <summary>
        /// Only children that are DrawingPolylineCollection own buffers here. Any other child type
        /// is skipped.
        /// </summary>
        internal void DeleteBuffers()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;

                if (child != null)
                    child.DeleteBuffers();
            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            if (drawingInfoReady == false)
                return;

            // idBase is passed by ref to each visible layer, which may advance it while drawing.
            // If it is still 0 after the loop, a sphere marks the drawing in place of its layers.
            int idBase = 0;

            for (int i = 0; i < m_Children.Count; i++)
            {
                DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;

                // Visibility comes from the view settings returned for this Glp, not from a flag
                // on the layer itself.
                if ((child != null) && child.getViewSettings(Glp).EModel.visible)
                    child.DrawPolylineCollection(Glp, ref idBase);
            }

            // Draw a sphere in World COORDINATES!
            if (idBase == 0)
            {
                DrawAnIndicationSphere(Glp);
            }

        }

        private void DrawAnIndicationSphere(GLParameters Glp)
        {
            // A drawing with no bounding box gets no sphere.
            EBoundingBox BB = GetBoundingBox();
            if (BB == null) return;

            EVector3D CamTargetENZ_cm = Glp.Camera.TargetENZ_cm;
            EVector3D C = BB.Center;

            eGl.PushMatrix();

            // The translation is relative to the camera target. For example, a box centre of
            // (500,200,0) with a target of (100,100,0) gives a translation of (400,100,0).
            EVector3D v = C - CamTargetENZ_cm;
            eGl.glTranslate(v);

            DrawSphere(Glp, C);
            // Restores the matrix so that later drawing is not shifted by the translation.
            eGl.PopMatrix();

        }
        private void DrawSphere(GLParameters Glp,  EVector3D position)
        {
            // The base size is 10 px, plus 3 when selected and plus 2 when touched by the mouse,
            // so 15 px when both apply. LogicSizeFast_cm converts that pixel size into centimetres
            // at the given position.
            double size_px = 10;
            if (IsSelected(this)) size_px += 3;
            if (this.isMouseTouched(this)) size_px += 2;
            Glp.CameraLightBeg();
            eGl.glColor(Color.White);
            Glp.DrawSphere(Glp.Camera.LogicSizeFast_cm(size_px, position));
            Glp.CameraLightEnd();
        }
        //----------------------------------------------------------------------
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {

            // Before the drawing info is ready, not even the base menu items are added.
            if (drawingInfoReady == false)
                return;

            base.GetContextMenuItems(items);
            items.Add(new ToolStripSeparator());
            items.Add("Toggle Layers");
            items.Add("Unit Scale");
        }

        /// <summary>
        /// The base class consumes its own indices first. The remainder is then decremented once
        /// per item of this class, so 0 means Toggle Layers and 1 means Unit Scale. For example, a
        /// remainder of 1 fails the first check, becomes 0 and matches the second. Whatever is left
        /// is returned to the caller.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onToggleLayers();
            }

            if (nIndex-- == 0)
            {
                onUnitScale();
            }

            return nIndex;
        }
        //----------------------------------------------------------------------

        private void onToggleLayers()
        {
            // The current layers serve both as the preselection in the picker and as the set that
            // is hidden before the chosen layers are shown again.
            List<DrawingPolylineCollection> previouslySelectedPolylineCollections = GetPolylineChildren();

            List<DrawingPolylineCollection> seldows = GlobalSingleton.DataModel.getSelectablesFromUser<DrawingPolylineCollection>("Choose Layers", null, null, previouslySelectedPolylineCollections);

            // A null result means the user cancelled, and no visibility changes.
            if (seldows == null)
                return;

            // Every layer is hidden first, so afterwards exactly the chosen layers are visible.
            foreach (DrawingPolylineCollection child in previouslySelectedPolylineCollections)
            {
                child.m_bVisible = false;
            }

            foreach (DrawingPolylineCollection seldow in seldows)
                seldow.m_bVisible = true;
        }
        
        private void onUnitScale()
        {

            // The lookup is by window title, which allows at most one unit form per drawing.
            if(DrawingUtilities.CheckIfUnitFormIsOpened(unitFormName))
            {
                return;
            }

            this.unitForm = new FloatingRadioForm(UnitScheme.GetXYUnits(), selectedUnit, this.EModel.Name);
            // The title is stored so that OnTimer and later Unit Scale commands can find this
            // form.
            this.unitFormName = this.unitForm.Text;

            this.unitForm.Start(GlobalSingleton.MF);

        }
        public override bool OnTimer(int ticks)
        {
            // Unit changes are applied only while the form is still open and its unit differs from
            // selectedUnit. Each layer is rescaled from its own current unit to the new one.
            bool stateHasChanged = base.OnTimer(ticks);

            if(unitForm != null)
            {
                if(DrawingUtilities.CheckIfUnitFormIsOpened(unitFormName))
                {
                    if (this.selectedUnit != this.unitForm.selectedUnit)
                    {
                        for (int i = 0; i < m_Children.Count; i++)
                        {
                            DrawingPolylineCollection ec = m_Children[i] as DrawingPolylineCollection;

                            if (ec != null)
                            {
                                ec.ScaleUnitHasChanged(unitForm.selectedUnit, ec.GetSelectedUnit);
                                // selectedUnit is assigned only inside the layer loop, so it
                                // changes only when at least one layer exists.
                                this.selectedUnit = unitForm.selectedUnit;
                            }
                        }
                        // Bumps the revision and then redraws every view, so that the rescaled
                        // geometry appears.
                        UpdateRevisionNumber();
                        GlobalSingleton.updateAllViews(this);
                    }
                }
            }

            return stateHasChanged;
        }

        //----------------------------------------------------------------------
        private CADManager.CADInfo.FolderSerializableInfo GetAllSerializableInfo()
        {
            // Gathers one SerializableInfo per layer, in child order, together with selectedUnit.
            // This is the payload that DoFileSave writes.
            List<CADManager.CADInfo.SerializableInfo> serializableFoldersInfo = new List<CADManager.CADInfo.SerializableInfo>();
            for (int i = 0; i < m_Children.Count; i++)
            {
                DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;

                if (child != null)
                    serializableFoldersInfo.Add( child.GetSerializableInfo());
            }
            return new CADManager.CADInfo.FolderSerializableInfo(serializableFoldersInfo, selectedUnit);
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            // saveChildren is set so that the layer nodes are stored together with the drawing.
            pf.hasName = true;
            pf.hasVisible = true;
            pf.saveChildren = true;

        }
        //-------------------------------------------------------------------------
        public override void Serialize(ESerializer ser)
        {
            // Only the unit and the touch flag are added here. Layer geometry is written to the
            // drawing file by DoFileSave.
            base.Serialize(ser);
            ser.SerializeString(ref selectedUnit, "selectedUnit");
            ser.SerializeBool(ref getMouseTouch, "getMouseTouch");
        }

        //----------------------------------------------------------------------
        protected override void Save()
        {
        }
        protected override string GetSaveFolderName()
        {
            return DrawingManager.savefolder;
        }
        public override string GetFileExtension()
        {
            return DrawingUtilities.fileExtension;
        }
        protected override bool DoFileSave(string absolutePath)
        {
            // When nothing has changed since the last write, the file is left untouched.
            if (infoUpdated)
            {
                DrawingUtilities.SaveProtobuf(absolutePath, GetAllSerializableInfo());
                this.infoUpdated = false;
            }

            // Reports success even when the write was skipped.
            return true;
        }

        /// <summary>
        /// Loads the drawing from disk
        /// </summary>
        /// <returns></returns>
        protected override bool Load()
        {
            // The loader is passed this node so that it can fill it according to the file version.
            return DrawingUtilities.LoadDrawingAccordingToVersion(FilePath, this);
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // isSingleLine stays true only while at most one polyline is found across all layers.
            // For example, layers holding 0, 1 and 0 polylines give true, while 1 and 1, or a
            // single layer with 2, give false. It is computed for every task but read only when
            // collecting capabilities.
            bool isSingleLine = true;
            bool sawPolyline = false;
            for (int i = 0; i < m_Children.Count; i++)
            {
                DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;
                if(child != null)
                {                    
                    if(child.GetAllPolylines.Count > 1)
                    {
                        isSingleLine = false;
                        break;
                    }
                    else if (child.GetAllPolylines.Count == 1)
                    {
                        if (sawPolyline)
                        {
                            isSingleLine = false;
                            break;
                        }
                        else
                        {
                            sawPolyline = true;
                        }
                    }
                }
            }

            //Unused stuff when isBoundary == false
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                // At this level edits may move points but not change how many there are.
                pcp.canChangeNumberOfPoints = false;
                pcp.isBoundary = true;
                pcp.isSingleLine = isSingleLine;                
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Each layer adds its own polylines to pcp, in child order.
                for (int i = 0; i < m_Children.Count; i++)
                {
                    DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;
                    if(child != null)
                        child.GetPolylines(pcp);
                }
                return true;
            }
            else if(pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                // Passes a snapshot array of the children to ApplyChanges.
                object[] children = m_Children.ToArray();

                ApplyChanges(children, pcp);
            }
            // Reached for applyChanges and for any task that is not handled above, so both return
            // false.
            return false;
        }

        /// <summary>
        /// Apply the changes to all children
        /// </summary>
        /// <param name="children">This is actually a list of DrawingPolylineCollection</param>
        /// <param name="pcp"></param>
        private void ApplyChanges(object[] children, PolylineCollectionParameters pcp)
        {
            foreach (var textChild in children)
            {
                DrawingPolylineCollection child = textChild as DrawingPolylineCollection;
                if (child == null)
                    return;
                child.ApplyChanges(pcp);
            }
        }

        /// <summary>
        /// Returns a new list of the layer children in child order. Its capacity is preset to the
        /// total number of children.
        /// </summary>
        public List<DrawingPolylineCollection> GetPolylineChildren()
        {
            List<DrawingPolylineCollection> children = new List<DrawingPolylineCollection>(m_Children.Count);

            for (int i = 0; i < m_Children.Count; i++)
            {
                DrawingPolylineCollection child = m_Children[i] as DrawingPolylineCollection;
                if (child != null)
                {
                    children.Add(child);
                }
            }
            return children;
        }

        /// <summary>
        /// Supplies the row layout used when listing subnodes for removal, which adds an entity
        /// count column.
        /// </summary>
        protected override SelectableRowDescriptor getRemoveSubnodeRowDescriptor()
        {
            SelectableRowDescriptor subNodeWithEntities = new EntitiesRowDescriptor();

            return subNodeWithEntities;
        }

        private class EntitiesRowDescriptor : ENMSelectable.SelectableRowDescriptor
        {
            internal override string getColumnNames()
            {
                // The column names are separated by "|" and must stay in step with the fields that
                // getRow returns.
                return "Name|Entities";
            }

            internal override string getRow(ENMSelectable s)
            {
                // A CADLayer fills both columns. Any other node fills only its label, so its
                // Entities column stays empty.
                if (s is CADLayer layer)
                    return s.GetLabel() + "|" + layer.numEntities;
                return s.GetLabel();
            }
        }
    }
}
