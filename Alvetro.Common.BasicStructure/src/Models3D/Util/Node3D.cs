using System;
using System.Collections.Generic;
using System.IO;

namespace Alvetro.Common.BasicStructure.Models3D.Util
{
    /// <summary>
    /// One node of a 3D model as it is stored in a model database: its counts, bounding box, mesh
    /// arrays, material, hierarchy and the point cloud rows linked to it.
    /// </summary>
    public class Node3D
    {
        public int InternalID { get; set; }
        public string Name { get; set; }
        public int Points { get; set; }
        public int FaceIndices { get; set; }
        public int ChildrenNr { get; set; }
        public float[] MinBB { get; set; }
        public float[] MaxBB { get; set; }
        public double[] Vertices { get; set; }
        public float[] Normals { get; set; }
        public float[] UVs { get; set; }
        public uint[] Faces { get; set; }
        public int MaterialID { get; set; }
        public int[] Children { get; set; }
        public int ParentID { get; set; }
        public int Revision { get; set; }
        /// <summary>Point cloud internal ID and the rows of that cloud that belong to this node.</summary>
        public Dictionary<long, HashSet<int>> PointcloudInternalIDsAndRowsPair { get; set; }

        /// <summary>True when vertices, faces, normals and UVs are all set.</summary>
        public bool IsValid()
        {
            return Vertices != null && Faces != null && Normals != null && UVs != null;
        }

        /// <summary>The array fields as blobs (a missing array gives an empty blob).</summary>
        public NodeHelper SerializeFields()
        {
            return new NodeHelper
            {
                Normals = Pack(Normals),
                UVs = Pack(UVs),
                Faces = Pack(Faces),
                Children = Pack(Children),
                PcInternalIDs = Pack(PointcloudInternalIDsAndRowsPair)
            };
        }

        private static byte[] Pack<T>(T[] values) where T : struct
        {
            if (values == null) return new byte[0];
            var bytes = new byte[Buffer.ByteLength(values)];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static T[] Unpack<T>(byte[] bytes) where T : struct
        {
            var values = new T[bytes.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            Buffer.BlockCopy(bytes, 0, values, 0, Buffer.ByteLength(values));
            return values;
        }

        /// <summary>Entry count, then per entry the cloud ID, its row count and the rows.</summary>
        private static byte[] Pack(Dictionary<long, HashSet<int>> pairs)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(pairs?.Count ?? 0);
                if (pairs != null)
                    foreach (var pair in pairs)
                    {
                        bw.Write(pair.Key);
                        bw.Write(pair.Value.Count);
                        foreach (int row in pair.Value) bw.Write(row);
                    }
                bw.Flush();
                return ms.ToArray();
            }
        }

        public static Dictionary<long, HashSet<int>> Unpack(byte[] bytes)
        {
            using (var br = new BinaryReader(new MemoryStream(bytes)))
            {
                int count = br.ReadInt32();
                var pairs = new Dictionary<long, HashSet<int>>(count);
                for (int i = 0; i < count; i++)
                {
                    long id = br.ReadInt64();
                    int rows = br.ReadInt32();
                    var set = new HashSet<int>();
                    for (int r = 0; r < rows; r++) set.Add(br.ReadInt32());
                    pairs.Add(id, set);
                }
                return pairs;
            }
        }
    }

    /// <summary>A node's array fields serialized for its database row.</summary>
    public class NodeHelper
    {
        public byte[] Normals { get; set; }
        public byte[] UVs { get; set; }
        public byte[] Faces { get; set; }
        public byte[] Children { get; set; }
        public byte[] PcInternalIDs { get; set; }
    }
}
