/*
 * Three values, 0 to 2, passed to COM as integers: cApostDoNot, cApostOnFail and cApostAlways.
 */
using System;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("A2B8EC76-4F9E-4617-BD08-D627DD1B6613")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3ApostVarFac")]
    public enum move3ApostVarFac
    {
        cApostDoNot,
        cApostOnFail,
        cApostAlways
    }
}
