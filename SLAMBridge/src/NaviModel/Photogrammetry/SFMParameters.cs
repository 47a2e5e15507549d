/*
 * Holds a structure-from-motion run configuration that is read from and written to YAML with
 * YamlDotNet, where a tag picks whether input_data is a video or an image list. Each part that
 * names files offers getDependedFiles, makePathsRelative and makePathsAbsolute. The top-level
 * versions forward to input_data, then feature_extractor, then every positioning track. Relative
 * mode keeps only bare file names, so absolute mode can rebuild a path only for files lying
 * directly in the given folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YamlDotNet.Serialization;

namespace NaviModel.Photogrammetry
{
    public class SFMParameters
    {
        /// <summary>
        /// Lets input_data hold either input kind; the YAML tag decides which concrete class is
        /// built when loading.
        /// </summary>
        public interface InputData
        {
            double start_frame_ms { get; }
            double end_frame_ms { get; }

            string GetName();

            List<string> getDependedFiles();

            void makePathsRelative();

            void makePathsAbsolute(string savePath);
        }

        public class InputDataVideo : InputData
        {
            public string path;
            public bool async;
            public string video_start_date;
            public double start_frame_ms { get; set; }
            /// <summary>
            /// The deserializer only sets keys present in the YAML, so an omitted end_frame_ms
            /// keeps this int.MaxValue initializer.
            /// </summary>
            public double end_frame_ms { get; set; } = int.MaxValue;

            public string GetName()
            {
                return Path.GetFileNameWithoutExtension(path);
            }

            public List<string> getDependedFiles()
            {
                return new List<string> { path };
            }

            public void makePathsRelative()
            {
                // Only the name survives, so "/data/run/cam.mp4" becomes "cam.mp4"; the directory
                // is dropped, not made relative to anything.
                path = Path.GetFileName(path);
            }

            public void makePathsAbsolute(string savePath)
            {
                // With savePath "/data/run", "cam.mp4" becomes "/data/run/cam.mp4"; Path.Combine
                // returns an already rooted path unchanged, so a second call leaves it as is.
                path = Path.GetFullPath(Path.Combine(savePath,path));
            }
        }

        public class InputDataImages  : InputData
        {
            public string[] path;
            public string video_start_date;
            public double start_frame_ms { get; set; }
            public double end_frame_ms { get; set; } = int.MaxValue;

            public string GetName()
            {
                // The name comes from the first image only, so an empty array throws here.
                return Path.GetFileNameWithoutExtension(path[0]);
            }
            public List<string> getDependedFiles()
            {
                // ToList builds a new list, so changes to the result do not touch the path array.
                return path.ToList();
            }

            public void makePathsRelative()
            {
                for (int x = 0; x < path.Count(); x++)
                    path[x] = Path.GetFileName(path[x]);
            }

            public void makePathsAbsolute(string savePath)
            {
                for (int x = 0; x < path.Count(); x++)
                    path[x] = Path.GetFullPath(Path.Combine(savePath,path[x]));
            }
        }

        public class FeatureExtractor
        {
            public string interest_point_detector;
            public int n_keypoints;
            public double min_response = 0.3;
            public int max_dimension;
            public string text_mask;

            public List<string> getDependedFiles()
            {
                // "none" marks that there is no mask file; text_mask must be set, because a null
                // value throws on Equals.
                if (!text_mask.Equals("none"))
                    return new List<string> { text_mask };
                return new List<string>();
            }

            internal void makePathsRelative()
            {
                if (!text_mask.Equals("none"))
                    text_mask = Path.GetFileName(text_mask);
            }

            internal void makePathsAbsolute(string savePath)
            {
                if (!text_mask.Equals("none"))
                    text_mask = Path.GetFullPath(Path.Combine(savePath,text_mask));
            }
        }

        public class CameraParams
        {
            public int[] optimize;
            public double focal_length_x;
            public double focal_length_y;
            public double dist_k1;
            public double dist_k2;
            public double dist_k3;
            public double dist_p1;
            public double dist_p2;
            public int camera_noise;
        }

        public class Track
        {
            public string type;
            public StdDev std_dev;
            public Offset offset;
            public string file_name;

            public List<string> getDependedFiles()
            {
                return new List<string> { file_name };
            }

            internal void makePathsRelative()
            {
                file_name = Path.GetFileName(file_name);
            }

            internal void makePathsAbsolute(string savePath)
            {
                file_name = Path.GetFullPath(Path.Combine(savePath,file_name));
            }

            public class StdDev
            {
                public double rotation_rad;
                public double translation_m;
            }

            public class Offset
            {
                public string type;
                public double x, y, z;
                public double rx, ry, rz;
            }
        }

        public bool show_image;
        public string show_3d = "None";
        public int port;
        /// <summary>
        /// Serialized with a tag so that loading can choose the concrete InputData class.
        /// </summary>
        public InputData input_data;
        public string feature_matcher = "lowe";
        public FeatureExtractor feature_extractor;
        public CameraParams camera_params;
        /// <summary>
        /// A null array makes the three forwarding methods throw; an empty array simply adds no
        /// tracks.
        /// </summary>
        public Track[] positioning;

        public string GetName()
        {
            // For input named "cam" this gives "configcam.yml", with no separator between the
            // parts.
            return "config" + input_data.GetName() + ".yml";
        }

        public void SetPort(int port)
        {
            this.port = port;
        }

        public List<string> getDependedFiles()
        {
            // Files are collected in order: input, then mask, then each track; duplicates are
            // kept.
            List<string> ret = new List<string>();
            ret.AddRange(input_data.getDependedFiles());
            ret.AddRange(feature_extractor.getDependedFiles());
            foreach (Track t in positioning)
                ret.AddRange(t.getDependedFiles());
            return ret;
        }

        //this way it is possible to use relative paths in yml, for easier reproduction
        public void makePathsRelative()
        {
            input_data.makePathsRelative();
            feature_extractor.makePathsRelative();
            foreach (Track t in positioning)
                t.makePathsRelative();
        }

        /// <summary>
        /// This restores full paths only for files stored directly in savePath, since
        /// makePathsRelative kept bare names.
        /// </summary>
        public void makePathsAbsolute(string savePath)
        {
            input_data.makePathsAbsolute(savePath);
            feature_extractor.makePathsAbsolute(savePath);
            foreach (Track t in positioning)
                t.makePathsAbsolute(savePath);
        }

        public string serializeYML()
        {
            // The tag mappings let the interface-typed input_data round-trip; they must match
            // those in fromFile, or saved files cannot be read back.
            ISerializer serializer = new SerializerBuilder()
                            .WithTagMapping("!InputDataVideo", typeof(InputDataVideo))
                            .WithTagMapping("!InputDataImages", typeof(InputDataImages))
                            .Build();

            return serializer.Serialize(this);
        }

        public static SFMParameters fromFile(string testFile)
        {
            // Unknown keys are skipped instead of raising an error, so extra entries in the YAML
            // do not stop loading.
            IDeserializer deserializer = new DeserializerBuilder()
                .WithTagMapping("!InputDataVideo", typeof(InputDataVideo))
                .WithTagMapping("!InputDataImages", typeof(InputDataImages))
                .IgnoreUnmatchedProperties()
                .Build();

            // The reader is closed once deserializing ends; the paths keep whatever form the file
            // had until makePathsAbsolute runs.
            using (var input = File.OpenText(testFile))
                return deserializer.Deserialize<SFMParameters>(input);
        }
    }
}
