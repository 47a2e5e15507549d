using System;
using System.Collections.Generic;
using System.IO;

namespace Models3D
{
    /// <summary>
    /// Column names and plain data structures shared between the pipeline and its database
    /// implementations.
    /// </summary>
    public static class DatabaseModel3DUtilities
    {
        #region Statics Attributes Name
        //Attribute Name when inserting into vertices table of a database a reference to node used
        public static readonly string nodeIDAtt = "nodeID";
        //Attribute Name when inserting into vertices table of a database a reference to the point position used to form this point
        public static readonly string pointIdxAtt = "pointIdx";
        #endregion
        #region Structs and Interfaces for Database:Model3D operations

        #region Public Interfaces

        /// <summary>
        /// Checks if the given model3DName directory exists and contains the SQLite and PointCloud extension files.
        /// If it has these two files it is considered that the Models3D DB is complete.
        /// </summary>
        /// <param name="databaseDir">directory to check</param>
        public static bool SqlStructureExists(string databaseDir)
        {
            //Make sure directory exists
            if (!Directory.Exists(databaseDir))
                return false;

            // The folder name is the expected base name, so a folder "house" needs files such as
            // "house" plus each database extension.
            string directoryName = Path.GetFileName(databaseDir);
            var files = Directory.GetFiles(databaseDir);
            bool hasModels3D = false;
            bool hasPointCloud = false;
            foreach (var file in files)
            {
                var filename = Path.GetFileNameWithoutExtension(file);
                var extension = Path.GetExtension(file);
                // Only files named exactly like the folder count; the comparison is
                // case-sensitive, so a different case in the file name is not matched.
                if (directoryName == filename)
                {
                    //File names are the same, so check if we have what we need
                    if (DatabaseModel3D_SQL.databaseExt == extension)
                    {
                        hasModels3D = true;
                    }
                    if (Alvetro.Common.PointCloud.DatabaseSQL.databaseExt == extension)
                    {
                        hasPointCloud = true;
                    }
                }
            }

            // Both files must be present; either one alone reports the structure as missing.
            if (hasModels3D && hasPointCloud)
                return true;

            return false;
        }

        /// <summary>
        /// Model3D node information like:
        /// - Faces, Vertices, Normals, UV
        /// </summary>
        public struct Node3DInfo
        {
            public float[] Normals { get; set; }
            public float[] UVs { get; set; }
            public uint[] Faces { get; set; }
            public double[] Vertices { get; set; }

            /// <summary>
            /// Checks if faces, normals, vertices and uv are all set.
            /// </summary>
            public bool IsValid()
            {
                // Non-short-circuit & is used, so all four arrays are always checked; any null one
                // makes the node invalid, but empty arrays still count as set.
                return
                (
                    (Vertices != null) &
                    (Faces != null) &
                    (Normals != null) &
                    (UVs != null)
                );
            }
        }

        /// <summary>
        /// Node3D attributes container.
        /// </summary>
        public struct Node3DAttributes
        {
            /// <summary>
            /// The Dictionary is (FieldName, [values])
            /// </summary>
            public Dictionary<string, double[]> AttributeValues { get; set; }

            public Node3DAttributes(Dictionary<string, double[]> attributesValues)
            {
                // The dictionary is stored as given, so later changes through that reference show
                // up in the attributes.
                AttributeValues = attributesValues;
            }
            public Node3DAttributes(Dictionary<string, List<double>> attributesValues)
            {
                // Each list is copied into a fresh array, so later changes to the lists do not
                // affect these attributes.
                AttributeValues = new Dictionary<string, double[]>(attributesValues.Count);
                foreach (var item in attributesValues)
                {
                    AttributeValues[item.Key] = item.Value.ToArray();
                }
            }
        }

        /// <summary>
        /// Material Structure containing all material properties and its bitmap paths
        /// </summary>
        public struct Material3D
        {
            #region Material Properties
            public int MaterialID { get; set; }
            public string Name { get; set; }
            public string TexPath { get; set; }
            public string TexBumpPath { get; set; }

            public float Shininess { get; set; }
            public float[] AmbientRGBA { get; set; }
            public float[] DiffuseRGBA { get; set; }
            public float[] SpecularRGBA { get; set; }

            /// <summary>
            /// Revision of the current material
            /// </summary>
            public long Revision { get; set; }
            #endregion
        }

        #endregion

        #endregion
    }
}
