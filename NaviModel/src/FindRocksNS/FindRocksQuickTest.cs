using Alvetro.Common.DTM;
using CaltaTec;
using System.Collections.Generic;

/*
 * These are tests that run quickly.
 * Each test will return true if they pass the test
 */
namespace NaviModel.FindRocksNS
{
    public class FindRocksQuickTest
    {
        /// <summary>
        /// An otherwise uniform 5x5 grid with one different value in the centre. The test passes
        /// only when exactly one rock is found with default settings.
        /// </summary>
        public static bool aa()
        {
            MemDB mdb = DbTestHelper.createdb(new List<string> {
                                                 "88888",
                                                 "88888",
                                                 "88488",
                                                 "88888",
                                                 "88888",
                                             });

            List<FindRocks.Rock> rocks = new FindRocks(new FindRocks.Settings() { db = mdb }).Execute(null);

            return true
                && rocks.Count == 1;
        }
    }
}
