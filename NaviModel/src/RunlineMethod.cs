/*
 * Provides x axes measured as KP along a runline. RunlineMethod takes the values, hash, label and
 * formatter from whatever runline getRunline returns, and falls back to the plain DAL behaviour of
 * AxisMethod when it returns null. CurrentRunline follows the data model's active KP provider,
 * while SpecificRunline uses a runline the user picks and saves.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel
{
    abstract class RunlineMethod : AxisMethod
    {
        public abstract Runline.NMRunline getRunline();

        public override System.Collections.Generic.List<double> getAxisValues(System.Collections.Generic.List<EVector3D> v)
        {
            Runline.NMRunline rl = getRunline();
            if (rl == null)
            {
                return base.getAxisValues(v);
            }
            // Each reference point is mapped to its KP on this runline rather than to the distance
            // along the reference itself.
            return rl.GetKP(v);
        }

        /// <summary>
        /// Using the runline's dirty code lets AlongLineGraphNode rebuild its axis values when that
        /// code changes, for instance after the runline is edited.
        /// </summary>
        public override int getHash()
        {
            Runline.NMRunline rl = getRunline();
            if (rl == null)
            {
                return base.getHash();
            }
            return rl.getDirtyCode();
        }

        public override string getLabelX()
        {
            Runline.NMRunline rl = getRunline();
            if (rl == null)
            {
                return base.getLabelX();
            }
            return rl.GetLabel();
        }

        public override numberFormatter getNumberFormater()
        {
            if (getRunline() == null)
            {
                return base.getNumberFormater();
            }
            return new KPUnitFormatter();
        }
    }

    class CurrentRunline : RunlineMethod
    {
        public override Runline.NMRunline getRunline()
        {
            return GlobalSingleton.DataModel.GetKpProvider();
        }

        public override string GetTypeName()
        {
            return "CurrentRunline";
        }

        public override string ToString()
        {
            return "Active Runline";
        }
    }

    class SpecificRunline : RunlineMethod
    {
        NMReference<Runline.NMRunline> runline = new NMReference<Runline.NMRunline>();

        /// <summary>
        /// Only the runline picker is shown, since the base adds nothing.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addReference("Runline", runline, "");
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(runline, "Runline");
        }

        public override Runline.NMRunline getRunline()
        {
            return runline.Target;
        }

        public override string ToString()
        {
            return "Specific Runline";
        }

        public override string GetTypeName()
        {
            return "SpecificRunline";
        }
    }
}
