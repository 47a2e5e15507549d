/*
 * Two COM modes, cModeAdjust (0) and cModeDesign (1); these implicit values must match the type
 * library.
 */
using System;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("807B13ED-6467-46A2-9B3C-5B14B7E50B3A")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3AdjDesign")]
    public enum move3AdjDesign
    {
        cModeAdjust,
        cModeDesign
    }
}
