/*
 * Exposes the Move3ConfigDisplay colours, error-ellipse line width and sound-velocity
 * transparencies as an editable page in the options dialog. GetDynamicGrid lists the rows by
 * property name. Each property below reads and writes straight through to the Move3ConfigDisplay
 * given to the constructor, so setting a property changes that shared object and this node holds
 * no values of its own.
 */
using System.Drawing.Design;

using SelroNor;
using SelroNor.OptionsDialog;
using Alvetro.Common.Model;
using Alvetro.Common.ESerializer;

using System.ComponentModel.Design;
using System.Drawing;

namespace NaviModel.MOVE3.Config
{
	public class Move3ConfigNodeDisplay : EOptionsItem
	{
		/// <summary>
		/// Every getter and setter dereferences this, so it must be non-null before the page is
		/// read or edited.
		/// </summary>
		private Move3ConfigDisplay _m3CfgDisplay = null;

		/// <summary>
		/// Sets the node name for this page and keeps the display config for the properties to use.
		/// </summary>
		public Move3ConfigNodeDisplay(Move3ConfigDisplay configDisplay) : base()
		{
			EModel.Name = "Display Settings";
			_m3CfgDisplay = configDisplay;
		}

		/// <summary>
		/// Returns the same fixed identifier as s_GetTypeName, which can be called without an
		/// instance.
		/// </summary>
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string s_GetTypeName()
		{
			return "Move3DisplaySettings";
		}

		/// <summary>
		/// Builds the grid control once and returns that same instance on later calls.
		/// </summary>
		public override ESimplePanel GetControl()
		{
			if (m_Control == null)
			{
				m_Control = new EOptionsDynPropGridControl();
			}
			return m_Control;
		}

		public override string GetHelpURL()
		{
			return string.Empty;
		}

		public override bool HasContextMenu()
		{
			return false;
		}

		/// <summary>
		/// The second argument of each row must equal a property name below. The three Stat rows
		/// bind to properties whose config members are named ErrorEllipse instead.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory("General");
			dgc.addColor("Color Selected Survey Point", "SurveyPointSelectionColor", "Color of selected survey/station point.");
			dgc.addColor("Color Selected Survey Observation", "SurveyObservationSelectionColor", "Color of selected survey observation.");
			dgc.addColor("Color Deactivated Observation", "SurveyObservationDeactivatedColor", "Color of survey observations not activated, i.e. part of the adjustment.");
			dgc.addColor("Color Geodetic Network", "SurveyNetworkColor", "Color of entire geodetic network, i.e. all observations and stations.");
			dgc.addColor("Color Fixed Survey Observation", "SurveyPointFixedColor", "Color of fixed survey points.");
			dgc.addColor("Color Free Survey Observation", "SurveyPointFreeColor", "Color of free survey points.");

			dgc.addCategory("Statistics");
			dgc.addColor("Color Error Ellipse", "StatErrorEllipseColor", "Color of error ellipse for geodetic network.");
			dgc.addInt("Pixel Width Error Ellipse", "StatErrorEllipsePixelWidth", "", 1, "Width in pixels for error ellipse.");
			dgc.addColor("Color Error Ellipse Axis", "StatErrorEllipseAxisColor", "Color of error ellipse axis for geodetic network.");

			dgc.addCategory("Sound Velocity Model");
			dgc.addColor("Color Sound Velocity Profile", "ColorSoundVelocityProfile", "Color of the sound velocity profile.");
			dgc.addColor("Color Sound Velocity Layer", "ColorSoundVelocityLayer", "Color of the sound velocity model layer boundaries.");
			// Percent values, with 20 described as the default. They reach the config unchanged
			// through the properties below.
			dgc.addDouble("Transparency Sound Velocity Layer", "TransparencySoundVelocityLayerPct", "%", 1.0,
							"Color transparency of the sound velocity model boundaries [%] (Default = 20%).");
			dgc.addColor("Color Sound Velocity Beam", "ColorSoundVelocityBeam", "Color of the sound beam.");
			dgc.addDouble("Transparency Sound Velocity Beam", "TransparencySoundVelocityBeamPct", "%", 1.0,
							"Color transparency of the sound beam [%] (Default = 20%).");
		}

		public Color SurveyPointSelectionColor
		{
			get { return _m3CfgDisplay.SurveyPointSelectionColor; }
			set { _m3CfgDisplay.SurveyPointSelectionColor = value; }
		}

		public Color SurveyObservationSelectionColor
		{
			get { return _m3CfgDisplay.SurveyObservationSelectionColor; }
			set { _m3CfgDisplay.SurveyObservationSelectionColor = value; }
		}

		public Color SurveyObservationDeactivatedColor
		{
			get { return _m3CfgDisplay.SurveyObservationDeactivatedColor; }
			set { _m3CfgDisplay.SurveyObservationDeactivatedColor = value; }
		}

		public Color SurveyNetworkColor
		{
			get { return _m3CfgDisplay.SurveyNetworkColor; }
			set { _m3CfgDisplay.SurveyNetworkColor = value; }
		}

		public Color SurveyPointFixedColor
		{
			get { return _m3CfgDisplay.SurveyPointFixedColor; }
			set { _m3CfgDisplay.SurveyPointFixedColor = value; }
		}

		public Color SurveyPointFreeColor
		{
			get { return _m3CfgDisplay.SurveyPointFreeColor; }
			set { _m3CfgDisplay.SurveyPointFreeColor = value; }
		}

		/// <summary>
		/// Carries a Stat prefix to match its grid row but is backed by the config's
		/// ErrorEllipseColor. The next two properties follow the same pattern.
		/// </summary>
		public Color StatErrorEllipseColor
		{
			get { return _m3CfgDisplay.ErrorEllipseColor; }
			set { _m3CfgDisplay.ErrorEllipseColor = value; }
		}

		public int StatErrorEllipsePixelWidth
		{
			get { return _m3CfgDisplay.ErrorEllipsePixelWidth; }
			set { _m3CfgDisplay.ErrorEllipsePixelWidth = value; }
		}

		public Color StatErrorEllipseAxisColor
		{
			get { return _m3CfgDisplay.ErrorEllipseAxisColor; }
			set { _m3CfgDisplay.ErrorEllipseAxisColor = value; }
		}

		public Color ColorSoundVelocityProfile
		{
			get { return _m3CfgDisplay.ColorSoundVelocityProfile; }
			set { _m3CfgDisplay.ColorSoundVelocityProfile = value; }
		}

		public Color ColorSoundVelocityLayer
		{
			get { return _m3CfgDisplay.ColorSoundVelocityLayer; }
			set { _m3CfgDisplay.ColorSoundVelocityLayer = value; }
		}

		/// <summary>
		/// Kept as a percentage, matching the row's % unit, not as a 0 to 1 fraction. It is passed
		/// through unchanged in both directions.
		/// </summary>
		public double TransparencySoundVelocityLayerPct
		{
			get { return _m3CfgDisplay.TransparencySoundVelocityLayerPct; }
			set { _m3CfgDisplay.TransparencySoundVelocityLayerPct = value; }
		}

		public Color ColorSoundVelocityBeam
		{
			get { return _m3CfgDisplay.ColorSoundVelocityBeam; }
			set { _m3CfgDisplay.ColorSoundVelocityBeam = value; }
		}

		/// <summary>
		/// Same percentage pass-through as the layer transparency.
		/// </summary>
		public double TransparencySoundVelocityBeamPct
		{
			get { return _m3CfgDisplay.TransparencySoundVelocityBeamPct; }
			set { _m3CfgDisplay.TransparencySoundVelocityBeamPct = value; }
		}
	}
}
