/*
 * Extends IMOVE3Config2 with one double setting, ProjectHeight, which is read and written through
 * the COM object like the inherited settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MOVE3COMLib
{
    [ComImport, Guid("4512587B-CE83-47C6-B261-2FA754A11C49"), TypeIdentifier]
    public interface IMOVE3Config3 : IMOVE3Config2
    {
        [DispId(57)]
        double ProjectHeight { [MethodImpl(MethodImplOptions.InternalCall), DispId(57)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(57)] [param: In] set; }
    }
}
