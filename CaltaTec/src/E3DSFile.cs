/*
 * Reads a binary 3DS-style chunk file into lists of meshes, materials and keyframer object nodes,
 * then turns them into either a ParsedInfo node tree or a GObject. Load opens a ReadingData and
 * walks the top-level chunks. It descends through Load4D4D into the editor section (Load3D3D) and
 * the keyframer section (LoadB000), and then links object nodes to their parents in
 * BuildNodesHierarchy. Every reader follows one pattern: ReadNextChunk returns the chunk's end,
 * the body is consumed or skipped, and ChunkEnd throws unless the stream sits exactly at that end.
 * ParseFile calls Load itself, while CreateGeneralObject only reads what an earlier Load left in
 * m_vMeshes, m_vMaterials and m_vRoots.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.MGeometry;
using CaltaTec.Model3DStructure;
using CaltaTec.Model3DStructure.OldDeprecated3DStructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace CaltaTec
{
    public partial class E3DSFile : IModel3DParser
    {
        /// <summary>
        /// Chunk id to display label, shared by every instance and filled by the first constructor
        /// call; ReadNextChunk looks ids up here at debug level 2 and records the ids it cannot
        /// find.
        /// </summary>
        static Dictionary<ushort, string> s_aChunkNames;
        /// <summary>
        /// Path exactly as passed to Load; m_sName holds only its file-name part, and
        /// CreateGeneralObject copies both onto the GObject.
        /// </summary>
        public string m_sFile;
        public string m_sName;
        /// <summary>
        /// Length of the opened stream, set by Load only when the file could be opened.
        /// </summary>
        public Int64 m_nFileSize;
        /// <summary>
        /// Value of the 0x0002 chunk found directly inside the main chunk; it stays zero when that
        /// chunk is absent.
        /// </summary>
        public uint m_nMeshVersion;

        /// <summary>
        /// Taken from the reader at the end of Load whenever a ReadingData was created, even after
        /// a read failure, so open errors and skip counts reach callers.
        /// </summary>
        public E3DSFile.Statistics m_Problems;
        /// <summary>
        /// Keyframer object nodes. After BuildNodesHierarchy, only nodes whose parent id was 0xffff
        /// or matched no node remain here, and FillNewStructure may append one synthetic root per
        /// mesh.
        /// </summary>
        private List<E3DSObjectNode> m_vRoots = new List<E3DSObjectNode>();
        /// <summary>
        /// Meshes from NAMED TRIANGULAR MESH chunks, later matched to nodes by name with the first
        /// match winning.
        /// </summary>
        private List<E3DSMesh> m_vMeshes = new List<E3DSMesh>();
        /// <summary>
        /// Materials in file order; FillNewStructure and CreateGeneralObject both convert them in
        /// this order.
        /// </summary>
        private List<E3DSMaterial> m_vMaterials = new List<E3DSMaterial>();

        //--------------------------------------------------------------------------------
        public E3DSFile()
        {
            // The table is static, so it is built only once; later instances reuse it unchanged.
            if (s_aChunkNames == null)
            {
                s_aChunkNames = new Dictionary<ushort, string>();
                // Only the label text depends on these entries; parsing itself dispatches on the
                // numeric ids in the switch statements below.
                s_aChunkNames[0x0002] = "M3D VERSION";
                s_aChunkNames[0x0010] = "COLOR_F";
                s_aChunkNames[0x0011] = "COLOR_24";
                s_aChunkNames[0x0012] = "LIN_COLOR_24";
                s_aChunkNames[0x0013] = "LIN_COLOR_F";
                s_aChunkNames[0x0030] = "PERCENTAGE (USHORT)";
                s_aChunkNames[0x0031] = "PERCENTAGE (FLOAT)";
                s_aChunkNames[0x0100] = "MASTER SCALE";
                s_aChunkNames[0x1100] = "BIT_MAP";
                s_aChunkNames[0x1200] = "SOLID_BGND";
                s_aChunkNames[0x1300] = "V_GRADIENT";
                s_aChunkNames[0x1400] = "SHADOW LO BIAS";
                s_aChunkNames[0x1410] = "SHADOW HI BIAS";
                s_aChunkNames[0x1420] = "SHADOW MAP SIZE";
                s_aChunkNames[0x1450] = "SHADOW FILTER";
                s_aChunkNames[0x1460] = "RAY BIAS";
                s_aChunkNames[0x1500] = "O_CONSTS";
                s_aChunkNames[0x2100] = "AMBIENT LIGHT";
                s_aChunkNames[0x2200] = "FOG";
                s_aChunkNames[0x2210] = "FOG_BGND";
                s_aChunkNames[0x2300] = "DISTANCE_CUE";
                s_aChunkNames[0x2302] = "LAYER_FOG";
                s_aChunkNames[0x2310] = "DCUE_BGND";
                s_aChunkNames[0x3000] = "DEFAULT_VIEW";
                s_aChunkNames[0x3010] = "VIEW_TOP";
                s_aChunkNames[0x3020] = "VIEW_BOTTOM";
                s_aChunkNames[0x3030] = "VIEW_LEFT";
                s_aChunkNames[0x3040] = "VIEW_RIGHT";
                s_aChunkNames[0x3050] = "VIEW_FRONT";
                s_aChunkNames[0x3060] = "VIEW_BACK";
                s_aChunkNames[0x3070] = "VIEW_USER";
                s_aChunkNames[0x3080] = "VIEW_CAMERA";
                s_aChunkNames[0x3090] = "VIEW_WINDOW";
                // The editor section; Load4D4D hands it to Load3D3D.
                s_aChunkNames[0x3D3D] = "3D EDITOR CHUNK";
                s_aChunkNames[0x3D3E] = "MESH VERSION";
                s_aChunkNames[0x7020] = "VIEWPORT_SIZE";
                s_aChunkNames[0x7011] = "VIEWPORT_DATA";
                s_aChunkNames[0x7012] = "VIEWPORT_DATA_3";
                s_aChunkNames[0xA000] = "MAT_NAME";
                s_aChunkNames[0xA010] = "MAT_AMBIENT";
                s_aChunkNames[0xA020] = "MAT_DIFFUSE";
                s_aChunkNames[0xA030] = "MAT_SPECULAR";
                s_aChunkNames[0xA040] = "MAT_SHININESS";
                s_aChunkNames[0xA041] = "MAT_SHIN2PCT";
                s_aChunkNames[0xA042] = "MAT_SHIN3PCT";
                s_aChunkNames[0xA050] = "MAT_TRANSPARENCY";
                s_aChunkNames[0xA052] = "MAT_XPFALL";
                s_aChunkNames[0xA053] = "MAT_REFBLUR";
                s_aChunkNames[0xA080] = "MAT_SELF_ILLUM";
                s_aChunkNames[0xA081] = "MAT_TWO_SIDE";
                s_aChunkNames[0xA082] = "MAT_DECAL";
                s_aChunkNames[0xA083] = "MAT_ADDITIVE";
                s_aChunkNames[0xA084] = "MAT_SELF_ILPCT";
                s_aChunkNames[0xA085] = "MAT_WIRE";
                s_aChunkNames[0xA086] = "MAT_SUPERSMP";
                s_aChunkNames[0xA087] = "MAT_WIRESIZE";
                s_aChunkNames[0xA088] = "MAT_FACEMAP";
                s_aChunkNames[0xA08A] = "MAT_XPFALLIN";
                s_aChunkNames[0xA08C] = "MAT_PHONGSOFT";
                s_aChunkNames[0xA08E] = "MAT_WIREABS";
                s_aChunkNames[0xA100] = "MAT_SHADING";
                s_aChunkNames[0xA200] = "MAT_TEXMAP";
                s_aChunkNames[0xA204] = "MAT_SPECMAP";
                s_aChunkNames[0xA210] = "MAT_OPACMAP";
                s_aChunkNames[0xA220] = "MAT_REFLMAP";
                s_aChunkNames[0xA230] = "MAP_BUMPMAP";
                s_aChunkNames[0xA250] = "MAT_USE_REFBLUR";
                s_aChunkNames[0xA252] = "MAT_BUMP_PERCENT";
                s_aChunkNames[0xA300] = "MAT_MAPNAME";
                s_aChunkNames[0xA310] = "MAT_ACUBIC";
                s_aChunkNames[0xA320] = "MAT_SXP_TEXT_DATA";
                s_aChunkNames[0xA321] = "MAT_SXP_TEXT2_DATA";
                s_aChunkNames[0xA322] = "MAT_SXP_OPAC_DATA";
                s_aChunkNames[0xA324] = "MAT_SXP_BUMP_DATA";
                s_aChunkNames[0xA325] = "MAT_SXP_SPEC_DATA";
                s_aChunkNames[0xA326] = "MAT_SXP_SHIN_DATA";
                s_aChunkNames[0xA328] = "MAT_SXP_SELFI_DATA";
                s_aChunkNames[0xA32A] = "MAT_SXP_TEXT_MASKDATA";
                s_aChunkNames[0xA32C] = "MAT_SXP_TEXT2_MASKDATA";
                s_aChunkNames[0xA32E] = "MAT_SXP_OPAC_MASKDATA";
                s_aChunkNames[0xA330] = "MAT_SXP_BUMP_MASKDATA";
                s_aChunkNames[0xA332] = "MAT_SXP_SPEC_MASKDATA";
                s_aChunkNames[0xA334] = "MAT_SXP_SHIN_MASKDATA";
                s_aChunkNames[0xA336] = "MAT_SXP_SELFI_MASKDATA";
                s_aChunkNames[0xA338] = "MAT_SXP_REFL_MASKDATA";
                s_aChunkNames[0xA33A] = "MAT_TEX2MAP";
                s_aChunkNames[0xA33C] = "MAT_SHINMAP";
                s_aChunkNames[0xA33D] = "MAT_SELFIMAP";
                s_aChunkNames[0xA33E] = "MAT_TEXMASK";
                s_aChunkNames[0xA340] = "MAT_TEX2MASK";
                s_aChunkNames[0xA342] = "MAT_OPACMASK";
                s_aChunkNames[0xA344] = "MAT_BUMPMASK";
                s_aChunkNames[0xA346] = "MAT_SHINMASK";
                s_aChunkNames[0xA348] = "MAT_SPECMASK";
                s_aChunkNames[0xA34A] = "MAT_SELFIMASK";
                s_aChunkNames[0xA34C] = "MAT_REFLMASK";
                s_aChunkNames[0xA350] = "MAT_MAP_TILINGOLD";
                s_aChunkNames[0xA351] = "MAT_MAP_TILING";
                s_aChunkNames[0xA353] = "MAT_MAP_TEXBLUR";
                s_aChunkNames[0xA354] = "MAT_MAP_USCALE";
                s_aChunkNames[0xA356] = "MAT_MAP_VSCALE";
                s_aChunkNames[0xA358] = "MAT_MAP_UOFFSET";
                s_aChunkNames[0xA35A] = "MAT_MAP_VOFFSET";
                s_aChunkNames[0xA35C] = "MAT_MAP_ANG";
                s_aChunkNames[0xA360] = "MAT_MAP_COL1";
                s_aChunkNames[0xA362] = "MAT_MAP_COL2";
                s_aChunkNames[0xA364] = "MAT_MAP_RCOL";
                s_aChunkNames[0xA366] = "MAT_MAP_GCOL";
                s_aChunkNames[0xA368] = "MAT_MAP_BCOL";
                // B->
                s_aChunkNames[0xAFFF] = "MATERIAL";
                // The keyframer section; Load4D4D hands it to LoadB000.
                s_aChunkNames[0xB000] = "KEY FRAMER CHUNK";
                s_aChunkNames[0xB001] = "AMBIENT NODE";
                s_aChunkNames[0xB002] = "OBJECT NODE";
                s_aChunkNames[0xB003] = "CAMERA NODE";
                s_aChunkNames[0xB004] = "TARGET NODE";
                s_aChunkNames[0xB005] = "LIGHT NODE";
                s_aChunkNames[0xB006] = "L TARGET NODE";
                s_aChunkNames[0xB007] = "SPOT LIGHT NODE";
                s_aChunkNames[0xB008] = "KEY FRAMER SEGMENT";
                s_aChunkNames[0xB009] = "KEY FRAMER CURRENT TIME";
                s_aChunkNames[0xB00A] = "KEY FRAMER HEADER";
                s_aChunkNames[0xB010] = "HEADER";
                s_aChunkNames[0xB011] = "INSTANCE NAME";
                s_aChunkNames[0xB013] = "PIVOT";
                s_aChunkNames[0xB014] = "BOUNDING BOX";
                s_aChunkNames[0xB015] = "MORPH SMOOTH";
                s_aChunkNames[0xB020] = "POSITION TRACK";
                s_aChunkNames[0xB021] = "ROTATION TRACK";
                s_aChunkNames[0xB022] = "SCALE TRACK";
                s_aChunkNames[0xB023] = "FOV TRACK";
                s_aChunkNames[0xB024] = "ROLL TRACK";
                s_aChunkNames[0xB025] = "COLOR TRACK";
                s_aChunkNames[0xB026] = "MORPH TRACK";
                s_aChunkNames[0xB027] = "HOT SPOT TRACK";
                s_aChunkNames[0xB028] = "FALL OFF TRACK";
                s_aChunkNames[0xB030] = "NODE ID";
                // 4->
                s_aChunkNames[0x4000] = "OBJECT BLOCK";
                s_aChunkNames[0x4100] = "NAMED TRIANGULAR MESH";
                s_aChunkNames[0x4110] = "VERTICES LIST";
                s_aChunkNames[0x4111] = "POINT FLAG ARRAY";
                s_aChunkNames[0x4120] = "FACE_ARRAY";
                s_aChunkNames[0x4130] = "MSH_MAT_GROUP";
                s_aChunkNames[0x4140] = "MAPPING COORDINATES LIST";
                s_aChunkNames[0x4150] = "SMOOTHING GROUP LIST";
                s_aChunkNames[0x4160] = "LOCAL COORDINATES SYSTEM";
                s_aChunkNames[0x4165] = "COLOR INDEX";
                s_aChunkNames[0x4600] = "NAMED DIRECT LIGHT";
                s_aChunkNames[0x4610] = "DL_SPOTLIGHT";
                s_aChunkNames[0x4620] = "DL_OFF";
                s_aChunkNames[0x4625] = "DL_ATTENUATE";
                s_aChunkNames[0x4627] = "DL_RAYSHAD";
                s_aChunkNames[0x4630] = "DL_SHADOWED";
                s_aChunkNames[0x4640] = "DL_LOCAL_SHADOW";
                s_aChunkNames[0x4641] = "DL_LOCAL_SHADOW2";
                s_aChunkNames[0x4650] = "DL_SEE_CONE";
                s_aChunkNames[0x4651] = "DL_SPOT_RECTANGULAR";
                s_aChunkNames[0x4652] = "DL_SPOT_OVERSHOOT";
                s_aChunkNames[0x4653] = "DL_SPOT_PROJECTOR";
                s_aChunkNames[0x4654] = "DL_EXCLUDE";
                s_aChunkNames[0x4655] = "DL_RANGE";
                s_aChunkNames[0x4656] = "DL_SPOT_ROLL";
                s_aChunkNames[0x4657] = "DL_SPOT_ASPECT";
                s_aChunkNames[0x4658] = "DL_RAY_BIAS";
                s_aChunkNames[0x4659] = "DL_INNER_RANGE";
                s_aChunkNames[0x465A] = "DL_OUTER_RANGE";
                s_aChunkNames[0x465B] = "DL_MULTIPLIER";
                s_aChunkNames[0x465B] = "DL_MULTIPLIER";
                s_aChunkNames[0x4700] = "NAMED CAMERA";
                s_aChunkNames[0x4710] = "CAM_SEE_CONE";
                s_aChunkNames[0x4720] = "CAM_RANGES";
                // Along with two other ids accepted in Load, this opens the top-level container
                // read by Load4D4D.
                s_aChunkNames[0x4D4D] = "MAIN CHUNK";
                s_aChunkNames[0x7001] = "VIEWPORT LAYOUT";
            }
        }

        /// <summary>
        /// Reads the children of the main chunk. It expects the main chunk's header to have just
        /// been read, so rd.m_nEnd is that chunk's end.
        /// </summary>
        private void Load4D4D(E3DSFile.ReadingData rd)
        {
            // Copied into a local because every nested ReadNextChunk overwrites rd.m_nEnd with the
            // child's own end.
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                // Returns the end of this child; ChunkEnd below throws if the handler stopped
                // anywhere else, and Load then fails.
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    case 0x0002:
                        m_nMeshVersion = rd.ReadUInt32();
                        break;
                    case 0x3D3D:
                        Load3D3D(rd);
                        break;
                    case 0xB000:
                        LoadB000(rd);
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// Reads the keyframer section. Every node type is parsed by its own constructor so the
        /// stream advances past it, but only object nodes are kept.
        /// </summary>
        private void LoadB000(E3DSFile.ReadingData rd)
        {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    // KEY FRAMER HEADER body: a 16-bit value, a zero-terminated string and a
                    // 32-bit value, all read only to advance.
                    case 0xB00A:
                        rd.ReadUInt16();
                        rd.ReadString();
                        rd.ReadUInt32();
                        break;
                    // KEY FRAMER SEGMENT holds two 32-bit values, read and discarded.
                    case 0xB008:
                        rd.ReadUInt32();
                        rd.ReadUInt32();
                        break;
                    case 0xB009:
                        rd.ReadUInt32();
                        break;
                    case 0xB001:
                        // The constructor consumes the chunk body; the object is dropped, so
                        // nothing from this node survives the load.
                        new E3DSAmbientNode(rd);
                        break;
                    case 0xB002:
                        // Kept as a root for now; BuildNodesHierarchy later moves it under its
                        // parent using the node's parent id.
                        E3DSObjectNode oreILeakMemory = new E3DSObjectNode(rd);
                        m_vRoots.Add(oreILeakMemory);
                        break;
                    case 0xB003:
                        new E3DSCameraNode(rd);
                        break;
                    case 0xB004:
                        new E3DSTargetNode(rd);
                        break;
                    case 0xB005:
                        new E3DSLightNode(rd);
                        break;
                    case 0xB006:
                        new E3DSLightTargetNode(rd);
                        break;
                    case 0xB007:
                        new E3DSSpotLightNode(rd);
                        break;
                    // A viewport layout can appear here as well as in the editor section; both are
                    // read by the same method.
                    case 0x7001:
                        Load7001(rd);
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// Reads the editor section. Objects and materials are stored, while scene settings such as
        /// scale, ambient light, shadows, background, fog and views are read only so the stream
        /// stays aligned with the chunk ends.
        /// </summary>
        private void Load3D3D(E3DSFile.ReadingData rd)
        {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    case 0x4000:
                        Load4000(rd);
                        break;
                    // MASTER SCALE: a single float, discarded.
                    case 0x100:
                        rd.ReadSingle();
                        break;
                    case 0x3D3E:
                        rd.ReadUInt32();
                        break;
                    // AMBIENT LIGHT carries color subchunks, which ReadColor consumes up to the
                    // end of this chunk.
                    case 0x2100:
                        rd.ReadColor();
                        break;
                    case 0xAFFF:
                        // The material constructor parses the material's subchunks; the result
                        // keeps its file position in m_vMaterials.
                        E3DSMaterial e3DSMaterial = new E3DSMaterial(rd);
                        m_vMaterials.Add(e3DSMaterial);
                        break;
                    case 0x7001:
                        Load7001(rd);
                        break;
                    case 0x1400:
                        rd.ReadSingle(); // SHADOW LO BIAS
                        break;
                    case 0x1420:
                        rd.ReadUInt16();  // SHADOW MAP SIZE
                        break;
                    case 0x1450:
                        rd.ReadSingle(); // SHADOW FILTER
                        break;
                    case 0x1460:
                        rd.ReadSingle(); // RAY BIAS
                        break;
                    // O_CONSTS body is three floats.
                    case 0x1500:
                        rd.ReadSingle(); // O_CONSTS
                        rd.ReadSingle();
                        rd.ReadSingle();
                        break;
                    // SOLID_BGND body is color subchunks only.
                    case 0x1200:
                        rd.ReadColor();
                        break;
                    case 0x1100:
                        rd.ReadString();   // BIT_MAP
                        break;
                    // V_GRADIENT body starts with a float, followed by color subchunks.
                    case 0x1300:    // V_GRADIENT
                        rd.ReadSingle();
                        rd.ReadColor();
                        rd.ReadColor();
                        rd.ReadColor();
                        break;
                    // FOG, DISTANCE_CUE and LAYER_FOG each start with fixed fields and then hold
                    // their own subchunks, so they need dedicated readers.
                    case 0x2200:
                        ReadFog(rd);
                        break;
                    case 0x2300:
                        ReadDistanceCue(rd);
                        break;
                    case 0x2302:
                        ReadLayerFog(rd);
                        break;
                    case 0x3000:
                        Load3000(rd);
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// DISTANCE_CUE: four leading floats, then subchunks up to the end of the cue chunk.
        /// </summary>
        private void ReadDistanceCue(E3DSFile.ReadingData rd)
        {
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadSingle();

            // Captured only after the four floats are read; this is still the cue chunk's end,
            // because no ReadNextChunk has run since its header.
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    // DCUE_BGND is read as a flag with no body: nothing is consumed, so ChunkEnd
                    // passes only when the chunk is just its 6-byte header.
                    case 0x2310: // DCUE_BGND
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// LAYER_FOG: three floats and a 32-bit value, then subchunks, of which only a float color
        /// (0x10) is parsed.
        /// </summary>
        private void ReadLayerFog(E3DSFile.ReadingData rd)
        {
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadUInt32();
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    // COLOR_F body: three floats.
                    case 0x10:
                        {
                            rd.ReadSingle();
                            rd.ReadSingle();
                            rd.ReadSingle();
                            break;
                        }
                    default:
                        {
                            rd.SkipChunk();
                            break;
                        }
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// FOG: four floats, then a float color subchunk and an optional FOG_BGND flag.
        /// </summary>
        private void ReadFog(E3DSFile.ReadingData rd)
        {
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadSingle();
            rd.ReadSingle();
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    case 0x10:
                        {
                            rd.ReadSingle();
                            rd.ReadSingle();
                            rd.ReadSingle();
                            break;
                        }
                    // FOG_BGND is handled like DCUE_BGND: it is taken as bodyless, so any payload
                    // makes ChunkEnd throw.
                    case 0x2210: // FOG_BGND
                        {
                            break;
                        }
                    default:
                        {
                            rd.SkipChunk();
                            break;
                        }
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// DEFAULT_VIEW: only VIEW_RIGHT (four floats) and VIEW_USER (seven floats) are parsed;
        /// every other view is skipped by size.
        /// </summary>
        private void Load3000(E3DSFile.ReadingData rd)
        {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    case 0x3040:    // VIEW_RIGHT
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        break;
                    case 0x3070:
                        // VIEW_USER
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }

        /// <summary>
        /// VIEWPORT LAYOUT: seven 16-bit values, then viewport-data and viewport-size subchunks.
        /// </summary>
        private void Load7001(E3DSFile.ReadingData rd)
        {
            rd.ReadUInt16();
            rd.ReadUInt16();
            rd.ReadUInt16();
            rd.ReadUInt16();
            rd.ReadUInt16();
            rd.ReadUInt16();
            rd.ReadUInt16();
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd)
            {
                long nNextChunk = rd.ReadNextChunk();
                switch (rd.m_nType)
                {
                    // Both viewport-data ids share one layout: seven 16-bit values, six floats and
                    // a fixed 11-byte name field.
                    case 0x7011:
                    case 0x7012:
                        // VIEWPORT_DATA
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        rd.ReadSingle();
                        // Viewport name
                        byte[] name1 = rd.br.ReadBytes(11);
                        // All 11 name bytes are always consumed, so the position advances the same
                        // amount wherever the terminating zero falls; only bytes before the first
                        // zero become characters, one char per byte.
                        string name1Str = "";
                        for (int i = 0; i < 11; i++)
                        {
                            if (name1[i] == 0) break;
                            name1Str += ((char)name1[i]).ToString();
                        }
                        break;
                    // VIEWPORT_SIZE: four 16-bit values.
                    case 0x7020:
                        // VIEWPORT_SIZE
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        rd.ReadUInt16();
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nNextChunk);
            }
        }


        /// <summary>
        /// Reads an OBJECT BLOCK: a zero-terminated name, then exactly one subchunk (mesh, light or
        /// camera). If anything else follows inside the block, the caller's ChunkEnd for the block
        /// throws.
        /// </summary>
        private void Load4000(E3DSFile.ReadingData rd)
        {
            string sName = rd.ReadString();
            // This is the end of the single subchunk, not of the object block; the block's end is
            // checked by Load3D3D after this method returns.
            long nNextChunk = rd.ReadNextChunk();
            switch (rd.m_nType)
            {
                case 0x4100:
                    // The object name is handed to the mesh; FillNodes and the node tree later
                    // find meshes by that name.
                    E3DSMesh oreILeakMemory = new E3DSMesh(rd, sName);
                    m_vMeshes.Add(oreILeakMemory);
                    break;
                // NAMED DIRECT LIGHT: a position of three floats, then light subchunks bounded by
                // the light chunk's end.
                case 0x4600:
                    {    // light
                        rd.ReadSingle();   // x
                        rd.ReadSingle();   // y
                        rd.ReadSingle();   // z
                        while (rd.fs.Position < nNextChunk)
                        {
                            // A separate end variable per nesting level keeps each loop bounded by
                            // its own chunk while ReadNextChunk keeps overwriting rd.m_nEnd.
                            long nNextChunk2 = rd.ReadNextChunk();
                            switch (rd.m_nType)
                            {
                                // DL_SPOTLIGHT: five floats, then its own subchunks, read until
                                // the spotlight chunk's end.
                                case 0x4610: // DL_SPOTLIGHT
                                    {
                                        rd.ReadSingle();
                                        rd.ReadSingle();
                                        rd.ReadSingle();
                                        rd.ReadSingle();
                                        rd.ReadSingle();
                                        while (rd.fs.Position < nNextChunk2)
                                        {
                                            long nNextChunk3 = rd.ReadNextChunk();
                                            switch (rd.m_nType)
                                            {
                                                // 0x4641 (DL_LOCAL_SHADOW2 in the table) holds two
                                                // floats and a 16-bit value.
                                                case 0x4641:
                                                    rd.ReadSingle();
                                                    rd.ReadSingle();
                                                    rd.ReadUInt16();
                                                    break;
                                                case 0x4656: // DL_SPOT_ROLL
                                                    rd.ReadSingle();
                                                    break;
                                                case 0x4658: // DL_RAY_BIAS
                                                    rd.ReadSingle();
                                                    break;
                                                // DL_SHADOWED and DL_SEE_CONE are read as bodyless
                                                // flags.
                                                case 0x4630:
                                                    break;
                                                case 0x4650:
                                                    break;
                                                default:
                                                    rd.SkipChunk();
                                                    break;
                                            }
                                            rd.ChunkEnd(nNextChunk3);
                                        }
                                        break;
                                    }
                                case 0x4659:
                                    // DL_INNER_RANGE
                                    rd.ReadSingle();
                                    break;
                                case 0x465A:
                                    // DL_OUTER_RANGE
                                    rd.ReadSingle();
                                    break;
                                case 0x465B:
                                    // DL_MULTIPLIER
                                    rd.ReadSingle();
                                    break;
                                // A float color placed directly inside the light, read without
                                // ReadColor.
                                case 0x0010:
                                    // COLOR_F
                                    rd.ReadSingle();
                                    rd.ReadSingle();
                                    rd.ReadSingle();
                                    break;
                                case 0x4625:
                                    // DL_ATTENUATE
                                    break;
                                // Unknown light subchunks are skipped by their size, so new chunk
                                // types do not break alignment.
                                default:
                                    {    // unknown chunk
                                        rd.SkipChunk();
                                        break;
                                    }
                            }
                            rd.ChunkEnd(nNextChunk2);
                        }
                        break;
                    }
                // NAMED CAMERA: eight floats read straight from the BinaryReader, then subchunks,
                // of which only CAM_RANGES (two floats) is parsed.
                case 0x4700:
                    rd.br.ReadSingle();
                    rd.br.ReadSingle();
                    rd.br.ReadSingle();

                    rd.br.ReadSingle();
                    rd.br.ReadSingle();
                    rd.br.ReadSingle();

                    rd.br.ReadSingle();
                    rd.br.ReadSingle();

                    while (rd.fs.Position < nNextChunk)
                    {
                        long lNextChunk = rd.ReadNextChunk();
                        switch (rd.m_nType)
                        {
                            case 0x4720:
                                rd.ReadSingle();
                                rd.ReadSingle();
                                break;
                            default:
                                {    // unknown chunk
                                    rd.SkipChunk();
                                    break;
                                }
                        }
                        rd.ChunkEnd(lNextChunk);
                    }
                    break;
                default:
                    {    // unknown chunk
                        rd.SkipChunk();
                        break;
                    }
            }
            // Confirms that the mesh, light or camera handler consumed exactly its subchunk.
            rd.ChunkEnd(nNextChunk);
        }

        //--------------------------------------------------------------------------------
        // Parsed Model
        //--------------------------------------------------------------------------------
        public ParsedInfo ParseFile(string filePath)
        {
            // When Load returns false, the ParsedInfo is returned as constructed, without nodes,
            // materials or the load messages.
            ParsedInfo newModelInfo = new ParsedInfo();

            if (Load(filePath))
            {
                FillNewStructure(newModelInfo, newModelInfo.errors, filePath);
            }

            return newModelInfo;
        }

        //--------------------------------------------------------------------------------
        private void FillNewStructure(ParsedInfo info, List<string> errors, string filepath)
        {
            // Results are appended to the lists already held by info, so nodes and materials land
            // directly in the returned object.
            List<ENode> allNodes = info.allNodes;
            List<EMaterial> allMaterials = info.allMaterials;

            // Load also returns true when the file could not be opened: the reader records the
            // open error, no chunks are read, and that message is copied here.
            foreach (string msg in m_Problems.m_vMessages)
            {
                errors.Add(msg);
            }

            foreach (E3DSMaterial material in m_vMaterials)
            {
                // Each texture path joins the model file's directory, a backslash and the stored
                // texture name; for a model in directory D with texture wood.jpg this gives
                // D\wood.jpg. Missing maps leave the path null.
                FileInfo fi = new FileInfo(filepath);
                string textureFilePath = null, textureBumpPath = null;

                if (material.m_TextureMap != null)
                {
                    textureFilePath = fi.Directory?.ToString() + "\\" + material.m_TextureMap.m_sTextureFile;
                }

                if (material.m_BumpMap != null)
                {
                    textureBumpPath = fi.Directory?.ToString() + "\\" + material.m_BumpMap.m_sTextureFile;
                }

                // Name, shininess and the three color arrays are handed over as read from the
                // file.
                EMaterial newMaterialInfo = new EMaterial(material.m_sName, material.m_fShininess,
                    material.m_aAmbient, material.m_aDiffuse, material.m_aSpecular,
                    textureFilePath, textureBumpPath);

                allMaterials.Add(newMaterialInfo);
            }

            // Default material
            allMaterials.Add(new EMaterial(Utilities.defaultMaterial));

            // A file with meshes but no keyframer nodes gets one synthetic root per mesh. These
            // roots have no tracks, so they receive the default transform, and their null node
            // name makes FillNodes use the mesh name.
            if (m_vMeshes.Count > 0 && m_vRoots.Count == 0)
            {
                foreach (var mesh in m_vMeshes)
                {
                    E3DSObjectNode newRoot = new E3DSObjectNode();
                    newRoot.m_sMeshName = mesh.m_sName;
                    newRoot.m_fPivotX = 0;
                    newRoot.m_fPivotY = 0;
                    newRoot.m_fPivotZ = 0;
                    m_vRoots.Add(newRoot);
                }
            }

            // Each root becomes a subtree as we fill them in
            foreach (E3DSObjectNode node in m_vRoots)
            {
                // Each root becomes a top-level entry in allNodes, and its descendants become that
                // entry's children.
                FillNodes(node, allNodes, allMaterials);
            }
        }

        //--------------------------------------------------------------------------------
        private void FillNodes(E3DSObjectNode nodeInfo, List<ENode> allNodes, List<EMaterial> allMaterials,
            ENode parentNode = null)
        {
            // Converts one object node into ENode objects, attaching them to parentNode or, when
            // there is none, to allNodes, and then recurses into the node's children.
            EMesh newMesh = null;
            ENode newNode = null;

            float[] nodePos = null, nodeRotAx = null, nodeScl = null;
            // Position, rotation and scale come from each track's first keyframe, or from defaults
            // when a track is missing.
            ComputeNodeTransformation(nodeInfo, ref nodePos, ref nodeRotAx, ref nodeScl);

            // No matching mesh, or a mesh without faces, falls to the last branch and yields a
            // node with only a transform.
            var meshDet = m_vMeshes.FirstOrDefault(x => x.m_sName == nodeInfo.m_sMeshName);

            if (meshDet != null && meshDet.m_aFaces != null)
            {
                // With no material groups the default material is used; otherwise the first
                // group's material is looked up by name, which yields null if no material bears
                // that name.
                EMaterial matDet = !(meshDet.m_vMaterialGroups?.Count > 0)
                    ? allMaterials.FirstOrDefault(x => x.Name == Utilities.defaultMaterial)
                    : allMaterials.FirstOrDefault(x => x.Name == meshDet.m_vMaterialGroups[0].m_sMaterialName);

                uint[] faces = null;
                double[] points = null;
                float[] uvs = null;

                // Prepare information for each mesh case
                PrepareEMeshInfo(meshDet, ref faces, ref points, ref uvs);

                // One EMesh holds the whole converted mesh; the empty arrays are passed as given.
                newMesh = new EMesh(meshDet.m_sName, points, new float[0], uvs, faces,
                    new int[0], new int[0], matDet);

                // Several material groups produce a parent node carrying the transform and no
                // mesh, plus one child node per group holding that group's split mesh.
                if (meshDet.m_vMaterialGroups?.Count > 1)
                {
                    // Create a single node with the original mesh, just in case
                    string nodeName = nodeInfo.m_sNodeName == null ? nodeInfo.m_sMeshName : nodeInfo.m_sNodeName;
                    // Rotation element 0 is multiplied by 180/π to turn a radian angle into
                    // degrees; elements 1 to 3 form the axis.
                    ENode mainNode = new ENode(nodeName, parentNode != null ? parentNode : null,
                        nodePos, new float[] { nodeInfo.m_fPivotX, nodeInfo.m_fPivotY, nodeInfo.m_fPivotZ },
                        (float)(nodeRotAx[0] * 57.29577951308232),
                        new float[] { nodeRotAx[1], nodeRotAx[2], nodeRotAx[3] }, nodeScl);


                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(mainNode);
                    }
                    else
                    {
                        allNodes.Add(mainNode);
                    }
                    // From here on parentNode is the group parent, so each per-group node attaches
                    // under it.
                    parentNode = mainNode;
                    // Meshes to store diferent material
                    int index = 0;
                    foreach (var matGroup in meshDet.m_vMaterialGroups)
                    {
                        // Group materials that cannot be found by name fall back to the default
                        // material, so matDet is never null inside this loop.
                        matDet = allMaterials.FirstOrDefault(x => x.Name == matGroup.m_sMaterialName)
                            ?? allMaterials.FirstOrDefault(x => x.Name == Utilities.defaultMaterial);

                        // A group's face indices are stored in the material's facesAppliedTo under
                        // the mesh name only the first time. A later group or node using the same
                        // material and mesh name adds nothing.
                        var facesPerMesh = matDet.facesAppliedTo;
                        if (!facesPerMesh.Keys.Contains(meshDet.m_sName))
                        {
                            List<uint> facesConn = new List<uint>(matGroup.m_aFaces.Length);
                            foreach (var face in matGroup.m_aFaces) facesConn.Add((uint)face);
                            facesPerMesh.Add(meshDet.m_sName, facesConn);
                        }
                        // The shared EMesh takes the current group's material just before the
                        // split, so each split call sees a different material.
                        newMesh.material = matDet;

                        EMesh matMesh = Utilities.SplitMeshAccordingToMaterials(newMesh);
                        // Sub-node names are suffixed by group index, so a node Box with three
                        // groups gives Box_0, Box_1 and Box_2; each gets zero position, pivot,
                        // angle and axis, and a scale array of zeros.
                        ENode subNode = new ENode(nodeName + $"_{index}", parentNode != null ? parentNode : null,
                            new float[3], new float[3], 0, new float[] { 0, 0, 0 }, new float[] { 0, 0, 0 }, matMesh);

                        // The last sub-node becomes newNode, so this object's children are later
                        // attached under that sub-node rather than under the group parent.
                        if (index == meshDet.m_vMaterialGroups.Count - 1)
                        {
                            newNode = subNode;
                        }

                        if (parentNode != null)
                        {
                            parentNode.ChildrenNodes.Add(subNode);
                        }
                        else
                        {
                            allNodes.Add(subNode);
                        }
                        index++;
                    }
                }
                else
                {
                    // The best case scenario, create a node with the original mesh
                    newNode = new ENode(nodeInfo.m_sNodeName == null ? nodeInfo.m_sMeshName : nodeInfo.m_sNodeName,
                        parentNode != null ? parentNode : null,
                        nodePos, new float[] { nodeInfo.m_fPivotX, nodeInfo.m_fPivotY, nodeInfo.m_fPivotZ },
                        (float)(nodeRotAx[0] * 57.29577951308232),
                        new float[] { nodeRotAx[1], nodeRotAx[2], nodeRotAx[3] }, nodeScl, newMesh);
                    // A single group, or none, keeps the whole mesh on one node with the full
                    // transform.
                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(newNode);
                    }
                    else
                    {
                        allNodes.Add(newNode);
                    }
                }
            }
            else
            {
                // A node without a usable mesh still carries the transform and pivot, so its
                // children keep their place in the hierarchy.
                newNode = new ENode(nodeInfo.m_sNodeName == null ? nodeInfo.m_sMeshName : nodeInfo.m_sNodeName,
                    parentNode != null ? parentNode : null,
                    nodePos, new float[] { nodeInfo.m_fPivotX, nodeInfo.m_fPivotY, nodeInfo.m_fPivotZ },
                    (float)(nodeRotAx[0] * 57.29577951308232),
                    new float[] { nodeRotAx[1], nodeRotAx[2], nodeRotAx[3] }, nodeScl, newMesh);
                if (parentNode != null)
                {
                    parentNode.ChildrenNodes.Add(newNode);
                }
                else
                {
                    allNodes.Add(newNode);
                }
            }

            // Recursion depth follows the node hierarchy depth; every child receives newNode as
            // its parent.
            foreach (var child in nodeInfo.m_vChildren)
            {
                FillNodes(child, allNodes, allMaterials, newNode);
            }
        }

        //--------------------------------------------------------------------------------
        static void PrepareEMeshInfo(E3DSMesh meshDet, ref uint[] faces, ref double[] points, ref float[] uvs)
        {
            // Prepare information for each mesh case
            int faceCount = 0;
            // Faces are stored as four 16-bit values each: three vertex indices and a flag word.
            // Only the indices are copied, so 8 values give 2 faces and a 6-entry index array; a
            // trailing partial group is dropped by the integer division.
            ushort[] m_aFaces = meshDet.m_aFaces;
            if (m_aFaces != null)
            {
                faceCount = m_aFaces.Length / 4;
            }
            if (faceCount > 0)
            {
                faces = new uint[faceCount * 3];
                for (int i = 0; i < faceCount; i++)
                {
                    faces[(i * 3)] = m_aFaces[i * 4];
                    faces[(i * 3) + 1] = m_aFaces[i * 4 + 1];
                    faces[(i * 3) + 2] = m_aFaces[i * 4 + 2];
                    // hide flag
                    // reserved
                }
            }
            // A mesh's LOCAL COORDINATES SYSTEM is 12 floats, three axes and then the origin. A
            // left-handed system gets its X axis negated before it is used.
            ECoordSystem3D csPivot = new ECoordSystem3D();
            if (meshDet.m_aPivotSystem != null)
            {
                float[] m_aPivotSystem = meshDet.m_aPivotSystem;
                float pivot_axis0_x = m_aPivotSystem[0];
                float pivot_axis0_y = m_aPivotSystem[1];
                float pivot_axis0_z = m_aPivotSystem[2];
                float pivot_axis1_x = m_aPivotSystem[3];
                float pivot_axis1_y = m_aPivotSystem[4];
                float pivot_axis1_z = m_aPivotSystem[5];
                float pivot_axis2_x = m_aPivotSystem[6];
                float pivot_axis2_y = m_aPivotSystem[7];
                float pivot_axis2_z = m_aPivotSystem[8];
                float pivot_origin_x = m_aPivotSystem[9];
                float pivot_origin_y = m_aPivotSystem[10];
                float pivot_origin_z = m_aPivotSystem[11];
                csPivot.X.set(pivot_axis0_x, pivot_axis0_y, pivot_axis0_z);
                csPivot.Y.set(pivot_axis1_x, pivot_axis1_y, pivot_axis1_z);
                csPivot.Z.set(pivot_axis2_x, pivot_axis2_y, pivot_axis2_z);
                csPivot.P.set(pivot_origin_x, pivot_origin_y, pivot_origin_z);
                if (!csPivot.IsRightHanded())
                {
                    csPivot.X *= -1;
                }
            }
            // With no points, or fewer than three floats, points stays unassigned and keeps
            // whatever the caller passed, which is null from FillNodes.
            int pointCount = 0;
            float[] m_aPoints = meshDet.m_aPoints;
            if (m_aPoints != null)
            {
                pointCount = m_aPoints.Length / 3;
            }
            if (pointCount > 0)
            {
                points = new double[pointCount * 3];
                EVector3D inPos = new EVector3D();
                for (int j = 0; j < pointCount; j++)
                {
                    inPos.x = (m_aPoints[j * 3]);
                    inPos.y = (m_aPoints[j * 3 + 1]);
                    inPos.z = (m_aPoints[j * 3 + 2]);
                    // Every vertex is passed through TransformP2C of the pivot system before being
                    // stored as doubles.
                    EVector3D eVector3D = csPivot.TransformP2C(inPos);

                    points[j * 3] = (eVector3D.x);
                    points[j * 3 + 1] = (eVector3D.y);
                    points[j * 3 + 2] = (eVector3D.z);
                }
            }
            float[] m_aUV = meshDet.m_aUV;
            if (m_aUV != null)
            {
                // UVs are copied into a new array, so changes to the mesh's array do not reach the
                // output.
                uvs = new float[m_aUV.Length];
                for (int k = 0; k < m_aUV.Length; k++)
                {
                    uvs[k] = m_aUV[k];
                }
            }
        }

        //--------------------------------------------------------------------------------
        static void ComputeNodeTransformation(E3DSObjectNode nodeInfo, ref float[] pos,
            ref float[] rot, ref float[] scl)
        {
            // Each output is the first keyframe's own array, not a copy. Defaults are a zero
            // position, an all-zero rotation (zero angle, zero axis) and a unit scale.
            if (nodeInfo.m_PositionTrack != null && nodeInfo.m_PositionTrack.m_vKeyFrames.Count > 0)
            {
                // just use the first frame for now
                pos = nodeInfo.m_PositionTrack.m_vKeyFrames[0].m_aValues;
            }
            else
            {
                pos = new float[3];
            }

            if (nodeInfo.m_RotationTrack != null && nodeInfo.m_RotationTrack.m_vKeyFrames.Count > 0)
            {
                rot = nodeInfo.m_RotationTrack.m_vKeyFrames[0].m_aValues;
            }
            else
            {
                rot = new float[4];
            }

            if (nodeInfo.m_ScaleTrack != null && nodeInfo.m_ScaleTrack.m_vKeyFrames.Count > 0)
            {
                scl = nodeInfo.m_ScaleTrack.m_vKeyFrames[0].m_aValues;
            }
            else
            {
                scl = new float[3] { 1, 1, 1 };
            }
        }
        //--------------------------------------------------------------------------------

        public bool Load(string sFilename)
        {
            // The file name is recorded before the open attempt, so it is set even when opening
            // fails.
            FileInfo fi = new FileInfo(sFilename);
            m_sFile = sFilename;
            m_sName = fi.Name;
            bool bOk = true;
            ReadingData rd = null;

            try
            {
                // The constructor catches open errors itself and leaves fs null, in which case no
                // chunks are read and bOk stays true.
                rd = new ReadingData(sFilename);

                if (rd.fs != null)
                {
                    m_nFileSize = rd.fs.Length;
                    Int64 nEndOfFile = m_nFileSize;

                    while (true)
                    {
                        // Reading stops once two bytes or fewer remain; any larger tail is read as
                        // another chunk header.
                        Int64 nDistToEOF = nEndOfFile - rd.fs.Position;
                        if (nDistToEOF <= 2)
                        {
                            break;
                        }

                        long nNextChunk = rd.ReadNextChunk();
                        switch (rd.m_nType)
                        {
                            // Any of these three ids is read as a main container by Load4D4D.
                            case 0x3DAA:
                            case 0x4D4D:
                            case 0xC23D:
                                {
                                    Load4D4D(rd);
                                    break;
                                }
                            // Nothing is read for another top-level id, so ChunkEnd throws unless
                            // the chunk is header-only, and Load then returns false.
                            default:
                                {                                   // unknown chunk
                                }
                                break;
                        }
                        rd.ChunkEnd(nNextChunk);
                    }
                    // Runs only after every chunk is read, because parent links need the complete
                    // set of object nodes.
                    BuildNodesHierarchy();
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file normally never reaches here, since ReadingData catches open
                // errors in its constructor.
                bOk = false;
            }
            catch (Exception)
            {
                // Format mismatches from ChunkEnd and end-of-stream errors from the reader land
                // here. Lists filled before the error are kept.
                bOk = false;
            }
            // Statistics are copied and the streams closed on both success and failure.
            if (rd != null)
            {
                m_Problems = rd.m_Problems;
                rd.Close();
            }
            return bOk;
        }

        /// <summary>
        /// Links object nodes into a tree by id. First, every root is indexed by its node id, with
        /// a later duplicate id replacing an earlier one. Then each node whose parent id is not
        /// 0xffff and is found in the index is moved into its parent's child list.
        /// </summary>
        private void BuildNodesHierarchy()
        {
            Dictionary<ushort, E3DSObjectNode> aNodeIdToNode = new Dictionary<ushort, E3DSObjectNode>();

            for (int i = 0; i < m_vRoots.Count; i++)
            {
                E3DSObjectNode on = m_vRoots[i];
                // Because the index is complete before any move, a child may appear before or
                // after its parent in the file.
                aNodeIdToNode[on.m_nNodeId] = on;
            }
            for (int i = 0; i < m_vRoots.Count; i++)
            {
                E3DSObjectNode on = m_vRoots[i];
                E3DSObjectNode parent = null;
                // With roots A (id 0, parent 0xffff) and B (id 1, parent 0), B is removed and
                // appended to A's children, leaving only A; a parent id that matches no node keeps
                // the node as a root.
                if (on.m_nParentId != 0xffff && aNodeIdToNode.TryGetValue(on.m_nParentId, out parent))
                {
                    m_vRoots.RemoveAt(i);
                    // Steps back so the element that shifted into slot i after RemoveAt is not
                    // skipped.
                    i--;
                    parent.m_vChildren.Add(on);
                }
            }
        }

        /// <summary>
        /// Diagnostics collected while reading: file name, texture lookups, unknown and skipped
        /// chunk ids, skipped byte count and messages.
        /// </summary>
        public class Statistics
        {
            public string fn;
            public List<string> m_vMessages = new List<string>();
            public Dictionary<string, string> m_vTextureFiles = new Dictionary<string, string>(); // key = original, value = the first found
            /// <summary>
            /// Each occurrence is added, so the same id can appear several times and the reported
            /// counts are occurrences, not distinct ids.
            /// </summary>
            public List<ushort> m_vUnknownChunkNames = new List<ushort>();
            public List<ushort> m_vSkippedChunks = new List<ushort>();
            /// <summary>
            /// Sum of the body sizes of every skipped chunk.
            /// </summary>
            public uint m_nSkippedBytes;

            /// <summary>
            /// Builds a multi-line report: the file name, a texture count with one indented line
            /// per texture, then counts of unknown chunks, skipped chunks, skipped bytes and
            /// messages, followed by each message indented by four spaces.
            /// </summary>
            public string getImportStatistics()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(fn);
                sb.AppendLine("Textures: " + m_vTextureFiles.Count.ToString());

                foreach (var tex in m_vTextureFiles)
                {
                    string s = "    " + tex.Key;
                    // A null value is reported as not found, and a differing value as an
                    // alternative file; a texture whose value equals its key gets no note.
                    if (tex.Value == null)
                    {
                        s += " (Not found or not supported)";
                    }
                    else if (tex.Key != tex.Value)
                    {
                        s += " (Not supported or not found, using alternative file " + tex.Value + ")";
                    }
                    sb.AppendLine(s);
                }

                sb.AppendLine("Unknown chunks: " + m_vUnknownChunkNames.Count.ToString());
                sb.AppendLine("Skipped chunks: " + m_vSkippedChunks.Count.ToString());
                sb.AppendLine("Skipped bytes: " + m_nSkippedBytes.ToString());
                sb.AppendLine("Messages: " + m_vMessages.Count.ToString());

                foreach (var m in m_vMessages)
                {
                    sb.AppendLine("    " + m);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Holds the open stream and reader plus the most recent chunk header. m_nType, m_nSize and
        /// m_nEnd are overwritten by every ReadNextChunk, so callers copy m_nEnd before reading
        /// nested chunks.
        /// </summary>
        public class ReadingData
        {
            public FileStream fs;
            public BinaryReader br;
            protected StreamWriter sw;
            /// <summary>
            /// At level 2 or above, ReadNextChunk records unknown ids and grows m_sIndent,
            /// SkipChunk reads its first bytes singly, and ChunkEnd shrinks the indent.
            /// </summary>
            public int m_nDebugOutputLevel = 2;
            public Statistics m_Problems = new Statistics();
            public string m_sIndent;
            public ushort m_nType;
            public uint m_nSize;
            public long m_nEnd;

            /// <summary>
            /// Open failures are caught here and added to the messages; fs and br then stay null,
            /// and Load skips reading.
            /// </summary>
            public ReadingData(string sFilename)
            {
                m_Problems.fn = sFilename;
                try
                {
                    fs = new FileStream(sFilename, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);
                }
                catch (Exception e)
                {
                    m_Problems.m_vMessages.Add(e.Message + ": " + sFilename);
                }
            }

            /// <summary>
            /// Closes the reader, then the stream; either may be null after a failed open.
            /// </summary>
            public void Close()
            {
                if (br != null)
                {
                    br.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }

            /// <summary>
            /// Calls to these DEBUG-conditional methods are removed from non-DEBUG builds. sw stays
            /// null until OpenWriter runs, so WriteLine and Write do nothing before that.
            /// </summary>
            [Conditional("DEBUG")]
            protected void OpenWriter(string sFilename)
            {
                sw = new StreamWriter(new FileStream(sFilename, FileMode.Create));
            }

            [Conditional("DEBUG")]
            protected void CloseWriter()
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            [Conditional("DEBUG")]
            public void WriteLine(string s)
            {
                if (sw != null)
                {
                    sw.WriteLine(s);
                }
            }

            [Conditional("DEBUG")]
            public void Write(string s)
            {
                if (sw != null)
                {
                    sw.Write(s);
                }
            }

            /// <summary>
            /// Reads a 6-byte header (16-bit id, then 32-bit size covering header and body) and
            /// returns the chunk's end. A header at offset 100 with size 20 leaves the position at
            /// 106 and gives an end of 106 + 20 - 6 = 120.
            /// </summary>
            public long ReadNextChunk()
            {
                m_nType = br.ReadUInt16();
                m_nSize = br.ReadUInt32();
                m_nEnd = fs.Position + m_nSize - 6;

                if (m_nDebugOutputLevel >= 2)
                {
                    // log
                    string s = string.Format("{0:x4} ", m_nType);
                    s = s.ToUpperInvariant();
                    if (s_aChunkNames.TryGetValue(m_nType, out string chunkName))
                    {
                        s += chunkName;
                    }
                    else
                    {
                        m_Problems.m_vUnknownChunkNames.Add(m_nType);
                        s += "??";
                    }
                    // Each header read adds four characters of indent, which ChunkEnd removes, so
                    // every ReadNextChunk must be paired with one ChunkEnd.
                    m_sIndent += "    ";
                }

                return m_nEnd;
            }

            /// <summary>
            /// Skips the current chunk's body and records it in the statistics. It must be called
            /// right after ReadNextChunk, because it skips the full body size from wherever the
            /// stream currently is.
            /// </summary>
            public void SkipChunk()
            {
                uint bytesToSkip = m_nSize - 6;
                m_Problems.m_nSkippedBytes += bytesToSkip;
                m_Problems.m_vSkippedChunks.Add(m_nType);

                if (m_nDebugOutputLevel >= 2)
                {
                    // skipping this chunk         
                    int index = 0;
                    // At debug level 2 up to ten bytes are consumed one at a time before the seek.
                    // The total distance moved is still m_nSize - 6, because bytesToSkip is decremented
                    // for each byte read.
                    while (index < 10 && bytesToSkip > 0)
                    {
                        fs.ReadByte();
                        --bytesToSkip;
                        ++index;
                    }
                }

                // Seeks past the bytes not already consumed, leaving the position at the chunk's
                // end.
                fs.Position += bytesToSkip;
            }

            /// <summary>
            /// Pops one indent level, then throws if the position is not exactly the expected end.
            /// Every handler relies on this check to detect a misread layout, which Load catches.
            /// </summary>
            public void ChunkEnd(long nExpectedEndPosition)
            {
                if (m_nDebugOutputLevel >= 2)
                {
                    m_sIndent = m_sIndent.Remove(m_sIndent.Length - 4);
                }

                if (fs.Position != nExpectedEndPosition)
                {
                    throw new Exception("Unexpected 3ds file format!");
                }
            }

            /// <summary>
            /// Reads nNumSingles floats in order; the debug branch only formats up to 36 of them
            /// and does not change the stream.
            /// </summary>
            public float[] ReadSingleArray(int nNumSingles)
            {
                float[] v = new float[nNumSingles];

                int i = 0;
                for (int j = 0; j < nNumSingles; j++)
                {
                    v[i++] = br.ReadSingle();
                }

                if (m_nDebugOutputLevel >= 2)
                {
                    int nShown = 0;
                    for (int j = 0; j < 3; j++)
                    {
                        if (nShown >= v.Length) break;
                        StringBuilder stringBuilder = new StringBuilder();
                        for (int k = 0; k < 12; k++)
                        {
                            if (nShown >= v.Length) break;
                            stringBuilder.Append((k == 0) ? m_sIndent : " ");
                            stringBuilder.Append(v[nShown++]);
                        }
                    }
                }
                return v;
            }

            /// <summary>
            /// Reads nNum 32-bit values in order; nNum zero gives an empty array.
            /// </summary>
            public uint[] ReadUInt32Array(int nNum)
            {
                int j = 0;
                uint[] v = new uint[nNum];
                for (int i = 0; i < nNum; i++)
                {
                    v[j++] = br.ReadUInt32();
                }
                return v;
            }

            public ushort[] ReadUInt16Array(int nNum)
            {
                int j = 0;
                ushort[] v = new ushort[nNum];
                for (int i = 0; i < nNum; i++)
                {
                    v[j++] = br.ReadUInt16();
                }
                return v;
            }

            /// <summary>
            /// These wrappers read one value through the BinaryReader, which uses little-endian
            /// byte order.
            /// </summary>
            public float ReadSingle()
            {
                float f = br.ReadSingle();

                return f;
            }

            public ushort ReadUInt16()
            {
                ushort n = br.ReadUInt16();

                return n;
            }

            public uint ReadUInt32()
            {
                uint n = br.ReadUInt32();

                return n;
            }

            /// <summary>
            /// Reads bytes up to and including a zero byte and maps each byte straight to one char.
            /// A leading zero gives an empty string, and running out of data throws, which ends
            /// Load.
            /// </summary>
            public string ReadString()
            {
                string s = "";
                while (true)
                {
                    char c = (char)br.ReadByte();
                    if (c == 0)
                    {
                        break;
                    }
                    s += c;
                }

                return s;
            }

            /// <summary>
            /// Reads color subchunks until the end of the chunk whose header was read last. Float
            /// colors are kept as they are, while 24-bit colors are scaled by 1/255, so 255 becomes
            /// 1.0 and 128 about 0.502. When there are several, the last one wins; with none, the
            /// result stays black.
            /// </summary>
            public float[] ReadColor()
            {
                long nEnd = m_nEnd;
                float[] aColorRGB = new float[3];

                while (fs.Position < nEnd)
                {
                    long nNextChunk = ReadNextChunk();
                    switch (m_nType)
                    {
                        case 0x0010:
                        case 0x0013:
                            {
                                // COLOR_F
                                aColorRGB[0] = br.ReadSingle();
                                aColorRGB[1] = br.ReadSingle();
                                aColorRGB[2] = br.ReadSingle();
                                break;
                            }
                        case 0x0011:
                        case 0x0012:
                            {
                                // COLOR_24
                                byte r = br.ReadByte();
                                byte g = br.ReadByte();
                                byte b = br.ReadByte();
                                // Division by 255.0f maps byte values onto the 0 to 1 range that
                                // float colors use.
                                aColorRGB[0] = r / 255.0f;
                                aColorRGB[1] = g / 255.0f;
                                aColorRGB[2] = b / 255.0f;
                                break;
                            }
                        default:
                            {
                                SkipChunk();
                                break;
                            }
                    }
                    ChunkEnd(nNextChunk);
                }
                return aColorRGB;
            }

            /// <summary>
            /// Reads exactly one subchunk. A 16-bit percentage is returned as its raw number (50
            /// gives 50.0), a float percentage as stored, and any other chunk is skipped, returning
            /// 1.
            /// </summary>
            public float ReadPercentage()
            {
                long nNextChunk = ReadNextChunk();
                float percentage = 1;
                switch (m_nType)
                {
                    case 0x0030:
                        {
                            // INT_PERCENTAGE
                            percentage = br.ReadUInt16();
                            break;
                        }
                    case 0x0031:
                        {
                            // FLOAT_PERCENTAGE
                            percentage = br.ReadSingle();
                            break;
                        }
                    default:
                        {
                            SkipChunk();
                            break;
                        }
                }
                ChunkEnd(nNextChunk);

                return percentage;
            }

        }

        //--------------------------------------------------------------------------------
        public GObject CreateGeneralObject()
        {
            // Builds the GObject from data already loaded by Load; this method does not read the
            // file itself.
            GObject go = new GObject();
            go.m_sName = m_sName;
            go.m_sFile = m_sFile;
            int i = 0;

            Dictionary<string, GMesh> mesh_key2GMesh = new Dictionary<string, GMesh>();
            Dictionary<string, GMaterial> material_key2GMaterial = new Dictionary<string, GMaterial>();

            // create a gmaterial for every E3DSMaterial
            i = 0;
            // Every material is converted and stored under a unique key, so duplicate names do not
            // collide in the lookup used by the mesh conversion.
            for (; i < m_vMaterials.Count; i++)
            {
                GMaterial gmat = m_vMaterials[i].CreateGeneralMaterial(this);
                string uniqueKey = getUniqueKey(gmat.m_sName, material_key2GMaterial);
                material_key2GMaterial.Add(uniqueKey, gmat);
                go.m_vMaterials.Add(gmat);
            }

            // create a gmesh for every e3dsmesh
            List<GMesh> all_gmeshes = new List<GMesh>();
            // A failure while converting any mesh, including a duplicate mesh name rejected by the
            // Add below, prints a message and makes the method return null.
            try {
                for (i = 0; i < m_vMeshes.Count; i++)
                {
                    GMesh gmesh = m_vMeshes[i].CreateGeneralMesh(material_key2GMaterial);
                    if (gmesh != null)
                    {
                        all_gmeshes.Add(gmesh);
                        // Dictionary.Add throws on a repeated name, and that exception is caught
                        // by the handler below.
                        mesh_key2GMesh.Add(gmesh.Name, gmesh);
                        go.m_vMeshes.Add(gmesh);
                    }
                }
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message + ": Could not load 3D model. Probably because it has not regural format");
                return null;
            }
            // With keyframer roots, only roots for which HoldsMeshes returns true become GNodes.
            if (m_vRoots.Count > 0)
            {
                i = 0;
                for (; i < m_vRoots.Count; i++)
                {
                    if (m_vRoots[i].HoldsMeshes(mesh_key2GMesh))
                    {
                        GNode gnode = m_vRoots[i].CreateGeneralNode(mesh_key2GMesh);
                        go.m_vRoots.Add(gnode);
                    }
                }
            }
            else
            {
                // when 0 roots defined, 
                // then everyroot is an independent mesh
                foreach (GMesh me in all_gmeshes)
                {
                    // Without keyframer roots, each converted mesh becomes its own root node,
                    // named after the mesh.
                    GNode gnode = new GNode();
                    gnode.m_Mesh = me;
                    gnode.m_sMeshName = me.Name;
                    gnode.m_sNodeName = me.Name;
                    go.m_vRoots.Add(gnode);
                }
            }
            // Init runs before SetTheDrawInfoPerGnode, after every material, mesh and root has
            // been added.
            go.Init();
            go.SetTheDrawInfoPerGnode();
            return go;
        }

        /// <summary>
        /// Returns key if unused, otherwise the first of key_1, key_2 and so on not yet in the
        /// dictionary; three materials named Red get Red, Red_1 and Red_2.
        /// </summary>
        private static string getUniqueKey(string key, Dictionary<string, GMaterial> m)
        {
            string uk = key;
            int i = 1;
            while (m.ContainsKey(uk))
            {
                uk = key + "_" + i.ToString();
                ++i;
            }
            return uk;
        }
    }
}
