/*
 * Groups the survey observation nodes under a MOVE3 project node and creates new ones, either one
 * at a time through a setup dialog or in bulk from a geodetic network reader. Display settings for
 * statistics and error ellipses are held here and pushed to each NmSurveyObservation child by
 * UpdateDrawStatistics, after which all views are updated. Both creation paths go through
 * Move3ObservationNode: the project factory builds the MOVE3 observation,
 * CreateSurveyObservationNode wraps it by type, and names are set. The node is then added as a
 * child and given its project and stations through Initialize. The nested Move3ObservationSetup
 * backs the creation dialog and regenerates the observation name when the stations or the naming
 * scheme change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using CaltaTec;
using NaviModel.MOVE3.Helper;

using Alvetro.Common.MGeometry;
using Alvetro.GeodeticNetworks.Readers;


namespace NaviModel.MOVE3
{
   /// <summary>
   /// Tree node whose children are expected to be survey observations; it cannot be deleted itself,
   /// but its children can be removed.
   /// </summary>
   public class NmSurveyObservationManager : ENMSelectable
   {
      /// <summary>
      /// Type preselected in the creation dialog; it is overwritten with the type of each
      /// observation created and is written by Serialize.
      /// </summary>
      private SurveyObservation.ObservationType _m3ObservationType;

      private bool _bDrawErrorEllipseAxis;

      /// <summary>
      /// True while the non-modal scale slider window is open, so the grid's scale entry is
      /// read-only and does not compete with the slider.
      /// </summary>
      private bool _bErrorEllipseScalingPropertyIsReadonly;

      public bool _bShowNetworkGridLabels = true;

      private bool _bShowNetworkGridDirectionArrow = true;

      private bool _bDrawStatisticSymbolsForObservations = true;

      private int _iErrorEllipseScaleFactor = 1;

      /// <summary>
      /// Naming scheme chosen in the last accepted creation dialog, passed to the next dialog as
      /// its starting scheme.
      /// </summary>
      protected Move3ObservationSetup.NamingScheme _globalObservationNamingScheme = Move3ObservationSetup.NamingScheme.Default;

      public NmSurveyObservationManager()
      {
         EModel.Name = "Observations";
      }

      protected Move3Project GetProject()
      {
         // Needs an NmMove3Project ancestor; the MOVE3 project comes from that node.
         return getParent<NmMove3Project>().GetProject();
      }

      // ENMSelectable.
      public override string GetTypeName()
      {
         return s_GetTypeName();
      }

      public static string s_GetTypeName()
      {
         return "NmSurveyObservationManager";
      }

      // IGlobalHelp
      public override string GetHelpURL()
      {
         return string.Empty;
      }

      // ENMSelectable.
      public override void GetContextMenuItems(ToolStripItemCollection items)
      {
         // The base items come first, and OnContextMenuCommand relies on that order to map indexes
         // to this class's two commands.
         base.GetContextMenuItems(items);

         items.Add(new ToolStripSeparator());
         items.Add("New Observation...");
         
         items.Add(new ToolStripSeparator());
         items.Add("Error Ellipse Scaling...");
      }

      // ENMSelectable.
      public override int OnContextMenuCommand(int nIndex)
      {
         // The base handles its own items and returns the index shifted past them. Each check
         // below then post-decrements. For example, a returned 0 runs OnAddObservationPoint and
         // leaves -1, and a returned 1 fails the first check, drops to 0 and runs
         // OnScaleErrorEllipses.
         nIndex = base.OnContextMenuCommand(nIndex);

         if (nIndex-- == 0)
         {
            OnAddObservationPoint();
         }

         if (nIndex-- == 0)
         {
            OnScaleErrorEllipses();
         }

         return nIndex;
      }

      public SurveyObservation.ObservationType DefaultObservationType
      {
         get { return _m3ObservationType; }
         set { _m3ObservationType = value; }
      }

      // ENMSelectable.
      public override EBoundingBox GetBoundingBox()
      {
         EBoundingBox bb = new EBoundingBox();

         // Children that are not survey observations are skipped, so with no observations the box
         // stays as newly constructed.
         foreach (ESelectable selectable in m_Children)
         {
            NmSurveyObservation surveyObservation = selectable as NmSurveyObservation;
            if (surveyObservation != null)
            {
               bb.Add(surveyObservation.GetBoundingBox());
            }
         }

         return bb;
      }

      // ENMSelectable.
      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         base.GetDynamicGrid(dgc);

         dgc.addCategory("Display");

         // The second argument of each entry matches a property name on this class, which the grid
         // reads and writes.
         dgc.addBool("Show Network Grid Labels", "ShowNetworkGridLabels", "Toggle to true for display of observation labels for the entire survey grid based on created observations (default=false).");

         dgc.addBool("Show Direction Arrows", "ShowNetworkGridDirectionArrow", "Toggle to true for display of direction arrows (default=true).");

         dynamicEntry dynBool = dgc.addBool("Show Statistics", "DrawStatisticSymbolsForObservations", "Show statistics such as error ellipses when available for observations (default=true).");

         // The axis entry below is added only while statistics are shown, so changing this value
         // calls Refresh on this node.
         dynBool.onChanged += () => { Refresh(this); return; };

         if (DrawStatisticSymbolsForObservations == true)
         {
            dgc.addBool("Show Error Ellipse Axis", "DrawErrorEllipseAxis", "Show Major, Minor and Depth residual axis on the Error Ellipses (default=false).");
         }

         dgc.addCategory("Scaling");
         dynamicEntry dynIntErrorEllipseScale = dgc.addInt("Error Ellipse Scale Factor", "ErrorEllipseScaleFactor", "", 1, "Scale factor [1..100] applied to 3D display of observation error ellipse.");
         // Locked while the slider window from OnScaleErrorEllipses is open.
         dynIntErrorEllipseScale.setReadOnly(_bErrorEllipseScalingPropertyIsReadonly);
      }

      public bool ShowNetworkGridLabels
      {
         get { return _bShowNetworkGridLabels; }
         set { _bShowNetworkGridLabels = value; }
      }

      public bool ShowNetworkGridDirectionArrow
      {
         get { return _bShowNetworkGridDirectionArrow; }
         set { _bShowNetworkGridDirectionArrow = value; }
      }

      public bool DrawStatisticSymbolsForObservations
      {
         get { return _bDrawStatisticSymbolsForObservations; }

         set
         {
            _bDrawStatisticSymbolsForObservations = value;

            // Apply change
            UpdateDrawStatistics();
            // UpdateDrawStatistics only changes the child settings, so the views are updated as a
            // separate step.
            GlobalSingleton.updateAllViews();
         }
      }

      private void UpdateDrawStatistics()
      {
         foreach (var child in m_Children)
         {
            var surveyObservation = (child as NmSurveyObservation);
            if (surveyObservation != null)
            {
               // Each child receives all three settings together, so changing one setting resends
               // the other two unchanged.
               surveyObservation.SetDrawDrawStatisticSymbols(_bDrawStatisticSymbolsForObservations, _iErrorEllipseScaleFactor, _bDrawErrorEllipseAxis);
            }
         }
      }

      public int ErrorEllipseScaleFactor
      {
         get { return _iErrorEllipseScaleFactor; }

         set
         {
            // Values outside 0 to 100 are dropped without notice, and the previous factor and
            // drawing stay as they were.
            if (value >= 0 && value <= 100)
            {
               _iErrorEllipseScaleFactor = value;

               UpdateDrawStatistics();
               GlobalSingleton.updateAllViews();
            }
         }
      }

      public bool DrawErrorEllipseAxis
      {
         get { return _bDrawErrorEllipseAxis; }

         set
         {
            _bDrawErrorEllipseAxis = value;

            UpdateDrawStatistics();
            GlobalSingleton.updateAllViews();
         }
      }

      public void OnScaleErrorEllipses()
      {
         // The slider runs from 1 to 5000 and starts at the current factor.
         SliderWindow slidWin = new SliderWindow("Error Ellipse Scale Factor",
                                                 1, 5000, _iErrorEllipseScaleFactor, false, "x", 1.0);
         slidWin.onSliderValueChanged += (index, val) =>
         {
            // Writes the field directly, so slider values are not limited by the 0 to 100 check in
            // ErrorEllipseScaleFactor.
            _iErrorEllipseScaleFactor = val;
            
            UpdateDrawStatistics();
            GlobalSingleton.updateAllViews();
         };

         // Set before the window is shown and cleared in onClose, so the grid entry is locked only
         // while the window is open.
         _bErrorEllipseScalingPropertyIsReadonly = true;

         // Show is non-modal, so this method returns while the slider stays open and its handlers
         // keep updating the children.
         slidWin.Show(GlobalSingleton.MF);

         slidWin.onClose += () => 
         {
            _bErrorEllipseScalingPropertyIsReadonly = false;
            Refresh(this);
         };
      }

      // ENMSelectable.
      protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
      {
         pf.hasName = false;
      }

      // ESelectable.
      public override bool canBeDeleted()
      {
         return false;
      }

      // NmModelObject.
      protected override bool canRemoveChildren()
      {
         return true;
      }
      
      /// <summary>
      /// An observation links two stations, so the project must hold at least two NmSurveyPoint
      /// selectables.
      /// </summary>
      private bool CanAddObservation()
      {
         NmMove3Project nmMove3Project = getParent<NmMove3Project>();

         int nSelectables = nmMove3Project.getSelectables<NmSurveyPoint>().Count;

         if (nSelectables >= 2)
         {
            return true;
         }

         return false;
      }

      private void OnAddObservationPoint()
      {
         if (CanAddObservation() == false)
         {
            // The dialog is not opened, because Move3ObservationSetup starts with station indexes
            // 0 and 1 and needs two stations.
            EMessageBox.ShowError("Unable to add new observation. Each observation requires two Survey Points.",
                                  "Error adding Survey Observation");
            return;
         }

         AddNewObservation();
      }

      private string GetDefaultObservationPointName()
      {
         // Counts all children, so a manager holding three nodes proposes "Obs 4".
         int defaultObsCount = m_Children.Count + 1;
         return "Obs " + defaultObsCount.ToString("D");
      }

      public void AddNewObservation()
      {
         // Guid and name pairs for the station combos; their order sets the indexes stored by
         // Move3ObservationSetup.
         var surveyPointGuidNameList = getParent<NmMove3Project>().GetSurveyPointGuidNameList();

         Move3ObservationSetup obsSetup = new Move3ObservationSetup(GetDefaultObservationPointName(), _m3ObservationType, surveyPointGuidNameList, _globalObservationNamingScheme);

         AutoForm autoForm = new AutoForm(obsSetup, "New Observation", 300, false, null, null, 600);

         autoForm.HideResetButton();

         // The node is created only on OK, and the scheme used is kept as the starting scheme for
         // the next dialog.
         autoForm.onOkClick = (obsSetupIn) =>
         {
            Move3ObservationSetup obsSetup2 = (Move3ObservationSetup)obsSetupIn;

            OnNewObservationCreate(GetProject(), obsSetup2, this);

            _globalObservationNamingScheme = obsSetup2.DefaultNamingScheme;
         };

         autoForm.onClosing = (host, args) =>
         {
            Move3ObservationSetup obsSetup3 = (Move3ObservationSetup)host;

            // Compares station Guids, not names. Setting Cancel keeps the dialog open so the user
            // can pick a different station.
            if (obsSetup3.FromStationGuid == obsSetup3.ToStationGuid)
            {
               EMessageBox.ShowError("Identical Stations selected. An observation must be between two different stations.", "Invalid selection of Stations.");
               args.Cancel = true;
            }
         };

         autoForm.Width = 450;
         autoForm.ShowDialog(GlobalSingleton.MF);
      }

      private static void OnNewObservationCreate(Move3Project move3Project, Move3ObservationSetup obsSetup, NmSurveyObservationManager soManager)
      {
         SurveyMove3Factory factory = move3Project.GetMove3Factory();

         SurveyObservation.ObservationType obsType = obsSetup.ObservationType;

         // Stored before the sound velocity check, so the next dialog preselects this type even if
         // creation stops below.
         soManager.DefaultObservationType = obsType;

         NmSurveyObservation nmSurveyObs;

         if (obsType == SurveyObservation.ObservationType.LBLTravelTime)
         {
            var nmMove3Project = soManager.getParent<NmMove3Project>();

            // With no NmMove3Project ancestor the null-conditional result is null, the comparison
            // with false fails, and the check is skipped.
            if (nmMove3Project?.HasActiveSoundVelProvider() == false)
            {
               string obsTypeName = Move3Helper.GetEnumDescription<SurveyObservation.ObservationType>(obsType);
               EMessageBox.ShowError("Unable to create " + obsTypeName + " observation. No active sound velocity providers available.", "Error creating " + obsTypeName);
               return;
            }
         }

         nmSurveyObs = Move3ObservationNode(factory, obsType, obsSetup.ObservationName, obsSetup.FromStationName, obsSetup.ToStationName);

         // The node is added and selected before Initialize binds it to the project and its
         // stations.
         soManager.AddChild(nmSurveyObs);

         soManager.Select(nmSurveyObs);

         nmSurveyObs.Initialize(move3Project, obsSetup.FromStationName, obsSetup.ToStationName);
      }

      private static NmSurveyObservation CreateSurveyObservationNode(SurveyObservation obs, SurveyObservation.ObservationType obsType)
      {
         NmSurveyObservation nmSurveyObs = null;

         // Each cast assumes the factory returned the concrete observation class for obsType. Any
         // type not listed throws NotImplementedException.
         switch (obsType)
         {
            case SurveyObservation.ObservationType.TPSTotalStation:
               nmSurveyObs = new NmSurveyObservationTPSTotalStation((TPSTotalStationObservation)obs);
               break;

            case SurveyObservation.ObservationType.LBLDistance:
               nmSurveyObs = new NmAlvetroLblDistanceObservation((AlvetroLblDistanceObservation)obs);
               break;

            case SurveyObservation.ObservationType.LBLTravelTime:
               nmSurveyObs = new NmAlvetroLblTravelTimeObservation((AlvetroLblTravelTimeObservation)obs);
               break;

            default:
               throw new NotImplementedException(Enum.GetName(typeof(SurveyObservation.ObservationType), obsType) + " under implementation.");
         }

         return nmSurveyObs;
      }

      public List<Guid> GetSurveyPointGuidInUseByObservationsList()
      {
         List<Guid> surveyPointGuidInUse = new List<Guid>();

         // Every child is cast in the foreach, so a child of another type would throw
         // InvalidCastException. Distinct then merges Guids of stations shared by several
         // observations, so each point appears once.
         foreach (NmSurveyObservation nmSurveyObs in m_Children)
         {
            surveyPointGuidInUse.AddRange(nmSurveyObs.GetSurveyPointGuidList());
         }

         return surveyPointGuidInUse.Distinct().ToList();
      }

      // ESelectable.
      public override void Serialize(ESerializer ser)
      {
         base.Serialize(ser);

         // Only the default type and the two grid flags are written here; the statistics, axis and
         // scale settings are not.
         ser.SerializeEnum(ref _m3ObservationType, "DefaultObservationType", SurveyObservation.ObservationType.TPSTotalStation);

         ser.SerializeBool(ref _bShowNetworkGridLabels, "ShowNetworkGridLabels", false);
         ser.SerializeBool(ref _bShowNetworkGridDirectionArrow, "ShowNetworkGridDirectionArrow", true);
      }

      public void AddSurveyObservationsToProject(Move3Project m3Project)
      {
         // Each observation adds itself to the given MOVE3 project; children of other types are
         // skipped.
         foreach (ESelectable selectable in m_Children)
         {
            if (selectable is NmSurveyObservation)
            {
               NmSurveyObservation surveyObs = (NmSurveyObservation)selectable;

               surveyObs.AddToProject(m3Project);
            }
         }
      }

      public override void DrawGL(GLParameters Glp)
      {
         base.DrawGL(Glp);
      }

      public override void DrawTransparentGL(GLParameters Glp)
      {
         base.DrawTransparentGL(Glp);
      }

      public void RefreshStatistics()
      {
         // Children that are not NmSurveyObservation are skipped.
         foreach (ESelectable selectable in m_Children)
         {
            if (selectable is NmSurveyObservation)
            {
               NmSurveyObservation surveyObs = (NmSurveyObservation)selectable;

               surveyObs.RefreshStatistics();
            }
         }
      }

      public void ImportGeodeticNetwork(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
      {
         var nmMove3Project = getParent<NmMove3Project>();
         var surveyPointsMgr = nmMove3Project.getChild<NmSurveyPointManager>();

         bool promptUserForMeasurements = true;

         // One entry per from, to and name combination found for the named project; each entry
         // becomes at most one observation.
         List<(string fromPointName, string toPointName, string obsName)> distinctList = networkReader.GetDistinctObservationsFrom(projectName);

         // An empty list only shows an information message and ends the import.
         if (distinctList.Count <= 0)
         {
            EMessageBox.Show("The Geodetic Network source file " + networkReader.GetAutoHostUISettings().ReaderSource + " contains " + distinctList.Count.ToString() + 
                             " observations. No observations can be imported from " + projectName + ".",
                            "Automatic import of observations and measurements from " + projectName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Question);
            return;
         }
         else
         {
            var dlgAnswer = EMessageBox.Show("The Geodetic Network source file " + networkReader.GetAutoHostUISettings().ReaderSource + " contains " + distinctList.Count.ToString() + 
                                             " observations. Do you want to automatically import all observations with first measurement selected only?",
                                             "Automatic import of observations and measurements from " + projectName,
                                             MessageBoxButtons.YesNoCancel,
                                             MessageBoxIcon.Question);

            // Cancel stops before any node is created. Yes imports the first measurement of each
            // pair without prompting, and No opens a measurement dialog for each pair.
            if (dlgAnswer == DialogResult.Cancel)
            {
               // Skip all import and return!
               return;
            }

            if (dlgAnswer == DialogResult.Yes)
            {
               promptUserForMeasurements = false;
            }
         }

         foreach ((string fromPointName, string toPointName, string obsName) in distinctList)
         {
            SurveyMove3Factory factory = GetProject().GetMove3Factory();

            // Determine observation type.
            SurveyObservation.ObservationType obsType = SurveyObservation.ObservationType.LBLTravelTime;

            if (obsType == SurveyObservation.ObservationType.LBLTravelTime)
            {
               if (nmMove3Project?.HasActiveSoundVelProvider() == false)
               {
                  string obsTypeName = Move3Helper.GetEnumDescription<SurveyObservation.ObservationType>(obsType);
                  EMessageBox.ShowError("Unable to create " + obsTypeName + " observation. No active sound velocity providers available.", "Error creating " + obsTypeName);
                  // Ends the whole import, and observations already created from earlier pairs
                  // stay as children.
                  return;
               }
            }

            IGeodeticNetworkObservations observations = networkReader.GetNetworkObservations(fromPointName, toPointName);

            // Index 0, the first measurement, is used unless the user picks others in the dialog.
            List<int> measurementIdxList = new List<int>() { 0 };

            if (promptUserForMeasurements == true)
            {
               // Create dialog for user to specify measurements to import for the selected Observation.
               var dlg = new NmSurveyObservationMeasurementDlg(observations.ObservationList, measurementIdxList);

               // The range option follows the manager's stored default type, not obsType.
               dlg.UseRange = _m3ObservationType == SurveyObservation.ObservationType.LBLDistance;
               string dlgHeader = "Measurements for " + fromPointName + "->" + toPointName;

               var autoForm = new AutoForm(dlg, dlgHeader, 400, false, null, null, 600);
               autoForm.onClosing += (host, args) =>
               {
                  NmSurveyObservationMeasurementDlg measurementDlg = (NmSurveyObservationMeasurementDlg)host;

                  // An empty selection cancels the close, so the dialog can only be accepted with
                  // at least one measurement.
                  if (measurementDlg.GetSelectedList().Count <= 0)
                  {
                     EMessageBox.ShowError("No measurements selected. One or more measurements must be selected.", "Measurement Error");
                     args.Cancel = true;
                  }
               };

               // Hide the reset button in Observation Measurement Dialog.
               autoForm.HideResetButton();

               if (autoForm.ShowDialog(GlobalSingleton.MF) == false)
               {
                  // Closing the dialog without accepting skips this pair, and the loop moves on to
                  // the next one.
                  continue;
               }

               // Copied so the list keeps the accepted selection apart from the dialog object.
               measurementIdxList = new List<int>(dlg.GetSelectedList());
            }

            // Create observation node.
            NmSurveyObservation nmSurveyObs = Move3ObservationNode(factory, obsType, obsName, fromPointName, toPointName);

            // Add observation Node to Manager Node.
            AddChild(nmSurveyObs);

            // Initialize reference to stations and the NmMove3Project.
            nmSurveyObs.Initialize(GetProject(), fromPointName, toPointName);

            // Add one or more Measurements for the Observation.
            nmSurveyObs.AddGeodeticNetworkMeasurements(observations.ObservationList, measurementIdxList, GetProject());
         }
      }

      /// <summary>
      /// Builds and names the node but does not add it to the tree or call Initialize; callers do
      /// both.
      /// </summary>
      private static NmSurveyObservation Move3ObservationNode(SurveyMove3Factory factory, SurveyObservation.ObservationType obsType, string obsName, string obsFrom, string obsTo)
      {
         SurveyObservation obs = factory.CreateMove3Observation(obsType);

         NmSurveyObservation nmSurveyObs = CreateSurveyObservationNode(obs, obsType);

         nmSurveyObs.ObservationName = obsName;
         nmSurveyObs.FromPointName = obsFrom;
         nmSurveyObs.ToPointName = obsTo;

         return nmSurveyObs;
      }

      /// <summary>
      /// Dialog host for creating an observation. It holds the chosen type, station indexes and
      /// name, and is read back after OK by OnNewObservationCreate.
      /// </summary>
      public class Move3ObservationSetup : AutoForm.Host
      {
         public enum NamingScheme
         {
            Default = 1,
            FromToArrow = 2
         }

         /// <summary>
         /// Name passed in by the caller, restored whenever the Default scheme is applied.
         /// </summary>
         private string _observationNameDefault;
         private string _observationName;

         private SurveyObservation.ObservationType _observationType;

         /// <summary>
         /// Each station Guid is paired with its display name. The two indexes below point into
         /// this list and into _stations, which holds the same names in the same order.
         /// </summary>
         private List<Tuple<Guid, string>> _stationList;

         private int _fromStationNameIdx;
         private int _toStationNameIdx;

         private List<string> _observationTypesStrList;

         private List<string> _stations;

         /// <summary>
         /// Set on each ExposeGui pass when either station index changed, so the name is
         /// regenerated for the new stations.
         /// </summary>
         private bool _forceNameUpdating = false;

         private bool _obsNamingSchemeIsDirty = false; // did we just change the FromStationName and ToStationName? (=> the auto generated title needs to be updated.)

         private NamingScheme _obsNamingScheme = NamingScheme.Default;

         public Move3ObservationSetup(string observationName, SurveyObservation.ObservationType observationType, List<Tuple<Guid, string>> stationList, NamingScheme globalObservationNamingScheme)
         {
            _observationNameDefault = observationName;
            _observationName = observationName;

            _observationType = observationType;

            _stationList = stationList;

            // Starts with the first two stations, which needs a list of at least two entries.
            _fromStationNameIdx = 0;
            _toStationNameIdx = 1;

            _observationTypesStrList = Move3Helper.GetEnumDescriptionList<SurveyObservation.ObservationType>();

            _stations = _stationList.Select(x => x.Item2).ToList();

            _obsNamingScheme = globalObservationNamingScheme;
            // Marked dirty so the first UpdateSettingsFromGui applies the scheme passed in,
            // replacing the default name if that scheme is FromToArrow.
            _obsNamingSchemeIsDirty = true;
         }

         public string ObservationName
         {
            get { return _observationName; }
         }

         public SurveyObservation.ObservationType ObservationType
         {
            get { return _observationType; }
         }

         public string FromStationName
         {
            get { return _stationList[_fromStationNameIdx].Item2; }
         }

         public Guid FromStationGuid
         {
            get { return _stationList[_fromStationNameIdx].Item1; }
         }

         public string ToStationName
         {
            get { return _stationList[_toStationNameIdx].Item2; }
         }

         public Guid ToStationGuid
         {
            get { return _stationList[_toStationNameIdx].Item1; }
         }

         public void ExposeGui(AutoControl.Handler v)
         {
            // Name and type are edited through local copies and written back only in
            // UpdateSettingsFromGui. The station indexes are edited in place.
            string observationNameStr = _observationName;
            string currentObservationStr = Move3Helper.GetEnumDescription<SurveyObservation.ObservationType>(_observationType);

            v.String("Name", ref observationNameStr, null, true, null, true);

            v.Combo("Type", ref currentObservationStr, _observationTypesStrList, null, false, null, true, true);

            int fromIdxOrg = _fromStationNameIdx;
            int toIdxOrg = _toStationNameIdx;

            v.Combo("From Station", ref _fromStationNameIdx, _stations);

            v.Combo("To Station", ref _toStationNameIdx, _stations);

            // The indexes are compared before and after the combos to find whether either station
            // changed on this pass.
            _forceNameUpdating = StationSelectionHasChanged(fromIdxOrg, toIdxOrg, _fromStationNameIdx, _toStationNameIdx);

            // The button label shows the name the From-To scheme would produce for the current
            // stations.
            v.Buttons("Naming Scheme", new string[] { "Use naming scheme: " + GenerateObsNameFromToScheme(), "Restore to default" }, OnClickAction);

            UpdateSettingsFromGui(currentObservationStr, observationNameStr);
         }

         private static bool StationSelectionHasChanged(int fromIdxOrg, int toIdxOrg, int fromStationNameIdx, int toStationNameIdx)
         {
            // True when either the From or the To index differs from its value before the combos.
            return ((fromIdxOrg == fromStationNameIdx) && (toIdxOrg == toStationNameIdx)) == false;
         }

         private void UpdateSettingsFromGui(string currentObservationStr, string observationNameStr)
         {
            _observationType = Move3Helper.GetEnumValueFromDescription<SurveyObservation.ObservationType>(currentObservationStr);

            // A name typed by the user is kept unless the scheme is dirty or the stations changed.
            _observationName = observationNameStr;

            if (!_obsNamingSchemeIsDirty && !_forceNameUpdating)
               return;

            //Refresh display depending on options selected.
            if (_obsNamingScheme == NamingScheme.FromToArrow)
            {
               // For example, stations "A" and "B" give "A->B".
               _observationName = GenerateObsNameFromToScheme();

               _obsNamingSchemeIsDirty = false;
            }

            if (_obsNamingScheme == NamingScheme.Default)
            {
               // Under Default, changing either station also resets the name to the one passed in,
               // such as "Obs 4", replacing any typed name.
               _observationName = _observationNameDefault;

               _obsNamingSchemeIsDirty = false;
            }
         }

         private void OnClickAction(int btnIdx)
         {
            // Button 0 picks the From-To scheme and button 1 restores the default. Both mark the
            // scheme dirty, so the next UpdateSettingsFromGui rewrites the name.
            if (btnIdx == 0)
            {
               _obsNamingScheme = NamingScheme.FromToArrow;
               _obsNamingSchemeIsDirty = true;
            }

            if (btnIdx == 1)
            {
               _obsNamingScheme = NamingScheme.Default;
               _obsNamingSchemeIsDirty = true;
            }
         }

         private string GenerateObsNameFromToScheme()
         {
            return FromStationName + "->" + ToStationName;
         }

         public NamingScheme DefaultNamingScheme
         {
            // Read after OK so the manager can start the next dialog with the same scheme.
            get { return _obsNamingScheme; }
         }
      }
   }
}
