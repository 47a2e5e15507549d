using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Alvetro.Common.MGeometry;

namespace PhotogrammetryUtils
{
    public static class Utils
    {
        /// <summary>
        /// A TCP port of this machine that is free now (the system picks it); it may be taken
        /// again before it is used.
        /// </summary>
        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Progress text appended to a status message: " 42%", or nothing for a negative
        /// (unknown) fraction.
        /// </summary>
        public static string ToString(double fraction)
        {
            if (fraction < 0 || double.IsNaN(fraction))
                return "";
            return " " + (fraction * 100.0).ToString("0", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// Writes the 4x4 transform at the top of an OBJ file as four marker rows of four values,
        /// the transformation info the program's OBJ reader (CaltaTec EObjFile) applies to the
        /// vertices.
        /// </summary>
        public static void addPositionBumper(string objFile, EMatrix H)
        {
            var rows = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                rows.Append("#EIVAt");
                for (int j = 0; j < 4; j++)
                    rows.Append(' ').Append(H[i, j].ToString("R", CultureInfo.InvariantCulture));
                rows.Append('\n');
            }
            File.WriteAllText(objFile, rows + File.ReadAllText(objFile));
        }

        /// <summary>
        /// Number of camera poses in an sfm file.
        /// </summary>
        public static int GetPoseNumber(string data_json)
        {
            return AliceJson.Load(data_json).poses?.Count ?? 0;
        }
    }
}
