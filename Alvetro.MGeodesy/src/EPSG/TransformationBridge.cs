/*
 * Wraps a TransformationConnectionBridge that each constructor creates and forwards calls to it.
 * The first constructor builds the bridge from a Transformation object, and the second builds it
 * from a name, method, two ellipsoids and a parameter list. Each constructor also records the
 * method code. The eight overrides cover forward and reverse directions, 2D and 3D vectors, and
 * _deg and unsuffixed variants, and each passes its vector and status straight to the matching
 * bridge call.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Forwards every call unchanged to the wrapped connection bridge.
    /// </summary>
    public class TransformationBridge : TransformationCalculation
    {
        /// <summary>
        /// Assigned only in the constructors and read by every override, so it must be set before
        /// any transformation call.
        /// </summary>
        private TransformationConnectionBridge _transformation;

        public TransformationBridge(Transformation myTransformation,
            Definitions.ComputationEngine requestedEngine = Definitions.ComputationEngine.MGeodesy)
        {
            // The requestedEngine argument is ignored here, while the other constructor passes it
            // on.
            _transformation = TransformationConnectionBridge.Create(myTransformation, Definitions.ComputationEngine.MGeodesy);
            // Method is copied from the transformation argument, not read back from the created
            // bridge.
            Method = myTransformation.Method;
        }
        public TransformationBridge(string name, Definitions.MethodCode method, Ellipsoid fromEllipsoid, Ellipsoid toEllipsoid, System.Collections.Generic.List<TransformationParameter> Parameters,
            Definitions.ComputationEngine requestedEngine = Definitions.ComputationEngine.MGeodesy)
        {
            _transformation = TransformationConnectionBridge.Create(name, method, fromEllipsoid, toEllipsoid, Parameters, requestedEngine);
            // Method is taken from the method argument, the same value that is handed to Create.
            Method = method;
        }

        /// <summary>
        /// Status is passed by ref, so whatever the bridge writes to it reaches the caller
        /// unchanged.
        /// </summary>
        public override EVector2D ForwardTransformation_deg(EVector2D lonlat, ref int status)
        {
            return _transformation.ForwardTransformation_deg(lonlat, ref status);
        }

        public override EVector2D ReverseTransformation_deg(EVector2D lonlat, ref int status)
        {
            return _transformation.ReverseTransformation_deg(lonlat, ref status);
        }

        public override EVector3D ForwardTransformation_deg(EVector3D lonlat, ref int status)
        {
            return _transformation.ForwardTransformation_deg(lonlat, ref status);
        }

        public override EVector3D ReverseTransformation_deg(EVector3D lonlat, ref int status)
        {
            return _transformation.ReverseTransformation_deg(lonlat, ref status);
        }

        /// <summary>
        /// The unsuffixed overrides call the bridge's unsuffixed methods, never the _deg ones.
        /// </summary>
        public override EVector2D ForwardTransformation(EVector2D lonlat, ref int status)
        {
            return _transformation.ForwardTransformation(lonlat, ref status);
        }

        public override EVector2D ReverseTransformation(EVector2D lonlat, ref int status)
        {
            return _transformation.ReverseTransformation(lonlat, ref status);
        }

        public override EVector3D ForwardTransformation(EVector3D lonlat, ref int status)
        {
            return _transformation.ForwardTransformation(lonlat, ref status);
        }

        public override EVector3D ReverseTransformation(EVector3D lonlat, ref int status)
        {
            return _transformation.ReverseTransformation(lonlat, ref status);
        }
    }
}
