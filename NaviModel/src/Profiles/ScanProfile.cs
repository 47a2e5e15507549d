/*
 * Shows one scan at a time from a selected survey's two-head scan data as a cross profile,
 * optionally with neighbouring scans, and lets the user filter which scans are selectable by scan
 * count, distance, KP or time. A ScanProfileCache built for the selected survey supplies
 * m_vIndexCacheList, whose entries carry block id, time, distance, KP and a selected flag; the
 * filter properties rebuild that list and push it to a docked ScanSetSelectorForm. SelectScan
 * loads full data for the chosen scan and its neighbours, and drawRawPoints plots them per profile
 * segment. OnTimer moves the camera to a newly chosen scan and, in the other direction,
 * soft-selects the scan nearest the camera target. Serialize stores the settings in the project
 * and writes the selection flags and the cache to side files, which Notify reloads and reapplies
 * by list position once a project load finishes.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static Alvetro.Utils.Extensions;
using NaviModel;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using static NaviModel.RawPointEater;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Profiles
{
	/// <summary>
	/// Profile that also serves the scan selector dialogue and the cross-profile analyzers. Its
	/// selection state lives in m_vIndexCacheList and m_iSelectedCacheIndexListItem, which most of
	/// the methods below read or change.
	/// </summary>
	public class ScanProfile : EProfile, ScanSetSelectorForm.IScanSelectProfile, CrossProfileAnalyzers.ProfileSet
	{
		/// <summary>
		/// Selection flag for one scan, keyed by its scan time. Lists of these are written to and
		/// read back from the scan set selection side file.
		/// </summary>
		[Serializable]
		public class ScanSetSelectionFlag
		{
			private bool m_bIsSelected;

			private DateTime m_ScanTime = DateTime.MinValue;

			public DateTime ScanTime
			{
				get
				{
					return m_ScanTime;
				}
				set
				{
					m_ScanTime = value;
				}
			}

			public bool IsSelected
			{
				get
				{
					return m_bIsSelected;
				}
				set
				{
					m_bIsSelected = value;
				}
			}

			public ScanSetSelectionFlag(DateTime scanDate, bool bSelected)
			{
				m_ScanTime = scanDate;
				m_bIsSelected = bSelected;
			}
		}

		/// <summary>
		/// UserDefined makes GetDynamicGridWrapper add Start and End entries for the active filter.
		/// The value is passed to the cache together with the range fields on every rebuild.
		/// </summary>
		public enum ScanRangeTypes
		{
			All,
			UserDefined
		}

		/// <summary>
		/// Picks which of the two heads the cache treats as master. Its integer value is passed to
		/// ScanProfileCache.SetMasterHead.
		/// </summary>
		public enum MasterSystem
		{
			[FriendlyName("Head 1")]
			Head1,
			[FriendlyName("Head 2")]
			Head2
		}

		/// <summary>
		/// Filter mode. It decides which step and range fields rebuild the index list, how the
		/// cache re-indexes, and which fields Serialize stores.
		/// </summary>
		public enum ScanAlignmentTypes
		{
			Scan,
			Distance,
			KP,
			Time
		}

		/// <summary>
		/// Gives the time range strings in the grid millisecond precision.
		/// </summary>
		public const string DateTimePickFormatString = "yyyy-MM-dd HH:mm:ss.fff";

		/// <summary>
		/// FirstScan and LastScan equal int.MinValue and int.MaxValue, the same values the
		/// scan-number range fields use as their unset defaults.
		/// </summary>
		public static int FirstScan = -2147483648;

		public static int LastScan = 2147483647;

		/// <summary>
		/// Index into m_vIndexCacheList of the scan currently shown. The navigation methods move it
		/// onto entries whose selected flag is set whenever such an entry exists in the search
		/// direction.
		/// </summary>
		private int m_iSelectedCacheIndexListItem;

		/// <summary>
		/// Set by SetRestriction. While it is non-null, GetSelectedProfiles and GetPreviewProfiles
		/// wrap each scan in a RestrictionProfile that uses _RestrictionDistance.
		/// </summary>
		private CurvedAxis _RestrictionLine;

		private double _RestrictionDistance;

		/// <summary>
		/// Weak reference written by the ScanAlignmentToSelectable setter. Only the getter's
		/// default branch reads it.
		/// </summary>
		private WeakReference refObj = new WeakReference(null);

		private List<DBSurvey> m_vSurveyList = new List<DBSurvey>();

		/// <summary>
		/// One entry for every scan in the cache, in the current filter order, each with its own
		/// selected flag. A position in this list is the index used by selection, navigation and
		/// the persisted flags.
		/// </summary>
		private List<ScanProfileCache.CacheIndexType> m_vIndexCacheList = new List<ScanProfileCache.CacheIndexType>();

		private ScanSetSelectorForm m_oScanSelectorForm;

		/// <summary>
		/// Replaced by a new instance whenever the survey changes or a cache is built or loaded, so
		/// code must read it through this field or GetScanProfileCache.
		/// </summary>
		private ScanProfileCache m_ScanProfileCache = new ScanProfileCache();

		private ScanRangeTypes m_scanRange;

		private ScanAlignmentTypes m_scanAlignment;

		/// <summary>
		/// Base path given to LoadFromPersistedCache and SaveToPersistedCache. Serialize sets it
		/// from the ProfilesManager folder and the stored cache file name.
		/// </summary>
		private string m_sCachePersistenceFileNameBaseFullPath = string.Empty;

		/// <summary>
		/// Counts cancelled "Select..." dialogs in AlignToString. While it equals 1, the next
		/// "Select..." assignment is swallowed.
		/// </summary>
		private int m_iAlignToStringFormCancelCount;

		public List<EVector3D> m_alignToLine_m;

		/// <summary>
		/// Set by Notify when a selection file was read after a project load. It tells the
		/// following block to reapply the saved flags, and that block clears it.
		/// </summary>
		private bool m_bInitializeScanProfileFromSerializer;

		/// <summary>
		/// Set when InitializeScanProfile loaded a persisted cache. It lets Notify run its
		/// post-construction block without waiting for OnCacheConstructed.
		/// </summary>
		private bool m_bInitializeScanProfileCacheLoadedFromSerializer;

		/// <summary>
		/// Neighbour scan counts. Their setters accept only 0 to 10.
		/// </summary>
		private int m_iScansToDisplayAfterSelected;

		private int m_iScansToDisplayBeforeSelected;

		/// <summary>
		/// One-shot guard for the MasterHead warning dialog, working the same way as
		/// m_iAlignToStringFormCancelCount.
		/// </summary>
		private int m_iMasterHeadShowWarningDlgCancelCount;

		private MasterSystem m_eMasterHead;

		/// <summary>
		/// Step sizes for the KP, Distance and Time filters. Each starts at 0, which the grid help
		/// describes as selecting all scans.
		/// </summary>
		private double m_dKPStep;

		private double m_dDistanceInMeterStep;

		private int m_iTimeInMsStep;

		private DBSurvey m_oSurveySelected;

		/// <summary>
		/// Set by a hard SelectScan. OnTimer consumes it by moving the camera target to
		/// m_vSelectedScanPosition and clearing it.
		/// </summary>
		private bool m_bSelectedScanPositionIsDirty;

		/// <summary>
		/// Last camera target accepted by CurrentTargetPositionHasMoved.
		/// </summary>
		private EVector3D m_vCurrentPosInCmLast = new EVector3D();

		/// <summary>
		/// Full data for the shown scan. It stays null until the first SelectScan, and until then
		/// drawRawPoints and the path builders return early.
		/// </summary>
		private ScanProfileCacheResult m_ScanProfileCacheSelectedScan;

		/// <summary>
		/// Rebuilt by drawRawPoints. For each head index it holds the points of the shown scan that
		/// count toward the cut line.
		/// </summary>
		private List<List<EVector3D>> m_vHeadTrackList = new List<List<EVector3D>>();

		/// <summary>
		/// Guards OnTimer against nested runs.
		/// </summary>
		private bool m_bOntimerUpdate;

		/// <summary>
		/// Holds "Nothing", "Active Runline" or "Object". AlignToString and m_alignToSelectable
		/// branch on these exact literals, so they must match wherever they are written.
		/// </summary>
		private string alignMode = "Active Runline";

		/// <summary>
		/// Holds the chosen alignment object weakly. If that object is collected, the getter
		/// returns null in Object mode.
		/// </summary>
		private WeakReference wrENMSelectable = new WeakReference(null);

		/// <summary>
		/// Full path of the selection-flag side file. Serialize sets it on both load and save.
		/// </summary>
		private string m_sScanSetSelectionFile = string.Empty;

		private List<ScanSetSelectionFlag> m_bScanSetSelectionFlagsList = new List<ScanSetSelectionFlag>();

		/// <summary>
		/// 14-digit id built from local time: four digits of year, then two each for month, day,
		/// hour, minute and second. It also names the selection file, and two profiles created in
		/// the same second get the same id.
		/// </summary>
		private string m_sGUID = NewDateTimeID();

		private bool m_bIncludeRejectedPointsInCutLine;

		/// <summary>
		/// Scan interval for the Scan filter. The setter accepts 1 to 1000.
		/// </summary>
		private int m_iEveryNthScan = 1;

		/// <summary>
		/// Range fields start at their type's minimum and maximum to mean unset. The public range
		/// getters replace those values with the first or last value from the index list the first
		/// time they are read.
		/// </summary>
		private int m_iScanNumberRangeBegin = int.MinValue;

		private int m_iScanNumberRangeEnd = int.MaxValue;

		private double m_dKpStepRangeBegin = double.MinValue;

		private double m_dKpStepRangeEnd = double.MaxValue;

		private double m_dDistanceInMeterStepRangeBegin = double.MinValue;

		private double m_dDistanceInMeterStepRangeEnd = double.MaxValue;

		private DateTime m_TimeInMsStepRangeBegin = DateTime.MinValue;

		private DateTime m_TimeInMsStepRangeEnd = DateTime.MaxValue;

		/// <summary>
		/// Colours use alpha 128, so neighbour scans draw half transparent over the profile.
		/// </summary>
		public Color m_ScansToDisplayAfterSelectedColour = Color.FromArgb(128, 196, 196, 196);

		public Color m_ScansToDisplayBeforeSelectedColour = Color.FromArgb(128, 128, 128, 128);

		private bool drawHead1 = true;

		public Color m_oMasterHeadColour = Color.Red;

		private bool drawHead2 = true;

		public Color m_oSlaveHeadColour = Color.Lime;

		/// <summary>
		/// Position of m_oSurveySelected in m_vSurveyList. It is -1 until resolved, and it is the
		/// value Serialize stores to pick the survey again on load.
		/// </summary>
		private int m_iSurveySelectedIndex = -1;

		/// <summary>
		/// Camera target that the next OnTimer applies after a hard selection, copied from the
		/// scan's centre position.
		/// </summary>
		private EVector3D m_vSelectedScanPosition = new EVector3D();

		/// <summary>
		/// Neighbour scans loaded by SelectScan, nearest first.
		/// </summary>
		private List<ScanProfileCacheResult> m_ScanProfileCacheSelectedBeforeList = new List<ScanProfileCacheResult>();

		private List<ScanProfileCacheResult> m_ScanProfileCacheSelectedAfterList = new List<ScanProfileCacheResult>();

		/// <summary>
		/// Hides the menu and drawing options this profile does not use, then builds a cache from
		/// the active survey.
		/// </summary>
		public ScanProfile()
		{
			init();
			InitializeScanProfile();
		}

		/// <summary>
		/// Zero-pads every component, so the result always has 14 digits.
		/// </summary>
		private static string NewDateTimeID()
		{
			DateTime now = DateTime.Now;
			return now.Year.ToString("0000") + now.Month.ToString("00") + now.Day.ToString("00") + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00");
		}

		/// <summary>
		/// Only a Delete closes and forgets the scan selector and the base frm window; other remove
		/// modes leave both open.
		/// </summary>
		public override void OnRemoved(RemoveEvents mode)
		{
			base.OnRemoved(mode);
			if (mode == RemoveEvents.Delete)
			{
				if (m_oScanSelectorForm != null)
				{
					m_oScanSelectorForm.Close();
				}
				if (frm != null)
				{
					frm.Close();
				}
				m_oScanSelectorForm = null;
				frm = null;
			}
		}

		/// <summary>
		/// Names the model and turns off thickness, point drawing and the point tools.
		/// </summary>
		private void init()
		{
			EModel.Name = "Scan Profile";
			m_bShowThicknessProperty = false;
			profile.ProfileOptions.m_Draw_02_Points = false;
			MenuSettings.IncludePointCleaningTool = false;
			MenuSettings.IncludePointsSettings = false;
			MenuSettings.IncludeDeletedSettings = false;
		}

		/// <summary>
		/// Builds a profile around a cache that already exists instead of creating one. When no
		/// surveys are loaded, only init runs.
		/// </summary>
		public ScanProfile(ScanProfileCache cache, int iSelectedSurveyIndex = -1)
		{
			init();
			m_vSurveyList = GetSurveyList(out int activeSurveyIndex);
			if (m_vSurveyList != null)
			{
				if (m_vSurveyList.Count > 0)
				{
					// Looks for the survey whose name matches the cache's survey name.
					string cache_surveyName = cache.GetSurveyName();
					foreach (DBSurvey vSurvey in m_vSurveyList)
					{
						if (vSurvey.GetName() == cache_surveyName)
						{
							m_oSurveySelected = vSurvey;
							break;
						}
					}
					// An in-range iSelectedSurveyIndex wins, then the active survey, then 0.
					// Example: with three surveys, index 5 and no active survey, activeSurveyIndex
					// is -1 and the result is 0.
					if (iSelectedSurveyIndex >= 0 && iSelectedSurveyIndex < m_vSurveyList.Count)
					{
						m_iSurveySelectedIndex = iSelectedSurveyIndex;
					}
					else
					{
						m_iSurveySelectedIndex = activeSurveyIndex;
					}
					if (m_iSurveySelectedIndex < 0)
					{
						m_iSurveySelectedIndex = 0;
					}
					m_oSurveySelected = m_vSurveyList[m_iSurveySelectedIndex];
					m_ScanProfileCache = cache;
					// Orders the index list by time with every scan selected, then opens the scan
					// selector.
					m_ScanProfileCache.ReIndexByTime(ref m_vIndexCacheList, bSelectAll: true);
					OnScanSelector(this, null);
				}
			}
		}

		/// <summary>
		/// Installs a new cache for the chosen survey. With bLoadFromPersistedCache it uses the
		/// survey index restored by Serialize and loads the saved cache, recording success for
		/// Notify; otherwise it initializes a fresh cache from the active survey and then calls
		/// Select(this).
		/// </summary>
		private void InitializeScanProfile(bool bLoadFromPersistedCache = false)
		{
			m_vSurveyList = GetSurveyList(out int activeSurveyIndex);
			if (m_vSurveyList.Count > 0)
			{
				ScanProfileCache scanProfileCache = new ScanProfileCache();
				if (bLoadFromPersistedCache)
				{
					if (m_vSurveyList.Count > m_iSurveySelectedIndex && m_iSurveySelectedIndex >= 0)
					{
						m_oSurveySelected = m_vSurveyList[m_iSurveySelectedIndex];
						m_bInitializeScanProfileCacheLoadedFromSerializer = scanProfileCache.LoadFromPersistedCache(m_sCachePersistenceFileNameBaseFullPath, m_oSurveySelected);
					}
				}
				else
				{
					// The stored index takes the active survey's index only while it is still
					// unset.
					if (m_iSurveySelectedIndex < 0)
					{
						m_iSurveySelectedIndex = activeSurveyIndex;
					}
					// Without an active survey, no Initialize call is made and an empty
					// ScanProfileCache is installed.
					if (m_vSurveyList.Count > activeSurveyIndex && activeSurveyIndex >= 0)
					{
						m_oSurveySelected = m_vSurveyList[activeSurveyIndex];
						scanProfileCache.Initialize(m_oSurveySelected, ref m_vIndexCacheList);
					}
				}
				m_ScanProfileCache = scanProfileCache;
				Select(this);
			}
		}

		/// <summary>
		/// Collects every DBSurvey among the data model's selectables. activeSurveyIndex is the
		/// position of the last active one, counted over all selectables, or -1 when none is
		/// active.
		/// </summary>
		public static List<DBSurvey> GetSurveyList(out int activeSurveyIndex)
		{
			activeSurveyIndex = -1;
			List<ENMSelectable> selectables = GlobalSingleton.DataModel.GetSelectables(typeof(DBSurvey));
			List<DBSurvey> list = new List<DBSurvey>();
			int selectableIndex = 0;
			foreach (ENMSelectable item in selectables)
			{
				if (item is DBSurvey dBSurvey)
				{
					list.Add(dBSurvey);
					if (dBSurvey.isActive())
					{
						activeSurveyIndex = selectableIndex;
					}
				}
				selectableIndex++;
			}
			return list;
		}

		/// <summary>
		/// Static type name that GetTypeName returns.
		/// </summary>
		public static string s_GetTypeName()
		{
			return "ScanProfile";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add(new ToolStripSeparator());
			// Opens the selector without keeping existing selections.
			items.Add("Scan Selector...", null, OnScanSelector);
		}

		private void OnScanSelector(object sender, EventArgs e)
		{
			LaunchScanSelector(bKeepExistingSelections: false);
		}

		/// <summary>
		/// Opens the docked selector only when surveys are loaded and the cache has finished
		/// building. Each other cache state shows a message, and an Initialized cache offers a
		/// rebuild. The form is created once and reused.
		/// </summary>
		private void LaunchScanSelector(bool bKeepExistingSelections = false)
		{
			if (GetSurveyList(out int _).Count <= 0)
			{
				Alvetro.Utils.EMessageBox.ShowError("Can not load Scan Selector - No survey files loaded.", "Scan Selector failure");
			}
			else if (m_ScanProfileCache.CacheConstructionFailure)
			{
				Alvetro.Utils.EMessageBox.ShowError("Failure occured while constructing Cache and Indexes! Please verify the NaviEdit database connection", "Cache and index failure");
			}
			else if (m_ScanProfileCache.CacheStatus == ScanProfileCache.ScanProfileCacheStates.CreationInProgress)
			{
				Alvetro.Utils.EMessageBox.ShowError("Construction of Cache and Indexes are still in progress. Please wait!", "Cache generation in progress");
			}
			else if (m_ScanProfileCache.CacheStatus == ScanProfileCache.ScanProfileCacheStates.Initialized)
			{
				// Show returns the index of the clicked button, so 0 means "Yes".
				if (Alvetro.Utils.EMessageBox.Show("Construction of Cache and Indexes has not been executed. Do you want to rebuild the Scan Profile cache?", "Cache not generated", "Yes|No", Alvetro.Utils.MessageIcon.Question) == 0)
				{
					InitializeScanProfile();
				}
			}
			else
			{
				if (m_oScanSelectorForm == null)
				{
					m_oScanSelectorForm = new ScanSetSelectorForm
					{
						ShowHint = DockState.DockRight
					};
				}
				// SetProfile runs before Show, so the form lists this profile's current index
				// entries when it appears.
				m_oScanSelectorForm.SetProfile(this, bKeepExistingSelections);
				DockPanel dockPanel = GlobalSingleton.MF.DockPanel;
				// Nothing is shown when the main form has no dock panel.
				if (dockPanel != null)
				{
					m_oScanSelectorForm.Show(dockPanel);
				}
			}
		}

		/// <summary>
		/// Lets an open selector refresh the profile name it displays.
		/// </summary>
		protected override void ProfileNameUpdated()
		{
			m_oScanSelectorForm?.ForceUpdate();
		}

		public override void OnF2Renamed(string newName)
		{
			ProfileNameUpdated();
		}

		/// <summary>
		/// The second argument of each entry names the member of this class that the grid reads and
		/// writes, so renaming a member requires renaming it here too. A change to "Align to" calls
		/// Select(this).
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Map View");
			dynamicEntry dynamicEntry = dgc.addList("Align to", "AlignToString", new string[3]
			{
				"Nothing",
				"Active Runline",
				"Select..."
			}, "Alignment for KP calculation (Default=Active Runline).");
			dynamicEntry.onChanged = (dynamicEntry.onChangedDel)Delegate.Combine(dynamicEntry.onChanged, (dynamicEntry.onChangedDel)delegate
			{
				Select(this);
			});
			dgc.addCategory("Scan Profile");
			dgc.addBool("Head 1", "drawHead1");
			dgc.addColor("Head 1 Colour", "head1Colour", "Set colour for head 1 points");
			dgc.addBool("Head 2", "drawHead2");
			dgc.addColor("Head 2 Colour", "head2Colour", "Set colour for head 2 points");
			// Values outside 0 to 10 are rejected by the property setters.
			dgc.addInt("Scans Before Selected", "ScansToDisplayBeforeSelected", "", 1.0, "Number of preceding scans to be shown in profile view (Default=0).");
			dgc.addColor("Scans Before Colour", "ScansToDisplayBeforeSelectedColour", "Set colour for all Scans fetched by the Scans Before Selected filter.");
			dgc.addInt("Scans After Selected", "ScansToDisplayAfterSelected", "", 1.0, "Number of subsequent scans to be shown in profile view (Default=0).");
			dgc.addColor("Scans After Colour", "ScansToDisplayAfterSelectedColour", "Set colour for all Scans fetched by the Scans After Selected filter.");
		}

		/// <summary>
		/// Rebuilds the index list and refreshes the selector, then calls Select(this).
		/// </summary>
		public ScanRangeTypes ScanRange
		{
			get
			{
				return m_scanRange;
			}
			set
			{
				m_scanRange = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		/// <summary>
		/// Re-indexes the cache in the new mode's order without selecting everything, then resets
		/// the selector's selections. Scan and Time both order by time.
		/// </summary>
		public ScanAlignmentTypes ScanAlignment
		{
			get
			{
				return m_scanAlignment;
			}
			set
			{
				switch (value)
				{
				case ScanAlignmentTypes.Scan:
					m_scanAlignment = value;
					m_ScanProfileCache.ReIndexByTime(ref m_vIndexCacheList, bSelectAll: false);
					ScanAlignmentToSelectable = null;
					break;
				case ScanAlignmentTypes.Distance:
					m_scanAlignment = value;
					m_ScanProfileCache.ReIndexByDistance(ref m_vIndexCacheList, bSelectAll: false);
					ScanAlignmentToSelectable = null;
					break;
				// KP needs an NMRunline to align to. If the alignment object is set but is not a
				// runline, the mode stays as it was and no message appears; only a missing object
				// shows the error.
				case ScanAlignmentTypes.KP:
					if (m_alignToSelectable != null)
					{
						if (m_alignToSelectable is NMRunline nMRunline)
						{
							m_scanAlignment = value;
							m_ScanProfileCache.ReIndexByKp(ref m_vIndexCacheList, nMRunline, bSelectAll: false);
						}
					}
					else
					{
						Alvetro.Utils.EMessageBox.ShowError("Unable to construct KP values as no Runline has been specified or activated. If a Runline has been loaded then make sure to activate it.", "No Runline Specified or Activated");
					}
					break;
				case ScanAlignmentTypes.Time:
					m_scanAlignment = value;
					m_ScanProfileCache.ReIndexByTime(ref m_vIndexCacheList, bSelectAll: false);
					ScanAlignmentToSelectable = null;
					break;
				}
				if (m_oScanSelectorForm != null)
				{
					m_oScanSelectorForm.SetProfile(this, bKeepExistingSelections: false);
				}
				Select(this);
			}
		}

		/// <summary>
		/// Grid value for "Align to". In Object mode the getter shows the object's label, or
		/// "Nothing" once that object has been collected.
		/// </summary>
		public string AlignToString
		{
			get
			{
				if (alignMode == "Object")
				{
					if (m_alignToSelectable != null)
					{
						return m_alignToSelectable.GetLabel();
					}
					return "Nothing";
				}
				return alignMode;
			}
			set
			{
				if (value == "Nothing")
				{
					alignMode = value;
					m_alignToSelectable = null;
				}
				// If the KP provider is a runline, pipe, digitized line or track, the
				// m_alignToSelectable setter switches alignMode to "Object". The getter then
				// returns that stored object instead of asking the data model again.
				if (value == "Active Runline")
				{
					alignMode = value;
					m_alignToSelectable = GetDataModel().GetKpProvider();
				}
				// Lists runlines, pipes, digitized lines and tracks. Example of the cancel guard:
				// a first cancel sets the count to 1; the next "Select..." raises it to 2 and
				// returns without a dialog; later ones open the dialog again.
				if (value == "Select...")
				{
					if (m_iAlignToStringFormCancelCount == 1)
					{
						m_iAlignToStringFormCancelCount++;
						return;
					}
					List<List<string>> rows = new List<List<string>>();
					List<ENMSelectable> candidates = new List<ENMSelectable>();
					foreach (ENMSelectable selectable in GetDataModel().getSelectables<ENMSelectable>())
					{
						string empty = string.Empty;
						// Later type checks overwrite earlier ones, so an object that matches
						// several types gets the label of the last match.
						if (selectable is NMRunline)
						{
							empty = "Runline";
						}
						if (selectable is EPipeLine)
						{
							empty = "Pipe";
						}
						if (selectable is EDigitizedLine)
						{
							empty = "Digitized Line";
						}
						if (selectable is ETrack)
						{
							empty = "Track";
						}
						if (!string.IsNullOrEmpty(empty))
						{
							rows.Add(new List<string>
							{
								empty,
								selectable.GetLabel()
							});
							// rows and candidates are filled in step, so the window's
							// selectedIndex indexes candidates directly.
							candidates.Add(selectable);
						}
					}
					Alvetro.Utils.ListSelectWindow listSelectWindow = new Alvetro.Utils.ListSelectWindow(new List<string>
					{
						"Type",
						"Object"
					}, rows, multiSelect: false, "Align to...", 0, ColumnHeaderAutoResizeStyle.ColumnContent);
					if (listSelectWindow.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
					{
						m_iAlignToStringFormCancelCount++;
						return;
					}
					alignMode = "Object";
					m_alignToSelectable = candidates[listSelectWindow.selectedIndex];
				}
				Select(this);
			}
		}

		/// <summary>
		/// Resolves the alignment object from alignMode: null, the data model's current KP
		/// provider, or the weakly held object.
		/// </summary>
		public ENMSelectable m_alignToSelectable
		{
			get
			{
				if (alignMode == "Nothing")
				{
					return null;
				}
				if (alignMode == "Active Runline")
				{
					return GetDataModel().GetKpProvider();
				}
				return wrENMSelectable.Target as ENMSelectable;
			}
			set
			{
				wrENMSelectable = new WeakReference(value);
				// Only the four supported types switch the mode to Object. Any other value is
				// stored weakly, but the mode is left unchanged.
				if (value is EPipeLine || value is EDigitizedLine || value is NMRunline || value is ETrack)
				{
					alignMode = "Object";
				}
			}
		}

		/// <summary>
		/// One method both loads and saves through ref arguments. The alignment is read or written
		/// before its step and range fields, so a load picks the matching block; only the current
		/// mode's fields are stored.
		/// </summary>
		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeBool(ref drawHead1, "DrawMasterHeadPoints");
			ser.SerializeBool(ref drawHead2, "DrawSlaveHeadPoints");
			ser.SerializeString(ref m_sGUID, "GUID", NewDateTimeID());
			ser.SerializeEnum(ref m_eMasterHead, "MasterSystem");
			ser.SerializeInt(ref m_iSurveySelectedIndex, "SurveySelectedIndex", 0);
			ser.SerializeEnum(ref m_scanAlignment, "ScanAlignment");
			if (m_scanAlignment == ScanAlignmentTypes.Scan)
			{
				ser.SerializeInt(ref m_iEveryNthScan, "ScanBasedEveryNthScan", 0);
				ser.SerializeInt(ref m_iScanNumberRangeBegin, "ScanBasedScanNumberRangeBegin", 0);
				ser.SerializeInt(ref m_iScanNumberRangeEnd, "ScanBasedScanNumberRangeEnd", 0);
			}
			if (m_scanAlignment == ScanAlignmentTypes.Distance)
			{
				ser.SerializeDouble(ref m_dDistanceInMeterStep, "DistanceBasedDistanceInMeterStep", 0.0);
				ser.SerializeDouble(ref m_dDistanceInMeterStepRangeBegin, "DistanceBasedDistanceInMeterStepRangeBegin", double.MinValue);
				ser.SerializeDouble(ref m_dDistanceInMeterStepRangeEnd, "DistanceBasedDistanceInMeterStepRangeEnd", double.MaxValue);
			}
			if (m_scanAlignment == ScanAlignmentTypes.KP)
			{
				ser.SerializeDouble(ref m_dKPStep, "KPBasedKPStep", 0.0);
				ser.SerializeDouble(ref m_dKpStepRangeBegin, "KPBasedKpStepRangeBegin", double.MinValue);
				ser.SerializeDouble(ref m_dKpStepRangeEnd, "KPBasedKpStepRangeEnd", double.MaxValue);
			}
			if (m_scanAlignment == ScanAlignmentTypes.Time)
			{
				ser.SerializeInt(ref m_iTimeInMsStep, "TimeBasedTimeInMsStep", 0);
				ser.SerializeDateTime(ref m_TimeInMsStepRangeBegin, "TimeBasedTimeInMsStepRangeBegin", DateTime.MinValue);
				ser.SerializeDateTime(ref m_TimeInMsStepRangeEnd, "TimeBasedTimeInMsStepRangeEnd", DateTime.MaxValue);
			}
			ser.SerializeInt(ref m_iScansToDisplayAfterSelected, "ScansToDisplayAfterSelected", 0);
			ser.SerializeColor(ref m_ScansToDisplayAfterSelectedColour, "ScansToDisplayAfterSelectedColour", Color.FromArgb(128, 196, 196, 196));
			ser.SerializeInt(ref m_iScansToDisplayBeforeSelected, "ScansToDisplayBeforeSelected", 0);
			ser.SerializeColor(ref m_ScansToDisplayBeforeSelectedColour, "ScansToDisplayBeforeSelectedColour", Color.FromArgb(128, 128, 128, 128));
			ser.SerializeColor(ref m_oMasterHeadColour, "MasterHeadColour", Color.Red);
			ser.SerializeColor(ref m_oSlaveHeadColour, "SlaveHeadColour", Color.Green);
			ser.SerializeBool(ref m_bIncludeRejectedPointsInCutLine, "IncludeRejectedPointsInCutLine");
			ser.SerializeBool(ref m_bDrawProfileNameOn3DProfile, "ShowProfileNameOn3DView");
			string cacheFileName = string.Empty;
			// A load reads only the two file names. Notify loads the selection file and the cache
			// later, when the project has finished loading.
			if (ser.IsLoading())
			{
				string loadedSelectionName = string.Empty;
				ser.SerializeString(ref loadedSelectionName, "ScanSetSelectionFile");
				m_sScanSetSelectionFile = Path.Combine(ProfilesManager.GetFolderPath(), loadedSelectionName + ProfilesManager.fileExtension);
				ser.SerializeString(ref cacheFileName, "CachePersistenceFileName");
				m_sCachePersistenceFileNameBaseFullPath = Path.Combine(ProfilesManager.GetFolderPath(), cacheFileName);
			}
			if (ser.IsSaving())
			{
				// A save rebuilds the flag list from the index list in its current order, so a
				// reload restores the flags by position.
				m_bScanSetSelectionFlagsList.Clear();
				string savedSelectionName = m_ScanProfileCache.GetSurveyName() + ".ScanProfileScanSelector." + m_sGUID;
				ser.SerializeString(ref savedSelectionName, "ScanSetSelectionFile");
				m_sScanSetSelectionFile = Path.Combine(ProfilesManager.GetFolderPath(), savedSelectionName + ProfilesManager.fileExtension);
				foreach (ScanProfileCache.CacheIndexType item in m_vIndexCacheList)
				{
					m_bScanSetSelectionFlagsList.Add(new ScanSetSelectionFlag(item.AbsTime, item.Selected));
				}
				// The cache file name is written and the cache is persisted only after the
				// selection file was saved successfully.
				if (SaveScanSetSelectionList(m_sScanSetSelectionFile, m_bScanSetSelectionFlagsList))
				{
					cacheFileName = m_ScanProfileCache.GetSurveyName() + ".ScanProfile";
					ser.SerializeString(ref cacheFileName, "CachePersistenceFileName");
					m_sCachePersistenceFileNameBaseFullPath = Path.Combine(ProfilesManager.GetFolderPath(), cacheFileName);
					m_ScanProfileCache.SaveToPersistedCache(m_sCachePersistenceFileNameBaseFullPath);
				}
			}
		}

		/// <summary>
		/// Binary layout: an Int32 count, then an Int64 tick value and a Boolean for each scan. An
		/// IOException is logged and returned as false.
		/// </summary>
		private bool SaveScanSetSelectionList(string sScanSetSelectionFile, List<ScanSetSelectionFlag> scanSetSelectionFlagsList)
		{
			try
			{
				using (Stream serializationStream = File.Open(sScanSetSelectionFile, FileMode.Create))
				using (BinaryWriter writer = new BinaryWriter(serializationStream))
				{
					writer.Write(scanSetSelectionFlagsList.Count);
					foreach (ScanSetSelectionFlag selectionFlag in scanSetSelectionFlagsList)
					{
						writer.Write(selectionFlag.ScanTime.Ticks);
						writer.Write(selectionFlag.IsSelected);
					}
				}
			}
			catch (IOException)
			{
				Alvetro.Utils.ECrashLog.sLogMessage("Failure saving scan set selections to file: " + sScanSetSelectionFile);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the layout written by SaveScanSetSelectionList. The caller's list is replaced only
		/// after every entry has passed the tick range check, so a bad file or one that ends early
		/// leaves it unchanged.
		/// </summary>
		private bool LoadScanSetSelectionList(string sScanSetSelectionFile, ref List<ScanSetSelectionFlag> scanSetSelectionFlagsList)
		{
			try
			{
				using (Stream serializationStream = File.Open(sScanSetSelectionFile, FileMode.Open))
				using (BinaryReader reader = new BinaryReader(serializationStream))
				{
					int count = reader.ReadInt32();
					List<ScanSetSelectionFlag> list = new List<ScanSetSelectionFlag>();
					for (int i = 0; i < count; i++)
					{
						long ticks = reader.ReadInt64();
						bool bSelected = reader.ReadBoolean();
						if (ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
						{
							Alvetro.Utils.ECrashLog.sLogMessage("Failure loading persisted scan set selections from file: " + sScanSetSelectionFile);
							return false;
						}
						list.Add(new ScanSetSelectionFlag(new DateTime(ticks), bSelected));
					}
					scanSetSelectionFlagsList = list;
				}
			}
			catch (IOException)
			{
				Alvetro.Utils.ECrashLog.sLogMessage("Failure loading persisted scan set selections from file: " + sScanSetSelectionFile);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Values outside 1 to 1000 are ignored, but Select(this) runs in every case.
		/// </summary>
		public int EveryNthScan
		{
			get
			{
				return m_iEveryNthScan;
			}
			set
			{
				if (value > 0 && value <= 1000)
				{
					m_iEveryNthScan = value;
					UpdateIndexCacheAndSelectDialogue();
				}
				Select(this);
			}
		}

		/// <summary>
		/// The getter turns the unset value into 1. The setter rejects values below 1 or above the
		/// stored end, which may still be int.MaxValue.
		/// </summary>
		public int ScanNumberRangeBegin
		{
			get
			{
				if (m_iScanNumberRangeBegin <= int.MinValue)
				{
					m_iScanNumberRangeBegin = 1;
				}
				return m_iScanNumberRangeBegin;
			}
			set
			{
				if (value > m_iScanNumberRangeEnd)
				{
					return;
				}
				if (value < 1)
				{
					return;
				}
				m_iScanNumberRangeBegin = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		/// <summary>
		/// The getter turns the unset value into the number of index entries; for example, with 500
		/// entries the end becomes 500.
		/// </summary>
		public int ScanNumberRangeEnd
		{
			get
			{
				if (m_iScanNumberRangeEnd >= int.MaxValue)
				{
					m_iScanNumberRangeEnd = m_vIndexCacheList.Count;
				}
				return m_iScanNumberRangeEnd;
			}
			set
			{
				if (value < m_iScanNumberRangeBegin)
				{
					return;
				}
				if (value < 1)
				{
					return;
				}
				m_iScanNumberRangeEnd = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		/// <summary>
		/// Rebuilds the list with the current filter. An open selector is refreshed only when the
		/// result has entries.
		/// </summary>
		private void UpdateIndexCacheAndSelectDialogue()
		{
			UpdateIndexCacheList(ref m_vIndexCacheList);
			if (m_vIndexCacheList.Count > 0 && m_oScanSelectorForm != null)
			{
				m_oScanSelectorForm.SetProfile(this, bKeepExistingSelections: false);
			}
		}

		/// <summary>
		/// Hands the active mode's step and range fields to the cache; the time range goes in as
		/// ticks. The raw fields are passed, so unset ranges arrive as their minimum and maximum
		/// values.
		/// </summary>
		private void UpdateIndexCacheList(ref List<ScanProfileCache.CacheIndexType> vIndexCacheList)
		{
			switch (ScanAlignment)
			{
			case ScanAlignmentTypes.Scan:
				m_ScanProfileCache.GetCacheIndxListSelect(ref vIndexCacheList, m_iEveryNthScan, ScanAlignment, m_scanRange, (long)m_iScanNumberRangeBegin, (long)m_iScanNumberRangeEnd);
				break;
			case ScanAlignmentTypes.KP:
				m_ScanProfileCache.GetCacheIndxListSelect(ref vIndexCacheList, m_dKPStep, ScanAlignment, m_scanRange, m_dKpStepRangeBegin, m_dKpStepRangeEnd);
				break;
			case ScanAlignmentTypes.Distance:
				m_ScanProfileCache.GetCacheIndxListSelect(ref vIndexCacheList, m_dDistanceInMeterStep, ScanAlignment, m_scanRange, m_dDistanceInMeterStepRangeBegin, m_dDistanceInMeterStepRangeEnd);
				break;
			case ScanAlignmentTypes.Time:
				m_ScanProfileCache.GetCacheIndxListSelect(ref vIndexCacheList, m_iTimeInMsStep, ScanAlignment, m_scanRange, m_TimeInMsStepRangeBegin.Ticks, m_TimeInMsStepRangeEnd.Ticks);
				break;
			}
		}

		/// <summary>
		/// Out-of-range values are ignored; accepted ones refresh the selection and repaint.
		/// </summary>
		public int ScansToDisplayAfterSelected
		{
			get
			{
				return m_iScansToDisplayAfterSelected;
			}
			set
			{
				if (value >= 0 && value <= 10)
				{
					m_iScansToDisplayAfterSelected = value;
					RefreshSelection();
				}
			}
		}

		public int ScansToDisplayBeforeSelected
		{
			get
			{
				return m_iScansToDisplayBeforeSelected;
			}
			set
			{
				if (value >= 0 && value <= 10)
				{
					m_iScansToDisplayBeforeSelected = value;
					RefreshSelection();
				}
			}
		}

		/// <summary>
		/// A change requires a cache rebuild and closes the selector. ShowWarning returns 1 for
		/// "No"; a refusal bumps the guard, so while it equals 1 the next differing assignment is
		/// dropped without asking.
		/// </summary>
		public MasterSystem MasterHead
		{
			get
			{
				return m_eMasterHead;
			}
			set
			{
				if (value == m_eMasterHead)
				{
					return;
				}
				if (m_iMasterHeadShowWarningDlgCancelCount == 1)
				{
					m_iMasterHeadShowWarningDlgCancelCount++;
					return;
				}
				if (Alvetro.Utils.EMessageBox.ShowWarning("Operation require cache regeneration and shutdown of the Scan Selector dialogue. Do you really want to change Master reference?", "Change master", "Yes|No") == 1)
				{
					m_iMasterHeadShowWarningDlgCancelCount++;
					return;
				}
				m_eMasterHead = value;
				if (m_oScanSelectorForm != null)
				{
					m_oScanSelectorForm.Close();
					m_oScanSelectorForm = null;
				}
				// SetMasterHead runs on a pool thread that polls CacheStatus every 200 ms until
				// creation is no longer in progress. The continuation runs on the synchronization
				// context captured here, so this setter must run on the UI thread for the selector
				// to be reopened there.
				Task.Factory.StartNew(delegate
				{
					m_ScanProfileCache.SetMasterHead(ref m_vIndexCacheList, (int)m_eMasterHead);
					while (m_ScanProfileCache.CacheStatus == ScanProfileCache.ScanProfileCacheStates.CreationInProgress)
					{
						Application.DoEvents();
						Thread.Sleep(200);
					}
				}).ContinueWith(delegate
				{
					DockPanel mainDockPanel = GlobalSingleton.MF.DockPanel;
					if (mainDockPanel != null)
					{
						if (m_oScanSelectorForm == null)
						{
							m_oScanSelectorForm = new ScanSetSelectorForm();
							m_oScanSelectorForm.SetProfile(this, bKeepExistingSelections: false);
						}
						m_oScanSelectorForm.Show(mainDockPanel, DockState.DockRight);
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// Negative steps are ignored.
		/// </summary>
		public double KPStep
		{
			get
			{
				return m_dKPStep;
			}
			set
			{
				if (value >= 0.0)
				{
					m_dKPStep = value;
					UpdateIndexCacheAndSelectDialogue();
					Select(this);
				}
			}
		}

		/// <summary>
		/// The getter replaces the unset value with the first entry's KP, which needs a non-empty
		/// list because First throws on an empty one. The setter keeps begin strictly below end.
		/// </summary>
		public double KPStepRangeBegin
		{
			get
			{
				if (m_dKpStepRangeBegin <= double.MinValue)
				{
					m_dKpStepRangeBegin = m_vIndexCacheList.First().dKPAlongTrack;
				}
				return m_dKpStepRangeBegin;
			}
			set
			{
				if (value >= m_dKpStepRangeEnd)
				{
					return;
				}
				m_dKpStepRangeBegin = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		public double KPStepRangeEnd
		{
			get
			{
				if (m_dKpStepRangeEnd >= double.MaxValue)
				{
					m_dKpStepRangeEnd = m_vIndexCacheList.Last().dKPAlongTrack;
				}
				return m_dKpStepRangeEnd;
			}
			set
			{
				if (value <= m_dKpStepRangeBegin)
				{
					return;
				}
				m_dKpStepRangeEnd = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		/// <summary>
		/// Negative distances are ignored. The range getters below follow the same first/last rule
		/// as the KP range, using dDistAlongTrack.
		/// </summary>
		public double DistanceInMeterStep
		{
			get
			{
				return m_dDistanceInMeterStep;
			}
			set
			{
				if (value >= 0.0)
				{
					m_dDistanceInMeterStep = value;
					UpdateIndexCacheAndSelectDialogue();
					Select(this);
				}
			}
		}

		public double DistanceInMeterStepRangeBegin
		{
			get
			{
				if (m_dDistanceInMeterStepRangeBegin <= double.MinValue)
				{
					m_dDistanceInMeterStepRangeBegin = m_vIndexCacheList.First().dDistAlongTrack;
				}
				return m_dDistanceInMeterStepRangeBegin;
			}
			set
			{
				if (value >= m_dDistanceInMeterStepRangeEnd)
				{
					return;
				}
				m_dDistanceInMeterStepRangeBegin = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		public double DistanceInMeterStepRangeEnd
		{
			get
			{
				if (m_dDistanceInMeterStepRangeEnd >= double.MaxValue)
				{
					m_dDistanceInMeterStepRangeEnd = m_vIndexCacheList.Last().dDistAlongTrack;
				}
				return m_dDistanceInMeterStepRangeEnd;
			}
			set
			{
				if (value <= m_dDistanceInMeterStepRangeBegin)
				{
					return;
				}
				m_dDistanceInMeterStepRangeEnd = value;
				UpdateIndexCacheAndSelectDialogue();
				Select(this);
			}
		}

		/// <summary>
		/// The grid shows seconds, while the step is stored as whole milliseconds. Example: 1.25 s
		/// becomes 1250 ms and reads back as 1.25. Convert.ToInt32 rounds halves to even, so 0.0005
		/// s becomes 0 ms.
		/// </summary>
		public double TimeInSecondsStep
		{
			get
			{
				return TimeInMsStep * 0.001;
			}
			set
			{
				if (value >= 0.0)
				{
					int timeInMsStep = Convert.ToInt32(value * 1000.0);
					TimeInMsStep = timeInMsStep;
					Select(this);
				}
			}
		}

		/// <summary>
		/// Negative values are ignored. Unlike the public setters, this one does not call Select.
		/// </summary>
		private int TimeInMsStep
		{
			get
			{
				return m_iTimeInMsStep;
			}
			set
			{
				if (!(value < 0.0))
				{
					m_iTimeInMsStep = value;
					UpdateIndexCacheAndSelectDialogue();
				}
			}
		}

		/// <summary>
		/// Text that DateTime.TryParse cannot read in the current culture is ignored.
		/// </summary>
		public string TimeInMsStepRangeBeginStr
		{
			get
			{
				return TimeInMsStepRangeBegin.ToString(DateTimePickFormatString);
			}
			set
			{
				if (DateTime.TryParse(value, out DateTime result))
				{
					TimeInMsStepRangeBegin = result;
					Select(this);
				}
			}
		}

		public string TimeInMsStepRangeEndStr
		{
			get
			{
				return TimeInMsStepRangeEnd.ToString(DateTimePickFormatString);
			}
			set
			{
				if (DateTime.TryParse(value, out DateTime result))
				{
					TimeInMsStepRangeEnd = result;
					Select(this);
				}
			}
		}

		/// <summary>
		/// The first read replaces the unset value with the first entry's time, so it needs a
		/// non-empty index list. The setter keeps begin strictly before end.
		/// </summary>
		private DateTime TimeInMsStepRangeBegin
		{
			get
			{
				if (m_TimeInMsStepRangeBegin == DateTime.MinValue)
				{
					m_TimeInMsStepRangeBegin = m_vIndexCacheList.First().AbsTime;
				}
				return m_TimeInMsStepRangeBegin;
			}
			set
			{
				if (!(value >= m_TimeInMsStepRangeEnd))
				{
					m_TimeInMsStepRangeBegin = value;
					UpdateIndexCacheAndSelectDialogue();
				}
			}
		}

		private DateTime TimeInMsStepRangeEnd
		{
			get
			{
				if (m_TimeInMsStepRangeEnd == DateTime.MaxValue)
				{
					m_TimeInMsStepRangeEnd = m_vIndexCacheList.Last().AbsTime;
				}
				return m_TimeInMsStepRangeEnd;
			}
			set
			{
				if (!(value <= m_TimeInMsStepRangeBegin))
				{
					m_TimeInMsStepRangeEnd = value;
					UpdateIndexCacheAndSelectDialogue();
				}
			}
		}

		/// <summary>
		/// These private colour properties exist only for the grid entries that name them.
		/// </summary>
		private Color ScansToDisplayAfterSelectedColour
		{
			get
			{
				return m_ScansToDisplayAfterSelectedColour;
			}
			set
			{
				m_ScansToDisplayAfterSelectedColour = value;
			}
		}

		private Color ScansToDisplayBeforeSelectedColour
		{
			get
			{
				return m_ScansToDisplayBeforeSelectedColour;
			}
			set
			{
				m_ScansToDisplayBeforeSelectedColour = value;
			}
		}

		private Color head1Colour
		{
			get
			{
				return m_oMasterHeadColour;
			}
			set
			{
				m_oMasterHeadColour = value;
			}
		}

		private Color head2Colour
		{
			get
			{
				return m_oSlaveHeadColour;
			}
			set
			{
				m_oSlaveHeadColour = value;
			}
		}

		/// <summary>
		/// Asks for confirmation; 1 means "No". It then builds a new cache for the chosen survey,
		/// applying the current master head before Initialize fills m_vIndexCacheList. FindIndex
		/// gives -1 if the survey is not in m_vSurveyList.
		/// </summary>
		public DBSurvey SurveySelected
		{
			get
			{
				return m_oSurveySelected;
			}
			set
			{
				if (value == null)
				{
					return;
				}
				if (Alvetro.Utils.EMessageBox.ShowWarning("New survey file " + value.ToString() + " selected. Scan cache will be recalculated and all existing sets of scan selections will be lost. Do you want to continue?", "Recalculation of Scan Cache", "Yes|No") == 1)
				{
					return;
				}
				m_oSurveySelected = value;
				m_iSurveySelectedIndex = m_vSurveyList.FindIndex((DBSurvey item) => item == m_oSurveySelected);
				ScanProfileCache scanProfileCache = new ScanProfileCache();
				scanProfileCache.SetMasterHead(ref m_vIndexCacheList, (int)m_eMasterHead);
				scanProfileCache.Initialize(m_oSurveySelected, ref m_vIndexCacheList);
				m_ScanProfileCache = scanProfileCache;
				Select(this);
			}
		}

		/// <summary>
		/// Returns the data model's track for Scan, Distance and Time and the KP provider for KP.
		/// refObj is read only for a value outside these four.
		/// </summary>
		public ENMSelectable ScanAlignmentToSelectable
		{
			get
			{
				switch (ScanAlignment)
				{
				case ScanAlignmentTypes.Scan:
					return GetDataModel().getTrack();
				case ScanAlignmentTypes.Distance:
					return GetDataModel().getTrack();
				case ScanAlignmentTypes.KP:
					return GetDataModel().GetKpProvider();
				case ScanAlignmentTypes.Time:
					return GetDataModel().getTrack();
				default:
					return refObj.Target as ENMSelectable;
				}
			}
			set
			{
				refObj = new WeakReference(value);
			}
		}

		/// <summary>
		/// Loads the full scan for the chosen entry plus up to the configured number of neighbours
		/// on each side. Neighbours are the adjacent list entries whether or not they are flagged,
		/// and the walk stops at the list ends. Example: selectedIndex 1 with three before loads
		/// only entry 0.
		/// </summary>
		public void SelectScan(ScanProfileCache.CacheIndexType cacheIndexItemSelected, int selectedIndex, bool bPerformSoftUpdate, out string statusLabel)
		{
			m_iSelectedCacheIndexListItem = selectedIndex;
			m_ScanProfileCacheSelectedScan = m_ScanProfileCache.GetFullScan(cacheIndexItemSelected, m_oSurveySelected);
			if (m_iScansToDisplayBeforeSelected > 0)
			{
				List<ScanProfileCacheResult> beforeScans = new List<ScanProfileCacheResult>();
				for (int i = 1; i <= m_iScansToDisplayBeforeSelected; i++)
				{
					int beforeIndex = selectedIndex - i;
					if (beforeIndex < 0 || beforeIndex > m_vIndexCacheList.Count - 1)
					{
						break;
					}
					ScanProfileCache.CacheIndexType beforeEntry = m_vIndexCacheList[beforeIndex];
					ScanProfileCacheResult beforeScan = m_ScanProfileCache.GetFullScan(beforeEntry, m_oSurveySelected);
					beforeScans.Add(beforeScan);
				}
				m_ScanProfileCacheSelectedBeforeList = beforeScans;
			}
			else if (m_ScanProfileCacheSelectedBeforeList.Count > 0)
			{
				// Drops stale neighbours when the count was set back to 0.
				m_ScanProfileCacheSelectedBeforeList = new List<ScanProfileCacheResult>();
			}
			if (m_iScansToDisplayAfterSelected > 0)
			{
				List<ScanProfileCacheResult> afterScans = new List<ScanProfileCacheResult>();
				for (int j = 1; j <= m_iScansToDisplayAfterSelected; j++)
				{
					int afterIndex = selectedIndex + j;
					if (afterIndex < 0 || afterIndex > m_vIndexCacheList.Count - 1)
					{
						break;
					}
					ScanProfileCache.CacheIndexType afterEntry = m_vIndexCacheList[afterIndex];
					ScanProfileCacheResult afterScan = m_ScanProfileCache.GetFullScan(afterEntry, m_oSurveySelected);
					afterScans.Add(afterScan);
				}
				m_ScanProfileCacheSelectedAfterList = afterScans;
			}
			else if (m_ScanProfileCacheSelectedAfterList.Count > 0)
			{
				m_ScanProfileCacheSelectedAfterList = new List<ScanProfileCacheResult>();
			}
			statusLabel = "Block:" + cacheIndexItemSelected.iNeBlockId + " Time:" + cacheIndexItemSelected.AbsTime.ToString(ScanProfileCache.TimeFormatString);
			// A soft update leaves the camera alone; a hard one queues a camera move for the next
			// OnTimer.
			if (!bPerformSoftUpdate)
			{
				m_vSelectedScanPosition.set(m_ScanProfileCacheSelectedScan.m_ScanProfileCenterPosition);
				m_bSelectedScanPositionIsDirty = true;
			}
		}

		/// <summary>
		/// Always runs the base timer first. With a camera move queued, it applies the move and
		/// returns true, skipping the selector sync and the visibility handling for that tick;
		/// otherwise it syncs the selector to the camera target.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			bool baseResult = base.OnTimer(ticks);
			if (m_bOntimerUpdate)
			{
				return baseResult;
			}
			try
			{
				m_bOntimerUpdate = true;
				if (m_bSelectedScanPositionIsDirty)
				{
					EVector3D camera_target_cm = new EVector3D(m_vSelectedScanPosition);
					GlobalSingleton.glp.Camera.SetTarget(camera_target_cm);
					m_bSelectedScanPositionIsDirty = false;
					return true;
				}
				UpdateScanSelectorand2DProfile(this, m_oScanSelectorForm);
			}
			finally
			{
				m_bOntimerUpdate = false;
			}
			// Reached only on ticks that passed the guard and did not move the camera.
			MainForm.handleSecondaryViewVisibility(this, m_oScanSelectorForm, "Scan Selector");
			return baseResult;
		}

		/// <summary>
		/// Example: with a stored position of 0 and a threshold of 0.1, a move to 0.06 is ignored
		/// and a move to 0.12 is accepted. Small steps therefore add up, because the stored
		/// position changes only when the threshold is exceeded.
		/// </summary>
		private bool CurrentTargetPositionHasMoved(EVector3D newPosInCm)
		{
			if (m_vCurrentPosInCmLast.Distance(newPosInCm) > 0.1)
			{
				m_vCurrentPosInCmLast.set(newPosInCm);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The move check runs first, so the stored position updates even while no selector is
		/// open. A hit soft-selects the nearest selected scan in the form without moving the
		/// camera.
		/// </summary>
		private void UpdateScanSelectorand2DProfile(ScanProfile scanProfile, ScanSetSelectorForm scanSelectorForm)
		{
			EVector3D eVector3D = new EVector3D(GlobalSingleton.glp.Camera.TargetENZ_cm);
			if (!CurrentTargetPositionHasMoved(eVector3D) || scanSelectorForm == null)
			{
				return;
			}
			int closestIndex = FindSelectedScanClosestToCurrentIndex(eVector3D, m_vIndexCacheList);
			if (!(0 > closestIndex || closestIndex >= m_vIndexCacheList.Count))
			{
				m_iSelectedCacheIndexListItem = closestIndex;
				scanSelectorForm.SoftSelectScanClosestTo(m_iSelectedCacheIndexListItem);
			}
		}

		/// <summary>
		/// Starts from the cache's nearest entry. If that entry is unselected, it walks to the
		/// nearest selected entry on each side, falling back to the start when a side has none,
		/// then picks the scan whose plane is horizontally closer to the position. Ties go to the
		/// following scan.
		/// </summary>
		private int FindSelectedScanClosestToCurrentIndex_unsafe(EVector3D currentPosInCm, List<ScanProfileCache.CacheIndexType> vIndexCacheList)
		{
			int cacheIndxListIndexClosestTo = m_ScanProfileCache.GetCacheIndxListIndexClosestTo(currentPosInCm);
			int resultIndex = cacheIndxListIndexClosestTo;
			if (cacheIndxListIndexClosestTo < 0)
			{
				return resultIndex;
			}
			if (vIndexCacheList[cacheIndxListIndexClosestTo].bSelected)
			{
				return resultIndex;
			}
			int prevIndex = resultIndex;
			int nextIndex = resultIndex;
			while (!vIndexCacheList[prevIndex].bSelected)
			{
				prevIndex--;
				if (prevIndex < 0)
				{
					prevIndex = resultIndex;
					break;
				}
			}
			while (!vIndexCacheList[nextIndex].bSelected)
			{
				nextIndex++;
				if (nextIndex >= vIndexCacheList.Count)
				{
					nextIndex = resultIndex;
					break;
				}
			}
			EVector3D currentPosInm = new EVector3D(currentPosInCm);
			EVector3D prevProjected = m_ScanProfileCache.GetFullScan(vIndexCacheList[prevIndex], m_oSurveySelected).m_ScanPlane.OrtogonalProjectionOntoPlane(currentPosInm);
			double a = currentPosInm.horizontalDistance(prevProjected);
			EVector3D nextProjected = m_ScanProfileCache.GetFullScan(vIndexCacheList[nextIndex], m_oSurveySelected).m_ScanPlane.OrtogonalProjectionOntoPlane(currentPosInm);
			double b = currentPosInm.horizontalDistance(nextProjected);
			resultIndex = ((!(a < b)) ? nextIndex : prevIndex);
			return resultIndex;
		}

		/// <summary>
		/// Any exception becomes -1, which callers treat as no match.
		/// </summary>
		private int FindSelectedScanClosestToCurrentIndex(EVector3D currentPosInCm, List<ScanProfileCache.CacheIndexType> vIndexCacheList)
		{
			try
			{
				return FindSelectedScanClosestToCurrentIndex_unsafe(currentPosInCm, vIndexCacheList);
			}
			catch (Exception)
			{
			}
			return -1;
		}

		/// <summary>
		/// Up moves to the next selected scan and Down to the previous one, with a hard update of
		/// the selector. Exceptions are swallowed and the base result is returned.
		/// </summary>
		public override bool OnKeyDown(KeyEventArgs e)
		{
			bool result = base.OnKeyDown(e);
			try
			{
				if (e.KeyData == Keys.Up || e.KeyData == Keys.Down)
				{
					int direction = 0;
					if (e.KeyData == Keys.Up)
					{
						direction++;
					}
					if (e.KeyData == Keys.Down)
					{
						direction--;
					}
					if (direction == 0)
					{
						return false;
					}
					int newIndex = m_iSelectedCacheIndexListItem;
					if (direction < 0)
					{
						newIndex = SelectPreviousScan();
					}
					if (direction > 0)
					{
						newIndex = SelectNextScan();
					}
					if (m_oScanSelectorForm != null)
					{
						m_oScanSelectorForm.UpdateSelection(newIndex, bSoftUpdate: false, bScrollTo: false);
					}
					Select(this);
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Draws only for this profile's own definition and only while the survey is visible. The
		/// DTM is drawn first if enabled, then the registered drawables with the current index,
		/// then the raw points on top.
		/// </summary>
		public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, profileDefinition profile)
		{
			if (!(profile.parent is ScanProfile))
			{
				return;
			}
			if (profile.parent != this)
			{
				return;
			}
			if (m_oSurveySelected == null || !m_oSurveySelected.m_bVisible)
			{
				return;
			}
			if (profile.drawDTM())
			{
				base.drawProfile(g, profile);
			}
			foreach (IProfileDraw m_ProfileDrawables in m_ProfileDrawablesList)
			{
				m_ProfileDrawables.Draw(g, profile, m_iSelectedCacheIndexListItem);
			}
			drawRawPoints(g, profile);
		}

		/// <summary>
		/// Draws for each segment: after scans, before scans, then the shown scan's master and
		/// slave heads as small squares. headTracks holds exactly two lists, so head indices must
		/// be 0 or 1.
		/// </summary>
		private void drawRawPoints(Alvetro.Utils.GraphicsWrapper g, profileDefinition profile)
		{
			if (m_ScanProfileCacheSelectedScan == null)
			{
				return;
			}
			List<List<EVector3D>> headTracks = new List<List<EVector3D>>();
			headTracks.Add(new List<EVector3D>());
			bool masterCutLineDone = false;
			headTracks.Add(new List<EVector3D>());
			bool slaveCutLineDone = false;
			bool showDeleted = profile.drawDeleted();
			// Any null along the survey, tree or database chain gives null here, which then falls
			// back to the placeholder name.
			string surveyFileName = m_oSurveySelected?.tree?.db?.getFileName(m_ScanProfileCacheSelectedScan.iFileBlockId);
			if (string.IsNullOrEmpty(surveyFileName?.Trim()))
			{
				surveyFileName = "Undefined Survey File";
			}
			profile.addLegend(new legendInfo(m_oMasterHeadColour, surveyFileName + " (Master)", profileDefinition.PointSymbol.Point));
			profile.addLegend(new legendInfo(m_oSlaveHeadColour, surveyFileName + " (Slave)", profileDefinition.PointSymbol.Point));
			Alvetro.Utils.GraphicsWrapper.GraphicsBrush graphicsBrush = g.CreateBrush(Color.White);
			int masterHead = m_ScanProfileCache.GetMasterHead();
			// The slave head index is derived from the master index that the cache reports.
			int slaveHeadIdxFromMaster = ScanProfileCache.GetSlaveHeadIdxFromMaster(masterHead);
			foreach (profileSegment segment in profile.segments)
			{
				if (segment == null)
				{
					continue;
				}
				EVector2D segmentBegin = segment.globalBegin;
				EVector2D globalEnd = segment.globalEnd;
				// A point counts for this segment only when its projection along the segment is
				// strictly between 0 and the length. Example: a segment from (0,0) to (10,0) gives
				// (4,3) an along value of 4, so it is drawn; (-1,2) gives -1, so it is skipped.
				double segmentLength = segmentBegin.Distance(globalEnd);
				EVector2D segmentDirection = (globalEnd - segmentBegin).normalize();
				Color afterColour = m_ScansToDisplayAfterSelectedColour;
				Color beforeColour = m_ScansToDisplayBeforeSelectedColour;
				graphicsBrush.Color = afterColour;
				foreach (ScanProfileCacheResult afterScan in m_ScanProfileCacheSelectedAfterList)
				{
					if (afterScan == null)
					{
						continue;
					}
					foreach (List<Tuple<DatabaseRecord, fullData, rawPointInfo>> afterHeadList in afterScan.m_vScanList)
					{
						foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> afterRecord in afterHeadList)
						{
							EVector3D afterPoint = new EVector3D(afterRecord.Item1.E_cm, afterRecord.Item1.N_cm, afterRecord.Item1.depth_cm);
							double afterAlong = segmentDirection.dot(new EVector2D(afterPoint) - segmentBegin);
							if (!(afterAlong <= 0.0) && !(afterAlong >= segmentLength))
							{
								profile.globalToLocalCoordinate(afterPoint.x, afterPoint.y, afterPoint.z, segment, out double x, out double y);
								g.FillRectangle(graphicsBrush, x - 1.5, y - 1.5, 2.0, 2.0);
							}
						}
					}
				}
				graphicsBrush.Color = beforeColour;
				foreach (ScanProfileCacheResult beforeScan in m_ScanProfileCacheSelectedBeforeList)
				{
					foreach (List<Tuple<DatabaseRecord, fullData, rawPointInfo>> beforeHeadList in beforeScan.m_vScanList)
					{
						foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> beforeRecord in beforeHeadList)
						{
							EVector3D beforePoint = new EVector3D(beforeRecord.Item1.E_cm, beforeRecord.Item1.N_cm, beforeRecord.Item1.depth_cm);
							double beforeAlong = segmentDirection.dot(new EVector2D(beforePoint) - segmentBegin);
							if (!(beforeAlong <= 0.0) && !(beforeAlong >= segmentLength))
							{
								profile.globalToLocalCoordinate(beforePoint.x, beforePoint.y, beforePoint.z, segment, out double x2, out double y2);
								g.FillRectangle(graphicsBrush, x2 - 1.5, y2 - 1.5, 2.0, 2.0);
							}
						}
					}
				}
				foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> masterRecord in m_ScanProfileCacheSelectedScan.m_vScanList[masterHead])
				{
					EVector3D masterPoint = new EVector3D(masterRecord.Item1.E_cm, masterRecord.Item1.N_cm, masterRecord.Item1.depth_cm);
					// The cut-line point lists are filled only during the first segment,
					// controlled by masterCutLineDone and slaveCutLineDone. Rejected points are added only when
					// IncludeRejectedPointsInCutLine is set.
					if (!masterCutLineDone && (!masterRecord.Item1.IsRejected || m_bIncludeRejectedPointsInCutLine))
					{
						headTracks[masterHead].Add(masterPoint);
					}
					double masterAlong = segmentDirection.dot(new EVector2D(masterPoint) - segmentBegin);
					if (!(masterAlong <= 0.0) && !(masterAlong >= segmentLength))
					{
						// Rejected points are skipped unless deleted points are shown, in which
						// case they use the deleted colour. The cut-line list was already filled
						// above, regardless of drawing.
						if (masterRecord.Item1.IsRejected)
						{
							if (!showDeleted)
							{
								continue;
							}
							graphicsBrush.Color = profile.ProfileOptions.m_DeletedPointColor;
						}
						else
						{
							graphicsBrush.Color = m_oMasterHeadColour;
						}
						profile.globalToLocalCoordinate(masterPoint.x, masterPoint.y, masterPoint.z, segment, out double x3, out double y3);
						if (drawHead1)
						{
							g.FillRectangle(graphicsBrush, x3 - 1.5, y3 - 1.5, 2.0, 2.0);
						}
					}
				}
				masterCutLineDone = true;
				foreach (Tuple<DatabaseRecord, fullData, rawPointInfo> slaveRecord in m_ScanProfileCacheSelectedScan.m_vScanList[slaveHeadIdxFromMaster])
				{
					EVector3D slavePoint = new EVector3D(slaveRecord.Item1.E_cm, slaveRecord.Item1.N_cm, slaveRecord.Item1.depth_cm);
					if (!slaveCutLineDone && (!slaveRecord.Item1.IsRejected || m_bIncludeRejectedPointsInCutLine))
					{
						headTracks[slaveHeadIdxFromMaster].Add(slavePoint);
					}
					double slaveAlong = segmentDirection.dot(new EVector2D(slavePoint) - segmentBegin);
					if (!(slaveAlong <= 0.0) && !(slaveAlong >= segmentLength))
					{
						if (slaveRecord.Item1.IsRejected)
						{
							if (!showDeleted)
							{
								continue;
							}
							graphicsBrush.Color = profile.ProfileOptions.m_DeletedPointColor;
						}
						else
						{
							graphicsBrush.Color = m_oSlaveHeadColour;
						}
						profile.globalToLocalCoordinate(slavePoint.x, slavePoint.y, slavePoint.z, segment, out double x4, out double y4);
						if (drawHead2)
						{
							g.FillRectangle(graphicsBrush, x4 - 1.5, y4 - 1.5, 2.0, 2.0);
						}
					}
				}
				slaveCutLineDone = true;
				// Reassigned after every segment, always to the same list object.
				m_vHeadTrackList = headTracks;
			}
		}

		/// <summary>
		/// Picks the path builder by the alignment object's type, checking runline, digitized line,
		/// track and pipe in that order. With no object, the path is empty; each builder sets
		/// legendTitle.
		/// </summary>
		public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
		{
			if (m_alignToSelectable is NMRunline nMRunline)
			{
				return GetSelectedScanProfilePath(nMRunline, ref xmin, ref xmax, out legendTitle);
			}
			if (m_alignToSelectable is EDigitizedLine eDigitizedLine)
			{
				return GetSelectedScanProfilePath(eDigitizedLine, ref xmin, ref xmax, out legendTitle);
			}
			if (m_alignToSelectable is ETrack eTrack)
			{
				return GetSelectedScanProfilePath(eTrack, ref xmin, ref xmax, out legendTitle);
			}
			if (m_alignToSelectable is EPipeLine ePipeLine)
			{
				return GetSelectedScanProfilePath(ePipeLine, ref xmin, ref xmax, out legendTitle);
			}
			return new List<EVector3D>();
		}

		/// <summary>
		/// Builds a straight two-point path across the shown scan: the centre plus and minus 1000
		/// times the vector from normal.hatcw(), with xmin and xmax fixed at -10 and 10. It returns
		/// an empty list when no scan is shown and null when a runline lookup fails.
		/// </summary>
		private List<EVector3D> GetSelectedScanProfilePath(NMRunline rln, ref double xmin, ref double xmax, out string sLegendTitle)
		{
			sLegendTitle = string.Empty;
			if (m_ScanProfileCacheSelectedScan == null)
			{
				return new List<EVector3D>();
			}
			double kpAlongTrack = m_vIndexCacheList[m_iSelectedCacheIndexListItem].dKPAlongTrack;
			sLegendTitle = "KP " + kpAlongTrack.ToString("F4");
			EVector3D centre = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_P);
			EVector3D normal = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_N);
			if (rln != null)
			{
				// The centre is scaled by 0.01 before the KP lookup, and the runline position is
				// scaled by 100 before the projection below. A return value of exactly 1E+300
				// makes the method return null.
				double planeKp = rln.PositionToKp(new EVector2D(centre * 0.01));
				if (planeKp == 1E+300)
				{
					return null;
				}
				// Samples 0.003 KP on each side of planeKp to get the runline's local direction.
				EVector3D behind = rln.KpToPosition(planeKp - 0.003);
				EVector3D atKp = rln.KpToPosition(planeKp);
				EVector3D ahead = rln.KpToPosition(planeKp + 0.003);
				if (behind == null)
				{
					return null;
				}
				if (atKp == null)
				{
					return null;
				}
				if (ahead == null)
				{
					return null;
				}
				EVector2D behind2D = new EVector2D(behind);
				new EVector2D(atKp);
				EVector2D ahead2D = new EVector2D(ahead);
				sLegendTitle = Alvetro.Utils.EUtil.FormatWithKPUnit(planeKp, 4, true);
				// Flips the normal when its horizontal part has a non-positive dot product with
				// the runline direction, so the two always agree in sign.
				if ((ahead2D - behind2D).dot(normal.x, normal.y) <= 0.0)
				{
					normal *= -1.0;
				}
				// Moves the centre to the runline position projected onto the scan plane. Its z
				// comes from the terrain at the scan plane's point when a terrain height is found.
				EVector3D runlinePos = rln.kpToPosition(planeKp, out EVector3D _);
				EVector3D projected = m_ScanProfileCacheSelectedScan.m_ScanPlane.OrtogonalProjectionOntoPlane(runlinePos * 100.0);
				if (EProfile.getTerrainZ(centre.x, centre.y, out double zHeight, 400.0))
				{
					projected.z = zHeight;
				}
				centre.set(projected);
			}
			EVector3D halfSpan = new EVector3D(normal.hatcw());
			halfSpan.Scale(1000.0);
			xmin = -10.0;
			xmax = 10.0;
			EVector3D negativeEnd = centre - halfSpan;
			EVector3D positiveEnd = centre + halfSpan;
			return new List<EVector3D>
			{
				negativeEnd,
				positiveEnd
			};
		}

		/// <summary>
		/// Works like the runline variant, but the centre is the first intersection of the
		/// digitized line with the scan plane, the span comes from n.hat(), and the endpoints come
		/// in the opposite order. Without an intersection, the scan plane's own point is kept.
		/// </summary>
		private List<EVector3D> GetSelectedScanProfilePath(EDigitizedLine dig, ref double xmin, ref double xmax, out string sLegendTitle)
		{
			sLegendTitle = string.Empty;
			if (m_ScanProfileCacheSelectedScan == null)
			{
				return new List<EVector3D>();
			}
			EVector3D centre = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_P);
			EVector3D n = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_N);
			if (dig != null)
			{
				List<EVector3D> list = new List<EVector3D>();
				dig.getPlaneIntersections(m_ScanProfileCacheSelectedScan.m_ScanPlane, list);
				if (list.Count > 0)
				{
					EVector3D projected = m_ScanProfileCacheSelectedScan.m_ScanPlane.OrtogonalProjectionOntoPlane(list[0]);
					if (EProfile.getTerrainZ(centre.x, centre.y, out double zHeight, 400.0))
					{
						projected.z = zHeight;
					}
					centre.set(projected);
				}
			}
			EVector3D halfSpan = new EVector3D(n.hat());
			halfSpan.Scale(1000.0);
			xmin = -10.0;
			xmax = 10.0;
			EVector3D negativeEnd = centre - halfSpan;
			EVector3D positiveEnd = centre + halfSpan;
			return new List<EVector3D>
			{
				positiveEnd,
				negativeEnd
			};
		}

		/// <summary>
		/// Same as the digitized-line variant, using the track's records as the line.
		/// </summary>
		private List<EVector3D> GetSelectedScanProfilePath(ETrack track, ref double xmin, ref double xmax, out string sLegendTitle)
		{
			sLegendTitle = string.Empty;
			if (m_ScanProfileCacheSelectedScan == null)
			{
				return new List<EVector3D>();
			}
			EVector3D centre = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_P);
			EVector3D n = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_N);
			if (track != null)
			{
				// Turns the track records into a digitized line, passing 0.1, so the same plane
				// intersection method applies.
				EDigitizedLine eDigitizedLine = new EDigitizedLine(from k in track.getRecords()
					select new EVector3D(k), 0.1);
				List<EVector3D> list = new List<EVector3D>();
				eDigitizedLine.getPlaneIntersections(m_ScanProfileCacheSelectedScan.m_ScanPlane, list);
				if (list.Count > 0)
				{
					EVector3D projected = m_ScanProfileCacheSelectedScan.m_ScanPlane.OrtogonalProjectionOntoPlane(list[0]);
					if (EProfile.getTerrainZ(centre.x, centre.y, out double zHeight, 400.0))
					{
						projected.z = zHeight;
					}
					centre.set(projected);
				}
			}
			EVector3D halfSpan = new EVector3D(n.hat());
			halfSpan.Scale(1000.0);
			xmin = -10.0;
			xmax = 10.0;
			EVector3D negativeEnd = centre - halfSpan;
			EVector3D positiveEnd = centre + halfSpan;
			return new List<EVector3D>
			{
				positiveEnd,
				negativeEnd
			};
		}

		/// <summary>
		/// Same as the digitized-line variant, intersecting the pipe's polyline with the scan
		/// plane.
		/// </summary>
		private List<EVector3D> GetSelectedScanProfilePath(EPipeLine pipe, ref double xmin, ref double xmax, out string sLegendTitle)
		{
			sLegendTitle = string.Empty;
			if (m_ScanProfileCacheSelectedScan == null)
			{
				return new List<EVector3D>();
			}
			EVector3D centre = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_P);
			EVector3D n = new EVector3D(m_ScanProfileCacheSelectedScan.m_ScanPlane.m_N);
			if (pipe != null)
			{
				List<EVector3D> list = new List<EVector3D>();
				pipe.m_polyline.PlaneIntersections(m_ScanProfileCacheSelectedScan.m_ScanPlane, list);
				if (list.Count > 0)
				{
					EVector3D projected = m_ScanProfileCacheSelectedScan.m_ScanPlane.OrtogonalProjectionOntoPlane(list[0]);
					if (EProfile.getTerrainZ(centre.x, centre.y, out double zHeight, 400.0))
					{
						projected.z = zHeight;
					}
					centre.set(projected);
				}
			}
			EVector3D halfSpan = new EVector3D(n.hat());
			halfSpan.Scale(1000.0);
			xmin = -10.0;
			xmax = 10.0;
			EVector3D negativeEnd = centre - halfSpan;
			EVector3D positiveEnd = centre + halfSpan;
			return new List<EVector3D>
			{
				positiveEnd,
				negativeEnd
			};
		}

		/// <summary>
		/// After a project load, loads the persisted cache and, if the side file exists and reads
		/// cleanly, marks the saved flags for reapplication. The block below runs on
		/// OnCacheConstructed or once a persisted cache has loaded.
		/// </summary>
		public override void Notify(ENMSelectable.NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
			{
				InitializeScanProfile(bLoadFromPersistedCache: true);
				if (File.Exists(m_sScanSetSelectionFile) && LoadScanSetSelectionList(m_sScanSetSelectionFile, ref m_bScanSetSelectionFlagsList))
				{
					m_bInitializeScanProfileFromSerializer = true;
				}
			}
			bool bKeepExistingSelections = false;
			if (nEvent == ENMSelectable.NotificationType.OnCacheConstructed || m_bInitializeScanProfileCacheLoadedFromSerializer)
			{
				try
				{
					if (m_bInitializeScanProfileFromSerializer)
					{
						// An empty list is first re-indexed in the saved mode with everything
						// selected, then filtered.
						if (m_vIndexCacheList == null || m_vIndexCacheList.Count <= 0)
						{
							switch (ScanAlignment)
							{
							case ScanAlignmentTypes.Time:
								GetScanProfileCache().ReIndexByTime(ref m_vIndexCacheList, bSelectAll: true);
								break;
							case ScanAlignmentTypes.Scan:
								GetScanProfileCache().ReIndexByTime(ref m_vIndexCacheList, bSelectAll: true);
								break;
							case ScanAlignmentTypes.Distance:
								GetScanProfileCache().ReIndexByDistance(ref m_vIndexCacheList, bSelectAll: true);
								break;
							case ScanAlignmentTypes.KP:
							{
								if (m_alignToSelectable is NMRunline runline)
								{
									m_ScanProfileCache.ReIndexByKp(ref m_vIndexCacheList, runline, bSelectAll: true);
								}
								break;
							}
							default:
								GetScanProfileCache().ReIndexByTime(ref m_vIndexCacheList, bSelectAll: true);
								break;
							}
							UpdateIndexCacheList(ref m_vIndexCacheList);
						}
						int count = m_bScanSetSelectionFlagsList.Count;
						// Flags are applied by position, and ScanTime is not compared. Entries
						// beyond the saved count keep their current flag.
						for (int scanIndex = 0; scanIndex < m_vIndexCacheList.Count; scanIndex++)
						{
							if (scanIndex < count)
							{
								m_vIndexCacheList[scanIndex].Selected = m_bScanSetSelectionFlagsList[scanIndex].IsSelected;
							}
						}
						bKeepExistingSelections = true;
					}
				}
				finally
				{
					// Both flags are cleared even on an exception, so a later notification does
					// not reapply the saved flags.
					m_bInitializeScanProfileFromSerializer = false;
					m_bInitializeScanProfileCacheLoadedFromSerializer = false;
				}
				// The selector is closed and reopened so it lists the new index list, keeping the
				// reapplied flags when there were any.
				if (m_oScanSelectorForm != null)
				{
					m_oScanSelectorForm.Close();
					m_oScanSelectorForm = null;
				}
				LaunchScanSelector(bKeepExistingSelections);
				// Calls onMoveTo from a pool thread after a 500 ms pause.
				Task.Factory.StartNew(delegate
				{
					Thread.Sleep(500);
					onMoveTo();
				});
			}
		}

		/// <summary>
		/// Returns a position among the selected entries only, not an index into m_vIndexCacheList;
		/// 0 when none is selected. Example: with flags [F,T,T] and entry 2 nearest the camera, the
		/// result is 1.
		/// </summary>
		public int GetIndexForProfileAroundCameraTarget()
		{
			List<EVector3D> list = (from x in m_vIndexCacheList.Where((ScanProfileCache.CacheIndexType x) => x.Selected)
				select m_ScanProfileCache.GetFullScanPositionByIndex(x.iPositionIndexInTrack, x.iBlockId)).ToList();
			if (list.Any())
			{
				int result = 0;
				double bestSquaredLength = double.MaxValue;
				EVector3D b = GlobalSingleton.glp.Camera.TargetENZ_cm * 0.01;
				for (int i = 0; i < list.Count; i++)
				{
					double squaredLength = (list[i] - b).SquaredLength;
					if (squaredLength < bestSquaredLength)
					{
						result = i;
						bestSquaredLength = squaredLength;
					}
				}
				return result;
			}
			return 0;
		}

		public string GetGUID()
		{
			return m_sGUID;
		}

		public EProfile GetProfile()
		{
			return this;
		}

		/// <summary>
		/// Rebuilds the list with the current filter and returns that same list instance. With
		/// bKeepOldSelection, the old flags are copied back only if the entry count did not change.
		/// </summary>
		public List<ScanProfileCache.CacheIndexType> GetCacheIndexList(out int iActiveIndex, bool bKeepOldSelection = false)
		{
			iActiveIndex = m_iSelectedCacheIndexListItem;
			List<bool> list = new List<bool>();
			if (bKeepOldSelection && m_vIndexCacheList != null)
			{
				list = m_vIndexCacheList.Select((ScanProfileCache.CacheIndexType t) => t.bSelected).ToList();
			}
			switch (ScanAlignment)
			{
			case ScanAlignmentTypes.Scan:
				m_ScanProfileCache.GetCacheIndxListSelect(ref m_vIndexCacheList, m_iEveryNthScan, ScanAlignment, m_scanRange, (long)m_iScanNumberRangeBegin, (long)m_iScanNumberRangeEnd);
				break;
			case ScanAlignmentTypes.KP:
				m_ScanProfileCache.GetCacheIndxListSelect(ref m_vIndexCacheList, m_dKPStep, ScanAlignment, m_scanRange, m_dKpStepRangeBegin, m_dKpStepRangeEnd);
				break;
			case ScanAlignmentTypes.Distance:
				m_ScanProfileCache.GetCacheIndxListSelect(ref m_vIndexCacheList, m_dDistanceInMeterStep, ScanAlignment, m_scanRange, m_dDistanceInMeterStepRangeBegin, m_dDistanceInMeterStepRangeEnd);
				break;
			case ScanAlignmentTypes.Time:
				m_ScanProfileCache.GetCacheIndxListSelect(ref m_vIndexCacheList, m_iTimeInMsStep, ScanAlignment, m_scanRange, m_TimeInMsStepRangeBegin.Ticks, m_TimeInMsStepRangeEnd.Ticks);
				break;
			}
			if (m_vIndexCacheList != null && bKeepOldSelection && list.Count == m_vIndexCacheList.Count)
			{
				for (int i = 0; i < m_vIndexCacheList.Count; i++)
				{
					m_vIndexCacheList[i].Selected = list[i];
				}
			}
			return m_vIndexCacheList;
		}

		public ScanProfileCache GetScanProfileCache()
		{
			return m_ScanProfileCache;
		}

		public ScanProfileCache GetScanProfileCache(out int iSurveySelectedIndex)
		{
			iSurveySelectedIndex = m_iSurveySelectedIndex;
			return m_ScanProfileCache;
		}

		/// <summary>
		/// Updates an open selector softly and repaints the profile window.
		/// </summary>
		public void RefreshSelection()
		{
			if (m_oScanSelectorForm != null)
			{
				m_oScanSelectorForm.UpdateSelection(m_iSelectedCacheIndexListItem, bSoftUpdate: true, bScrollTo: false);
			}
			frm.Invalidate();
		}

		/// <summary>
		/// Moves back to the nearest earlier selected entry. Example: flags [F,T,F,T] starting at 3
		/// stop at 1. Starting at 1, the walk ends at 0; because entry 0 is unselected,
		/// SelectNextScan from 0 returns 1.
		/// </summary>
		public int SelectPreviousScan()
		{
			int candidate = m_iSelectedCacheIndexListItem;
			do
			{
				candidate--;
			}
			while (candidate > 0 && !m_vIndexCacheList[candidate].bSelected);
			// If the start index was 0 or below, candidate is negative here and the selection is left
			// unchanged.
			if (candidate >= 0 && candidate < m_vIndexCacheList.Count)
			{
				// Reaching an unselected entry 0 hands over to a forward search from there.
				if (candidate == 0 && !m_vIndexCacheList[candidate].bSelected)
				{
					m_iSelectedCacheIndexListItem = candidate;
					return SelectNextScan();
				}
				m_iSelectedCacheIndexListItem = candidate;
			}
			return m_iSelectedCacheIndexListItem;
		}

		public string GetProfileName()
		{
			return base.EModel.Name;
		}

		public string GetProfileAlignment()
		{
			return m_scanAlignment.ToString();
		}

		/// <summary>
		/// Fills an external PropertyGrid with the Settings entries, grouped by category.
		/// </summary>
		public void SetDynamicGridContentWrapper(PropertyGrid propertyGrid)
		{
			if (propertyGrid != null)
			{
				dynamicGridContent dynamicGridContent = new dynamicGridContent(this);
				dynamicGridContent.currentClientObject = this;
				GetDynamicGridWrapper(dynamicGridContent);
				dynamicGridContent.currentClientObject = this;
				propertyGrid.SelectedObject = dynamicGridContent;
				propertyGrid.PropertySort = PropertySort.Categorized;
			}
		}

		/// <summary>
		/// The entries reflect ScanAlignment and ScanRange at the time the grid is built, so a
		/// changed mode or range shows only after the grid is built again.
		/// </summary>
		private void GetDynamicGridWrapper(dynamicGridContent dgc)
		{
			dgc.addCategory("Settings");
			dgc.addString("Database", "ActiveSurvey", "Active survey database at time of Scan Profile Construction.");
			dgc.addEnum("Primary", "MasterHead", "Select Master System. Default=Port");
			dynamicEntry dynamicEntry = (dynamicEntry)dgc.addEnum("Filter", "ScanAlignment", "Scan selection alignment filter for the Scan Profile.");
			dynamicEntry.onChanged = (dynamicEntry.onChangedDel)Delegate.Combine(dynamicEntry.onChanged, (dynamicEntry.onChangedDel)delegate
			{
				Select(this);
			});
			if (ScanAlignment == ScanAlignmentTypes.Scan)
			{
				dgc.addInt("Interval", "EveryNthScan", "scans", 1.0, "Scan interval in steps (Default=1, i.e. all scans selected).");
				AddScanSelectionRangeAll(dgc);
				if (ScanRange == ScanRangeTypes.UserDefined)
				{
					dgc.addInt("Start", "ScanNumberRangeBegin", "", 1.0, "Start range for scan number based range selection of scan set. Number as counts from first scan in survey.");
					dgc.addInt("End", "ScanNumberRangeEnd", "", 1.0, "End range for scan number based range selection of scan set. Number as counts from first scan in survey.");
				}
			}
			if (ScanAlignment == ScanAlignmentTypes.Distance)
			{
				dgc.addDoubleWithXYUnit("Interval", "DistanceInMeterStep", 1.0, "Distance interval along track for scan selection (Default=0.0m, i.e. all scans are selected).");
				AddScanSelectionRangeAll(dgc);
				if (ScanRange == ScanRangeTypes.UserDefined)
				{
					dgc.addDoubleWithXYUnit("Start", "DistanceInMeterStepRangeBegin", 1.0, "Start distance for range selection of distance based scan set. Distance is in meter from first scan in survey.");
					dgc.addDoubleWithXYUnit("End", "DistanceInMeterStepRangeEnd", 1.0, "End distance for range selection of distance based scan set. Distance is in meter from first scan in survey.");
				}
			}
			if (ScanAlignment == ScanAlignmentTypes.KP)
			{
				dgc.addDouble("Interval", "KPStep", "KP", 1.0, "Step interval in KP for scan selection (Default=0.000KP, i.e. all scans are selected).");
				AddScanSelectionRangeAll(dgc);
				if (ScanRange == ScanRangeTypes.UserDefined)
				{
					dgc.addDouble("Start", "KPStepRangeBegin", "KP", 1.0, 3, "Start KP for range selection of KP based scan set.");
					dgc.addDouble("End", "KPStepRangeEnd", "KP", 1.0, 3, "End KP for range selection of KP based scan set.");
				}
			}
			if (ScanAlignment == ScanAlignmentTypes.Time)
			{
				dgc.addDouble("Interval", "TimeInSecondsStep", "s", 1.0, 3, "Time step interval in seconds along track for scan selection (Default=0.0s, i.e. all scans are selected).");
				AddScanSelectionRangeAll(dgc);
				if (ScanRange == ScanRangeTypes.UserDefined)
				{
					dgc.addDateTime("Start", "TimeInMsStepRangeBeginStr", "yyyy-MM-dd HH:mm:ss.fff", "Start time of range selection for time based scan set.");
					dgc.addDateTime("End", "TimeInMsStepRangeEndStr", "yyyy-MM-dd HH:mm:ss.fff", "End time of range selection for time based scan set.");
				}
			}
		}

		/// <summary>
		/// Requires a selected survey.
		/// </summary>
		public string ActiveSurvey
		{
			get
			{
				return SurveySelected.GetName();
			}
		}

		/// <summary>
		/// Adds the Range entry; a change calls Select(this).
		/// </summary>
		private void AddScanSelectionRangeAll(dynamicGridContent dgc)
		{
			dynamicEntry dynamicEntry = (dynamicEntry)dgc.addEnum("Range", "ScanRange", "Range selection for scan set (Default=All).");
			dynamicEntry.onChanged = (dynamicEntry.onChangedDel)Delegate.Combine(dynamicEntry.onChanged, (dynamicEntry.onChangedDel)delegate
			{
				Select(this);
			});
		}

		/// <summary>
		/// Moves to the next selected entry. Starting from -1, this finds the first one.
		/// </summary>
		public int SelectNextScan()
		{
			int candidate = m_iSelectedCacheIndexListItem;
			// If no selected scan follows, candidate runs past the end and the current index is kept.
			do
			{
				candidate++;
			}
			while (candidate < m_vIndexCacheList.Count && !m_vIndexCacheList[candidate].bSelected);
			if (candidate >= 0 && candidate < m_vIndexCacheList.Count)
			{
				m_iSelectedCacheIndexListItem = candidate;
			}
			return m_iSelectedCacheIndexListItem;
		}

		/// <summary>
		/// Example with blocks [A,A,B,B] and the current index 3: the walk stops at 1 (block A),
		/// and since that entry is not in block B, SelectNextScan from 1 returns 2 if 2 is
		/// selected. The walk stops at 0 even within the same block, and returns 0 if that entry is
		/// selected.
		/// </summary>
		public int SelectPreviousBlock()
		{
			if (!CheckIfPossibleToDo())
			{
				return m_iSelectedCacheIndexListItem;
			}
			int walkIndex = m_iSelectedCacheIndexListItem;
			int iBlockId = m_vIndexCacheList[walkIndex].iBlockId;
			for (; walkIndex > 0 && m_vIndexCacheList[walkIndex].iBlockId == iBlockId; walkIndex--)
			{
			}
			if (walkIndex >= 0)
			{
				m_iSelectedCacheIndexListItem = walkIndex;
				if (m_vIndexCacheList[walkIndex].bSelected && m_vIndexCacheList[walkIndex].iBlockId == iBlockId)
				{
					return m_iSelectedCacheIndexListItem;
				}
			}
			return SelectNextScan();
		}

		/// <summary>
		/// Block navigation needs at least one entry.
		/// </summary>
		private bool CheckIfPossibleToDo()
		{
			if (m_vIndexCacheList.Count == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Example with blocks [A,A,B,B] and the current index 0: the walk stops at 2 and returns
		/// it if selected; otherwise SelectPreviousScan from 2 searches backward. From the last
		/// block, the walk reaches Count and SelectPreviousScan finds the last selected entry.
		/// </summary>
		public int SelectNextBlock()
		{
			if (!CheckIfPossibleToDo())
			{
				return m_iSelectedCacheIndexListItem;
			}
			int walkIndex = m_iSelectedCacheIndexListItem;
			int iBlockId = m_vIndexCacheList[walkIndex].iBlockId;
			for (; walkIndex < m_vIndexCacheList.Count && m_vIndexCacheList[walkIndex].iBlockId == iBlockId; walkIndex++)
			{
			}
			m_iSelectedCacheIndexListItem = walkIndex;
			if (walkIndex < m_vIndexCacheList.Count && m_vIndexCacheList[walkIndex].bSelected)
			{
				return m_iSelectedCacheIndexListItem;
			}
			return SelectPreviousScan();
		}

		/// <summary>
		/// Returns the first selected entry, or -1 when none is selected.
		/// </summary>
		public int SelectSurveyBegin()
		{
			if (m_vIndexCacheList.Count > 0)
			{
				m_iSelectedCacheIndexListItem = -1;
				return SelectNextScan();
			}
			return -1;
		}

		/// <summary>
		/// Returns the last selected entry; when none is selected, the index ends at 0.
		/// </summary>
		public int SelectSurveyEnd()
		{
			if (m_vIndexCacheList.Count > 0)
			{
				m_iSelectedCacheIndexListItem = m_vIndexCacheList.Count;
				return SelectPreviousScan();
			}
			return -1;
		}

		/// <summary>
		/// Lazy iterator that loads each selected scan with GetFullScan as it is enumerated. The
		/// restriction is checked during enumeration, not when this method is called.
		/// </summary>
		public IEnumerable<Profile> GetSelectedProfiles()
		{
			foreach (ScanProfileCache.CacheIndexType index in m_vIndexCacheList)
			{
				if (index.bSelected)
				{
					ScanProfileCacheResult scan = m_ScanProfileCache.GetFullScan(index, m_oSurveySelected);
					if (_RestrictionLine != null)
					{
						RestrictionProfile rp = new RestrictionProfile(_RestrictionLine, _RestrictionDistance, scan);
						yield return rp;
					}
					else
					{
						yield return scan;
					}
				}
			}
		}

		/// <summary>
		/// Counts selected entries from 1 and yields those numbered above nStart up to nStart +
		/// count. Example: nStart 2 with count 3 yields the 3rd, 4th and 5th selected scans.
		/// </summary>
		public IEnumerable<Profile> GetPreviewProfiles(int nStart, int count)
		{
			int index = 0;
			foreach (ScanProfileCache.CacheIndexType i in m_vIndexCacheList)
			{
				if (i.bSelected)
				{
					int previousIndex = index;
					index = previousIndex + 1;
					if (index > nStart && index <= nStart + count)
					{
						ScanProfileCacheResult scan = m_ScanProfileCache.GetFullScan(i, m_oSurveySelected);
						if (_RestrictionLine != null)
						{
							RestrictionProfile rp = new RestrictionProfile(_RestrictionLine, _RestrictionDistance, scan);
							yield return rp;
						}
						else
						{
							yield return scan;
						}
					}
				}
			}
		}

		/// <summary>
		/// The restriction stays in effect for later enumerations until ResetRestriction.
		/// </summary>
		public void SetRestriction(List<EVector3D> line_cm, double dist_cm)
		{
			_RestrictionLine = new CurvedAxis(line_cm);
			_RestrictionDistance = dist_cm;
		}

		public void ResetRestriction()
		{
			_RestrictionLine = null;
			_RestrictionDistance = 0.0;
		}

		/// <summary>
		/// Number of selected entries, or 0 when there is no list.
		/// </summary>
		public int Count()
		{
			if (m_vIndexCacheList == null)
			{
				return 0;
			}
			return m_vIndexCacheList.Count((ScanProfileCache.CacheIndexType item) => item.bSelected);
		}
	}
}
