/*
 * Parses the material, mesh and keyframe-node chunks of a 3DS file, then converts materials and
 * meshes into the general GMaterial and GMesh structures. Each reader is a constructor that takes
 * the shared E3DSFile.ReadingData cursor. It loops over sub-chunks until its parent chunk's end,
 * dispatches on rd.m_nType, and calls rd.ChunkEnd after each sub-chunk; unknown tags go to
 * rd.SkipChunk. Nested readers (material maps, the face list, tracks) are called from inside that
 * loop and use rd.m_nEnd as their own limit, so each parent keeps its end in a local first. Size
 * mismatches and missing textures are added as messages to rd.m_Problems and are not thrown. After
 * parsing, CreateGeneralMaterial and CreateGeneralMesh build the general model, and meshes look up
 * their materials by name in a dictionary the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CaltaTec {
    /// <summary>
    /// Holds one material's values as read from its chunk. Colors default to opaque white, and
    /// every other value stays zero, false or null unless its sub-chunk appears.
    /// </summary>
    class E3DSMaterial {
        // file { aAmbient[RGBA] aDiffuse[RGBA] aSpecular[RGBA] fShininess fshin2pct fshin3pct fTransparency }
        public string m_sName;
        public float[] m_aAmbient = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
        public float[] m_aDiffuse = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
        public float[] m_aSpecular = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
        public bool m_bTwoSize;
        public float m_fShininess;
        public float m_fshin2pct;
        public float m_fshin3pct;
        public float m_ftransparency;
        public float MAT_SELF_ILPCT;
        public float MAT_XPFALL;
        public float MAT_REFBLUR;
        public float MAT_WIRESIZE;
        public bool MAT_XPFALLIN;
        public bool PHONGSOFT;
        public bool MAT_USE_REFBLUR;
        ushort shading;

        /// <summary>
        /// Each map stays null unless its map sub-chunk is present; only m_TextureMap is carried
        /// into the general material.
        /// </summary>
        public E3DSMaterialMap m_TextureMap;
        public E3DSMaterialMap m_SpecularMap;
        public E3DSMaterialMap m_OpacityMap;
        public E3DSMaterialMap m_ReflectionMap;
        public E3DSMaterialMap m_BumpMap;
        public E3DSMaterialMap m_ShineMap;

        /// <summary>
        /// The material chunk's end is copied from rd.m_nEnd before the loop, because the nested
        /// E3DSMaterialMap reader takes rd.m_nEnd as its own limit once ReadNextChunk has opened
        /// the map chunk.
        /// </summary>
        public E3DSMaterial(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                switch (rd.m_nType) {
                    case (ushort)E3DSFile.Tags.MAT_NAME: m_sName = rd.ReadString(); break;
                    case (ushort)E3DSFile.Tags.MAT_AMBIENT: m_aAmbient = rd.ReadColor(); break;
                    case (ushort)E3DSFile.Tags.MAT_DIFFUSE: m_aDiffuse = rd.ReadColor(); break;
                    case (ushort)E3DSFile.Tags.MAT_SPECULAR: m_aSpecular = rd.ReadColor(); break;
                    case (ushort)E3DSFile.Tags.MAT_SHININESS: m_fShininess = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_SHIN2: m_fshin2pct = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_SHIN3: m_fshin3pct = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_TRANSPARENCY: m_ftransparency = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_XPFALL: MAT_XPFALL = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_REFBLUR: MAT_REFBLUR = rd.ReadPercentage(); break;
                    // Flag chunks carry no payload: their presence alone sets the value to true.
                    case (ushort)E3DSFile.Tags.MAT_TWO_SIDE: m_bTwoSize = true; break;
                    case (ushort)E3DSFile.Tags.MAT_SELF_ILPCT: MAT_SELF_ILPCT = rd.ReadPercentage(); break;
                    case (ushort)E3DSFile.Tags.MAT_WIRESIZE: MAT_WIRESIZE = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_XPFALLIN: MAT_XPFALLIN = true; break;
                    case (ushort)E3DSFile.Tags.MAT_PHONGSOFT: PHONGSOFT = true; break;
                    case (ushort)E3DSFile.Tags.MAT_USE_REFBLUR: MAT_USE_REFBLUR = true; break;
                    case (ushort)E3DSFile.Tags.MAT_SHADING: shading = rd.ReadUInt16(); break;
                    case (ushort)E3DSFile.Tags.MAT_TEXMAP: m_TextureMap = new E3DSMaterialMap(rd); break;
                    case (ushort)E3DSFile.Tags.MAT_SPECMAP: m_SpecularMap = new E3DSMaterialMap(rd); break;
                    case (ushort)E3DSFile.Tags.MAT_OPACMAP: m_OpacityMap = new E3DSMaterialMap(rd); break;
                    case (ushort)E3DSFile.Tags.MAT_REFLMAP: m_ReflectionMap = new E3DSMaterialMap(rd); break;
                    case (ushort)E3DSFile.Tags.MAT_BUMPMAP: m_BumpMap = new E3DSMaterialMap(rd); break;
                    // This tag is matched by its number and fills m_ShineMap the same way the
                    // named map cases fill theirs.
                    case 0xA33C: m_ShineMap = new E3DSMaterialMap(rd); break;
                    default: rd.SkipChunk(); break;
                }
                // Runs after every case, skipped tags included, with the end that ReadNextChunk
                // returned for this sub-chunk.
                rd.ChunkEnd(nChunkEnd);
            }
        }
        /// <summary>
        /// Copies the name, only the first three components of each color (index 3 is dropped) and
        /// the shininess. Of the six maps, only the texture map is converted, and f3ds is passed on
        /// so the map can build its path.
        /// </summary>
        public CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterial CreateGeneralMaterial(E3DSFile f3ds) {
            CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterial material = new CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterial();
            material.m_sName = m_sName;
            for (int i = 0; i < 3; i++) {
                material.m_Ambient[i] = m_aAmbient[i];
                material.m_Diffuse[i] = m_aDiffuse[i];
                material.m_Specular[i] = m_aSpecular[i];
            }
            material.m_fShininess = m_fShininess;
            if (m_TextureMap != null) {
                material.m_sTextureName = m_TextureMap.m_sTextureFile;
                material.m_TextureMap = m_TextureMap.CreateGeneralMaterialMap(f3ds);
            }
            return material;
        }
    }

    /// <summary>
    /// Holds one map sub-chunk of a material: the texture file name, resolved against the files
    /// beside the 3DS file, plus tiling, blur, scale, offset, angle and percentage values.
    /// </summary>
    public class E3DSMaterialMap {
        public string m_sTextureFile;
        ushort percentage;
        ushort tiling_flags;
        float blur, uscale, vscale, uoffset, voffset, ang;
        ushort bump_percent;

        /// <summary>
        /// rd.m_nEnd here is the end of the map chunk the parent has just opened, so this loop
        /// stops at the map's end.
        /// </summary>
        public E3DSMaterialMap(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                switch (rd.m_nType) {
                    case (ushort)E3DSFile.Tags.PERCENTAGE_I: percentage = rd.ReadUInt16(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAPNAME: m_sTextureFile = readTextureFileName(rd); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_TILING: tiling_flags = rd.ReadUInt16(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_TEXBLUR: blur = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_USCALE: uscale = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_VSCALE: vscale = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_UOFFSET: uoffset = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_VOFFSET: voffset = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_MAP_ANG: ang = rd.ReadSingle(); break;
                    case (ushort)E3DSFile.Tags.MAT_BUMP_PERCENT: bump_percent = rd.ReadUInt16(); break;
                    default: rd.SkipChunk(); break;
                }
                rd.ChunkEnd(nChunkEnd);
            }
        }

        /// <summary>
        /// Resolves each stored name once. The result, null included, is cached in
        /// rd.m_Problems.m_vTextureFiles under the name from the file, so each missing or replaced
        /// texture adds a message at most once for that dictionary.
        /// </summary>
        string readTextureFileName(E3DSFile.ReadingData rd) {
            string fn = rd.ReadString();
            string check_fn;
            if (rd.m_Problems.m_vTextureFiles.TryGetValue(fn, out check_fn))
                return check_fn; // all found non-existing files we have already checked

            // Candidates are searched in the directory of the stream being read.
            check_fn = findRealfn(Path.GetDirectoryName(rd.fs.Name), fn);

            rd.m_Problems.m_vTextureFiles[fn] = check_fn;
            // A null result or a changed name each add one message; an exact match adds none.
            if (check_fn == null)
                rd.m_Problems.m_vMessages.Add("Texture " + fn + " could not be found, or is not supported.");
            else
                if (check_fn != fn)
                rd.m_Problems.m_vMessages.Add("Texture " + check_fn + " was found as an alternative to " + fn + ", as it was not found or not supported.");

            return check_fn;
        }

        /// <summary>
        /// Returns a name relative to directory, not a full path. A name ending in .tga (any case)
        /// is first changed to .png; then that name is tried, then .png, .bmp and .jpg in that
        /// order. Example: "Wood.TGA" becomes "Wood.png"; if that is absent, Wood.png, Wood.bmp and
        /// Wood.jpg are tried, and null is returned if none exists. Any exception, such as from a
        /// null name, also gives null.
        /// </summary>
        string findRealfn(string directory, string localfn) {
            try {
                if (localfn.ToLower().EndsWith(".tga"))
                    localfn = localfn.Substring(0, localfn.Length - 4) + ".png";

                if (File.Exists(Path.Combine(directory, localfn)))
                    return localfn;

                string[] exts = new string[] { ".png", ".bmp", ".jpg" };

                foreach (string ext in exts) {
                    // ChangeExtension replaces whatever extension the previous pass left, so each
                    // try differs from the last only in its extension.
                    localfn = Path.ChangeExtension(localfn, ext);
                    if (File.Exists(Path.Combine(directory, localfn)))
                        return localfn;
                }
                return null;
            } catch (Exception) {

            }
            return null;
        }
        /// <summary>
        /// The path is the 3DS file's directory, a backslash and the resolved name. If FileInfo has
        /// no directory, ?. yields null, which concatenates as empty, so the path starts with the
        /// backslash; a null texture name leaves the path ending in the backslash.
        /// </summary>
        public CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterialMap CreateGeneralMaterialMap(E3DSFile f3ds) {            
            CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterialMap map = new CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterialMap();
            FileInfo finfo = new FileInfo(f3ds.m_sFile);
            map.m_sTextureFile = finfo.Directory?.ToString() + "\\" +m_sTextureFile;
            return map;
        }
    }

    /// <summary>
    /// Holds the raw arrays of one mesh as stored: points as flat x,y,z triples, UVs as u,v pairs
    /// and faces as four ushorts each, the fourth of which CreateGeneralMesh drops.
    /// </summary>
    public class E3DSMesh {
        public string m_sName;
        public float[] m_aPoints;
        public float[] m_aUV;
        public ushort[] m_aFaces;
        public ushort[] m_aPointFlags;
        public uint[] m_aSmoothing;
        public float[] m_aPivotSystem;
        /// <summary>
        /// Material assignment from the face list: a material name and the indexes of the faces
        /// that use it.
        /// </summary>
        public class MaterialGroup {
            public string m_sMaterialName;
            public int[] m_aFaces;
        }
        public List<MaterialGroup> m_vMaterialGroups;

        /// <summary>
        /// A sub-chunk whose header already reaches its end has no payload; it is passed over
        /// without reading and without calling ChunkEnd.
        /// </summary>
        public E3DSMesh(E3DSFile.ReadingData rd, string sName) {
            int ii = 0, nn = 0;
            m_sName = sName;
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                if (rd.fs.Position != nChunkEnd) {
                    switch (rd.m_nType) {
                        case 0x4110:
                            ushort n = rd.ReadUInt16();
                            // The point count actually used comes from the bytes left in the chunk
                            // at 12 per point (three 4-byte floats), not from the stored count.
                            // Example: 120 bytes left give nn = 10 and 30 floats read; a stored
                            // count of 12 only adds a message.
                            nn = (int)((nChunkEnd - rd.fs.Position) / 12);
                            if (n != nn)
                                rd.m_Problems.m_vMessages.Add("Array size does not match chunk size!");
                            m_aPoints = rd.ReadSingleArray(nn * 3);
                            break;
                        case 0x4120:
                            Load4120(rd);
                            break;
                        case 0x4140:
                            ushort n1 = rd.ReadUInt16(); // muss dasselbe sein wie oben
                            // Same rule at 8 bytes per pair (two floats).
                            nn = (int)((nChunkEnd - rd.fs.Position) / 8);
                            if (n1 != nn)
                                rd.m_Problems.m_vMessages.Add("Array size does not match chunk size!");
                            m_aUV = rd.ReadSingleArray(nn * 2);
                            break;
                        case 0x4160:
                            // Twelve floats in four groups of three; CreateGeneralMesh uses them
                            // as the X, Y and Z axes and the origin P of the mesh's coordinate
                            // system.
                            float[] m = new float[12];
                            ii = 0;
                            for (int i = 0; i < 4; i++) {
                                m[ii++] = rd.br.ReadSingle();
                                m[ii++] = rd.br.ReadSingle();
                                m[ii++] = rd.br.ReadSingle();
                            }
                            m_aPivotSystem = m;
                            break;
                        case (ushort)E3DSFile.Tags.MESH_COLOR:   // I haven't seen any value one here yet
                            // The byte is read and discarded.
                            byte nColor = rd.br.ReadByte();
                            break;
                        case (ushort)E3DSFile.Tags.POINT_FLAG_ARRAY:
                            // A count-prefixed list of ushort point flags, stored as read.
                            ushort nPoints = rd.ReadUInt16();
                            m_aPointFlags = rd.ReadUInt16Array(nPoints);
                            break;
                        default:
                            rd.SkipChunk();
                            break;
                    }
                    rd.ChunkEnd(nChunkEnd);
                }
            }
        }
        /// <summary>
        /// Widens the ushort indexes to int; Array.Copy performs this widening conversion between
        /// primitive types.
        /// </summary>
        int[] asIntArray(ushort[] a) {
            int[] ar = new int[a.Length];
            Array.Copy(a, ar, a.Length);
            return ar;
        }
        /// <summary>
        /// Reads the face list: a ushort face count, then four ushorts per face, then nested
        /// sub-chunks. The chunk's end is read from rd.m_nEnd before any nested ReadNextChunk call
        /// can change it.
        /// </summary>
        protected void Load4120(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            ushort nFaceCount = rd.ReadUInt16();
            m_aFaces = rd.ReadUInt16Array(nFaceCount * 4);
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                switch (rd.m_nType) {
                    case (ushort)E3DSFile.Tags.MSH_MAT_GROUP:
                        MaterialGroup group = new MaterialGroup();
                        group.m_sMaterialName = rd.ReadString();
                        ushort n = rd.ReadUInt16();
                        group.m_aFaces = asIntArray(rd.ReadUInt16Array(n));
                        // A group with no faces is not added, and m_vMaterialGroups stays null
                        // until a non-empty group appears.
                        if (group.m_aFaces.Length == 0) continue;

                        if (m_vMaterialGroups == null)
                            m_vMaterialGroups = new List<MaterialGroup>();
                        m_vMaterialGroups.Add(group);
                        break;
                    case (ushort)E3DSFile.Tags.SMOOTH_GROUP:
                        // One uint per face, using the face count read at the start of this chunk.
                        m_aSmoothing = rd.ReadUInt32Array(nFaceCount);
                        break;
                    default:
                        rd.SkipChunk();
                        break;
                }
                rd.ChunkEnd(nChunkEnd);
            }
        }
        /// <summary>
        /// Converts the raw arrays into a GMesh: faces shrink from four indexes to three, every
        /// point goes through the pivot coordinate system, UVs are copied, and each material group
        /// gets its GMaterial from MaterialMap by name.
        /// </summary>
        public CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh CreateGeneralMesh(Dictionary<string, CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMaterial> MaterialMap) {
            int nFaces = 0;
            if (m_aFaces != null)
                nFaces = m_aFaces.Length / 4;
            int[] aFaces = null;
            if (nFaces > 0) {
                // Example: the stored face 0,1,2,f becomes 0,1,2; two faces turn 8 ushorts into 6
                // ints.
                aFaces = new int[nFaces * 3];
                for (int i = 0; i < nFaces; i++) {
                    aFaces[i * 3] = m_aFaces[i * 4];
                    aFaces[i * 3 + 1] = m_aFaces[i * 4 + 1];
                    aFaces[i * 3 + 2] = m_aFaces[i * 4 + 2];
                }
            }
            // Built even without pivot data, so points always pass through TransformP2C; the
            // default ECoordSystem3D is used when no pivot chunk was read.
            Alvetro.Common.MGeometry.ECoordSystem3D pivotSystem = new Alvetro.Common.MGeometry.ECoordSystem3D();
            if (m_aPivotSystem != null) {
                float[] ps = m_aPivotSystem;
                pivotSystem.X.set(ps[0], ps[1], ps[2]);
                pivotSystem.Y.set(ps[3], ps[4], ps[5]);
                pivotSystem.Z.set(ps[6], ps[7], ps[8]);
                pivotSystem.P.set(ps[9], ps[10], ps[11]);
                // Negating one axis reverses handedness, so axes from the file that are not
                // right-handed are turned into a right-handed system before the points use them.
                if (!pivotSystem.IsRightHanded())
                    pivotSystem.X *= -1;
            }
            int nPoints = 0;
            if (m_aPoints != null)
                nPoints = m_aPoints.Length / 3;
            float[] aPoints = null;
            if (nPoints > 0) {
                aPoints = new float[nPoints * 3];
                // p is reused for every point; only the returned pw is read back.
                Alvetro.Common.MGeometry.EVector3D p = new Alvetro.Common.MGeometry.EVector3D();
                for (int i = 0; i < nPoints; i++) {
                    p.x = m_aPoints[i * 3];
                    p.y = m_aPoints[i * 3 + 1];
                    p.z = m_aPoints[i * 3 + 2];
                    Alvetro.Common.MGeometry.EVector3D pw = pivotSystem.TransformP2C(p);
                    aPoints[i * 3] = (float)pw.x;
                    aPoints[i * 3 + 1] = (float)pw.y;
                    aPoints[i * 3 + 2] = (float)pw.z;
                }
            }

            float[] uv = null;
            // A new array is filled so the GMesh does not share m_aUV with this object.
            if (this.m_aUV != null) {
                uv = new float[this.m_aUV.Length];
                for (int i = 0; i < this.m_aUV.Length; i++) {
                    uv[i] = this.m_aUV[i];
                }
            }
            int[] id = null; // Mesh Id not included here

            CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh mesh = new CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh(m_sName, aPoints, aFaces, uv, null, null);

            // Each group's face array is passed on as the same array, not a copy. A name missing
            // from MaterialMap leaves mg.m_Material null but keeps the name.
            if (m_vMaterialGroups != null) {
                if (mesh.m_vMaterialGroups == null)
                    mesh.m_vMaterialGroups = new List<CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh.MaterialGroup>();
                for (int i = 0; i < m_vMaterialGroups.Count; i++) {
                    CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh.MaterialGroup mg = new CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh.MaterialGroup();
                    mg.m_sMaterialName = m_vMaterialGroups[i].m_sMaterialName;
                    MaterialMap.TryGetValue(m_vMaterialGroups[i].m_sMaterialName, out mg.m_Material);
                    mg.m_vFaces = m_vMaterialGroups[i].m_aFaces;
                    mesh.m_vMaterialGroups.Add(mg);
                }
            }
            return mesh;
        }
    }

    /// <summary>
    /// Base for all keyframe nodes. ReadChunk handles the sub-chunks every node kind shares, and
    /// ReadTrack parses a track of a given width; subclasses run their own chunk loop and pass
    /// every tag they do not handle to ReadChunk.
    /// </summary>
    public class E3DSNode {
        //  Node Header
        public ushort m_nNodeId;
        public string m_sMeshName;
        public string m_sNodeName;
        public ushort m_nFlags1;
        public ushort m_nFlags2;
        public ushort m_nParentId;
        public Track m_PositionTrack;
        public Track m_RollTrack;

        /// <summary>
        /// A track's header values as read, and the keys actually parsed, which can be fewer than
        /// m_nKeys.
        /// </summary>
        public class Track {
            public ushort m_nFlags;
            public uint m_nuk1, m_nuk2;
            public uint m_nKeys;
            public List<KeyFrame> m_vKeyFrames = new List<KeyFrame>();
        }
        public class KeyFrame {
            public uint m_nFrameNumber;
            public ushort m_nFlags;
            public float[] m_aValues;
        }

        /// <summary>
        /// Handles one sub-chunk already opened by the caller, using rd.m_nType; the caller calls
        /// ChunkEnd afterwards.
        /// </summary>
        protected void ReadChunk(E3DSFile.ReadingData rd) {
            switch (rd.m_nType) {
                case (ushort)E3DSFile.Tags.NODE_ID:             m_nNodeId = rd.ReadUInt16(); break;
                // Header order: mesh name, two flag words, then the parent's node id.
                case (ushort)E3DSFile.Tags.NODE_HDR:
                    m_sMeshName = rd.ReadString();
                    m_nFlags1 = rd.br.ReadUInt16();
                    m_nFlags2 = rd.br.ReadUInt16();
                    m_nParentId = rd.br.ReadUInt16();
                    break;
                case 0xB011: m_sNodeName = rd.ReadString(); break;
                // Six floats are read and discarded.
                case 0xB014: {
                        rd.br.ReadSingle();
                        rd.br.ReadSingle();
                        rd.br.ReadSingle();
                        rd.br.ReadSingle();
                        rd.br.ReadSingle();
                        rd.br.ReadSingle();
                        break;
                    }
                case (ushort)E3DSFile.Tags.POS_TRACK_TAG:       m_PositionTrack = ReadTrack(rd, 3); break;
                // This tag is read as a one-float track into m_RollTrack.
                case 0xB024:       m_RollTrack = ReadTrack(rd, 1); break;
                default:
                    rd.SkipChunk();
                    break;
            }
        }

        /// <summary>
        /// Read a track. Either Position, Rotation, Scale or Fov.
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="nNumFloats">Position = 3, Rotation = 4, Scale = 3, Fov = 1</param>
        /// <returns></returns>
        protected Track ReadTrack(E3DSFile.ReadingData rd, int nNumFloats) {
            // The header order is fixed: ushort flags, two uints, then the uint key count.
            Track track = new Track();
            track.m_nFlags = rd.br.ReadUInt16();
            track.m_nuk1 = rd.br.ReadUInt32();
            track.m_nuk2 = rd.br.ReadUInt32();
            track.m_nKeys = rd.br.ReadUInt32();
            long nTrackEnd = rd.m_nEnd;
            for (uint key = 0; key < track.m_nKeys; key++) {
                // Each key needs at least 6 bytes (uint frame, ushort flags) plus 4 per value. If
                // that would pass the track's end, a message is added and parsing stops, keeping
                // the keys read so far.
                if (rd.fs.Position + 6 + 4L * nNumFloats > nTrackEnd) {
                    rd.m_Problems.m_vMessages.Add("Array size does not match chunk size!");
                    break;
                }
                KeyFrame kf = new KeyFrame();
                kf.m_nFrameNumber = rd.br.ReadUInt32();
                kf.m_nFlags = rd.br.ReadUInt16();
                // Each of bits 0 to 4 in the key flags adds one float before the values. Example:
                // flags 0x0003 on a position track give nExtra = 2, so 4 × (2 + 3) = 20 more bytes
                // must fit.
                int nExtra = 0;
                for (int bit = 0; bit < 5; bit++)
                    if ((kf.m_nFlags & (1 << bit)) != 0) nExtra++;
                if (rd.fs.Position + 4L * (nExtra + nNumFloats) > nTrackEnd) {
                    rd.m_Problems.m_vMessages.Add("Array size does not match chunk size!");
                    break;
                }
                kf.m_aValues = new float[nNumFloats];
                // The optional floats are read in bit order and discarded; only the nNumFloats
                // values are kept.
                if ((kf.m_nFlags & 0x0001) != 0) rd.br.ReadSingle();
                if ((kf.m_nFlags & 0x0002) != 0) rd.br.ReadSingle();
                if ((kf.m_nFlags & 0x0004) != 0) rd.br.ReadSingle();
                if ((kf.m_nFlags & 0x0008) != 0) rd.br.ReadSingle();
                if ((kf.m_nFlags & 0x0010) != 0) rd.br.ReadSingle();
                for (int i = 0; i < nNumFloats; i++)
                    kf.m_aValues[i] = rd.br.ReadSingle();
                track.m_vKeyFrames.Add(kf);
            }
            if (rd.m_nDebugOutputLevel >= 2) {
                foreach (KeyFrame kf in track.m_vKeyFrames) {
                    String s = rd.m_sIndent;
                    s += kf.m_nFrameNumber.ToString();
                    s += " ";
                    for (int i = 0; i < nNumFloats; i++) s += kf.m_aValues[i].ToString("N6");
                }
            }
            return track;
        }
    }

    /// <summary>
    /// Light node: a three-float color track on top of the shared node chunks.
    /// </summary>
    public class E3DSLightNode : E3DSNode {
        public Track m_ColorTrack;
        public E3DSLightNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                if (rd.m_nType == (ushort)E3DSFile.Tags.COL_TRACK_TAG)
                    m_ColorTrack = ReadTrack(rd, 3);
                else
                    ReadChunk(rd);
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }

    /// <summary>
    /// Spot light: color (three floats), hotspot and falloff (one float each) tracks on top of the
    /// shared chunks.
    /// </summary>
    public class E3DSSpotLightNode : E3DSNode {
        public Track m_ColorTrack;
        public Track m_HotSpotTrack;
        public Track m_FallOffTrack;
        public E3DSSpotLightNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                switch (rd.m_nType) {
                    case (ushort)E3DSFile.Tags.COL_TRACK_TAG:   m_ColorTrack = ReadTrack(rd, 3); break;
                    case (ushort)E3DSFile.Tags.HOT_TRACK_TAG:   m_HotSpotTrack = ReadTrack(rd, 1); break;
                    case (ushort)E3DSFile.Tags.FALL_TRACK_TAG:  m_FallOffTrack = ReadTrack(rd, 1); break;
                    default:    ReadChunk(rd); break;
                }
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }

    /// <summary>
    /// No chunks of its own; every sub-chunk goes to ReadChunk.
    /// </summary>
    public class E3DSTargetNode : E3DSNode {
        public E3DSTargetNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                ushort nType = rd.m_nType;
                ReadChunk(rd);
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }

    /// <summary>
    /// No chunks of its own; every sub-chunk goes to ReadChunk.
    /// </summary>
    public class E3DSLightTargetNode : E3DSNode {
        public E3DSLightTargetNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                ushort nType = rd.m_nType;
                ReadChunk(rd);
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }

    /// <summary>
    /// Ambient node: a three-float color track on top of the shared chunks.
    /// </summary>
    public class E3DSAmbientNode : E3DSNode {
        public Track m_ColorTrack;
        public E3DSAmbientNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                if (rd.m_nType == (ushort)E3DSFile.Tags.COL_TRACK_TAG)
                    m_ColorTrack = ReadTrack(rd, 3);
                else
                    ReadChunk(rd);
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }

    /// <summary>
    /// Camera node: a one-float FOV track on top of the shared chunks.
    /// </summary>
    public class E3DSCameraNode : E3DSNode {
        public Track m_FovTrack;
        public E3DSCameraNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                if (rd.m_nType == (ushort)E3DSFile.Tags.FOV_TRACK_TAG)
                    m_FovTrack = ReadTrack(rd, 1);
                else
                    ReadChunk(rd);
                rd.ChunkEnd(nChunkEnd);
            }
        }
    }
}
