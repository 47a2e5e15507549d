/*
 * Checks EUtil's helpers and related classes. It covers the application name and the temp folder
 * built from it, number parsing with unit conversion, the tokenizer, column lookup in import
 * templates, the parallel command manager and an empty detection run. Some tests defer to the
 * project's self-check methods, which return true on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
                // The override is static, so it is reset in finally to keep later tests from
                // seeing this name.
                Alvetro.Utils.AboutBox.ProductVersionInfo.ApplicationNameOverwrite = null;
            }
        }

        [Fact]
        public void ParseConvertsUnitsIntoTheTargetUnit()
        {
            double d = 0;
            // The expression is evaluated, then converted: 3*4 m is 12 m, which is 1200 in the
            // target unit cm.
            Assert.True(EUtil.Parse("3*4 m", ref d, unit: "cm"));
            Assert.Equal(1200, d, 9);
            // A comma is accepted as the decimal separator.
            Assert.True(EUtil.Parse("1,5", ref d));
            Assert.Equal(1.5, d, 9);
            // Text from Format with a unit must parse back to the same value.
            Assert.True(EUtil.Parse(EUtil.Format(-2.25, "m"), ref d, unit: "m"));
            Assert.Equal(-2.25, d, 9);
        }

        [Fact]
        public void ParseRefusesUnknownUnitsAndEmptyText()
        {
            double d = 7;
            Assert.False(EUtil.Parse("12 parsec", ref d, unit: "m"));
            Assert.False(EUtil.Parse("  ", ref d));
            // Failed parses leave the ref value at its old 7.
            Assert.Equal(7, d);
        }

        [Fact]
        public void ForgivingTimeParsingAndSplittingFollowTheProjectQuickTests()
        {
            Assert.True(EUtilQuickTest.parseTimeForgiving(), "parseTimeForgiving");
            Assert.True(EUtilQuickTest.TestSplitString(), "TestSplitString");
            Assert.True(EUtilQuickTest.getUniqueFilename_check_rev_3(), "getUniqueFilename_check_rev_3");
        }

        [Fact]
        public void TokenizerIgnoresATrailingSeparator()
        {
            // Spaces, commas, semicolons and tabs all separate tokens. The trailing comma and tab
            // add no empty last token.
            Assert.Equal(new[] { "1.5", "2", "3" }, new Tokenizer().TokenizeLine(" 1.5, 2;3,\t"));
        }

        [Fact]
        public void ColumnSearchAfterAnOffsetPrefixGivesTheColumn()
        {
            var cols = new[] { "", "a", "b", "1.5", "x", "2.5" };
            // The first number at or after column 3 is column 3; the prefix 1 moves it to 4.
            Assert.Equal(4, EImportTemplate.CommandToIndex(cols, "1{first number after column 3}"));
        }

        [Fact]
        public void RunParallelReturnsOnlyWhenEveryIndexHasRun()
        {
            var m = new ECmdManager(2);
            try
            {
                int done = 0;
                // Four 300 ms jobs run on two workers, with Interlocked because they run at once.
                // done reads 4 only if runParallel waits for all of them.
                m.runParallel(4, k => { Thread.Sleep(300); Interlocked.Increment(ref done); });
                Assert.Equal(4, done);
            }
            finally
            {
                m.Dispose();
            }
        }

        [Fact]
        public void DetectingAnEmptyFileListEnds()
        {
            // Runs on a task with a 5 s limit, so a hang fails the test instead of blocking the
            // run.
            var run = Task.Run(() => new DetectManager(false).wRun(null, new List<string>()));
            Assert.True(run.Wait(5000));
        }
    }
}
