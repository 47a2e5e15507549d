using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PhotogrammetryUtils
{
    /// <summary>
    /// An AliceVision sfm file (JSON): the views with their image paths, the camera poses and the
    /// transform H_0_n0 the SLAM run wrote. Every other entry is kept as read, so a file loaded
    /// and saved again keeps all its content.
    /// </summary>
    public class AliceJson
    {
        public List<View> views;
        public List<ViewPose> poses;
        public List<Landmark> structure;
        public double[] H_0_n0;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;

        [JsonIgnore]
        string folder = "";

        public static AliceJson Load(string file)
        {
            var json = JsonConvert.DeserializeObject<AliceJson>(File.ReadAllText(file));
            json.folder = Path.GetDirectoryName(Path.GetFullPath(file));
            return json;
        }

        /// <summary>
        /// With careFile the images the views name are copied beside the saved file and the views
        /// point at them by relative path, so the file and its images can be moved (or sent) together.
        /// </summary>
        public void Save(string file, bool careFile = false)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            if (careFile && views != null)
            {
                var placed = new HashSet<string>();
                foreach (var view in views)
                {
                    string source = Path.GetFullPath(Path.Combine(folder, view.path));
                    string relative = Path.GetFileName(source);
                    if (source.StartsWith(dir + Path.DirectorySeparatorChar))
                        relative = source.Substring(dir.Length + 1);
                    else if (!placed.Add(relative))
                        relative = view.viewId + "_" + relative;
                    string target = Path.Combine(dir, relative);
                    if (source != target)
                        File.Copy(source, target, true);
                    view.path = relative;
                }
            }
            File.WriteAllText(file, JsonConvert.SerializeObject(this, Formatting.Indented));
            folder = dir;
        }

        /// <summary>
        /// The images of the views, each as (name, path relative to the sfm file after a careFile save).
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> getDependentFiles()
        {
            return (views ?? new List<View>()).Select(v => new KeyValuePair<string, string>(v.path, v.path));
        }

        /// <summary>
        /// H_0_n0 as a 4x4 matrix (row by row); identity when the file has none.
        /// </summary>
        public EMatrix getGlobalTransform()
        {
            EMatrix H = new SE3.TF();
            if (H_0_n0 != null)
                foreach (double v in H_0_n0)
                    H.Add(v);
            return H;
        }

        /// <summary>
        /// A pose's camera-to-world transform: the rotation is read row by row as the
        /// world-to-camera rotation R, so the result holds R transposed and the camera centre.
        /// </summary>
        public static EMatrix toSE3(Transform transform)
        {
            EMatrix H = new SE3.TF();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    H[i, j] = transform.rotation[j * 3 + i];
                H[i, 3] = transform.center[i];
            }
            return H;
        }
    }

    public class View
    {
        public string viewId;
        public int poseId;
        public string path;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;
    }

    public class ViewPose
    {
        public int poseId;
        public Pose pose;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;
    }

    public class Pose
    {
        public Transform transform;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;
    }

    /// <summary>A camera's rotation (nine values) and centre (three values).</summary>
    public class Transform
    {
        public double[] rotation;
        public double[] center;
    }

    /// <summary>A reconstructed point: its position X and colour (r, g, b).</summary>
    public class Landmark
    {
        public double[] X;
        public int[] color;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;
    }

    /// <summary>A camera model of an sfm file: image size, focal length in pixels and the distortion parameters.</summary>
    public class Intrinsics
    {
        public int width;
        public int height;
        public double pxFocalLength;
        public double[] distortionParams;

        [JsonExtensionData]
        IDictionary<string, JToken> otherEntries;
    }
}
