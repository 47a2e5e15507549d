using System;
using System.IO;
using System.Linq;
using Alvetro.GeodeticNetworks.Readers;
using Xunit;

namespace Tests.JobsK
{
    // L 64: a Sonardyne Fusion 2 network export read by 015's reader factory, which NmMove3Project.ImportGeodeticNetwork
    // takes the stations, sound velocity and observations from. The import itself fills a MOVE3 project, whose engine
    // (the MOVE3 COM server) is not here: a project can't be made ("Error initializing MOVE3.", JobsI), so the job
    // runs to the reader that the import is handed.
    public class FusionTests
    {
        [Fact]
        public void AFusion2ExportIsRecognisedAndReadIntoStationsObservationsAndSoundVelocity()
        {
            var file = Path.Combine(Tests.NaviModelProgram.MainWindow.Dir(), "network.xml");
            File.WriteAllText(file,
@"<BaselineCalibrationExport Version=""2.1"">
  <Geodesy GeodeticCRS=""4326"" ProjectedCRS=""32631"" />
  <Stations>
    <Station Name=""B1"" Easting=""501000.5"" Northing=""6200000.25"" Depth=""-120.5"" State=""UncalibratedFixedPosition"" />
    <Station Name=""B2"" Easting=""501200"" Northing=""6200100"" Depth=""-118"" State=""Calibrated"" />
    <Station Name=""B3"" Easting=""501100"" Northing=""6199900"" Depth=""-121.25"" />
  </Stations>
  <Observations>
    <Observation Name=""B1-B2"" Source=""B1"" Destination=""B2"" Time=""2021-03-04T05:06:07.089Z"" RawTwt_s=""0.3"" TatCorrectedTwt_s=""0.29"" Range_m=""223.6"" TurnaroundTime_ms=""10"" SoundVelocity_mps=""1500"" Estimate_m=""0.05"" />
    <Observation Name=""B1-B2"" Source=""B1"" Destination=""B2"" Time=""2021-03-04T05:07:07Z"" RawTwt_s=""0.31"" TatCorrectedTwt_s=""0.3"" Range_m=""223.7"" TurnaroundTime_ms=""10"" SoundVelocity_mps=""1510"" Estimate_m=""0.06"" />
    <Observation Name=""B2-B3"" Source=""B2"" Destination=""B3"" Time=""2021-03-04T05:08:07Z"" RawTwt_s=""0.2"" TatCorrectedTwt_s=""0.19"" Range_m=""223.6"" TurnaroundTime_ms=""10"" SoundVelocity_mps=""1520"" Estimate_m=""0.04"" />
  </Observations>
</BaselineCalibrationExport>");
            var factory = new GeodeticNetworkReaderFactory();
            Assert.Equal(ReaderTypes.Fusion2Xml, factory.GetReaderTypeFromSource(file, out string error));
            var reader = factory.CreateGeodeticNetworkReader(ReaderTypes.Fusion2Xml, file, out error);
            Assert.Equal("", error);
            Assert.Equal(file, reader.GetAutoHostUISettings().ReaderSource);

            var stations = reader.GetNetworkStationList("Network");
            Assert.Equal(new[] { "B1", "B2", "B3" }, stations.Select(s => s.StationName));
            Assert.Equal(501000.5, stations[0].StationPositionEast);
            Assert.Equal(6200000.25, stations[0].StationPositionNorth);
            Assert.Equal(-121.25, stations[2].StationPositionVertical);
            Assert.True(stations[0].StationPositionFixed);
            Assert.False(stations[2].StationPositionFixed);

            // One entry per observation name; the measurements of a pair in the order of the file.
            Assert.Equal(new[] { ("B1", "B2", "B1-B2"), ("B2", "B3", "B2-B3") }, reader.GetDistinctObservationsFrom("Network").Select(o => (o.ObservationFrom, o.ObservationTo, o.ObservationType)));
            var b1b2 = reader.GetNetworkObservations("B1", "B2");
            Assert.Equal(new[] { 223.6, 223.7 }, b1b2.ObservationList.Select(m => m.ObservationRange_m));
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc), b1b2.ObservationList[0].TimeStampUtc);
            Assert.Equal(0.145, b1b2.ObservationList[0].GetObservationTATCorrectedOwt_s(), 9);
            Assert.Empty(reader.GetNetworkObservations("B2", "B1").ObservationList);
            Assert.Equal(1510, reader.GetSoundVelocityModel("Network", new Alvetro.Common.MGeometry.EVector3D()).SoundVelocity_mps, 9);

            // A file that is no Fusion export is not taken: the factory says why and hands the null reader.
            var other = Path.ChangeExtension(file, ".txt");
            File.WriteAllText(other, "B1,501000,6200000");
            Assert.Equal(ReaderTypes.NotSupported, factory.GetReaderTypeFromSource(other, out error));
            Assert.Equal("No supported readers found for source file " + other, error);
            Assert.IsType<GeodeticNetworkNullReader>(factory.CreateGeodeticNetworkReader(ReaderTypes.Fusion2Xml, other + ".missing", out error));
            Assert.Contains("does not exists", error);
        }

        // The imported measurements of an observation are saved with the project; loaded again, their filtered
        // measurement (here the average range) is taken from the first of them, as before saving.
        [Fact]
        public void SavedObservationMeasurementsGiveTheirFilteredMeasurementAfterLoading()
        {
            var measurements = new System.Collections.Generic.List<IGeodeticNetworkObservationMeasurement>
            {
                new GeodeticNetworkFusion2ReaderObservationMeasurement(new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc), 0.3, 0.29, 223.6, 10, 1500, 0.05),
                new GeodeticNetworkFusion2ReaderObservationMeasurement(new DateTime(2021, 3, 4, 5, 7, 7, DateTimeKind.Utc), 0.31, 0.3, 223.7, 10, 1510, 0.06),
            };
            var file = Path.Combine(Tests.NaviModelProgram.MainWindow.Dir(), "measurements.xml");
            Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(file, new NaviModel.MOVE3.GeodeticNetworkObservationContainer(measurements, new System.Collections.Generic.List<int> { 0, 1 })));
            var loaded = new NaviModel.MOVE3.GeodeticNetworkObservationContainer();
            Assert.True(Alvetro.Common.ESerializer.ESerializer.Load(file, loaded, null));
            var average = loaded.GetFilteredMeasurement(NaviModel.MOVE3.NmSurveyObservation.MeasurementsFilterTypes.Average);
            Assert.Equal(223.65, average.ObservationRange_m, 9);
            Assert.Equal(1500, average.SoundVelocity_mps);
        }

        // The measurement selection dialog shows the statistics of an LBL distance as ranges in metres and those of a
        // travel time as one-way times in seconds, to four decimals.
        [Fact]
        public void MeasurementStatisticsShowRangesInMetresAndTravelTimesInSeconds()
        {
            var measurements = new System.Collections.Generic.List<IGeodeticNetworkObservationMeasurement>
            {
                new GeodeticNetworkFusion2ReaderObservationMeasurement(new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc), 0.3, 0.29, 223.6, 10, 1500, 0.05),
                new GeodeticNetworkFusion2ReaderObservationMeasurement(new DateTime(2021, 3, 4, 5, 7, 7, DateTimeKind.Utc), 0.31, 0.3, 223.7, 10, 1510, 0.06),
            };
            string MinRow(bool useRange) => Tests.NaviModelProgram.MainWindow.W.Do(() =>
            {
                var dlg = new NaviModel.MOVE3.NmSurveyObservationMeasurementDlg(measurements, new System.Collections.Generic.List<int> { 0, 1 }) { UseRange = useRange };
                using (var f = new SelroNor.AutoForm(dlg, "Measurements", 400, false, null, null, 600))
                {
                    f.Show();
                    // The user opens the folded "Statistics Selected" section.
                    var section = Tests.NaviModelProgram.MainWindow.All(f).OfType<System.Windows.Forms.Label>().First(l => l.Text == "Statistics Selected");
                    typeof(System.Windows.Forms.Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(section, new object[] { EventArgs.Empty });
                    var table = Tests.NaviModelProgram.MainWindow.All(f).OfType<System.Windows.Forms.TableLayoutPanel>().First();
                    int row = Enumerable.Range(0, table.RowCount).First(r => table.GetControlFromPosition(0, r)?.Text.StartsWith("Min") == true);
                    return table.GetControlFromPosition(0, row).Text + " " + table.GetControlFromPosition(1, row).Text;
                }
            });
            Assert.Equal("Min [m] 223.6", MinRow(true));
            Assert.Equal("Min [s] 0.1450", MinRow(false));
        }
    }
}
