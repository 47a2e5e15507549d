/*
 * Checks the ReferenceSystemChoices helpers behind the geodesy picker. Each choice is a line of
 * the form "code - name". Systems filters the lines by typed text, FromLine parses a line into a
 * geodesy, and LineOf finds the line for a geodesy. A datum shift listed for a system can be
 * applied, which gives a new geodesy.
 */
using System;
using System.Linq;
using SelroNor.WPF.GeodesyGUI;
using Xunit;

namespace Tests.SelroNorUi
{
    public class GeodesyGuiTests
    {
        [Fact]
        public void ATypedFilterNarrowsTheSystemsAndAChoiceGivesItsGeodesy()
        {
            // The test expects every line matched by this filter to contain "32N".
            var lines = ReferenceSystemChoices.Systems(true, false, "wgs 84 utm 32N");
            Assert.Contains("32632 - WGS 84 / UTM zone 32N", lines);
            Assert.All(lines, l => Assert.Contains("32N", l));
            // With an empty filter and these flags, the test expects no line starting with the
            // code "4326 - ".
            Assert.DoesNotContain(ReferenceSystemChoices.Systems(true, false, ""), l => l.StartsWith("4326 - "));

            var geo = ReferenceSystemChoices.FromLine("32632 - WGS 84 / UTM zone 32N");
            Assert.Equal(32632, geo.EPSGCode);
            Assert.Equal("32632 - WGS 84 / UTM zone 32N", ReferenceSystemChoices.LineOf(geo, lines));
            // A line without the leading "code - " part can't be parsed and throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ReferenceSystemChoices.FromLine("UTM zone 32N"));
        }

        [Fact]
        public void TheDatumShiftsOfASystemAreThoseOfItsBaseDatum()
        {
            var ed50 = ReferenceSystemChoices.FromLine("23032 - ED50 / UTM zone 32N");
            var shifts = ReferenceSystemChoices.DatumShifts(ed50);
            var toWgs84 = shifts.Single(s => s.ID == 1133);
            // WithDatumShift returns a geodesy with the shift defined and leaves the one passed in
            // unchanged, as the next two asserts show.
            var shifted = ReferenceSystemChoices.WithDatumShift(ed50, toWgs84);
            Assert.True(shifted.DatumShiftDefined);
            Assert.False(ed50.DatumShiftDefined);
        }
    }
}
