/*
 * Tail buoy node that carries a connection status and a chain of birds. The status feeds the
 * tree-node bulb and the property grid, and birds are child selectables drawn as a connected line
 * in child order. UpdateTailBuoy converts a centimetre polyline to metres, moving existing links
 * or appending birds for extra points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelroNor;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class TailBuoy : ENMSelectable
    {
        private NaviPac.NaviPacConnectionObject.NP_Status _status;

        public void SetStatus(NaviPac.NaviPacConnectionObject.NP_Status s)
        {
            _status = s;
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            // Any status other than NP_ALLOK shows a red bulb labelled with the status name.
            if (_status != NaviPac.NaviPacConnectionObject.NP_Status.NP_ALLOK)
                tni.status_bulps.Add(StatusBulbs.Type.RED, _status.ToString());


            base.GetTreeNodeInfo(tni);
        }

        private eGLLineStyle _lineStyle = new eGLLineStyle("", Color.Yellow, 0xFFFF, 1);

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addStringReadOnly("Status", _status.ToString());
            dgc.addClass(_lineStyle);
        }

        public void AddBird(EVector3D pos_m)
        {
            // The name uses the current bird count, so the first bird is Bird 0 and the second is
            // Bird 1.
            int cnt = getSelectables<Bird>().Count;
            Bird bird = new Bird(string.Format("Bird {0}", cnt), pos_m)
            {
                ShowName = false
            };
            AddChild(bird);
        }

        /// <summary>
        /// Draws the towed line from bird to bird in their order; the birds draw themselves as
        /// children.
        /// </summary>
        public void DrawBirds(CaltaTec.GLParameters glp)
        {
            var birds = getSelectables<Bird>();
            // Starting at 1 joins each bird to its predecessor, so zero or one bird draws nothing.
            for (int i = 1; i < birds.Count; i++)
                glp.DrawLine(birds[i - 1].GetCenterPositionENZ_cm(), birds[i].GetCenterPositionENZ_cm(), Color.Yellow, 1);
        }

        public void UpdateTailBuoy(List<EVector3D> polyPoints_cm)
        {
            Vessel vessel = getParent<Vessel>();
            var centerLevelerPosition = vessel.GetCenterPositionENZ_cm();

            var links = getSelectables<E3DLink>();

            for (int i = 0; i < polyPoints_cm.Count; i++)
            {
                // Converts centimetres to metres, so 250 cm becomes 2.5 m.
                EVector3D v_m = polyPoints_cm[i] * 0.01;
                // Point i moves link i when that link exists, and each point beyond the link count
                // adds a new bird instead.
                if (i >= 0 && links.Count > i)
                {
                    links[i].SetPosition(v_m);
                }
                else AddBird(v_m);
            }
        }
    }
}
