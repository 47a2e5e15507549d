/*
 * Builds an RGBA float array for a node, with four values from 0 to 1 per point, all set to the
 * chosen colour. The array is then passed to ConsiderSelectedPoints along with the selected
 * indices. The colour is edited through a colour field in the dynamic grid and stored by
 * Serialize, with white as the default. Assigning a new value through SolidColor calls the refresh
 * delegate given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.PointCloud.OctreeLoader;
using SelroNor;
using Alvetro.Common.BasicStructure;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    /// <summary>
    /// Colours every point with one colour. The colour's own alpha is ignored, and the mode alpha
    /// or 0 for hidden points is used instead.
    /// </summary>
    [DisplayName("Solid")]
    public class SolidColorMode : PointcloudColorMode
    {
        public Color SolidColor
        {
            get => solidColor;
            set
            {
                // Redraws only on an actual change, so assigning the same colour costs nothing.
                if (solidColor != value)
                {
                    solidColor = value;
                    refreshColor();
                }
            }
        }
        private Color solidColor = Color.White;

        public SolidColorMode()
        { }
        public SolidColorMode(Action refreshColor, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        { }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // The string "SolidColor" matches the property name of the same name and is not
            // written with nameof, so renaming the property leaves this string stale.
            dgc.addColor(Name, "SolidColor", "Choose a solid color to colorize the pointcloud");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // The field is passed by ref, so a loaded colour is written straight into solidColor
            // without going through the setter, and loading does not redraw.
            ser.SerializeColor(ref solidColor, "solidColor", Color.White);
        }
        public override float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            byte[] visibilityFlags = nodeInfo.visibilityFlags;
            int numPoints = nodeInfo.amountOfPoints;

            return AssignColorArrayFromSolid(numPoints, visibilityFlags, selectedIndices);
        }
        private float[] AssignColorArrayFromSolid(int numPoints, byte[] visibilityFlags, SortedSet<int> selectedIndices = null)
        {
            // The channels are converted once, before the loop, rather than per point. For
            // example, a red of 128 becomes 128 / 255, about 0.502.
            float[] solidColorRGBA = new float[]
            {
                SolidColor.R / 255f,
                SolidColor.G / 255f,
                SolidColor.B / 255f,
                SolidColor.A / 255f
            };

            // A node with zero points gives an empty array. visibilityFlags needs at least
            // numPoints entries, or the loop throws.
            float[] colorArray = new float[numPoints * 4];
            int idx = 0;
            for (int i = 0; i < numPoints; i++)
            {
                colorArray[idx++] = solidColorRGBA[0];
                colorArray[idx++] = solidColorRGBA[1];
                colorArray[idx++] = solidColorRGBA[2];
                // solidColorRGBA[3] is never used. Visibility decides alpha, as in the other
                // modes.
                colorArray[idx++] = visibilityFlags[i] == 0 ? alpha : 0f;
            }

            ConsiderSelectedPoints(selectedIndices, colorArray);

            return colorArray;
        }
    }
}
