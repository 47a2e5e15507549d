/*
 * Holds integer buffer IDs for vertices, normals, UVs and colours, plus a list of index buffer IDs
 * and texture IDs keyed by string.
 */
using System.Collections.Generic;

namespace NaviModel
{
    class VBOs
    {
        public int vertexBufferID;
        public int normalBufferID;
        public int uvBufferID;
        public int diffColorID;
        public int ambColorID;
        public int specColorID;
        public List<int> indicesBufferIDs = new List<int>();
        public Dictionary<string, int> texturesIDs = new Dictionary<string, int>();
    }
}
