/*
 * Holds a material's name, texture file paths, color arrays, transparency, shininess and texture
 * maps. The constructor gives every field a defined value.
 */
namespace CaltaTec
{
    public class Material
    {
        public string name;
        public string texturePath;
        public string specularPath;
        public string opacityPath;
        public string reflectionPath;
        public string bumpPath;
        public string shinePath;

        public float[] m_aDiffuse;
        public float[] m_aAmbient;
        public float[] m_aSpecular;
        public float transparency;
        public float shininess;

        public MaterialMap textureMap;
        public MaterialMap specularMap;
        public MaterialMap opacityMap;
        public MaterialMap reflectionMap;
        public MaterialMap bumpMap;
        public MaterialMap shineMap;

        public long id;

        /// <summary>
        /// Defaults are white diffuse and ambient, black specular with 1 as the fourth element,
        /// zero transparency and shininess, id 0, new maps and empty path strings. No reference
        /// field is left null.
        /// </summary>
        public Material(string name)
        {
            this.name = name;
            this.m_aDiffuse = new float[] { 1, 1, 1, 1 };
            this.m_aAmbient = new float[] { 1, 1, 1, 1 };
            this.m_aSpecular = new float[] { 0, 0, 0, 1 };
            this.transparency = 0.0f;
            this.shininess = 0.0f;
            this.id = 0;
            textureMap = new MaterialMap();
            specularMap = new MaterialMap();
            opacityMap = new MaterialMap();
            reflectionMap = new MaterialMap();
            bumpMap = new MaterialMap();
            shineMap = new MaterialMap();

            texturePath = "";
            specularPath = "";
            opacityPath = "";
            reflectionPath = "";
            bumpPath = "";
            shinePath = "";
        }
    }

    /// <summary>
    /// Carries only a texture name, empty by default.
    /// </summary>
    public class MaterialMap
    {
        public string textureName = "";

        public MaterialMap()
        {
        }
    }
}
