/*
 * Presents the geodesy settings held by a Move3Config as a read-only page in the options dialog.
 * It also converts projection and ellipsoid kinds between the local enums and the MOVE3COMLib COM
 * enums, in both directions. The page is built from GetDynamicGrid, whose rows name the get-only
 * properties at the end of the class. Each of those properties reads straight from the Move3Config
 * passed to the constructor, so it returns what that object holds at the moment of the read. The
 * four static converters keep no state and can be called without an instance.
 */
using System;
using System.Drawing.Design;
using System.Threading.Tasks;

using SelroNor;
using SelroNor.OptionsDialog;
using Alvetro.Common.Model;
using Alvetro.Common.ESerializer;

using System.ComponentModel;
using System.ComponentModel.Design;


using MOVE3COMLib;

namespace NaviModel.MOVE3.Config
{
	public class Move3ConfigNodeAdjustment : EOptionsItem
	{
		/// <summary>
		/// Set once in the constructor. Every property getter dereferences it, so a null argument
		/// only surfaces as an exception on the first property read, not at construction.
		/// </summary>
		private Move3Config _m3Config = null;

		/// <summary>
		/// Move3Config stores as enum MOVE3COMLib.move3EllipsoidType.
		/// </summary>
		public enum EllipsoidTypes
		{
			/// <summary>
			/// Numbered 0 through 24 in declaration order. The Description attribute carries a
			/// display name for each member, separate from the identifier.
			/// </summary>
			[Description("Airy")]					AIRY 					= 0,
			[Description("Australian National")]	AUSTRALIAN_NATIONAL 	= 1,
			[Description("Bessel 1841")]			BESSEL_1841 			= 2,
			[Description("Clarke 1866")]			CLARKE_1866 			= 3,
			[Description("Clarke 1880")]			CLARKE_1880 			= 4,
			[Description("Everest")]				EVEREST 				= 5,
			[Description("Fisher 1960")]			FISHER_1960 			= 6,
			[Description("FISHER 1968")]			FISHER_1968 			= 7,
			[Description("GRS 1967")]				GRS_1967 				= 8,
			[Description("GRS 1980")]				GRS_1980 				= 9,
			[Description("Helmert 1906")]			HELMERT_1906 			= 10,
			[Description("Hough")]					HOUGH 					= 11,
			[Description("IAG 75")]					IAG75 					= 12,
			[Description("International")]			INTERNATIONAL 			= 13,
			[Description("IUGG 75")]				IUGG75 					= 14,
			[Description("Krassovsky 1940")]		KRASSOVSKY_1940 		= 15,
			[Description("Modified Airy")]			MODIFIED_AIRY 			= 16,
			[Description("Modified Bessel")]		MODIFIED_BESSEL 		= 17,
			[Description("Modified Everest")]		MODIFIED_EVEREST 		= 18,
			[Description("Modified Fisher 1960")]	MODIFIED_FISHER_1960 	= 19,
			[Description("South American 1969")]	SOUTH_AMERICAN_1969 	= 20,
			[Description("Timbalai Everest")]		TIMBALAI_EVEREST 		= 21,
			[Description("User Defined")]			USER_DEFINED 			= 22,
			[Description("WGS 1972")]				WGS72 					= 23,
			[Description("WGS 1984")]				WGS84 					= 24,
		};

		/// <summary>
		/// Move3Config stores as enum MOVE3COMLib.move3ProjectionType.
		/// </summary>
		public enum ProjectionTypes
		{
			/// <summary>
			/// Numbered 0 through 18. NONE is the zero value, so a default-initialised
			/// ProjectionTypes field holds NONE.
			/// </summary>
			[Description("NONE")]							NONE 				= 0,
			[Description("RD Netherlands")]					RD 					= 1,
			[Description("Lambert 72")]						LAMBERT72 			= 2,
			[Description("Gauss-Kr\u00fcger")]				GAUSS_KRUGER 		= 3,
			[Description("UTM North")]						UTM_NORTH 			= 4,
			[Description("UTM South")]						UTM_SOUTH 			= 5,
			[Description("Local")]							LOCAL 				= 6,
			[Description("Transverse Mercator")]			TM 					= 7,
			[Description("Stereographic")]					STEREOGRAPHIC 		= 8,
			[Description("Lambert 1 parallel")]				LAMBERT1 			= 9,
			[Description("Lambert 2 parallel")]				LAMBERT2 			= 10,
			[Description("Borneo RSO")]						BRSO 				= 11,
			[Description("Malaysian RSO")]					MRSO 				= 12,
			[Description("RD 2000")]						RD2000 				= 13,
			[Description("Swiss")]							Swiss 				= 14,
			[Description("Lambert 72")]						Lambert72Corr 		= 15,
			[Description("Lambert 2008")]					Lambert2008 		= 16,
			[Description("RD NAP TRANS 2008")]				RDNAPTRANS2008 		= 17,
			[Description("RD NAP TRANS 2004")]				RDNAPTRANS2004 		= 18,
		};

		/// <summary>
		/// Maps each member to the COM constant of the matching name through a switch, not a
		/// numeric cast, so it does not rely on the two enums sharing numbers.
		/// Move3ProjectionToProjectionType is its inverse, and both lists must be kept in step when
		/// a member is added.
		/// </summary>
		public static move3ProjectionType ProjectionTypeToMove3Projection(ProjectionTypes projType)
		{
			switch (projType)
			{
				case ProjectionTypes.NONE:					return move3ProjectionType.cProjectionNONE;
				case ProjectionTypes.RD:					return move3ProjectionType.cProjectionRD;
				case ProjectionTypes.LAMBERT72:				return move3ProjectionType.cProjectionLAMBERT72;
				case ProjectionTypes.GAUSS_KRUGER:			return move3ProjectionType.cProjectionGAUSS_KRUGER;
				case ProjectionTypes.UTM_NORTH:				return move3ProjectionType.cProjectionUTM_NORTH;
				case ProjectionTypes.UTM_SOUTH:				return move3ProjectionType.cProjectionUTM_SOUTH;
				case ProjectionTypes.LOCAL:					return move3ProjectionType.cProjectionLOCAL;
				case ProjectionTypes.TM:					return move3ProjectionType.cProjectionTM;
				case ProjectionTypes.STEREOGRAPHIC:			return move3ProjectionType.cProjectionSTEREOGRAPHIC;
				case ProjectionTypes.LAMBERT1:				return move3ProjectionType.cProjectionLAMBERT1;
				case ProjectionTypes.LAMBERT2:				return move3ProjectionType.cProjectionLAMBERT2;
				case ProjectionTypes.BRSO:					return move3ProjectionType.cProjectionBRSO;
				case ProjectionTypes.MRSO:					return move3ProjectionType.cProjectionMRSO;
				case ProjectionTypes.RD2000:				return move3ProjectionType.cProjectionRD2000;
				case ProjectionTypes.Swiss:					return move3ProjectionType.cProjectionSwiss;
				case ProjectionTypes.Lambert72Corr:			return move3ProjectionType.cProjectionLambert72Corr;
				case ProjectionTypes.Lambert2008:			return move3ProjectionType.cProjectionLambert2008;
				case ProjectionTypes.RDNAPTRANS2008:		return move3ProjectionType.cProjectionRDNAPTRANS2008;
				case ProjectionTypes.RDNAPTRANS2004:		return move3ProjectionType.cProjectionRDNAPTRANS2004;

				// An enum variable can hold any integer, so a value such as (ProjectionTypes)19 or
				// -1 lands here and raises NotSupportedException instead of returning some
				// projection.
				default:
					throw new NotSupportedException("Unsupported ProjectionTypes "+projType.ToString()+" Unable to convert to _m3Config.Projection.");
			}
		}

		/// <summary>
		/// Inverse of ProjectionTypeToMove3Projection: a value read from MOVE3COMLib becomes the
		/// local member of the same name.
		/// </summary>
		public static ProjectionTypes Move3ProjectionToProjectionType(MOVE3COMLib.move3ProjectionType m3Projection)
		{
			switch (m3Projection)
			{
				case move3ProjectionType.cProjectionNONE:		return ProjectionTypes.NONE;
				case move3ProjectionType.cProjectionRD:			return ProjectionTypes.RD;
				case move3ProjectionType.cProjectionLAMBERT72:	return ProjectionTypes.LAMBERT72;
				case move3ProjectionType.cProjectionGAUSS_KRUGER:return ProjectionTypes.GAUSS_KRUGER;
				case move3ProjectionType.cProjectionUTM_NORTH:	return ProjectionTypes.UTM_NORTH;
				case move3ProjectionType.cProjectionUTM_SOUTH:	return ProjectionTypes.UTM_SOUTH;
				case move3ProjectionType.cProjectionLOCAL:		return ProjectionTypes.LOCAL;
				case move3ProjectionType.cProjectionTM:			return ProjectionTypes.TM;
				case move3ProjectionType.cProjectionSTEREOGRAPHIC: return ProjectionTypes.STEREOGRAPHIC;
				case move3ProjectionType.cProjectionLAMBERT1:	return ProjectionTypes.LAMBERT1;
				case move3ProjectionType.cProjectionLAMBERT2:	return ProjectionTypes.LAMBERT2;
				case move3ProjectionType.cProjectionBRSO:		return ProjectionTypes.BRSO;
				case move3ProjectionType.cProjectionMRSO:		return ProjectionTypes.MRSO;
				case move3ProjectionType.cProjectionRD2000:		return ProjectionTypes.RD2000;
				case move3ProjectionType.cProjectionSwiss:		return ProjectionTypes.Swiss;
				case move3ProjectionType.cProjectionLambert72Corr: return ProjectionTypes.Lambert72Corr;
				case move3ProjectionType.cProjectionLambert2008: return ProjectionTypes.Lambert2008;
				case move3ProjectionType.cProjectionRDNAPTRANS2008: return ProjectionTypes.RDNAPTRANS2008;
				case move3ProjectionType.cProjectionRDNAPTRANS2004: return ProjectionTypes.RDNAPTRANS2004;
				// Any value outside these nineteen cases throws NotSupportedException, so code
				// reading an arbitrary configuration should be ready to catch it.
				default:
					throw new NotSupportedException("Unsupported Projection "+m3Projection.ToString()+" Unable to convert to ProjectionTypes.");
			}
		}


		/// <summary>
		/// Same switch-based mapping for the 25 ellipsoids. Names match one for one apart from
		/// USER_DEFINED, which maps to cEllipsoidUSER.
		/// </summary>
		public static move3EllipsoidType EllipsoidTypesToMove3EllipsoidType(EllipsoidTypes ellipsoideType)
		{
			switch (ellipsoideType)
			{
				case EllipsoidTypes.AIRY:					return move3EllipsoidType.cEllipsoidAIRY;
				case EllipsoidTypes.AUSTRALIAN_NATIONAL:	return move3EllipsoidType.cEllipsoidAUSTRALIAN_NATIONAL;
				case EllipsoidTypes.BESSEL_1841:			return move3EllipsoidType.cEllipsoidBESSEL_1841;
				case EllipsoidTypes.CLARKE_1866:			return move3EllipsoidType.cEllipsoidCLARKE_1866;
				case EllipsoidTypes.CLARKE_1880:			return move3EllipsoidType.cEllipsoidCLARKE_1880;
				case EllipsoidTypes.EVEREST:				return move3EllipsoidType.cEllipsoidEVEREST;
				case EllipsoidTypes.FISHER_1960:			return move3EllipsoidType.cEllipsoidFISHER_1960;
				case EllipsoidTypes.FISHER_1968:			return move3EllipsoidType.cEllipsoidFISHER_1968;
				case EllipsoidTypes.GRS_1967:				return move3EllipsoidType.cEllipsoidGRS_1967;
				case EllipsoidTypes.GRS_1980:				return move3EllipsoidType.cEllipsoidGRS_1980;
				case EllipsoidTypes.HELMERT_1906:			return move3EllipsoidType.cEllipsoidHELMERT_1906;
				case EllipsoidTypes.HOUGH:					return move3EllipsoidType.cEllipsoidHOUGH;
				case EllipsoidTypes.IAG75:					return move3EllipsoidType.cEllipsoidIAG75;
				case EllipsoidTypes.INTERNATIONAL:			return move3EllipsoidType.cEllipsoidINTERNATIONAL;
				case EllipsoidTypes.IUGG75:					return move3EllipsoidType.cEllipsoidIUGG75;
				case EllipsoidTypes.KRASSOVSKY_1940:		return move3EllipsoidType.cEllipsoidKRASSOVSKY_1940;
				case EllipsoidTypes.MODIFIED_AIRY:			return move3EllipsoidType.cEllipsoidMODIFIED_AIRY;
				case EllipsoidTypes.MODIFIED_BESSEL:		return move3EllipsoidType.cEllipsoidMODIFIED_BESSEL;
				case EllipsoidTypes.MODIFIED_EVEREST:		return move3EllipsoidType.cEllipsoidMODIFIED_EVEREST;
				case EllipsoidTypes.MODIFIED_FISHER_1960:	return move3EllipsoidType.cEllipsoidMODIFIED_FISHER_1960;
				case EllipsoidTypes.SOUTH_AMERICAN_1969:	return move3EllipsoidType.cEllipsoidSOUTH_AMERICAN_1969;
				case EllipsoidTypes.TIMBALAI_EVEREST:		return move3EllipsoidType.cEllipsoidTIMBALAI_EVEREST;
				case EllipsoidTypes.USER_DEFINED:			return move3EllipsoidType.cEllipsoidUSER;
				case EllipsoidTypes.WGS72:					return move3EllipsoidType.cEllipsoidWGS72;
				case EllipsoidTypes.WGS84:					return move3EllipsoidType.cEllipsoidWGS84;

				// Reached only by values outside 0 to 24, e.g. (EllipsoidTypes)25, which throws
				// rather than picking an ellipsoid.
				default:
					throw new NotSupportedException("Unsupported Ellipsoide "+ellipsoideType.ToString()+" Unable to convert to move3EllipsoidType.");
			}
		}


		/// <summary>
		/// Inverse of EllipsoidTypesToMove3EllipsoidType. A round trip through both converters
		/// returns the starting member for each of the 25 listed cases.
		/// </summary>
		public static EllipsoidTypes Move3EllipsoidTypeToEllipsoidTypes(move3EllipsoidType ellipsoideType)
		{
			switch (ellipsoideType)
			{
				case move3EllipsoidType.cEllipsoidAIRY:					return EllipsoidTypes.AIRY;
				case move3EllipsoidType.cEllipsoidAUSTRALIAN_NATIONAL:	return EllipsoidTypes.AUSTRALIAN_NATIONAL;
				case move3EllipsoidType.cEllipsoidBESSEL_1841:			return EllipsoidTypes.BESSEL_1841;
				case move3EllipsoidType.cEllipsoidCLARKE_1866:			return EllipsoidTypes.CLARKE_1866;
				case move3EllipsoidType.cEllipsoidCLARKE_1880:			return EllipsoidTypes.CLARKE_1880;
				case move3EllipsoidType.cEllipsoidEVEREST:				return EllipsoidTypes.EVEREST;
				case move3EllipsoidType.cEllipsoidFISHER_1960:			return EllipsoidTypes.FISHER_1960;
				case move3EllipsoidType.cEllipsoidFISHER_1968:			return EllipsoidTypes.FISHER_1968;
				case move3EllipsoidType.cEllipsoidGRS_1967:				return EllipsoidTypes.GRS_1967;
				case move3EllipsoidType.cEllipsoidGRS_1980:				return EllipsoidTypes.GRS_1980;
				case move3EllipsoidType.cEllipsoidHELMERT_1906:			return EllipsoidTypes.HELMERT_1906;
				case move3EllipsoidType.cEllipsoidHOUGH:				return EllipsoidTypes.HOUGH;
				case move3EllipsoidType.cEllipsoidIAG75:				return EllipsoidTypes.IAG75;
				case move3EllipsoidType.cEllipsoidINTERNATIONAL:		return EllipsoidTypes.INTERNATIONAL;
				case move3EllipsoidType.cEllipsoidIUGG75:				return EllipsoidTypes.IUGG75;
				case move3EllipsoidType.cEllipsoidKRASSOVSKY_1940:		return EllipsoidTypes.KRASSOVSKY_1940;
				case move3EllipsoidType.cEllipsoidMODIFIED_AIRY:		return EllipsoidTypes.MODIFIED_AIRY;
				case move3EllipsoidType.cEllipsoidMODIFIED_BESSEL:		return EllipsoidTypes.MODIFIED_BESSEL;
				case move3EllipsoidType.cEllipsoidMODIFIED_EVEREST:		return EllipsoidTypes.MODIFIED_EVEREST;
				case move3EllipsoidType.cEllipsoidMODIFIED_FISHER_1960:	return EllipsoidTypes.MODIFIED_FISHER_1960;
				case move3EllipsoidType.cEllipsoidSOUTH_AMERICAN_1969:	return EllipsoidTypes.SOUTH_AMERICAN_1969;
				case move3EllipsoidType.cEllipsoidTIMBALAI_EVEREST:		return EllipsoidTypes.TIMBALAI_EVEREST;
				case move3EllipsoidType.cEllipsoidUSER:	return EllipsoidTypes.USER_DEFINED;
				case move3EllipsoidType.cEllipsoidWGS72:				return EllipsoidTypes.WGS72;
				case move3EllipsoidType.cEllipsoidWGS84:				return EllipsoidTypes.WGS84;

				// Unlisted COM values throw rather than fall back to a default ellipsoid.
				default:
					throw new NotSupportedException("Unsupported Ellipsoid "+ellipsoideType.ToString()+" Unable to convert to EllipsoidTypes.");
			}
		}


		/// <summary>
		/// Only stores the config reference; no values are read here. Each property read therefore
		/// sees the config's values at the time of that read.
		/// </summary>
		public Move3ConfigNodeAdjustment(Move3Config m3Config) : base()
		{
			_m3Config = m3Config;
			// Name to avoid conflict "Adjustment" with Alvetro "Setup Adjustment"
			EModel.Name = "Geodesy";
		}

		/// <summary>
		/// Delegates to the static s_GetTypeName so the same identifier is also available without
		/// an instance.
		/// </summary>
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string s_GetTypeName()
		{
			return "Move3ConfigNodeAdjustment";
		}

		/// <summary>
		/// Creates the property-grid control on the first call and returns that same instance, held
		/// in the inherited m_Control, on every later call.
		/// </summary>
		public override ESimplePanel GetControl()
		{
			if (m_Control == null)
			{
				m_Control = new EOptionsDynPropGridControl();
			}
			return m_Control;
		}

		/// <summary>
		/// No help page is linked for this node.
		/// </summary>
		public override string GetHelpURL()
		{
			return string.Empty;
		}

		/// <summary>
		/// This node offers no context menu.
		/// </summary>
		public override bool HasContextMenu()
		{
			return false;
		}

		/// <summary>
		/// Each row's second argument is the name of a property of this class, so renaming a
		/// property below means changing its string here too. The first argument is the row label
		/// and the last is its description. strModifyIn is appended to every description to point
		/// users at where geodesy is actually set.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			// Name to avoid conflict "Adjustment" with Alvetro "Setup Adjustment"
			String strModifyIn = " Geodesy is defined in Tools/Settings/Setup Geodesy";

			// Ellipsoid shape rows: name, inverse flattening and semi-major axis, all shown as
			// stored in the config.
			dgc.addCategory("Ellipsoid");
			dgc.addString("Ellipsoid name", "EllipsoidName", "Name of the user defined ellipse. " + strModifyIn);
			dgc.addDouble("Inverse flattening", "InverseFlattening", "", 1.0, 10, "Inverse flattening for the specified ellipse. " + strModifyIn);
			dgc.addDoubleWithXYUnit("Semi major axis", "SemiMajorAxis", 1.0, 10, "Semi major axis for the specified ellipse. " + strModifyIn);

			dgc.addCategory("Projection");
			dgc.addString("Projection", "ProjectionName", "Projection name. " + strModifyIn);
			dgc.addDoubleWithXYUnit("False Easting", "FalseEasting", 1.0, "False Easting. " + strModifyIn);
			dgc.addDoubleWithXYUnit("False Northing", "FalseNorthing", 1.0, "False Northing. " + strModifyIn);
			dgc.addDouble("Scale Factor", "ProjectionScaleFactor", "", 1.0, 10, "Projection scalar factor. " + strModifyIn);
			// The four angle rows show degrees, because their getters below convert from the
			// radians held in Move3Config.
			dgc.addDouble("Origin Latitude", "OriginLatitude", "", 1.0, 10, "Origin Latitude. " + strModifyIn);
			dgc.addDouble("Origin Longitude", "OriginLongitude", "", 1.0, 10, "Origin Longitude. " + strModifyIn);
			dgc.addDouble("StandardParallel1", "StandardParallel1", "", 1.0, 10, "Standard Parallel 1. " + strModifyIn);
			dgc.addDouble("StandardParallel2", "StandardParallel2", "", 1.0, 10, "Standard Parallel 2. " + strModifyIn);
		}

		public string EllipsoidName
		{
			get { return _m3Config.EllipsoidName; }
		}

		/// <summary>
		/// Returned as stored, with no unit conversion, unlike the angle properties further down.
		/// </summary>
		public double InverseFlattening
		{
			get { return _m3Config.InverseFlattening; }
		}

		public double SemiMajorAxis
		{
			get { return _m3Config.SemiMajorAxis; }
		}

		/// <summary>
		/// Named ProjectionName to match its grid row, though it reads the config's
		/// UserProjectionName.
		/// </summary>
		public string ProjectionName
		{
			get { return _m3Config.UserProjectionName; }
		}

		public double FalseEasting
		{
			get { return _m3Config.FalseEasting; }
		}

		public double FalseNorthing
		{
			get { return _m3Config.FalseNorthing; }
		}

		public double ProjectionScaleFactor
		{
			get { return _m3Config.ProjectionScaleFactor; }
		}

		/// <summary>
		/// Move3Config holds this angle in radians, and multiplying by 180/π gives degrees. For
		/// example, a stored 0.9 reads as 0.9 × 180 / 3.14159 ≈ 51.57, and π/2 reads as 90.
		/// </summary>
		public double OriginLatitude
		{
			get { return (_m3Config.OriginLatitude * 180.0) / Math.PI; }
		}

		/// <summary>
		/// Same radians-to-degrees conversion: a stored −π/36 (about −0.0873) reads as −5.
		/// </summary>
		public double OriginLongitude
		{
			get { return (_m3Config.OriginLongitude * 180.0) / Math.PI; }
		}

		/// <summary>
		/// Standard parallels also go from radians to degrees, e.g. a stored π/4 becomes 45.
		/// </summary>
		public double StandardParallel1
		{
			get { return (_m3Config.StandardParallel1 * 180.0) / Math.PI; }
		}

		/// <summary>
		/// Same conversion as StandardParallel1; a stored 0 reads as 0.
		/// </summary>
		public double StandardParallel2
		{
			get { return (_m3Config.StandardParallel2 * 180.0) / Math.PI; }
		}
	}
}
