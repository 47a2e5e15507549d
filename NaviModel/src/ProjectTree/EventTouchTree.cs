/*
 * Builds a two-way split tree of bounding boxes over the visible events so a mouse pick only
 * examines events whose box is near the mouse. The constructor sorts a shared list of event/box
 * wrappers in place and splits it into index ranges, alternating between y and x as the sort axis.
 * collect walks down the tree, skipping any node whose box, widened by a camera-dependent margin,
 * misses the mouse. DrawGL shows the boxes at one chosen depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using CaltaTec;
using NaviModel.Event;

namespace NaviModel.ProjectTree
{
    class EventTouchTree
    {
        /// <summary>
        /// Pairs an event with its bounding box; a null box is replaced by a new EBoundingBox so
        /// the tree can always read one.
        /// </summary>
        class K
        {
            public Event.Event e;
            public EBoundingBox bb;

            public K(NaviModel.Event.Event e)
            {
                this.e = e;
                this.bb = e.GetBoundingBox();
                if (bb == null)
                {
                    bb = new EBoundingBox();
                }
            }

        }
        private TNode root;
        private List<K> v;
       public EventTouchTree(List<NaviModel.Event.Event> events)
        {
            // Only events that are visible and whose parent, cast to ENMSelectable, is also
            // visible enter the tree.
            v= events.Where(e=>e.m_bVisible&&((ENMSelectable)e.m_Parent).m_bVisible).Select(e=>new K(e)).ToList();
            root = new TNode(v, 0, v.Count, 0);
        }

        internal void DrawGL(GLParameters glp)
        {
            // The slider value, from 0 to 10, is rounded to pick the tree depth whose boxes are
            // drawn.
            int debuglevel = (int) Math.Round(GlobalSingleton.DataModel.getSliderValue("Level", 0, 10, 0, false));
            root.DrawGL(glp, debuglevel, 0);
        }

        class TNode
        {
            static sorterx xx = new sorterx();
            static sortery yy = new sortery();
            class sorterx : IComparer<K>
            {
                public int Compare(K a, K b)
                {
                    return a.bb.xmin.CompareTo(b.bb.xmin);
                }

            }
            class sortery : IComparer<K>
            {
                public int Compare(K a, K b)
                {
                    return a.bb.ymin.CompareTo(b.bb.ymin);
                }

            }

            private TNode[] kids;
            private int i0,i1;
            EBoundingBox bb = new EBoundingBox();

            /// <summary>
            /// Covers v[i0..i1). Ranges with more than one element are sorted and split in two.
            /// Leaves, holding zero or one element, take the union of their events' boxes. Children
            /// sort only inside their own sub-ranges, so the indices stored in ancestor nodes stay
            /// valid.
            /// </summary>
            public TNode(List<K> v, int i0, int i1,int level)
            {
                this.i0 = i0;
                this.i1 = i1;
                if(i1-i0>1)
                {
                    IComparer<K> sorter = xx;
                    // Even depths, including the root at depth 0, sort by ymin; odd depths sort by
                    // xmin.
                    if ((level & 1) == 0)
                        sorter = yy;

                    v.Sort(i0, i1 - i0, sorter);
                    int a = i0;
                    // Midpoint split: range 0..5 gives children 0..2 and 2..5, so the right child
                    // gets the extra element.
                    int b = (i0 + i1) / 2;
                    int c = i1;
                    kids = new TNode[2];
                    kids[0] = new TNode(v, a, b, level + 1);
                    kids[1] = new TNode(v, b, c, level + 1);
                    bb.Add(kids[0].bb);
                    bb.Add(kids[1].bb);
                } else
                {
                    for (int i=i0;i<i1;i++)
                    {
                        bb.Add(v[i].bb);
                    }
                }
            }

            internal void collect(GLParameters glp, List<K> v, List<TouchedObject> vto)
            {
                if (!bb.IsValid)
                    return;

                // The box is widened by the camera's LogicSize_cm result for 20 at the box centre,
                // so a pick near an edge still counts.
                double logsz_cm = glp.Camera.LogicSize_cm(20, bb.Center);
                EBoundingBox b = new EBoundingBox(bb);
                b.Inflate(logsz_cm);

                if(glp.Camera.Display2D)
                {
                    if(!b.Contains2D(glp.Camera.MouseRaySource))
                        return;
                }
                else
                {
                    if (!b.Intersects(glp.Camera.MouseRaySource,glp.Camera.MouseRayDirection))
                        return;
                }



                // At a leaf each event is asked for its own touch point; a null result is skipped.
                if(kids==null)
                {
                    for(int i=i0;i<i1;i++)
                    {
                        var to=v[i].e.GetMouseTouchPoint(glp);
                        if(to!=null)
                        {
                            vto.Add(to);
                        }
                    }
                    return;
                }

                for(int i=0;i<kids.Length;i++)
                {
                    kids[i].collect(glp, v, vto);
                }
            }

            internal void DrawGL(GLParameters glp, int drawlevel, int mylevel)
            {

                // A node draws its box only at the requested depth; nodes above it pass the call
                // to their children.
                if(drawlevel==mylevel)
                {
                    glp.DrawBoundingBoxGlobal(bb);
                } else
                {
                    if (kids != null)
                    {
                        foreach(var k in kids)
                            k.DrawGL(glp, drawlevel, mylevel + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Touch points found by the tree walk are appended to uu.
        /// </summary>
        internal List<Event.Event> TouchObjects(GLParameters glp, List<TouchedObject> uu)
        {
            List<NaviModel.Event.Event> hits = new List<Event.Event>();
            root.collect(glp, v, uu);
            return hits;
        }
    }
}
