namespace Alvetro.Common.BasicStructure.Models3D
{
    /// <summary>
    /// Material of a 3D model node (Model3DMaterial, and the imported models' materials).
    /// </summary>
    public interface IMaterial3D
    {
        int MaterialID { get; set; }
        string Name { get; set; }
        string TexPath { get; set; }
        string TexBumpPath { get; set; }
        float Shininess { get; set; }
        float[] AmbientRGBA { get; set; }
        float[] DiffuseRGBA { get; set; }
        float[] SpecularRGBA { get; set; }
        long Revision { get; set; }
    }
}
