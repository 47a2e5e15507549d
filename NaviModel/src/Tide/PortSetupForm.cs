using System;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.Tide
{
    /// <summary>
    /// Dialog that adds a tide port (Tide's "Add port") or edits one (PortList's edit): name,
    /// position, mean sea level, UTC offset, the main harmonic constants (M2, S2, K1, O1 amplitude
    /// and phase), the shallow water corrections (F4, f4, F6, f6) and the Admiralty method with its
    /// constants file. The caller reads the values in FormClosed; AddPort is true when the user
    /// pressed OK.
    /// </summary>
    public class PortSetupForm : AutoForm
    {
        private class Values : AutoForm.Host
        {
            public string name = "New Port";
            public double easting_m, northing_m, meanSeaLevel_m, utcOffset_hours;
            public double[] amplitude_m = new double[4], phase_deg = new double[4];
            public double F4, f4, F6, f6;
            public bool useAdmiralityMethod = true;
            public string admiralityConstantsPath = string.Empty;
            public TideCalculator calculator = new TideCalculator();

            public void ExposeGui(AutoControl.Handler v)
            {
                v.String("Port name", ref name);
                v.DoubleWithXYUnit("Easting", ref easting_m);
                v.DoubleWithXYUnit("Northing", ref northing_m);
                v.DoubleWithZUnit("Mean sea level", ref meanSeaLevel_m);
                v.Double("UTC offset", ref utcOffset_hours, "h");
                for (int i = 0; i < MainConstants.Length; i++)
                {
                    v.DoubleWithZUnit(MainConstants[i] + " amplitude", ref amplitude_m[i]);
                    v.Double(MainConstants[i] + " phase", ref phase_deg[i], "deg");
                }
                v.Double("F4", ref F4);
                v.Double("f4", ref f4, "deg");
                v.Double("F6", ref F6);
                v.Double("f6", ref f6, "deg");
                v.Check("Use Admiralty method", ref useAdmiralityMethod);
                v.File("Admiralty constants", ref admiralityConstantsPath);
            }
        }

        private static readonly string[] MainConstants = { "M2", "S2", "K1", "O1" };

        private readonly Values values;

        /// <summary>For a new port.</summary>
        public PortSetupForm() : this(new Values(), "Add Port") { }

        /// <summary>
        /// For port's values; newPort only decides the caption (editing a port keeps its harmonic
        /// constants beyond the four main ones).
        /// </summary>
        public PortSetupForm(PortList port, bool newPort) : this(FromPort(port), newPort ? "Add Port" : "Edit Port") { }

        private PortSetupForm(Values values, string caption) : base(values, caption)
        {
            this.values = values;
        }

        private static Values FromPort(PortList port)
        {
            var v = new Values
            {
                name = port.EModel.Name,
                easting_m = port.Easting,
                northing_m = port.Northing,
                meanSeaLevel_m = port.MeanSeaLevel,
                utcOffset_hours = port.UTCTimeOffset_hours.TotalHours,
                F4 = port.calc.F4,
                f4 = port.calc.f4,
                F6 = port.calc.F6,
                f6 = port.calc.f6,
                useAdmiralityMethod = port.useAdmiralityMethod,
                admiralityConstantsPath = port.m_sAdmiralityConstantsFile ?? string.Empty,
                calculator = port.calc.Clone(port.calc),
            };
            for (int i = 0; i < MainConstants.Length; i++)
            {
                var c = port.calc.Constants.FirstOrDefault(t => t.Item1 == MainConstants[i]);
                if (c == null) continue;
                v.amplitude_m[i] = c.Item2.Amplitude_m;
                v.phase_deg[i] = c.Item2.Phaseshift_deg;
            }
            return v;
        }

        public bool AddPort => DialogResult == DialogResult.OK;

        public string TextBoxPortName => values.name;

        public double Easting => values.easting_m;

        public double Northing => values.northing_m;

        public double MeanSeaLevel => values.meanSeaLevel_m;

        public double UtcTimeOffset_hours => values.utcOffset_hours;

        public bool useAdmiralityMethod => values.useAdmiralityMethod;

        public string AdmiralityConstantsPath => values.admiralityConstantsPath ?? string.Empty;

        /// <summary>
        /// The calculator of the entered constants: the edited port's calculator (or a new one)
        /// with the main constants and shallow water corrections as entered.
        /// </summary>
        public TideCalculator GetCalculator
        {
            get
            {
                TideCalculator calc = values.calculator;
                for (int i = 0; i < MainConstants.Length; i++)
                {
                    if (values.amplitude_m[i] != 0 || calc.Constants.Any(t => t.Item1 == MainConstants[i]))
                        calc.AddConstant(MainConstants[i], values.amplitude_m[i], values.phase_deg[i]);
                }
                calc.F4 = values.F4;
                calc.f4 = values.f4;
                calc.F6 = values.F6;
                calc.f6 = values.f6;
                calc.meanSealevel = values.meanSeaLevel_m;
                calc.useAdmiralityMethod = values.useAdmiralityMethod;
                return calc;
            }
        }
    }
}
