using System.Linq;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Plain settings bag with no validation or logic, so every range and unit rule in the comments
    /// is only kept by the code that fills and reads it. Unset numbers are zero, flags are false,
    /// colours are Color.Empty, and enums take their first member.
    /// </summary>
    public class CrossBeamCalculationSetup
    {

        #region enums
        /// <summary>
        /// Lists analysis mode for HighLowFilter analysis
        /// </summary>
        public enum CrossBeamModes
        {
            /// <summary>
            /// The underlying values follow declaration order starting at 0, so inserting or
            /// reordering members changes the number behind every later mode. HighLowFilter is the
            /// default for an unset mode property.
            /// </summary>
            HighLowFilter,
            Polynomial,
            Pipe,
            FindSeabedMarkers,
            Seabed,
            Trench,
            FindTrenchFromSlope
        }

        /// <summary>
        /// Determines method used to estimate pipe has been identified
        /// </summary>
        public enum EstimationMethod
        {
            /// <summary>
            /// If analysing for a small diameter pipe, goal is to fit radial
            /// shape to (centre + left) and (centre + right) points
            /// For other data points estimation not used
            /// </summary>
            SmallDiameterPipeInTrench,
            /// <summary>
            /// If analysing for a small diameter pipe, goal is to fit radial
            /// shape to (left + centre + right) points and find centre point
            /// For other data points estimation not used
            /// </summary>
            SmallDiameterPipeOnSurface,
            /// <summary>
            /// LargeDiameterPipe
            /// </summary>
            LargeDiameterPipe,
            /// <summary>
            /// Goal is to fit left, centre and right points interpolate between
            /// results
            /// </summary>
            SecFiltering
        }
        /// <summary>
        /// Determines method used to estimate pipe has been identified
        /// </summary>
        public enum PipeFindMethod
        {
            /// <summary>
            /// The Low-High-Low Filter Method.
            /// </summary>
            LowHighLow,
            /// <summary>
            /// The Polynomial Method
            /// </summary>
            Polynomial,
            /// <summary>
            /// The Point Method ( detect pipe using single point).
            /// </summary>
            Point,
            /// <summary>
            /// The Circle Method
            /// Using circle fitting, calculates circle fitted from 
            /// outer markers and compares result to outer markers
            /// </summary>
            CircleFromStatistics,
            /// <summary>
            /// The Circle Method
            /// Using circle fitting, calculates circle using left, right and center sector and 
            /// compares result
            /// </summary>
            LeastSquareMinimum,
            /// <summary>
            /// Find pipe center using circle find method
            /// Cut off distance and pipe radius values used
            /// </summary>
            FindCenterPoint,
            /// <summary>
            /// Fixed pipe radius used to find center
            /// </summary>
            FixedRadius,
            /// <summary>
            /// ConstantCurvature is the last member, so adding members after it leaves the existing
            /// numbers unchanged.
            /// </summary>
            ConstantCurvature
        }
        /// <summary>
        /// The underlying values follow declaration order, and UsePipe (0) is what an unset
        /// TrenchCenterType holds.
        /// </summary>
        public enum TrenchFind
        {
            /// <summary>
            /// As the default, an unset setup always takes the trench centre from the pipe.
            /// </summary>
            UsePipe, // Trench center same as pipe center
            UseDataPoints, // Trench center defined from slope calculation
            /// <summary>
            /// UsePolynomial and UseLargePolynomial are separate values (2 and 3), so code
            /// switching on them has to handle each one.
            /// </summary>
            UsePolynomial,
            UseLargePolynomial
        }
        #endregion

        /// <summary>
        /// This is a public field rather than a property, so binding or copying that only walks
        /// properties via reflection will skip it.
        /// </summary>
        public int circleFindMode;

        /// <summary>
        /// This is independent of CurrentCrossBeamMode. Nothing in this class keeps the two in
        /// step, so each one holds only what it was last set to.
        /// </summary>
        public CrossBeamModes CalculationType { get; set; }
        #region Pipe Options
        /// <summary>
        /// The Pipe Find Method
        /// </summary>
        public PipeFindMethod PipeFindType { get; set; } 
        /// <summary>
        /// Defaults to SmallDiameterPipeInTrench, the first EstimationMethod member, when never
        /// assigned.
        /// </summary>
        public EstimationMethod PipeEstimationMethod { get; set; }
        /// <summary>
        /// The Pipe Find Method
        /// </summary>
        public int polynomialDegree { get; set; }
        /// <summary>
        /// The Pipe find method using closest point in a sweepline
        /// </summary>
        public double Pipepointadjoining { get; set; }
        /// <summary>
        /// Minimum pipe radius . -d every pipe found will have min radius.
        /// </summary>
        public double minPipeRadius_cm { get; set; }
        /// <summary>
        /// Maximum pipe radius . -d every pipe found will have max radius.
        /// </summary>
        public double maxPipeRadius_cm { get; set; }
        /// <summary>
        /// The numberof points to fit circle.
        /// </summary>
        public int numberOfPointsToFitCircle { get; set; }
        /// <summary>
        /// whether to use best estimated circle points for interpolating circle radius
        /// If this parameter is set to false, interpolation will be done using all the points
        /// in the beam ( includes trench and out lier points...)
        /// Normally set to True (-i)
        /// </summary>
        public bool useBestEsitmatedCirclePoints { get; set; }

        /// <summary>
        /// With or without polynomial interpolation to find seabed points ( right and left of the pipe).
        /// </summary>
        public bool useSeabedPolynomial { get; set; }

        /// <summary>
        /// Always true for trench estimation. If the pipe is small dia pipe and on trench then it is true.
        /// </summary>
        public bool smallPipeInsideTrench { get; set; }

        /// <summary>
        /// Speciality filter for trench
        /// If it is on we will obtain a polynomial for pipe .
        /// Thereafter for each data point if there is a z deviation from polynomial point higher than "trench length" 
        /// then polynomial method will be used to correct the trench zone.Using the polynomial for the side of the pipe where
        /// trench has been found.
        /// At the end if the polynomial has out filtered any of the peaks not recognized by the lowhighlow method then these peak 
        /// points will be used and redefined as control points. ( code to be checked in function FillMaxValues.
        /// </summary>
        public bool PipeInTrenchFilter { get; set; }

        /// <summary>
        /// Use polynomial values for estimating max values
        /// 0 = No use of polynomial extrema
        /// 1 = Polynomial for center part of the cross profile will be used
        /// 2 = Polynomials for center part, left center/left outer, right center/right outer will be used
        /// </summary>
        public int usePolynomialExtremum { get; set; }

        /// <summary>
        /// Zone which easily identifies a pipe in
        /// </summary>
        public int SelectionZone { get; set; }
        /// <summary>
        /// The current cross beam mode
        /// </summary>
        public CrossBeamModes CurrentCrossBeamMode { get; set; }
        /// <summary>
        /// Circle find distance used when method set to FindCenterFromCircle
        /// </summary>
        public double CircleFindDistanceFromLastPoint { get; set; }
        /// <summary>
        /// The sideSupportumber of points (-B) *Basefilter
        /// </summary>
        public int sideSupportumberOfPoints { get; set; }
        /// <summary>
        /// The centerSupportNumberOfPoints (-P)
        /// </summary>
        public int centerSupportNumberOfPoints { get; set; }
        /// <summary>
        /// The side marker distance (-D) *Basefilter
        /// </summary>
        public double sideMarkerDistance { get; set; }
        /// <summary>
        /// The number of points (-f)
        /// </summary>
        public int numberOfPoints { get; set; }
        /// <summary>
        /// The number of points for small pipe pts min (-f)
        /// </summary>
        public int numberOfPointsSmallPipe { get; set; }

        /// <summary>
        /// The offset right pipe marker point number (-L) *obsolete*
        /// </summary>
        public int offsetRightPipeMarkerPointNumber { get; set; }

        /// <summary>
        /// The side and centre marker values below default to 0 when unset, so a zero here means
        /// "not configured" as much as "zero distance".
        /// </summary>
        public double PipeMarkerSideDistance { get; set; }
        /// <summary>
        /// This is a plain double with no range check, so it can hold a negative or zero value.
        /// </summary>
        public double PipeMarkerSideTreshhold { get; set; }
        /// <summary>
        /// Like the side threshold, this is unchecked and defaults to 0.
        /// </summary>
        public double PipeMarkerCenterTreshhold { get; set; }

        /// <summary>
        /// Radius from MTF project file
        /// </summary>
        public double PipeDiameterTreshhold { get; set; }
        /// <summary>
        /// The pipe inner marker distance ( -v)
        /// </summary>
        public double InnerPipeMarkerSideDistance { get; set; }


        #endregion Pipe Options

        #region Trench Options
        /// <summary>
        /// The length the trench in cm (-g)
        /// </summary>
        public double trenchLength_cm { get; set; }


        #region Knuckle Option
        /// <summary>
        /// The slope coefficient(-t)
        /// </summary>
        public double SlopeCoeff { get; set; }
        /// <summary>
        /// The point separation to find delta z (-W)
        /// </summary>
        public int pointSeparationToFindDeltaZ { get; set; }

        /// <summary>
        /// Maximum movement of the pipe center from the previous to next sweepline 
        /// </summary>
        public double MaksimumPipeCenterDiagonalMovement { get; set; }
        #endregion Knuckle Option
        #endregion Trench Options

        /// <summary>
        /// Use the last result found to restrict the search zone for the next analysis.
        /// </summary>
        public bool UseLastResultForTheNext { get; set; }

        /// <summary>
        /// The drawdata (-w)
        /// </summary>
        public bool drawdata { get; set; }
        /// <summary>
        /// The drawCirclePoints (-a)
        /// </summary>
        public bool drawCirclePoints { get; set; }
        /// <summary>
        /// The usePreviousResult(-Q)
        /// </summary>
        public bool usePreviousResult { get; set; }
        /// <summary>
        /// The useSearchZoneFromLastFind(-Z)
        /// </summary>
        public bool useSearchZoneFromLastFind { get; set; }
        /// <summary>
        /// The number of center points(-K)
        /// </summary>
        public int NumberOfCenterPoints { get; set; }

        /// <summary>
        /// The useFixedPipeRadius(-o)
        /// </summary>
        public bool useFixedPipeRadius { get; set; }

        /// <summary>
        /// Careful use of this variable, to draw the trench polynomial
        /// <seealso cref="drawpoly"/>
        /// </summary>
        public bool PolynomialTrench { get; set; }
        /// <summary>
        /// The left and right inner and outer marker groups each carry a distance, an interval and
        /// an integer polynomial degree. All of them default to 0 and are not checked against each
        /// other.
        /// </summary>
        public double PipeLeftInnerMarkerDistance { get; set; }
        public double PipeLeftOuterInterval { get; set; }
        /// <summary>
        /// The degree is an int with no lower bound here, so 0 or a negative value passes through
        /// unchanged.
        /// </summary>
        public int PipeLeftInnerPolynomialDegree { get; set; }
        public double PipeRightInnerMarkerDistance { get; set; }
        public double PipeRightInnerInterval { get; set; }
        /// <summary>
        /// Unchecked, like the left inner degree.
        /// </summary>
        public int PipeRightInnerPolynomialDegree { get; set; }
        /// <summary>
        /// Declared apart from the other left outer members, but it belongs to the same left outer
        /// group.
        /// </summary>
        public double PipeLeftOuterMarkerDistance { get; set; }
        public double PipeLeftInnerInterval { get; set; }
        /// <summary>
        /// TrenchInterval and TrenchPolynomialDegree default to 0 like the marker groups.
        /// </summary>
        public double TrenchInterval { get; set; }
        public int TrenchPolynomialDegree { get; set; }
        /// <summary>
        /// Number of points used to interpolate polynomial on the left of the pipe. Minimum 3 ( left - extreme outer , left- pipe marker and pipe center.
        /// </summary>
        public int PipeLeftOuterPolynomialDegree { get; set; }
        /// <summary>
        /// The right outer group mirrors the left outer group and likewise defaults to 0.
        /// </summary>
        public double PipeRightOuterMarkerDistance { get; set; }
        public double PipeRightOuterInterval { get; set; }
        /// <summary>
        /// The stated minimum of 3 on PipeLeftOuterPolynomialDegree is not enforced here, and this
        /// one has no stated minimum at all.
        /// </summary>
        public int PipeRightOuterPolynomialDegree { get; set; }
        /// <summary>
        /// The datasize - size of the drawn data minimum 1 max 12
        /// </summary>
        public int datasize { get; set; }
        /// <summary>
        /// The color of the  even points, purple default - seabed more reddish
        /// </summary>
        public System.Drawing.Color DataEven { get; set; }
        /// <summary>
        /// The color of the odd  points, blue default
        /// </summary>
        public System.Drawing.Color DataOdd { get; set; }
        /// <summary>
        /// The drawpoly - flag for drawing the polynomial.
        /// </summary>
        public bool drawpoly { get; set; }

        /// <summary>
        /// These per-side flags are separate from drawpoly, and nothing in this class links them to
        /// it.
        /// </summary>
        public bool drawleftpoly { get; set; }
        public bool drawrightpoly { get; set; }
        /// <summary>
        /// Defaults to false, like the other drawing flags.
        /// </summary>
        public bool drawcenterpoly { get; set; }
        /// <summary>
        /// The polysize - size of the drawn polynomial points
        /// </summary>
        public int polysize { get; set; }
        /// <summary>
        /// The polynomial left right points color
        /// </summary>
        public System.Drawing.Color PolyEvenColor { get; set; }

        /// <summary>
        /// The polynomial center line points color
        /// </summary>
        public System.Drawing.Color PolyOddColor { get; set; }

        /// <summary>
        /// The drawMinMax - flag for drawing the pipe post analysis points ( middle of the upper flange of the pipe)..
        /// </summary>
        public bool drawMinMax { get; set; }

        /// <summary>
        /// Length of the Max Min marker drawn
        /// </summary>
        public int MinMaxSize { get; set; }
        /// <summary>
        /// Maksimum Color
        /// </summary>
        public System.Drawing.Color MaksimumColor { get; set; }
        /// <summary>
        /// The minimum color
        /// </summary>
        public System.Drawing.Color MinimumColor { get; set; }

        /// <summary>
        /// The drawn circle - sinlge flag for drawing circle used to interpolate pipe center and radius.
        /// </summary>
        public bool drawcircle { get; set; }
        /// <summary>
        /// The size of the cicle points
        /// </summary>
        public int circleSize { get; set; }
        /// <summary>
        /// The circle color
        /// </summary>
        public System.Drawing.Color CircleColor { get; set; }
        
        /// <summary>
        /// Secondary filter for pipe estimation, applied when discrepencies between pipe and polynomial filters occur.
        /// </summary>
        public bool useSecondaryMaxMinCalculation { get; set; }


        /// <summary>
        /// After Polynomial estimation, a high-low pass filter is applied to estimate pipe peaks. Each high-low peak will be tested
        /// to see if its sufficiently close to the polynomial peak values ie. +- this value(cm).
        /// </summary>
        public double CutOffDistanceFromSmoothResult { get; set; }
        /// <summary>
        /// A flag with no documented meaning in this class. It defaults to false.
        /// </summary>
        public bool UseForResult { get; set; }

        /// <summary>
        /// Defaults to false, so side polynomials are only used for inner markers when this is
        /// explicitly set.
        /// </summary>
        public bool UseSidePolynomialsForInnerMarkers { get; set; }

        /// <summary>
        /// A plain auto-property with no unit or range enforced. It defaults to 0.
        /// </summary>
        public double PipeDiameterSelectionZone
        {
            // The auto-property has both get and set, so any caller can overwrite the value.
            get; set;
        }

        /// <summary>
        /// Set pipe radius loaded from MTF project parameters
        /// </summary>
        public double PipeRadiusFromProject
        { get; set;
        }

        /// <summary>
        /// 0 = AggregateCircle (original method in app)
        /// 
        /// </summary>
        public int CircleFitType { get; set; }

        /// <summary>
        /// Used when finding trench using side polynomials
        /// A value greater than zero marks how far away from the pipe side polynomials will be evaluated
        /// </summary>
        public int TrenchDistanceType { get; set; }
        /// <summary>
        /// Defaults to TrenchFind.UsePipe when not assigned.
        /// </summary>
        public TrenchFind TrenchCenterType { get; set; }

        /// <summary>
        /// Minimum number of good quality pipe points which need to be in the cross profile beam are required 
        /// to estimate the pipe center and radius.
        /// </summary>
        public int minimumNumberOfPipePoints { get;  set; }
        /// <summary>
        /// Deviation for cross profile analysis
        /// </summary>
        public double CenterInclination { get; set; }

        /// <summary>
        /// A flag for placing the pipe on the top point. It defaults to false.
        /// </summary>
        public bool placePipeOnTopPoint { get; set; }
    }
}
