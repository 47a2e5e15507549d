/*
 * Manages the sound velocity profiles shown in the project tree: it gets profiles from a database
 * data source, keeps the subset chosen through a filter chain, and draws them in the map, in 2D
 * line profiles and in the info window. Three forms share its state: the profile selector form, a
 * 2D line profile view and a block selector. The selector form reports new selections through
 * SelectedSvProfileListUpdateCallback, which recomputes the shared depth and velocity ranges and
 * the bounding box. Each change of selection, profile line or profile width then goes through
 * OnUpdateBlockSelector, which recomputes blocks along the chosen digitized line for the block
 * selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using NaviModel.ProjectTree;
using Alvetro.SVProfiles.DataSources;
using Alvetro.SVProfiles;
using CaltaTec;
using SelroNor;
using Alvetro.Common.MGeometry;
using static SelroNor.InfoWindow;
using Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel.SVProfiles
{
    public class NMSVProfileManager : ProjectTreeManager, IPaletteHost
    {
        /// <summary>
        /// Holds one data source at a time. The selector form receives this same list instance, and
        /// UpdateDataSource changes it in place.
        /// </summary>
        private List<ISVPDataSource> _dataSourceList;
        private SVPSelectFilterFactory _filterFactory;
        private SVProfileSelectorForm _selectionForm;
        private NMSVBlockSelector _blockSelectorForm;
        private NMSVP2DProfile _svp2DProfile;

        /// <summary>
        /// The filter chain last applied in the selector form. The callback replaces its contents,
        /// and the property grid lists it so one filter's settings can be edited.
        /// </summary>
        private List<AbstractNMSelectionFilter> _filterChain = new List<AbstractNMSelectionFilter>();
        /// <summary>
        /// The filters the selector form can choose from, filled once in the constructor.
        /// </summary>
        private readonly List<AbstractNMSelectionFilter> _filterList = new List<AbstractNMSelectionFilter>();

        /// <summary>
        /// The profiles picked by the filter chain. Drawing, touch handling, the info window and
        /// block selection all iterate this list.
        /// </summary>
        private List<NMSVProfile> _nmProfilesSelectedForProcessingList = new List<NMSVProfile>();
        private List<EDigitizedLine> _profileLinesAvailable = new List<EDigitizedLine>();
        private EDigitizedLine _profileLineSelectedForProcessing;
        /// <summary>
        /// The profile last picked in any of the forms. Its details are added to the info window.
        /// </summary>
        private NMSVProfile _ctrlSelectedProfile;

        /// <summary>
        /// Built from the selected profiles' positions scaled by 100 and returned as this node's
        /// extent.
        /// </summary>
        private EBoundingBox _svpBoundingBox = new EBoundingBox();
        private bool _showSVPNames;
        private Color _symbolColor = Color.White;
        private int _symbolSize = 2;
        private string _paletteName = "Rainbow";

        /// <summary>
        /// Extremes across all selected profiles. They are shown read-only in the grid, used as the
        /// common draw range and used for the legend labels.
        /// </summary>
        private double _minProfileDepth_m;
        private double _maxProfileDepth_m;
        private double _minProfileSoundVelocity_mps;
        private double _maxProfileSoundVelocity_mps;
        private double _profileProjectionDistance_m = 10_000;
        private double _profileWidth_m = 1.0;
        private bool _showSVPsInProfile = true;

        /// <summary>
        /// Bound by name to the "Filter chain" list in the property grid. When set, that filter's
        /// own settings are shown below it.
        /// </summary>
        private AbstractNMSelectionFilter? _filterSelectedTmp;
        private static string StaticName = "SV profile manager";

        public NMSVProfileManager()
            : base(StaticName)
        {
            // The only data source at start is built from the current database login's server and
            // database names.
            var dbLogin = NEDBAccess.GetNaviEditCurrentDbLogin();
            var localMssqlDatasource = DataSourceFactory.CreateDataSource(DataSourceFactory.DataSourceTypes.NaviEditSource, dbLogin.SQLServerName, dbLogin.SQLDataBase, string.Empty);
            _dataSourceList = new List<ISVPDataSource> { localMssqlDatasource };
            _filterFactory = new SVPSelectFilterFactory();
            _filterList.AddRange(new List<AbstractNMSelectionFilter>
            {
                new NMSelectionFilterSelectAll(),
                new NMSelectionFilterTimeRange(),
                new NMSelectionFilterRemoveSamplesBelow(),
            });


            // At construction the profile list is still empty, so this only stores the flag.
            ShowSVPNames = true;
            ShowSVPsInProfile = true;
        }

        public override string GetLabel()
        {
            return StaticName;
        }

        #region Visualization settings

        /// <summary>
        /// Private but bound through nameof in the property grid. Setting it pushes the flag to
        /// every profile selected at that moment.
        /// </summary>
        private bool ShowSVPNames
        {
            get => _showSVPNames;
            set
            {
                _showSVPNames = value;
                foreach (var nmSvProfile in _nmProfilesSelectedForProcessingList)
                {
                    nmSvProfile.ShowName = _showSVPNames;
                }
            }
        }

        private bool ShowSVPsInProfile
        {
            get => _showSVPsInProfile;
            set
            {
                _showSVPsInProfile = value;
            }
        }
        #endregion

        /// <summary>
        /// The grid binds entries to fields by their string names, so renaming any of these fields
        /// breaks the binding. The method is also where changed settings get applied to the
        /// profiles.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Datasource");
            dgc.addStringReadOnly("Source", SVPHelper.GetDataSourceNames(_dataSourceList));

            dgc.addCategory("Filter chain");
            dgc.addList("Filter chain",
                "_filterSelectedTmp",
                _filterChain,
                "Profiles selected.");

            if (_filterSelectedTmp != null)
            {
                dgc.addCategory("Selected filter settings");
                _filterSelectedTmp.GetDynamicGrid(dgc);
                // Resets the grid's client object to this manager after the filter has added its
                // own entries, so the entries that follow bind to this manager's fields.
                dgc.currentClientObject = this;
            }

            dgc.addCategory("Profiles");
            // Reloaded on every grid build so that newly digitized lines appear in the list.
            _profileLinesAvailable = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
            var profileLineEntry = dgc.addList("Selected profile line", "_profileLineSelectedForProcessing", _profileLinesAvailable, "Select digitized line");
            profileLineEntry.onChanged += () =>
            {
                OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
            };

            dgc.addDoubleWithXYUnit("Projection distance", "_profileProjectionDistance_m", 1.0, "Distance to SV profiles being projected on to the line profile view");
            dgc.addColor("Symbol color", "_symbolColor", "Color of the profile symbols");
            dgc.addInt("Symbol size", "_symbolSize", "px", 1.0, "Size of the profile symbols");
            dgc.addTextButton("Palette", GetPaletteName, onPaletteClick, "Select colour palette for profile display");

            dgc.addDoubleWithZUnit("Minimum profile depth", "_minProfileDepth_m", 1.0, "Minimum depth for selected profiles").setReadOnly();
            dgc.addDoubleWithZUnit("Maximum profile depth", "_maxProfileDepth_m", 1.0, "Maximum depth for selected profiles").setReadOnly();
            dgc.addDoubleWithSpeedUnit("Minimum profile sound velocity", "_minProfileSoundVelocity_mps", "Minimum sound velocity for selected profiles").setReadOnly();
            dgc.addDoubleWithSpeedUnit("Maximum profile sound velocity", "_maxProfileSoundVelocity_mps", "Maximum sound velocity for selected profiles").setReadOnly();

            dgc.addCategory("Data extraction");
            dgc.addDoubleWithXYUnit("Profile width", "_profileWidth_m", 1.0, "Profile width used for beam extraction");
            
            // Runs only when the profile width has changed since the last check and the 2D view
            // exists. The view then gets the new thickness and the blocks are recomputed with that
            // width.
            if (DirtyCheck.begin(this, "dataExtractionSettings").add(_profileWidth_m).isDirty() && _svp2DProfile != null)
            {
                _svp2DProfile.m_thickness = _profileWidth_m;
                OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
            }

            dgc.addCategory("View");
            dgc.addBool("Show profile labels", nameof(ShowSVPNames), "Show sound velocity profile names in map view.");
            dgc.addBool("Show SVPs in profile", nameof(ShowSVPsInProfile), "Show sound velocity profiles in 2D profile view");

            // If any of palette, symbol size or projection distance changed, the values are pushed
            // to every selected profile. Because || short-circuits, later checks are not evaluated
            // once an earlier one reports a change.
            if (DirtyCheck.begin(this, "updateDrawSettingsOnProfiles").add(_paletteName).isDirty()
                || DirtyCheck.begin(this, "updateDrawSettingsOnProfiles").add(_symbolSize).isDirty()
                || DirtyCheck.begin(this, "updateDrawSettingsOnProfiles").add(_profileProjectionDistance_m).isDirty())
            {
                foreach (var svProfile in _nmProfilesSelectedForProcessingList)
                {
                    svProfile.Palette = _paletteName;
                    svProfile.SymbolWidth = _symbolSize;
                    svProfile.ProfileProjectionDistance_m = _profileProjectionDistance_m;
                }

            }
        }

        public string GetPaletteName()
        {
            return _paletteName;
        }

        void onPaletteClick()
        {
            // The picker calls setPalette with the chosen name, which stores it and refreshes this
            // node.
            PaletteUtil.PickPalette(GetLabel(), setPalette);
        }
        void setPalette(string name)
        {
            _paletteName = name;
            Refresh(this);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add(new ToolStripSeparator());
            items.Add("Sound velocity profiles...");
            items.Add("Sound velocity line profile...");
            items.Add("Block selector...");
            items.Add(new ToolStripSeparator());
            items.Add("Refresh");
        }

        /// <summary>
        /// Each check compares the index and then decrements it. After the base has consumed its
        /// own entries, 0 runs the first command here, 1 the second, and so on. The remaining value
        /// is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                OnSoundVelocityProfiles();
            }

            if (nIndex-- == 0)
            {
                // The line profile view needs a digitized line. With none in the data model the
                // user gets an error and no view opens.
                _profileLinesAvailable = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
                if (_profileLinesAvailable.Count <= 0)
                {
                    IssueMissingLineProfileErrorMessage();
                    return nIndex;
                }

                // Keeps an already chosen line. Otherwise it picks the first available line, which
                // also recomputes blocks.
                if (!TryGetProfileLine(out _) && _profileLinesAvailable.Count > 0)
                {
                    SetProfileLine(_profileLinesAvailable.First());
                }

                OnShowSvpProfileForSelectedLine();
            }

            if (nIndex-- == 0)
            {
                OnBlockSelector();
            }

            if (nIndex-- == 0)
            {
                // Refresh recomputes the blocks from the current line and selection before
                // redrawing.
                OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
                Refresh(this);
            }

            return nIndex;
        }

        /// <summary>
        /// Creates the docked block selector once and reuses it afterwards. Blocks are computed
        /// right after showing it, because OnUpdateBlockSelector does nothing while the form is
        /// null.
        /// </summary>
        private void OnBlockSelector()
        {
            if (_blockSelectorForm == null)
            {
                _blockSelectorForm = new NMSVBlockSelector(this, SelectedSvProfileOnSelectCallback, SelectedBlockOnSelectCallback);
            }

            _blockSelectorForm.getForm().Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
            OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
        }

        /// <summary>
        /// Creates the 2D view once, with the current profile width as thickness, and registers it
        /// with the data model's views. Later calls only show it again until RemoveProfile clears
        /// the reference.
        /// </summary>
        private void OnShowSvpProfileForSelectedLine()
        {
            if (_svp2DProfile == null)
            {
                _svp2DProfile = new NMSVP2DProfile(this, SelectedSvProfileOnSelectCallback);
                _svp2DProfile.m_thickness = _profileWidth_m;
                _svp2DProfile.profile.ProfileOptions.PointColorMode = ExportPDFOptions.PointColorModes.PerSourceFile;
                GetDataModel().GetViews().AddChild(_svp2DProfile, true);
                GetDataModel().Attach(_svp2DProfile.frm);
            }

            _svp2DProfile.getForm().Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
        }

        private void OnSoundVelocityProfiles()
        {
            if (_selectionForm == null)
            {
                // The form gets the shared source, filter and chain lists plus both callbacks. It
                // is built once, so later changes of data source reach it through
                // UpdateDatasourceList.
                _selectionForm = new SVProfileSelectorForm(_dataSourceList, _filterList, _filterChain, SelectedSvProfileListUpdateCallback, SelectedSvProfileOnSelectCallback);
            }
            GlobalSingleton.MF.ShowForm(_selectionForm);
        }

        /// <summary>
        /// Replaces the box instead of extending it, so deselected profiles no longer widen the
        /// extent. With no profiles the new box stays empty.
        /// </summary>
        private void UpdateBoundingBoxofSelectedSVProfiles()
        {
            var boundingBox = new EBoundingBox("SVProfiles");
            foreach (var svProfile in _nmProfilesSelectedForProcessingList)
            {
                // The same factor of 100 is used for camera targets in the selection callbacks.
                boundingBox.Add(svProfile.GetPosition() * 100);
            }
            _svpBoundingBox = boundingBox;
        }

        #region Callbacks

        /// <summary>
        /// Callback that is called whenever the filter chain has been updated
        /// </summary>
        private void SelectedSvProfileListUpdateCallback(List<NMSVProfile> selectedSVProfiles, List<AbstractNMSelectionFilter> filterChainApplied)
        {
            // Copies the selection rather than keeping the caller's list, so later changes by the
            // form do not alter it.
            _nmProfilesSelectedForProcessingList.Clear();
            _nmProfilesSelectedForProcessingList.AddRange(selectedSVProfiles);

            // The extremes start at the opposite sentinels so the first profile sets them. For
            // example, profiles with depths 2–50 m and 5–120 m give 2 and 120. With an empty
            // selection the sentinels themselves are stored.
            var minProfileDepth = Double.MaxValue;
            var maxProfileDepth = Double.MinValue;
            var minProfileSoundVelocity = Double.MaxValue;
            var maxProfileSoundVelocity = Double.MinValue;
            foreach (var svProfile in _nmProfilesSelectedForProcessingList)
            {
                if (svProfile.MinDepth_m < minProfileDepth)
                {
                    minProfileDepth = svProfile.MinDepth_m;
                }

                if (svProfile.MaxDepth_m > maxProfileDepth)
                {
                    maxProfileDepth = svProfile.MaxDepth_m;
                }

                if (svProfile.MinSoundVelocity_mps < minProfileSoundVelocity)
                {
                    minProfileSoundVelocity = svProfile.MinSoundVelocity_mps;
                }

                if (svProfile.MaxSoundVelocity_mps > maxProfileSoundVelocity)
                {
                    maxProfileSoundVelocity = svProfile.MaxSoundVelocity_mps;
                }
            }

            _minProfileDepth_m = minProfileDepth;
            _maxProfileDepth_m = maxProfileDepth;
            _minProfileSoundVelocity_mps = minProfileSoundVelocity;
            _maxProfileSoundVelocity_mps = maxProfileSoundVelocity;

            // Every profile gets the same draw range and symbol settings, so colours and scales
            // match across profiles.
            foreach (var svProfile in _nmProfilesSelectedForProcessingList)
            {
                svProfile.DrawMinProfileDepth_m = _minProfileDepth_m;
                svProfile.DrawMaxProfileDepth_m = _maxProfileDepth_m;
                svProfile.DrawMinProfileSoundVelocity_mps = _minProfileSoundVelocity_mps;
                svProfile.DrawMaxProfileSoundVelocity_mps = _maxProfileSoundVelocity_mps;
                svProfile.Palette = _paletteName;
                svProfile.SymbolWidth = _symbolSize;
                svProfile.ProfileProjectionDistance_m = _profileProjectionDistance_m;
            }

            _filterChain.Clear();
            _filterChain.AddRange(filterChainApplied);

            UpdateBoundingBoxofSelectedSVProfiles();

            // Preselects the first filter of the chain so its settings appear in the grid right
            // away.
            if (_filterChain.Count > 0)
            {
                _filterSelectedTmp = _filterChain.First();
            }

            OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
            Refresh(this);
        }

        /// <summary>
        /// Shared by the selector form, the 2D view and the block selector. It moves the camera to
        /// the profile, scaled by 100, and remembers the profile for the info window.
        /// </summary>
        private void SelectedSvProfileOnSelectCallback(NMSVProfile? profile)
        {
            if (profile == null) return;
            GlobalSingleton.setCameraTarget(new EVector3D(profile.GetPosition()) * 100);
            _ctrlSelectedProfile = profile;
        }

        private void SelectedBlockOnSelectCallback(SVPBlockNM? block)
        {
            if (block == null) return;
            // Centres the camera on the block's bounding box of beams in the profile, using the
            // same scale of 100.
            GlobalSingleton.setCameraTarget(new EVector3D(block.BeamsInProfileBoundingBox.Center) * 100);
        }
        #endregion

        #region Infowindow and drawings

        public override void getInfo(InfoWindowItems iw)
        {
            base.getInfo(iw);

            iw.addCategory("Sound velocity profiles");
            iw.addInt("Number of profiles", _nmProfilesSelectedForProcessingList.Count);
            _ctrlSelectedProfile?.getInfo(iw);
        }
        
        public override EBoundingBox GetBoundingBox()
        {
            return _svpBoundingBox;
        }

        public override bool OnTimer(int ticks)
        {
            // Forwarded only while the block selector exists. The base result is returned
            // unchanged.
            _blockSelectorForm?.OnTimer(ticks);
            return base.OnTimer(ticks);
        }

        public override void DrawGL(GLParameters glp)
        {
            _blockSelectorForm?.DrawGL(glp);

            foreach (var nmProfileToDraw in _nmProfilesSelectedForProcessingList)
            {
                // The symbol colour is set again before every draw, so colour changes take effect
                // on the next frame.
                nmProfileToDraw.WPColor = _symbolColor;
                nmProfileToDraw.DrawGL(glp);
            }
        }

        /// <summary>
        /// Draws the block selector's content, then the profiles when enabled, then vertical
        /// markers at the selected line's ends. The legend entry is added even when profiles are
        /// hidden.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);

            _blockSelectorForm?.drawProfile(g, profile);
            if (ShowSVPsInProfile)
            {
                // One brush and one pen are created per call and shared by all profiles for this
                // draw.
                var symbolBrush = g.CreateBrush(_symbolColor);
                var symbolPen = g.CreatePen(_symbolColor);
                symbolPen.Width = _symbolSize;
                foreach (var nmProfileToDraw in _nmProfilesSelectedForProcessingList)
                {
                    nmProfileToDraw.Palette = _paletteName;
                    nmProfileToDraw.SymbolBrush = symbolBrush;
                    nmProfileToDraw.SymbolPen = symbolPen;
                    nmProfileToDraw.SymbolWidth = _symbolSize;
                    nmProfileToDraw.ProfileProjectionDistance_m = _profileProjectionDistance_m;
                    nmProfileToDraw.drawProfile(g, profile);
                }
            }

            if (_profileLineSelectedForProcessing != null)
            {
                // The line's points are stored in centimetres, so scaling by 0.01 gives the units
                // passed to the profiler.
                var startPointPj = _profileLineSelectedForProcessing.m_vPointList_cm.First() * 0.01;
                var endPointPj = _profileLineSelectedForProcessing.m_vPointList_cm.Last() * 0.01;
                var penProfileLine = g.CreatePen(_profileLineSelectedForProcessing.color);
                foreach (var profileSegment in profile.segments)
                {
                    // Checked per segment. A marker is drawn only when the returned x is not
                    // negative.
                    profile.GetPixelPositionInProfiler(startPointPj, out var startX, out _, profileSegment, 10);
                    if (startX >= 0)
                        g.DrawLine(penProfileLine, startX, 0, startX, g.Height);
                    profile.GetPixelPositionInProfiler(endPointPj, out var endX, out _, profileSegment, 10);
                    if (endX >= 0)
                        g.DrawLine(penProfileLine, endX, 0, endX, g.Height);
                }
            }
            profile.addLegend(new EProfile.legendInfo(_symbolColor, "S.V. Profile(s)", EProfile.profileDefinition.PointSymbol.Point));
        }

        public override void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawSolidProfile(g, profile);

            foreach (var svp in _nmProfilesSelectedForProcessingList)
            {
                svp.drawSolidProfile(g, profile);
            }
        }

        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            base.collectMouseTouch(glp, v);

            foreach (var svp in _nmProfilesSelectedForProcessingList)
            {
                svp.collectMouseTouch(glp, v);
            }
        }

        public override void drawTouchOverlays(GLParameters glp)
        {
            base.drawTouchOverlays(glp);
            foreach (var svp in _nmProfilesSelectedForProcessingList)
            {
                svp.drawTouchOverlays(glp);
            }
        }
        #endregion

        #region Block selection

        /// <summary>
        /// Returns false and a null line while no profile line is chosen.
        /// </summary>
        internal bool TryGetProfileLine(out EDigitizedLine? profile)
        {
            profile = _profileLineSelectedForProcessing;
            return _profileLineSelectedForProcessing != null;
        }

        /// <summary>
        /// Setting the line always triggers a block recomputation, which shows an error if blocks
        /// cannot be computed while the selector is open.
        /// </summary>
        private void SetProfileLine(EDigitizedLine profile)
        {
            _profileLineSelectedForProcessing = profile;
            OnUpdateBlockSelector(_profileLineSelectedForProcessing, _nmProfilesSelectedForProcessingList);
        }

        /// <summary>
        /// Does nothing while the block selector form is closed. Otherwise it needs at least one
        /// DTM survey and a profile line; if either is missing, it shows an error and leaves the
        /// form's blocks unchanged.
        /// </summary>
        private void OnUpdateBlockSelector(EDigitizedLine? profileLineSelectedForProcessing, List<NMSVProfile> svProfilesSelectedForProcessingList)
        {
            if (_blockSelectorForm == null) return;

            var mdtmList = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
            if (mdtmList.Count <= 0)
            {
                IssueMissingDTMErrorMessage();
                return;
            }

            if (profileLineSelectedForProcessing == null)
            {
                IssueMissingLineProfileErrorMessage();
                return;
            }

            var svpBlockSelector = new SVPBlockSelector(_dataSourceList, mdtmList, svProfilesSelectedForProcessingList);

            // Copies the polyline points so block selection works on its own list.
            var profileToUse = new List<EVector3D>(profileLineSelectedForProcessing.m_Polyline.m_vPoints);

            // Blocks are collected along the line within the current profile width.
            var blocks = ((ISVPBlockSelector)svpBlockSelector).SelectBlocksFromProfileLine(profileToUse, _profileWidth_m);
            var colors = new List<Color>(blocks.Count);

            var fileList = GlobalSingleton.DataModel.getSelectables<DBSurveyFile>();
            foreach (var block in blocks)
            {
                var blockName = block.Name;
                // Looks for a survey file whose name equals the block name, ignoring case, and
                // takes that file's point colour. The colours list stays parallel to blocks by
                // index.
                var correspondingColor = fileList
                    .Where(f => string.Equals(f.GetName(), blockName, StringComparison.InvariantCultureIgnoreCase))
                    .Select(f => f.pointsColor)
                    .FirstOrDefault();

                // Without a matching file, FirstOrDefault gives the default Color, which is empty,
                // so white is used instead.
                if (correspondingColor.IsEmpty)
                {
                    correspondingColor = Color.White;
                }

                colors.Add(correspondingColor);
            }

            _blockSelectorForm?.UpdateBlocksForProfileLine(blocks, colors, profileLineSelectedForProcessing);
        }

        private static void IssueMissingDTMErrorMessage()
        {
            EMessageBox.ShowError("No valid DTM is available for selection of blocks", "Missing DTM");
        }

        private static void IssueMissingLineProfileErrorMessage()
        {
            var errorMessageBuilder = new StringBuilder();
            errorMessageBuilder.AppendLine("No profile line selected for block selection.");
            errorMessageBuilder.AppendLine("Please select or create a digitized profile line.");
            EMessageBox.ShowError(errorMessageBuilder.ToString(), "Missing line profile");
        }
        #endregion

        /// <summary>
        /// Clears the selected profiles and puts the new source in place of the old one in the
        /// shared list, then tells an open selector form about it.
        /// </summary>
        public void UpdateDataSource(ISVPDataSource newDataSource)
        {
            _nmProfilesSelectedForProcessingList.Clear();

            _dataSourceList.Clear();
            _dataSourceList.Add(newDataSource);
            _selectionForm?.UpdateDatasourceList(_dataSourceList);
        }

        public PaletteLegend? getPaletteLegend()
        {
            // Returns no legend while nothing is selected, so the sentinel extremes are never used
            // as labels.
            if (_nmProfilesSelectedForProcessingList.Count <= 0) return null;

            double min = _minProfileSoundVelocity_mps;
            double max = _maxProfileSoundVelocity_mps;
            var color_palette = GlobalSingleton.DataModel.getPalette(_paletteName).m_Palette.GetOrgColors();
            // One label is computed per palette colour, spanning the selected velocity range from
            // min to max.
            List<string> labels = LocalGeometry.calcLabels(min, max, color_palette.Length);

            return new PaletteLegend(GetLabel(), "Sound velocity [m/s]", color_palette, labels, false);
        }

        /// <summary>
        /// Deletes the view and clears the reference, so the next line profile command builds a new
        /// view.
        /// </summary>
        public void RemoveProfile(NMSVP2DProfile svp2DProfile)
        {
            svp2DProfile.Delete();
            _svp2DProfile = null;
        }
    }
}
