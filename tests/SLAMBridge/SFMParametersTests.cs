/*
 * Round-trips SFMParameters through its YAML form. The test shows that fromFile restores the
 * concrete input_data class, the nested settings and the port, and ignores a key it doesn't know.
 * It also shows that GetName builds the configuration name from the video's base name.
 */
using System.IO;
using NaviModel.Photogrammetry;
using Xunit;

namespace Tests.SLAMBridgePart
{
    public class SFMParametersTests
    {
        [Fact]
        public void SerializedYml_LoadsBackWithItsInputDataClass()
        {
            var parameters = new SFMParameters
            {
                port = 50051,
                input_data = new SFMParameters.InputDataVideo { path = "run1.mp4", start_frame_ms = 500 },
                feature_extractor = new SFMParameters.FeatureExtractor { text_mask = "none", n_keypoints = 2000 },
                positioning = new[] { new SFMParameters.Track { type = "usbl", file_name = "track.csv" } }
            };
            string file = Path.GetTempFileName();
            try
            {
                // Appending an unknown key checks that loading tolerates extra entries.
                File.WriteAllText(file, parameters.serializeYML() + "unknown_key: 1\n");
                var loaded = SFMParameters.fromFile(file);

                // IsType fails unless the loaded input_data is exactly the video class, and it
                // returns the value cast to that class.
                var video = Assert.IsType<SFMParameters.InputDataVideo>(loaded.input_data);
                Assert.Equal("run1.mp4", video.path);
                Assert.Equal(500, video.start_frame_ms);
                Assert.Equal(50051, loaded.port);
                Assert.Equal(2000, loaded.feature_extractor.n_keypoints);
                // With the path run1.mp4, the expected name is "config" + "run1" + ".yml".
                Assert.Equal("configrun1.yml", loaded.GetName());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
