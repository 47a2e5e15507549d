/*
 * Picks, on each cycle, which instrument supplies the vehicle's distance reading, and publishes
 * that reading through one shared IDistanceSource. DistanceHandler.Handle sends control to the FLS
 * path or the altimeter path, or only clears DistanceAvailable when neither is on. Each path first
 * replaces the static source and its setter as a matched pair when the instrument kind changes,
 * then writes through the setter. The FLS path fits a straight line to the beam returns by least
 * squares and takes either the middle beam or the fitted intercept as the distance. The altimeter
 * path merges the left and right readings and reports a typed error. The source properties are
 * read-only, and only each source's nested setter class can change them.
 */
using System;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling
{
    /// <summary>
    /// Distance source filled from the two altimeters. It starts error-free at the given distance
    /// and changes only through AltimeterSourceSetter.
    /// </summary>
    internal class AltimeterSource : IAltimeterSource, IDistanceSource
    {
        #region Constructor
        public AltimeterSource(double initialDistance = 0.0)
        {
            Distance = initialDistance;
            HasError = false;
            Error = AltimeterError.None;
            DistanceInstrumentSource = DistanceInstrumentSource.Altimeter;
        }
        #endregion

        #region Properties

        public bool HasError { get; private set; }
        public AltimeterError Error { get; private set; }
        public double Distance { get; private set; }
        public DistanceInstrumentSource DistanceInstrumentSource { get; private set; }
        #endregion

        #region Setter
        /// <summary>
        /// Writes into one AltimeterSource bound by SetSource. Until that binding exists, every
        /// setter call returns without effect.
        /// </summary>
        internal class AltimeterSourceSetter : IAltimeterSourceSetter, IDistanceSourceSetter
        {
            private AltimeterSource altimeterSource;
            public bool HasSource => altimeterSource != null;

            #region Methods

            public void SetDistance(double distance)
            {
                if (!HasSource)
                    return;
                altimeterSource.Distance = distance;
            }

            /// <summary>
            /// HasError is derived from the code. Any value other than AltimeterError.None sets it
            /// and None clears it, while Error always holds the last code passed.
            /// </summary>
            public void SetError(AltimeterError error)
            {
                if (!HasSource)
                    return;
                if (error == AltimeterError.None)
                {
                    altimeterSource.HasError = false;
                }
                else
                {
                    altimeterSource.HasError = true;
                }
                altimeterSource.Error = error;

            }

            /// <summary>
            /// Binds only to an AltimeterSource. Any other IDistanceSource, null included, is
            /// ignored and leaves the current binding as it was.
            /// </summary>
            public void SetSource(IDistanceSource distanceSource)
            {
                if (!(distanceSource is AltimeterSource))
                    return;
                altimeterSource = (AltimeterSource)distanceSource;
            }


            #endregion
        }
        #endregion
    }


    internal class DistanceHandler
    {
        /// <summary>
        /// Written on every Handle call. It is false whenever neither instrument is on or the
        /// chosen path fails to produce a distance.
        /// </summary>
        public static bool DistanceAvailable = false;
        /// <summary>
        /// Setter and source form a matched pair. Each Create*DistanceSource method replaces both
        /// together and binds them, and the casts in HandleFLS and HandleAltimeter depend on that.
        /// The initial pair is a DistanceSource of kind Other, and this setter is not bound to it.
        /// </summary>
        private static IDistanceSourceSetter distanceSourceSetter = new DistanceSource.DistanceSourceSetter();
        private static IDistanceSource distanceSource = new DistanceSource();
        /// <summary>
        /// Setting either flag makes TryComputeAltimeterDistance treat that side's reading as NaN,
        /// that is, as missing.
        /// </summary>
        private static readonly bool disableLeftAltimeter = false;
        private static readonly bool disableRightAltimeter = false;
        /// <summary>
        /// Sentinel readings, compared by exact equality in CheckForError and CheckForUnderRange.
        /// </summary>
        private const int AltimetersErrorCode = 9999;
        private const int AltimetersUnderRangeCode = 69420;

        #region Methods

        /// <summary>
        /// FLS takes precedence over the altimeter when both are reported on.
        /// </summary>
        public static void Handle(ROVStatus status, InstrumentState instrumentState)
        {
            if (instrumentState.FLSOn)
            {
                HandleFLS(status);
            }
            else if (instrumentState.DistanceAltimeterOn)
            {
                HandleAltimeter(status);
            }
            else
            {
                DistanceAvailable = false;
            }
        }

        private static void HandleFLS(ROVStatus status)
        {
            // The pair is rebuilt only when the kind changes. Across consecutive FLS cycles the
            // same FLSSource, and any reference already handed out by GetDistanceSource, keeps
            // being updated.
            if (distanceSource.DistanceInstrumentSource != DistanceInstrumentSource.FLS)
                CreateFLSDistanceSource();

            // This cast holds because the check above guarantees that the current pair was built
            // by CreateFLSDistanceSource.
            FLSSource.FLSSourceSetter flsSourceSetter = (FLSSource.FLSSourceSetter)distanceSourceSetter;

            // A failed fit marks the slope unavailable and returns before the distance step, so
            // the stored distance keeps its previous value.
            if (TryComputeSlopeAndInterceptPoint(status, out double slope, out double interceptPoint))
            {
                flsSourceSetter.SetSlopeAvailable(true);
                flsSourceSetter.SetSlope(slope);
            }
            else
            {
                flsSourceSetter.SetSlopeAvailable(false);
                DistanceAvailable = false;
                return;
            }

            // The assignment sits inside the condition: DistanceAvailable takes the result, and
            // the distance is stored only on success.
            if (DistanceAvailable = TryComputeFLSDistance(status, interceptPoint, out double distance))
                flsSourceSetter.SetDistance(distance);
        }

        private static void HandleAltimeter(ROVStatus status)
        {
            if (distanceSource.DistanceInstrumentSource != DistanceInstrumentSource.Altimeter)
                CreateAltimeterDistanceSource();

            AltimeterSource.AltimeterSourceSetter altimeterSourceSetter = (AltimeterSource.AltimeterSourceSetter)distanceSourceSetter;

            // The error is written on every cycle, None included on success, so a recovered
            // altimeter clears HasError. The distance is written only when a value was produced.
            bool isSet = TryComputeAltimeterDistance(status, out double distance, out AltimeterError error);
            altimeterSourceSetter.SetError(error);
            DistanceAvailable = isSet;

            if (isSet)
                altimeterSourceSetter.SetDistance(distance); 
        }

        /// <summary>
        /// Replaces both halves of the pair. A caller that kept the previous source from
        /// GetDistanceSource now holds an object that is no longer updated.
        /// </summary>
        private static void CreateFLSDistanceSource()
        {
            distanceSourceSetter = new FLSSource.FLSSourceSetter();
            distanceSource = new FLSSource();
            distanceSourceSetter.SetSource(distanceSource);
        }

        private static void CreateAltimeterDistanceSource()
        {
            distanceSourceSetter = new AltimeterSource.AltimeterSourceSetter();
            distanceSource = new AltimeterSource();
            distanceSourceSetter.SetSource(distanceSource);
        }

        /// <summary>
        /// Fits y = slope * x + intercept to the beam returns and hands back both coefficients. It
        /// returns false for a null array, any NaN or infinite value, or arrays of different
        /// lengths. With fewer than 11 distances it returns true before those value checks, leaving
        /// both outputs NaN.
        /// </summary>
        private static bool TryComputeSlopeAndInterceptPoint(ROVStatus status, out double slope, out double interceptPoint)
        {
            double[] flsDistances = status.FLSDistances;
            double[] flsAngles = status.FLSAngles;
            slope = double.NaN;
            interceptPoint = double.NaN;

            if (flsDistances == null || flsAngles == null)
            {
                return false;
            }

            if (flsDistances.Length < 11)
            {
                return true;
            }

            if (flsDistances.Cast<double>().Any(d => double.IsNaN(d) || double.IsInfinity(d)) ||
                flsAngles.Cast<double>().Any(d => double.IsNaN(d) || double.IsInfinity(d)) ||
                flsDistances.Length != flsAngles.Length)
            {
                return false;
            }

            // The readings are split around index n / 2. With 11 readings, indices 0 to 4 use the
            // first formula, index 5 is placed on the y axis at its own distance, and indices 6 to
            // 10 use the second formula.
            int nrMeasurements = flsDistances.Length;
            EMatrix x_mat = new EMatrix(nrMeasurements, 1);
            EMatrix y_mat = new EMatrix(nrMeasurements, 1);

            for (int i = 0; i < nrMeasurements / 2; i++)
            {
                // Both formulas reduce to x = d * sin(angle) and y = d * cos(angle), with the
                // angle in degrees. For d = 10 and angle = 30, x = 5 and y ≈ 8.66.
                x_mat[i, 0] = -flsDistances[i] * Math.Cos(Utility.Convert.DegToRad(-90.0 - flsAngles[i]));
                y_mat[i, 0] = -flsDistances[i] * Math.Sin(Utility.Convert.DegToRad(-90.0 - flsAngles[i]));
            }

            x_mat[nrMeasurements / 2, 0] = 0.0;
            y_mat[nrMeasurements / 2, 0] = flsDistances[nrMeasurements / 2];
            for (int i = nrMeasurements / 2 + 1; i < nrMeasurements; i++)
            {
                x_mat[i, 0] = flsDistances[i] * Math.Cos(Utility.Convert.DegToRad(90.0 - flsAngles[i]));
                y_mat[i, 0] = flsDistances[i] * Math.Sin(Utility.Convert.DegToRad(90.0 - flsAngles[i]));
            }

            double x_mean = x_mat.Sum() / (double) x_mat.Y;
            double y_mean = y_mat.Sum() / (double) y_mat.Y;
            EMatrix x_mat_dist_from_mean = new EMatrix(nrMeasurements, 1);
            var x_dist_from_mean_sqaured = new System.Collections.Generic.List<double>();
            EMatrix y_mat_dist_from_mean = new EMatrix(nrMeasurements, 1);
            var y_dist_from_mean_sqaured = new System.Collections.Generic.List<double>();
            var dist_from_mean_prod = new System.Collections.Generic.List<double>();

            for (int i = 0; i < nrMeasurements; i++)
            {
                x_mat_dist_from_mean[i, 0] = x_mat[i, 0] - x_mean;
                x_dist_from_mean_sqaured.Add(Math.Pow(x_mat[i, 0] - x_mean, 2.0));
                y_mat_dist_from_mean[i, 0] = y_mat[i, 0] - y_mean;
                y_dist_from_mean_sqaured.Add(Math.Pow(y_mat[i, 0] - y_mean, 2.0));
                dist_from_mean_prod.Add(x_mat_dist_from_mean[i, 0] * y_mat_dist_from_mean[i, 0]);
            }

            x_mat_dist_from_mean = x_mat_dist_from_mean.t();
            y_mat_dist_from_mean = y_mat_dist_from_mean.t();
            double sumOfXSquares = x_dist_from_mean_sqaured.Sum() / (double)x_dist_from_mean_sqaured.Count;
            double sumOfYSquares = y_dist_from_mean_sqaured.Sum() / (double) y_dist_from_mean_sqaured.Count;
            // Design matrix with one row per beam: the beam's x coordinate and a constant 1, so
            // the second coefficient solved for is the intercept.
            EMatrix mat1 = EMatrix.StackX(new System.Collections.Generic.List<EMatrix>()
  {
    x_mat,
    EMatrix.Ones(nrMeasurements, 1)
  });
            EMatrix mat2 = y_mat;
            EMatrix mat1_t = mat1.t();
            // Normal equations: (Aᵀ A) [slope; intercept] = Aᵀ y, a 2 by 2 system.
            EMatrix ata = mat1_t * mat1;
            EMatrix atb = mat1_t * mat2;
            // Placing ata beside atb gives the 2 by 3 augmented matrix. After row reduction its
            // final column holds the solution, with the slope in row 0 and the intercept in row 1.
            EMatrix inv = EMatrix.StackX(new System.Collections.Generic.List<EMatrix>()
  {
    ata,
    atb
  });
            EMatrix rref = EMatrix.rref(inv);
            EMatrix result = new EMatrix(2, 1);
            result[0, 0] = rref[0, rref.X - 1];
            result[1, 0] = rref[1, rref.X - 1];
            slope = result[0, 0];
            // The intercept is the fitted y at x = 0, where the middle beam lies.
            interceptPoint = result[1, 0];
            return true;
        }

        /// <summary>
        /// Returns the middle reading (index Length / 2) for arrays shorter than 20, so 15 readings
        /// give index 7. From 20 readings up it returns the fitted intercept. An empty array or any
        /// NaN or infinite value fails. A null array never reaches this method, because HandleFLS
        /// returns first when the fit fails on null.
        /// </summary>
        private static bool TryComputeFLSDistance(ROVStatus status, double interceptPoint, out double distance)
        {
            distance = double.NaN;
            double[] flsDistances = status.FLSDistances;

            if (flsDistances.Any(d => double.IsNaN(d) || double.IsInfinity(d)) || flsDistances.Length == 0)
            {
                return false;
            }

            double compDist = flsDistances[flsDistances.Length / 2];

            if (flsDistances.Length >= 20)
            {
                compDist = interceptPoint;
            }

            distance = compDist;
            return true;
        }

        /// <summary>
        /// Merges the left (alt1) and right (alt2) readings. A reading is usable only if it is not
        /// NaN and equals neither sentinel code. Two readings unusable in the same way give BadData
        /// or UnderRange. Two usable readings give their mean, so 4.0 and 5.0 give 4.5.
        /// </summary>
        private static bool TryComputeAltimeterDistance(ROVStatus status, out double distance, out AltimeterError error)
        {
            distance = -1.0;
            error = AltimeterError.None;
            double alt1 = status.AltitudeLeft;
            double alt2 = status.AltitudeRight;

            if (disableLeftAltimeter)
            {
                alt1 = double.NaN;
            }

            if (disableRightAltimeter)
            {
                alt2 = double.NaN;
            }

            bool bothAreNAN = double.IsNaN(alt1) && double.IsNaN(alt2);
            bool bothAreErrors = CheckForError(alt1) && CheckForError(alt2);

            if (bothAreNAN || bothAreErrors)
            {
                error = AltimeterError.BadData;
                return false;
            }

            bool bothUnderRange = CheckForUnderRange(alt1) && CheckForUnderRange(alt2);

            if (bothUnderRange)
            {
                error = AltimeterError.UnderRange;
                return false;
            }

            if (!double.IsNaN(alt2) && !CheckForError(alt2) && !CheckForUnderRange(alt2) && (!double.IsNaN(alt1) && !CheckForError(alt1) && !CheckForUnderRange(alt1)))
            {
                distance = (alt1 + alt2) / 2.0;
                return true;
            }

            // onlyAlt1IsAvailable is true when alt2 is present and alt1 is not usable, and its
            // branch returns alt2. onlyAlt2IsAvailable is the mirror case. Given the checks above,
            // at least one flag is true here, and the first one wins when both are.
            bool onlyAlt1IsAvailable = !double.IsNaN(alt2) && (double.IsNaN(alt1) || CheckForError(alt1) || CheckForUnderRange(alt1));
            bool onlyAlt2IsAvailable = !double.IsNaN(alt1) && (double.IsNaN(alt2) || CheckForError(alt2) || CheckForUnderRange(alt2));

            // Example: alt1 at the error code and alt2 at the under-range code pass the both-bad
            // checks above, take this branch, and end with UnderRange. With alt1 NaN and alt2 =
            // 12.5, the result is 12.5.
            if (onlyAlt1IsAvailable)
            {
                if (CheckForError(alt2))
                {
                    error = AltimeterError.Error;
                    return false;
                }

                if (CheckForUnderRange(alt2))
                {
                    error = AltimeterError.UnderRange;
                    return false;
                }

                distance = alt2;
            }
            else if (onlyAlt2IsAvailable)
            {
                if (CheckForError(alt1))
                {
                    error = AltimeterError.Error;
                    return false;
                }

                if (CheckForUnderRange(alt1))
                {
                    error = AltimeterError.UnderRange;
                    return false;
                }
                distance = alt1;
            }

            // Reached only after one of the branches above has assigned a distance, with error
            // still None.
            return true;
        }

        private static bool CheckForError(double measurement)
        {
            // Exact comparison: a reading that differs from the code by any fraction is treated as
            // a real distance.
            if (measurement == AltimetersErrorCode)
            {
                return true;
            }

            return false;
        }

        private static bool CheckForUnderRange(double measurement)
        {
            if (measurement == AltimetersUnderRangeCode)
            {
                return true;
            }

            return false;
        }

        public static void AddLiveData(ILiveDataProvider provider)
        {
            // Reads whichever source is current, so after an instrument switch it publishes the
            // new source's distance.
            GlobalSingleton.LiveDataHandler.AddData(provider, distanceSource.Distance, "ROV Distance", "Sensor Data");
        }

        public static IDistanceSource GetDistanceSource()
        {
            return distanceSource; 
        }

        #endregion
    }

    /// <summary>
    /// Generic distance source that DistanceHandler starts with, of kind Other by default. Its
    /// Error is a free-form string rather than an AltimeterError.
    /// </summary>
    internal class DistanceSource : IDistanceSource
    {
        #region Properties

        public string Error { get; private set; }
        public double Distance { get; private set; }
        public DistanceInstrumentSource DistanceInstrumentSource { get; private set; }

        #endregion

        #region Constructor
        public DistanceSource(double initialDistance = 0.0, DistanceInstrumentSource distanceInstrumentSource = DistanceInstrumentSource.Other)
        {
            Distance = initialDistance;
            DistanceInstrumentSource = distanceInstrumentSource;
        }

        #endregion

        #region Setter

        /// <summary>
        /// Writes into one bound DistanceSource. Calls made before SetSource are ignored, and
        /// SetSource ignores anything that is not a DistanceSource.
        /// </summary>
        internal class DistanceSourceSetter : IDistanceSourceSetter
        {
            private DistanceSource distanceSource;

            public bool HasSource => distanceSource != null;

            #region Methods

            public void SetError(string error)
            {
                if (!HasSource)
                    return;
                distanceSource.Error = error;
            }

            public void SetDistance(double distance)
            {
                if (!HasSource)
                    return;
                distanceSource.Distance = distance;
            }

            public void SetInstrumentSource(DistanceInstrumentSource distanceInstrumentSource)
            {
                if (!HasSource)
                    return;
                distanceSource.DistanceInstrumentSource = distanceInstrumentSource;
            }

            public void SetSource(IDistanceSource distanceSource)
            {
                if (!(distanceSource is DistanceSource))
                    return;

                this.distanceSource = (DistanceSource)distanceSource;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Distance source for the FLS path. It also carries the fitted slope and whether the last fit
    /// succeeded, and it starts with SlopeAvailable false.
    /// </summary>
    internal class FLSSource : IFLSSource, IDistanceSource
    {
        #region Properties

        public double Slope { get; private set; }
        public bool SlopeAvailable { get; private set; }
        public double Distance { get; private set; }
        public DistanceInstrumentSource DistanceInstrumentSource { get; private set; }
        #endregion

        #region Constructor
        public FLSSource(double initialDistance = 0.0, double initialSlope = 0.0, bool slopeAvailable = false)
        {
            Distance = initialDistance;
            Slope = initialSlope;
            SlopeAvailable = slopeAvailable;
            DistanceInstrumentSource = DistanceInstrumentSource.FLS;
        }
        #endregion

        #region Setter
        /// <summary>
        /// Writes into one bound FLSSource. Calls made before SetSource are ignored, and SetSource
        /// ignores anything that is not an FLSSource.
        /// </summary>
        internal class FLSSourceSetter : IFLSSourceSetter, IDistanceSourceSetter
        {
            private FLSSource flsSource;
            public bool HasSource => flsSource != null;

            #region Methods

            public void SetDistance(double distance)
            {
                if (!HasSource)
                    return;
                flsSource.Distance = distance;
            }

            public void SetSlope(double slope)
            {
                if (!HasSource)
                    return;
                flsSource.Slope = slope;
            }

            public void SetSlopeAvailable(bool available)
            {
                if (!HasSource)
                    return;
                flsSource.SlopeAvailable = available;
            }

            public void SetSource(IDistanceSource distanceSource)
            {
                if (!(distanceSource is FLSSource))
                    return;
                this.flsSource = (FLSSource)distanceSource;
            }

            #endregion
        }
        #endregion
    }
}
