/*
 * Tests sound velocity profiles. Sources and a stub supply profiles, and each profile keeps its
 * samples keyed by depth, with statistics recomputed as samples change. Selection filters trim
 * samples or whole profiles. GetModel turns the samples into constant-velocity layers that can be
 * queried by depth. Date parsing and data source argument checks are tested too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.SVProfiles;
using Alvetro.SVProfiles.DataSources;
using Xunit;

namespace Tests.SVProfiles
{
    public class SVProfileTests
    {
        [Fact]
        public void ProfileFromSourceGivesLayeredVelocityAtDepth()
        {
            // The test source is created with no server, database or table, but Connect must still
            // succeed before profiles are read.
            ISVPDataSource source = DataSourceFactory.CreateDataSource(
                DataSourceFactory.DataSourceTypes.TestSource3Profiles, null, null, null);
            Assert.True(source.Connect());
            ISVProfile profile = source.GetSvProfiles().Single(p => p.Id == 1);

            ISVModel model = profile.GetModel(SVModelType.SoundVelocityNaviEdit);

            // Samples every 2 m, 1500 + 0.1 per sample: the layer from 11 m to 13 m takes the 12 m value.
            Assert.Equal(1500.6, model.GetModelValueAtDepth(12.5), 6);
            // Depths above the first layer clamp to the top value 1500, and depths below the last
            // layer clamp to 1505.
            Assert.Equal(1500.0, model.GetModelValueAtDepth(-3), 6);
            Assert.Equal(1505.0, model.GetModelValueAtDepth(500), 6);
            Assert.Equal(1500.0, model.MinValue, 6);
            // 1505 is 50 steps of 0.1 above 1500, which is the 100 m sample under the stated 2 m
            // spacing.
            Assert.Equal(1505.0, model.MaxValue, 6);
        }

        [Fact]
        public void SamplesDuplicateOrNegativeAreDroppedAndFilterRebuildsStatistics()
        {
            var profile = new SVProfile("p", 7, new EVector3D(0, 0, 0), DateTime.UtcNow);
            profile.AddSVPSample(0, new SVPSamplesAtDepth(1490, double.NaN, double.NaN, double.NaN, double.NaN, 4.0));
            // A second sample at depth 0 is ignored, so 1490 stays; the negative velocity at 5 m
            // is dropped as well, leaving depths 0, 10 and 20.
            profile.AddSVPSample(0, new SVPSamplesAtDepth(1400));
            profile.AddSVPSample(5, new SVPSamplesAtDepth(-1));
            profile.AddSVPSample(10, new SVPSamplesAtDepth(1510));
            profile.AddSVPSample(20, new SVPSamplesAtDepth(1520, double.NaN, double.NaN, double.NaN, double.NaN, 8.0));

            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, profile.SVProfileSamples.Keys.ToArray());
            Assert.Equal(1490, profile.MinSoundVelocity_mps);
            // No sample has pressure, but those at 0 m and 20 m carry temperatures 4 and 8, so
            // only temperature data is reported.
            Assert.False(profile.HasPressureData);
            Assert.True(profile.HasTemperatureData);

            // Removing samples above 10 m drops depth 0 and recomputes statistics: minimum depth
            // 10, velocity 1510, and temperature 8 from the 20 m sample.
            profile.ApplySelectionFilter(new SVPSelectionFilterRemoveProfileSamplesAbove(10));
            Assert.Equal(10, profile.MinDepth_m);
            Assert.Equal(1510, profile.MinSoundVelocity_mps);
            Assert.Equal(8.0, profile.MinTemperature_celcius);

            // Removing samples below 15 m drops 20 m; the remaining 10 m sample has no
            // temperature, so HasTemperatureData turns false.
            profile.ApplySelectionFilter(new SVPSelectionFilterRemoveProfileSamplesBelow(15));
            Assert.Equal(new[] { 10.0 }, profile.SVProfileSamples.Keys.ToArray());
            Assert.False(profile.HasTemperatureData);
        }

        [Fact]
        public void EmptyProfileModelHasOneZeroLayer()
        {
            // A profile with no samples still yields one layer of value 0, so depth queries on it
            // return 0.
            ISVModel model = new SVProfile().GetModel(SVModelType.SoundVelocityNaviEdit);
            Assert.Single(model.GetConstantModelLayers());
            Assert.Equal(0.0, model.GetModelValueAtDepth(10));
        }

        [Fact]
        public void UnknownModelTypeIsRefused()
        {
            // SVModelType value 1 is not handled by the factory, so it throws
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() =>
                SVPCreateModelFactory.CreateModel(new SortedList<double, SVPSamplesAtDepth>(), (SVModelType)1));
        }

        [Fact]
        public void TimeRangeFilterExcludesBoundsAndNeedsUtc()
        {
            var source = new SVPDataSourceStub();
            DateTime start = source.GetSvProfiles(1).Single().TimeStamp_utc;
            DateTime end = source.GetSvProfiles(3).Single().TimeStamp_utc;
            // The bounds are the timestamps of profiles 1 and 3, and both bounds are excluded, so
            // only profile 2 passes.
            var filter = new SVPSelectFilterFactory().CreateTimeRangeFilter(start, end);

            Assert.Equal(new[] { 2 }, source.GetSvProfiles(new List<ISVPSelectionFilter> { filter }).Select(p => p.Id).ToArray());
            // A local-time start is refused, and so is a start later than the end.
            Assert.Throws<ArgumentException>(() => new SVPSelectionFilterTimeRange(DateTime.Now, DateTime.UtcNow));
            Assert.Throws<ArgumentException>(() => new SVPSelectionFilterTimeRange(end, start));
        }

        [Fact]
        public void DtmDateStringWithDottedTimeIsRead()
        {
            // The time part uses dots instead of colons, with milliseconds after the last dot.
            Assert.True(SVPHelper.TryParseDtmDateTimeString("2025-03-04 10.20.30.500", out DateTime t));
            Assert.Equal(new DateTime(2025, 3, 4, 10, 20, 30, 500), t);
            Assert.False(SVPHelper.TryParseDtmDateTimeString("not a date", out _));
        }

        [Fact]
        public void NaviEditSourceNeedsADatabaseLogin()
        {
            // A connection string with only a server and database is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new NaviEditDataSource("server;database", "SVP"));
            // SourceName joins the database and table with a backslash.
            Assert.Equal(@"Survey\SVP", DataSourceFactory.CreateDataSource(
                DataSourceFactory.DataSourceTypes.NaviEditSource, "127.0.0.1", "Survey", "SVP").SourceName);
        }
    }
}
