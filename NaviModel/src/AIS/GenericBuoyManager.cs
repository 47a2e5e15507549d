/*
 * Draws a buoy either as a sphere or as a textured square showing its navigation symbol that faces
 * the camera, and stores the drawing options its subclasses use. DrawTexture asks AddTexture to
 * load the symbol for a type once and cache it. GetTextureFromType turns the type into a path in
 * the program data folder and falls back to a path ending in SPHERE when no symbol file exists.
 * DrawTexture then draws a sphere for that type. Serialize saves the same fields that
 * SpecificBuoyManager shows in its property grid.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace NaviModel.AIS
{
    public abstract class GenericBuoyManager : ENMSelectable
    {
        /// <summary>
        /// Loaded symbol textures keyed by type index. Entries are added on first use, so each file
        /// loads once per manager.
        /// </summary>
        protected Dictionary<int, GLTexture> buoyTextures = new Dictionary<int, GLTexture>();
        protected GLTexture currentTexture; 

        /// <summary>
        /// Drawing options read by SpecificBuoyManager.DrawGL. The two alignments are passed to the
        /// label drawing call.
        /// </summary>
        protected bool drawAsSphere = true;
        protected double sphereScale = 1;
        protected bool drawLabel = true;
        protected int xAlignment = 1;
        protected int yAlignment = 3;

        protected void DrawTexture(GLParameters glp, int type, EVector3D position)
        {
            AddTexture(type);
            currentTexture = buoyTextures[type];

            // A texture whose file name contains SPHERE stands for a type with no symbol file, so
            // a sphere is drawn at the position instead of a square.
            if(currentTexture.FileName.Contains("SPHERE"))
            {
                glp.DrawSphereManip(position, sphereScale);
                return;
            }
            
            GL.PushMatrix();

            // Moves the origin to the buoy, measured from the camera target in centimetres, so the
            // vertices below are local to the buoy.
            eGl.glTranslate(position - glp.Camera.TargetENZ_cm);

            // Draw texture.
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, currentTexture.m_nTextureName.ID);
            // Undoes the camera's heading and tilt so the square faces the viewer.
            GL.Rotate(-glp.Camera.ZAngle_deg, 0, 0, 1);
            GL.Rotate(90 - glp.Camera.XAngle_deg, 1, 0, 0);

            double logic_size = glp.Camera.LogicSizeFast_cm(40, position);
            
            GL.PushMatrix();
            // Shifts by half a side so the square, drawn from (0,0,0) to (size,0,-size), is
            // centred on the buoy. With a size of 40 it spans -20 to 20 in x and 20 to -20 in z.
            GL.Translate(-logic_size * 0.5, 0, logic_size * 0.5);
            
            GL.Begin(PrimitiveType.Quads);
            GL.TexCoord2(0, 0);   GL.Vertex3(0, 0, 0);
            GL.TexCoord2(1, 0);   GL.Vertex3(logic_size, 0, 0);
            GL.TexCoord2(1, 1);   GL.Vertex3(logic_size, 0, -logic_size);
            GL.TexCoord2(0, 1);   GL.Vertex3(0, 0, -logic_size);
            GL.End();
            
            GL.PopMatrix();
            GL.PopMatrix();
            GL.Translate(0, 0, -logic_size * 0.5);
        }

        private void AddTexture(int type)
        {
            if (buoyTextures.ContainsKey(type))
                return;

            GLTexture texture = new GLTexture();
            texture.Load(GetTextureFromType(type));
            buoyTextures.Add(type, texture);
        }

        private string GetTextureFromType(int type)
        {
            // Symbol files are kept in a NavigationCartSymbols subfolder of the program data
            // folder.
            var navigationSymbolsFolder = Path.Combine(EUtil.GetProgramDataFolder(), "NavigationCartSymbols\\"); 
            string textureName = GetTextureNameFromType(type);
            string typeDependentTexturePath = navigationSymbolsFolder + textureName;
            // The SPHERE name is returned without a file check. A missing .png also falls back to
            // the SPHERE path, so only symbols present on disk are drawn as textures.
            if (textureName == "SPHERE")
                return typeDependentTexturePath;
            else if (!File.Exists(typeDependentTexturePath))
                return navigationSymbolsFolder + "SPHERE";

            return typeDependentTexturePath;
        }

        /// <summary>
        /// Returns the symbol file name for the given type index,
        /// otherwise returns "SPHERE".
        /// </summary>
        private string GetTextureNameFromType(int type)
        {
            // Only types 9 to 14, 17, 20 to 23 and 28 have symbols. Each returned name is the
            // Constants.TypeChoices entry at that index plus .png; for example, 9 gives "Beacon,
            // Cardinal N.png".
            switch (type)
            {
                case 9:
                    return "Beacon, Cardinal N.png";
                case 10:
                    return "Beacon, Cardinal E.png";
                case 11:
                    return "Beacon, Cardinal S.png";
                case 12:
                    return "Beacon, Cardinal W.png";
                case 13:
                    return "Beacon, Port hand.png";
                case 14:
                    return "Beacon, Starboard hand.png";
                case 17:
                    return "Beacon, Isolated danger.png";
                case 20:
                    return "Cardinal Mark N.png";
                case 21:
                    return "Cardinal Mark E.png";
                case 22:
                    return "Cardinal Mark S.png";
                case 23:
                    return "Cardinal Mark W.png";
                case 28:
                    return "Isolated danger.png";
                default:
                    return "SPHERE";
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // The defaults given here equal the field initialisers above.
            ser.SerializeBool(ref drawAsSphere, "DrawAsSphere", true);
            ser.SerializeBool(ref drawLabel, "DrawLabels", true);
            ser.SerializeDouble(ref sphereScale, "SphereScale", 1);
            ser.SerializeInt(ref xAlignment, "XAlignment", 1);
            ser.SerializeInt(ref yAlignment, "YAlignment", 3);
        }
    }
}
