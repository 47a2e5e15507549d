/*
 * Ties one DBSurvey to its display state: the visibility inherited from BaseViewSettings, an
 * opacity, a Contours set, and one optional settings object per color mode. Each related object
 * appears twice, as a reference and as an id, and nothing here keeps the two in agreement. The
 * color-mode ids are nullable, so any mode can be absent. The colormode and surface strings are
 * free text with no shown link to which mode property is in use.
 */
using System;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.Model.Survey
{
    public class DBSurveyViewSettings:BaseViewSettings
    {
        /// <summary>
        /// Declares its own Id because this class derives from BaseViewSettings rather than Base.
        /// </summary>
        public Guid Id { get; set; }

        public String colormode { get; set; }
        public String surface { get; set; }

        /// <summary>
        /// Plain double with no enforced range.
        /// </summary>
        public double opacity { get; set; }

        /// <summary>
        /// ContoursId and DBSurveyId are non-nullable Guids, so they carry a value even when the
        /// matching reference is null.
        /// </summary>
        public Guid ContoursId { get; set; }
        public Contours Contours { get; set; }

        public Guid DBSurveyId { get; set; }
        public DBSurvey DBSurvey { get; set; }

        public ColorModeDepth ColorModeDepth { get; set; }
        /// <summary>
        /// Nullable so that a view can exist without this color mode; the same pattern repeats for
        /// every mode below.
        /// </summary>
        public Guid? ColorModeDepthId { get; set; }

        public ColorModeDensity ColorModeDensity { get; set; }
        public Guid? ColorModeDensityId { get; set; }

        public ColorModeBackscatter ColorModeBackscatter { get; set; }
        public Guid? ColorModeBackscatterId { get; set; }

        public ColorModeQuality ColorModeQuality { get; set; }
        public Guid? ColorModeQualityId { get; set; }

        public ColorModeRejectedCount ColorModeRejectedCount { get; set; }
        public Guid? ColorModeRejectedCountId { get; set; }

        /// <summary>
        /// The property is spelled ColorModeDeleteCount while its type is ColorModeDeletedCount, so
        /// code matching on the property name must use this spelling.
        /// </summary>
        public ColorModeDeletedCount ColorModeDeleteCount { get; set; }
        public Guid? ColorModeDeleteCountId { get; set; }

        public ColorModeFileCount ColorModeFileCount { get; set; }
        public Guid? ColorModeFileCountId { get; set; }

        public ColorModeSlope ColorModeSlope { get; set; }
        public Guid? ColorModeSlopeId { get; set; }

        public ColorModeRelativeSlope ColorModeRelativeSlope { get; set; }
        public Guid? ColorModeRelativeSlopeId { get; set; }

        public ColorModeCleanRegion ColorModeCleanRegion { get; set; }
        public Guid? ColorModeCleanRegionId { get; set; }

        public ColorModeDifference ColorModeDifference { get; set; }
        public Guid? ColorModeDifferenceId { get; set; }

        public ColorModeKp ColorModeKp { get; set; }
        public Guid? ColorModeKpId { get; set; }

        public ColorModeTrack ColorModeTrack { get; set; }
        public Guid? ColorModeTrackId { get; set; }

        public ColorModeIntensity ColorModeIntensity { get; set; }
        public Guid? ColorModeIntensityId { get; set; }

        public ColorModeTransponder ColorModeTransponder { get; set; }
        public Guid? ColorModeTransponderId { get; set; }

        public ColorModeVariance ColorModeVariance { get; set; }
        public Guid? ColorModeVarianceId { get; set; }

        public ColorModeStd ColorModeStd { get; set; }
        public Guid? ColorModeStdId { get; set; }

        public ColorModeImageDrape ColorModeImageDrape { get; set; }
        public Guid? ColorModeImageDrapeId { get; set; }

        public ColorModeCoverage ColorModeCoverage { set; get; }
        public Guid? ColorModeCoverageId { set; get; }

        public ColorModeGsup ColorModeGsup { set; get; }
        public Guid? ColorModeGsupId { set; get; }

        public ColorModeTpu ColorModeTpu { set; get; }
        public Guid? ColorModeTpuId { set; get; }

        public ColorModeThu ColorModeThu { set; get; }
        public Guid? ColorModeThuId { set; get; }

        public ColorModeTvu ColorModeTvu { set; get; }
        public Guid? ColorModeTvuId { set; get; }
        
        public ColorModeLayer ColorModeLayer { set; get; }
        public Guid? ColorModeLayerId { set; get; }

        public ColorModeWorldTopography ColorModeWorldTopography { set; get; }
        public Guid? ColorModeWorldTopographyId { set; get; }

        /// <summary>
        /// Only the keel settings object is held here; the vessel it points to is reached through
        /// VesselId on that object.
        /// </summary>
        public ColorModeKeelClerance ColorModeKeelClerance { get; set; }
        public Guid? ColorModeKeelCleranceId { get; set; }
        
    }
}
