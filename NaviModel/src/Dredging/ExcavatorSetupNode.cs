/*
 * Holds an excavator dredging setup as a project-tree node: a dredging DBSurvey, a target TIN,
 * linked dredging-area points, a bucket tip position, user-defined custom parameters, cone angle,
 * bucket volume, external configuration paths and a calibration result. On each timer tick it may
 * switch to a newly added survey, dredge the DTM with the area polygon when the points move,
 * publish changed parameter values and a pending calibration angle to live data, and make the
 * dredging survey the active one. UpdateSharedData writes the custom parameters, bucket volume and
 * cone angle to an XML file in the program data folder. Serialize stores the settings, rebuilds
 * configuration paths under the shared Configs folder and copies setup files after a save under a
 * new project path. Context menu commands add or remove parameters, create reference surveys, open
 * the setup selector and run a calibration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Alvetro.Common.AlertCenter;

using CaltaTec;

using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Dredging.Calibration;
using NaviModel.Dredging.ExcavatorSetup;
using NaviModel.Dredging.ReferenceSurvey;
using NaviModel.ProjectTree;
using NaviModel.AutoEDockForm;

namespace NaviModel.Dredging
{
	public class ExcavatorSetupNode : ENMSelectable
	{
		/// <summary>
		/// A named number with a unit kind and an optional description. It is stored as
		/// colon-separated text, so ExposeGui flags a ':' in the name or description, which would
		/// shift the fields when parsed back.
		/// </summary>
		class ExcavatorSize:AutoForm.Host
		{
			public enum ParameterType
			{
				Angle,
				Area,
				Length,
				Volume
			}
			ParameterType _parameterType = ParameterType.Length;
			string _name = string.Empty;
			/// <summary>
			/// NaN marks a value that was never entered or could not be parsed.
			/// </summary>
			double _val = double.NaN;
			string _description = string.Empty;
			public ExcavatorSize()
			{
				_parameterType = ParameterType.Length;
				_name = string.Empty;
				_val = double.NaN;
				_description = string.Empty;
			}

			public ExcavatorSize(string name, double val, ParameterType paramType = ParameterType.Length, string desc = "")
			{
				_name = name;
				_val = val;
				_parameterType = paramType;
				_description = desc;
			}

			public string Name { get => _name; set => _name = value; }
			public string Description => _description;
			public double Val { get => _val; set => _val = value; }
			public ParameterType ParamType { get => _parameterType; set => _parameterType = value; }

			/// <summary>
			/// Writes name, value, type and description joined by ':'. The value uses the invariant
			/// culture so the decimal separator is always '.', e.g. "Reach:12.5:Length:Arm".
			/// </summary>
			public string ToSerializeString() { return $"{_name}:{_val.ToString(CultureInfo.InvariantCulture)}:{_parameterType}:{_description}"; }
			/// <summary>
			/// Fields are read by position. Fewer than two parts returns null. An unparseable value
			/// stays NaN, an unknown type name (matched case-insensitively) stays Length, and parts
			/// after the fourth are ignored. E.g. "Reach:abc" gives name "Reach", NaN, Length and
			/// an empty description.
			/// </summary>
			public static ExcavatorSize FromSerializeString(string str)
			{
				var parts = str.Split(':');
				if (parts.Length < 2)
				{
					return null;
				}
				var count = parts.Length;
				var name = string.Empty;
				double val = double.NaN;
				ParameterType paraType = ParameterType.Length;
				var desc = string.Empty;

				for (int i = 0; i < count; i++)
				{
					if (i == 0)
					{
						name = parts[i];
					}
					else if (i == 1)
					{
						double v;
						if (double.TryParse(parts[i], NumberStyles.Any, CultureInfo.InvariantCulture, out v))
						{
							val = v;
						}
					}
					else if (i == 2)
					{
						ParameterType p;
						if (Enum.TryParse<ParameterType>(parts[i], true, out p))
						{
							paraType = p;
						}
					}
					else if (i == 3)
					{
						desc = parts[i];
					}
				}
				return new ExcavatorSize(name, val, paraType, desc);
			}

			/// <summary>
			/// Shows one value editor matching the current parameter type, so the unit shown (XY,
			/// area, volume, direction) follows the chosen type. The third argument of each String
			/// call is a validation message, set when the name is empty or holds ':'.
			/// </summary>
			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				v.RadioEnum("Parameter Type", ref _parameterType);
				v.String("Name", ref _name, _name.Contains(":") || string.IsNullOrEmpty(_name) ? "Empty Name or invalid string character ':' specified." : null);
				if (_parameterType == ParameterType.Length)
				{
					v.DoubleWithXYUnit("Value", ref _val);
				}
				else if (_parameterType == ParameterType.Area)
				{
					v.DoubleWithAreaUnit("Value", ref _val);
				}
				else if (_parameterType == ParameterType.Volume)
				{
					v.DoubleWithVolumeUnit("Value", ref _val);
				}
				else if (_parameterType == ParameterType.Angle)
				{
					v.DoubleWithDirectionUnit("Value", ref _val);
				}
				v.String("Description", ref _description, _description.Contains(":") ? "Invalid string character ':' specified." : null);
			}

			/// <summary>
			/// Adds one row labelled with the parameter name and bound to the "Val" property by
			/// name, using the unit that matches the type. The handler is attached to the row so
			/// every edit reaches the caller; the node passes UpdateSharedData here.
			/// </summary>
			public void GetDynamicGrid(dynamicGridContent dgc, dynamicEntry.onChangedDel onChanged)
			{
				if (ParamType == ParameterType.Length)
				{
					var change = dgc.addDoubleWithXYUnit(_name, this, "Val", 1, 2, _description);
					change.onChanged += onChanged;
				}
				else if (ParamType == ParameterType.Area)
				{
					var change = dgc.addDoubleWithAreaUnit(_name, this, "Val", 1, 2, _description);
					change.onChanged += onChanged;
				}
				else if (ParamType == ParameterType.Volume)
				{
					var change = dgc.addDoubleWithVolumeUnit(_name, this, "Val", 1, 2, _description);
					change.onChanged += onChanged;
				}
				else if (ParamType == ParameterType.Angle)
				{
					var change = dgc.addDoubleWithDirectionUnit(_name, this, "Val", 1, 2, _description);
					change.onChanged += onChanged;
				}
			}

			/// <summary>
			/// Create XElement from name and value (with label: "name")
			/// </summary>
			public XElement ToXElement()
			{
				// Spaces become underscores and XmlConvert.EncodeName escapes any other character
				// not allowed in an XML name, e.g. "Arm length" becomes the element "Arm_length".
				var xValue = new XElement(XmlConvert.EncodeName(_name.Replace(' ', '_')), new XAttribute("value", _val));
				xValue.Add(new XAttribute("elementType", _parameterType));
				// The Desc attribute is left out when the description is empty; spaces in it also
				// become underscores.
				if (!string.IsNullOrEmpty(_description))
				{
					xValue.Add(new XAttribute("Desc", _description.Replace(' ', '_')));
				}
				return xValue;
			}
		}

		/// <summary>
		/// Bound to the grid by name; its change handler copies the value to every active TIN
		/// reference survey.
		/// </summary>
		private bool _autoUpdateActiveReferenceTinModels = false;
		private readonly NMReference<TinSurvey> dbTargetTinWR = new NMReference<TinSurvey>();
		private readonly NMReference<DBSurvey> dbSurWR = new NMReference<DBSurvey>();
		/// <summary>
		/// When true, CheckForNewDtm points dbSurWR at the newest survey it has not seen before.
		/// </summary>
		private bool _autoPickDtm = true;
		/// <summary>
		/// Cache filled by the Dtm property and rebuilt when the referenced survey changes.
		/// </summary>
		private NMTrenchOnlineDTM _dtm = null;
		/// <summary>
		/// Its length is kept equal to _areaPointCount by the areaPointCount setter and by
		/// Serialize on load.
		/// </summary>
		private LinkedPosition[] _areaPoints = new LinkedPosition[] { new LinkedPosition(), new LinkedPosition(), new LinkedPosition(), new LinkedPosition() };
		/// <summary>
		/// Hash codes of DBSurveys already considered. The set starts empty, so on the first tick
		/// every existing survey counts as new.
		/// </summary>
		private HashSet<int> _dtmHashCodes = new HashSet<int>();
		private SurveysManager _surveyList;
		private List<ExcavatorSize> _excavatorSizeValues = new List<ExcavatorSize>();
		private LinkedPosition bucketTip_m = new LinkedPosition();
		/// <summary>
		/// Stored under a key in Recent, so the setting outlives the project and is shared across
		/// projects.
		/// </summary>
		bool _drawDredgeHistory = Alvetro.Utils.Recent.getBool("ExcavDrawDredgeHistory", false);
		double coneAngle_deg = 45;
		double bucketVolume_m3 = 5;
		bool _onlyExcavateUsingLatestPolygon = false;

		/// <summary>
		/// Null until the first save in a session, so that save never copies setup files.
		/// </summary>
		private string _LastSavedProjectPath;

		public string CurrentSetupName = "None";
		/// <summary>
		/// Points of the previously dredged polygon, kept so the next polygon can be merged with
		/// them.
		/// </summary>
		private List<EVector3D> vLastDredgePoints = new List<EVector3D>();
		private readonly NMReference<AutoFormViewNode> _autoFormViewNode = new NMReference<AutoFormViewNode>();
		private ManageExternalPrograms _externalProgramManager = new ManageExternalPrograms();   //Run Navipac/datamon executable when dredger setup is in use. 
		UcaCalibrationResult ucaCalibrationResult;
		private string _NaviPacConfigPath = "";
		private string _DataMonConfigPath = "";
		private int _areaPointCount = 4;
		/// <summary>
		/// Sum of the hash codes of the last area points seen, used by CheckForExcavation to notice
		/// movement.
		/// </summary>
		private int _lastPointHashcode;

		/// <summary>
		/// Resizing keeps the existing positions up to the new length and fills new slots with
		/// fresh positions. E.g. 4 to 6 copies points 0 to 3 and creates 4 and 5; 4 to 2 keeps
		/// points 0 and 1. Either way _areaPointCount ends equal to the new value.
		/// </summary>
		private int areaPointCount
		{
			get { return _areaPointCount; }
			set
			{
				if (_areaPointCount != value)
				{
					var nextValue = value;
					if (nextValue < _areaPointCount)
					{
						_areaPointCount = nextValue;
					}

					var prevArray = _areaPoints;
					var nextArray = new LinkedPosition[nextValue];
					for (int i = 0; i < nextArray.Length; ++i)
					{
						if (i < prevArray.Length)
						{
							nextArray[i] = prevArray[i];
						}
						else
						{
							nextArray[i] = new LinkedPosition();
						}
					}

					if (nextValue > _areaPointCount)
					{
						_areaPointCount = nextValue;
					}

					_areaPoints = nextArray;
				}
			}
		}

		/// <summary>
		/// Stops the external programs before the base class handles the removal.
		/// </summary>
		public override void OnRemoved(RemoveEvents mode)
		{
			_externalProgramManager.StopAllExternalPrograms();
			base.OnRemoved(mode);
		}

		/// <summary>
		/// Together with the next two overrides this keeps the node and its children in the tree.
		/// </summary>
		public override bool CanRemove()
		{
			return false;
		}

		protected override bool canRemoveChildren()
		{
			return false;
		}

		public override bool canBeDeleted()
		{
			return false;
		}

		public string GetDataMonConfigPath()
		{
			return _DataMonConfigPath;
		}

		bool drawDredgeHistory
		{
			get => _drawDredgeHistory;
			set
			{
				_drawDredgeHistory = value;
				Alvetro.Utils.Recent.setBool("ExcavDrawDredgeHistory", value);
			}
		}

		/// <summary>
		/// Returns null and drops the cache when no dredging survey is set. A new
		/// NMTrenchOnlineDTM, named with the current time, is built only when there is none or its
		/// survey differs, so switching surveys discards the previous DTM object and the edit
		/// history it draws.
		/// </summary>
		public NMTrenchOnlineDTM Dtm
		{
			get
			{
				var surWR = dbSurWR.Target;
				if (surWR == null)
				{
					_dtm = null;
					return null;
				}
				if (_dtm == null || _dtm.survey != surWR)
				{
					_dtm = new NMTrenchOnlineDTM(surWR, System.DateTime.Now.ToStringOO());
				}
				return _dtm;
			}
		}

		/// <summary>
		/// On a new project it hands a fresh setup selector dialog to the open view, if any, and
		/// loads the last setup before starting NaviPac and DataMon with the stored configuration
		/// paths. Marking the calibration dirty makes the next timer tick publish its angle to live
		/// data again.
		/// </summary>
		public override void Notify(NotificationType nEvent, object o)
		{
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
				var dlg = new SetupSelectorDialog(this, _externalProgramManager);
                _autoFormViewNode.Target?.SetDialog(dlg);
                dlg.LoadLastSetup(true);    //start the interal executable first.

				//Start the external programs after the internal executable.
				_externalProgramManager.StartAllExternalPrograms(_NaviPacConfigPath, _DataMonConfigPath);
				if (ucaCalibrationResult != null)
                {
					ucaCalibrationResult.IsDirty = true;
				}
			}
			base.Notify(nEvent, o);
		}

		/// <summary>
		/// The SurveysManager may not exist yet; OnTimer looks it up again while it is null. The
		/// list of custom parameters is empty here, so UpdateSharedData returns at once.
		/// </summary>
		public ExcavatorSetupNode()
		{
			_surveyList = GlobalSingleton.DataModel.getSelectable<SurveysManager>();
			UpdateSharedData();
		}

		/// <summary>
		/// Reads the cached _dtm instead of the Dtm property, so drawing never creates a DTM. The
		/// slider (0 to 100, starting at 10) sets how many history entries are drawn; closing it
		/// turns the history off.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);
			if(drawDredgeHistory)
			{
				var dtm = _dtm;
				if(dtm != null)
				{
					int showNextN = (int)(Alvetro.Utils.SliderWindow.getSliderValue("Dredge history", 0, 100, 10, GlobalSingleton.updateAllViews, onHistorySliderClosed) );
					dtm.drawEditHistory(Glp, showNextN);
				}
			}
		}

		void onHistorySliderClosed()
		{
			drawDredgeHistory = false;
			Refresh();
		}

		/// <summary>
		/// Returns early when no custom parameters exist, so the calibration result is neither
		/// created nor written then. Otherwise a calibration result carrying a zero vector is created
		/// only if none exists, so a previous calibration angle is kept.
		/// </summary>
		public void UpdateSharedData()
		{
			if (_excavatorSizeValues.Count < 1)
			{
				return;
			}
			if (ucaCalibrationResult == null)
			{
				ucaCalibrationResult = new UcaCalibrationResult(GUID, new EVector3D());
			}
			// The file is rewritten at the same fixed path on every call.
			var expFilePath = Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\SharedUcaData.xml";
			WriteXMLSharedBucketData(expFilePath, _excavatorSizeValues);
		}

		/// <summary>
		/// The list parameter shadows the field of the same name. Builds Settings/CustomParameters
		/// with one element per parameter, then Bucket_Volume and Build_cone_angle. FileMode.Create
		/// truncates any old file and FileShare.ReadWrite lets other processes keep it open.
		/// Failures raise an error alert instead of an exception.
		/// </summary>
		void WriteXMLSharedBucketData(string filePath, List<ExcavatorSize> _excavatorSizeValues)
		{
			try
			{
				var customParameters = new XElement("CustomParameters");
				_excavatorSizeValues.ForEach(x => customParameters.Add(x.ToXElement()));
				customParameters.Add(new XElement("Bucket Volume".Replace(' ', '_'), new XAttribute("value", bucketVolume_m3)));
				customParameters.Add(new XElement("Build cone angle".Replace(' ', '_'), new XAttribute("value", coneAngle_deg)));
				var xdoc = new XDocument(new XElement("Settings", customParameters));
				using (StreamWriter fs = new StreamWriter(new System.IO.FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
				{
					xdoc.Save(fs);
				}
			}
			catch (Exception e)
			{
				AlertAbout.Error("Excavator Setup", "Failed to save shared settings: " + e.Message);
			}
		}

		public override string GetLabel()
		{
			return base.GetLabel();
		}

		/// <summary>
		/// Returns "NONE" when no target TIN is selected.
		/// </summary>
		private string TargetModelName
		{
			get
			{
				if (dbTargetTinWR.Target == null)
				{
					return "NONE";
				}

				return dbTargetTinWR.Target.GetName();
			}
		}

		/// <summary>
		/// Most rows are bound to members of this node through the string names passed here, such
		/// as "_autoPickDtm" and "coneAngle_deg", so those names must match the member names.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Dredging Model");
			dgc.addReference("DTM Model", dbSurWR, "DTM Model used for Excavation.");
			dgc.addBool("Use newest loaded DTM Model", "_autoPickDtm", "Automatic selection of latest DTM model loaded for excavation.");
			dgc.addCategory("Dredging Target");
			var dte = dgc.addReference("Target Tin Model", dbTargetTinWR, "Target Model used for Excavation. Only active reference models of Tin type will be updated.", ReferenceEntryFlags.REF_RemoveNoneButton);
			// Only a newly selected model is pushed: clearing the target does nothing. The
			// selected TIN is set on every active TIN reference survey, each of which is
			// refreshed; with no such survey a warning is shown instead.
			dte.onChanged += () =>
			{
				if (dbTargetTinWR.Target != null)
				{
					var references = GetDataModel().getSelectables<ReferenceSurveyBase>().Where(x => (x.IsActive && x.IsTin())).ToList();
					if (references.Count <= 0)
					{
						EMessageBox.ShowWarning("You are missing a 'Reference survey' under 'Surveys' or its 'Active' property is not set to 'true'.\nRight-click 'Dredger Setup' to add a 'Reference Survey' if you have none.", "Target model cannot be updated");
						return;
					}
					foreach (var r in references)
					{
						r.SetReferenceModel(dbTargetTinWR.Target);
						Refresh(r);
					}

				}
			};

			var dte_auto = dgc.addBool("Auto Update", this, "_autoUpdateActiveReferenceTinModels", "Automatic selection of latest Tin model loaded for active survey reference target models.");
			// Copies the flag only to active TIN reference surveys; inactive ones keep their
			// earlier setting.
			dte_auto.onChanged += () =>
			{
				var references = GetDataModel().getSelectables<ReferenceSurveyBase>();
				foreach (var r in references)
				{
					if (r.IsActive && r.IsTin())
					{
						r.AutomaticUpdateToLatestModel = _autoUpdateActiveReferenceTinModels;
					}
				}
			}; 

			dgc.addCategory("Dredging Area");
			dgc.addInt("Number of dredging points", nameof(areaPointCount), string.Empty, 1, "How many points should be used to define the dredging area");
			// One linked position row per area point, so the rows follow areaPointCount each time
			// the grid is rebuilt.
			for (int i = 0; i < areaPointCount; ++i)
			{
				dgc.addVectorLiveDataLinked(string.Format("Point {0}", i), ref _areaPoints[i], string.Empty, string.Format("Dredging Point {0}", i));
			}

			dgc.addVectorLiveDataLinked("Bucket", ref bucketTip_m, string.Empty, string.Empty);
			dgc.addBool("Only use latest area", "_onlyExcavateUsingLatestPolygon", "Set this to 'true' if you do NOT want to use the combined area of the latest two areas. Fx: This should be false for bucket (needs the latest two, because it only has two points in one area), but true for suction/cutters (has all the points needed in one area).");
			if (_excavatorSizeValues.Any())
			{
				dgc.addCategory("Dedger Custom Parametres");

				foreach (var v in _excavatorSizeValues)
				{
					// Each row calls UpdateSharedData on change, so the shared XML follows every
					// edit.
					v.GetDynamicGrid(dgc, UpdateSharedData);
				}
			}
			dgc.addDoubleWithVolumeUnit("Bucket Volume", "bucketVolume_m3", "Volume of the bucket. This volume is dropped from the bucket tip when dumping material.");
			dgc.addDouble("Build cone angle", "coneAngle_deg", "deg", 1, "Side wall angle of cones build into the dtm model");
			// The calibration row exists only once a result exists, and it is read-only; it reads
			// UcaCalibrationSingleBucketResult.
			if(ucaCalibrationResult != null)
			{
				var ucaSetBale = dgc.addDoubleWithDirectionUnit(UcaCalibrationResult.LiveDataLabel, nameof(UcaCalibrationSingleBucketResult), 1, "Single Bucket calibration angle");
				ucaSetBale.setReadOnly(true);
			}

			dgc.addCategory("Display");
			dgc.addBool("Dredge history", nameof(drawDredgeHistory), "Draw polygons that were sent to edit the DTM");

			dgc.addCategory("External configuration files");
			// The button text is the file name when the path contains ".cfg" and "Invalid"
			// otherwise; clicking opens a menu of the available configuration files.
			dgc.addTextButton("DataMon configuration", () => { return (_DataMonConfigPath.Contains(".cfg")) ? System.IO.Path.GetFileName(_DataMonConfigPath) : "Invalid"; }, ShowDMSelect, "Change the DataMon configuration");
			dgc.addString("NaviPac configuration", nameof(_NaviPacConfigPath), "").setReadOnly(true);
			dgc.addString("DataMon configuration", nameof(_DataMonConfigPath), "").setReadOnly(true);
		}

		void ShowDMSelect()
		{
			var menu = new ContextMenuStrip();
			AddAttachDataMonSelectMenu(menu.Items);
			menu.Show(Cursor.Position);
		}

		/// <summary>
		/// Gets configuration directory to save files.
		/// </summary>
		private string GetSharedConfigFolder()
		{
			return System.IO.Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Configs");
		}

		/// <summary>
		/// Lists the .cfg files of the shared Configs folder, sorted, each item tagged with its
		/// full path. An entry starting with "----" becomes a separator.
		/// </summary>
		void AddAttachDataMonSelectMenu(ToolStripItemCollection items)
		{
			var path = GetSharedConfigFolder();

			var files = new List<string>();
			CollectSelectFiles(path, ".cfg", files);
			for (int i = 0; i < files.Count; ++i)
			{
				if (files[i].StartsWith("----"))
				{
					items.Add(new ToolStripSeparator());
				}
				else
				{
					var title = System.IO.Path.GetFileName(files[i]);
					var tag = files[i];
					var item = (ToolStripMenuItem)items.Add(title);
					item.Tag = tag;
					item.Click += DataMonItem_Click;
				}
			}
		}

		/// <summary>
		/// Picking the configuration already in use does nothing; otherwise the path is stored and
		/// DataMon is reloaded with it.
		/// </summary>
		protected virtual void DataMonItem_Click(object sender, EventArgs e)
		{
			var item = (ToolStripDropDownItem)sender;
			var tag = (string)item.Tag;
			if (tag == null)
			{
				return;
			}
			if (_DataMonConfigPath == tag) return;
			_DataMonConfigPath = tag;
			_externalProgramManager.ReloadDataMon(_DataMonConfigPath);
		}

		/// <summary>
		/// Appends the files of the folder that match the extension, sorted. Any failure, such as a
		/// missing folder, is swallowed and leaves the list unchanged, giving an empty menu.
		/// </summary>
		void CollectSelectFiles(string path, string extension, List<string> v)
		{
			try
			{
				var tempList = new List<string>();
				var files = Directory.GetFiles(path, "*" + extension).ToArray();
				foreach (var f in files)
				{
					tempList.Add(f);
				}
				tempList.Sort();
				v.AddRange(tempList);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// When the project path differs from the last saved one, compared without regard to case,
		/// the Project\Toppings\setups folder of the old project is copied next to the new one, if
		/// it exists. The current path is then recorded for the next save.
		/// </summary>
		void CopyUcaSpecificFilesAfterSaveAs()
		{
			var newPrjFilePath = GlobalSingleton.DataModel._ProjectFilePath;
			if (_LastSavedProjectPath != null && string.Compare(_LastSavedProjectPath, newPrjFilePath, true, CultureInfo.InvariantCulture) != 0)
			{
				var oldProjFolder = System.IO.Path.GetDirectoryName(_LastSavedProjectPath) + @"\Project\Toppings\setups";
				var newProjFolder = System.IO.Path.GetDirectoryName(GlobalSingleton.DataModel._ProjectFilePath) + @"\Project\Toppings\setups";
				if (Directory.Exists(oldProjFolder))
				{
					EUtil.copyFilesAndFolders(oldProjFolder, newProjFolder);
				}
			}
			_LastSavedProjectPath = GlobalSingleton.DataModel._ProjectFilePath;
		}

		/// <summary>
		/// One method both saves and loads, so the key order must stay the same both ways. A setup
		/// selector serialization, marked by the DredgerSerializerParameters tag, skips the
		/// auto-pick flag and the survey reference so that loading a setup keeps the current
		/// dredging survey.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			bool bIsSetupSelectorSerialization = false;
			var tag = ser.GetTag<DredgerSerializerParameters>();
			if ((tag != null) && (tag.IsSetupSelectorSerialization))
			{
				bIsSetupSelectorSerialization = true;
			}

			if (ser.IsSaving())
			{
				// Runs before the base class writes anything, while _LastSavedProjectPath still
				// holds the previous save location.
				CopyUcaSpecificFilesAfterSaveAs();
			}

			base.Serialize(ser);
			if( !bIsSetupSelectorSerialization )
			{
				ser.SerializeBool(ref _autoPickDtm, "AutoPickDTM", true);
				ser.SerializeReference(dbSurWR, "DredgingSurvey");
			}
			ser.SerializeString(ref CurrentSetupName, "CurrentSetupName", "None");		
			ser.SerializeInt(ref _areaPointCount, "areaPointCount", 4);
			ser.SerializeDouble(ref coneAngle_deg, "ConeWallAngle", 45);
			ser.SerializeDouble(ref bucketVolume_m3, "BucketVolume", 5);
			ser.SerializeReference(_autoFormViewNode, "setupSelectorViewNode");
			// Only the file names are stored; on load the full paths are rebuilt under the shared
			// Configs folder, e.g. "dm.cfg" becomes Configs\dm.cfg in the program data folder.
			string navipacConfigName = "";
			string datamonConfigName = "";
			if (ser.IsSaving())
			{
				navipacConfigName = System.IO.Path.GetFileName(_NaviPacConfigPath);
                datamonConfigName = System.IO.Path.GetFileName(_DataMonConfigPath);
            }
			ser.SerializeString(ref navipacConfigName, "NaviPacConfigPath", "");
			ser.SerializeString(ref datamonConfigName, "DataMonConfigPath", "");
			if (ser.IsLoading())
			{
				_NaviPacConfigPath = GetSharedConfigFolder() + "\\" + navipacConfigName;
				_DataMonConfigPath = GetSharedConfigFolder() + "\\" + datamonConfigName;
			}
			if (ser.IsLoading())
			{
				// The array is rebuilt at the loaded count without the areaPointCount setter,
				// because _areaPointCount was already read directly. Keys are "areaPointCount0",
				// "areaPointCount1" and so on.
				_areaPoints = new LinkedPosition[areaPointCount];
				for (int i = 0; i < areaPointCount; ++i)
				{
					_areaPoints[i] = new LinkedPosition();
					ser.LinkedPosition(_areaPoints[i], "areaPointCount" + i, new EVector3D());
				}
			}
			if(ser.IsSaving())
			{
				for (int i = 0; i < areaPointCount; ++i)
				{
					ser.LinkedPosition(_areaPoints[i], "areaPointCount" + i, new EVector3D());
				}
			}
			ser.LinkedPosition(bucketTip_m, nameof(bucketTip_m), new EVector3D());
			ser.SerializeBool(ref _onlyExcavateUsingLatestPolygon, nameof(_onlyExcavateUsingLatestPolygon), false);
			// All custom parameters go in one value joined by '|', each in the colon format of
			// ToSerializeString.
			ser.SerializeList<ExcavatorSize>(ref _excavatorSizeValues, "SizeValues", x => x.ToSerializeString(), ExcavatorSize.FromSerializeString, '|');
			// Rewrites the shared XML after both load and save so the external programs see the
			// current values. An existing ucaCalibrationResult is kept, so the calibration
			// written below is the current one.
			UpdateSharedData();

			// On load, UpdateSharedData above may already have created a result with a zero
			// vector; it is replaced only when a stored result is found. The flag is written only
			// together with a result, so its default of false means none was saved.
			if (ser.IsSaving()&&ucaCalibrationResult!=null)
			{
				bool hasResult = true;
				ser.SerializeBool(ref hasResult, "HasUcaCalibrationResult", false);
				ser.SerializeSerializable(ucaCalibrationResult, "UcaCalibrationResult");
			}
			if (ser.IsLoading())
			{
				bool hasResult = false;
				ser.SerializeBool(ref hasResult, "HasUcaCalibrationResult", false);
				if (hasResult)
				{
					ucaCalibrationResult = new UcaCalibrationResult();
					ser.SerializeSerializable(ucaCalibrationResult, "UcaCalibrationResult");
				}
			}
		}

		/// <summary>
		/// The item order must match the index checks in OnContextMenuCommand. "Remove Custom
		/// Parameter..." is added only when parameters exist, which the command handler tests with
		/// the same condition.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("New Custom Parameter...");
			if (_excavatorSizeValues.Any())
			{
				items.Add("Remove Custom Parameter...");
			}
			items.Add(new ToolStripSeparator());
			items.Add("New Reference Survey...");
			items.Add(new ToolStripSeparator());
			items.Add("Setup selector...");
			items.Add(new ToolStripSeparator());
			items.Add("Start Calibration...");
		}

		void OnSaveOutline()
		{
			EDisplayline.SaveOutline();
		}
		/// <summary>
		/// The base class uses up its own indices and returns the rest. Each test compares and then
		/// decrements, so with parameters 0 adds, 1 removes, 2 creates a reference survey, 3 opens
		/// the setup selector and 4 starts calibration; without parameters every later command
		/// moves down by one.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				OnNewCustomParameter();
			}
			if (_excavatorSizeValues.Any())
			{
				if (nIndex-- == 0)
				{
					OnRemoveCustomParameter();
				}
			}
			if (nIndex-- == 0)
			{
				OnNewReferenceSurvey();
			}
			if (nIndex-- == 0)
			{
				onSetupSelector();
			}
			if (nIndex-- == 0)
			{
				OnStartCalibration();
			}
			return nIndex;
		}

		/// <summary>
		/// Needs at least one survey in the project. The dialog buttons map to 0 for Tin, 1 for Dtm
		/// and 2 for Cancel.
		/// </summary>
		void OnNewReferenceSurvey()
		{
			if (GlobalSingleton.DataModel.getSelectable<SurveysManager>().m_Children.Count <= 0)
			{
				EMessageBox.ShowError("No survey models exists in project.", "Missing Survey Model");
				return;
			}
			int ret = EMessageBox.Show("Select Reference Model:", "Reference Model", "Tin...|Dtm...|Cancel", MessageIcon.Question, true);
			if (ret == 2)
			{
				return;
			}

			if (ret == 0)
			{
				TinSurvey selectedTin = GetDataModel().getSelectableFromUser<TinSurvey>("Select Tin Survey", GlobalSingleton.MF);
				if (selectedTin == null)
				{
					EMessageBox.ShowError("No reference Tin Model selected.", "Select Tin Model");
					return;
				}
				CreateAndAddReferenceSurvey(selectedTin);
			}
			if (ret == 1)
			{
				DBSurvey selectedDtm = GetDataModel().getSelectableFromUser<DBSurvey>("Select Dtm Survey", GlobalSingleton.MF);
				if (selectedDtm == null)
				{
					EMessageBox.ShowError("No reference Dtm Model selected.", "Select Dtm Model");
					return;
				}
				CreateAndAddReferenceSurvey(selectedDtm);
			}
		}

		/// <summary>
		/// Names the first reference "Target Model" and later ones by existing count plus one, e.g.
		/// with one reference present the new one is "Target Model 2". It is added under the
		/// SurveysManager if there is one.
		/// </summary>
		void CreateAndAddReferenceSurvey(BaseSurvey baseSurvey)
		{
			int refCount = GetDataModel().getSelectables<ReferenceSurveyBase>().Count;
			string refName = refCount <= 0 ? "Target Model" : "Target Model " + (refCount + 1).ToString();
			ReferenceSurveyBase r = new ReferenceSurveyBase(baseSurvey, refName);
			var sm = GlobalSingleton.DataModel.getSelectable<SurveysManager>();
			sm?.AddChild(r);
		}

		/// <summary>
		/// After confirmation the calibration uses the ExcavatorVectorHierarchy child; without one,
		/// StartUcaCalibration returns and nothing happens.
		/// </summary>
		void OnStartCalibration()
		{
			var dialogRes = EMessageBox.Show("Start UCA calibration procedure?", "UCA Calibration", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
			if (dialogRes == DialogResult.No)
			{
				return;
			}
			var excavatorVectorHierarchy = getChild<ExcavatorVectorHierarchy>();
			StartUcaCalibration(excavatorVectorHierarchy);
		}

		/// <summary>
		/// Only a successful calibration produces a new result, built from the bucket angle; a
		/// failed one leaves the stored result as it was.
		/// </summary>
		void StartUcaCalibration(ExcavatorVectorHierarchy excavatorVectorHierarchy)
		{
			if (excavatorVectorHierarchy == null)
			{
				return;
			}
			var calibration = new UcaCalibration(excavatorVectorHierarchy, GetCalibrationMethodFromSetup());
			var calibRes = calibration.PerformCalibration(); // Start calibration applying ExcavatorVectorHierarchy from tree
			if (calibRes)
			{
				var calibAngleList = calibration.GetCalibrationAngleList();
				var bucketCalibAngle = calibration.GetBucketCalibrationAngle();
				var ucaCalibResult = new UcaCalibrationResult(this.GUID, bucketCalibAngle);
				UpdateExcavatorSizeValuesWithCalibration(ucaCalibResult);
			}
		}

        /// <summary>
        /// Replaces the stored result, which the grid row and live data read, and shows the angle's
        /// x component.
        /// </summary>
        void UpdateExcavatorSizeValuesWithCalibration(UcaCalibrationResult ucaCalibResult)
        {
			ucaCalibrationResult = ucaCalibResult;
			EMessageBox.Show("Single Bucket calibration angle of " + ucaCalibResult.BucketCalibrationAngle.x.ToString() + " is applied and added to Live Data Stream as: " + UcaCalibrationResult.LiveDataLabel,
				"Calibration angle applied", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// 0 when no calibration has been made.
		/// </summary>
		double UcaCalibrationSingleBucketResult
		{
			get
			{
				if (ucaCalibrationResult == null)
				{
					return 0;
				}
				return ucaCalibrationResult.BucketCalibrationAngle.x;
			}
		}

		UcaCalibration.CalibrationTypes GetCalibrationMethodFromSetup()
        {
			return UcaCalibration.CalibrationTypes.SingleBucket;
        }
		/// <summary>
		/// The view is created and registered under Views only once; its close handler clears the
		/// reference so the next call makes a new one. Each call gives the view a fresh setup
		/// selector dialog.
		/// </summary>
		void onSetupSelector()
		{
			if (_autoFormViewNode.Target == null)
			{
				var view = new AutoFormViewNode();
				view.EModel.Name = "Setup Selector";
				GlobalSingleton.DataModel.GetViews().AddChild(view);	//setup selector is called from a menu command.
				view.SetHost(this);
				_autoFormViewNode.Target = view;
				view.OnClosed += (sender, args) =>
				{
					_autoFormViewNode.Target = null;
				};
			}
			_autoFormViewNode.Target?.SetDialog(new SetupSelectorDialog(this, _externalProgramManager));
		}

		/// <summary>
		/// Works in centimetres and finds the waypoint whose centre is nearest by squared distance,
		/// then reports from its position. The height difference is scaled by the camera's up
		/// direction; e.g. bucket at 500 cm and waypoint at 700 cm with an up direction of 1 gives
		/// dz 2 m, reported as "below".
		/// </summary>
		public void onFindWaypointNearestBucket()
		{
			if (!bucketTip_m.HasValue)
			{
				EMessageBox.ShowError("No bucket", "Waypoint nearest bucket");
				return;
			}

			EVector3D bucket = bucketTip_m.val;
			if (bucket == null)
			{
				return;
			}
			EVector3D bucket_cm = bucket * 100;
			WaypointManager wptManager = GetDataModel().GetWaypointManager(false);
			if (wptManager == null)
			{
				EMessageBox.ShowError("No waypoints in project", "Bucket nearest waypoint");
				return;
			}
			var allWpts = wptManager.getSelectables<Waypoint>(true);
			if (allWpts.Count == 0)
			{
				EMessageBox.ShowError("No waypoints in project", "Bucket nearest waypoint");
				return;
			}

			// So large that the first waypoint's distance always replaces it.
			double dis2 = 1e300;
			Waypoint nearestWpt = null;
			foreach (var w in allWpts)
			{
				EVector3D p = w.GetCenterPositionENZ_cm();
				double d2 = bucket_cm.SquaredDistance(p);
				if (d2 < dis2)
				{
					nearestWpt = w;
					dis2 = d2;
				}
			}
			EVector3D pos_cm = nearestWpt.GetPositionEND_cm();

			double dz_m = (pos_cm.z - bucket_cm.z) * 0.01 * GlobalSingleton.glp.Camera.GetUpDirection();
			string dzdir = dz_m < 0 ? "above" : "below";
			dz_m = Math.Abs(dz_m);
			double horizDis_m = bucket_cm.horizontalDistance(pos_cm) * 0.01;
			double dis_m = bucket_cm.Distance(pos_cm) * 0.01;

			string msg = "";
			msg += "Nearest waypoint is " + nearestWpt.GetLabel() + "\n";
			msg += "\n";
			msg += "Bucket is " + EUtil.FormatWithZUnit(dz_m) + " " + dzdir + " waypoint\n";
			msg += "Horizontal distance = " + EUtil.FormatWithXYUnit(horizDis_m) + "\n";
			msg += "3D Distance = " + EUtil.FormatWithXYUnit(dis_m) + "\n";
			Alvetro.Utils.EMessageBox.Show(msg, "Bucket nearest waypoint");
		}

		/// <summary>
		/// Needs a DTM and a linked bucket position; each helper shows its own error when either is
		/// missing.
		/// </summary>
		public void onBuildConeAtBucketTip()
		{
			var dtm = getDTM("Build cone");
			if (dtm == null)
			{
				return;
			}

			var bucket = getBucket("Build cone");
			if (bucket == null)
			{
				return;
			}

			dtm.buildCone(bucket, coneAngle_deg);
		}

		/// <summary>
		/// Drops bucketVolume_m3 at the bucket tip, shaped with the cone angle.
		/// </summary>
		public void onDumpMaterial()
		{
			var dtm = getDTM("Dump material");
			if (dtm == null)
			{
				return;
			}

			var bucket = getBucket("Dump material");
			if (bucket == null)
			{
				return;
			}

			dtm.dumpMaterial(bucket, bucketVolume_m3, coneAngle_deg);
		}

		/// <summary>
		/// A null task suppresses the error message and just returns null.
		/// </summary>
		NMTrenchOnlineDTM getDTM(string task)
		{
			var dtm = Dtm;
			if (dtm != null)
			{
				return dtm;
			}

			if (task != null)
			{
				EMessageBox.ShowError("No model", task);
			}
			return dtm;
		}

		/// <summary>
		/// A bucket position that is fixed rather than linked is refused; a linked one must also
		/// have a current value. A null task makes both failures silent.
		/// </summary>
		EVector3D getBucket(string task)
		{
			if (!bucketTip_m.isLinked())
			{
				if (task != null)
				{
					EMessageBox.ShowError("Bucket position is not calculated but seems to have a fixed position. Please check bucket position in properties of the excavation setup node.", task);
				}
				return null;
			}
			if (bucketTip_m.HasValue)
			{
				return bucketTip_m.val;
			}

			if (task != null)
			{
				EMessageBox.ShowError("No bucket. The bucket is not calculated. Please define position.", task);
			}
			return null;
		}

		/// <summary>
		/// Walks the selection backwards, so when indices come in ascending order each removal
		/// leaves the lower ones valid; e.g. [1, 3] removes 3, then 1. The shared XML is rewritten
		/// only if something was selected.
		/// </summary>
		void OnRemoveCustomParameter()
		{
			var selectedIndices = EUtil.listSelectMultiple(
				new List<string> { "Name", "Size", "Parameter Type", "Description" },
				new List<List<string>>(_excavatorSizeValues.Select(x => new List<string>() { x.Name, x.Val.ToString(CultureInfo.InvariantCulture), x.ParamType.ToString(), x.Description })),
				"Remove Custom Parameter");
			if (selectedIndices != null)
			{
				for (int i = selectedIndices.Count - 1; i >= 0; i--)
				{
					_excavatorSizeValues.RemoveAt(selectedIndices[i]);
				}
				UpdateSharedData();
			}
		}

		/// <summary>
		/// The parameter is kept only when the dialog is confirmed.
		/// </summary>
		void OnNewCustomParameter()
		{
			var customParam = new ExcavatorSize();
			var af = new AutoForm(customParam, "New Custom Parameter", 300);
			af.HideResetButton();
			if (af.ShowDialog(GlobalSingleton.MF))
			{
				_excavatorSizeValues.Add(customParam);
				UpdateSharedData();
			}
		}

		/// <summary>
		/// Reuses the ExcavatorLiveDataNodes child or creates and attaches one, then adds an entry
		/// to it.
		/// </summary>
		void OnNewLiveData()
		{
			var o = getSelectable<ExcavatorLiveDataNodes>();
			if (o == null)
			{
				o = new ExcavatorLiveDataNodes();
				AddChild(o);
			}
			o?.AddNewLiveData();
		}

		/// <summary>
		/// Same get-or-create pattern for the ExcavatorProfiles child.
		/// </summary>
		void OnNewProfile()
		{
			var o = getSelectable<ExcavatorProfiles>();
			if (o == null)
			{
				o = new ExcavatorProfiles();
				AddChild(o);
			}
			o?.AddNewProfile();
		}

		/// <summary>
		/// Same get-or-create pattern for the ExcavatorVectorHierarchy child.
		/// </summary>
		void OnNewVectorHierarchy()
		{
			var o = getSelectable<ExcavatorVectorHierarchy>();
			if (o == null)
			{
				o = new ExcavatorVectorHierarchy();
				AddChild(o);
			}
			o?.AddNewVectorHierarchy();
		}
		/// <summary>
		/// Same get-or-create pattern for the ExcavatorPOIs child.
		/// </summary>
		void OnNewPointOfInterest()
		{
			var o = getSelectable<ExcavatorPOIs>();
			if (o == null)
			{
				o = new ExcavatorPOIs();
				AddChild(o);
			}
			o?.onNewPointOfInterest();
		}
		public static string s_GetTypeName()
		{
			return "ExcavatorSetupNode";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Order matters: a newly found survey is selected before CheckForExcavation reads Dtm, so
		/// dredging on the same tick already uses it.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			if (_surveyList == null)
			{
				_surveyList = GlobalSingleton.DataModel.getSelectable<SurveysManager>();
			}

			CheckForNewDtm();
			CheckForExcavation();
			CheckForExcavationSize();
			SetExcavationDTMToActive(dbSurWR?.Target);
			return base.OnTimer(ticks);
		}

		/// <summary>
		/// SetSurvey is called only when the active survey differs, so it does not run again on
		/// every tick.
		/// </summary>
		void SetExcavationDTMToActive(DBSurvey dtm)
		{
			if (dtm != null)
			{
				if (GlobalSingleton.DataModel.GetSurvey() != dtm)
				{
					GlobalSingleton.DataModel.SetSurvey(dtm);
				}
			}
		}

		/// <summary>
		/// Feeds the parameter count and each value to a DirtyCheck and republishes every parameter
		/// under its name when a change is reported. A pending calibration angle is published once
		/// and its flag cleared.
		/// </summary>
		void CheckForExcavationSize()
		{
			var dirtyCheck = new DirtyCheck();
			dirtyCheck.add(_excavatorSizeValues.Count);
			foreach (var s in _excavatorSizeValues)
			{
				dirtyCheck.add(s.Val);
			}
			if (dirtyCheck.isDirty())
			{
				foreach (var s in _excavatorSizeValues)
				{ 
				GlobalSingleton.LiveDataHandler.AddData(this, s.Val, s.Name, "Excavator Size Values");
				}
			}
			if(ucaCalibrationResult!=null && ucaCalibrationResult.IsDirty)
            {
				GlobalSingleton.LiveDataHandler.AddData(this, ucaCalibrationResult.BucketCalibrationAngle.x, UcaCalibrationResult.LiveDataLabel, "Excavator Size Values");
				ucaCalibrationResult.IsDirty = false;
			}
		}

		/// <summary>
		/// Marks every unseen survey as seen and selects the last of them in child order as the
		/// newest. Nothing happens while auto-pick is off.
		/// </summary>
		void CheckForNewDtm()
		{

			if (_surveyList != null && _autoPickDtm)
			{
				var allDTMs = _surveyList.m_Children.OfType<DBSurvey>().Where(x => !_dtmHashCodes.Contains(x.GetHashCode())).ToList();
				if (allDTMs.Any())
				{
					foreach (var dtm in allDTMs)
					{
						_dtmHashCodes.Add(dtm.GetHashCode());
					}
					var newestDTM = allDTMs.Last();
					dbSurWR.Target = newestDTM;
				}
			}
		}

		/// <summary>
		/// Uses the sum of the valid points' hash codes to detect movement. The hash is saved
		/// before the size check, so a polygon whose bounding box is longer than 10 on any edge is
		/// skipped until the points move again. Unless only the latest area is wanted, the previous
		/// polygon's points are merged in when its centre is close.
		/// </summary>
		void CheckForExcavation()
		{
			if (Dtm != null)
			{
				var points = _areaPoints.Where(x => x.val != null).Select(x => x.val).ToList();
				int hashCode = 0;
				foreach (var point in points)
				{
					hashCode += point.GetHashCode();
				}
				if (hashCode != _lastPointHashcode)
				{
					_lastPointHashcode = hashCode;

					var bbox = new EBoundingBox();
					bbox.Add(points);
					if (bbox.LongestEdge() > 10)
					{
						return;
					}

					var newDredgePoints = new List<EVector3D>();

					if (!_onlyExcavateUsingLatestPolygon)
					{
						if (oldPointsWithinProperDistanceFromNewPoints(vLastDredgePoints, points))		//Update last and new polygon if one polygon only and current point collection completed.
						{
							newDredgePoints.AddRange(vLastDredgePoints);
						}
					}
					newDredgePoints.AddRange(points);
					Dtm.dredgePolygon(newDredgePoints);
					vLastDredgePoints.Clear();
					// The current points are kept even when no merge happened, so the next polygon
					// is always compared with this one.
					vLastDredgePoints.AddRange(points);
				}
			}
		}

		/// <summary>
		/// Compares bounding-box centres; a squared distance under 100 means the centres are closer
		/// than 10. E.g. centres offset by (6, 7) give 36 + 49 = 85, so the points are merged.
		/// </summary>
		bool oldPointsWithinProperDistanceFromNewPoints(List<EVector3D> oldPoints, List<EVector3D> newPoints)
		{
			var oldPolygon = new EBoundingBox();
			var newPolygon = new EBoundingBox();
			oldPolygon.Add(oldPoints);
			newPolygon.Add(newPoints);
			EVector3D comparePointOldPoly = oldPolygon.Center;

			if (newPolygon.Center.SquaredDistance(comparePointOldPoly) < 100)       //10m around newest dredge time polygon
			{
				return true;
			}
			return false;
		}
	}
}
