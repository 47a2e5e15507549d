/*
 * Colours a node by walking its rowInfo entries, each holding a source ID and a point count. Each
 * entry paints a run of consecutive point indices with the fixed colour that GetSourceColor
 * returns for that ID. Alpha comes from the visibility flags, and the finished array is passed to
 * ConsiderSelectedPoints with the selected indices. The mode has no settings of its own: it adds
 * nothing to the base grid entries and does not override Serialize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.PointCloud.OctreeLoader;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;
using SelroNor;
using Alvetro.Common.BasicStructure;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    /// <summary>
    /// Colours points by the source they came from. Sources 1 to 15 have fixed colours, and any
    /// other ID is white.
    /// </summary>
    [DisplayName("Source")]
    public class SourceColorMode : PointcloudColorMode
    {
        public SourceColorMode()
        { }
        public SourceColorMode(Action refreshColor, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        { }

        /// <summary>
        /// Only the base entries are shown, because this mode has nothing for the user to choose.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }
        public override float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            return GetMeSourceColorArray(nodeInfo, selectedIndices);
        }
        private float[] GetMeSourceColorArray(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            byte[] visibilityFlags = nodeInfo.visibilityFlags;
            int numPoints = nodeInfo.amountOfPoints;
            // Only the values are used. The dictionary keys play no part in which indices a run
            // covers.
            Dictionary<int, RowInfo> rowInfo = nodeInfo.rowInfo;
            float[] colorArray = new float[numPoints * 4];

            // Assumes points are stored in contiguous runs per source, in the same order as
            // rowInfo.Values. Each run starts where the previous one ended, for example amounts 3
            // and 2 cover indices 0–2 and 3–4.
            int startIdx = 0;
            foreach (RowInfo rowInfoElement in rowInfo.Values)
            {
                int sourceID = rowInfoElement.sourceID;
                // The colour is looked up once per run rather than once per point.
                Color color = GetSourceColor(sourceID);

                int amountInSourceID = rowInfoElement.amount;

                // Points not covered by any run keep all-zero RGBA, so they are black with alpha
                // 0.
                int endIdx = startIdx + amountInSourceID;
                // The counts in rowInfo must sum to no more than numPoints, because i indexes
                // colorArray and visibilityFlags directly.
                for (int i = startIdx; i < endIdx; i++)
                {
                    colorArray[i * 4] = color.R / 255f;
                    colorArray[i * 4 + 1] = color.G / 255f;
                    colorArray[i * 4 + 2] = color.B / 255f;
                    colorArray[i * 4 + 3] = visibilityFlags[i] == 0 ? alpha : 0f;
                }
                // Advancing startIdx makes each run begin where the last one ended. Without this
                // step, every source would overwrite the points from index 0.
                startIdx += amountInSourceID;
            }
            ConsiderSelectedPoints(selectedIndices, colorArray);

            return colorArray;
        }
        /// <summary>
        /// Each ID from 1 to 15 maps to a different named colour, and none of them is white. Two
        /// sources therefore share a colour only when both fall to the default.
        /// </summary>
        private Color GetSourceColor(int sourceId)
        {
            switch (sourceId)
            {
                case 1:
                    return Color.Blue;
                case 2:
                    return Color.Green;
                case 3:
                    return Color.Purple;
                case 4:
                    return Color.Pink;
                case 5:
                    return Color.LightBlue;
                case 6:
                    return Color.LightGreen;
                case 7:
                    return Color.LightPink;
                case 8:
                    return Color.Brown;
                case 9:
                    return Color.Olive;
                case 10:
                    return Color.Coral;
                case 11:
                    return Color.DarkGreen;
                case 12:
                    return Color.DarkBlue;
                case 13:
                    return Color.DarkMagenta;
                case 14:
                    return Color.Teal;
                case 15:
                    return Color.ForestGreen;
                default:
                    return Color.White;
            }
        }
    }
}
