/*
 * Holds four integer dimensions, A to D, for a buoy. They can be edited through the GUI handler,
 * are shown read-only in the dynamic grid, and are saved as a Dimension element with one child per
 * value. Deserialize overwrites all four from that element, and ToString joins them with commas.
 */
using System.Xml.Linq;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.Perio.Buoy_Information
{
    internal class BuoyDimension
    {
        private const string xmlDimensionA = "Dimension_A";
        private const string xmlDimensionB = "Dimension_B";
        private const string xmlDimensionC = "Dimension_C";
        private const string xmlDimensionD = "Dimension_D";

        /// <summary>
        /// Public fields rather than properties, because ExposeGui passes them by ref to the
        /// handler.
        /// </summary>
        public int A, B, C, D;

        /// <summary>
        /// int.Parse throws on text that is not a whole number, so all four strings must parse
        /// before any field is set.
        /// </summary>
        public BuoyDimension(string dimensionA, string dimensionB, string dimensionC, string dimensionD)
            : this(int.Parse(dimensionA), int.Parse(dimensionB), int.Parse(dimensionC), int.Parse(dimensionD))
        {
        }

        public BuoyDimension(int dimensionA, int dimensionB, int dimensionC, int dimensionD)
        {
            A = dimensionA;
            B = dimensionB;
            C = dimensionC;
            D = dimensionD;
        }

        /// <summary>
        /// Leaves all four values at zero; it is used before Deserialize fills them in.
        /// </summary>
        public BuoyDimension()
        {
        }

        public void ExposeGui(Handler handler)
        {
            handler.Int("Dimension A", ref A); 
            handler.Int("Dimension B", ref B); 
            handler.Int("Dimension C", ref C); 
            handler.Int("Dimension D", ref D);
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addInt("Dimension A", nameof(A), "", 1, "Dimension A").setReadOnly(true);
            dgc.addInt("Dimension B", nameof(B), "", 1, "Dimension B").setReadOnly(true);
            dgc.addInt("Dimension C", nameof(C), "", 1, "Dimension C").setReadOnly(true);
            dgc.addInt("Dimension D", nameof(D), "", 1, "Dimension D").setReadOnly(true);
            DynamicClientObject.RestoreClientObject(dgc);
        }

        public XElement Serialize()
        {
            return new XElement("Dimension",
                new XElement(xmlDimensionA, A),
                new XElement(xmlDimensionB, B),
                new XElement(xmlDimensionC, C),
                new XElement(xmlDimensionD, D)
            );
        }

        public void Deserialize(XElement dimensionRoot)
        {
            // Each child element must be present and hold an integer; otherwise the lookup or
            // parse throws and the remaining fields keep their old values.
            A = int.Parse(dimensionRoot.Element(xmlDimensionA).Value);
            B = int.Parse(dimensionRoot.Element(xmlDimensionB).Value);
            C = int.Parse(dimensionRoot.Element(xmlDimensionC).Value);
            D = int.Parse(dimensionRoot.Element(xmlDimensionD).Value);
        }

        public override string ToString()
        {
            // For example A=5, B=3, C=2, D=2 gives the text 5,3,2,2.
            return $"{A},{B},{C},{D}";
        }
    }
}
