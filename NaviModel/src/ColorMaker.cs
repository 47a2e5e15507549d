/*
 * Defines the colour choices a data object can carry, each able to serialize itself, name itself
 * and show its settings in the auto GUI and the dynamic property grid. The base class holds the
 * shared state: ScalarValue, the linked scalar, and IntensityWorth, a weight. ColorMakerNone has
 * no settings and does nothing in every member. ColorMakerScalar links ScalarValue to a data
 * source through the GUI, the grid or SetIntensity. It saves that link and resets IntensityWorth
 * to 1 when the grid edits the scalar.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;

namespace NaviModel
{
    /// <summary>
    /// Base type for colour choices. ScalarValue is the scalar that Scalar colouring reads.
    /// </summary>
    public abstract class ColorMaker : dynamicGridContent.IPropertyHost, ESerializable
    {
        /// <summary>
        /// Starts at 1; the only other write shown is ColorMakerScalar's reset to 1 after a grid
        /// edit.
        /// </summary>
        public float IntensityWorth = 1;
        /// <summary>
        /// Starts unlinked with value 0 until SetIntensity, the GUI or the grid links it.
        /// </summary>
        public LinkedDouble ScalarValue = new LinkedDouble(0);

        public abstract void Serialize(ESerializer ser);
        public abstract string getColorTypeName();
        public abstract string getColorName();
        public abstract void ExposeGui(SelroNor.AutoControl.Handler v);
        /// <summary>
        /// Copies only the link from ld; ld's own value is not copied.
        /// </summary>
        public void SetIntensity(LinkedDouble ld)
        {
            // Reads ld's Provider and Dataname, so a null ld throws here.
            ScalarValue.setLink(ld.Provider, ld.Dataname);
        }

        /// <summary>
        /// Empty by default; ColorMakerScalar also overrides it with an empty body.
        /// </summary>
        public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        #region dynamicGridContent.IPropertyHost Members
        public virtual string GetTypeName() { return "ColorMaker"; }
        public virtual void GetDynamicGrid(dynamicGridContent dgc) { }
        #endregion
    }

    public class ColorMakerNone : ColorMaker
    {
        public override string getColorTypeName()
        {
            return "None";
        }
        public override string getColorName()
        {
            return "None";
        }

        public override string ToString()
        {
            return "None";
        }

        public override void ExposeGui(AutoControl.Handler v)
        {
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        /// <summary>
        /// ColorMakerNone has no fields, so nothing is written or read.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
        }
    }


    /// <summary>
    /// Colours by a linked scalar, called Intensity in older files.
    /// </summary>
    public class ColorMakerScalar : ColorMaker
    {
        public override void Serialize(ESerializer ser)
        {
            // Stores the scalar's link under this name, falling back to 0.0.
            ser.LinkedDouble(ScalarValue, "Scalar|Intensity", 0.0);
        }

        public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        public override string GetTypeName()
        {
            return "Scalar|ColorByIntensity";
        }

        public override string getColorTypeName()
        {
            return "Scalar";
        }
        public override string getColorName()
        {
            // Null when the scalar is not linked.
            return ScalarValue.Dataname;
        }

        public override String ToString()
        {
            return "Scalar";
        }

        public override void ExposeGui(AutoControl.Handler v)
        {
            v.LinkedDouble("Color", ScalarValue, true);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            var d = dgc.addDoubleLiveDataLinked("Color", ScalarValue, "", "");
            // Only grid edits reset IntensityWorth; ExposeGui edits leave it unchanged.
            d.onChanged += OnIntensityChanged;
        }

        /// <summary>
        /// Any edit of the scalar resets IntensityWorth to 1.
        /// </summary>
        void OnIntensityChanged()
        {
            IntensityWorth = 1.0f;
        }
    }
}
