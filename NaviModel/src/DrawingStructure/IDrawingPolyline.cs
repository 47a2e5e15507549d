/*
 * Contract for a drawable set of 3D polylines: point lists in centimetres, colour, thickness, dash
 * style and the owning selectable. Its settings are exchanged through polyline collection
 * parameters, and it can report a bounding box.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using CaltaTec;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.MGeometry;

namespace NaviModel.DrawingStructure
{
    public interface IDrawingPolyline
    {
        List<double[]> all3DPoints_cm { get; set; }

        Color color { get; set; }

        float Thickness { get; set; }

        bool Dashed { get; set; }

        ENMSelectable MyParent { get; set; }

        List<double[]> GetALL3DPoints_cm();
        Color GetColor();
        float GetThickness();

        void SetAllLines(List<double[]> newAllLines);

        void GetPolylineCollectionParameters(PolylineCollectionParameters pcp, string name);

        /// <summary>
        /// Takes edited lines keyed by string, together with this polyline's name.
        /// </summary>
        void ApplyChanges(ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified, string name);

        EBoundingBox GetBoundingBox();
    }
}
