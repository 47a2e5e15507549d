/*
 * Extension methods that decide whether a set of processing flags marks an item as rejected, with
 * a separate test for each flag type.
 */
namespace Drametix.MsgFormat
{
    public static class ProcFlagExtensions
    {
        public static bool IsRejected(this ProcFlags procFlags)
        {
            // Rejected counts only when AcceptedByUser is not also set.
            return ((procFlags & ProcFlags.Rejected) != 0) && ((procFlags & ProcFlags.AcceptedByUser) == 0);
        }

        public static bool IsRejected(this MultibeamRecordProcFlags procFlags)
        {
            return (procFlags & MultibeamRecordProcFlags.Rejected) != 0;
        }

        public static bool IsRejected(this MultibeamBeamProcFlags procFlags)
        {
            // Read as 16 bits, the result is true when any bit in 0x3FF0 is set and bit 0x8000 is
            // clear.
            return (unchecked((ushort)procFlags) & 0x3FF0) != 0 && (unchecked((ushort)procFlags) & 0x8000) == 0;
        }
    }
}
