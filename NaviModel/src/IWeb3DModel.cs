using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// A 3D model handed to a web viewer as buffers: vertices, normals and texture coordinates (float triples or
    /// pairs per vertex), the triangle index lists per material and the materials themselves.
    /// </summary>
    public interface IWeb3DModel
    {
        List<float> GetVBO();
        List<float> GetNBO();
        List<float> GetUVBO();
        List<uint[]> GetEBOs();
        void GetMaterialsInfo(List<string> names, List<float[]> ambients, List<float[]> diffuses, List<float[]> speculars, List<float> shininesses, List<byte[]> texturesInBytes);
    }
}
