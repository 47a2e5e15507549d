using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    /// <summary>
    /// Holds no members of its own beyond the base class.
    /// </summary>
    class Nadcon : CoordinateOperationMethod
    {
    }
}
