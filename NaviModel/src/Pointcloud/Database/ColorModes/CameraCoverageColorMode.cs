/*
 * Colors points by camera coverage level. Every point starts with the palette's first color, which
 * stands for no coverage. Each point index listed in camerasVisit then takes the palette color at
 * its coverage count, capped at the last color. Alpha comes from the node's visibility flags, and
 * the legend labels are built from the palette's color count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CaltaTec;
using SelroNor;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.PointCloud.OctreeLoader;
using NaviModel.Ixrario;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    /// <summary>
    /// Palette color mode driven by per-point coverage counts instead of a point attribute.
    /// </summary>
    [DisplayName("Camera Coverage")]
    public class CameraCoverageColorMode : PaletteColorMode
    {
        /// <summary>
        /// Maps a point index within the node to its coverage level. It is filled by the caller,
        /// and its keys must be below the node's point count.
        /// </summary>
        public SortedDictionary<int, short> camerasVisit = new SortedDictionary<int, short>();

        public CameraCoverageColorMode()
        { }
        public CameraCoverageColorMode(Action refreshColor, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        { }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addClass(palette);
        }
        public override float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            return GetMeCameraCoveragColorArray(nodeInfo, selectedIndices);
        }
        private float[] GetMeCameraCoveragColorArray(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            byte[] visibilityFlags = nodeInfo.visibilityFlags;
            int numPoints = nodeInfo.amountOfPoints;
            float[] colorArray = new float[numPoints * 4];

            int[] colors = palette.getColors();
            int amountOfColors = colors.Length;

            // fill noCoverage color:
            Color noCoverage = Color.FromArgb(colors[0]);
            // Alpha is set only in this pass. The coverage pass rewrites only r, g and b, so
            // hidden points stay hidden.
            for (int i = 0; i < numPoints; i++)
            {
                colorArray[i * 4] = noCoverage.R / 255f;
                colorArray[i * 4 + 1] = noCoverage.G / 255f;
                colorArray[i * 4 + 2] = noCoverage.B / 255f;
                colorArray[i * 4 + 3] = visibilityFlags[i] == 0 ? alpha : 0f;
            }
            // fill coverage color (0 = none, 1 = least, ..., n = most):
            if (camerasVisit != null && camerasVisit.Count > 0)
            {
                foreach (int idx in camerasVisit.Keys)
                {
                    Color color = new Color();
                    int camVisitInfoInt = camerasVisit[idx];
                    // With a 5-color palette, a count of 3 picks colors[3] and a count of 7 picks
                    // the last color, colors[4].
                    if (camVisitInfoInt < amountOfColors)
                        color = Color.FromArgb(colors[camVisitInfoInt]);
                    else
                        color = Color.FromArgb(colors[amountOfColors - 1]);

                    colorArray[idx * 4] = color.R / 255f;
                    colorArray[idx * 4 + 1] = color.G / 255f;
                    colorArray[idx * 4 + 2] = color.B / 255f;
                }
            }

            // Applied last, after both passes have filled the array.
            ConsiderSelectedPoints(selectedIndices, colorArray);

            return colorArray;
        }
        public override PaletteLegend GetPaletteLegend(string legendName)
        {
            IPalette gdalPalette = palette.getPalette();
            //Note: Legend is stored with first and last element (no offset) so we need to use theose amount ob colors:
            var legendLabels = Utilities.GetCamCoverageLabels(gdalPalette.getNumColors());

            return new PaletteLegend(legendName, "Camera Coverage", gdalPalette.getColors(), legendLabels, false);
        }
    }
}
