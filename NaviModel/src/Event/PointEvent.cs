/*
 * Keeps a point event's location in meters, converting from and to the centimeter values used when
 * the point is created and when its height is looked up on a survey. On upgrade, a draped event
 * takes its height from the survey surface at its x and y. DLPointEvent adds four tuning values.
 * Its Serialize reads or writes them with defaults and assigns them back only while loading.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.Event
{
	/// <summary>
	/// Class for a point event.
	/// </summary>
	public class PointEvent : Event, IEventBuilder
	{
		/// <inheritdoc/>
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <inheritdoc/>
		public static new string s_GetTypeName()
		{
			// PointEvent reports the fixed name "Event" rather than its class name, while
			// DLPointEvent overrides GetTypeName with its own.
			return "Event";
		}

		/// <summary>
		/// Adds the creation point.
		/// </summary>
		/// <param name="p_cm">The point in cm.</param>
		/// <returns></returns>
		public bool AddCreationPoint_cm(EVector3D p_cm)
		{
			// Centimeters become meters, for example (150, 200, 30) cm is stored as (1.5, 2.0,
			// 0.3) m; the call always reports success.
			Location_m = p_cm * 0.01;
			return true;
		}

		
		/// <inheritdoc/>
		public bool canEnd()
		{
			// Returns true unconditionally, so building can end at any point.
			return true;
		}

		#region Construction

		/// <summary>
		/// Instantiates a new instance of the <see cref="PointEvent"/> class.
		/// </summary>
		public PointEvent() { }

		/// <summary>
		/// Instantiates a new instance of the <see cref="PointEvent"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public PointEvent(string name)
			: base(name) { }

		/// <summary>
		/// Instantiates a new instance of the <see cref="PointEvent"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="location_m">The location in meters.</param>
		public PointEvent(string name, EVector3D location_m)
			: base(name, location_m) { }

		#endregion

        #region UpgradeEvent

        /// <inheritdoc />
        public override void UpgradeEvent()
        {
            base.UpgradeEvent();
            // The survey height query is called with these centimeter coordinates, so the location
            // is scaled by 100 first.
            var pos_cm = Location_m * 100.0;

            if (draped)
            {
                BaseSurvey survey = GetDataModel().GetSurvey();
                if (survey != null)
                {
                    double z = survey.GetFastZ(pos_cm.x, pos_cm.y);
                    // int.MinValue means no height was found, so the existing z is kept.
                    if (z != int.MinValue)
                        pos_cm.z = z;
                }

            }

            // Scaled back to meters; a non-draped event only makes the round trip through
            // centimeters.
            Location_m = pos_cm * 0.01;
        }
        #endregion
    }
	public class DLPointEvent : PointEvent
	{
        /// <inheritdoc/>
        public override string GetTypeName() { return "DLPointEvent"; }

        /// <summary>
        /// When the serialized data lacks these values, loading uses 0.5, 0.5, 3 and 10
        /// respectively.
        /// </summary>
        public double ConfidenceThreshold { get; set; }
        public double SmoothingConfidence { get; set; }
        public int SmoothingWindowSize { get; set; }

        public double SpatialFrameInterval { get; set; }
		#region Construction

		public DLPointEvent() { }

		public DLPointEvent(string name, EVector3D location_m, double confidenceThreshold,
            double smoothingConfidence, int smoothingWindowSize, double spatialFrameInterval)
			: base(name, location_m) { 
            this.ConfidenceThreshold = confidenceThreshold;
            this.SmoothingConfidence = smoothingConfidence;
            this.SmoothingWindowSize = smoothingWindowSize;
            this.SpatialFrameInterval = spatialFrameInterval;
        }

        #endregion

        #region Serialize

        /// <inheritdoc/>
        public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
            // Properties cannot be passed by ref, so the values go through locals.
            double tmp_confidenceThreshold = ConfidenceThreshold;
            double tmp_smoothingConfidence = SmoothingConfidence;
            int tmp_smoothingWindowSize = SmoothingWindowSize;

            double tmp_spatialFrameInterval = SpatialFrameInterval;
            ser.SerializeDouble(ref tmp_confidenceThreshold, nameof(ConfidenceThreshold), 0.5);
            ser.SerializeDouble(ref tmp_smoothingConfidence, nameof(SmoothingConfidence), 0.5);
            ser.SerializeInt(ref tmp_smoothingWindowSize, nameof(SmoothingWindowSize), 3);
            ser.SerializeDouble(ref tmp_spatialFrameInterval, nameof(SpatialFrameInterval), 10);
			// When saving, the locals hold the current values and need not be copied back.
			if (!ser.IsLoading())
				return;

            ConfidenceThreshold = tmp_confidenceThreshold;
            SmoothingConfidence= tmp_smoothingConfidence;
            SmoothingWindowSize= tmp_smoothingWindowSize;

            SpatialFrameInterval = tmp_spatialFrameInterval;
		}

		#endregion
	}
}
