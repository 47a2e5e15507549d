/*
 * Builds a binary tree of bounding boxes over a list and answers which boxes lie closest to a
 * point or to a line. SetNodeBoxes must run first. It splits the list's index range in halves
 * recursively, and each inner node's box is the union of its two children. FindNearestNodes then
 * walks the tree level by level. It keeps only nodes whose closest possible distance does not
 * exceed the smallest farthest distance seen, and returns the list indices of the surviving
 * leaves, which Box maps back to boxes.
 */
using System.Collections.Generic;
using System;

namespace Alvetro.Common.MGeometry
{
    public class EBoxTree
    {
        /// <summary>
        /// One tree node covering the index range [m_nBeg, m_nBeg + m_nNum) of the shared box list;
        /// a leaf covers exactly one box and has no children.
        /// </summary>
        class Node
        {
            public int m_nBeg;
            public int m_nNum;

            public EBoundingBox m_bb;
            public Node[] m_aChildren;
            public List<EBoundingBox> m_vBoxes;

            public double radius;

            public Node(List<EBoundingBox> vBoxes, int nBeg, int nNum)
            {
                m_vBoxes = vBoxes;
                m_nBeg = nBeg;
                m_nNum = nNum;

                // Ranges of two or more split at nNum / 2: for nBeg = 0 and nNum = 5 the children
                // cover [0, 2) and [2, 5), so the right half gets the extra box when the count is
                // odd.
                if (nNum > 1)
                {
                    m_aChildren = new Node[2];

                    int ibeg = nBeg;
                    int imed = nBeg + nNum / 2;
                    int iend = nBeg + nNum;

                    m_aChildren[0] = new Node(vBoxes, ibeg, imed - ibeg);
                    m_aChildren[1] = new Node(vBoxes, imed, iend - imed);

                    m_bb = new EBoundingBox();
                    m_bb.Add(m_aChildren[0].m_bb);
                    m_bb.Add(m_aChildren[1].m_bb);
                }
                else
                {
                    // A leaf uses the list element itself as its box instead of building a new
                    // one.
                    m_bb = vBoxes[nBeg];
                }

                // Half of Diagonal serves as the radius around the box centre; Candidate widens
                // the centre distance by it to get near and far bounds.
                radius = m_bb.Diagonal() * 0.5;
            }
        }

        /// <summary>
        /// Null until SetNodeBoxes gets a non-empty list; until then queries return an empty list
        /// and Box cannot be used.
        /// </summary>
        Node m_Root;

        public void SetNodeBoxes(List<EBoundingBox> vNodeBoxes)
        {
            if (vNodeBoxes == null || vNodeBoxes.Count == 0)
            {
                // A null or empty list leaves any earlier tree in place.
                return;
            }
            m_Root = new Node(vNodeBoxes, 0, vNodeBoxes.Count);
        }

        public List<int> FindNearestNodes(EVector2D p)
        {
            // The 2D query measures against a line through p along the z axis.
            EVector3D v = new EVector3D(0, 0, 1);
            return FindNearestNodes((EVector3D)p, v);
        }

        public List<int> FindNearestNodes(EVector3D pos, EVector3D ray)
        {
            List<int> aList = new List<int>();
            if (pos == null)
            {
                return aList;
            }
            if (m_Root == null)
            {
                return aList;
            }

            List<Candidate> l0 = new List<Candidate>();
            List<Candidate> l00 = new List<Candidate>();
            Candidate cand = new Candidate();
            cand.SetNode(m_Root, pos, ray);

            l0.Add(cand);

            int nCount = m_Root.m_nNum;
            // Each pass replaces every inner candidate with its two children, then drops
            // candidates that cannot beat the best guaranteed distance; the loop ends after the
            // first pass that finds only leaves.
            while (true)
            {
                bool bRequestClose = true;
                l00.Clear();

                foreach (Candidate c in l0)
                {
                    if (c.node.m_aChildren == null)
                    {
                        l00.Add(c);
                        continue;
                    }

                    bRequestClose = false;
                    Candidate c1 = new Candidate();
                    Candidate c2 = new Candidate();
                    c1.SetNode(c.node.m_aChildren[0], pos, ray);
                    c2.SetNode(c.node.m_aChildren[1], pos, ray);
                    l00.Add(c1);
                    l00.Add(c2);
                }

                // dMin is the smallest upper bound, so some box lies no farther than this, and any
                // candidate whose lower bound exceeds it is pruned. Example: bounds [1, 3] and [4,
                // 5] give dMin 3, and the second is dropped because 4 > 3.
                double dMin = 1e300;
                foreach (Candidate c in l00)
                {
                    if (c.dFar < dMin)
                    {
                        dMin = c.dFar;
                    }
                }

                l0.Clear();

                foreach (Candidate c in l00)
                {
                    // Using <= keeps candidates tied with dMin, so several leaves can be returned.
                    if (c.dNear <= dMin)
                    {
                        l0.Add(c);
                        continue;
                    }
                    nCount -= c.node.m_nNum;
                }

                if (bRequestClose)
                {
                    break;
                }
            }

            foreach (Candidate c in l0)
            {
                // Leaves have m_nNum 1, so m_nBeg is the index of the box in the list passed to
                // SetNodeBoxes.
                aList.Add(c.node.m_nBeg);
            }

            return aList;
        }

        public EBoundingBox Box(int idx)
        {
            return m_Root.m_vBoxes[idx];
        }

        /// <summary>
        /// Pairs a node with the interval [dNear, dFar] of distances from the query, taken as
        /// centre distance minus and plus the node radius.
        /// </summary>
        class Candidate
        {
            public Candidate()
            {
            }

            public Node node;
            public double dNear;
            public double dFar;
            public void SetNode(Node tn, EVector3D p, EVector3D r)
            {
                node = tn;
                EVector3D vCenter = tn.m_bb.Center;
                double radius = tn.radius;
                double dist;
                // A null ray measures to the point itself; otherwise the distance is to the line
                // through p along r.
                if (r == null)
                {
                    dist = vCenter.Distance(p);
                }
                else
                {
                    dist = vCenter.DistanceToLine(p, r);
                }

                dNear = dist - radius;
                dFar = dist + radius;
            }
        }
    }
}
