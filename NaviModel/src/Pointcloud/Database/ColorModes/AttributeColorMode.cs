/*
 * Colors every point of an octree node by running one chosen attribute through a palette between a
 * lower and an upper bound. Choosing an attribute loads its values through the LoadAttributeValues
 * callback and sets the bounds to the 5% and 95% points of their distribution. It then calls the
 * CloseHistogram callback and refreshColor. Editing either bound keeps them ordered and apart
 * before recoloring. The two callbacks are set only by the full constructor or by UpdateColorMode,
 * so one of those must run before the attribute is changed or Refresh is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using CaltaTec;
using SelroNor;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static Alvetro.Common.PointCloud.OctreeLoader;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    /// <summary>
    /// Palette color mode that maps a single scalar attribute, which may also be the x, y or z
    /// coordinate, onto palette colors.
    /// </summary>
    [DisplayName("Attribute")]
    public class AttributeColorMode : PaletteColorMode
    {
        /// <summary>
        /// Attributes are compared by name only, so assigning another object with the same name
        /// does nothing. The bounds are recomputed before refreshColor runs, so the new colors
        /// already use the new attribute's range.
        /// </summary>
        public EAttribute ColoringAttribute
        {
            get => coloringAttribute;
            set
            {
                if (coloringAttribute == null || coloringAttribute.name != value.name)
                {
                    coloringAttribute = value;
                    AssignMinMaxForColoringAttribute();
                    CloseHistogram();
                    refreshColor();
                }
            }
        }
        /// <summary>
        /// CheckAndApplyLogicalMinMax may change both bounds after the store: setting Min to 10
        /// while Max is 5 leaves Min 5 and Max 10.
        /// </summary>
        public double ColoringAttributeMin
        {
            get => coloringAttributeMin;
            set
            {
                if (coloringAttributeMin != value)
                {
                    coloringAttributeMin = value;
                    CheckAndApplyLogicalMinMax();
                    refreshColor();
                }
            }
        }
        /// <summary>
        /// Same rule as Min: after a swap or nudge, the value read back can differ from the value
        /// just set.
        /// </summary>
        public double ColoringAttributeMax
        {
            get => coloringAttributeMax;
            set
            {
                if (coloringAttributeMax != value)
                {
                    coloringAttributeMax = value;
                    CheckAndApplyLogicalMinMax();
                    refreshColor();
                }
            }
        }
        /// <summary>
        /// The empty-named default keeps IsReady false until a real attribute is assigned.
        /// </summary>
        private EAttribute coloringAttribute = new EAttributeByte("");
        private double coloringAttributeMin;
        private double coloringAttributeMax;
        /// <summary>
        /// Supplied by the owner and invoked whenever the coloring attribute changes.
        /// </summary>
        private Action CloseHistogram;
        /// <summary>
        /// Returns every value of the given attribute; AssignMinMaxForColoringAttribute builds its
        /// histogram from them.
        /// </summary>
        private Func<EAttribute, IEnumerable<double>> LoadAttributeValues;

        public AttributeColorMode()
        { }
        public AttributeColorMode(Action refreshColor, Action closeHistogram, Func<EAttribute, IEnumerable<double>> loadAttributeValues, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        {
            CloseHistogram = closeHistogram;
            LoadAttributeValues = loadAttributeValues;

            // LoadAttributeValues is assigned first because the bounds computation calls it right
            // away.
            InitColoringAttribute();
        }
        private void InitColoringAttribute()
        {
            // Writes the field directly, so construction neither closes the histogram nor triggers
            // a recolor.
            coloringAttribute = attributesInfo.AttributeZ;
            AssignMinMaxForColoringAttribute();
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // Without the attribute list nothing can be offered for selection, so only the base
            // entries are shown.
            if (AttributesInfo == null || AttributesInfo.Attributes_Incl_XYZ == null)
                return;

            dgc.addList(Name, "ColoringAttribute", AttributesInfo.Attributes_Incl_XYZ, "Choose from which attribute should pointcloud get colored");
            dgc.addClass(palette);
            // Coordinate bounds are edited in the XY or Z display unit, while any other attribute
            // is edited as a plain number.
            if (ColoringAttributeIsXY(ColoringAttribute))
            {
                dgc.addDoubleWithXYUnit("Min", nameof(ColoringAttributeMin), 1, "Set the minimum of scalar range");
                dgc.addDoubleWithXYUnit("Max", nameof(ColoringAttributeMax), 1, "Set the maximum of scalar range");
            }
            else if (ColoringAttributeIsZ(ColoringAttribute))
            {
                dgc.addDoubleWithZUnit("Min", nameof(ColoringAttributeMin), 1, "Set the minimum of scalar range");
                dgc.addDoubleWithZUnit("Max", nameof(ColoringAttributeMax), 1, "Set the maximum of scalar range");
            }
            else
            {
                dgc.addDouble("Min", nameof(ColoringAttributeMin), "", 1, "Set the minimum of scalar range");
                dgc.addDouble("Max", nameof(ColoringAttributeMax), "", 1, "Set the maximum of scalar range");
            }
        }

        /// <summary>
        /// Case-insensitive, so "Z" also matches.
        /// </summary>
        private bool ColoringAttributeIsZ(EAttribute attribute)
            => string.Compare(attribute.name, "z", StringComparison.InvariantCultureIgnoreCase) == 0;

        private bool ColoringAttributeIsXY(EAttribute attribute)
          => string.Compare(attribute.name, "x", StringComparison.InvariantCultureIgnoreCase) == 0 ||
             string.Compare(attribute.name, "y", StringComparison.InvariantCultureIgnoreCase) == 0;

        /// <summary>
        /// Examples: Min 7 and Max 2 become 2 and 7; Min 3 and Max 3 become 3 and 3.01, which keeps
        /// the palette range from being zero wide.
        /// </summary>
        private void CheckAndApplyLogicalMinMax()
        {
            // check if Max is smaller than Min:
            if (coloringAttributeMax < coloringAttributeMin)
            {
                double tmp = coloringAttributeMax;
                coloringAttributeMax = coloringAttributeMin;
                coloringAttributeMin = tmp;
            }
            //check if diference between max and min is zero --> artificially add noicse to max:
            if (coloringAttributeMax == coloringAttributeMin)
                coloringAttributeMax += 0.01;
        }
        /// <summary>
        /// Uses the 5% and 95% points of the value distribution rather than the raw extremes, so
        /// outliers do not stretch the palette. Values are taken relative to the first value,
        /// scaled by 1000 and rounded to ints for the histogram, which keeps three decimals:
        /// 12.3456 reads back as 12.346.
        /// </summary>
        private void AssignMinMaxForColoringAttribute()
        {
            IEnumerable<double> values = LoadAttributeValues(ColoringAttribute);

            double precision = 1000;
            Histogram histogram = new Histogram();
            double? offset = null;
            // Trace: the values 100.0 and 100.0123 give an offset of 100 and histogram entries 0
            // and 12.
            foreach (double value in values)
            {
                // A spread beyond about ±2.1 million from the first value overflows the int cast.
                offset = offset ?? value;
                int val = (int)Math.Round(precision * (value - offset.Value));
                histogram.add(val);
            }
            // The offset ?? 0 covers an empty value set, where no offset was ever taken.
            coloringAttributeMin = histogram.getMedian(0.05) / precision + (offset ?? 0);
            coloringAttributeMax = histogram.getMedian(0.95) / precision + (offset ?? 0);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Stores the chosen attribute and the current bounds, not values recomputed from the
            // data.
            ser.SerializeClass(coloringAttribute, "coloringAttribute");
            ser.SerializeDouble(ref coloringAttributeMin, "coloringAttributeMin", coloringAttributeMin);
            ser.SerializeDouble(ref coloringAttributeMax, "coloringAttributeMax", coloringAttributeMax);
        }

        public override float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices)
        {
            // An empty attribute name yields an all-white array sized to the node's point count.
            return IsReady() ? AssignColorArrayFromAttribute(nodeInfo, selectedIndices) : FillArrayWithDefaultWhiteColor(nodeInfo.amountOfPoints);
        }
        private float[] AssignColorArrayFromAttribute(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices = null)
        {
            string attributeName = ColoringAttribute.name;
            Dictionary<string, double[]> nodeAtt = nodeInfo.nodeAttInfo;
            byte[] visibilityFlags = nodeInfo.visibilityFlags;
            int numPoints = nodeInfo.amountOfPoints;
            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;

            // Coordinates are matched by exact name against AttributesInfo.x, y and z. Their
            // values come from the node's easting, northing and depth arrays instead of
            // nodeAttInfo.
            if (attributeName == AttributesInfo.x)
                return GetRGBA(easting, numPoints, visibilityFlags, selectedIndices);
            else if (attributeName == AttributesInfo.y)
                return GetRGBA(northing, numPoints, visibilityFlags, selectedIndices);
            else if (attributeName == AttributesInfo.z)
                return GetRGBA(depth, numPoints, visibilityFlags, selectedIndices);
            else
            {
                // Any other attribute is looked up by its name among the node's per-point
                // attribute arrays.
                var nodeKeyValue = nodeAtt.FirstOrDefault(x => x.Key == attributeName);
                double[] values = nodeKeyValue.Value;

                return GetRGBA(values, numPoints, visibilityFlags, selectedIndices);
            }
        }
        /// <summary>
        /// Produces four floats per point (r, g, b, a), each scaled from 0–255 down to 0–1, with
        /// the palette color chosen from the current Min and Max.
        /// </summary>
        private float[] GetRGBA(double[] values, int numPoints, byte[] visibilityFlags, SortedSet<int> selectedIndices)
        {
            float[] colorArray = new float[numPoints * 4];

            for (int i = 0; i < numPoints; i++)
            {
                Color color = Color.FromArgb(EPaletteUtils.GetPaletteColorFromValue((float)values[i], palette.getColors(), (float)ColoringAttributeMin, (float)ColoringAttributeMax));
                // float[0 - 1] each:
                int cLoc = 4 * i;
                float r = color.R / 255f;
                float g = color.G / 255f;
                float b = color.B / 255f;

                colorArray[cLoc] = r;
                colorArray[cLoc + 1] = g;
                colorArray[cLoc + 2] = b;
                // Point i fills entries 4i to 4i+3, so point 2 uses 8 to 11. A visibility flag of
                // 0 gets the mode's alpha, and any other flag gets 0.
                colorArray[cLoc + 3] = visibilityFlags[i] == 0 ? alpha : 0f;
            }

            // Runs only after every point is filled, so it works on the complete array.
            ConsiderSelectedPoints(selectedIndices, colorArray);

            return colorArray;
        }
        public override bool IsReady()
        {
            // A null attribute or a blank name counts as not ready.
            if (string.IsNullOrWhiteSpace(ColoringAttribute?.name))
                return false;
            return true;
        }
        public override PaletteLegend GetPaletteLegend(string legendName)
        {
            IPalette gdalPalette = palette.getPalette();
            double min = (double)ColoringAttributeMin;
            double max = (double)ColoringAttributeMax;
            // The legend shows the bounds in the current display units, while coloring keeps using
            // the stored values.
            if (ColoringAttributeIsXY(ColoringAttribute))
            {
                min = ColoringAttributeMin * GlobalUnitScheme.GetXYUnitScale();
                max = ColoringAttributeMax * GlobalUnitScheme.GetXYUnitScale();
            }
            else if (ColoringAttributeIsZ(ColoringAttribute))
            {
                min = ColoringAttributeMin * GlobalUnitScheme.GetZUnitScale();
                max = ColoringAttributeMax * GlobalUnitScheme.GetZUnitScale();
            }

            // One label is made per palette color, spread between the scaled bounds.
            List<string> labels = Geometry.calcLabels((double)min, (double)max, gdalPalette.getNumColors());

            return new PaletteLegend(legendName, ColoringAttribute.name, gdalPalette.getColors(), labels, false);
        }
        public override void UpdateColorMode(PointcloudColorMode colorMode)
        {
            base.UpdateColorMode(colorMode);

            // Expects another AttributeColorMode and takes over its callbacks.
            AttributeColorMode copy = colorMode as AttributeColorMode;
            CloseHistogram = copy.CloseHistogram;
            LoadAttributeValues = copy.LoadAttributeValues;
        }
        public override void Refresh()
        {
            // Recomputes the bounds from the data, which replaces any hand-edited Min or Max
            // without passing through CheckAndApplyLogicalMinMax.
            AssignMinMaxForColoringAttribute();
            refreshColor();
        }
    }
}
