/*
 * Flags for reference entries, with no flags at zero and bit 1 for removing the none button.
 */
using System;

namespace NaviModel
{
    [Flags]
    public enum ReferenceEntryFlags
    {
        REF_None = 0,
        REF_RemoveNoneButton = 1,
    }
}
