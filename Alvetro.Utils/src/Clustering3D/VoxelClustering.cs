/*
 * Groups voxels into face-connected clusters while slices arrive one z value at a time through
 * AddImage. Each open Cluster keeps its points plus a contact set holding those points and their
 * six face neighbours. An incoming voxel joins every cluster whose contacts hold it, and those
 * clusters are then merged into one. After each slice, contacts below that slice's z are dropped,
 * and clusters left with none move to the closed list, which getClusters returns ahead of the open
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils.Clustering3D
{
    public class VoxelClustering
    {
        private class Cluster
        {
            public HashSet<Voxel> points = new HashSet<Voxel>();
            public HashSet<Voxel> contacts = new HashSet<Voxel>();
            private class ContactsBox
            {
                public int xmin = int.MaxValue;
                public int xmax = int.MinValue;
                public int ymin = int.MaxValue;
                public int ymax = int.MinValue;
                public int zmin = int.MaxValue;
                public int zmax = int.MinValue;
                public void add(Voxel voxel)
                {
                    if (voxel.x - 1 < xmin) xmin = voxel.x - 1;
                    if (voxel.x + 1 > xmax) xmax = voxel.x + 1;
                    if (voxel.y - 1 < ymin) ymin = voxel.y - 1;
                    if (voxel.y + 1 > ymax) ymax = voxel.y + 1;
                    if (voxel.z - 1 < zmin) zmin = voxel.z - 1;
                    if (voxel.z + 1 > zmax) zmax = voxel.z + 1;
                }
                public bool contains(Voxel v)
                {
                    return xmin <= v.x && v.x <= xmax
                        && ymin <= v.y && v.y <= ymax
                        && zmin <= v.z && v.z <= zmax;
                }

                public void add(ContactsBox b)
                {
                    if (b.xmin < xmin) xmin = b.xmin;
                    if (b.xmax > xmax) xmax = b.xmax;
                    if (b.ymin < ymin) ymin = b.ymin;
                    if (b.ymax > ymax) ymax = b.ymax;
                    if (b.zmin < zmin) zmin = b.zmin;
                    if (b.zmax > zmax) zmax = b.zmax;
                }
            }

            public List<Voxel> getVoxels()
            {
                return points.ToList();
            }

            /// <summary>
            /// Returns false, leaving the cluster unchanged, unless v is already a point or a face
            /// neighbour of one.
            /// </summary>
            public bool add(Voxel v)
            {
                if (contacts.Contains(v))
                {
                    addnow(v);
                    return true;
                }
                return false;
            }

            internal void init(Voxel voxel)
            {
                addnow(voxel);
            }
            /// <summary>
            /// Only the six face neighbours become contacts, not diagonals, so voxels that touch
            /// only at an edge or corner stay in separate clusters.
            /// </summary>
            private void addnow(Voxel voxel)
            {
                points.Add(voxel);
                contacts.Add(voxel);
                contacts.Add(new Voxel((short)(voxel.x - 1), voxel.y, voxel.z));
                contacts.Add(new Voxel((short)(voxel.x + 1), voxel.y, voxel.z));
                contacts.Add(new Voxel(voxel.x, (short)(voxel.y - 1), voxel.z));
                contacts.Add(new Voxel(voxel.x, (short)(voxel.y + 1), voxel.z));
                contacts.Add(new Voxel(voxel.x, voxel.y, voxel.z - 1));
                contacts.Add(new Voxel(voxel.x, voxel.y, voxel.z + 1));
            }

            public void merge(Cluster cluster)
            {
                points.UnionWith(cluster.points);
                contacts.UnionWith(cluster.contacts);
            }
            /// <summary>
            /// Drops contacts with z below the given slice and returns true when none remain. A
            /// voxel at z=4 leaves a contact at z=5, so its cluster survives the pass for slice 5
            /// and closes at slice 6 unless a voxel there joins it.
            /// </summary>
            public bool pop(int z)
            {
                contacts = contacts.Where(k => k.z >= z).ToHashSet();
                return !contacts.Any();
            }
        }

        private List<Cluster> closed = new List<Cluster>();
        private List<Cluster> clusters = new List<Cluster>();

        public VoxelClustering()
        {

        }

        /// <summary>
        /// Only the first voxel's z drives the closing pass, so each call should hold one slice, in
        /// rising z order. A null or empty list returns before closing anything.
        /// </summary>
        public void AddImage(List<Voxel> voxels)
        {
            if (voxels == null || voxels.Count == 0) return;
            var contactswitch = new List<Cluster>();


            foreach (var voxel in voxels)
            {
                contactswitch.Clear();
                foreach (var cluster in clusters)
                {
                    // Every matching cluster takes the voxel, not only the first, so a voxel
                    // touching two clusters bridges them.
                    if (cluster.add(voxel))
                    {
                        contactswitch.Add(cluster);
                    }
                }
                if (contactswitch.Count == 0)
                {
                    var cluster = new Cluster();
                    cluster.init(voxel);
                    clusters.Add(cluster);
                    continue;
                }
                // With [A,B,C], B and then C are merged into A and dropped from the open list,
                // leaving A with the points and contacts of all three.
                for (; contactswitch.Count > 1;)
                {
                    contactswitch[0].merge(contactswitch[1]);
                    clusters.Remove(contactswitch[1]);
                    contactswitch.Remove(contactswitch[1]);
                }
            }
            //close some clusters
            Close(voxels[0].z);
        }
        /// <summary>
        /// i steps back after RemoveAt so that the element shifted into slot i is not skipped.
        /// </summary>
        private void Close(int z)
        {
            for (int i = 0; i < clusters.Count; i++)
            {
                if (clusters[i].pop(z))
                {
                    closed.Add(clusters[i]);
                    clusters.RemoveAt(i--);
                }
            }
        }


        public List<List<Voxel>> getClusters()
        {
            var pointx = new List<List<Voxel>>();
            foreach (var cluster in closed)
            {
                var list = cluster.getVoxels();
                pointx.Add(list);
            }
            foreach (var cluster in clusters)
            {
                var list = cluster.getVoxels();
                pointx.Add(list);
            }
            return pointx;
        }
    }
}
