using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the measures (MeasureObject paths): starts the measure tool, holds
    /// the drawing options of its measures and the last range/bearing a measure published.
    /// </summary>
    public class MeasuresManager : ProjectTreeManager
    {
        public static string savefolder = "Measures";

        /// <summary>Draw the length/bearing texts along the measures.</summary>
        public bool Annotation = true;

        /// <summary>MeasureObject draws its texts directly when set, clustered otherwise.</summary>
        public bool Cluster = false;

        /// <summary>Last point, range (m) and bearing (deg) a measure being drawn published.</summary>
        public EVector3D LastPoint_cm { get; private set; }
        public double LastRange_m { get; private set; }
        public double LastBearing_deg { get; private set; }

        public MeasuresManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "Measures";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>Whether a measure of this folder is being drawn.</summary>
        public bool ToolIsRunning()
        {
            return m_Children.OfType<MeasureObject>().Any(m => m.IsDigitizing);
        }

        /// <summary>The measure command: starts a new measure unless one is being drawn.</summary>
        public void onMeasure()
        {
            if (ToolIsRunning())
                return;
            onStartNewMeasure();
        }

        /// <summary>Adds a new measure to this folder and starts drawing it.</summary>
        public void onStartNewMeasure()
        {
            var measure = new MeasureObject();
            AddChild(measure);
            measure.Measure();
        }

        public void OnPublishLiveData(EVector3D point_cm, double range_m, double bearing_deg)
        {
            LastPoint_cm = point_cm;
            LastRange_m = range_m;
            LastBearing_deg = bearing_deg;
        }
    }
}
