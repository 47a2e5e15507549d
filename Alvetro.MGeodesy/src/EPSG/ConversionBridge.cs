/*
 * Implements ConversionCalculation by forwarding each call unchanged to a
 * ConversionConnectionBridge. That bridge is built for one ellipsoid, one conversion and one
 * engine. The calls with _deg parameter names and those with _rad names are separate groups of
 * members, and each group goes straight to its own bridge member.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Conversion calculator over the native calculation bridge: every call is forwarded to the
    /// connection bridge made for the ellipsoid and conversion (the conversion counterpart of
    /// TransformationBridge).
    /// </summary>
    public class ConversionBridge : ConversionCalculation
    {
        /// <summary>
        /// Replaced on each call to Setup; it stays null when the bridge could not be created.
        /// </summary>
        private ConversionConnectionBridge _conversion;

        public ConversionBridge(Ellipsoid myEllipsoid, Conversion myConversion,
            Definitions.ComputationEngine requestedEngine = Definitions.ComputationEngine.MGeodesy)
        {
            // The result of Setup is ignored here, so a failed creation only shows up later as a
            // NullReferenceException from the first forwarded call.
            Setup(myEllipsoid, myConversion, requestedEngine);
        }

        public override bool Setup(Ellipsoid myEllipsoid, Conversion myConversion, Definitions.ComputationEngine requestedEngine = Definitions.ComputationEngine.MGeodesy)
        {
            // The engine enum is passed as its integer value.
            _conversion = ConversionConnectionBridge.Create(myEllipsoid, myConversion, (int)requestedEngine);
            return _conversion != null;
        }

        /// <summary>
        /// Every member below dereferences _conversion without a check, so each one requires a
        /// successful Setup.
        /// </summary>
        public override EVector2D EN2LonLat_deg(EVector2D en_m) => _conversion.EN2LonLat_deg(en_m);
        public override EVector3D EN2LonLat_deg(EVector3D en_m) => _conversion.EN2LonLat_deg(en_m);
        public override EVector2D LonLat2EN_m(EVector2D lonlat_deg) => _conversion.LonLat2EN_m(lonlat_deg);
        public override EVector3D LonLat2EN_m(EVector3D lonlat_deg) => _conversion.LonLat2EN_m(lonlat_deg);
        public override double MeridianConvergence(EVector3D lonLat_deg) => _conversion.MeridianConvergence(lonLat_deg);
        public override double PointScaleFactor(EVector3D lonLat_deg) => _conversion.PointScaleFactor(lonLat_deg);
        public override EVector2D EN2LonLat(EVector2D en_m) => _conversion.EN2LonLat(en_m);
        public override EVector3D EN2LonLat(EVector3D en_m) => _conversion.EN2LonLat(en_m);
        public override EVector2D LonLat2EN(EVector2D lonlat_rad) => _conversion.LonLat2EN(lonlat_rad);
        public override EVector3D LonLat2EN(EVector3D lonlat_rad) => _conversion.LonLat2EN(lonlat_rad);
        public override double Convergence(EVector3D lonLat_rad) => _conversion.Convergence(lonLat_rad);
        public override double ScaleFactor(EVector3D lonLat_rad) => _conversion.ScaleFactor(lonLat_rad);
    }
}
