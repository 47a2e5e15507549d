/*
 * Colors each point from three chosen attributes, one for each of the red, green and blue
 * channels. Each setter recolors only once the other two channels also have names. GetPointsRGBA
 * returns white until all three are set. Each channel is normalized to 0–1: an attribute named
 * "intensity" is scaled by its min–max range, and any other is divided by a scale picked from the
 * attribute's max.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Alvetro.Common.BasicStructure;
using static Alvetro.Common.PointCloud.OctreeLoader;
using SelroNor;
using Alvetro.Common.ESerializer;
using CaltaTec;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    [DisplayName("RGB")]
    public class RGBColorMode : PointcloudColorMode
    {
        public EAttribute Red
        {
            get => red;
            set
            {
                // Compared by name only. A change triggers refreshColor only when Green and Blue
                // are already named, so a half-chosen set never causes a recolor.
                if (red == null || red.name != value.name)
                {
                    red = value;
                    if (!string.IsNullOrWhiteSpace(Green.name) && !string.IsNullOrWhiteSpace(Blue.name))
                        refreshColor();
                }
            }
        }
        public EAttribute Green
        {
            get => green;
            set
            {
                if (green == null || green.name != value.name)
                {
                    green = value;
                    if (!string.IsNullOrWhiteSpace(Red.name) && !string.IsNullOrWhiteSpace(Blue.name))
                        refreshColor();
                }
            }
        }
        public EAttribute Blue
        {
            get => blue;
            set
            {
                if (blue == null || blue.name != value.name)
                {
                    blue = value;
                    if (!string.IsNullOrWhiteSpace(Red.name) && !string.IsNullOrWhiteSpace(Green.name))
                        refreshColor();
                }
            }
        }
        /// <summary>
        /// The empty-named defaults keep IsReady false and GetPointsRGBA white until all three
        /// channels are chosen.
        /// </summary>
        private EAttribute red = new EAttributeByte("");
        private EAttribute green = new EAttributeByte("");
        private EAttribute blue = new EAttributeByte("");

        public RGBColorMode()
        { }
        public RGBColorMode(Action refreshColor, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        { }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            if (AttributesInfo == null || AttributesInfo.Attributes_Incl_XYZ == null)
                return;

            // All three channels choose from the same attribute list, so one attribute may feed
            // several channels.
            dgc.addList("Red", "Red", AttributesInfo.Attributes_Incl_XYZ, "Choose from which attribute should pointcloud get the red color");
            dgc.addList("Green", "Green", AttributesInfo.Attributes_Incl_XYZ, "Choose from which attribute should pointcloud get the green color");
            dgc.addList("Blue", "Blue", AttributesInfo.Attributes_Incl_XYZ, "Choose from which attribute should pointcloud get the blue color");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeClass(red, "red");
            ser.SerializeClass(green, "green");
            ser.SerializeClass(blue, "blue");
        }
        public override float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            // If any channel name is blank, the result is the all-white array.
            if (string.IsNullOrWhiteSpace(Red.name) || string.IsNullOrWhiteSpace(Green.name) || string.IsNullOrWhiteSpace(Blue.name))
                return FillArrayWithDefaultWhiteColor(nodeInfo.amountOfPoints);
            else
                return GetMeCorrectColorArray(nodeInfo, selectedIndices);
        }
        private float[] GetMeCorrectColorArray(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices = null)
        {
            Dictionary<string, double[]> nodeAtt = nodeInfo.nodeAttInfo;
            byte[] visibilityFlags = nodeInfo.visibilityFlags;
            int numPoints = nodeInfo.amountOfPoints;

            float[] colorArray = new float[numPoints * 4];

            // A name missing from the node yields the default pair, whose Key is null; that is
            // checked below.
            var redKeyValue = nodeAtt.FirstOrDefault(x => x.Key == Red.name);
            var greenKeyValue = nodeAtt.FirstOrDefault(x => x.Key == Green.name);
            var blueKeyValue = nodeAtt.FirstOrDefault(x => x.Key == Blue.name);

            //We need to create some clear list to avoid nullPointException. #EAP-1073
            float[] whiteColorArray = FillArrayWithDefaultWhiteColor(numPoints);

            // A channel whose attribute is missing from the node reads its first numPoints values
            // from the white array instead.
            float[] whiteRedColorArray = redKeyValue.Key != null ? ApplyCorrectColor(Red, redKeyValue, numPoints) : whiteColorArray;
            float[] whiteGreenColorArray = greenKeyValue.Key != null ? ApplyCorrectColor(Green, greenKeyValue, numPoints) : whiteColorArray;
            float[] whiteBlueColorArray = blueKeyValue.Key != null ? ApplyCorrectColor(Blue, blueKeyValue, numPoints) : whiteColorArray;

            int idxC = 0;
            for (int i = 0; i < numPoints; i++)
            {
                colorArray[idxC++] = whiteRedColorArray[i];
                colorArray[idxC++] = whiteGreenColorArray[i];
                colorArray[idxC++] = whiteBlueColorArray[i];
                // A visibility flag of 0 gets the mode's alpha, and any other flag gets 0.
                colorArray[idxC++] = visibilityFlags[i] == 0 ? alpha : 0f;
            }

            ConsiderSelectedPoints(selectedIndices, colorArray);

            return colorArray;
        }
        private float[] ApplyCorrectColor(EAttribute attribute, KeyValuePair<string, double[]> attElement, int numPoints)
        {
            float[] procColor = new float[numPoints];
            double[] color = attElement.Value;
            int idx = 0;

            float min = (float)attribute.min;
            float max = (float)attribute.max;

            // Matched by exact, case-sensitive name. Example: min 0, max 4000 and value 1000 give
            // 0.25.
            if (attribute.name == "intensity")
            {
                float range = max - min;
                foreach (double val in color)
                {
                    procColor[idx++] = (float)((val - min) / range);
                }
            }
            else
            {
                foreach (double val in color)
                {
                    // Every other attribute is scaled by the attribute's max alone; its min is not
                    // used.
                    procColor[idx++] = NormalizeColorValue((float)val, max);
                }
            }


            return procColor;
        }
        /// <summary>
        /// Examples: max 1 and v -0.2 give 0; max 255 and v 128 give about 0.502; max 65535 and v
        /// 32768 give about 0.5. A max above 65535 gives 1 for every value.
        /// </summary>
        private float NormalizeColorValue(float v, float max)
        {
            if (max <= 1) // normalcolor = [0.  1]
                return Math.Max(0, v);
            if (max <= 255) // normalcolor = [0.  1]
                return (float)v / 255;
            if (max <= 65535) // normalcolor = [0.  1]
                return (float)v / 65535;
            return 1;
        }
        public override bool IsReady()
        {
            // The null-conditional checks also treat a null attribute as not ready.
            if (string.IsNullOrWhiteSpace(Red?.name) || string.IsNullOrWhiteSpace(Green?.name) || string.IsNullOrWhiteSpace(Blue?.name))
                return false;
            return true;
        }
        /// <summary>
        /// Sets all three fields directly, skipping the name comparison and refreshColor, so the
        /// caller decides when to recolor.
        /// </summary>
        public void UpdateColoringAttributesWithoutRefreshing(EAttribute red, EAttribute green, EAttribute blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }
    }
}
