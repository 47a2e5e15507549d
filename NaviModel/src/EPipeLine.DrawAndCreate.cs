/*
 * Renders a pipeline as a tube or point polyline, and handles its hover overlay and mouse picking.
 * It answers per-node queries on diameter, top of pipe, burial cover and status. It also builds
 * new pipes, either on a regular KP grid or from a set of scan planes. Each node is stored at the
 * same index across m_vKPList, m_vPoints_cm, m_vPointList_Types, m_vDirtyPointList and
 * m_PipeInformation, and most getters index these directly. Both creation paths reallocate those
 * lists, align the nodes, rebuild m_polyline and collect pipe information. They then post a
 * history event holding clones of the pipe from before and after the change.
 */
using CefSharp;
using Alvetro;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Utils;
using Google.Protobuf.WellKnownTypes;
using Alvetro.MGeodesy;
using Models3D;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Google.Protobuf.Collections;
using Alvetro.Common.ESerializer;
using EVector3D = Alvetro.Common.MGeometry.EVector3D;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using Colors = System.Windows.Media.Colors;
using Color = System.Drawing.Color;
using Key = System.Windows.Input.Key;
using Path = System.IO.Path;
using static NaviModel.EPipeLine.PipeInformation;
using static NaviModel.EPipeLine;
using Alvetro.Common.DTM;


namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        #region constructors

        /// <summary>
        /// Draws the hover label and a highlight sphere at the node the polyline last reported as
        /// touched. It does nothing when pipe overlays are turned off or no node is touched.
        /// </summary>
        public override void drawTouchOverlays(CaltaTec.GLParameters glp)
        {
            if (!glp.StaticPar.DrawPipeOverlay)
                return;

            EVector3D pt = m_polyline.GetTouchedPoint();
            if (pt != null)
            {
                // The sphere is placed by translating to the node's offset from the camera target
                // rather than to its absolute coordinates.
                EVector3D targetENZ_cm = glp.Camera.TargetENZ_cm;
                var pipeIndex = m_polyline.m_nTouchedIndex;
                HoverTextFormatter hf = new HoverTextFormatter();
                getPipeInformationAsStringAt(pipeIndex, hf);
                glp.DrawString(pt, hf.tostring(), 0, 2, true);
                // Every push below has a matching pop at the end of the block, so the current
                // colour, enable flags and matrix are restored for whatever is drawn next.
                CaltaTec.eGl.PushAttributes(new CaltaTec.eGl.AttributeMask[] { CaltaTec.eGl.AttributeMask.CurrentBit | CaltaTec.eGl.AttributeMask.EnableBit });
                CaltaTec.eGl.PushMatrix();
                CaltaTec.eGl.glTranslate(pt.x - targetENZ_cm.x, pt.y - targetENZ_cm.y, pt.z - targetENZ_cm.z);
                glp.CameraLightBeg();
                double diam = getPipeDiameterAt_cm(m_polyline.m_nTouchedIndex);
                CaltaTec.eGl.glColor(getColorAtIndex(pipeIndex));
                // The sphere is 1.3 times the local node diameter; for a 30 cm node that is 39.
                glp.DrawSphere(diam * 1.3);
                glp.CameraLightEnd();
                CaltaTec.eGl.PopMatrix();
                CaltaTec.eGl.PopAttributes();
            }
        }
        /// <summary>
        /// Draws the pipe through the shared m_polyline, first setting its colour callback,
        /// diameter and point size from this pipe. Some polyline flags are overridden only for the
        /// duration of this call.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters glp) 
        {
            base.DrawGL(glp);

            var line3d = m_polyline;

            line3d.m_nFlagLight = 2;
            line3d.m_nPipeTexture = null;

            // The texture is loaded from the install folder on first use and cached on the data
            // model, so every textured pipe shares one texture object.
            if (m_bTextureMapped)
            {
                CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.TextureBit);
                DataModel dataModel = GetDataModel();
                if (dataModel.m_PipeTexture == null)
                {
                    dataModel.m_PipeTexture = new CaltaTec.GLTexture();
                    dataModel.m_PipeTexture.Load(EUtil.GetInstallFolder() + @"\pipetexture.jpg");
                }
                line3d.m_nPipeTexture = dataModel.m_PipeTexture.m_nTextureName;
                CaltaTec.eGl.TextureEnvMode_Modulate();
            }

            // m_bDrawLine is saved here and restored after drawing, so hiding the centre line
            // while a digitized pipe line is selected does not persist on the polyline.
            bool bDrawLine = line3d.m_bDrawLine;
            var typeOfObjectSelected = GetDataModel().GetSelectedItem();
            if((typeOfObjectSelected is NaviModel.EDigitizedLine digitizedline)
                &&
                digitizedline.m_type == EDigitizedLine.Types.Pipe)
            {
                line3d.m_bDrawLine = false;
            }

            line3d.SetColor(getDrawColor());

            line3d.getColorAtIndexFunc = getColorAtIndex;

            line3d.m_dLineDiameter_cm = getPipeDiameterGeneral_cm();

            // Converts the diameter from cm to metres with an extra 10 percent; a 30 cm pipe gives
            // a point size of 0.33.
            line3d.m_dPointSize_m = getPipeDiameterGeneral_cm() * 1.1 * 0.01; // (should be equal to ole pipe nodes)

            line3d.DrawGL(glp);

            line3d.m_bDrawLine = bDrawLine;

            if (m_MarkedArea != null) 
            {
                m_MarkedArea.m_MarkedPipe.DrawGL(glp);
            }
            // This pop pairs with the push done under the same condition at the start of the
            // method.
            if (m_bTextureMapped)
            {
                CaltaTec.eGl.PopAttributes();
            }
        }

        /// <summary>
        /// Starts from a fixed grey and brightens each of the three low bytes by 0x30 when selected
        /// and by 0x10 when touched. Both together give 0xffe0e0e0, which cannot carry into a
        /// neighbouring byte because 0xa0 + 0x30 + 0x10 stays below 0xff.
        /// </summary>
        private UInt32 getDrawColor()
        {
            UInt32 drawColor = 0xffa0a0a0;

            if (IsSelected(this))
            {
                drawColor += 0x00303030;
            }

            if (MouseTouchInfo.isMouseTouched(this))
            {
                drawColor += 0x00101010;
            }

            return drawColor;
        }

        /// <summary>
        /// Chooses a node colour from the pipe's ColorMode and that node's PipeInformation. String
        /// states are matched exactly, so any other text falls through to grey. This method is
        /// handed to the polyline as getColorAtIndexFunc and is also used for the hover sphere.
        /// </summary>
        private int getColorAtIndex(int index)
        {
            if (this.ColorMode == ProjectTree.EPipesManager.ColorModes.Quality)
            {
                if (m_PipeInformation[index].m_sQuality == "OK")
                    return unchecked((int)(0xff00ff00));         //	"Lime"             = '#00FF00';  //  or X11 Green  Lime: bright green, green: darker than lime
                else if (m_PipeInformation[index].m_sQuality == "NA")
                    return unchecked((int)(0xffFF0000));         //	"Red"              = '#FF0000';
                else
                    return unchecked((int)(0xff808080));         //	"Gray"             = '#808080';
            }
            else if (this.ColorMode == ProjectTree.EPipesManager.ColorModes.Burial_Status)
            {
                if (m_PipeInformation[index].m_sBurialStatus == "Covered")
                    return unchecked((int)(0xffFFFF00));         //	"Yellow"           = '#FFFF00';
                else if (m_PipeInformation[index].m_sBurialStatus == "Exposed")
                    return unchecked((int)(0xff00FF00));         //	"Lime"             = '#00FF00';
                else if (m_PipeInformation[index].m_sBurialStatus == "Freespan")
                    return unchecked((int)(0xffFF00FF));         //	"Fuchsia"          = '#FF00FF';
                else
                    return unchecked((int)(0xff808080));         //	"Gray"             = '#808080';
            }
            else if (this.ColorMode == ProjectTree.EPipesManager.ColorModes.Pipe_Flexion)
            {
                // A flexion angle exactly equal to the project's acceptable limit still counts as
                // acceptable.
                if (m_PipeInformation[index].m_dAngle <= GlobalSingleton.DataModel.projectSettings.pipeSettings.m_dAcceptableFlexion_deg)
                    return unchecked((int)(0xff00FF00));         //	"Lime"             = '#00FF00';
                else
                    return unchecked((int)(0xffFF0000));         //	"Red"              = '#FF0000';
            }
            else
            {
                return unchecked((int)0x00ffff00);
            }
        }

        /// <summary>
        /// Picks this pipe using a touch radius of half the general diameter, and returns null when
        /// nothing is hit. It also returns null while a digitized pipe line is being dragged, so
        /// the pipe cannot take the mouse during that drag.
        /// </summary>
        public override CaltaTec.TouchedObject GetMouseTouchPoint(CaltaTec.GLParameters glp)
        {
            if (digitizedPipeCurrentlyDragging())
                return null;
            
            m_polyline.Touch(glp, getPipeDiameterGeneral_cm() / 2.0); // if Diameter is 0, only the points and not the pipeline segments will have feedback
            EVector3D p = m_polyline.GetTouchedPoint();
            if (p == null)
                return null;
            return new CaltaTec.TouchedObject(p, this, null);
        }

        /// <summary>
        /// Returns true only when the selected item is a digitized line of type Pipe and its mouse
        /// mode is dragging.
        /// </summary>
        private bool digitizedPipeCurrentlyDragging()
        {
            var line = GetDataModel().GetSelectedItem() as EDigitizedLine;
            bool returnValue = ((line != null) &&
                               (line.m_type == EDigitizedLine.Types.Pipe) &&
                               (line.m_eMouseMode == EDigitizer.mousemode.dragging));
            return returnValue;
        }

        /// <summary>
        /// Unlike the other per-index getters in this file, this one is bounds-checked and returns
        /// null instead of throwing.
        /// </summary>
        public PipeInformation GetPipeInformationAt(int i) {
            PipeInformation[] information = m_PipeInformation;
            if (information == null) return null;
            if (i < 0) return null;
            if (i >= information.Length) return null;
            return information[i];
        }

        /// <summary>
        /// Fills the hover formatter with labelled rows for node i. Any exception thrown by the
        /// formatter is swallowed, so the hover text keeps whatever rows were added before the
        /// failure.
        /// </summary>
        private void getPipeInformationAsStringAt(int i, HoverTextFormatter hf)
        {
            try
            {
                PipeInformationFormater formatter = new PipeInformationFormater(this, i);

                hf.add("Name", this.GetLabel());
                hf.addSeparator();
                hf.add("$KP", formatter.kp());
                hf.add("DCC", formatter.dcc());
                hf.add("Easting", formatter.easting());
                hf.add("Northing", formatter.northing());
                hf.add("Depth", formatter.depth());
                hf.addSeparator();
                hf.add("Date", formatter.date());
                hf.add("Time", formatter.clock());
                hf.addSeparator();
                hf.add("Source", formatter.basedon());
                hf.add("Status", formatter.quality());
                formatter.addStatus(hf);
                hf.add("Flexion Inline", formatter.flexion());
                hf.add("Flexion Horizontal", formatter.flexH());
                hf.add("Flexion Vertical", formatter.flexV());
                hf.add("Diameter", formatter.diameter());
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Getting data

        #region as string (also see getDynamicGrid)
        /// <summary>
        /// Counts pipe nodes from the point list; the parallel lists are expected to have the same
        /// length.
        /// </summary>
        public int numberOfRecords
        {
            get { return m_vPoints_cm.Count; }
        }       
        
        public double getKpAt(int i)
        {
            return m_vKPList[i];
        }

        public string getBasedOnAt(int i)
        {
            return m_vPointList_Types[i];
        }

        public string getQualityAt(int i)
        {
            return m_PipeInformation[i].m_sQuality;
        }
        #endregion // getting data as strings

        #region as numbers

        public NMRunline GetKpProvider() {
            return GetDataModel()?.GetKpProvider();
        }

        /// <summary>
        /// Finds the node whose KP is nearest and uses its diameter. Without a per-node diameter
        /// array, the pipe-wide value is used. The binary search relies on m_vKPList being in
        /// ascending order.
        /// </summary>
        internal double getPipeDiameterAtKp_cm(double kp)
        {
            if (m_polyline.m_aDiameter_m != null)
            {
                int nIndex = m_vKPList.BinarySearchForNearest(kp);
                return getPipeDiameterAt_cm(nIndex);
            }
            else
            {
                return getPipeDiameterGeneral_cm();
            }
        }

        /// <summary>
        /// Gives the cover depth over the top of the pipe at a node. It returns 0 for an index out
        /// of range, a node that is not "Covered" or whose quality is not "OK", and any negative
        /// result. Example: a pipe top at 1250 and a cover surface at 1200 give 50.
        /// </summary>
        public double GetDepthOfBurial_cm(int index, EFlagLine cover, EFlagLine li, EFlagLine ri)
        {
            if ((index < 0) || (index >= m_PipeInformation.Count()))
                return 0.0;

            if (m_PipeInformation[index].m_sBurialStatus != "Covered")
                return 0.0;

            if (m_PipeInformation[index].m_sQuality != "OK")
                return 0.0;

            double topOfPipe_cm = getTOP_cm(index);

            double toc_cm = getTocAt(index, cover, li, ri);

            double burialCoverage = topOfPipe_cm - toc_cm;

            if (burialCoverage < 0)
                burialCoverage = 0;

            return burialCoverage;
        }

        /// <summary>
        /// The cover surface z comes from the cover line if there is one, otherwise from the mean
        /// of the left and right lines, otherwise 0. Each flag line is indexed with the pipe's node
        /// index, so its point list must be aligned with the pipe nodes.
        /// </summary>
        public double getTocAt(int index, EFlagLine cover, EFlagLine li, EFlagLine ri)
        {
            if(cover != null)
                return cover.m_vPointList_cm[index].z;
            else if(li != null && ri != null)
                return (li.m_vPointList_cm[index].z + ri.m_vPointList_cm[index].z)/2.0;

            return 0;
        }

        public double getDccAt(int i)
        {
            return m_PipeInformation[i].dcc;
        }

        public string getBurialSourceAt(int i)
        {
            return m_PipeInformation[i].m_sBurialSource;
        }

        public string getBurialStatusAt(int i)
        {
            return m_PipeInformation[i].m_sBurialStatus;
        }

        /// <summary>
        /// Top of pipe is taken as the centre z minus the radius. This is the same sign convention
        /// that onProfileClickToMove uses when it adds the radius to a surface point to place the
        /// centre.
        /// </summary>
        private double getTOP_cm(int index)
        {
            double diam_cm = getPipeDiameterAt_cm(index);
            double radius_cm = diam_cm / 2d;
            double zTop_cm = m_vPoints_cm[index].z - radius_cm;
            return zTop_cm;
        }

        #endregion // get as number

        #endregion // getting data

        #region setting data
        /// <summary>
        /// Same calculation as getTOP_cm, made public; a centre z of 1000 with a 40 cm diameter
        /// gives 980.
        /// </summary>
        public double getTopAt_cm(int i) 
        {
            double dRadius_cm = getPipeDiameterAt_cm(i) * 0.5;
            return m_vPoints_cm[i].z - dRadius_cm;
        }

        public double getPipeCenterZ_cm(int i)
        {
            return m_vPoints_cm[i].z;
        }


        /// <summary>
        /// Converts the per-node diameter from metres to cm; 0.3 becomes 30. If the array is
        /// missing, or the index throws, the pipe-wide diameter is returned instead.
        /// </summary>
        public double getPipeDiameterAt_cm(int index)
        {
            try
            {
                if (m_polyline.m_aDiameter_m != null)
                {
                    return m_polyline.m_aDiameter_m[index] * 100;
                }
            }
            catch (Exception) { }

            return getPipeDiameterGeneral_cm();
        }

        public double getPipeDiameterGeneral_cm()
        {
            return m_dDiameter_cm;
        }

        /// <summary>
        /// Builds the property grid rows. The second argument of each add call names the property
        /// that is bound to the row.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Dimensions");
                 dgc.addDoubleWithXYUnit("Diameter", "Diameter", 1, "Diameter of this pipe. Default value should be changed in Tools->Pipe Settings.");

                // When the pipe was built from scan profiles there is one node per selected scan,
                // so the interval is shown read-only instead of as an editable KP step.
                if (m_ScanProfileSet != null)
                    dgc.add<string>("Interval", "Selected scans").setReadOnly();        // you cannot change the interval, it is always every scan pipe(s) selected
                else
                    dgc.addDoubleWithKPUnit("Interval", "deltaKp", "Distance between pipe nodes");

                dgc.addDoubleWithKPUnit("Start", "minKP", "The start for the this pipe.");
                dgc.addDoubleWithKPUnit("End", "maxKP", "The end for the this pipe.");

            dgc.addCategory("Visualization");
                dgc.addBool("Texture", "TextureMapped", "Apply texture mapping to pipe object, looks for pipetexture.jpg in the bin folder.");
                dgc.addBool("Points", "DrawPoints", "Toggle point drawing on/off");
                dgc.addBool("Tube", "DrawTube", "Toggle tube drawing on/off");

            dgc.addCategory("Cover calculation");
                dgc.addDoubleWithZUnit("Fuzz Factor", "m_dFuzzFactor", 0.01, "If the pipe is buried more than fuzzfactor, the node is marked COVERED. If the pipe is flying higher than fuzzfactor, the node is marked FREESPAN. Otherwise it is marked exposed.");

            dgc.addCategory("Alignment");
                dgc.addDoubleWithZUnit("Runline offset", "m_dAlignBelowDTM_m", 1, "If the pipe have no other data to align to than the Runline, how many meters should the pipe be placed below seabed");
                dgc.addBool("Use filtered ptk", "UsePipeFilter", "Select to align pipe to filtered pipetracker. If this is toggle off, the pipe aligns to the raw pipetracker data.");

            dgc.addCategory("Cross profile export Options");
                dgc.add("Interval", "SpaceBetweenPoints").setDescription("Horizontal distance between samples in the cross profile frame. Think of this parameters as a value every n meters.");
                dgc.addDoubleWithXYUnit("Width", "ProfileWidth", 1, "Total horizontal width of the cross profile. From left to right.");
                dgc.addDoubleWithXYUnit("Thickness", "RawProfileThickness", 1, "Points that is less that half the thickness away from the profile plane are projected on to the plane as to 'be on the plane'. The cross profile plane can not be infintely thin, it must project points untill certain distance. Thickness can also be thought of as the depth of the box.");
                dgc.add("Points", "NumberOfPoints").setDescription("Number of points in the cross profile.");

            // Each creation-info entry that splits on ':' into exactly two parts becomes a
            // read-only name/value row. Any other entry, including one with two or more colons,
            // becomes a category heading.
            if (this.ScanPipeCreationInfo.Any())
            {
                foreach (var info in this.ScanPipeCreationInfo)
                {
                    var splitted = info.Split(':');
                    if (splitted.Length == 2)
                        dgc.addStringReadOnly(splitted[0], splitted[1]);
                    else 
                        dgc.addCategory(info);
                }
            }





        }
        #endregion

        #region pipe tools

        /// <summary>
        /// Returns a new vector taken from the node nearest to dKp, not a point interpolated
        /// between nodes.
        /// </summary>
        public EVector3D KpToPipePoint(double dKp)
        {
            int nIndex = m_vKPList.BinarySearchForNearest(dKp);
            return new EVector3D(m_vPoints_cm[nIndex]);
        }

        /// <summary>
        /// Checks that the licence feature for pipes is available and warns the user if not. Every
        /// creation and edit entry point in this file calls it first.
        /// </summary>
        public static bool CheckForPipeDongle()
        {
            bool isValid = DataModel.CheckProgramFeature(false, DataModel.programFeatures.Pipe);

            if (!isValid)
            {
                Alvetro.Utils.EMessageBox.ShowWarning($"No Valid Pipe Dongle found.{Environment.NewLine}A dongle with Pipe Option enabled is needed to create and manipulate pipes in NaviModel",
                    "No Valid Pipe Dongle found");
            }

            return isValid;
        }
        /// <summary>
        /// Rebuilds the pipe as evenly spaced nodes from m_minKP to m_maxKP. It returns false only
        /// when the licence check fails or the user cancels; an early exit without a runline or
        /// without nodes still returns true.
        /// </summary>
        public bool NewPipe()
        {
            if (!CheckForPipeDongle())
                return false;

            GlobalSingleton.LogMessage("New pipe:");
            if (GetKpProvider() == null)
            {
                GlobalSingleton.LogMessage("   No runline");
                return true;
            }

            // Snaps the range inward onto multiples of m_deltaKp. Example: minKP 0.123, maxKP 0.5
            // and delta 0.05 give i0 = 3 and i1 = 10, so the range becomes 0.15 to 0.5 with 8
            // nodes.
            int i0 = (int)Math.Ceiling(m_minKP / m_deltaKp);
            int i1 = (int)Math.Floor(m_maxKP / m_deltaKp);
            m_minKP = i0 * m_deltaKp;
            m_maxKP = i1 * m_deltaKp;
            int iNosPoints = i1 - i0 + 1;

            // A negative count, meaning the range is inverted, or more than 100000 nodes asks for
            // confirmation. A result of 1 aborts.
            if ((iNosPoints < 0) || (iNosPoints > 100000))
            {
                string sMsg = "Range " + EUtil.FormatWithKPUnit(m_minKP, 3) + " to " + EUtil.FormatWithKPUnit(m_maxKP, 3) +
                              " resulting in " + iNosPoints.ToString() + " pipe nodes. Really sure?";
                var nResult = Alvetro.Utils.EMessageBox.Show(sMsg, "Very Large Pipe", "Cross fingers and continue|Cancel", Alvetro.Utils.MessageIcon.Warning);
                if (nResult == 1)
                    return false;
            }

            GlobalSingleton.LogMessage("   " + iNosPoints.ToString() + " points in range");
            if (iNosPoints <= 0) return true;

            int scopeHandle = ECrashLog.sScopeBeg("NewPipe()");

            // The pipe is cloned before the lists are replaced, so the history event can restore
            // the previous state.
            var oldPipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            ClonePipe(this, oldPipe);

            m_vKPList = new List<double>(iNosPoints);
            m_vPoints_cm = new trackedList<EVector3D>("Pipe");
            m_vPointList_Types = new List<string>(iNosPoints);
            m_vDirtyPointList = new List<bool>(iNosPoints);
            m_vNormals = null;
            m_PipeInformation = new PipeInformation[iNosPoints];

            // Each node starts at a zero vector with type "?" and not dirty; its real position
            // comes from AlignToObservations below.
            for (int i = 0; i < iNosPoints; i++)
            {
                double kp = (i + i0) * m_deltaKp;
                m_vKPList.Add(kp);
                m_vPoints_cm.Add(new EVector3D());
                m_vDirtyPointList.Add(false);
                m_vPointList_Types.Add("?");
                m_PipeInformation[i] = new PipeInformation();
            }

            var polyline = new CaltaTec.EPolyline3D();
            polyline.SetPoints(m_vPoints_cm, 0.01);
            polyline.m_dLineDiameter_cm = getPipeDiameterGeneral_cm();
            polyline.m_dPointSize_m = getPipeDiameterGeneral_cm() * 1.1 * 0.01; // (should be equal to ole pipe nodes)
            polyline.Update();
            m_polyline = polyline;

            AlignToObservations(m_minKP, m_maxKP, false);
            // Flag lines are regenerated after the nodes are aligned, since the cover and side
            // lines are indexed by pipe node.
            foreach (var flagLine in getSelectables<EFlagLine>())
                flagLine.NewFlagLine();
            CollectPipeInformation(true, true);
            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPoints_cm);

            // A second align-and-collect pass runs over the full range after the flag lines and
            // bounding box have been rebuilt.
            AlignAndCollectPipeInformation(m_minKP, m_maxKP, false, true, true);

            // This clone captures the finished pipe for redo, paired with oldPipe taken before the
            // rebuild.
            EPipeLine newPipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            ClonePipe(this, newPipe);
            GetDataModel().GetHistory().AddEvent(new NewPipeEvent(this) { newPipe = newPipe, oldPipe = oldPipe }, false);

            ECrashLog.sScopeEnd(scopeHandle);
            return true;
        }

        /// <summary>
        /// The KP range is added to the tree label only when both ends are valid numbers.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (m_minKP.isValid() && m_maxKP.isValid())
            {
                tni.sequenceMessage = EUtil.FormatWithKPUnit(m_minKP) + " to " + EUtil.FormatWithKPUnit(m_maxKP);
            }
        }

        /// <summary>
        /// Builds one node per scan plane, in the order the planes are given, with the KP range set
        /// from the first and last plane. Returns false on a failed licence check, a missing
        /// runline, no planes, or a declined warning.
        /// </summary>
        internal bool NewScanProfilePipe(NMRunline kpp, ProfileSet profileSet, List<Alvetro.Common.MGeometry.EPlane> scanPlanes)
        {
            if (!CheckForPipeDongle())
                return false;

            if (kpp == null)
            {
                GlobalSingleton.LogMessage("   No runline");
                return false;
            }

            var iNosPoints = scanPlanes.Count();

            if (iNosPoints <= 0)
            {
                GlobalSingleton.LogMessage("   No points");
                return false;
            }

            // Plane positions are multiplied by 0.01 before the KP lookup, converting cm to the
            // metres the runline expects.
            m_minKP = kpp.PositionToKp(scanPlanes.First().m_P * 0.01);
            m_maxKP = kpp.PositionToKp(scanPlanes.Last().m_P * 0.01);

            // The KP span per node is scaled by 1000 to give metres. Example: a span of 0.2 over
            // 500 planes gives 0.4 m, which is below 0.5 and triggers the warning.
            double dMeanMeterBetweenPoints = (m_maxKP - m_minKP) / iNosPoints * 1000.0;

            if (dMeanMeterBetweenPoints < 0.5)
            {
                if (Alvetro.Utils.EMessageBox.Show($"Creating a pipe for the selected Scan Profiles will in average produce a pipe node for every {dMeanMeterBetweenPoints:0.00} m.\nThe more pipe nodes the slower performance.\nAre you sure you want to continue?",
                    "Short Node Distance", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    return false;
            }

            int scopeHandle = ECrashLog.sScopeBeg("NewPipe()");

            string minKpString = EUtil.FormatWithKPUnit(m_minKP);
            string maxKpString = EUtil.FormatWithKPUnit(m_maxKP);

            // The model name is set from the formatted KP range of the new pipe.
            this.EModel.Name = minKpString + " to  " + maxKpString;
            m_ScanProfileSet = profileSet;
            m_sScanProfileSetGUID = profileSet.GetGUID();

            var oldPipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            ClonePipe(this, oldPipe);

            AllocateDataStructures(iNosPoints);

            //iNosPoints = length of scanPlanes and length of m_vKPList

            foreach(var scanPlane in scanPlanes)
            {
                // Each plane adds one entry to every parallel list, and its centre is kept in
                // PipeInformation as the scan profile centre point.
                appendRecordToLists(kpp, scanPlane.m_P);
            }
            // Normals are computed from the planes here, whereas NewPipe sets m_vNormals to null.
            m_vNormals = getNormalsFromPlanes(scanPlanes, kpp);

            // Shrinks m_PipeInformation only when fewer KPs were added than slots were allocated,
            // and returns the resulting node count.
            iNosPoints = TrimDataStructures(m_vKPList.Count, iNosPoints);

            GlobalSingleton.LogMessage("   " + iNosPoints.ToString() + " points in range");

            AlignScanSetToObservations(m_minKP, m_maxKP, false, kpp);

            foreach (var flagLine in getSelectables<EFlagLine>())
                flagLine.NewFlagLine();

            m_polyline = updatePolyline3D();

            CollectPipeInformation(true, true);
            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPoints_cm);

            AlignAndCollectPipeInformation(m_minKP, m_maxKP, false, true, true);

            EPipeLine newPipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            ClonePipe(this, newPipe);
            GetDataModel().GetHistory().AddEvent(new NewPipeEvent(this) { newPipe = newPipe, oldPipe = oldPipe }, false);

            ECrashLog.sScopeEnd(scopeHandle);

            return true;
        }

        /// <summary>
        /// Creates a fresh polyline over the current node list with the same diameter and
        /// point-size rules used in NewPipe.
        /// </summary>
        private CaltaTec.EPolyline3D updatePolyline3D()
        {
            var polyline = new CaltaTec.EPolyline3D();
            polyline.SetPoints(m_vPoints_cm, 0.01);
            polyline.m_dLineDiameter_cm = getPipeDiameterGeneral_cm();
            polyline.m_dPointSize_m = getPipeDiameterGeneral_cm() * 1.1 * 0.01; // (should be equal to ole pipe nodes)
            polyline.Update();
            return polyline;
        }

        /// <summary>
        /// Orients each plane normal to point along the runline's forward direction, flipping it
        /// when the dot product is negative, then stores the result of hatcw for each.
        /// </summary>
        private List<EVector3D> getNormalsFromPlanes(List<Alvetro.Common.MGeometry.EPlane> planes, NMRunline kpp)
        {
            List<Alvetro.Common.MGeometry.EVector3D> returnValue = new List<Alvetro.Common.MGeometry.EVector3D>();

            int counter = 0;
            foreach(var plane in planes)
            {
                Alvetro.Common.MGeometry.EVector3D normal = plane.m_N;
                if (getRunlineDirection(kpp, plane).dot(normal) < 0.0)
                    normal.Scale(-1);
                returnValue.Add(normal.hatcw());
                counter++;
            }
            return returnValue;
        }

        /// <summary>
        /// Estimates the runline's forward direction from two positions half a thousandth of a KP
        /// unit on either side of the plane's KP, then normalizes the difference.
        /// </summary>
        private static EVector3D getRunlineDirection(NMRunline kpp, Alvetro.Common.MGeometry.EPlane p)
        {
            double kp = kpp.PositionToKp(p.m_P * 0.01);
            var planePosition = kpp.KpToPosition(kp - 0.0005);
            var runlinePositionForward = kpp.KpToPosition(kp + 0.0005);

            var runlineDir = runlinePositionForward - planePosition;
            return runlineDir.normalize();
        }

        /// <summary>
        /// The PipeInformation slot is found from the new KP count, so m_PipeInformation must have
        /// been allocated with room for every appended record.
        /// </summary>
        private void appendRecordToLists(NMRunline kpp, EVector3D centerPos)
        {
            double kp = kpp.PositionToKp(centerPos * 0.01);
            m_vKPList.Add(kp);
            m_vPoints_cm.Add(new EVector3D());
            m_vDirtyPointList.Add(false);
            m_vPointList_Types.Add("?");
            int index = m_vKPList.Count - 1;
            m_PipeInformation[index] = new PipeInformation();
            m_PipeInformation[index].m_ScanProfileCenterPoint = centerPos;
        }

        /// <summary>
        /// Replaces all per-node lists with empty ones sized for iNosPoints. Only m_PipeInformation
        /// is a fixed-size array that later appends write into.
        /// </summary>
        private void AllocateDataStructures(int iNosPoints)
        {
            m_vKPList = new List<double>(iNosPoints);
            m_vPoints_cm = new trackedList<EVector3D>("Pipe");
            m_vPointList_Types = new List<string>(iNosPoints);
            m_vDirtyPointList = new List<bool>(iNosPoints);
            m_vNormals = null;
            m_PipeInformation = new PipeInformation[iNosPoints];
        }

        /// <summary>
        /// Only shrinks: if iNosNewPoints is not smaller than iNosPoints, nothing changes and
        /// iNosPoints is returned.
        /// </summary>
        private int TrimDataStructures(int iNosNewPoints, int iNosPoints)
        {
            if((iNosPoints-iNosNewPoints) <= 0)
                return iNosPoints;

            Array.Resize(ref m_PipeInformation, iNosNewPoints);
            return iNosNewPoints;
        }


        /// <summary>
        /// Moves one node to where the user clicked in a profile view, records undo data and
        /// refreshes that node and its neighbours. Clicks with no element, no point or an index
        /// outside the node list are ignored.
        /// </summary>
        public override void onProfileClickToMove(EProfile.profileDefinition profile, EVector3D p, EProfile.ElementInfo ei)
        {
            if (!CheckForPipeDongle())
                return;

            if (ei == null) return;
            if (p == null) return;


            if (0 <= ei.index && ei.index < m_vPoints_cm.Count)
            {
                int index = ei.index;

                // The plane passes through the node, with its normal being the node normal turned
                // 90 degrees in the horizontal plane.
                EPlane plane = new EPlane(m_vPoints_cm[index], new EVector3D(-this.getNormalAt(index).y, this.getNormalAt(index).x, 0));

                EVector3D bnp_cm = new EVector3D();
                if (plane.RayIntersection3D(p, plane.m_N, ref bnp_cm))
                {
                    bnp_cm = EFlagLine.fixPos(bnp_cm, plane.m_P, this.getNormalAt(index), int.MinValue, 0);

                    // The clicked point is snapped to the DTM when flying flags are not allowed or
                    // Shift is held. An int.MinValue height from the DTM leaves z as it was.
                    bool usePointOnHullSurface = !GlobalSingleton.DataModel.projectSettings.flagSettings.allowFlyingFlags;
                    bool bShiftKeyDown = 0 != (Control.ModifierKeys & Keys.Shift);
                    if (usePointOnHullSurface || bShiftKeyDown)
                    {
                        string geometryMode = GlobalSingleton.DataModel.TypeToGeometryMode(EDigitizedLine.Types.Pipe);
                        double h = GlobalSingleton.DataModel.GetSurvey().GetDTMZ(p.x, p.y, geometryMode);
                        if (h != int.MinValue) bnp_cm.z = h;
                    }

                    // The surface point is shifted by the radius so that it becomes the pipe
                    // centre, matching the z minus radius used for the top of pipe.
                    bnp_cm.z += getPipeDiameterAt_cm(index) * 0.5;

                    // Undo data is captured before the node is overwritten and posted after the
                    // neighbours are recalculated.
                    var oldUndoData = CreateOldUndoData(ei.index, ei.index);

                    m_vPoints_cm[ei.index] = bnp_cm;
                    m_vDirtyPointList[ei.index] = true;
                    m_vPointList_Types[ei.index] = "User";
                    m_polyline.UpdateRange(index - 1, index + 1);

                    // Neighbours are clamped to the list ends; a click on node 0 recalculates
                    // nodes 0 and 1.
                    int i0 = Geometry.limit(ei.index - 1, 0, m_vPoints_cm.Count - 1);
                    int i1 = Geometry.limit(ei.index + 1, 0, m_vPoints_cm.Count - 1);
                    CollectPipeInformation_index(i0, i1, true, true, true);

                    CreateNewUndoDataAndPost(ei.index, ei.index, oldUndoData);
                }
            }
        }

        /// <summary>
        /// Keeps digitized lines whose KP range overlaps kp0 to kp1, including lines that only
        /// touch an end, and which have at least two sorted points.
        /// </summary>
        private List<EDigitizedLine> getDigitizedLinesInRange(double kp0, double kp1)
        {
            List<EDigitizedLine> all = GetDataModel().getSelectables<EDigitizedLine>(false);
            List<EDigitizedLine> inRange = new List<EDigitizedLine>(all.Count);
            for (int i = 0; i < all.Count; i++)
            {
                EDigitizedLine dl = all[i];
                if (dl.m_dMaxKP < kp0) continue;
                if (dl.m_dMinKP > kp1) continue;

                if (dl.m_vSortedPoints.Count < 2) continue;
                inRange.Add(dl);
            }
            return inRange;
        }

        /// <summary>
        /// Uses the same overlap test as for digitized lines, requiring at least two points in the
        /// filtered line.
        /// </summary>
        private List<PipeTrackerRange> getPipetrackerRangesInRange(double kp0, double kp1)
        {
            List<PipeTrackerRange> all = GetDataModel().getSelectables<PipeTrackerRange>();
            List<PipeTrackerRange> inRange = new List<PipeTrackerRange>(all.Count);
            for (int i = 0; i < all.Count; i++)
            {
                PipeTrackerRange npr = all[i];
                if (npr.maxKP < kp0) continue;
                if (npr.minKP > kp1) continue;

                if (npr.filteredLine.m_vPoints.Count < 2) continue;
                inRange.Add(npr);
            }
            return inRange;
        }

        /// <summary>
        /// Positions are aligned first and information is collected afterwards, because the
        /// collected quality and burial values are computed from the aligned node positions.
        /// </summary>
        public void AlignAndCollectPipeInformation(double kp0, double kp1, bool bAlignChildren, bool findQuality, bool findBurial)
        {
            AlignToObservations(kp0, kp1, bAlignChildren);
            CollectPipeInformation_kp(kp0, kp1, findQuality, findBurial);
        }
        #endregion // pipe tools
    }
}
