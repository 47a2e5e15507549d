// System
using System;
using System.Drawing;	// Color operations

namespace NaviModel.MOVE3
{
	/// <summary>
	/// Wraps a geodetic survey station from the MOVE3 library so that it can be edited, adjusted,
	/// drawn and saved as part of a network project. Reads and writes of coordinates, uncertainties
	/// and constraints go through the Sp property to the underlying point. Position changes from
	/// the grid or from dragging are mirrored into position_m only while measured coordinates are
	/// on display. RefreshSurveyPointGeodeticStatistics pulls adjusted coordinates, the error
	/// ellipse and T- and W-test values into local fields, which RefreshStatistics, the grid and
	/// the draw calls then read. On load, Serialize fills a temporary point, and Notify later
	/// copies it into a point created by the project's factory once a project exists.
	/// </summary>
	public class NmSurveyPointGeodetic : NmSurveyPoint
	{
		// Variables associated with constructors
		private double _dDepthOffset;
		/// <summary>
		/// Backs the grid toggle that adds the centering, instrument height, deflection and geoid
		/// rows. It is serialized but never sent to the MOVE3 point.
		/// </summary>
		private bool m_bShowAdvancesErrorSettings;
		/// <summary>
		/// Holds the station data read by Serialize during loading until Notify copies it into the
		/// project-created point. Between those two calls it is the only copy of the loaded station
		/// values.
		/// </summary>
		private SurveyPointGeodetic _surveyPointTemp;

		// Variables
		protected double _latitudeAdjusted = double.NaN;
		/// <summary>
		/// The adjusted coordinates and test statistics start as NaN (or -1 for the dimension).
		/// They only change when a fetch finds an adjusted result or a saved session is loaded, so
		/// NaN means nothing is known yet.
		/// </summary>
		protected double _longitudeAdjusted = double.NaN;
		protected double _depthAdjusted = double.NaN;
		protected double _dTTest = double.NaN;
		protected double _dTTestFactor = double.NaN;
		protected int _iTTestDim = -1;
		protected double _dTTestEstimateErrorLon = double.NaN;
		protected double _dTTestEstimateErrorLat = double.NaN;
		protected double _dTTestEstimateErrorDepth = double.NaN;
		protected double _dWTestLon = double.NaN;
		protected double _dWTestFactorLon = double.NaN;
		protected double _dWTestEstimateErrorLon = double.NaN;
		protected double _dWTestLat = double.NaN;
		protected double _dWTestFactorLat = double.NaN;
		protected double _dWTestEstimateErrorLat = double.NaN;
		protected double _dWTestDepth = double.NaN;
		protected double _dWTestFactorDepth = double.NaN;
		protected double _dWTestEstimateErrorDepth = double.NaN;


		// C'tor - Initialize component
		public NmSurveyPointGeodetic(SurveyPointGeodetic surveyPoint) : base(surveyPoint, SurveyPoint.PointTypes.Geodetic)
		{
			// The station starts with its height constrained as fixed. The horizontal constraint
			// is left as the MOVE3 point sets it.
			this.EModel.Name = surveyPoint.StationName;
			this.Sp.FixedHeight = MOVE3COMLib.move3FixedType.cFixed;
		}

		#region diverse

		private SurveyPointGeodetic Sp
		{
			// The cast assumes the base point field holds a geodetic point. The constructor and
			// Notify are the places that set it.
			get { return (SurveyPointGeodetic)this._surveyPoint; }
		}

		public static string s_GetTypeName()
		{
			return "NmSurveyPointGeodetic";
		}
		public override string GetTypeName()
		{
			return NmSurveyPointGeodetic.s_GetTypeName();
		}

		public override int AddToProject(Move3Project m3Project)
		{
			// Adds the underlying MOVE3 point to the project and passes its integer result back
			// unchanged.
			return Sp.AddToProject(m3Project);
		}


		public override void RefreshStatistics(bool bUseAdjustedCoordinatesForDisplay, bool bShowOriginalStationPoints)
		{
			// Fetches fresh adjustment results first, so the adjusted values read below are
			// current.
			RefreshSurveyPointGeodeticStatistics();

			if (bUseAdjustedCoordinatesForDisplay)
			{
				this.bAdjustedCoordinatesInUse = true;
				// Each axis falls back on its own to the measured value when the adjusted one is
				// NaN. For example, a 2D adjustment with a NaN depth still shows the adjusted
				// longitude and latitude but the measured depth.
				position_m.X = (!Double.IsNaN(this.LongitudeAdjusted)) ? this.LongitudeAdjusted : this.Longitude;
				position_m.Y = (!Double.IsNaN(this.LatitudeAdjusted)) ? this.LatitudeAdjusted : this.Latitude;
				position_m.Z = (!Double.IsNaN(this.DepthAdjusted)) ? this.DepthAdjusted : this.Depth;
			}
			else
			{
				this.bAdjustedCoordinatesInUse = false;
				position_m.X = this.Longitude;
				position_m.Y = this.Latitude;
				position_m.Z = this.Depth;
			}

			// Stored so that the coordinate setters and SetDepth know whether they may overwrite
			// position_m.
			this.m_bUseAdjustedCoordinatesForDisplay = bUseAdjustedCoordinatesForDisplay;
			this._bShowOriginalStationPoints = bShowOriginalStationPoints;
		}

		public override void AssignDefaultUncertainty(Move3Config config)
		{
			// Copies the project-wide default standard deviations. The Std setters ignore negative
			// values, so a negative default leaves the old value in place.
			this.StdLatitude = config.SDDefaultLatitude_m;
			this.StdLongitude = config.SDDefaultLongitude_m;
			this.StdDepth = config.SDDefaultVertical_m;
		}

		/// <summary>
		/// pos.x is treated as longitude and pos.y as latitude, the order RefreshStatistics uses.
		/// </summary>
		public override void SetPosition(Alvetro.Common.MGeometry.EVector3D pos, Move3Project m3Project)
		{
			// Uses pos.x as longitude and pos.y as latitude. Depth goes through SetDepth so that
			// it is converted to a height before it reaches the MOVE3 point.
			this.Longitude = pos.x;
			this.Latitude = pos.y;
			this.SetDepth(pos.z, m3Project);

		}

		public override void InitializeDepthOffsetFromDTM()
		{
			// DTM-based depth offsets are not supported for geodetic points, so any call throws.
			// The offset is handled through the DepthOffset setter instead.
			throw new NotSupportedException("Lat Lon operations cannot be performed on the DTM");
		}

		private void SetDepth(double posZ, Move3Project m3Project)
		{
			// The MOVE3 point always stores a height. DepthToHeight converts the depth according
			// to the project's UseDepthAsHeight setting.
			Sp.Height = Helper.HeightConverter.DepthToHeight(posZ, m3Project.UseDepthAsHeight);
			// position_m.Z is left alone while adjusted coordinates are displayed, so that a depth
			// edit does not replace the adjusted value on screen.
			if (false == this.m_bUseAdjustedCoordinatesForDisplay)
				position_m.Z = posZ;
		}

		private int RefreshSurveyPointGeodeticStatistics()
		{
			MOVE3COMLib.move3StationType sType;

			// Fetch adjusted results - move3StationType contains type of datum... 
			int adjDim = Sp.GetAdjustedCoordinates(out _latitudeAdjusted, out _longitudeAdjusted, out _depthAdjusted, out sType);

			// Adjusted coordinates are written into the fields on every call. A dimension of zero
			// or less skips the ellipse and test fetch, so those fields keep whatever values they
			// held before.
			if (adjDim > 0)
			{
				// Fills the semi-axes and orientation directly into the shared absolute error
				// ellipse that the grid and DrawTransparentGL read.
				Sp.GetStandardEllipses(out _errorEllipseAbsolute._dMajorAxis, out _errorEllipseAbsolute._dMinorAxis, out _errorEllipseAbsolute._dPhi);
				_errorEllipseAbsolute._dRadiusCriterionCircle = Sp.GetRadiusCriterionCircle();
				this._errorEllipseAbsolute._dRelativeHeightSD = Sp.GetSdAdjustedHeight();

				Sp.GetTTest(out _dTTest, out _dTTestFactor, out _iTTestDim,
							out _dTTestEstimateErrorLon,
							out _dTTestEstimateErrorLat,
							out _dTTestEstimateErrorDepth);

				Sp.GetWTestLongitude(out _dWTestLon, out _dWTestFactorLon, out _dWTestEstimateErrorLon);
				Sp.GetWTestLatitude(out _dWTestLat, out _dWTestFactorLat, out _dWTestEstimateErrorLat);
				Sp.GetWTestHeight(out _dWTestDepth, out _dWTestFactorDepth, out _dWTestEstimateErrorDepth);
			}

			// The dimension returned here is reused by AdjustmentUpdatedResults for the grid
			// heading and to decide whether statistics are shown.
			return adjDim;
		}

		public override bool OnTimer(int ticks)
		{
			bool bUpdated = base.OnTimer(ticks);

			// The centre comes back scaled by 100 and is scaled by 0.01 below. For example, x =
			// 1050 becomes a longitude of 10.5.
			Alvetro.Common.MGeometry.EVector3D center = this.GetCenterPositionENZ_cm();
			Alvetro.Common.Utils.DirtyCheck posDirty = Alvetro.Common.Utils.DirtyCheck.begin(this, "GeodeticSurveyPointPosCheck").add(center.x).add(center.y);
			// Horizontal and depth changes are checked under separate keys, so that a pure depth
			// drag does not rewrite latitude and longitude.
			if (posDirty.isDirty())
			{
				// While adjusted coordinates are displayed, the drawn centre is the adjusted
				// position, so it is not written back as a measured coordinate.
				if (this.bAdjustedCoordinatesInUse == false)
				{
					// center.x goes to Longitude and center.y to Latitude, the same order
					// RefreshStatistics uses when it puts Longitude into position_m.X.
					this.Longitude = center.x * 0.01;
					this.Latitude = center.y * 0.01;
				}
			}

			Alvetro.Common.Utils.DirtyCheck depthDirty = Alvetro.Common.Utils.DirtyCheck.begin(this, "GeodeticSurveyPointDepthCheck").add(center.z);
			if (depthDirty.isDirty())
			{
				if (this.bAdjustedCoordinatesInUse == false)
				{
					double dNewDepth_m = (center.z * 0.01);
					// With an active terrain model, the move is expressed as a change of height
					// above the seafloor. For example, with seafloor depth 100, offset 5 and depth
					// 95, a drag to 97 gives delta 2 and offset 3. The DepthOffset setter then
					// sets depth to 100 − 3 = 97.
					if (this.GetActiveDTM() != null)
					{
						// Remove depth offset before updating depth 
						double dOldDepth_m = this.Depth;
						double dDeltaDepth_m = dNewDepth_m - dOldDepth_m;
						DepthOffset = DepthOffset - dDeltaDepth_m;	
					}
					else
					{
						// Without an active terrain model, the dragged depth is stored directly.
						this.Depth = dNewDepth_m;
					}
				}
			}

			// Reports only what the base class updated. The coordinate changes made here do not
			// change the return value.
			return (bUpdated);
		}


		// Handle data shown in status window on left side of dynamicTable.
		protected override SelroNor.StatusBulb UpdateStatusBulb()
		{
			// The bulb reflects the selection status and is coloured with the display setting for
			// deactivated observations.
			Color deactivatedColor = this.GetProject().GetConfigDisplay().SurveyObservationDeactivatedColor;
			Helper.StatusBulbActivation bulb = new Helper.StatusBulbActivation(this.SelectionStatus, deactivatedColor);
			return bulb;
		}
	
		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
		{
			// Without a project there is no depth/height mode or configuration, so no rows are
			// added.
			Move3Project m3Project = this.GetProject();
			if (m3Project == null)
				return;

			bool bIsDepth = m3Project.UseDepthAsHeight;
			double dDummy = double.NaN;

			// dDummy receives the terrain value at the station, but it is not used here. Only the
			// presence of a terrain model matters for which depth rows appear.
			bool        bContainsDTM = this.HasValidDTM(this.Easting, this.Northing, out dDummy);

			// The second argument of each entry matches a public property of this class, such as
			// "Name" or "SelectionStatus". Renaming a property requires changing the matching
			// string here.
			SelroNor.dynamicEntry deName = (SelroNor.dynamicEntry)dgc.addString("Name", "Name", "Station Name for geodetic survey point. Station name must be unique.");
			deName.onChanged += OnNameChangedFromGUI;
			
			((SelroNor.dynamicEntry)dgc.addEnum("Survey Point Type", "SurveyPointType", "Type of survey point.")).setReadOnly(true);
			
			dgc.addEnum("Selection Status", "SelectionStatus", "Set selection status. Deselected stations will not be used in network adjustment.");

			dgc.addCategory("Position");
			dgc.addDouble("Latitude", "Latitude", "deg", 1.0, 6, "Latitude.");
			dgc.addDouble("Longitude", "Longitude", "deg", 1.0, 6, "Longitude.");

			// The %DH% placeholder becomes a depth or height wording depending on the project
			// mode. This lets one row serve both conventions.
			dgc.addDoubleWithZUnit(Helper.HeightConverter.GenerateDepthHeightLabel("%DH%", bIsDepth), "Depth", 1.0,
																								Helper.HeightConverter.GenerateDepthHeightLabel("%DH%", bIsDepth));
			// The station-height row appears only with a terrain model and in depth mode. In
			// height mode with a terrain model, the offset is neither shown nor reset.
			if (bContainsDTM && bIsDepth)
			{
				dgc.addDoubleWithZUnit(Helper.HeightConverter.GenerateDepthHeightLabel("Station height", bIsDepth), "DepthOffset", 1.0,
																										Helper.HeightConverter.GenerateDepthHeightLabel("Station height above seafloor.", bIsDepth));
			}
			else if (!bContainsDTM)
			{
				// Without a terrain model the offset is cleared while the grid is built. Opening
				// the grid therefore has this side effect.
				this.DepthOffset = 0.0;
			}

			dgc.addCategory("Settings");
			SelroNor.dynamicEntry deFixedPosition = (SelroNor.dynamicEntry)dgc.addEnum("Fixed Position", "FixedPosition", "Position constraint. For Control Points set to Fixed. Default = Free.");
			// Changing either constraint refreshes this object, presumably so the grid and display
			// pick up the new state.
			deFixedPosition.onChanged += delegate () { Refresh(this); };
			SelroNor.dynamicEntry deFixedHeight   = (SelroNor.dynamicEntry)dgc.addEnum(Helper.HeightConverter.GenerateDepthHeightLabel("Fixed %DH%", bIsDepth), "FixedDepth",
																Helper.HeightConverter.GenerateDepthHeightLabel("%DH% constraint. For Control Points set to Fixed. Default = Free.", bIsDepth));
			deFixedHeight.onChanged   += delegate () { Refresh(this); };

			dgc.addCategory("Error Settings");
			dgc.addDoubleWithXYUnit("Std Latitude", "StdLatitude", 1.0,
										"Standard deviation for latitude coordinate. Value must be >= 0.0 meter.");
			dgc.addDoubleWithXYUnit("Std Longitude", "StdLongitude", 1.0,
										"Standard deviation for longitude coordinate. Value must be >= 0.0 meter.");

			dgc.addDoubleWithZUnit(Helper.HeightConverter.GenerateDepthHeightLabel("SD %DH%", bIsDepth), "StdDepth", 1.0,
																			Helper.HeightConverter.GenerateDepthHeightLabel("Standard deviation for %DH% coordinate. Value must be >= 0.0 meter.", bIsDepth));
			SelroNor.dynamicEntry deAdvErrorSetting = (SelroNor.dynamicEntry)dgc.addBool("Show Advanced Error Settings", "ShowAdvancesErrorSettings", "Show advanced error settings such as centering error and deflection etc.");
			// Toggling the flag refreshes this object, so the grid is rebuilt and the advanced
			// rows below appear or disappear.
			deAdvErrorSetting.onChanged += delegate () { Refresh(this); };
			if (this.ShowAdvancesErrorSettings)
			{
				dgc.addDoubleWithXYUnit("Centering Error", "IdealCE", 1.0,
											"Ideal Centering Error. Value must be >= 0.0 meter.");
				dgc.addDoubleWithZUnit("Instrument Height Error", "IdealHI", 1.0,
											"Ideal Height of Instrument error. Value must be >= 0.0 meter.");
				dgc.addEnum("Deflection", "DeflectionFixed", "Toggle use of deflection to free or fixed. Default = Free.");
				dgc.addDoubleWithDirectionUnit("Deflection Easting", "DeflectionE", 1.0, "Deflection Easting.");
				dgc.addDoubleWithDirectionUnit("Deflection Northing", "DeflectionN", 1.0, "Deflection Northing.");
				dgc.addDoubleWithZUnit("Geoid Height", "GeoidHeight", 1.0, "Geoide Height. A geoid height must be specified in order for deflection to be applied.");
			}

			// Calculated adjusted statistics
			int dim = -1;
			// This call refetches adjustment results from MOVE3 every time the grid is built. The
			// adjusted sections are added only when the reported dimension is positive.
			if (AdjustmentUpdatedResults(out dim))
			{
				// The dimension becomes part of the heading. For example, a dimension of 3 gives
				// "Adjusted Coordinates 3D".
				dgc.addCategory("Adjusted Coordinates " + dim.ToString() + "D");
				dgc.addDoubleWithXYUnit("Adjusted Latitude", "LatitudeAdjusted", 1.0,
																			"Adjusted Latitude coordinate.");
				dgc.addDoubleWithXYUnit("Residual Latitude", "LatitudeResidual", 1.0,
																			"Residual on Latitude coordinate, Residual=Measured-Adjusted.");
				dgc.addDoubleWithXYUnit("Adjusted Longitude", "LongitudeAdjusted", 1.0,
																			"Adjusted Longitude coordinate.");
				dgc.addDoubleWithXYUnit("Residual Longitude", "LongitudeResidual", 1.0,
																			"Residual on Longitude coordinate, Residual=Measured-Adjusted.");
				dgc.addDoubleWithZUnit("Adjusted Depth", "DepthAdjusted", 1.0,
																			"Adjusted depth.");
				dgc.addDoubleWithZUnit("Residual Depth", "DepthResidual", 1.0,
																			"Residual on Depth coordinate, Residual=Measured-Adjusted.");

				dgc.addCategory("Error Ellipse");
				dgc.addDoubleWithXYUnit("Semi Major Axis", "ErrorEllipseSemiMajorAxis", 1.0,
																			"Error Ellipse, Semi Major Axis");
				dgc.addDoubleWithXYUnit("Semi Minor Axis", "ErrorEllipseSemiMinorAxis", 1.0,
																			"Error Ellipse, Semi Minor Axis.");
				dgc.addDouble("Semi Major/Semi Minor", "SemiMajorOverSemiMinorAxis", "", 1.0, 2,
																			"Calculated proportion of Semi Major Axis /Semi Minor Axis.");
				// The criterion circle rows are skipped while its radius is NaN.
				if (!Double.IsNaN(this.RadiusCriterionCircle))
				{
					dgc.addDoubleWithXYUnit("Radius Criterion Circle", "RadiusCriterionCircle", 1.0,
																			"Radius of the criterion circle, RCC, scaled with confidence level. NOTE: Only computed in free networks.");
					dgc.addDouble("Semi Major/Radius Crit. Circle", "MajorOverRCC", "", 1.0, 2,
																			"Calculated proportion of Relative Semi Major Axis/Radius Criterion Circle.");
				}
				dgc.addDoubleWithDirectionUnit("Orientation", "ErrorEllipseOrientation", "Error Ellipse, Orientation.");

				// TTestFactor is exposed as a property but has no row of its own.
				dgc.addCategory("T-Test Statistics");
				dgc.addDouble("T-Test", "TTest", "", 1.0, 4, "T-Test.");
				dgc.addInt("T-Test Dim", "TTestDim", "", 1.0, "T-Test number of dimensions.");
				dgc.addDouble("T-Test Error Lon", "TTestEstimateErrorLon", "", 1.0, 4, "T-Test error estimate Longitude.");
				dgc.addDouble("T-Test Error Lat", "TTestEstimateErrorLat", "", 1.0, 4, "T-Test error estimate Latitude.");
				dgc.addDouble(Helper.HeightConverter.GenerateDepthHeightLabel("T-Test Error %DH%", bIsDepth), "TTestEstimateErrorDepth", 
																											"", 1.0, 4, 
																			Helper.HeightConverter.GenerateDepthHeightLabel("T-Test error estimate %DH%", bIsDepth));

				dgc.addCategory("W-Test Statistics");
				// The W-test factors are likewise kept and serialized but not listed in the grid.
				dgc.addDouble("W-Test Lon", "WTestLon", "", 1.0, 4, "W-Test Longitude.");

				dgc.addDouble("W-Test Error Lon", "WTestEstimateErrorLon", "", 1.0, 4, "W-Test error estimate Longitude.");
				dgc.addDouble("W-Test Lat", "WTestLat", "", 1.0, 4, "W-Test Latitude.");
				dgc.addDouble("W-Test Error Lat", "WTestEstimateErrorLat", "", 1.0, 4, "W-Test error estimate Latitude.");
				dgc.addDouble(Helper.HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", bIsDepth), "WTestDepth", 
																								"", 1.0, 4, 
																			Helper.HeightConverter.GenerateDepthHeightLabel("W-Test %DH%", bIsDepth));
				dgc.addDouble(Helper.HeightConverter.GenerateDepthHeightLabel("W-Test %DH% Error", bIsDepth), "WTestEstimateErrorDepth",
																										"", 1.0, 4, 
																			Helper.HeightConverter.GenerateDepthHeightLabel("W-Test error estimate %DH%", bIsDepth));
			}
		}

		#endregion


		#region PropertiesInDynamicTable
		public NmSurveyPoint.DeselectionType SelectionStatus
		{
			// Translates between the MOVE3 deselection enum and the application's own enum in both
			// directions.
			get { return NmSurveyPoint.move3DeselectionTypeToNmDeselectionType(Sp.Deselection); }
			set
			{
				Sp.Deselection = NmSurveyPoint.nmDeselectionTypeToMove3DeselectionType(value);
				// Marks the tree entry as dirty so that its displayed information is rebuilt after
				// the selection status changes.
				treeNodeInfoIsDirty = true;
			}
		}

		public string FeatureCode
		{
			get { return Sp.FeatureCode; }
			set { Sp.FeatureCode = value; }
		}
		
		public double Latitude
		{
			get { return Sp.Latitude; }
			set {
				// Latitude is mirrored into position_m.Y, matching RefreshStatistics, but only
				// while measured coordinates are displayed.
				Sp.Latitude = value;
				if(!this.m_bUseAdjustedCoordinatesForDisplay)
					position_m.Y = value;
			}
		}

		public double Longitude
		{
			get { return Sp.Longitude; }
			set {
				// Longitude is mirrored into position_m.X under the same condition.
				Sp.Longitude = value;
				if (!this.m_bUseAdjustedCoordinatesForDisplay)
					position_m.X = value;
			}
		}

		public double Depth
		{
			get {
				Move3Project m3Project = this.GetProject();
				// The stored height is converted back to a depth on each read, using the current
				// project mode.
				return Helper.HeightConverter.HeightToDepth(Sp.Height, m3Project.UseDepthAsHeight);
			}
			set {
				Move3Project m3Project = this.GetProject();
				SetDepth(value, m3Project);
			}
		}

		public double DepthOffset
		{
			get { return _dDepthOffset; }
			set {
				double dDummy = double.NaN;
				// dDummy receives the terrain depth or height at the station's easting and
				// northing. That value is the reference the offset is measured from.
				bool bContainsDTM = this.HasValidDTM(this.Easting, this.Northing, out dDummy);
				if (bContainsDTM)
				{
					_dDepthOffset = value;
					if (this.GetActiveDTM() != null)
					{
						// Depth is derived as terrain value minus offset. For example, a terrain
						// value of 100 with an offset of 5 gives a depth of 95.
						double dNewDepth_m = dDummy - _dDepthOffset;
						SetDepth(dNewDepth_m, this.GetProject());
					}
					else
					{
						// A terrain model exists under the station, but none is active, so there
						// is nothing to measure from.
						_dDepthOffset = 0.0;		// reset depht offset as geodetic survey point does not intersect with active dtm 
					}
				}
				else
				{
					_dDepthOffset = 0.0;           // reset depht offset as geodetic survey point does not intersect with any dtm
				}
			}
		}

		public NmSurveyPoint.FixedType FixedPosition
		{
			get {
				return NmSurveyPoint.move3FixedTypeToNmFixedType(Sp.FixedPosition);
			}
			// The grid's Fixed Position and Fixed Depth entries both go through the shared
			// conversion helpers to the MOVE3 constraint type.
			set { Sp.FixedPosition = NmSurveyPoint.nmFixedTypeToMove3FixedType(value); }
		}

		public NmSurveyPoint.FixedType FixedDepth
		{
			get {
				return NmSurveyPoint.move3FixedTypeToNmFixedType(Sp.FixedHeight);
			}
			set { Sp.FixedHeight = NmSurveyPoint.nmFixedTypeToMove3FixedType(value); }
		}
		#region Uncertainty (Error settings)
		public double StdLatitude
		{
			get { return Sp.SdLatitude; }
			set {
				// Negative values are ignored silently and the old value is kept. Zero is
				// accepted, and NaN passes the test because the comparison is false for it.
				if (value < 0.0)
					return;

				Sp.SdLatitude = value;
			}
		}

		public double StdLongitude
		{
			get { return Sp.SdLongitude; }
			set {
				if (value < 0.0)
					return;

				Sp.SdLongitude = value;
			}
		}

		public double StdDepth
		{
			get { return Sp.SdHeight; }
			set {
				if (value < 0.0)
					return;

				Sp.SdHeight = value; }
		}

		public bool ShowAdvancesErrorSettings
		{
			get { return m_bShowAdvancesErrorSettings; }
			// Only affects which rows GetDynamicGrid adds.
			set { m_bShowAdvancesErrorSettings = value; }
		}

		public double IdealCE
		{
			get { return Sp.IdealCE; }
			set {
				// The same rule as the standard deviations applies here: negative input is dropped
				// without notice.
				if (value < 0.0)
					return;

				Sp.IdealCE = value;
			}
		}

		public double IdealHI
		{
			get { return Sp.IdealHI; }
			set {
				if (value < 0.0)
					return;

				Sp.IdealHI = value; }
		}

		public NmSurveyPoint.FixedType DeflectionFixed
		{
			get { return NmSurveyPoint.move3FixedTypeToNmFixedType(Sp.DeflectionFixed); }
			set { Sp.DeflectionFixed = NmSurveyPoint.nmFixedTypeToMove3FixedType(value); }
		}

		public double DeflectionE
		{
			get { return Sp.DeflectionE; }
			set { Sp.DeflectionE = value; }
		}

		public double DeflectionN
		{
			get { return Sp.DeflectionN; }
			set { Sp.DeflectionN = value; }
		}

		public double GeoidHeight
		{
			get {
				Move3Project m3Project = this.GetProject();
				// The geoid height goes through the same depth/height conversion as the station
				// depth, so it follows the project mode.
				return Helper.HeightConverter.HeightToDepth(Sp.GeoidHeight, m3Project.UseDepthAsHeight);
			}
			set {
				Move3Project m3Project = this.GetProject();
				Sp.GeoidHeight = Helper.HeightConverter.DepthToHeight(value, m3Project.UseDepthAsHeight);
			}
		}
		#endregion Uncertainty (Error settings)
		#region Adjustment
		protected bool AdjustmentUpdatedResults(out int dim)
		{
			// This refreshes the cached statistics as a side effect. It is not a read-only check.
			dim = RefreshSurveyPointGeodeticStatistics();
			return dim > 0;
		}

		public double LatitudeAdjusted
		{
			get { return _latitudeAdjusted; }
		}
		public double LatitudeResidual
		{
			// Residual is measured minus adjusted. It is NaN before any adjustment, because the
			// adjusted field starts as NaN.
			get { return Latitude - LatitudeAdjusted; }
		}

		public double LongitudeAdjusted
		{
			get { return _longitudeAdjusted; }
		}
		public double LongitudeResidual
		{
			get { return Longitude - LongitudeAdjusted; }
		}

		public double DepthAdjusted
		{
			get {
				// Note that special caution must be applied when using Height... geoid height etc MUST be taken into account.
				// I.e. do NOT naively use Depth and unless applicable adjusted depth is with respect to the ellipsoid!
				return _depthAdjusted * -1.0;
			}
		}
		public double DepthResidual
		{
			// Compares the converted measured depth with the negated adjusted value.
			// DrawTransparentGL also uses this residual as the vertical extent of the ellipse.
			get { return this.Depth - DepthAdjusted; }
		}

		public double ErrorEllipseSemiMajorAxis
		{
			get { return this._errorEllipseAbsolute.MajorAxis; }
		}
		public double ErrorEllipseSemiMinorAxis
		{
			get { return this._errorEllipseAbsolute.MinorAxis; }
		}
		public double ErrorEllipseOrientation
		{
			// The ellipse angle is stored in radians and converted to the direction unit
			// configured for display.
			get { return Helper.DirectionConverter.RadToUnit(this._errorEllipseAbsolute.Phi); }
		}
		public double SemiMajorOverSemiMinorAxis
		{
			get { return this._errorEllipseAbsolute.MajorOverMinor; }
		}
		public double RadiusCriterionCircle
		{
			get { return this._errorEllipseAbsolute.RadiusCriterionCircle; }
		}
		public double MajorOverRCC
		{
			get { return this._errorEllipseAbsolute.MajorOverRadiusCriterionCircle; }
		}
		public double TTest
		{
			get { return _dTTest; }
		}
		public double TTestFactor
		{
			get { return _dTTestFactor; }
		}
		public int TTestDim
		{
			get { return _iTTestDim; }
		}
		public double TTestEstimateErrorLon
		{
			get { return _dTTestEstimateErrorLon; }
		}
		public double TTestEstimateErrorLat
		{
			get { return _dTTestEstimateErrorLat; }
		}
		public double TTestEstimateErrorDepth
		{
			get { return _dTTestEstimateErrorDepth; }
		}

		public double WTestLon
		{
			get { return _dWTestLon; }
		}
		public double WTestFactorLon
		{
			get { return _dWTestFactorLon; }
		}
		public double WTestEstimateErrorLon
		{
			get { return _dWTestEstimateErrorLon; }
		}
		public double WTestLat
		{
			get { return _dWTestLat; }
		}
		public double WTestFactorLat
		{
			get { return _dWTestFactorLat; }
		}
		public double WTestEstimateErrorLat
		{
			get { return _dWTestEstimateErrorLat; }
		}
		public double WTestDepth
		{
			get { return _dWTestDepth; }
		}
		public double WTestFactorDepth
		{
			get { return _dWTestFactorDepth; }
		}
		public double WTestEstimateErrorDepth
		{
			get { return _dWTestEstimateErrorDepth; }
		}

		#endregion Adjustment
		#endregion PropertiesInDynamicTable


		#region Session
		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			// The base class is serialized first. The field order below is symmetric for saving
			// and loading, and missing keys fall back to the given defaults, such as NaN for the
			// statistics.
			base.Serialize(ser);

			ser.SerializeDouble(ref _dDepthOffset, "DepthOffset", 0.0);
			ser.SerializeEnum<SurveyPoint.PointTypes>(ref _surveyPointType, "SurveyPointType", SurveyPoint.PointTypes.Geodetic);
			ser.SerializeBool(ref m_bShowAdvancesErrorSettings, "ShowAdvancesErrorSettings", false);

			ser.SerializeDouble(ref _longitudeAdjusted, "LongitudeAdjusted", double.NaN);
			ser.SerializeDouble(ref _latitudeAdjusted, "LatitudeAdjusted", double.NaN);
			ser.SerializeDouble(ref _depthAdjusted, "DepthAdjusted", double.NaN);

			ser.SerializeDouble(ref _errorEllipseAbsolute._dMajorAxis, "ErrorEllipseSemiMajorAxis", double.NaN);
			ser.SerializeDouble(ref _errorEllipseAbsolute._dMinorAxis, "ErrorEllipseSemiMinorAxis", double.NaN);
			ser.SerializeDouble(ref _errorEllipseAbsolute._dPhi, "ErrorEllipseOrientation", double.NaN);
			ser.SerializeDouble(ref _errorEllipseAbsolute._dRadiusCriterionCircle, "RadiusCriterionCircle", double.NaN);
			ser.SerializeDouble(ref _errorEllipseAbsolute._dRelativeHeightSD, "RelativeHeightSD", double.NaN);

			ser.SerializeDouble(ref _dTTest, "TTest", double.NaN);
			ser.SerializeDouble(ref _dTTestFactor, "TTestFactor", double.NaN);
			ser.SerializeInt(ref _iTTestDim, "TTestDim", -1);
			ser.SerializeDouble(ref _dTTestEstimateErrorLon, "TTestEstimateErrorLon", double.NaN);
			ser.SerializeDouble(ref _dTTestEstimateErrorLat, "TTestEstimateErrorLat", double.NaN);
			ser.SerializeDouble(ref _dTTestEstimateErrorDepth, "TTestEstimateErrorDepth", double.NaN);

			ser.SerializeDouble(ref _dWTestLon, "WTestLongitude", double.NaN);
			ser.SerializeDouble(ref _dWTestFactorLon, "WTestFactorLongitude", double.NaN);
			ser.SerializeDouble(ref _dWTestEstimateErrorLon, "WTestEstimateErrorLongitude", double.NaN);
			ser.SerializeDouble(ref _dWTestLat, "WTestLatitude", double.NaN);
			ser.SerializeDouble(ref _dWTestFactorLat, "WTestFactorLatitude", double.NaN);
			ser.SerializeDouble(ref _dWTestEstimateErrorLat, "WTestEstimateErrorLatitude", double.NaN);
			ser.SerializeDouble(ref _dWTestDepth, "WTestDepth", double.NaN);
			ser.SerializeDouble(ref _dWTestFactorDepth, "WTestFactorDepth", double.NaN);
			ser.SerializeDouble(ref _dWTestEstimateErrorDepth, "WTestEstimateErrorDepth", double.NaN);

			// On save, the live MOVE3 point is written under the same key that loading reads from.
			if (ser.IsSaving())
			{
				ser.SerializeClass(this.Sp, "SurveyPointGeodeticClass");
			}

			if (ser.IsLoading())
			{
				// Create a temporary instance of Survey Point, that later will be moved into the project.
				// After use this temporary object will be destroyed.

				// At this time no project is available, and survey point must not be created yet.
				try
				{
					// The temporary point is created outside any project. If creation fails, the
					// error is shown and loading of this station stops before its data is read.
					_surveyPointTemp = new SurveyPointGeodetic();
				}
				catch (Exception exp)
				{
					Alvetro.Utils.EMessageBox.ShowError("Unable to load Geodetic Network Survey Point. " + exp.Message, "Geodetic Network Error");
					return;
				}
				ser.SerializeClass(_surveyPointTemp, "SurveyPointGeodeticClass");
			}
		}
		#endregion Session

		#region Notification

		public override void Notify(ENMSelectable.NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
			{
				Move3Project m3Project = this.GetProject();
				// The real point is created by the project's factory from the loaded type. The
				// type check comes after creation, so a non-geodetic saved type throws before any
				// data is copied.
				this._surveyPoint = m3Project.GetMove3Factory().CreateMove3Point(this._surveyPointType);
				if (_surveyPointType != SurveyPoint.PointTypes.Geodetic)
					throw new NotSupportedException("Invalid survey point type: " + this._surveyPointType.ToString() + " Expected type: Geodetic.");

				// Now we have a project, and we can safely move data from temporary storage into the project
				((SurveyPointGeodetic)this._surveyPoint).CopyFrom(_surveyPointTemp);
				// Dropping the reference ends the temporary object's role. Later Serialize loads
				// create a new one.
				_surveyPointTemp = null;
			}
		}
		#endregion Notification

		#region GL operations
		public override void DrawGL(CaltaTec.GLParameters Glp)
		{
			base.DrawGL(Glp);

			// The selection highlight is drawn on top of the base rendering, in the configured
			// selection colour.
			if (this.IsSelected())
			{
				Move3ConfigDisplay displayConfig = this.GetProject().GetConfigDisplay();
				DrawSelectedSurveyPoint(Glp, displayConfig.SurveyPointSelectionColor);
			}
		}

		public bool HasAdjustedCoordinates
		{
			// Depth is not considered, so a result with NaN adjusted depth still counts as
			// adjusted here.
			get { return !double.IsNaN(this._latitudeAdjusted) && !double.IsNaN(this._longitudeAdjusted); }
		}
		public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
		{
			base.DrawTransparentGL(Glp);

			Move3ConfigDisplay displayConfig = this.GetProject().GetConfigDisplay();

			if (this.HasAdjustedCoordinates && this._bDrawStatisticSymbolsForStations == true)
			{
				// Draw error ellipse
				Alvetro.Common.MGeometry.EVector3D pos = new Alvetro.Common.MGeometry.EVector3D(this.LongitudeAdjusted, this.LatitudeAdjusted, this.DepthAdjusted);

				// The ellipse is centred on the adjusted position, with axes multiplied by the
				// scale factor. For example, semi-axes of 0.02 and 0.01 with factor 100 are drawn
				// as 2 and 1.
				Helper.GlpHelper.DrawEllipse3D(Glp, pos, ErrorEllipseSemiMajorAxis * this._iErrorEllipseScaleFactor,
													ErrorEllipseSemiMinorAxis * this._iErrorEllipseScaleFactor,
													this._errorEllipseAbsolute.PhiInDeg, DepthResidual * this._iErrorEllipseScaleFactor, displayConfig.ErrorEllipseColor);

				if (this._bDrawErrorEllipseAxis)
				{
					Helper.GlpHelper.DrawEllipse3DAxis(Glp, pos, ErrorEllipseSemiMajorAxis * this._iErrorEllipseScaleFactor, ErrorEllipseSemiMinorAxis * this._iErrorEllipseScaleFactor,
																this._errorEllipseAbsolute.PhiInDeg, DepthResidual * this._iErrorEllipseScaleFactor, displayConfig.ErrorEllipseAxisColor);
				}

				string geodeticStationName = "Org";

				// Note the original position ( in map only or both 2d/3d, used by drawOriginStation )  = (staticPosition) 
				if (this._bShowOriginalStationPoints == true)
				{
					// The ghost sphere marks the measured position next to the adjusted ellipse,
					// with the label "Org".
					Alvetro.Common.MGeometry.EVector3D staticPosition = new Alvetro.Common.MGeometry.EVector3D(this.Longitude, this.Latitude, this.Depth);
					Helper.GlpHelper.DrawGhostSphere(Glp, staticPosition, this.WPColor, geodeticStationName);
				}

			}

			// Handle deselcted stations by deslectedSpheref
			if (this.SelectionStatus == DeselectionType.Deactivated)
			{
				this.DrawDeactivatedSurveyPoint(Glp, displayConfig.SurveyObservationDeactivatedColor);
			}
		}
		#endregion GL operations


	}
}
