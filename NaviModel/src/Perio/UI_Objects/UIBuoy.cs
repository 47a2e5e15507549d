using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CaltaTec;
using System.Drawing;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;

namespace NaviModel.Perio.UI_Objects
{
    // UIBuoy is a child of a specialized UIBuoyManager
    internal class UIBuoy : ENMSelectable
    {
        /// <summary>
        /// Shared by every UIBuoy and keyed by buoy type, so each symbol image is loaded only once
        /// per process. Entries are never removed, and the dictionary is not locked, so it must
        /// only be touched from the drawing thread.
        /// </summary>
        private static readonly Dictionary<int, GLTexture> buoyTextureCache = new Dictionary<int, GLTexture>();

        // buoy,  is used by the specialized UIBuoyManager class
        public readonly Buoy_Information.IBuoy Buoy;

        // manager and groupId are used to handle commands from the UI, in calls to the manager.
        // manager is managing the data for the Perio module and the groupId is the Id of the group that the buoy belongs to
        private readonly PerioManager manager;
        private readonly Guid groupId;

        /// <summary>
        /// Stored in centimetres. It is the point the buoy is drawn at and the camera target used
        /// by "Move to".
        /// </summary>
        private EVector3D drawingPosition = new EVector3D();

        /// <summary>
        /// Stored in metres in the group's projected grid and shown read-only in the dynamic grid
        /// under the field names "northing" and "easting". Renaming these fields breaks that
        /// binding.
        /// </summary>
        private double northing;
        private double easting;
        private GLTexture currentTexture;

        // Used to marshal CustomRefresh onto the main thread when it is called
        // from the thread task 'process packets'.
        private delegate void UIMutationMethod();


        /// <summary>
        /// Registers for refresh before the first position is resolved. Any refresh the buoy raises
        /// from another thread is marshalled onto the main thread by CustomRefresh.
        /// </summary>
        public UIBuoy(PerioManager manager, Buoy_Information.IBuoy buoy, Guid groupId)
        {
            this.manager = manager;
            this.groupId = groupId;

            buoy.RegisterRefreshAction(CustomRefresh);

            Buoy = buoy;

            // Resolve the position of the buoy from its longitude and latitude.
            SetEN(buoy.GetLongitude(), buoy.GetLatitude());

            // Set name of the buoy, as it is used by ENMSelectable
            EModel.Name = buoy.GetName();
        }

        /// <summary>
        /// The buoy may call this from the packet-processing thread. Invoke blocks that thread
        /// until the main thread has re-run this method, so the name, position and tree refresh are
        /// only changed on the UI thread.
        /// </summary>
        private void CustomRefresh()
        {
            if (GlobalSingleton.InvokeRequired)
            {
                GlobalSingleton.MF.Invoke(new UIMutationMethod(CustomRefresh));
                return;
            }

            // The always-on "(A)" suffix is not re-added here, so a refresh shows the plain name
            // even while the buoy is always on.
            EModel.Name = Buoy.GetName();

            // Resolve the position of the buoy from its longitude and latitude.
            SetEN(Buoy.GetLongitude(), Buoy.GetLatitude());

            // Refresh so that UIBuoy-content refreshes
            this.Refresh();
        }

        /// <summary>
        /// Longitude and latitude are in degrees. If both transformations return null, the buoy
        /// falls back to easting 0 and northing 0, which is the area origin, and no error is
        /// raised.
        /// </summary>
        private void SetEN(double longitude, double latitude)
        {
            var geodesy = GlobalSingleton.DataModel.GetGeodesy();

            // Transformation from longitude/latitude to E(Easting)/N(Northing)/Z(Depth-difference) in the given CRS (what we want)
            EVector3D localEN = geodesy.WGS84LonLat2EN_m(new EVector3D(longitude, latitude, 0.0));

            // If the transformation gave no result, do the transformation using another method.
            if (localEN == null)
            {
                // This second transformation is tried only when the first one returns null.
                localEN = geodesy.WGS84LonLat_deg2EN_mOld(new EVector3D(longitude, latitude, 0.0)); // The other transformation method

                // If that gave no result either, default to origo.
                if (localEN == null)
                {
                    northing = new EVector3D(0.0, 0.0, 0.0).Y;
                    easting = new EVector3D(0.0, 0.0, 0.0).X;
                }
                else
                {
                    northing = localEN.Y;
                    easting = localEN.X;
                }
            }
            else
            {
                northing = localEN.Y;
                easting = localEN.X;
            }

            // The drawing position of the buoy relative to the origo of the area.
            // multiplying with 100, as Eva3D-platform uses Centimeters, and not Meters
            drawingPosition = new EVector3D(easting, northing, 0) * 100.0;
        }

        /// <summary>
        /// The camera target is in centimetres, the same unit as drawingPosition.
        /// </summary>
        private void OnMoveTo()
        {
            GlobalSingleton.setCameraTarget(drawingPosition);
        }

        /// <summary>
        /// This only asks the manager to delete the buoy. The tree node is removed later, when the
        /// manager calls back into UIBuoyManager.DeleteBuoy.
        /// </summary>
        private void OnDelete()
        {
            PerioLogger.Log("UIBuoy-OnDelete", $"Starting to delete buoy: {Buoy.Settings.BuoyName} on group: {groupId}");
            manager.DeleteBuoy(Buoy.Id, groupId);
            PerioLogger.Log("UIBuoy-OnDelete", $"Finished deleting buoy: {Buoy.Settings.BuoyName} on group: {groupId}");
        }

        /// <summary>
        /// The parent's RemoveChild override routes back into OnRemoved with Gui_Delete, which ends
        /// in OnDelete. If the buoy has no parent, nothing happens.
        /// </summary>
        private void OnDeleteFromRightClick()
        {
            m_Parent?.RemoveChild(this, RemoveEvents.Gui_Delete);
        }

        private void OnActivate()
        {
            if (!Buoy.IsActive(groupId))
            {
                // Activation applies only to this group, because the active state is checked and
                // set per groupId.
                Activate();
            }
            else
            {
                GlobalSingleton.LogError("Buoy is already active");
            }
        }

        // This is called from its parent when Activate All Buoys is called.
        public void Activate()
        {
            manager.ActivateBuoy(Buoy.Id, groupId);
            Refresh();
        }

        private void OnDeactivate()
        {
            if (Buoy.IsActive(groupId))
            {
                // A user deactivation always forces the change and also clears always-on, so the
                // buoy cannot stay always on while inactive.
                Deactivate(true);
                UpdateAlwaysOnState(false);
            }
            else
            {
                GlobalSingleton.LogError("Buoy is already deactivated");
            }
        }

        // This is called from its parent when Deactivate All Buoys is called.
        public void Deactivate(bool forceDeactivate)
        {
            // When forceDeactivate is false, as in "Deactivate All", always-on buoys stay active.
            if (!Buoy.IsAlwaysOn() || forceDeactivate)
            {
                manager.DeactivateBuoy(Buoy.Id, groupId);
                Refresh();
            }
        }

        private void OnEdit()
        {
            // When FormAddBuoy opens, ShowDialog will freeze so that you cannot interract with the main form
            var formAddBuoy = new AddBuoyForm(Buoy.Settings, manager.GetGroupWithId(groupId).Settings.Mode);
            // This ShowDialog returns the settings object, or null when the dialog is cancelled.
            var buoySettings = formAddBuoy.ShowDialog();

            if (buoySettings == null) // If no new settings where given from FormAddBuoy: don't do anything.
                return;

            manager.EditBuoy(Buoy.Id, groupId, buoySettings);
        }

        private void OnToggleAlwaysOn()
        {
            // Turn off always on if already on
            if (Buoy.IsAlwaysOn())
            {
                // Turning always-on off is allowed whether or not the buoy is active.
                UpdateAlwaysOnState(false);
            }
            // Always on cannot be turned on while the buoy isn't active
            else if (!Buoy.IsActive(groupId))
            {
                EMessageBox.Show("Buoy needs to be active in order to turn 'Always On' on.", "Buoy not active");
                return;
            }
            // Turns on always on
            else
            {
                UpdateAlwaysOnState(true);
            }
            Refresh();
        }

        private void UpdateAlwaysOnState(bool alwaysOn)
        {
            // The tree name is built from the stored state after setting it, so the "(A)" suffix
            // always matches IsAlwaysOn.
            Buoy.SetAlwaysOn(alwaysOn);
            if (Buoy.IsAlwaysOn())
            {
                EModel.Name = Buoy.GetName() + " (A)";
            }
            else
            {
                EModel.Name = Buoy.GetName();
            }
        }

        /// <summary>
        /// Draws a texture with a logical size of 40 of type "type" and at position "position", or a sphere scaled with "sphereScale" if no texture exists
        /// </summary>
        /// <param name="glp">The GL parameter of the drawing glp.DrawSphereManip(position, sphereScale);will draw a red sphere.</param>
        /// <param name="type">Type given by the Buoy information. Currently implemented reference Buoy_Information in the buoy broadcast message sent from the buoy application.
        /// Each type has their own value and these are explained in the NavigationCartSymbols.pdf.</param>
        /// <param name="position">The position of the flat sprite.</param>
        /// <param name="sphereScale">The radius of the sphere if the given file doesn't exists.</param>
        private void DrawTexture(GLParameters glp, int type, EVector3D position, double sphereScale)
        {
            // Caches the texture if it hasn't been cached before
            AddTexture(type);
            // Assigns the currentTexture with the texture from the cache.
            currentTexture = buoyTextureCache[type];

            // If texture doesn't exists, then draw a red sphere
            if (currentTexture.FileName.Contains("SPHERE"))
            {
                // A sphere is drawn whenever the cached texture path contains "SPHERE". This
                // covers both types with no symbol and symbols whose image file is missing.
                glp.DrawSphereManip(position, sphereScale);
            }
            // Else draw a picture
            else
            {
                // The outer Push/Pop pair undoes the translate to the buoy and the two
                // camera-facing rotations.
                eGl.PushMatrix();
                // Move to position
                eGl.glTranslate(position - glp.Camera.TargetENZ_cm);

                // Required in order to to read a texture
                eGl.EnableTexture2D();

                // Bind the texture so we can read it
                eGl.BindTexture2D(currentTexture.m_nTextureName.ID);

                // Optimal rotation is done with XYZ rotation.
                // Another solution is to find the angle and multiply the object with the Inverted Tangens.
                // However, it yielded differing results from XYZ rotation and was not meeting the criterias in comparison to Adobe Illustrator.

                // This is dependent on the camera rotation.
                // Z axis rotation
                // The object itself needs to be rotated 90 degrees (positive) in Z axis, to show when the camera is standing still.
                // Then when rotating the camera initialy -90 degrees (thus, Minus the Z rotation from camera, thus positive) in Z axis, to get the correct facing
                eGl.Rotate(-glp.Camera.ZAngle_deg, 0, 0, 1);

                // X axis rotation
                // the object itself needs to be rotated 90 degrees (positive) in X axis, to show when the camera is standing still.
                // Then when rotating the camera initialy -90 degrees (thus, Minus the X rotation from camera, thus positive) in X axis, to get the correct facing
                eGl.Rotate(90 - glp.Camera.XAngle_deg, 1, 0, 0);

                // Transform the texture to 40 logic values, rather than 40 raw values
                double length = glp.Camera.LogicSizeFast_cm(40, position);

                // Center the texture above the logical position and start drawing it. Needs to be drawn inside of a PushMatrix and PopMatrix as Center has misaligned the x or z position.
                // Else everything drawn afterwards will continue in a new Matrix.
                // PushMatrix and PopMatrix was selected as the desired method in order to maintain the drawing matrix space, since the centering is a temporary change.
                eGl.PushMatrix();

                // This shifts the quad by half its side along x and z so that it is centred on the
                // buoy. For example, with length 40 it shifts by -20 and 20.
                eGl.glTranslate(-(length * 0.5), 0, length * 0.5);

                eGl.BeginQuads();

                // Bottom left count clockwise around the texture

                // Bottom left
                eGl.TexCoord(0F, 0F); eGl.glVertex(0.0F, 0.0F, 0.0F);

                // Right bottom
                eGl.TexCoord(1F, 0F);
                // The quad lies in the local XZ plane. After the X rotation, that plane faces the
                // camera.
                eGl.glVertex(length, 0.0F, 0);

                // Top right
                eGl.TexCoord(1F, 1F);
                eGl.glVertex(length, 0.0F, -length);

                // Left top
                eGl.TexCoord(0F, 1F);
                eGl.glVertex(0.0F, 0.0F, -length);
                eGl.End();

                eGl.PopMatrix();
                // This translate runs after both pops, so it changes the caller's current matrix.
                eGl.PopMatrix();

                // The result should be a picture that will flip between left and right and forward backwards when rotating or moving around the camera.
                eGl.glTranslate(0, 0, -(length * 0.5));
            }
        }

        /// <summary>
        /// Caches the given texture type if it doesn't already exists.
        /// </summary>
        /// <param name="type">Type given by the Buoy information. Currently implemented reference Buoy_Information in the buoy broadcast message sent from the buoy application.
        /// Each type has their own value and these are explained in the NavigationCartSymbols.pdf.</param>
        private void AddTexture(int type)
        {
            // Currently no cache of the texture exists, so cache it
            if (!buoyTextureCache.ContainsKey(type))
            {
                // Load is called with a path that may end in "SPHERE". The cached entry then acts
                // only as a marker for DrawTexture.
                GLTexture texture = new GLTexture();
                // Gets and stores the texture
                texture.Load(GetTextureFromType(type));
                // Add throws on a duplicate key, so the ContainsKey check above must be kept.
                buoyTextureCache.Add(type, texture);
            }
        }

        /// <summary>
        /// Returns the file path for retrieving the texture for the given buoy type
        /// </summary>
        /// <param name="type">Type given by the Buoy information. Currently implemented reference Buoy_Information in the buoy broadcast message sent from the buoy application.
        /// Each type has their own value and these are explained in the NavigationCartSymbols.pdf.</param>
        /// <returns></returns>
        private string GetTextureFromType(int type)
        {
            // Gets the "NavigationCartSymbols\" folder path in the program data folder
            var symbolFolder = System.IO.Path.Combine(EUtil.GetProgramDataFolder(), "NavigationCartSymbols\\");

            // Get the texture name
            var textureName = GetTextureNameFromType(type);

            // Concat texture with path
            var file = symbolFolder + textureName;

            // If name is SPHERE, as there is no image. Then return the symbol folder and the name, so we can check whether its a sphere later
            if (textureName == "SPHERE")
            {
                // This path is returned without checking that the file exists. DrawTexture tests
                // it by name only.
                return file;
            }
            // If null. Then file doesn't exists, return symbol folder and SPHERE which would draw the sphere instead.
            else if (EFile.Exists(file) == null)
            {
                // EFile.Exists returning null is treated as a missing file, and the sphere marker
                // path is returned instead.
                return symbolFolder + "SPHERE";
            }
            // Return the real file path
            return file;
        }

        /// <summary>
        /// Get names of the PNG symbols provided by IALA
        /// </summary>
        /// <param name="type">Type given by the Buoy information. Currently implemented reference Buoy_Information in the buoy broadcast message sent from the buoy application.
        /// Each type has their own value and these are explained in the NavigationCartSymbols.pdf.</param>
        /// <returns>The texture name (PNG image from IALA)</returns>
        private string GetTextureNameFromType(int type)
        {
            // Buoy type numbers map to symbol file names. A type with no case falls to the sphere.
            switch (type)
            {
                // Cardinal north
                case 9:
                    return "Beacon, Cardinal N.png";
                // Cardinal east
                case 10:
                    return "Beacon, Cardinal E.png";
                // Cardinal south
                case 11:
                    return "Beacon, Cardinal S.png";
                // Cardinal west
                case 12:
                    return "Beacon, Cardinal W.png";
                // Port hand
                case 13:
                    return "Beacon, Port hand.png";
                // Starboard hand
                case 14:
                    return "Beacon, Starboard hand.png";
                // Isolated danger
                case 17:
                    return "Beacon, Isolated danger.png";
                // Cardinal mark north
                case 20:
                    return "Cardinal Mark N.png";
                // Cardinal mark east
                case 21:
                    return "Cardinal Mark E.png";
                // Cardinal mark south
                case 22:
                    return "Cardinal Mark S.png";
                // Cardinal mark west
                case 23:
                    return "Cardinal Mark W.png";
                // Isolated danger
                case 28:
                    return "Isolated danger.png";
                // Every other type doesn't have symbols.
                default:
                    return "SPHERE";
            }
        }

        #region ENSelectable Methods
        /// <summary>
        /// Only Gui_Delete starts a data delete. System removals, such as the one from
        /// UIBuoyManager.DeleteBuoy, only take the node out of the tree.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            if (mode == RemoveEvents.Gui_Delete)
                OnDelete();
        }

        /// <summary>
        /// An inactive buoy is always shown dim gray, whatever its consistency state.
        /// </summary>
        public override Color GetTextColor()
        {
            if (Buoy.IsActive(groupId))
            {
                switch (Buoy.GetConsistencyState())
                {
                    case Buoy_Information.BuoyConsistencyState.Consistent:
                        return Color.Lime;
                    case Buoy_Information.BuoyConsistencyState.Inconsistent:
                        return Color.Red;
                    case Buoy_Information.BuoyConsistencyState.NotChecked:
                    default:
                        return base.GetTextColor();
                }
            }
            else
                return Color.DimGray;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            Select(this);

            items.Add("Move to");
            items.Add(new ToolStripSeparator());
            items.Add("Delete");
            items.Add(new ToolStripSeparator());
            items.Add("Activate");
            items.Add("Deactivate");
            items.Add(new ToolStripSeparator());
            items.Add("Edit");
            ((ToolStripMenuItem)items.Add("Always on")).Checked = Buoy.IsAlwaysOn();
        }

        /// <summary>
        /// The index counts only the items that are not separators, in the same order as
        /// GetContextMenuItems. Keep both lists aligned when adding items. The return value is the
        /// index left over for base handlers.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            if (nIndex-- == 0) OnMoveTo();
            // Unlike the X-button path, this deletes through the manager directly and does not
            // remove the node first.
            if (nIndex-- == 0) OnDelete();
            if (nIndex-- == 0) OnActivate();
            if (nIndex-- == 0) OnDeactivate();
            if (nIndex-- == 0) OnEdit();
            if (nIndex-- == 0) OnToggleAlwaysOn();
            return nIndex;
        }

        /// <summary>
        /// This sets the grid's client object to this buoy so the string field names bind here. It
        /// must be restored before returning, after the buoy adds its own entries.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Handle different clients
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addCategory("Position Information");
            dynamicEntry northingTxt = dgc.addDouble("Northing", "northing", "", 1.0, "Northing of the buoy.");
            northingTxt.setReadOnly(true);

            dynamicEntry eastingTxt = dgc.addDouble("Easting", "easting", "", 1.0, "Easting of the buoy.");
            eastingTxt.setReadOnly(true);

            Buoy.GetDynamicGrid(dgc);

            DynamicClientObject.RestoreClientObject(dgc);
        }
        #endregion ENSelectable Methods

        #region ENuglSelectable Methods

        // Used by its parent class, which is a buoy manager that keeps track of all the positions.

        public void Draw(GLParameters Glp, bool drawLabel, int xAlignment, int yAlignment)
        {
            // Inactive buoys are skipped entirely: no sphere and no label.
            if (Buoy.IsActive(groupId))
            {
                // This saves the colour and texture state so that the consistency colour does not
                // leak into later drawing.
                eGl.PushAttributes(new eGl.AttributeMask[]
                {
                    eGl.AttributeMask.CurrentBit,
                    eGl.AttributeMask.TextureBit
                });

                switch (Buoy.GetConsistencyState())
                {
                    case Buoy_Information.BuoyConsistencyState.Consistent:
                        eGl.glColor(0x00FF00);
                        break;
                    case Buoy_Information.BuoyConsistencyState.Inconsistent:
                        eGl.glColor(0xFF0000);
                        break;
                    case Buoy_Information.BuoyConsistencyState.NotChecked:
                    default:
                        eGl.glColor(0xFFFFFF);
                        break;
                }

                eGl.PushMatrix();

                // Draws a sphere at the position of the buoy
                Glp.DrawSphereManip(drawingPosition, 1);

                // Translate the text on the buoy
                eGl.glTranslate(drawingPosition - Glp.Camera.TargetENZ_cm);

                // Draw the manual or automatic label on the buoy
                if (drawLabel)
                {
                    // Drawn after translating to the buoy, relative to the camera target. The
                    // alignments come from the manager.
                    Glp.DrawStringPost(GetTextInformation(), xAlignment, yAlignment);
                }

                eGl.PopMatrix();

                eGl.PopAttributes();
            }
        }

        /// <summary>
        /// Gets MMSI if the name is not availible. else it gets the Name
        /// </summary>
        /// <returns>Returns the MMSI if the buoy has no name, otherwise it returns the NAME of the buoy</returns>
        private string GetTextInformation()
        {
            // Buoys with an empty name are labelled by MMSI instead.
            return Buoy.GetName() == "" ? Buoy.GetMMSI() : Buoy.GetName();
        }

        #endregion ENuglSelectable Methods

    }
}
