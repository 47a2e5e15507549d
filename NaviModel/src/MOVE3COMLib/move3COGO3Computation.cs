/*
 * Four computation options valued 0 to 3, so default(move3COGO3Computation) is
 * cCOGO3Computation_All.
 */
using System;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("419003DF-DA94-4A91-9517-183F1A0779B1")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3COGO3Computation")]
    public enum move3COGO3Computation
    {
        cCOGO3Computation_All,
        cCOGO3Computation_NoResection,
        cCOGO3Computation_NoIntersection,
        cCOGO3Computation_NoReIntersection
    }
}
