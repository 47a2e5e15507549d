/*
 * Describes a surface material with ambient, diffuse and specular RGBA colours, shininess and an
 * optional texture map, and caches GL textures loaded from image files. GMaterial serializes its
 * colours and texture name and exposes the colours to a dynamic property grid. Its Init calls
 * GMaterialMap.Init, which asks the static TextureBuffer for a texture. TextureBuffer keeps one
 * weakly referenced entry per file name, compared case-insensitively, and drops entries whose
 * texture is no longer valid before each lookup. On a miss it reads the pixels and uploads them as
 * a repeating, linearly filtered 2D texture.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using OpenTK;
using System.Collections.Generic;
using System.Drawing;

namespace CaltaTec.Model3DStructure.OldDeprecated3DStructure
{
    public class GMaterial : ESerializable, SelroNor.dynamicGridContent.IPropertyHost
    {
        #region FIELDS

        /// <summary>
        /// Each colour is four floats in RGBA order, and index 3 is alpha.
        /// </summary>
        public float[] m_Ambient = new float[4];
        public float[] m_Diffuse = new float[4];
        public float[] m_Specular = new float[4];

        public string m_sName;
        public float m_fShininess;
        public string m_sTextureName;
        public GMaterialMap m_TextureMap;

        #endregion


        /// <summary>
        /// Only the alpha slots are set, so a fresh material is opaque black until its colours are
        /// loaded.
        /// </summary>
        public GMaterial()
        {
            m_Ambient[3] = 1.0f;
            m_Diffuse[3] = 1.0f;
            m_Specular[3] = 1.0f;
        }


        /// <summary>
        /// Does nothing without a texture map; otherwise it loads or reuses the GL texture, so call
        /// it after m_TextureMap is assigned.
        /// </summary>
        public void Init()
        {
            if (m_TextureMap != null)
                m_TextureMap.Init();
        }

        #region "Serialize"

        /// <summary>
        /// The fields are passed by ref, so the same key sequence serves both reading and writing;
        /// m_TextureMap is not part of it.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref m_sName, "NAME");
            ser.SerializeArray(ref m_Ambient, 4, "AMBIENT");
            ser.SerializeArray(ref m_Diffuse, 4, "DIFFUSE");
            ser.SerializeArray(ref m_Specular, 4, "SPECULAR");
            ser.SerializeFloat(ref m_fShininess, "SHININESS", 1);
            ser.SerializeString(ref m_sTextureName, "TEXTURE");

            // A loaded empty array is replaced by four zeros so code indexing 0..3 stays in range;
            // unlike the constructor, alpha is then 0.
            if (m_Ambient.Length == 0)
                m_Ambient = new float[4];
            if (m_Diffuse.Length == 0)
                m_Diffuse = new float[4];
            if (m_Specular.Length == 0)
                m_Specular = new float[4];
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Static so the type tag "MATERIAL" can be read without an instance; GetTypeName returns
        /// the same value.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "MATERIAL";
        }

        #endregion

        #region PROPERTIES

        public string Name
        {
            get { return m_sName; }
        }

        /// <summary>
        /// Private colour views converted from the float arrays; the property grid reaches them
        /// only through the name strings in GetDynamicGrid.
        /// </summary>
        Color amb
        {
            get { return Alvetro.Utils.EUtil.colorFromFloats(m_Ambient); }
        }

        Color dif
        {
            get { return Alvetro.Utils.EUtil.colorFromFloats(m_Diffuse); }
        }

        Color spe
        {
            get { return Alvetro.Utils.EUtil.colorFromFloats(m_Specular); }
        }

        #endregion

        #region "IPropertyHost"

        /// <summary>
        /// The second argument of each call matches a member name of this class ("amb", "dif",
        /// "spe", "m_fShininess"), so renaming a member means updating its string here.
        /// </summary>
        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            dgc.addColor("Ambient", "amb", "Ambient color");
            dgc.addColor("Diffuse", "dif", "Diffuse color");
            dgc.addColor("Specular", "spe", "Specular color");
            dgc.addFloat("Shininess", "m_fShininess", "", 1, "Shininess of this material");
        }

        #endregion

        /// <summary>
        /// Adds nothing when there is no texture map; otherwise the map adds its file name.
        /// </summary>
        public void getTextures(List<string> v)
        {
            if (m_TextureMap == null)
                return;
            m_TextureMap.getTextures(v);
        }
    }


    public class GMaterialMap
    {
        public string m_sTextureFile;
        /// <summary>
        /// Both scales start at 1, and Init overwrites them with the values returned by the buffer.
        /// </summary>
        public float m_fScaleu = 1;
        public float m_fScalev = 1;
        /// <summary>
        /// Null when the load failed or the cached texture was already collected.
        /// </summary>
        public eGl.GlTextureMap m_nTextureID;

        public void Init()
        {
            m_nTextureID = TextureBuffer.getTexture(m_sTextureFile, out m_fScaleu, out m_fScalev);
        }

        /// <summary>
        /// A null file name adds nothing, so the list holds only names that were set.
        /// </summary>
        public void getTextures(List<string> v)
        {
            if (m_sTextureFile == null)
                return;
            v.Add(m_sTextureFile);
        }

        #region TEXTURE BUFFER

        /// <summary>
        /// A cache entry; the WeakReference lets the GL texture map be collected while the entry
        /// still exists.
        /// </summary>
        private class Texture
        {
            public string fn;
            public System.WeakReference gltm;
            public float scaleu;
            public float scalev;
        }


        public class TextureBuffer
        {
            /// <summary>
            /// One static list shared by every material and map in the process.
            /// </summary>
            private static List<Texture> m_vTextures = new List<Texture>();

            /// <summary>
            /// Prunes dead entries, looks the name up, loads and caches it on a miss, then returns
            /// the weak target. The scales start at 1 and are replaced by the entry's values.
            /// </summary>
            public static eGl.GlTextureMap getTexture(string fn, out float scaleu, out float scalev)
            {
                clearEmpty();
                scaleu = 1;
                scalev = 1;

                try
                {
                    Texture tex = null;
                    for (int ii = 0; ii < m_vTextures.Count; ++ii)
                    {
                        // The comparison ignores case, so "Tex.PNG" and "tex.png" share one entry.
                        if (m_vTextures[ii].fn.ToLower() == fn.ToLower())
                        {
                            tex = m_vTextures[ii];
                            break;
                        }
                    }

                    if (tex == null)
                    {
                        Alvetro.Utils.ECrashLog.sLogMessage("Loading texture " + fn);
                        float su, sv;
                        eGl.GlTextureMap gltm = loadTexture(fn, out su, out sv);

                        tex = new Texture();
                        tex.fn = fn;
                        tex.scaleu = su;
                        tex.scalev = sv;
                        tex.gltm = new System.WeakReference(gltm);
                        m_vTextures.Add(tex);
                    }
                    else
                        Alvetro.Utils.ECrashLog.sLogMessage("REUSING Texture " + fn);

                    scaleu = tex.scaleu;
                    scalev = tex.scalev;
                    // The weak target can be null if the texture map has been collected since
                    // caching.
                    return tex.gltm.Target as eGl.GlTextureMap;
                }
                catch (System.Exception E)
                {
                    // Any exception, including a missing file, is logged here, and the caller gets
                    // null with both scales left at 1.
                    Alvetro.Utils.ECrashLog.sLogMessage("ERROR READING TEXTURE {" + fn + "}. " + E.Message);
                }
                return null;
            }

            /// <summary>
            /// Reads the pixels without a GL upload and without touching the cache; file read
            /// exceptions are not caught here.
            /// </summary>
            public static TextureInfo GetTextureInfo(string fn)
            {
                TextureInfo texInfo = ReadTexture(fn);
                if (texInfo == null)
                    return null;

                return texInfo;
            }

            private static eGl.GlTextureMap loadTexture(string fn, out float scaleu, out float scalev)
            {
                // Neither scale is changed later in this method, so every cached entry records
                // scales of 1.
                scaleu = 1;
                scalev = 1;

                TextureInfo tInfo = ReadTexture(fn);
                if (tInfo == null)
                    return null;

                // GL applies the following parameter and upload calls to the bound texture, so
                // binding must come first.
                eGl.GlTextureMap gltm = eGl.glGenTextures();

                eGl.BindTexture2D(gltm.ID);
                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                eGl.TexImage2DAlpha(tInfo.width, tInfo.height, tInfo.pixels);

                return gltm;
            }


            /// <summary>
            /// Returns null when decoding yields no pixels or a non-positive width or height. The
            /// raw file bytes are kept alongside the decoded pixels.
            /// </summary>
            private static TextureInfo ReadTexture(string fn)
            {
                int width = 0;
                int height = 0;
                byte[] textureInBytes = System.IO.File.ReadAllBytes(fn);

                int[] imgs = GLTexture.loadPixels(fn, ref width, ref height);
                if (imgs == null)
                    return null;
                if (width <= 0)
                    return null;
                if (height <= 0)
                    return null;

                return new TextureInfo(imgs, width, height, textureInBytes);
            }


            private static void clearEmpty()
            {
                // The ii-- after RemoveAt makes the loop re-check the element that shifted into
                // the freed slot.
                for (int ii = 0; ii < m_vTextures.Count; ++ii)
                    if (!eGl.isValid(m_vTextures[ii].gltm.Target as eGl.GlTextureMap))
                        m_vTextures.RemoveAt(ii--);
            }

            /// <summary>
            /// Replaces the list only; this method does not delete the GL textures.
            /// </summary>
            public static void clear()
            {
                m_vTextures = new List<Texture>();
            }
        }


        public class TextureInfo
        {
            public int[] pixels;
            public int width = 0;
            public int height = 0;
            /// <summary>
            /// The constructor never sets texID, so it stays 0 unless assigned elsewhere.
            /// </summary>
            public int texID;
            public byte[] textureInBytes;

            public TextureInfo(int[] pixels, int width, int height, byte[] textureInBytes)
            {
                this.pixels = pixels;
                this.width = width;
                this.height = height;
                this.textureInBytes = textureInBytes;
            }
        }

        #endregion
    }
}
