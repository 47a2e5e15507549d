/*
 * Phases are numbered from 1, so default(move3AdjustmentPhase), which is 0, names no member;
 * cModeInnerConstraintPartial is 6.
 */
using System;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("E0827B6F-DE27-4588-A265-C6FF5F18D56D")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3AdjustmentPhase")]
    public enum move3AdjustmentPhase
    {
        cModeFree = 1,
        cModePseudoConstrained,
        cModeWeighted,
        cModeAbsoluteConstrained,
        cModeInnerConstraint,
        cModeInnerConstraintPartial
    }
}
