/*
 * Material description for a 3D model: name, texture paths, shininess and ambient, diffuse and
 * specular colors as four-component RGBA float arrays.
 */
namespace Alvetro.Common.BasicStructure.Models3D
{
    public class Model3DMaterial : IMaterial3D
    {
        #region Fields
        public int MaterialID { get; set; }
        public string Name { get; set; }
        public string TexPath { get; set; }
        public string TexBumpPath { get; set; }
        public float Shininess { get; set; }
        public float[] AmbientRGBA { get; set; }
        public float[] DiffuseRGBA { get; set; }
        public float[] SpecularRGBA { get; set; }
        #endregion
        #region Auxilliary
        public long Revision { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults every color to opaque white (1, 1, 1, 1) and both texture paths to empty
        /// strings rather than null.
        /// </summary>
        public Model3DMaterial()
        {
            AmbientRGBA = new float[4] { 1.0f, 1.0f, 1.0f, 1.0f };
            DiffuseRGBA = new float[4] { 1.0f, 1.0f, 1.0f, 1.0f };
            SpecularRGBA = new float[4] { 1.0f, 1.0f, 1.0f, 1.0f };
            TexPath = "";
            TexBumpPath = "";
        }
        #endregion
    }
}
