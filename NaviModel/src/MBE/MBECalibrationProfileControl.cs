/*
 * Hosts an MBE calibration profile view inside its own dock panel, cutting it along a line that
 * the slider and text box move. Init builds the profile view and a digitized line, registers both
 * with the data model, and subscribes to block selection so a newly selected block's vessel track
 * becomes the reference line. SetNewLocation turns the stored First and Last points plus the
 * slider value into the line's two endpoints and refreshes all views. Serialize saves the name,
 * dock state, endpoints and profile type, and on load calls Init to rebuild the view from them.
 */
using OpenTK;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Newtonsoft.Json;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System.Linq;
using static NaviModel.MBE.MBECalibration;

namespace NaviModel.MBE
{
    public partial class MBECalibrationProfileControl : EDockForm, ESerializable
    {
        /// <summary>
        /// Profile view replaced by each Init call; the other members expect it to be set.
        /// </summary>
        CalibrationProfile Profile;
        /// <summary>
        /// Window title, saved under "name" and restored into Text on load.
        /// </summary>
        public string m_sText;
        

        /// <summary>
        /// Profile view that docks inside this control's own dock panel: the pane is fetched
        /// through the callback when needed rather than fixed at construction.
        /// </summary>
        public class CalibrationProfile : EDigitizedLineProfile
        {
            private readonly Func<WeifenLuo.WinFormsUI.Docking.DockPane> _GetDockingPane;

            public CalibrationProfile( Func<WeifenLuo.WinFormsUI.Docking.DockPane> getDockingPane )
            {
                this._GetDockingPane = getDockingPane;
            }

            protected override WeifenLuo.WinFormsUI.Docking.DockPane getPreferedDockPane()
            {
                return _GetDockingPane();
            }

            public override SelroNor.EDockForm getForm()
            {
                return null;
            }
        }

        public bool IsValid { get { return Profile.IsValid; } }

        /// <summary>
        /// Reference line in metres, before any slider offset; the slider and text box recompute
        /// the profile line from these.
        /// </summary>
        EVector3D First, Last;
        public enum ProfileTypeEnum { [Alvetro.Utils.Extensions.FriendlyName("Cross Profile")] CrossProfile, [Alvetro.Utils.Extensions.FriendlyName("Long Profile")] LongProfile }
        ProfileTypeEnum _profileType;
        EDigitizedLine line;
        public ProfileTypeEnum ProfileType
        {
            get { return _profileType; }
            set
            {
                _profileType = value;
            }
        }

        /// <summary>
        /// Detaches the profile from its parent and, only when it had one, also detaches and
        /// disposes the line; the form is closed in either case.
        /// </summary>
        public void RemoveProfile()
        {
            if (Profile.m_Parent != null)
            {
                Profile.m_Parent.RemoveChild(Profile);
                if (line != null)
                {
                    if (line.m_Parent != null)
                        line.m_Parent.RemoveChild(line);
                    line.Dispose();
                }


            }
            this.Close();
        }
        
        /// <summary>
        /// Key under which the docking library records this window when it saves a layout.
        /// </summary>
        protected override string GetPersistString()
        {
            return "ProfilePanel";
        }

        /// <summary>
        /// The same calls read or write depending on the serializer's direction, using the given
        /// defaults for missing values; the default name is the friendly name of the current
        /// profile type. On load the state is applied only after all fields are read, since Init
        /// needs both endpoints and the type.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            var state = DockState;
           
            ser.SerializeString(ref m_sText, "name", _profileType.FriendlyName());
            ser.SerializeEnum(ref state, "DockState", WeifenLuo.WinFormsUI.Docking.DockState.Float); 
            ser.SerializeVector(ref First, "first", new EVector3D(0, 0, 0));
            ser.SerializeVector(ref Last, "last", new EVector3D(0, 0, 0));
            ser.SerializeEnum(ref _profileType, "ProfileType", ProfileTypeEnum.CrossProfile);


            if (ser.IsLoading())
            {
                DockState = state;
                Init(ProfileType, First, Last);
                this.Text = m_sText;
            }
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "ProfileControl";
        }

        /// <summary>
        /// Cross-profile length in metres; Init replaces it from the scan data when available.
        /// </summary>
        double defaultWidth = 50;
        public MBECalibrationProfileControl(ProfileTypeEnum profileType, EVector3D p0,EVector3D p1, string sText)
        {
            this.m_sText = sText;
            this.Text = m_sText;
            InitializeComponent();
            Init(profileType, p0, p1);
            HideOnClose = false;
            this.DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
        }

        /// <summary>
        /// The slider is in tenths: of a percent along the line for a cross profile, of a metre
        /// sideways for a long profile.
        /// </summary>
        public void SetNewLocation(EVector3D point0, EVector3D point1)
        {
            First = point0;
            Last = point1;

            EVector3D p0 = point0;
            EVector3D p1 = point1;
            double pos = trackBar1.Value * 0.1;
            if (ProfileType == ProfileTypeEnum.CrossProfile)
            {
                // Cross profile: mid sits pos percent along the line, read on the 0 to 100 scale
                // paired with its ends, and the line is a defaultWidth segment centred on mid
                // along the normalized hat of the direction. With slider 250 on a 200 m line, mid
                // is 50 m from point0 and the text reads 50.00 m.
                EVector3D mid = Geometry.PointAlongLine(new List<EVector3D> { point0, point1 }, new List<double> { 0, 100 }, pos);
                EVector3D hat = (point1 - point0);
                hat = hat.hat();
                hat.normalize(1.0);
                p0 =  mid + hat * defaultWidth/2;
                p1 =  mid - hat * defaultWidth / 2;
                // The text is left alone while the user types in it.
                if (!textBox1.Focused)
                    this.textBox1.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0:0.00} m", point0.Distance(mid));
            }

            if (ProfileType == ProfileTypeEnum.LongProfile)
            {
                EVector3D hat = (point1 - point0);
                hat = hat.hat();
                hat.normalize(1.0);
                // When the slider reaches either end its whole range slides 2 steps (0.2 m) that
                // way, so repeated scrolling keeps moving the line; from -500..500, reaching 500
                // gives -498..502.
                int sizeDiff = 2;
                if (trackBar1.Value == trackBar1.Maximum)
                {
                    trackBar1.Maximum += sizeDiff;
                    trackBar1.Minimum += sizeDiff;
                }
                if (trackBar1.Value == trackBar1.Minimum)
                {
                    trackBar1.Maximum -= sizeDiff;
                    trackBar1.Minimum -= sizeDiff;
                }
                // Long profile: both ends shift sideways by pos metres, keeping the line's length.
                p0 =  point0 + hat * pos;
                p1 =  point1 + hat * pos;
                if (!textBox1.Focused)
                    this.textBox1.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0:0.00} m", pos);
            }
            // The line stores centimetres, hence the factor 100.
            line.m_vPointList_cm = new List<EVector3D> { p0 * 100, p1 * 100 };
            line.UpdateSortedLists(null);
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Creates Profile and line and sets the slider range for the profile type before calling
        /// SetNewLocation, which reads all three.
        /// </summary>
        private void Init(ProfileTypeEnum profileType, EVector3D p0, EVector3D p1)
        {
            // The cross-profile width comes from the first scan with bounds: the horizontal span
            // between the first and last non-empty results of its first such beam set, scaled by
            // 0.01.
            var reverseList = MBE_Calibration.MBE_Calibration_MainWindow.MBECalibrationObject.scans.FirstOrDefault(x => x.bb != null);

            if (reverseList != null)
            {
                var beamCollection = reverseList.collection.scanData.FirstOrDefault(x => x.result.Length > 0 && x.result.Any(y => y.Length > 0));
                if (beamCollection != null)
                {
                    var pipePoints = beamCollection.result.Where(x => x.Length > 0).ToList();
                    var firstPoint = pipePoints.First();
                    var lastPoint = pipePoints.Last();

                    defaultWidth = firstPoint.horizontalDistance(lastPoint)*0.01;
                }
            }



            var digLines = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
            var views = GlobalSingleton.DataModel.GetViews();

            ProfileType = profileType;
            // The callback is evaluated later, when the profile asks for its preferred pane.
            var profile = new CalibrationProfile(() => dockPanel1.Panes.First());
            Profile = profile;
            Profile.frm.MinimizeBox = false;
            Profile.frm.CloseButton = false;
            Profile.frm.DockAreas |= WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            
            Profile.frm.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;

            line = new EDigitizedLine(EDigitizedLine.Types.None);
            line.EModel.Name = "PatchTest Profile Line";
            Profile.MenuSettings = new EProfile.ProfileMenuSettings { IncludeClickToMovePipeFlagTool = false, IncludeDeletedSettings = false, IncludeDTMSettings = false, IncludePointCleaningTool = false, IncludePointsSettings = false };
            
            // Long profiles offset from -50 m to 50 m; cross profiles run 0 to 100 percent along
            // the line.
            if (ProfileType == ProfileTypeEnum.LongProfile)
            {
                trackBar1.Minimum = -500;
                trackBar1.Maximum = 500;
                trackBar1.Value = 0;
            }
            if (ProfileType == ProfileTypeEnum.CrossProfile)
            {
                trackBar1.Minimum = 0;
                trackBar1.Maximum = 1000;
                trackBar1.Value = 0;
            }


            // Line and profile are registered with the data model before the first placement, then
            // shown in the document area of this control's dock panel.
            digLines.AddChildNoLog(line);
            Profile.digLine = line;
            views.AddChildNoLog(Profile);
            digLines.Refresh(digLines);
            views.Refresh(views);

            SetNewLocation(p0,p1);
            Profile.frm.Show(dockPanel1, WeifenLuo.WinFormsUI.Docking.DockState.Document);
            // The reference line runs from the block's first to last vessel position, with heights
            // from its bounds scaled by 0.01. A missing first position or zmin ignores the event;
            // a non-null z also proves block and bb exist for the zmax read below.
            NewBlockSelected onBlockSelected = (beamCalcClass block) =>
            {
                var x = block?.collection?.vesselInfo?.list_posE?.vals?.FirstOrDefault();
                var y = block?.collection?.vesselInfo?.list_posN?.vals?.FirstOrDefault();
                var z = (block?.bb?.zmin * 0.01);
                if (x == null || y == null || z == null)
                    return;
                var firstPoint = new EVector3D((double)x,(double)y, (double)z);
                var h = block?.collection?.vesselInfo?.list_posE?.vals?.Last();
                var v = block?.collection?.vesselInfo?.list_posN?.vals?.Last();
                if(h==null || v == null)
                    return;
                var lastPoint = new EVector3D((double)h, (double)v, (block.bb.zmax * 0.01));
                // The update is passed to GlobalSingleton.MF_Invoke rather than run directly in
                // the event handler.
                GlobalSingleton.MF_Invoke(() =>
                {
                    SetNewLocation(firstPoint , lastPoint);
                });
            };
            MBE_Calibration.MBE_Calibration_MainWindow.MBECalibrationObject.OnNewBlockSelected += onBlockSelected;
            // Unsubscribes on close so the calibration object stops calling into a closed control.
            FormClosed += (s, e) => MBE_Calibration.MBE_Calibration_MainWindow.MBECalibrationObject.OnNewBlockSelected -= onBlockSelected;
            
        }
        
        /// <summary>
        /// Recomputes from the stored reference line with the new slider value.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            SetNewLocation(First,Last);
        }

        private void MBECalibrationProfileControl_VisibleChanged(object sender, EventArgs e)
        {
            HideOnClose = false;
            GlobalSingleton.updateAllViews();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            double d;
            // Commas are read as decimal points. Text written by SetNewLocation ends in " m",
            // which this parse rejects, so those updates do not drive the slider again; typing 2.5
            // on a long profile sets the slider to 25, a 2.5 m offset.
            if (double.TryParse(textBox1.Text.Replace(',','.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
            {
                // The typed metres set the slider position in tenths, of metres for a long profile
                // and of percent of the line length for a cross profile, clamped to its range.
                double len = First.Distance(Last);
                double tenths = ProfileType == ProfileTypeEnum.CrossProfile ? (len > 0 ? d * 1000 / len : 0) : d * 10;
                trackBar1.Value = (int)Math.Round(Geometry.limit(tenths, trackBar1.Minimum, trackBar1.Maximum));
                SetNewLocation(First, Last);
            }
        }

        /// <summary>
        /// Renders the profile onto a white bitmap the size of this control, passing the given
        /// selectables to the profile's drawing.
        /// </summary>
        public Bitmap GetBitmap(List<ENMSelectable> selectables)
        {
            Bitmap bitmap = new Bitmap(Width,Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.White);

            FormGraphicsWrapper fgw = new FormGraphicsWrapper(graphics,new Rectangle(0,0,Width,Height));
            
            Profile.drawProfileWindow(fgw, Color.White,selectables);
            return bitmap;
        }
        /// <summary>
        /// Each flag is set only if its object exists.
        /// </summary>
        public void SetVisibility(bool bVisible)
        {
            if(Profile!=null)
                Profile.m_bVisible = bVisible;
            if (line != null)
                line.m_bVisible = bVisible;
        }
    }
}
