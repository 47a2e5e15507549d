/*
 * Lets the user pick a single-line polyline from a context menu and sets, as the data model's
 * follow object, a marker that runs back and forth along that line. onToggleFlyMode collects the
 * candidates, and buildContextMenu groups them with getSubItems into one submenu per kind.
 * Choosing an entry runs onFlyItemClick, which builds a FollowObject from the route, registers it
 * with the data model and opens a speed slider. While the slider is open it writes the speed, and
 * closing the slider clears the follow object. The speed lives in a static field, so it is shared
 * by every FollowObject and kept from one flight to the next.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;
using NaviModel.GUI.ContextMenu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    ///     Simple fly mode. Right-click to show up all polylines which can be followed, if there are any.
    /// </summary>
    class FlyMode
    {
        public void onToggleFlyMode()
        {
            // Only collections whose parameters report isSingleLine are offered; an empty result
            // ends here with a warning, so no menu is shown.
            List<ENMSelectable> pl = GlobalSingleton.DataModel.GetPolyLineObjects<ENMSelectable>(delegate (PolylineCollectionParameters x)
            {
                return x.isSingleLine;
            });
            if (!pl.Any())
            {
                EMessageBox.ShowWarning("Nothing to fly along", "Fly mode");
                return;
            }

            EContextMenuStrip smenu = buildContextMenu(pl,onFlyItemClick);

            GlobalSingleton.MF.ShowContextMenu(smenu, Cursor.Position);
        }
        /// <summary>
        /// Builds one submenu per type group, holding only entries whose route is not null, and
        /// drops groups left empty. A "Stop Fly Mode" entry is added while a follow object is set,
        /// and a placeholder entry is added when nothing else was, so the menu never shows empty.
        /// </summary>
        EContextMenuStrip buildContextMenu(List<ENMSelectable> vLines, Action<SubFlyStrip> qonFlyItemClick)
        {
            //separate menu-entries on type and create submenu
            Dictionary<string, List<ENMSelectable>> dlist = getSubItems(vLines);

            EContextMenuStrip smenu = new EContextMenuStrip();


            foreach (string skey in dlist.Keys)
            {
                List<ENMSelectable> lst = dlist[skey];
                EContextMenuItem submenu = new EContextMenuItem(skey);
                foreach (ENMSelectable sel in lst)
                {
                    SubFlyStrip submenuitem = new SubFlyStrip(sel.GetLabel());
                    // vRoute is computed anew on each access, so the null check below and
                    // onFlyItemClick each read and scale the line separately.
                    submenuitem.FlyRoute = new FlyRoutes(sel);

                    if (submenuitem.FlyRoute.vRoute != null)
                    {
                        // The delegate captures the loop-local submenuitem, so each entry's click
                        // passes that entry and its own route.
                        submenuitem.Click = delegate
                        {
                            qonFlyItemClick(submenuitem);
                        };
                        submenu.DropDownItems.Add(submenuitem);

                    }
                }

                if (submenu.DropDownItems.Count > 0)
                {
                    smenu.Items.Add(submenu);
                }

            }

            if (GlobalSingleton.DataModel.getFollowObject() != null)
            {
                EContextMenuItem stop = new EContextMenuItem("Stop Fly Mode");
                stop.Click = delegate
                {
                    GlobalSingleton.DataModel.setFollowObject(null);
                };
                smenu.Items.Add(stop);
            }

            if (smenu.Items.Count == 0)
            {
                smenu.Items.Add(new EContextMenuItem("<no objects to follow>"));
            }


            return smenu;
        }



        /// <summary>
        /// The follow object is set before the slider opens. The slider starts at the shared static
        /// speed cast to int and spans 1 to 500.
        /// </summary>
        void onFlyItemClick(SubFlyStrip sub)
        {
            FollowObject fo = new FollowObject(sub.FlyRoute.vRoute);

            fo.EModel.Name = sub.FlyRoute.ToString();

            GlobalSingleton.DataModel.setFollowObject(fo);

            Alvetro.Utils.SliderWindow sw = new Alvetro.Utils.SliderWindow("Fly Mode Speed", 1, 500, (int)fo.GetSpeed(), true);

            sw.onSliderValueChanged = delegate (int index, int value)
            {
                fo.SetSpeed(value);
            };

            // OK only closes the window; clearing the follow object is left to the onClose handler
            // below.
            sw.onOkClicked += delegate (int index, int value)
            {
                sw.Close();

            };

            sw.onClose += delegate
            {
                GlobalSingleton.DataModel.setFollowObject(null);
            };


            sw.Show(GlobalSingleton.MF);


        }


        private class SubFlyStrip : EContextMenuItem
        {
            public SubFlyStrip(string str) : base(str)
            {
            }

            public FlyRoutes FlyRoute { get;  set; }
        }

        /// <summary>
        /// Wraps a selectable and returns its polyline scaled by 100 on every read, or null when
        /// the selectable has no line.
        /// </summary>
        [DebuggerDisplay("FlyRoutes ( {sName} : {vRoute.Count} Points )")]
        class FlyRoutes
        {
            private ENMSelectable _Sel;

            public List<EVector3D> vRoute
            {
                get
                {
                    List<EVector3D> line = _Sel.getPolylineCollectionLine();


                    if (line == null)
                    {
                        return null;
                    }


                    return Geometry.scale(line, 100);
                }
            }

            public FlyRoutes(ENMSelectable route)
            {
                _Sel = route;
            }


            public override string ToString()
            {
                return _Sel.GetLabel();
            }
        }

        /// <summary>
        ///     Object the camera follows; moves back and forth along the route.
        /// </summary>
        private class FollowObject : ENMSelectable
        {
            private readonly List<EVector3D> m_vPoints;
            /// <summary>
            /// Cumulative Distance from the first point to each point, starting at 0; with segment
            /// distances 5 and 12 it holds 0, 5, 17. PointAlongLine uses it to turn dFlyTime into a
            /// position.
            /// </summary>
            private readonly List<double> m_vTime;
            private double dFlyTime;
            private bool m_bFlyForward = true;
            /// <summary>
            /// Static, so every FollowObject and every later slider see the same speed.
            /// </summary>
            private static double m_dSpeed_cmtick = 1;

            public FollowObject(List<EVector3D> vPoints)
            {
                m_vPoints = vPoints;
                m_vTime = new List<double>();

                double dTime = 0;
                m_vTime.Add(dTime);
                for (int i = 1; i < m_vPoints.Count; i++)
                {
                    dTime += m_vPoints[i - 1].Distance(m_vPoints[i]);
                    m_vTime.Add(dTime);
                }
            }

            /// <summary>
            /// Each call advances dFlyTime by (speed + 20) * camera distance * 8e-05, so a farther
            /// camera moves faster; speed 80 at camera distance 10000 gives 100 * 0.8 = 80 per
            /// call. The position is taken before the direction check. On the call that passes an
            /// end, the overshooting value reaches PointAlongLine once, and the direction flips for
            /// the next call.
            /// </summary>
            public override EVector3D getFollowCenter()
            {
                double dStep = m_dSpeed_cmtick + 20;
                dStep *= GlobalSingleton.glp.Camera.CameraDistance_cm * 8e-05;

                dFlyTime += m_bFlyForward ? dStep : -dStep;

                EVector3D pos = Geometry.PointAlongLine(m_vPoints, m_vTime, dFlyTime);

                if (m_bFlyForward && dFlyTime >= m_vTime.Last())
                {
                    m_bFlyForward = false;
                }

                if (!m_bFlyForward && dFlyTime <= m_vTime.First())
                {
                    m_bFlyForward = true;
                }

                return pos;
            }

            public void SetSpeed(int nSpeed)
            {
                m_dSpeed_cmtick = nSpeed;
            }

            public double GetSpeed()
            {
                return m_dSpeed_cmtick;
            }
        }


        /// <summary>
        /// Groups by exact runtime type, so subclasses of the listed types fall into "Misc". ETrack
        /// and TrackLine share "Track", and PipeTrackerRange and PipetrackerManager share
        /// "PipeTracker".
        /// </summary>
        static Dictionary<string, List<ENMSelectable>> getSubItems(List<ENMSelectable> vLines)
        {
            Dictionary<string, List<ENMSelectable>> ret = new Dictionary<string, List<ENMSelectable>>();

            foreach(ENMSelectable selEnt in vLines)
            {
                string sType = "Misc";
                if (selEnt.GetType() == typeof(ETrack))
                {
                    sType = "Track";
                }

                if (selEnt.GetType() == typeof(TrackLine))
                {
                    sType = "Track";
                }

                if (selEnt.GetType() == typeof(PipeTrackerRange))
                {
                    sType = "PipeTracker";
                }

                if (selEnt.GetType() == typeof(ProjectTree.PipetrackerManager))
                {
                    sType = "PipeTracker";
                }

                if (selEnt.GetType() == typeof(EPipeLine))
                {
                    sType = "Pipe";
                }

                if (selEnt.GetType() == typeof(EFlagLine))
                {
                    sType = "FlagLine";
                }

                if (selEnt.GetType() == typeof(EDigitizedLine))
                {
                    sType = "Digitized Line";
                }

                if (selEnt.GetType() == typeof(Runline.NMRunline))
                {
                    sType = "Runline";
                }

                if (!ret.ContainsKey(sType))
                {
                    ret.Add(sType, new List<ENMSelectable>());
                }

                ret[sType].Add(selEnt);
            }

            return ret;
        }
    }
}
