/*
 * Self-contained check of GPipe.getRecord: each case parses one pip line and compares every field
 * against expected values, covering colon and dot date separators and a line with an explicit
 * rejection-flag column.
 */
namespace Alvetro.GeneralObject
{
    public class GPipeQuickTest
    {
        public static bool getRecord_MultipleFormat_ReturnsCorrectRecord()
        {
            bool r = true;
            r &= checkrecord("2020:12:31:23:59:11.123\t500000\t6000000\t122\t33\t16",int.MinValue);
            r &= checkrecord("2020:12:31:23:59:11.123\t500000\t6000000\t122\t33\t16\t56", 56);
            r &= checkrecord("2020.12.31.23.59.11.123\t500000\t6000000\t122\t33\t16", int.MinValue);

            return r;
        }
        /// <summary>
        /// Combines checks with bitwise AND on 1 and 0, so any mismatch gives false; a null record
        /// from getRecord would throw here instead of returning false.
        /// </summary>
        private static bool checkrecord(string s, int expectedRejectFlags)
        {
            var p = GPipe.getRecord(s);
            int r = 0 + 1;
            r &= p.date.Year == 2020 ? 1 : 0;
            r &= p.date.Month == 12 ? 1 : 0;
            r &= p.date.Day == 31 ? 1 : 0;
            r &= p.date.Hour == 23 ? 1 : 0;
            r &= p.date.Minute == 59 ? 1 : 0;
            r &= p.date.Second == 11 ? 1 : 0;
            r &= p.date.Millisecond == 123 ? 1 : 0;            
            r &= p.kp == 122 ? 1 : 0;
            r &= p.p.x == 50000000 ? 1 : 0;
            r &= p.p.y == 600000000 ? 1 : 0;
            r &= p.p.z == 3300 ? 1 : 0;
            r &= p.quality == 16 ? 1 : 0;
            r &= p.rejectionflag == expectedRejectFlags ? 1 : 0;

            return (r!=0);
        }        
    }
}
