/*
 * Wraps a Move3Statistics object and an iteration criterion in a node that can be selected and
 * deleted. Its property grid shows every figure as read-only text, and the node serializes both
 * values. NaN means a value is not set: the parameterless constructor uses it, the serializer
 * takes it as the default, and Format prints it as a dash.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Globalization;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Tree node holding the statistics of one network calculation (the Move3Statistics read from
    /// the engine after the run) together with the iteration criterion that the run used.
    /// </summary>
    public class NmMove3Statistics : ENMSelectable
    {
        Move3Statistics _statistics;
        double _iterationCriterion_m;

        /// <summary>
        /// Starts from an empty Move3Statistics, a NaN criterion and the name "Statistics".
        /// </summary>
        public NmMove3Statistics() : this(new Move3Statistics(), double.NaN, "Statistics") { }

        public NmMove3Statistics(Move3Statistics statistics, double iterationCriterion_m, string name)
        {
            _statistics = statistics;
            _iterationCriterion_m = iterationCriterion_m;
            EModel.Name = name;
        }

        /// <summary>
        /// Returns the held instance itself, so a caller that changes it also changes what this
        /// node's grid shows.
        /// </summary>
        public Move3Statistics GetStatistics() { return _statistics; }

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName()
        {
            return "NmMove3Statistics";
        }

        public override bool canBeDeleted() { return true; }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The base entries are added first, so they come before the statistics rows.
            base.GetDynamicGrid(dgc);
            // Counts and the computation type go through plain ToString, while every double goes
            // through Format so that it looks the same in every culture.
            dgc.addStringReadOnly("Computation", _statistics.ComputationType.ToString());
            dgc.addStringReadOnly("Observations", _statistics.Observations.ToString());
            dgc.addStringReadOnly("Unknowns", _statistics.Unknowns.ToString());
            dgc.addStringReadOnly("Degrees of freedom", _statistics.DegreesOfFreedom.ToString());
            dgc.addStringReadOnly("Iterations", _statistics.Iterations.ToString());
            dgc.addStringReadOnly("Max correction last iteration", Format(_statistics.IterationsMaxCorrection));
            // The criterion is not part of Move3Statistics; it comes from the constructor or from
            // serialization.
            dgc.addStringReadOnly("Iteration criterion", Format(_iterationCriterion_m));
            dgc.addStringReadOnly("F-test", Format(_statistics.FTest));
            dgc.addStringReadOnly("Critical value F-test", Format(_statistics.CriticalValueFTest));
            dgc.addStringReadOnly("Critical value W-test", Format(_statistics.CriticalValueWTest));
            dgc.addStringReadOnly("Critical value T-test 2D", Format(_statistics.CriticalValueTTest2D));
            dgc.addStringReadOnly("Critical value T-test 3D", Format(_statistics.CriticalValueTTest3D));
            dgc.addStringReadOnly("Alpha", Format(_statistics.Alpha));
            dgc.addStringReadOnly("Alpha 2D", Format(_statistics.Alpha2D));
            dgc.addStringReadOnly("Alpha 3D", Format(_statistics.Alpha3D));
        }

        static string Format(double value)
        {
            // The pattern keeps at most four decimals and drops trailing zeros, with a dot as
            // separator: 1.23456 becomes "1.2346", 2.5 becomes "2.5", and NaN becomes "-".
            return double.IsNaN(value) ? "-" : value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Passed by ref so the serializer can assign the field; NaN is the default value given
            // for it.
            ser.SerializeDouble(ref _iterationCriterion_m, "IterationCriterion", double.NaN);
            // The statistics are passed without ref, so the serializer can only act on the
            // existing instance and can never replace the field.
            ser.SerializeSerializable(_statistics, "Statistics");
        }
    }
}
