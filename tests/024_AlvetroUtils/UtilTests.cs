using System;
using System.IO;
using Alvetro.Utils;
using Xunit;

namespace Tests.AlvetroUtils
{
    /// <summary>EUtil's folders, number and time parsing, and the project's own EUtil quick tests.</summary>
    public class UtilTests
    {
        [Fact]
        public void ProgramFoldersAreNamedAfterTheApplication()
        {
            // The program names itself through ApplicationNameOverwrite (the test host has no product name).
            Alvetro.Utils.AboutBox.ProductVersionInfo.ApplicationNameOverwrite = "UtilTestsApp";
            try
            {
                Assert.Equal("UtilTestsApp", EUtil.GetApplicationName());
                string temp = EUtil.getTempFolder("sub");
                Assert.True(Directory.Exists(temp));
                Assert.Equal(Path.Combine(Path.GetTempPath(), "UtilTestsApp", "sub"), temp);
            }
            finally
            {
                Alvetro.Utils.AboutBox.ProductVersionInfo.ApplicationNameOverwrite = null;
            }
        }

        [Fact]
        public void ParseConvertsUnitsIntoTheTargetUnit()
        {
            double d = 0;
            Assert.True(EUtil.Parse("3*4 m", ref d, unit: "cm"));
            Assert.Equal(1200, d, 9);
            Assert.True(EUtil.Parse("1,5", ref d));
            Assert.Equal(1.5, d, 9);
            Assert.True(EUtil.Parse(EUtil.Format(-2.25, "m"), ref d, unit: "m"));
            Assert.Equal(-2.25, d, 9);
        }

        [Fact]
        public void ParseRefusesUnknownUnitsAndEmptyText()
        {
            double d = 7;
            Assert.False(EUtil.Parse("12 parsec", ref d, unit: "m"));
            Assert.False(EUtil.Parse("  ", ref d));
            Assert.Equal(7, d);
        }

        [Fact]
        public void ForgivingTimeParsingAndSplittingFollowTheProjectQuickTests()
        {
            Assert.True(EUtilQuickTest.parseTimeForgiving(), "parseTimeForgiving");
            Assert.True(EUtilQuickTest.TestSplitString(), "TestSplitString");
            Assert.True(EUtilQuickTest.getUniqueFilename_check_rev_3(), "getUniqueFilename_check_rev_3");
        }
    }
}
