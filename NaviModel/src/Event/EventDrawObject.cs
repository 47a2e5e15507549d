/*
 * Contracts around events. Drawable objects render with GL parameters and report a name. Builders
 * accept creation points in centimetres and tell whether building can end. Data sources load and
 * save events, and shapes expose absolute outline points.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using CaltaTec;
using static SelroNor.AutoControl;
using SelroNor;

namespace NaviModel.Event
{
    public interface EventDrawObject
    {
        void DrawGL(CaltaTec.GLParameters glp);
        string GetName();
    }

    public interface IEventBuilder
    {
        bool AddCreationPoint_cm(EVector3D p_cm);
        bool canEnd();
    }

    public interface IEventDataSource
    {
        void LoadEvents(ENMSelectable em);
        void SaveEvents(EventCollection ec);
    }

    public interface IShapeGeometry
    {
        List<EVector3D> getShape_abs_cm();
    }
}
