/*
 * Carries background-draw state: a 33-entry int array, a z value, a BGNode list and GL parameters.
 */
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel.Background
{
    public class BGDrawParams
    {
        public int[] nodesDrawn = new int[33];
        public double z;
        public List<BGNode> prepareList = new List<BGNode>();
        public GLParameters glp;

    }
}
