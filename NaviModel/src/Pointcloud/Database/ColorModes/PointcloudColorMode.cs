using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using SelroNor;
using static Alvetro.Common.PointCloud.OctreeLoader;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    /// <summary>
    /// Base of the ways a database point cloud is coloured. A mode turns the points of an octree
    /// node into RGBA floats (visible points get the mode alpha, hidden ones 0) and calls
    /// refreshColor when one of its settings changes. The delegates and the attribute info are
    /// not serialized; UpdateColorMode copies them from the live mode after loading.
    /// </summary>
    public abstract class PointcloudColorMode : ESerializable
    {
        protected Action refreshColor = () => { };
        protected AttributesInfo attributesInfo;
        /// <summary>Alpha of every visible point, 0..1.</summary>
        public float alpha = 1f;

        protected PointcloudColorMode()
        { }

        protected PointcloudColorMode(Action refreshColor, AttributesInfo attributesInfo)
        {
            this.refreshColor = refreshColor ?? (() => { });
            this.attributesInfo = attributesInfo;
        }

        public AttributesInfo AttributesInfo => attributesInfo;

        /// <summary>The display name of the mode (its DisplayName attribute, e.g. "Solid").</summary>
        public string Name => GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? GetType().Name;

        /// <summary>RGB of selected points (the red the memory point cloud draws its selection in); alpha is kept.</summary>
        protected static readonly float[] SelectedRGB = { 200f / 255f, 20f / 255f, 20f / 255f };

        /// <summary>RGBA array of numPoints opaque white points (used when the mode cannot colour yet).</summary>
        protected static float[] FillArrayWithDefaultWhiteColor(int numPoints)
        {
            float[] colorArray = new float[numPoints * 4];
            for (int i = 0; i < colorArray.Length; i++) colorArray[i] = 1f;
            return colorArray;
        }

        /// <summary>Paints the selected point indices of an RGBA array in the selection colour.</summary>
        protected static void ConsiderSelectedPoints(SortedSet<int> selectedIndices, float[] colorArray)
        {
            if (selectedIndices == null) return;
            foreach (int i in selectedIndices)
            {
                colorArray[i * 4] = SelectedRGB[0];
                colorArray[i * 4 + 1] = SelectedRGB[1];
                colorArray[i * 4 + 2] = SelectedRGB[2];
            }
        }

        public abstract float[] GetPointsRGBA(OcNodeInfo nodeInfo, SortedSet<int> selectedIndices);

        /// <summary>Whether the mode has what it needs to colour points.</summary>
        public virtual bool IsReady() => true;

        /// <summary>Recomputes what the mode derives from the data and redraws.</summary>
        public virtual void Refresh() => refreshColor();

        /// <summary>Takes over the delegates and attribute info of a live mode (they are not serialized).</summary>
        public virtual void UpdateColorMode(PointcloudColorMode colorMode)
        {
            refreshColor = colorMode.refreshColor;
            attributesInfo = colorMode.attributesInfo;
        }

        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        { }

        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeFloat(ref alpha, "alpha", 1f);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        { }

        public string GetTypeName() => GetType().Name;

        public override string ToString() => Name;
    }
}
