/*
 * Holds one mesh's geometry, index lists, material groups and info strings. All of them are
 * initialised empty, so constructors only set the name and id.
 */
using System.Collections.Generic;


namespace CaltaTec
{
    public class MeshDetails
    {
        public long meshID;
        public string meshName = "";
        public List<double[]> vertices = new List<double[]>();
        public List<uint[]> faces = new List<uint[]>();
        public List<float[]> uvs = new List<float[]>();
        public List<int[]> uvIndexes = new List<int[]>();
        public List<int[]> normalIndexes = new List<int[]>();
        public List<float[]> normals = new List<float[]>();
        public List<int> materialsIndexes = new List<int>();
        public List<MaterialGroup> materialGroups = new List<MaterialGroup>();

        public string UVmapInfo = "";
        public string UVrefInfo = "";
        public string normalsmapInfo = "";
        public string normalsrefInfo = "";
        public string materialMapInfo = "";
        public string materialRefInfo = "";

        public MeshDetails(string name)
        {
            this.meshName = name;
        }

        /// <summary>
        /// Names an unnamed mesh from its id: id 7 gives WithoutName7.
        /// </summary>
        public MeshDetails(long id)
        {
            this.meshName = "WithoutName" + id.ToString();
            this.meshID = id;
        }

        /// <summary>
        /// Uses the same fallback when name is null, empty or whitespace; otherwise the name is
        /// kept as given.
        /// </summary>
        public MeshDetails(long id, string name)
        {
            this.meshName = string.IsNullOrWhiteSpace(name) ? "WithoutName" + id.ToString() : name;
            this.meshID = id;
        }

        /// <summary>
        /// Leaves meshName empty and meshID 0.
        /// </summary>
        public MeshDetails()
        {
        }
    }
}
