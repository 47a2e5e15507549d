/*
 * Angle units with implicit values cAngleGon 0, cAngleDeg 1 and cAngleDMS 2, matching the COM
 * side.
 */
using System;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("2C5630AE-D6A4-4F86-BD47-C859C987B79D")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3AngleUnit")]
    public enum move3AngleUnit
    {
        cAngleGon,
        cAngleDeg,
        cAngleDMS
    }
}
