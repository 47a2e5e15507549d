/*
 * Places an attached 3D object in the scene at an easting, northing and depth in metres, with
 * heading, pitch and roll in degrees. These values are kept in linked holders that the property
 * grid and the serializer also bind to. The object can be attached from a file path, a GUID, a
 * model-manager entry or a context-menu pick, and each of these paths ends in OnPropertyChanged.
 * The context menu and the Y and P keys start either interactive editing through a Manipulator or
 * a typed position prompt; the manipulator then calls back into ApplyRotation and
 * ApplyTransformation, which turn its centimetre deltas into metres. Drawing and the bounding box
 * work in centimetres, so they scale the metre position by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.IO;
using NaviModel.ProjectTree;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using System.Windows.Forms;

namespace NaviModel
{
    public class E3DModel : ENMSelectable, IManipulatable
    {
        /// <summary>
        /// The attached object is held through nmRef3D, which Serialize writes under "Object3D", so
        /// setting this property changes what gets stored.
        /// </summary>
        public NM3DObject Model3D
        {
            get
            {
                return nmRef3D.Target;
            }
            set
            {
                nmRef3D.Target = value;
            }
        }
        /// <summary>
        /// Heading in degrees, shown in the grid as "Heading" and serialized as "HEADING";
        /// ApplyRotation lowers it for Z-axis rotations.
        /// </summary>
        public double Gyro_deg
        {
            get
            {
                return gyroDeg.val;
            }
            set
            {
                gyroDeg.val = value;
            }
        }

        public double Roll_deg
        {
            get
            {
                return rollDeg.val;
            }
            set
            {
                rollDeg.val = value;
            }
        }
        public double Pitch_deg
        {
            get
            {
                return pitchDeg.val;
            }
            set
            {
                pitchDeg.val = value;
            }
        }
        /// <summary>
        /// Easting, northing and depth are the X, Y and Z of position_m in metres; GetBoundingBox
        /// and Draw3DModel multiply by 100 to get centimetres.
        /// </summary>
        public double Easting_m
        {
            get
            {
                return position_m.X;
            }
            set
            {
                position_m.X = value;
            }
        }

        public double Northing_m
        {
            get
            {
                return position_m.Y;
            }
            set
            {
                position_m.Y = value;
            }
        }

        public double Depth_m
        {
            get
            {
                return position_m.Z;
            }
            set
            {
                position_m.Z = value;
            }
        }
        /// <summary>
        /// These linked holders are the same instances handed to the property grid and the
        /// serializer, so edits from either side land directly in these fields.
        /// </summary>
        NMReference<NM3DObject> nmRef3D = new NMReference<NM3DObject>();
        LinkedPosition position_m = new LinkedPosition();
        LinkedDouble pitchDeg = new LinkedDouble();
        LinkedDouble rollDeg = new LinkedDouble();
        LinkedDouble gyroDeg = new LinkedDouble();

        /// <summary>
        /// The element is named after the file without its extension, so a path ending in "rov.fbx"
        /// gives "rov". The coordinates are then written into the existing position_m rather than
        /// replacing that field, which keeps the grid binding on the same object.
        /// </summary>
        public E3DModel(string filepath, EVector3D position_m)
        {
            this.EModel.Name = Path.GetFileNameWithoutExtension(filepath);
            Attach3DModel(filepath);
            this.position_m.X = position_m.X;
            this.position_m.Y = position_m.Y;
            this.position_m.Z = position_m.Z;
        }

        public E3DModel(EVector3D position_m)
        {
            this.position_m.X = position_m.X;
            this.position_m.Y = position_m.Y;
            this.position_m.Z = position_m.Z;
        }

        public E3DModel()
        {
        }

        /// <summary>
        /// A null, empty or whitespace-only path detaches the model. Any other path loads model
        /// info with the Target import option. Both branches raise OnPropertyChanged with code 0.
        /// </summary>
        public void Attach3DModel(string filepath)
        {
            int code = 0;
            if (string.IsNullOrWhiteSpace(filepath))
            {
                Model3D = null;
                OnPropertyChanged(ref code);
                return;
            }
            Model3D = NM3DObject.Load3DModelInfo(filepath, null, NM3DObject.ImportOptions.Target, false);
            OnPropertyChanged(ref code);
        }
        /// <summary>
        /// A null or empty GUID detaches the model; otherwise the object is looked up through the
        /// global data model's 3D model manager.
        /// </summary>
        public void Assign3DObject(string guid)
        {
            Model3D = (String.IsNullOrEmpty(guid) ? null : GlobalSingleton.DataModel.get3DModelManager(true).GetObjectByGUID(guid));
            int code = 0;
            OnPropertyChanged(ref code);
        }

        public void Assign3DObject(NM3DObject object3D)
        {
            Model3D = object3D;
            int code = 0;
            OnPropertyChanged(ref code);
        }

        /// <summary>
        /// After the base entries, adds a Position category and an Orientation category; heading,
        /// roll and pitch are bound to the linked doubles, so grid edits write straight into them.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Position");
            dgc.addLinkedPositionWithXYZUnit("Position", ref position_m, "Position");
            dgc.addCategory("Orientation");
            dgc.addDoubleLiveDataLinked("Heading", gyroDeg, "deg", "Heading");
            dgc.addDoubleLiveDataLinked("Roll", rollDeg, "deg", "Roll");
            dgc.addDoubleLiveDataLinked("Pitch", pitchDeg, "deg", "Pitch");
        }

        /// <summary>
        /// Writes the position and the three angles after the base data, then the object reference;
        /// renaming any of these keys changes where the value is stored.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.LinkedPosition(position_m, "Position");
            ser.LinkedDouble(gyroDeg, "HEADING");
            ser.LinkedDouble(rollDeg, "ROLL");
            ser.LinkedDouble(pitchDeg, "PITCH");
            ser.SerializeReference(nmRef3D, "Object3D");
        }

        /// <summary>
        /// The attach submenu is added only when the 3D models directory exists;
        /// OnContextMenuCommand repeats the same check, so its indices stay aligned with these
        /// items.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            addItem("Edit", "Y", null, items);
            addItem("Enter position...", "P", null, items);
            if (Directory.Exists(DataModel.get3DModelsDir()))
            {
                AddAttachMenu(items);
            }
        }

        /// <summary>
        /// The base consumes its own items and returns the remaining index, so here 0 means Edit
        /// and 1 means Enter position. For example, an incoming remainder of 1 fails the first
        /// test, drops to 0 and runs OnEnterPosition. The attach submenu takes one more slot, but
        /// its clicks go through Item_Click, so this method only skips past it.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                OnEdit();
            }
            if (nIndex-- == 0)
            {
                OnEnterPosition();
            }
            if (Directory.Exists(DataModel.get3DModelsDir()))
            {
                nIndex--;
            }

            return nIndex;
        }

        /// <summary>
        /// The Y and P keys match the shortcut letters given to the Edit and Enter position menu
        /// items; the base gets the key first.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;
            if (e.KeyCode == Keys.Y)
            {
                OnEdit();
                return true;
            }
            if (e.KeyCode == Keys.P)
            {
                OnEnterPosition();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The prompt is prefilled with the current centre converted from centimetres to metres.
        /// The loop repeats until the input parses or the user cancels, which returns null.
        /// </summary>
        private void OnEnterPosition()
        {
            var center = GetCenterPositionENZ_cm();
            string E = EUtil.FormatWithXYUnit(center.x * 0.01, false), N = EUtil.FormatWithXYUnit(center.y * 0.01, false), Z = EUtil.FormatWithZUnit(center.z * 0.01, false);
            string str = E + " " + N + " " + Z;
            while ((str = EUtil.GetUserString("Enter new position (E,N,Z):", "New position", str)) != null)
            {
                // Sorts out decimal separators. If a dot is present, commas are treated as
                // separators, so "100.5,200.5" becomes "100.5 200.5". Otherwise commas become
                // decimal points, so "100,5 200,5" becomes "100.5 200.5".
                if (str.IndexOf('.') >= 0)
                    str = str.Replace(',', ' ');
                str = str.Replace(',', '.');
                string[] args = str.Split(new char[4] { ' ', ';', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Easting and northing are required. Depth is optional and stays 0 when left out,
                // so entering two values puts the object at depth zero.
                if (args.Length >= 2)
                {
                    double newEasting_m = 0, newNorthing_m = 0, newDepth_m = 0;
                    bool succeeded = true;
                    succeeded &= EUtil.ParseWithXYUnit(args[0], ref newEasting_m);
                    succeeded &= EUtil.ParseWithXYUnit(args[1], ref newNorthing_m);
                    if (args.Length > 2) succeeded &= EUtil.ParseWithZUnit(args[2], ref newDepth_m);

                    if (succeeded)
                    {
                        Easting_m = newEasting_m;
                        Northing_m = newNorthing_m;
                        Depth_m = newDepth_m;
                        int code = 1;
                        OnPropertyChanged(ref code);
                        break;
                    }
                }
                // Reached when there are fewer than two values or any value fails to parse; the
                // loop then prompts again with the rewritten string.
                EMessageBox.Show("Illegal input: " + str, "New Position Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Builds the attach submenu from model-manager names first, then a "-----" marker if there
        /// were any, then model files found under the models directory. The "&lt;NONE&gt;" item has
        /// no Tag, so clicking it detaches the model.
        /// </summary>
        private void AddAttachMenu(ToolStripItemCollection items)
        {
            var itemAttachTo3DModel = (ToolStripMenuItem)items.Add("Attach 3D Model");
            var models3dDir = DataModel.get3DModelsDir();

            // retrive list of files available for model selection
            List<string> files3d = new List<string>();
            AddModelManagerModels(ref files3d);
            // Entries starting with "----" are turned into separators by the loop below instead of
            // menu items.
            if (files3d.Count > 0) files3d.Add("-----");
            Collect3dFiles(models3dDir, files3d);
            int thumbSize = CalculateThumbSize(files3d);

            // create menu items for 3d model selection. We do assume that the files we get here are correct
            var itemAllTypes = (ToolStripMenuItem)itemAttachTo3DModel.DropDownItems.Add("<NONE>");
            itemAllTypes.Click += Item_Click;
            itemAttachTo3DModel.DropDownItems.Add(new ToolStripSeparator());
            for (int x = 0; x < files3d.Count; x++)
            {
                if (files3d[x].StartsWith("----"))
                {
                    itemAttachTo3DModel.DropDownItems.Add(new ToolStripSeparator());
                    continue;
                }
                string fileName = Path.GetFileName(files3d[x]);
                itemAllTypes = (ToolStripMenuItem)itemAttachTo3DModel.DropDownItems.Add(fileName);
                // try to load thumbnail
                try
                {
                    // A thumbnail is a .png with the same base name next to the model file. Any
                    // failure while loading or resizing it is swallowed, so the item just appears
                    // without an icon.
                    string imageFile = EUtil.removeExtension(files3d[x]) + ".png";
                    if (File.Exists(imageFile))
                    {
                        itemAllTypes.ImageScaling = ToolStripItemImageScaling.None;
                        using (var image = (Bitmap)System.Drawing.Image.FromFile(imageFile))
                        {
                            itemAllTypes.Image = EUtil.resizeImage(image, thumbSize, thumbSize);
                        }
                    }
                }
                catch (Exception)
                {
                    //failed to load thumbnail, continue.
                }

                // The Tag holds either a full file path or a model-manager name; TryAttach3DObject
                // reads it to decide what to attach.
                itemAllTypes.Tag = files3d[x];
                itemAllTypes.Click += Item_Click;

            }
        }

        private void Item_Click(object sender, EventArgs e)
        {
            TryAttach3DObject(sender);
        }

        // Attaches the object whose path is stored in the menu item's tag. If the tag is null, the object is detached.
        private void TryAttach3DObject(object sender)
        {
            var tsItem = (ToolStripDropDownItem)sender;
            if (tsItem.Tag == null)
            {
                // detach.
                Attach3DModel(null);
                return;
            }

            // Try to attach the object. Start by trying to load the object:
            string path = (string)tsItem.Tag;
            // Entries from the model manager are stored by name and attached directly.
            E3DModelManager manager = GetDataModel().get3DModelManager(false);
            // Model-manager names are matched first, so an entry equal to a child's name attaches
            // that existing object without touching the file system.
            if (manager != null)
            {
                for (int i = 0; i < manager.m_Children.Count; ++i)
                {
                    var child = (NM3DObject)manager.m_Children[i];
                    if (child.EModel.Name == path)
                    {
                        Assign3DObject(child);
                        return;
                    }
                }
            }
            // Anything not matched above is treated as a file path and must be readable by
            // NM3DObject.
            if (!NM3DObject.CanReadFile(path))
            {
                EMessageBox.ShowError("Can't read file " + path,"Can't Attach Object");
                return;
            }

            NM3DObject object3D = NM3DObject.Load3DModelInfo(path, null, NM3DObject.ImportOptions.Target);
            Assign3DObject(object3D);
        }


        /// <summary>
        /// The thumbnail size is 70% of the working-area height divided by the entry count, limited
        /// to 16 to 64 pixels. For example, a height of 1040 with 20 entries gives 52, then 36. An
        /// empty list divides by zero, and the catch keeps the default of 40.
        /// </summary>
        private int CalculateThumbSize(List<string> models)
        {
            int thumbSize = 40;
            try
            {
                var area = Screen.FromPoint(Cursor.Position).WorkingArea;
                thumbSize = (area.Height / models.Count) * 70 / 100;
                thumbSize = Geometry.limit(thumbSize, 16, 64);
            }
            catch (Exception)
            {
            }

            return thumbSize;
        }

        /// <summary>
        /// Adds the names of the manager's children, skipping names already in the list; nothing is
        /// added when no manager exists.
        /// </summary>
        private void AddModelManagerModels(ref List<string> models)
        {
            E3DModelManager manager = GetDataModel().get3DModelManager(false);
            if (manager == null)
                return;
            for (int i = 0; i < manager.m_Children.Count; ++i)
            {
                var child = (NM3DObject)manager.m_Children[i];
                if (!models.Contains(child.EModel.Name))
                {
                    models.Add(child.EModel.Name);
                }
            }
        }

        /// <summary>
        /// Recursively gathers .3ds, .fbx and .obj files. Each folder's own files and everything
        /// from its subfolders are sorted together before being appended to v. An exception inside
        /// a folder, for example from an unreadable directory, drops everything gathered for that
        /// folder.
        /// </summary>
        private void Collect3dFiles(string path, List<string> v)	// Path of start folder
        {
            try
            {
                List<string> inThisFolder = new List<string>();
                var all3dfiles = Directory.GetFiles(path, "*.3ds").Concat(Directory.GetFiles(path, "*.fbx").Concat(Directory.GetFiles(path, "*.obj"))).ToArray();
                for (int f = 0; f < all3dfiles.Length; f++)
                {
                    if (!FileExistsInList(all3dfiles[f], inThisFolder))
                    {
                        inThisFolder.Add(all3dfiles[f]);
                    }
                }
                string[] dirs = Directory.GetDirectories(path);
                foreach (string d in dirs)
                {
                    Collect3dFiles(d, inThisFolder);
                }
                inThisFolder.Sort();
                v.AddRange(inThisFolder);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches by file name with a leading backslash, so "a\b\x.obj" counts as present if any
        /// entry ends in "\x.obj"; the comparison is case-sensitive.
        /// </summary>
        private bool FileExistsInList(string fn, List<string> files)
        {
            string test = "\\" + Path.GetFileName(fn);
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].EndsWith(test))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Non-null while interactive editing is active; DrawGL then applies its temporary
        /// transforms, and Draw3DModel skips the selection coordinate system.
        /// </summary>
        Manipulator manipulator;
        /// <summary>
        /// Acts as a toggle: a second call disables and clears the manipulator. It does nothing
        /// without master capabilities, and it enables translation tools on X, Y and Z.
        /// </summary>
        public void OnEdit()
        {
            if (!SyncRoot.HasMasterCapabilities())
                return;
            if (manipulator != null)
            {
                manipulator.Disable();
                manipulator = null;
                return;
            }
            manipulator = new Manipulator(this, false);
            manipulator.EnableTools(Manipulator.TransformType.X);
            manipulator.EnableTools(Manipulator.TransformType.Y);
            manipulator.EnableTools(Manipulator.TransformType.Z);
            manipulator.Enable();
        }

        /// <summary>
        /// Maps the manipulator's Z axis to heading, X to pitch and Y to roll, subtracting the
        /// angle. A change event fires even when the axis matches none of these.
        /// </summary>
        public void ApplyRotation(double angle, Manipulator.Axis axis)
        {
            if (axis == Manipulator.Axis.Z)
                Gyro_deg -= angle;
            else if (axis == Manipulator.Axis.X)
                Pitch_deg -= angle;
            else if (axis == Manipulator.Axis.Y)
                Roll_deg -= angle;
            int code = 0;
            OnPropertyChanged(ref code);
        }

        /// <summary>
        /// Converts the manipulator's centimetres to metres, so 250 cm along x adds 2.5 m to
        /// easting.
        /// </summary>
        public void ApplyTransformation(EVector3D translation_cm)
        {
            Easting_m += translation_cm.x * 0.01;
            Northing_m += translation_cm.y * 0.01;
            Depth_m += translation_cm.z * 0.01;
            int code = 0;
            OnPropertyChanged(ref code);
        }

        public EVector3D GetManipulatorPosition()
        {
            return GetCenterPositionENZ_cm();
        }

        /// <summary>
        /// Returns an empty box when there is no model or no model handler. Otherwise it builds a
        /// frame rotated by heading about Z, then pitch about X, then roll about Y, and moves it to
        /// the position in centimetres. It then maps the model box's eight corners (24 doubles)
        /// into that frame and boxes the results, giving an axis-aligned box around the rotated
        /// model.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox  ebox = new EBoundingBox();
            if (Model3D == null || Model3D.modelHandler == null) return new EBoundingBox();
            ECoordSystem3D cc = new ECoordSystem3D();
            cc.Rotate(Gyro_deg, cc.Z);
            cc.Rotate(Pitch_deg,cc.X);
            cc.Rotate(Roll_deg, cc.Y);
            double E = Easting_m * 100;
            double N = Northing_m * 100;
            double Z = Depth_m * 100;
            cc.Move(E, N, Z);

            double[] p_model = new double[8 * 3];
            double[] p_real = new double[8 * 3];
            Model3D.modelHandler.worldBox_cm.GetCorners(p_model);
            cc.TransformC2P(p_model, p_real);
            ebox.Add(p_real);
            return ebox;
        }

        /// <summary>
        /// The manipulator's temporary transform is pushed and popped around the draw, so it
        /// affects only this object.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            eGl.PushMatrix();
            if (manipulator != null)
            {
                manipulator.ApplyTempTransformations();
            }
            Draw3DModel(Glp);
            eGl.PopMatrix();
        }

        private void Draw3DModel(GLParameters glp)
        {
            if (glp.Camera.CalculateClipCode(GetBoundingBox()) == ECamera.ClipCode.Outside)
                return;

            if (Model3D == null)
                // no model attached, simply skip drawing.
                return;

            if (!Model3D.IsValid())
                return;
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit);
            eGl.PushMatrix();
            // Translates relative to the camera target, in centimetres: position times 100 minus
            // the target.
            var trans = glp.Camera.TargetENZ_cm;
            eGl.glTranslate(position_m.val * 100 - trans);
            eGl.glRotateToMotionSensor(Roll_deg, Pitch_deg, Gyro_deg);
            ApplyHoverColorScale();
            // The selection object is set only while the model draws, so mouse picks on its
            // geometry resolve to this element.
            eGl.SetMouseSelectionObject(this);
            Model3D.DrawGL(glp);
            eGl.SetMouseSelectionObject(null);
            if (IsSelected() && manipulator == null)
                glp.DrawCoordinateSystem(true);
            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// The colour scale is 1 normally, 2 when selected or hovered, and 4 when both; the colour
        /// is set only when the scale differs from 1.
        /// </summary>
        private void ApplyHoverColorScale()
        {
            var scale = 1.0;
            if (IsSelected())
                scale *= 2.0;
            if (MouseTouchInfo.isMouseTouched(this))
                scale *= 2.0;
            if (scale != 1.0)
                eGl.glColor(scale, scale, scale);
        }
    }
}
