/*
 * Exposes the adjustment engine settings of one project as typed properties and index-checked get
 * and set methods, each of which walks from the project to the engine on every call instead of
 * holding a reference. Settings are split between the engine's MOVE3Config object, reached through
 * six interface versions, and the AdjustmentConfig of the adjustment data container, which holds
 * projection, ellipsoid and the indexed scale, refraction, azimuth and transformation parameters.
 * CopyFrom ties the class together: it reads each copied setting from another instance and writes
 * it through this instance's own setters, so it must be kept in step when properties are added.
 * Integer engine flags become bool at this boundary, while the a priori standard deviations stay
 * in local fields that reject negative values.
 */
using Alvetro;
using MOVE3COMLib;
using System;

namespace NaviModel.MOVE3 {
	/// <summary>
	/// Wraps the engine configuration of one Move3Project. Most properties read and write straight
	/// through to the engine objects, so nothing is cached here. The a priori standard deviation
	/// properties near the end are the exception: they live only in fields of this object.
	/// </summary>
	public class Move3Config {

		/// <summary>
		/// Every engine property is reached through this project. Replacing it redirects all the
		/// property wrappers, but the plain standard deviation fields stay as they are.
		/// </summary>
		protected Move3Project _m3Project;

		/// <summary>
		/// Each access walks project → engine → config again, so every property read or write is a
		/// fresh COM round trip.
		/// </summary>
		protected IMOVE3Config M3Config { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config; }
		/// <summary>
		/// The later interface versions are obtained with "as", so they are null when the engine
		/// config does not implement that version. Any property that goes through them then throws
		/// NullReferenceException.
		/// </summary>
		protected IMOVE3Config2 M3Config2 { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config as IMOVE3Config2; }
		/// <summary>
		/// Same lookup as M3Config2 for the third to sixth interface versions; each property
		/// further down goes through exactly one of these accessors, so the version a property
		/// needs can be read from the accessor it uses.
		/// </summary>
		protected IMOVE3Config3 M3Config3 { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config as IMOVE3Config3; }
		protected IMOVE3Config4 M3Config4 { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config as IMOVE3Config4; }
		protected IMOVE3Config5 M3Config5 { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config as IMOVE3Config5; }
		protected IMOVE3Config6 M3Config6 { get => _m3Project.GetEMOVE3().GetMove3Engine().MOVE3Config as IMOVE3Config6; }
		/// <summary>
		/// Projection, ellipsoid, scale, refraction, azimuth offset and transformation parameters
		/// live on the adjustment data container, not on MOVE3Config.
		/// </summary>
		protected IAdjustmentConfig M3AdjustmentConfig { get => _m3Project.GetEMOVE3().GetMove3Engine().AdjustmentDataContainer.AdjustmentConfig; }
		/// <summary>
		/// Also obtained with "as", so it is null when the adjustment config does not implement the
		/// second version; UserProjectionName is the only member that reads it.
		/// </summary>
		protected IAdjustmentConfig2 M3AdjustmentConfig2 { get => _m3Project.GetEMOVE3().GetMove3Engine().AdjustmentDataContainer.AdjustmentConfig as IAdjustmentConfig2; }

		/// <summary>
		/// A null project is rejected here, so the engine accessors can assume _m3Project is set.
		/// </summary>
		public Move3Config( Move3Project project ) {
			// The parameter name is given as a string literal, so renaming the parameter leaves
			// the exception naming the old one.
			if ( project == null ) {
				throw new ArgumentNullException( "project" );
			}
			// Only the reference is kept, so this object and the caller work on the same project
			// and therefore the same engine; changes made through either are seen by both.
			_m3Project = project;
		}

		/// <summary>
		/// Creates a private project, so this configuration does not affect any other project's
		/// engine.
		/// </summary>
		public Move3Config() {
			// In both constructors the standard deviation fields start from their initialisers:
			// 0.01 m for the default position deviations and 0 for the absolute and relative ones.
			_m3Project = new Move3Project();
		}

		/// <summary>
		/// Copies every setting from cfg into this object's engine and fields. A null cfg throws
		/// NullReferenceException on the first read. Values go through this class's setters, so
		/// negative standard deviations in cfg are dropped and the target keeps its own value.
		/// LinearUnitFactorHeight, LinearUnitLongHeight, LinearUnitShortHeight, ShowDepth and
		/// AdjustmentScaleType are not copied.
		/// </summary>
		public void CopyFrom( Move3Config cfg ) {
			// Each assignment reads one setting from cfg's engine and writes it to this object's
			// engine, so a line costs a COM call on each side. If cfg wraps the same project as
			// this object, every assignment just writes a value back where it came from.
			AdjustmentMode = cfg.AdjustmentMode;
			AdjustmentPhase = cfg.AdjustmentPhase;
			AngleUnits = cfg.AngleUnits;
			AposteriorVarianceFactor = cfg.AposteriorVarianceFactor;
			ApplyVarianceComponent = cfg.ApplyVarianceComponent;
			// First setting that needs IMOVE3Config2; if either engine lacks it, the
			// NullReferenceException stops the copy here and the five settings already written
			// stay changed, because CopyFrom undoes nothing.
			BasePoint1 = cfg.BasePoint1;
			BasePoint2 = cfg.BasePoint2;
			BasePoint3 = cfg.BasePoint3;
			C0 = cfg.C0;
			C1 = cfg.C1;
			CentringError = cfg.CentringError;
			// First setting that needs IMOVE3Config4, which the data snooping settings below also
			// use; a missing interface on either side throws at this point.
			Cogo3Computation = cfg.Cogo3Computation;
			ConfidenceLevel1D = cfg.ConfidenceLevel1D;
			ConfidenceLevel2D = cfg.ConfidenceLevel2D;
			Dimension = cfg.Dimension;
			DataSnooping = cfg.DataSnooping;
			DataSnoopingFTestHigh = cfg.DataSnoopingFTestHigh;
			DataSnoopingFTestLow = cfg.DataSnoopingFTestLow;
			DataSnoopingMaxRemovals = cfg.DataSnoopingMaxRemovals;
			DataSnoopingMinRedundancy = cfg.DataSnoopingMinRedundancy;
			// From here to GeneratePosition the values come from the adjustment config, apart from
			// GeneratePosition itself, which is on IMOVE3Config2.
			Ellipsoid = cfg.Ellipsoid;
			EllipsoidName = cfg.EllipsoidName;
			EstimateAdditionalParametres = cfg.EstimateAdditionalParametres;
			FalseNorthing = cfg.FalseNorthing;
			FalseEasting = cfg.FalseEasting;
			GeneratePosition = cfg.GeneratePosition;

			{
				// The NaN start values are handed to the source as ref input; they reach a target
				// setter only if the engine leaves that ref argument as it was, in which case NaN
				// would be written.
				double scaleFactor = double.NaN;
				double refractionCoefficient = double.NaN;
				double offset = double.NaN;
				// Overwritten by every adjusted getter before use; the getters reset their outputs
				// to 0 and cNotComputed themselves.
				move3ComputationType computationType = move3ComputationType.cNotComputed;
				// Left unassigned here; C# needs a value before a ref pass, which the assignment
				// just before the GPS block supplies.
				move3GPSPars gpsParametres;
				// fixedType is passed by ref for scale, refraction and azimuth alike. Whatever the
				// source returns for one kind is the value handed to the setter of that same kind.
				move3FixedType fixedType = move3FixedType.cFree;
				// 0..9 is the same index range the Get/Set methods accept; going wider would throw
				// ArgumentOutOfRangeException.
				for ( int index=0 ; index<=9 ; index++ ) {
					// Each index is read and written before the next one, so an exception part way
					// through the ten slots leaves the lower indices already copied and the higher
					// ones untouched.
					cfg.GetScaleFactor( index, ref scaleFactor, ref fixedType );
					// Goes through the index-checked setter; with the loop bounds 0..9 its
					// ArgumentOutOfRangeException cannot fire.
					SetScaleFactor( index, scaleFactor, fixedType );

					// Reuses fixedType from the scale factor call as ref input; the refraction
					// value the source returns replaces it before the set.
					cfg.GetRefractionCoefficient( index, ref refractionCoefficient, ref fixedType );
					SetRefractionCoefficient( index, refractionCoefficient, fixedType );

					// Same pattern for azimuth offsets; offset keeps its NaN start only until the
					// first get replaces it.
					cfg.GetAzimuthOffset( index, ref offset, ref fixedType );
					SetAzimuthOffset( index, offset, fixedType );

					// For the adjusted values, the "scaleFactor" and "refractionCoefficient"
					// locals hold the value and its standard deviation, whatever kind is being
					// copied.
					computationType = cfg.GetAdjustedScaleFactors( index, out scaleFactor, out refractionCoefficient );
					// The computation status is written along with value and deviation, so the
					// target reports the source's adjusted state, cNotComputed included, even
					// though no adjustment was run on the target.
					SetAdjustedScaleFactors( index, scaleFactor, refractionCoefficient, computationType );

					computationType = cfg.GetAdjustedRefractionCoefficients( index, out scaleFactor, out refractionCoefficient );
					// Same copy for adjusted refraction coefficients; the out arguments mean the
					// previous contents of the locals do not reach the getter.
					SetAdjustedRefractionCoefficients( index, scaleFactor, refractionCoefficient, computationType );

					computationType = cfg.GetAdjustedAzimuthOffsets( index , out scaleFactor, out refractionCoefficient );
					// Same copy for adjusted azimuth offsets, the last of the three adjusted kinds
					// per index.
					SetAdjustedAzimuthOffsets( index, scaleFactor, refractionCoefficient, computationType );
				}

				// gpsParametres starts as free and is then passed by ref, so each GPS get replaces
				// it with the source status before the set.
				gpsParametres = move3GPSPars.cStatusFree;
				// All ten GPS transformation indices are copied: three rotations, scale, three
				// translations and three centre of gravity coordinates. The
				// "refractionCoefficient" local carries the standard deviation here.
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationX, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				// Each set uses the status the matching get has just returned; between indices
				// gpsParametres only carries over as ref input to the next get.
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationX, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationY, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationY, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationZ, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationZ, scaleFactor, refractionCoefficient, gpsParametres );
				// The scale entry is copied as it stands in the source, unlike
				// ResetGpsTransformationParameters, which forces it to 1.
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfScaleFactor, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfScaleFactor, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationX, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationX, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationY, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationY, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationZ, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationZ, scaleFactor, refractionCoefficient, gpsParametres );
				// Centre of gravity entries are copied here, though
				// ResetGpsTransformationParameters leaves them alone.
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityX, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityX, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityY, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityY, scaleFactor, refractionCoefficient, gpsParametres );
				cfg.GetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityZ, ref scaleFactor, ref refractionCoefficient, ref gpsParametres );
				SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfCenterGravityZ, scaleFactor, refractionCoefficient, gpsParametres );

				// The adjusted GPS parameters use the same ten indices, grouped as translations,
				// rotations and scale, then centre of gravity.
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationX, out scaleFactor, out refractionCoefficient );
				// Adjusted GPS getters take out arguments and reset them to 0 and cNotComputed
				// before asking the engine, so values from the plain GPS copy above do not leak
				// into these calls.
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationX, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationY, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationY, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationZ, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfTranslationZ, scaleFactor, refractionCoefficient, computationType );

				// Rotations follow the translations; the order only affects how far the copy gets
				// if one index throws.
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationX, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationX, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationY, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationY, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationZ, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfRotationZ, scaleFactor, refractionCoefficient, computationType );
				// The adjusted scale entry is copied with its own computation status like any
				// other index.
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfScaleFactor, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfScaleFactor, scaleFactor, refractionCoefficient, computationType );

				// Last three adjusted GPS indices; all ten enum members used in the plain copy
				// above appear in this group too.
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityX, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityX, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityY, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityY, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityZ, out scaleFactor, out refractionCoefficient );
				SetAdjustedGpsTransformationParametres( move3IndexGPSTrf.cIndexGPStrfCenterGravityZ, scaleFactor, refractionCoefficient, computationType );

				// Covers the 1D height translation, the 2D rotation, scale and translations, and
				// the 3D rotations, scale and translations.
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationhgt1D, out scaleFactor, out refractionCoefficient );
				// Only adjusted local transformation values are copied in this block.
				// LocalTransformationType is copied later with the scalar settings, so until then
				// the target holds the source's adjusted values under its own transformation type.
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationhgt1D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotation2D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotation2D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfScaleFactor2D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfScaleFactor2D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationX2D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationX2D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationY2D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationY2D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationX3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationX3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationY3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationY3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationZ3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfRotationZ3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfScaleFactor3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfScaleFactor3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationX3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationX3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationY3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationY3D, scaleFactor, refractionCoefficient, computationType );
				computationType = cfg.GetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationZ3D, out scaleFactor, out refractionCoefficient );
				SetAdjustedLocalTransformationParametres( move3IndexLocalTrf.cIndexLocalTrfTranslationZ3D, scaleFactor, refractionCoefficient, computationType );
			}

			// Maps to the engine's HIError.
			HeightOfInstrumentError = cfg.HeightOfInstrumentError;
			InverseFlattening = cfg.InverseFlattening;
			IterationCriterion = cfg.IterationCriterion;
			LevelOfSignificance = cfg.LevelOfSignificance;
			// First setting that needs IMOVE3Config6; if either engine lacks it, the copy stops
			// here after all indexed parameters were already written.
			LevelOfSignificanceShiftVector = cfg.LevelOfSignificanceShiftVector;
			// Only the general linear unit trio is copied here; LinearUnitFactorHeight and its two
			// name strings are not.
			LinearUnitFactor = cfg.LinearUnitFactor;
			LinearUnitLong = cfg.LinearUnitLong;
			LinearUnitShort = cfg.LinearUnitShort;
			// The local transformation type matching the adjusted local values copied above.
			LocalTransformationType = cfg.LocalTransformationType;
			LogAbsoluteStandardEllipses = cfg.LogAbsoluteStandardEllipses;
			LogAdjustedAdditionalPars = cfg.LogAdjustedAdditionalPars;
			LogAdjustedObservations = cfg.LogAdjustedObservations;
			LogAdjustedPoints = cfg.LogAdjustedPoints;
			LogEstimatedErrorsControlPoints = cfg.LogEstimatedErrorsControlPoints;
			LogEstimatedErrorsObservations = cfg.LogEstimatedErrorsObservations;
			LogExternalReliability = cfg.LogExternalReliability;
			LogFileType = cfg.LogFileType;
			LogInputAdditionalPars = cfg.LogInputAdditionalPars;
			LogInputObservations = cfg.LogInputObservations;
			LogInputPoints = cfg.LogInputPoints;
			LogProjectionConstants = cfg.LogProjectionConstants;
			LogRelativeStandardEllipses = cfg.LogRelativeStandardEllipses;
			LogTestControlPoints = cfg.LogTestControlPoints;
			LogTestObservations = cfg.LogTestObservations;
			MaxIterations = cfg.MaxIterations;
			NetworkName = cfg.NetworkName;
			OriginLatitude = cfg.OriginLatitude;
			OriginLongitude = cfg.OriginLongitude;
			PostTransformation = cfg.PostTransformation;
			PowerOfTest = cfg.PowerOfTest;
			// The file name is copied too, so afterwards the target reports the same project file
			// name as the source.
			ProjectFileName = cfg.ProjectFileName;
			// Needs IMOVE3Config3 on both engines.
			ProjectHeight = cfg.ProjectHeight;
			// Needs IMOVE3Config5 on both engines.
			ProjectType = cfg.ProjectType;
			Projection = cfg.Projection;
			ProjectionScaleFactor = cfg.ProjectionScaleFactor;
			SemiMajorAxis = cfg.SemiMajorAxis;
			StandardParallel1 = cfg.StandardParallel1;
			StandardParallel2 = cfg.StandardParallel2;
			UseDetailFilter = cfg.UseDetailFilter;
			UseGeoidInfo = cfg.UseGeoidInfo;
			UserLine1 = cfg.UserLine1;
			UserLine2 = cfg.UserLine2;
			UserLine3 = cfg.UserLine3;
			UserLine4 = cfg.UserLine4;
			// Needs IAdjustmentConfig2 on both adjustment configs; without it this line throws and
			// the remaining engine settings and all standard deviation fields below are not
			// copied.
			UserProjectionName = cfg.UserProjectionName;
			VarianceMaxIterations = cfg.VarianceMaxIterations;
			VarianceIterationsCriterion = cfg.VarianceIterationsCriterion;

			// These are fields of this object, not engine settings, so they must be copied
			// explicitly or the target keeps its own defaults.
			SDDefaultEasting_m = cfg.SDDefaultEasting_m;
			// Goes through the filtering setter, but values read from another instance's getter
			// are never negative, because the same filter guarded them there.
			SDDefaultNorthing_m = cfg.SDDefaultNorthing_m;
			SDDefaultVertical_m = cfg.SDDefaultVertical_m;
			SDDefaultLatitude_m = cfg.SDDefaultLatitude_m;
			SDDefaultLongitude_m = cfg.SDDefaultLongitude_m;
			SDDefaultX_m = cfg.SDDefaultX_m;
			SDDefaultY_m = cfg.SDDefaultY_m;
			// A plain bool with no filter, copied as is.
			ApplyRelativeDefaultSd = cfg.ApplyRelativeDefaultSd;
			SDAbsoluteOwt = cfg.SDAbsoluteOwt;
			SDAbsoluteDirection = cfg.SDAbsoluteDirection;
			SDAbsoluteDistance = cfg.SDAbsoluteDistance;
			SDAbsoluteZenith = cfg.SDAbsoluteZenith;
			SDRelativeOwt = cfg.SDRelativeOwt;
			SDRelativeDirection = cfg.SDRelativeDirection;
			SDRelativeDistance = cfg.SDRelativeDistance;
			SDRelativeZenith = cfg.SDRelativeZenith;
		}

		/// <summary>
		/// True only for cModeAdjust; a config in any other mode answers false to both this and
		/// IsDesignModeSet.
		/// </summary>
		public bool IsAdjustmentModeSet() {
			return ( AdjustmentMode == move3AdjDesign.cModeAdjust );
		}

		/// <summary>
		/// Reads AdjustmentMode from the engine again on each call, like IsAdjustmentModeSet.
		/// </summary>
		public bool IsDesignModeSet() {
			return ( AdjustmentMode == move3AdjDesign.cModeDesign );
		}

		//-------------------- properties wrappers ---------------------
		public move3AdjDesign AdjustmentMode { get => M3Config.AdjustmentMode; set => M3Config.AdjustmentMode = value; }
		/// <summary>
		/// From here the wrappers read and write the engine on every access; nothing is cached, so
		/// repeated reads in a loop repeat the COM calls.
		/// </summary>
		public move3AdjustmentPhase AdjustmentPhase { get => M3Config.AdjustmentPhase; set => M3Config.AdjustmentPhase = value; }
		/// <summary>
		/// The property name is plural, the engine's AngleUnit is not.
		/// </summary>
		public move3AngleUnit AngleUnits { get => M3Config.AngleUnit; set => M3Config.AngleUnit = value; }
		/// <summary>
		/// Maps to the engine's ApplyApostVarFac and is typed move3ApostVarFac, not a numeric
		/// factor.
		/// </summary>
		public move3ApostVarFac AposteriorVarianceFactor { get => M3Config.ApplyApostVarFac; set => M3Config.ApplyApostVarFac = value; }
		/// <summary>
		/// Reads only index 0. The other nine scale factor slots may hold a different fixed type
		/// and are not reported.
		/// </summary>
		public move3FixedType AdjustmentScaleType { 
			// Goes to the adjustment config directly, skipping GetScaleFactor's index check; the
			// scale value fetched with the type is thrown away.
			get {
				double scaleFactor = double.NaN;
				move3FixedType fixedType = move3FixedType.cFree;
				// Both ref arguments serve as input and output of the engine call, hence their
				// initial values.
				M3AdjustmentConfig.GetScaleFactors( 0, ref scaleFactor, ref fixedType );
				return fixedType;
			} 
			// Sets the fixed type on all ten slots. Each slot also receives the scale factor value
			// read from slot 0, so any individual values in slots 1..9 are overwritten.
			set {
				// The read of slot 0 is there to get a scale value to pass back, since
				// SetScaleFactors takes value and type together.
				double scaleFactor = double.NaN;
				move3FixedType fixedType = move3FixedType.cFree;
				M3AdjustmentConfig.GetScaleFactors( 0, ref scaleFactor, ref fixedType );
				// Replaces whatever type slot 0 had with the requested one while keeping slot 0's
				// scale value.
				fixedType = value;
				// The same ten slots as the range checked by SetScaleFactor; for example slot 7
				// with value 1.0002 and type cFree ends with slot 0's value and the new type.
				for ( int index=0 ; index<=9 ; index++ ) {
					M3AdjustmentConfig.SetScaleFactors( index, scaleFactor, fixedType );
				}
			} 
		}

		public double ConfidenceLevel1D { get => M3Config.ConfidenceLevel1D; set => M3Config.ConfidenceLevel1D = value; }
		public double ConfidenceLevel2D { get => M3Config.ConfidenceLevel2D; set => M3Config.ConfidenceLevel2D = value; }
		/// <summary>
		/// An int on the engine side; no range check is made here.
		/// </summary>
		public int Dimension { get => M3Config.Dimension; set => M3Config.Dimension = value; }
		/// <summary>
		/// Passed through unchecked; the engine decides what it accepts.
		/// </summary>
		public int MaxIterations { get => M3Config.MaxIterations; set => M3Config.MaxIterations = value; }
		public double IterationCriterion { get => M3Config.IterationCriterion; set => M3Config.IterationCriterion = value; }
		public double LevelOfSignificance { get => M3Config.LevelOfSignificance; set => M3Config.LevelOfSignificance = value; }
		public double PowerOfTest { get => M3Config.PowerOfTest; set => M3Config.PowerOfTest = value; }

		/// <summary>
		/// The general linear unit; the height-specific counterparts are on IMOVE3Config6 further
		/// down.
		/// </summary>
		public double LinearUnitFactor { get => M3Config.LinearUnitFactor; set => M3Config.LinearUnitFactor = value; }
		public string LinearUnitLong { get => M3Config.LinearUnitLong; set => M3Config.LinearUnitLong = value; }
		public string LinearUnitShort { get => M3Config.LinearUnitShort; set => M3Config.LinearUnitShort = value; }

		/// <summary>
		/// A plain string written straight to the engine.
		/// </summary>
		public string NetworkName { get => M3Config.NetworkName; set => M3Config.NetworkName = value; }

		/// <summary>
		/// The engine stores these flags as integers. Any nonzero value reads as true, and true is
		/// written back as 1.
		/// </summary>
		public bool LogAbsoluteStandardEllipses { get => Convert.ToBoolean( M3Config.LogAbsoluteStandardEllipses ); set => M3Config.LogAbsoluteStandardEllipses = Convert.ToInt32( value ); }
		/// <summary>
		/// Same integer-to-bool conversion as LogAbsoluteStandardEllipses; an engine value such as
		/// 2 reads as true and is written back as 1.
		/// </summary>
		public bool LogAdjustedAdditionalPars { get => Convert.ToBoolean( M3Config.LogAdjustedAdditionalPars ); set => M3Config.LogAdjustedAdditionalPars = Convert.ToInt32( value ); }
		public bool LogAdjustedObservations { get => Convert.ToBoolean( M3Config.LogAdjustedObservations ); set => M3Config.LogAdjustedObservations = Convert.ToInt32( value ); }
		public bool LogAdjustedPoints { get => Convert.ToBoolean( M3Config.LogAdjustedPoints ); set => M3Config.LogAdjustedPoints = Convert.ToInt32( value ); }
		public bool LogEstimatedErrorsControlPoints { get => Convert.ToBoolean( M3Config.LogEstimatedErrorsControlPoints ); set => M3Config.LogEstimatedErrorsControlPoints = Convert.ToInt32( value ); }
		public bool LogEstimatedErrorsObservations { get => Convert.ToBoolean( M3Config.LogEstimatedErrorsObservations ); set => M3Config.LogEstimatedErrorsObservations = Convert.ToInt32( value ); }
		public bool LogExternalReliability { get => Convert.ToBoolean( M3Config.LogExternalReliability ); set => M3Config.LogExternalReliability = Convert.ToInt32( value ); }
		public bool LogInputAdditionalPars { get => Convert.ToBoolean( M3Config.LogInputAdditionalPars ); set => M3Config.LogInputAdditionalPars = Convert.ToInt32( value ); }
		public bool LogInputObservations { get => Convert.ToBoolean( M3Config.LogInputObservations ); set => M3Config.LogInputObservations = Convert.ToInt32( value ); }
		public bool LogInputPoints { get => Convert.ToBoolean( M3Config.LogInputPoints ); set => M3Config.LogInputPoints = Convert.ToInt32( value ); }
		public bool LogProjectionConstants { get => Convert.ToBoolean( M3Config.LogProjectionConstants ); set => M3Config.LogProjectionConstants = Convert.ToInt32( value ); }
		public bool LogRelativeStandardEllipses { get => Convert.ToBoolean( M3Config.LogRelativeStandardEllipses ); set => M3Config.LogRelativeStandardEllipses = Convert.ToInt32( value ); }
		public bool LogTestControlPoints { get => Convert.ToBoolean( M3Config.LogTestControlPoints ); set => M3Config.LogTestControlPoints = Convert.ToInt32( value ); }
		public bool LogTestObservations { get => Convert.ToBoolean( M3Config.LogTestObservations ); set => M3Config.LogTestObservations = Convert.ToInt32( value ); }
		/// <summary>
		/// An enum setting, so no conversion is needed, unlike the Log flags above.
		/// </summary>
		public move3LogFileType LogFileType { get => M3Config.LogFileType; set => M3Config.LogFileType = value; }

		/// <summary>
		/// The engine name is ApplyVarComponent; it is an integer flag converted like the Log
		/// flags.
		/// </summary>
		public bool ApplyVarianceComponent { get => Convert.ToBoolean( M3Config.ApplyVarComponent ); set => M3Config.ApplyVarComponent = Convert.ToInt32( value ); }
		public double VarianceIterationsCriterion { get => M3Config.VarianceIterationsCriterion; set => M3Config.VarianceIterationsCriterion = value; }
		public int VarianceMaxIterations { get => M3Config.VarianceMaxIterations; set => M3Config.VarianceMaxIterations = value; }
		/// <summary>
		/// Integer flag with the same nonzero-is-true reading.
		/// </summary>
		public bool UseGeoidInfo { get => Convert.ToBoolean( M3Config.UseGeoidInfo ); set => M3Config.UseGeoidInfo = Convert.ToInt32( value ); }
		/// <summary>
		/// Maps to the engine's DetailFilter, also an integer flag.
		/// </summary>
		public bool UseDetailFilter { get => Convert.ToBoolean( M3Config.DetailFilter ); set => M3Config.DetailFilter = Convert.ToInt32( value ); }

		/// <summary>
		/// A plain double passed through, as is HeightOfInstrumentError below.
		/// </summary>
		public double CentringError { get => M3Config.CentringError; set => M3Config.CentringError = value; }
		/// <summary>
		/// The engine's HIError under a longer name.
		/// </summary>
		public double HeightOfInstrumentError { get => M3Config.HIError; set => M3Config.HIError = value; }
		/// <summary>
		/// The property name spells Parametres; the engine property is EstimateAdditionalPars.
		/// </summary>
		public move3EstimateAdditionalPars EstimateAdditionalParametres { get => M3Config.EstimateAdditionalPars; set => M3Config.EstimateAdditionalPars = value; }

		/// <summary>
		/// C0 through GeneratePosition need IMOVE3Config2 on the engine config.
		/// </summary>
		public double C0 { get => M3Config2.C0; set => M3Config2.C0 = value; }
		public double C1 { get => M3Config2.C1; set => M3Config2.C1 = value; }
		/// <summary>
		/// Typed move3ProjectionType like Projection, but stored on IMOVE3Config2, not on the
		/// adjustment config.
		/// </summary>
		public move3ProjectionType PostTransformation { get => M3Config2.PostTransformation; set => M3Config2.PostTransformation = value; }
		public string BasePoint1 { get => M3Config2.BasePoint1; set => M3Config2.BasePoint1 = value; }
		public string BasePoint2 { get => M3Config2.BasePoint2; set => M3Config2.BasePoint2 = value; }
		public string BasePoint3 { get => M3Config2.BasePoint3; set => M3Config2.BasePoint3 = value; }
		/// <summary>
		/// The four user lines are independent strings; CopyFrom copies each one.
		/// </summary>
		public string UserLine1 { get => M3Config2.UserLine1; set => M3Config2.UserLine1 = value; }
		public string UserLine2 { get => M3Config2.UserLine2; set => M3Config2.UserLine2 = value; }
		public string UserLine3 { get => M3Config2.UserLine3; set => M3Config2.UserLine3 = value; }
		public string UserLine4 { get => M3Config2.UserLine4; set => M3Config2.UserLine4 = value; }
		/// <summary>
		/// Copied by CopyFrom along with the other settings.
		/// </summary>
		public string ProjectFileName { get => M3Config2.ProjectFileName; set => M3Config2.ProjectFileName = value; }
		public move3GeneratePosition GeneratePosition { get => M3Config2.GeneratePosition; set => M3Config2.GeneratePosition = value; }

		/// <summary>
		/// Needs IMOVE3Config3.
		/// </summary>
		public double ProjectHeight { get => M3Config3.ProjectHeight; set => M3Config3.ProjectHeight = value; }

		/// <summary>
		/// Needs IMOVE3Config4.
		/// </summary>
		public move3DataSnooping DataSnooping { get => M3Config4.DataSnooping; set => M3Config4.DataSnooping = value; }
		/// <summary>
		/// The F-test bounds are written independently; nothing here keeps the high one above the
		/// low one.
		/// </summary>
		public double DataSnoopingFTestHigh { get => M3Config4.DataSnoopingFTestHigh; set => M3Config4.DataSnoopingFTestHigh = value; }
		public double DataSnoopingFTestLow { get => M3Config4.DataSnoopingFTestLow; set => M3Config4.DataSnoopingFTestLow = value; }
		public int DataSnoopingMaxRemovals { get => M3Config4.DataSnoopingMaxRemovals; set => M3Config4.DataSnoopingMaxRemovals = value; }
		public double DataSnoopingMinRedundancy { get => M3Config4.DataSnoopingMinRedundancy; set => M3Config4.DataSnoopingMinRedundancy = value; }
		public move3COGO3Computation Cogo3Computation { get => M3Config4.COGO3Computation; set => M3Config4.COGO3Computation = value; }

		/// <summary>
		/// Needs IMOVE3Config5.
		/// </summary>
		public move3ProjectType ProjectType { get => M3Config5.ProjectType; set => M3Config5.ProjectType = value; }

		/// <summary>
		/// Needs IMOVE3Config6.
		/// </summary>
		public double LevelOfSignificanceShiftVector { get => M3Config6.LevelOfSignificanceShiftVector; set => M3Config6.LevelOfSignificanceShiftVector = value; }
		/// <summary>
		/// Height-specific counterpart of LinearUnitFactor; CopyFrom leaves it out, so a copy keeps
		/// the target's height unit.
		/// </summary>
		public double LinearUnitFactorHeight { get => M3Config6.LinearUnitFactorHeight; set => M3Config6.LinearUnitFactorHeight = value; }
		public string LinearUnitLongHeight { get => M3Config6.LinearUnitLongHeight; set => M3Config6.LinearUnitLongHeight = value; }
		public string LinearUnitShortHeight { get => M3Config6.LinearUnitShortHeight; set => M3Config6.LinearUnitShortHeight = value; }
		/// <summary>
		/// Unlike the Log flags, only exactly 1 reads as true here. Any other nonzero engine value
		/// reads as false.
		/// </summary>
		public bool ShowDepth { get => ( M3Config6.ShowDepth == 1 ); set => M3Config6.ShowDepth = ( value ? 1 : 0 ); }

		//--------------------- other methods ----------------------
		public void SetGpsTransformationParameters( move3IndexGPSTrf gpsTransformationType ,
			double gpsTransformation , double gpsTransformationSd , move3GPSPars gpsParametres ) {

			// Value, deviation and status go to the engine unchecked; the enum index is not
			// range-tested here.
			M3AdjustmentConfig.SetGPSTrfPars( gpsTransformationType ,
				gpsTransformation , gpsTransformationSd , gpsParametres );
		}

		/// <summary>
		/// The ref arguments are both input and output for the COM call, so callers should
		/// initialise them.
		/// </summary>
		public void GetGpsTransformationParameters( move3IndexGPSTrf gpsTransformationType ,
			ref double gpsTransformation , ref double gpsTransformationSd , ref move3GPSPars gpsParametres ) {

			// Passes the caller's variables by reference straight through, so the engine's answer
			// lands in them directly.
			M3AdjustmentConfig.GetGPSTrfPars( gpsTransformationType , ref gpsTransformation ,
				ref gpsTransformationSd , ref gpsParametres );
		}

		/// <summary>
		/// Resets the rotations and translations to 0 and the scale to 1, with zero standard
		/// deviation and the given status. The centre of gravity entries are left as they are.
		/// </summary>
		public void ResetGpsTransformationParameters( move3GPSPars gpsParameter ) {
			// Each line is a separate engine write; if one throws, the entries before it are
			// already reset and the rest keep their values.
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationX , 0d , 0d , gpsParameter );
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationY , 0d , 0d , gpsParameter );
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfRotationZ , 0d , 0d , gpsParameter );
			// The scale entry is set to 1, not 0, so the reset transformation leaves coordinates
			// unscaled.
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfScaleFactor , 1d , 0d , gpsParameter );
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationX , 0d , 0d , gpsParameter );
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationY , 0d , 0d , gpsParameter );
			SetGpsTransformationParameters( move3IndexGPSTrf.cIndexGPStrfTranslationZ , 0d , 0d , gpsParameter );
		}


		//-------------------- properties wrappers ---------------------
		public void SetScaleFactor( int index , double scaleFactor , move3FixedType fixedType ) {
			// The same inclusive range test is repeated in every indexed accessor; index 10 throws
			// before the engine is touched, with the message "Invalid index value = 10 [0..9]".
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.SetScaleFactors( index , scaleFactor , fixedType );
			} else {
				// The parameter name is the string "index", matching the parameter.
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// The ref arguments go to the engine unchanged when the index is valid; when it throws
		/// they keep the caller's values.
		/// </summary>
		public void GetScaleFactor( int index , ref double scaleFactor , ref move3FixedType fixedType ) {
			if ( index >= 0 && index <= 9 ) {
				// Reads scale value and fixed type of one slot in a single call.
				M3AdjustmentConfig.GetScaleFactors( index , ref scaleFactor , ref fixedType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same index rule as SetScaleFactor, for refraction coefficients.
		/// </summary>
		public void SetRefractionCoefficient( int index , double refractionCoefficient , move3FixedType fixedType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.SetRefractionCoefficients( index , refractionCoefficient , fixedType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same pattern as GetScaleFactor for refraction coefficients.
		/// </summary>
		public void GetRefractionCoefficient( int index , ref double refractionCoefficient , ref move3FixedType fixedType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.GetRefractionCoefficients( index , ref refractionCoefficient , ref fixedType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same index rule for azimuth offsets.
		/// </summary>
		public void SetAzimuthOffset( int index , double azimuthOffset , move3FixedType fixedType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.SetAzimuthOffsets( index , azimuthOffset , fixedType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same pattern as GetScaleFactor for azimuth offsets.
		/// </summary>
		public void GetAzimuthOffset( int index , ref double azimuthOffset , ref move3FixedType fixedType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.GetAzimuthOffsets( index , ref azimuthOffset , ref fixedType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// From here on the wrappers go to the adjustment config, not to MOVE3Config.
		/// </summary>
		public move3LocalTrfType LocalTransformationType { get => M3AdjustmentConfig.LocalTrfType; set => M3AdjustmentConfig.LocalTrfType = value; }
		/// <summary>
		/// Projection constants below are separate engine properties; this class does not relate
		/// them to the chosen projection.
		/// </summary>
		public move3ProjectionType Projection { get => M3AdjustmentConfig.Projection; set => M3AdjustmentConfig.Projection = value; }
		public double FalseEasting { get => M3AdjustmentConfig.FalseEasting; set => M3AdjustmentConfig.FalseEasting = value; }
		public double FalseNorthing { get => M3AdjustmentConfig.FalseNorthing; set => M3AdjustmentConfig.FalseNorthing = value; }
		public double OriginLatitude { get => M3AdjustmentConfig.OriginLatitude; set => M3AdjustmentConfig.OriginLatitude = value; }
		public double OriginLongitude { get => M3AdjustmentConfig.OriginLongitude; set => M3AdjustmentConfig.OriginLongitude = value; }
		public double ProjectionScaleFactor { get => M3AdjustmentConfig.ProjectionScaleFactor; set => M3AdjustmentConfig.ProjectionScaleFactor = value; }
		public double StandardParallel1 { get => M3AdjustmentConfig.StandardParallel1; set => M3AdjustmentConfig.StandardParallel1 = value; }
		public double StandardParallel2 { get => M3AdjustmentConfig.StandardParallel2; set => M3AdjustmentConfig.StandardParallel2 = value; }
		
		/// <summary>
		/// Ellipsoid, InverseFlattening, SemiMajorAxis and EllipsoidName are separate engine
		/// properties; nothing in this class keeps them consistent with each other.
		/// </summary>
		public move3EllipsoidType Ellipsoid { get => M3AdjustmentConfig.Ellipsoid; set => M3AdjustmentConfig.Ellipsoid = value; }
		public double InverseFlattening { get => M3AdjustmentConfig.InverseFlattening; set => M3AdjustmentConfig.InverseFlattening = value; }
		public double SemiMajorAxis { get => M3AdjustmentConfig.SemiMajorAxis; set => M3AdjustmentConfig.SemiMajorAxis = value; }
		public string EllipsoidName { get => M3AdjustmentConfig.EllipsoidName; set => M3AdjustmentConfig.EllipsoidName = value; }

		// adjusted parameters
		public move3ComputationType GetAdjustedScaleFactors( int index , out double adjustedScaleFactor , out double adjustedScaleFactorSd ) {
			// The out arguments are assigned only in the valid branch; C# accepts this because the
			// other branch throws.
			if ( index >= 0 && index <= 9 ) {
				// These start values are the ref input to the engine and are returned as they are
				// if the engine leaves them alone.
				adjustedScaleFactor = 0d;
				adjustedScaleFactorSd = 0d;
				move3ComputationType computationType = move3ComputationType.cNotComputed;

				// Value, deviation and status are all filled by one engine call.
				M3AdjustmentConfig.GetAdjustedScaleFactors( index , ref adjustedScaleFactor , ref adjustedScaleFactorSd , ref computationType );

				// The status is the return value, while value and deviation come back through the
				// out arguments.
				return computationType;
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Writes value, deviation and status together for one slot.
		/// </summary>
		public void SetAdjustedScaleFactors( int index , double adjustedScaleFactor , double adjustedScaleFactorSd , move3ComputationType computationType ) {
			if ( index >= 0 && index <= 9 ) {
				// The status passed in is stored as given, so a caller can mark values as computed
				// without running an adjustment.
				M3AdjustmentConfig.SetAdjustedScaleFactors( index , adjustedScaleFactor , adjustedScaleFactorSd , computationType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same defaults and range check as GetAdjustedScaleFactors.
		/// </summary>
		public move3ComputationType GetAdjustedRefractionCoefficients( int index , out double adjustedRefractionCoefficient , out double adjustedRefractionCoefficientSd ) {
			if ( index >= 0 && index <= 9 ) {
				adjustedRefractionCoefficient = 0d;
				adjustedRefractionCoefficientSd = 0d;
				move3ComputationType computationType = move3ComputationType.cNotComputed;

				M3AdjustmentConfig.GetAdjustedRefractionCoefficients( index , ref adjustedRefractionCoefficient , ref adjustedRefractionCoefficientSd , ref computationType );

				return computationType;
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same index rule as the other adjusted setters.
		/// </summary>
		public void SetAdjustedRefractionCoefficients( int index , double adjustedRefractionCoefficient , double adjustedRefractionCoefficientSd , move3ComputationType computationType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.SetAdjustedRefractionCoefficients( index , adjustedRefractionCoefficient , adjustedRefractionCoefficientSd , computationType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Same defaults and range check as the other adjusted getters.
		/// </summary>
		public move3ComputationType GetAdjustedAzimuthOffsets( int index , out double adjustedAzimuthOffsets , out double adjustedAzimuthOffsetsSd ) {
			if ( index >= 0 && index <= 9 ) {
				adjustedAzimuthOffsets = 0d;
				adjustedAzimuthOffsetsSd = 0d;
				move3ComputationType computationType = move3ComputationType.cNotComputed;

				M3AdjustmentConfig.GetAdjustedAzimuthOffsets( index , ref adjustedAzimuthOffsets , ref adjustedAzimuthOffsetsSd , ref computationType );

				return computationType;
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// Writes the adjusted azimuth offset with its deviation and status.
		/// </summary>
		public void SetAdjustedAzimuthOffsets( int index , double adjustedAzimuthOffsets , double adjustedAzimuthOffsetsSd , move3ComputationType computationType ) {
			if ( index >= 0 && index <= 9 ) {
				M3AdjustmentConfig.SetAdjustedAzimuthOffsets( index , adjustedAzimuthOffsets , adjustedAzimuthOffsetsSd , computationType );
			} else {
				throw new ArgumentOutOfRangeException( "index" , "Invalid index value = " + index.ToString() + " [0..9]" );
			}
		}

		/// <summary>
		/// No index check here; the enum value is passed to the engine as is. The outputs default
		/// to 0 and cNotComputed, as in the per-index getters.
		/// </summary>
		public move3ComputationType GetAdjustedGpsTransformationParametres( move3IndexGPSTrf indexGpsTransformation , out double adjustedGpsTransformation , out double adjustedGpsTransformationSd ) {
			// Both outputs are reset before the engine call, as in the per-index getters.
			adjustedGpsTransformation = 0d;
			adjustedGpsTransformationSd = 0d;
			move3ComputationType computationType = move3ComputationType.cNotComputed;

			// The enum index goes to the engine unchecked.
			M3AdjustmentConfig.GetAdjustedGPSTrfPars( indexGpsTransformation , ref adjustedGpsTransformation , ref adjustedGpsTransformationSd , ref computationType );

			return computationType;
		}

		public void SetAdjustedGpsTransformationParametres( move3IndexGPSTrf indexGpsTransformation , double adjustedGpsTransformation , double adjustedGpsTransformationSd , move3ComputationType computationType ) {
			// No check on index or status; they go to the engine as given.
			M3AdjustmentConfig.SetAdjustedGPSTrfPars( indexGpsTransformation , adjustedGpsTransformation , adjustedGpsTransformationSd , computationType );
		}

		/// <summary>
		/// Same defaults as the GPS getter, for the local transformation index.
		/// </summary>
		public move3ComputationType GetAdjustedLocalTransformationParametres( move3IndexLocalTrf indexLocalTransformation , out double adjustedLocalTransformation , out double adjustedLocalTransformationSd ) {
			// Reset outputs so the engine receives 0 and cNotComputed as ref input.
			adjustedLocalTransformation = 0d;
			adjustedLocalTransformationSd = 0d;
			move3ComputationType computationType = move3ComputationType.cNotComputed;

			M3AdjustmentConfig.GetAdjustedLocalTrfPars( indexLocalTransformation , ref adjustedLocalTransformation , ref adjustedLocalTransformationSd , ref computationType );

			return computationType;
		}

		public void SetAdjustedLocalTransformationParametres( move3IndexLocalTrf indexLocalTransformation , double adjustedLocalTransformation , double adjustedLocalTransformationSd , move3ComputationType computationType ) {
			// Writes the adjusted local transformation value, its deviation and status unchecked.
			M3AdjustmentConfig.SetAdjustedLocalTrfPars( indexLocalTransformation , adjustedLocalTransformation ,
			 adjustedLocalTransformationSd , computationType );
		}

		/// <summary>
		/// Needs IAdjustmentConfig2 on the adjustment config; if it is absent, both accessors throw
		/// NullReferenceException.
		/// </summary>
		public string UserProjectionName {
			set {
				// The setter is declared before the getter; both go through the same nullable
				// accessor.
				M3AdjustmentConfig2.UserProjectionName = value;
			}
			get {
				// Reads the name from the second adjustment config version on every call.
				return M3AdjustmentConfig2.UserProjectionName;
			}
		}

		//------------------ a priori standard deviations wrappers ---------------------
		private double _dSdDefaultVertical_m = 0.01; // m
		/// <summary>
		/// Defaults to 0.01 m. Negative values are ignored without error, and so is NaN, because
		/// the comparison with 0.0 is false for it. Zero is accepted. Every standard deviation
		/// setter below follows the same rule.
		/// </summary>
		public double SDDefaultEasting_m {
			// Returns the stored field; no engine read happens for these deviations.
			get {
				return _dSdDefaultEasting_m;
			}
			set {
				// For example, -0.5 leaves the value at 0.01, while 0.0 replaces it.
				if ( value >= 0.0 ) {
					_dSdDefaultEasting_m = value;
				}
			}
		}

		/// <summary>
		/// Backing field of SDDefaultEasting_m above.
		/// </summary>
		private double _dSdDefaultEasting_m = 0.01; // m
		/// <summary>
		/// Same non-negative rule as SDDefaultEasting_m.
		/// </summary>
		public double SDDefaultNorthing_m {
			get {
				return _dSdDefaultNorthing_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdDefaultNorthing_m = value;
				}
			}
		}

		/// <summary>
		/// Backing field of SDDefaultNorthing_m above.
		/// </summary>
		private double _dSdDefaultNorthing_m = 0.01; // m
		/// <summary>
		/// Same non-negative rule; the value is in metres even though it belongs to longitude.
		/// </summary>
		public double SDDefaultLongitude_m {
			get {
				return _dSdDefaultLongitude_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdDefaultLongitude_m = value;
				}
			}
		}

		/// <summary>
		/// Backing field of SDDefaultLongitude_m above. Like the other default position deviations,
		/// it is held in metres.
		/// </summary>
		private double _dSdDefaultLongitude_m = 0.01; // m
		/// <summary>
		/// Same non-negative rule, also in metres.
		/// </summary>
		public double SDDefaultLatitude_m {
			get {
				return _dSdDefaultLatitude_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdDefaultLatitude_m = value;
				}
			}
		}

		/// <summary>
		/// Backing field of SDDefaultLatitude_m above, also in metres.
		/// </summary>
		private double _dSdDefaultLatitude_m = 0.01; // m
		/// <summary>
		/// Same storage and rule as the other default position deviations.
		/// </summary>
		public double SDDefaultX_m {
			get {
				return _dSdDefaultX_m;
			}
			set {
				// Compares with the integer 0, which is promoted to 0.0, so the rule matches the
				// other setters.
				if ( value >= 0 ) {
					_dSdDefaultX_m = value;
				}
			}
		}

		/// <summary>
		/// Backing field of SDDefaultX_m above.
		/// </summary>
		private double _dSdDefaultX_m = 0.01; // m
		/// <summary>
		/// Same rule, written on one line.
		/// </summary>
		public double SDDefaultY_m {
			get {
				return _dSdDefaultY_m;
			}
			set {
				// A NaN value fails the test and is dropped like a negative one.
				if ( value >= 0.0 ) { _dSdDefaultY_m = value; }
			}
		}

		/// <summary>
		/// Backing field of SDDefaultY_m above.
		/// </summary>
		private double _dSdDefaultY_m = 0.01; // m
		/// <summary>
		/// Backing field declared at the top of this block with 0.01 m.
		/// </summary>
		public double SDDefaultVertical_m {
			get {
				return _dSdDefaultVertical_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdDefaultVertical_m = value;
				}
			}
		}

		/// <summary>
		/// The absolute and relative deviations start at 0, unlike the 0.01 m position defaults.
		/// </summary>
		private double _dSdAbsoluteDirection_rad;
		/// <summary>
		/// The backing field name carries the radian unit; the property name carries none.
		/// </summary>
		public double SDAbsoluteDirection {
			get {
				return _dSdAbsoluteDirection_rad;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdAbsoluteDirection_rad = value;
				}
			}
		}

		/// <summary>
		/// Starts at 0, so until a value is set the absolute distance deviation is zero.
		/// </summary>
		private double _dSdAbsoluteDistance_m;
		/// <summary>
		/// Same non-negative rule as the other deviations.
		/// </summary>
		public double SDAbsoluteDistance {
			get {
				return _dSdAbsoluteDistance_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdAbsoluteDistance_m = value;// m
				}
			}
		}

		/// <summary>
		/// Starts at 0 like the other absolute deviations.
		/// </summary>
		private double _dSdAbsoluteOwt_m;
		public double SDAbsoluteOwt {
			get {
				return _dSdAbsoluteOwt_m;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdAbsoluteOwt_m = value;// m
				}
			}
		}

		/// <summary>
		/// Starts at 0; its name carries no unit.
		/// </summary>
		private double _dSdAbsoluteZenith;
		public double SDAbsoluteZenith {
			get {
				return _dSdAbsoluteZenith;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdAbsoluteZenith = value;
				}
			}
		}

		/// <summary>
		/// Relative deviations also start at 0 and use the same setter rule.
		/// </summary>
		private double _dSdRelativeDirection;
		public double SDRelativeDirection {
			get {
				return _dSdRelativeDirection;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdRelativeDirection = value;
				}
			}
		}

		/// <summary>
		/// Starts at 0; a negative value leaves it there.
		/// </summary>
		private double _dSdRelativeDistance;
		public double SDRelativeDistance {
			get {
				return _dSdRelativeDistance;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdRelativeDistance = value;// m
				}
			}
		}


		/// <summary>
		/// Starts at 0 and follows the same rule.
		/// </summary>
		private double _dSdRelativeOwt;
		public double SDRelativeOwt {
			get {
				return _dSdRelativeOwt;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdRelativeOwt = value;// m
				}
			}
		}

		/// <summary>
		/// Starts at 0 and follows the same rule.
		/// </summary>
		private double _dSdRelativeZenith;
		public double SDRelativeZenith {
			get {
				return _dSdRelativeZenith;
			}
			set {
				if ( value >= 0.0 ) {
					_dSdRelativeZenith = value;
				}
			}
		}

		/// <summary>
		/// A plain flag held here; no engine setting is involved, and it is copied by CopyFrom.
		/// </summary>
		private bool _bApplyRelativeDefaultSd;
		/// <summary>
		/// Unlike the deviation setters there is no filter; any bool is stored.
		/// </summary>
		public bool ApplyRelativeDefaultSd {
			get {
				return _bApplyRelativeDefaultSd;
			}
			set {
				_bApplyRelativeDefaultSd = value;
			}
		}
	}
}
