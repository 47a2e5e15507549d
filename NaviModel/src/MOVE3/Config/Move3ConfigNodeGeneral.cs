/*
 * Presents MOVE3 network adjustment settings as the "General" node of an options dialog, reading
 * and writing every value on one shared Move3Config. GetDynamicGrid builds a property grid in
 * which the second argument of each add call matches the name of a public property of this class.
 * Those properties forward to the config. Enum settings pass through static converters between
 * local enums, which carry Description attributes, and MOVE3 COM enums. Numeric setters check a
 * range and silently drop values outside it. The relative SD entries are added only when
 * ApplyRelativeSD is true at the moment the grid is built.
 */
using SelroNor;
using SelroNor.OptionsDialog;
using System;
using System.ComponentModel;
using MOVE3COMLib;

namespace NaviModel.MOVE3.Config
{
    public class Move3ConfigNodeGeneral : EOptionsItem
    {
        /// <summary>
        /// The one config object behind every property. The constructor stores it without a null
        /// check, so each getter and setter dereferences whatever was passed in.
        /// </summary>
        private Move3Config _m3Config;

        /// <summary>
        /// Maps the local mode to the MOVE3 value by enum name, not by number, so Design becomes
        /// cModeDesign. Any value outside the two named cases, such as an integer 5 cast to the
        /// enum, reaches the throw. The AdjustmentMode setter calls this, so a bad value fails
        /// there before the config is touched.
        /// </summary>
        public static move3AdjDesign AdjustmentModeTypeToMove3AdjDesign(AdjustmentDesignModeTypes adjustmentDesignMode)
        {
            switch (adjustmentDesignMode)
            {
                case AdjustmentDesignModeTypes.Adjust:
                {
                    return move3AdjDesign.cModeAdjust;
                }
                case AdjustmentDesignModeTypes.Design:
                {
                    return move3AdjDesign.cModeDesign;
                }
            }
            throw new NotSupportedException("Unsupported Adjustment Mode " + adjustmentDesignMode.ToString() + " Unable to convert to move3AdjDesign.");
        }

        /// <summary>
        /// Inverse of AdjustmentModeTypeToMove3AdjDesign. The AdjustmentMode getter calls it, so if
        /// the config holds a MOVE3 value other than the two handled here, reading the property
        /// throws NotSupportedException.
        /// </summary>
        public static AdjustmentDesignModeTypes Move3AdjDesignToAdjustmentModeType(move3AdjDesign adjustmentDesignMode)
        {
            switch (adjustmentDesignMode)
            {
            case move3AdjDesign.cModeAdjust:
                {
                    return AdjustmentDesignModeTypes.Adjust;
                }
            case move3AdjDesign.cModeDesign:
                {
                    return AdjustmentDesignModeTypes.Design;
                }
            }
            throw new NotSupportedException("Unsupported Adjustment Design " + adjustmentDesignMode.ToString() + " Unable to convert to AdjustmentModeTypes."); 
        }

        /// <summary>
        /// Maps all four MOVE3 phases one to one by name, for example cModeWeighted to Weighted.
        /// Any other MOVE3 value throws, which the AdjustmentPhase getter passes on to its caller.
        /// </summary>
        public static AdjustmentPhaseTypes Move3AdjustmentPhaseToAdjustmentPhaseType(move3AdjustmentPhase adjustmentPhase)
        {
            switch (adjustmentPhase)
            {
                case move3AdjustmentPhase.cModeFree:
                    {
                        return AdjustmentPhaseTypes.Free;
                    }
                case move3AdjustmentPhase.cModePseudoConstrained:
                    {
                        return AdjustmentPhaseTypes.PseudoConstrained;
                    }
                case move3AdjustmentPhase.cModeWeighted:
                    {
                        return AdjustmentPhaseTypes.Weighted;
                    }
                case move3AdjustmentPhase.cModeAbsoluteConstrained:
                    {
                        return AdjustmentPhaseTypes.AbsoluteConstrained;
                    }
            }
            throw new NotSupportedException("Unsupported Adjustment Phase " + adjustmentPhase.ToString() + " Unable to convert to AdjustmentPhaseTypes.");
        }

        /// <summary>
        /// Reverse of Move3AdjustmentPhaseToAdjustmentPhaseType, using the same four pairs. Adding
        /// a phase to AdjustmentPhaseTypes needs a new case in both methods, or the new value
        /// throws here.
        /// </summary>
        public static move3AdjustmentPhase AdjustmentPhaseTypeToMove3AdjustmentPhase(AdjustmentPhaseTypes adjustmentPhase)
        {
            switch (adjustmentPhase)
            {
                case AdjustmentPhaseTypes.Free:
                    {
                        return move3AdjustmentPhase.cModeFree;
                    }
                case AdjustmentPhaseTypes.PseudoConstrained:
                    {
                        return move3AdjustmentPhase.cModePseudoConstrained;
                    }
                case AdjustmentPhaseTypes.Weighted:
                    {
                        return move3AdjustmentPhase.cModeWeighted;
                    }
                case AdjustmentPhaseTypes.AbsoluteConstrained:
                {
                        return move3AdjustmentPhase.cModeAbsoluteConstrained;
                }
            }
            throw new NotSupportedException("Unsupported Adjustment Phase " + adjustmentPhase.ToString() + " Unable to convert to move3AdjustmentPhase.");
        }

        /// <summary>
        /// Converts the scaling flag for the AdjustmentScaling setter. Free maps to cFree and Fixed
        /// to cFixed, and anything else throws before any scale factor is written.
        /// </summary>
        public static move3FixedType FixedTypeToMove3FixedType(FixedTypes fixedType)
        {
            switch (fixedType)
            {
                case FixedTypes.Free:
                    {
                        return move3FixedType.cFree;
                    }
                case FixedTypes.Fixed:
                    {
                        return move3FixedType.cFixed;
                    }
            }
            throw new NotSupportedException("Unsupported Fixed Type " + fixedType.ToString() + " Unable to convert to move3FixedType.");
        }

        /// <summary>
        /// Converts the flag read back from scale factor index 0 for the AdjustmentScaling getter.
        /// A flag value other than cFree or cFixed makes the getter throw.
        /// </summary>
        public static FixedTypes Move3FixedTypeToFixedType(move3FixedType fixedType)
        {
            switch (fixedType)
            {
                case move3FixedType.cFree:
                    {
                        return FixedTypes.Free;
                    }
                case move3FixedType.cFixed:
                    {
                        return FixedTypes.Fixed;
                    }
            }
            throw new NotSupportedException("Unsupported MOVE3 Fixed Type " + fixedType.ToString() + " Unable to convert to FixedTypes.");
        }

        /// <summary>
        /// Maps the MOVE3 a-posteriori variance factor choice to the local enum, for example
        /// cApostOnFail to OnFail. Values outside the three cases throw.
        /// </summary>
        public static AposteoriVarianceFactorTypes Move3ApostVarFacToAposteoriVarianceType(move3ApostVarFac aposteoriVarianceFactor)
        {
            switch (aposteoriVarianceFactor)
            {
                case move3ApostVarFac.cApostDoNot:
                    {
                        return AposteoriVarianceFactorTypes.DoNot;
                    }
                case move3ApostVarFac.cApostOnFail:
                    {
                        return AposteoriVarianceFactorTypes.OnFail;
                    }
                case move3ApostVarFac.cApostAlways:
                    {
                        return AposteoriVarianceFactorTypes.Always;
                    }
            }
            throw new NotSupportedException("Unsupported Aposteori Variance Factor type " + aposteoriVarianceFactor.ToString() + " Unable to convert to AposteoriVarianceTypes.");
        }

        /// <summary>
        /// Reverse of Move3ApostVarFacToAposteoriVarianceType with the same three pairs. Used by
        /// the AposteoriVarianceFactor setter before it writes the config.
        /// </summary>
        public static move3ApostVarFac AposteoriVarianceTypeToMove3ApostVarFac(AposteoriVarianceFactorTypes aposteoriVarianceFactor)
        {
            switch (aposteoriVarianceFactor)
            {
                case AposteoriVarianceFactorTypes.DoNot:
                    {
                        return move3ApostVarFac.cApostDoNot;
                    }
                case AposteoriVarianceFactorTypes.OnFail:
                    {
                        return move3ApostVarFac.cApostOnFail;
                    }
                case AposteoriVarianceFactorTypes.Always:
                    {
                        return move3ApostVarFac.cApostAlways;
                    }
            }
            throw new NotSupportedException("Unsupported Aposteori Variance Factor type " + aposteoriVarianceFactor.ToString() + " Unable to convert to move3ApostVarFac type.");
        }

        /// <summary>
        /// Keeps the config reference for later property access and names the node "General"
        /// through the inherited EModel.
        /// </summary>
        public Move3ConfigNodeGeneral(Move3Config m3Config)
        {
            _m3Config = m3Config;
            EModel.Name = "General";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Static so the type name can be obtained without an instance. The instance override
        /// returns the same constant.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "Move3ConfigNodeGeneral";
        }

        /// <summary>
        /// Creates the grid control on the first call and caches it in m_Control, so later calls
        /// return that same instance.
        /// </summary>
        public override ESimplePanel GetControl()
        {
            return m_Control ?? (m_Control = new EOptionsDynPropGridControl());
        }

        /// <summary>
        /// This node has no help page, so an empty string is returned.
        /// </summary>
        public override string GetHelpURL()
        {
            return string.Empty;
        }

        public override bool HasContextMenu()
        {
            return false;
        }

        /// <summary>
        /// Builds the grid from scratch on each call. Categories and entries appear in the order
        /// they are added. Each entry's second argument must match a property name below, so
        /// renaming a property here without also changing its string breaks that pairing.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Network Settings");
            dynamicEntry entryAdjMode = dgc.addEnum("Adjustment Mode", "AdjustmentMode", "Set adjustment mode. Adjustment computation (default) or Design computation.");
            // Each enum entry asks for a Refresh of this node after its value changes.
            entryAdjMode.onChanged += () => { Refresh(this); return; };
            dynamicEntry adjustmentPhase = dgc.addEnum("Adjustment Phase", "AdjustmentPhase", "Free network adjustment; Pseudo Constrained Adjustment: No correction to Known stations, apriori SD; Weighted Constrained Adjustment (Default): Corrections to Known stations; Absolute Constrained Adjustment: No correction to Known stations, SD 0.");
            adjustmentPhase.onChanged += () => { Refresh(this); return; };
            dynamicEntry apostVarFac = dgc.addEnum("Aposteori Variance Factor", "AposteoriVarianceFactor", "'Do Not': Do not apply a-posteriori variance factor to standard deviations; 'On Failure': Apply a-posteriori variance factor if F-test fails; 'Always': Always apply a-posteriori variance factor.");
            apostVarFac.onChanged += () => { Refresh(this); return; };
            // Binds to AdjustmentScaling. Its setter writes the chosen flag to ten scale factor
            // slots, not just one.
            dynamicEntry adjustmentScaling = dgc.addEnum("Scaling", "AdjustmentScaling", "");
            adjustmentScaling.onChanged += () => { Refresh(this); return; };
            dgc.addDouble("Confidence Level 1D", "ConfidenceLevel1D", "", 1.0, 3, "Confidence level for standard deviations [0.0..1.0]. Default is 0.683.");
            dgc.addDouble("Confidence Level 2D", "ConfidenceLevel2D", "", 1.0, 3, "Confidence level for standard ellipses [0.0..1.0]. Default is 0.394.");
            dgc.addDouble("Criterion C0", "CriterionC0", "cm2", 1.0, 3, "Should not be specified for LBL networks. Criterion model (Free Network) is regulated by the parameters C0 and C1. The C0 parameter controls the absolute part of the precision. Default = 0 cm2.");
            dgc.addDouble("Criterion C1", "CriterionC1", "cm2/km", 1.0, 3, "Should not be specified for LBL networks. Criterion model (Free Network) is regulated by the parameters C0 and C1. The C1 parameter, the relative part, is a coefficient controlling the influence of the mutual distance on the relative precision between two stations. Default = 1 cm2/km");
            // The bound setter accepts only 1 to 3. A value outside that range is dropped and the
            // config keeps its previous value.
            dgc.addInt("Dimension", "NetworkDimension", "D", 1, "Dimensions of the Network adjustment [1D..3D], Default 3D.");
            // The bound setter enforces the same 3 to 15 range that this description gives.
            dgc.addInt("Max Iterations", "MaxIterations", "", 1, "Maximum number of iterations in the Network adjustment [3..15]. Default=3.");
            dgc.addDoubleWithXYUnit("Iteration cut-off", "IterationCutoffCriterion", 1.0, 6, "Iteration cut-off criterion in meters. Default = 0.0001 meter.");
            dgc.addCategory("Default SD for Stations");
            dgc.addDoubleWithXYUnit("SD Easting", "SDDefaultEasting_m", 1.0, "Default Standard Deviation on Easting. Assigned to new Stations of type Grid.");
            dgc.addDoubleWithXYUnit("SD Northing", "SDDefaultNorthing_m", 1.0, "Default Standard Deviation on Northing. Assigned to new Stations of type Grid.");
            dgc.addDoubleWithXYUnit("SD Latitude", "SDDefaultLatitude_m", 1.0, "Default Standard Deviation on Easting. Assigned to new Stations of type Geodetic.");
            dgc.addDoubleWithXYUnit("SD Longitude", "SDDefaultLongitude_m", 1.0, "Default Standard Deviation on Northing. Assigned to new Stations of type Geodetic.");
            dgc.addDoubleWithXYUnit("SD X", "SDDefaultX_m", 1.0, "Default Standard Deviation on Easting. Assigned to new Stations of type Cartesian.");
            dgc.addDoubleWithXYUnit("SD Y", "SDDefaultY_m", 1.0, "Default Standard Deviation on Northing. Assigned to new Stations of type Cartesian.");
            dgc.addDoubleWithXYUnit("SD Vertical", "SDDefaultVertical_m", 1.0, "Default Standard Deviation on Depth and Height. Assigned to new Stations of type Grid, Geodetic and Cartesian.");
            dgc.addCategory("Default Absolute SD for Observations");
            // Toggling this bool triggers a Refresh. The relative SD category below is added only
            // when GetDynamicGrid runs while the flag is true.
            dynamicEntry entryaddapply = dgc.addBool("Apply Relative SD", "ApplyRelativeSD", "Apply Relative SD. When enabled Relative SD properties gets visualized. NOTE: Ensure correct units are applied.");
            entryaddapply.onChanged += () => { Refresh(this); return; };
            dgc.addDoubleWithDirectionUnit("SD Absolute Direction", "SDAbsoluteDirection", 1.0, "Absolute Default Standard Deviation on Direction observation. Horizontal angle in relation to north.");
            dgc.addDoubleWithXYUnit("SD Absolute Distance", "SDAbsoluteDistance", 1.0, "Absolute Default Standard Deviation on Distance observation.");
            dgc.addDoubleWithTravelTimeUnit("SD Absolute Travel Time", "SDAbsoluteOwt", 4, "Absolute Default Standard Deviation on travel time observation." );
            dgc.addDoubleWithDirectionUnit("SD Absolute Zenith", "SDAbsoluteZenith", 1.0, "Absolute Default Standard Deviation on Zenith observation. Vertical angle in relation to horizontal.");

            // Read once at build time. The four relative entries are absent from any grid built
            // while the flag was false.
            if (ApplyRelativeSD)
            {
                dgc.addCategory("Default Relative SD for Observations");
                dgc.addDouble("SD Relative Direction", "SDRelativeDirection", "rad*m", 1.0, 4, "Relative Default Standard Deviation on Direction. NOTE: must be specifies in radians*meter");
                dgc.addDouble("SD Relative Distance", "SDRelativeDistance", "m/m", 1.0, 4, "Relative Default Standard Deviation on Distance. NOTE: must be specifies in meter/meter in ppm, i.e. 1e-6");
                dgc.addDouble("SD Relative Travel Time", "SDRelativeTWT", "s/m", 1.0, 4, "Relative Default Standard Deviation on TWT. NOTE: must be specified as Two Way Travel time in second/meter in ppm, i.e. 1e-6");
                dgc.addDouble("SD Relative Zenith", "SDRelativeZenith", "rad*m", 1.0, 4, "Relative Default Standard Deviation on Zenith. NOTE: must be specifies in radians*meter");
            }
        }

        /// <summary>
        /// Both accessors convert through the static mode converters, so an unmapped value throws
        /// NotSupportedException in either direction.
        /// </summary>
        public AdjustmentDesignModeTypes AdjustmentMode
        {
            get
            {
                return Move3AdjDesignToAdjustmentModeType(_m3Config.AdjustmentMode);
            }
            set
            {
                _m3Config.AdjustmentMode = AdjustmentModeTypeToMove3AdjDesign(value);
            }
        }

        /// <summary>
        /// Stored on the config as a MOVE3 phase. Get and set convert through the two phase
        /// converters, which handle all four local values.
        /// </summary>
        public AdjustmentPhaseTypes AdjustmentPhase
        {
            get
            {
                return Move3AdjustmentPhaseToAdjustmentPhaseType(_m3Config.AdjustmentPhase);
            }
            set
            {
                _m3Config.AdjustmentPhase = AdjustmentPhaseTypeToMove3AdjustmentPhase(value);
            }
        }

        /// <summary>
        /// Note that the config member is spelled AposteriorVarianceFactor while the local names
        /// use Aposteori.
        /// </summary>
        public AposteoriVarianceFactorTypes AposteoriVarianceFactor
        {
            get
            {
                return Move3ApostVarFacToAposteoriVarianceType(_m3Config.AposteriorVarianceFactor);
            }
            set
            {
                _m3Config.AposteriorVarianceFactor = AposteoriVarianceTypeToMove3ApostVarFac(value);
            }
        }

        /// <summary>
        /// Treats scale factor index 0 as representative of all the scale factors. The getter
        /// reports only index 0's fixed or free flag. The NaN and cFree initial values are defaults
        /// passed by ref for GetScaleFactor to fill in.
        /// </summary>
        public FixedTypes AdjustmentScaling
        {
            get
            {
                double ref_pn = Double.NaN;
                move3FixedType ref_cfixed_free = move3FixedType.cFree;
                _m3Config.GetScaleFactor(0, ref ref_pn, ref ref_cfixed_free);
                return Move3FixedTypeToFixedType(ref_cfixed_free);
            }
            set
            {
                double ref_pn = Double.NaN;
                move3FixedType ref_cfixed_free = move3FixedType.cFree;
                // Reads index 0 first so its current value can be written back unchanged. Only the
                // fixed or free flag is replaced.
                _m3Config.GetScaleFactor(0, ref ref_pn, ref ref_cfixed_free);
                ref_cfixed_free = FixedTypeToMove3FixedType(value);
                // Writes indices 0 through 9 inclusive, ten slots in all. For example, if index 0
                // holds 1.0 and Fixed is chosen, all ten slots receive 1.0 with cFixed, which
                // overwrites whatever values slots 1 to 9 held before.
                for(int i=0; i<= 9; i++)
                    _m3Config.SetScaleFactor(i, ref_pn, ref_cfixed_free);

            }
        }

        /// <summary>
        /// Accepts values from 0 to 1 inclusive. For example, 1.5 or -0.1 is ignored without an
        /// error, and NaN fails both comparisons and is ignored too.
        /// </summary>
        public double ConfidenceLevel1D
        {
            get
            {
                return _m3Config.ConfidenceLevel1D;
            }
            set
            {
                if (value >= 0d && value <= 1)
                    _m3Config.ConfidenceLevel1D = value;
            }
        }
        
        /// <summary>
        /// Same 0 to 1 inclusive rule as ConfidenceLevel1D, applied to the 2D level.
        /// </summary>
        public double ConfidenceLevel2D
        {
            get
            {
                return _m3Config.ConfidenceLevel2D;
            }
            set
            {
                if (value >= 0d && value <= 1)
                    _m3Config.ConfidenceLevel2D = value;
            }
        }
        
        /// <summary>
        /// Negative values are dropped and the previous C0 stays. Zero is allowed.
        /// </summary>
        public double CriterionC0
        {
            get
            {
                return _m3Config.C0;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.C0 = value;
            }
        }

        /// <summary>
        /// Same non-negative rule as CriterionC0.
        /// </summary>
        public double CriterionC1
        {
            get
            {
                return _m3Config.C1;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.C1 = value;
            }
        }

        /// <summary>
        /// Backed by the config's Dimension member. Only 1, 2 or 3 is stored.
        /// </summary>
        public int NetworkDimension
        {
            get
            {
                return _m3Config.Dimension;
            }
            set
            {
                if (value >= 1 && value <= 3 )
                    _m3Config.Dimension = value;
            }
        }

        /// <summary>
        /// Range 3 to 15 inclusive. For example, 2 or 20 is ignored and the old count remains.
        /// </summary>
        public int MaxIterations
        {
            get
            {
                return _m3Config.MaxIterations;
            }
            set
            {
                if (value >= 3 && value <= 15)
                    _m3Config.MaxIterations = value;
            }
        }
        
        /// <summary>
        /// Requires a value strictly greater than zero, so 0 is rejected here, unlike the SD
        /// setters, which accept 0.
        /// </summary>
        public Double IterationCutoffCriterion
        {
            get
            {
                return _m3Config.IterationCriterion;
            }
            set
            {
                if (value > 0)
                    _m3Config.IterationCriterion = value;
            }
        }

        /// <summary>
        /// Each default station SD setter stores only values of zero or more. A negative input
        /// leaves the config unchanged.
        /// </summary>
        public double SDDefaultEasting_m
        {
            get
            {
                return _m3Config.SDDefaultEasting_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultEasting_m = value;
            }
        }

        public double SDDefaultNorthing_m
        {
            get
            {
                return _m3Config.SDDefaultNorthing_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultNorthing_m = value;
            }
        }

        public double SDDefaultLatitude_m
        {
            get
            {
                return _m3Config.SDDefaultLatitude_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultLatitude_m = value;
            }
        }

        public double SDDefaultLongitude_m
        {
            get
            {
                return _m3Config.SDDefaultLongitude_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultLongitude_m = value;
            }
        }

        public double SDDefaultX_m
        {
            get
            {
                return _m3Config.SDDefaultX_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultX_m = value;
            }
        }

        public double SDDefaultY_m
        {
            get
            {
                return _m3Config.SDDefaultY_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultY_m = value;
            }
        }

        public double SDDefaultVertical_m
        {
            get
            {
                return _m3Config.SDDefaultVertical_m;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDDefaultVertical_m = value;
            }
        }

        /// <summary>
        /// Not range checked. Its value decides whether GetDynamicGrid adds the relative SD
        /// entries.
        /// </summary>
        public bool ApplyRelativeSD
        {
            get
            {
                return _m3Config.ApplyRelativeDefaultSd;
            }
            set
            {
                _m3Config.ApplyRelativeDefaultSd = value;
            }
        }

        /// <summary>
        /// The absolute observation SDs follow the same rule as the station defaults: a negative
        /// input is ignored.
        /// </summary>
        public double SDAbsoluteDirection
        {
            get
            {
                return _m3Config.SDAbsoluteDirection;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDAbsoluteDirection = value;
            }
        }

        public double SDAbsoluteDistance
        {
            get
            {
                return _m3Config.SDAbsoluteDistance;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDAbsoluteDistance = value;
            }
        }

        /// <summary>
        /// Backed by the config's SDAbsoluteOwt. Zero or more is accepted.
        /// </summary>
        public double SDAbsoluteOwt
        {
            get
            {
                return _m3Config.SDAbsoluteOwt;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDAbsoluteOwt = value;
            }
        }

        public double SDAbsoluteZenith
        {
            get
            {
                return _m3Config.SDAbsoluteZenith;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDAbsoluteZenith = value;
            }
        }

        /// <summary>
        /// Relative SDs accept zero or more. Units are whatever the grid descriptions state, and
        /// they are not converted here.
        /// </summary>
        public double SDRelativeDirection
        {
            get
            {
                return _m3Config.SDRelativeDirection;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDRelativeDirection = value;
            }
        }

        public double SDRelativeDistance
        {
            get
            {
                return _m3Config.SDRelativeDistance;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDRelativeDistance = value;
            }
        }

        /// <summary>
        /// The grid binds this property by the name SDRelativeTWT, while the stored value lives in
        /// the config's SDRelativeOwt member.
        /// </summary>
        public double SDRelativeTWT
        {
            get
            {
                return _m3Config.SDRelativeOwt;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDRelativeOwt = value;
            }
        }

        /// <summary>
        /// Same non-negative rule as the other relative SD properties.
        /// </summary>
        public double SDRelativeZenith
        {
            get
            {
                return _m3Config.SDRelativeZenith;
            }
            set
            {
                if (value >= 0d)
                    _m3Config.SDRelativeZenith = value;
            }
        }

        /// <summary>
        /// The Description text gives the display label. The converters match members by name, so
        /// changing the numeric values does not change what is sent to MOVE3.
        /// </summary>
        public enum AdjustmentDesignModeTypes
        {
            [Description("Adjustment")]
            Adjust = 0,
            [Description("Design")]
            Design = 1,
        }

        /// <summary>
        /// Four phases, each matched one to one by the two phase converters. A member added here
        /// needs cases in both converters.
        /// </summary>
        public enum AdjustmentPhaseTypes
        {
            [Description("Free")]
            Free = 0,
            [Description("Pseudo Constrained")]
            PseudoConstrained = 1,
            [Description("Weighted")]
            Weighted = 2,
            [Description("Absolute Constrained")]
            AbsoluteConstrained = 3,
        }

        /// <summary>
        /// Three choices that map one to one to move3ApostVarFac through the paired converters.
        /// </summary>
        public enum AposteoriVarianceFactorTypes
        {
            [Description("Do Not Apply")]
            DoNot = 0,
            [Description("Apply On Failure")]
            OnFail = 1,
            [Description("Always Apply")]
            Always = 2,
        }

        /// <summary>
        /// Free or Fixed flag for the scale factors, converted by FixedTypeToMove3FixedType and
        /// Move3FixedTypeToFixedType.
        /// </summary>
        public enum FixedTypes
        {
            [Description("Free")]
            Free = 0,
            [Description("Fixed")]
            Fixed = 1,
        }
    }
}
