using System;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsD4
{
    // Steps of the D4 tests (D27 saves and edits of a line) beside the window's own.
    static class Steps
    {
        public const double E0 = 500000, N0 = 6200000;

        /// <summary>A digitized line through (E0 + e, N0 + n, z) made as "Create line..." makes one (DM.addDigitizedLine).</summary>
        public static EDigitizedLine Line(string name, params (double e, double n, double z)[] p)
        {
            var w = MainWindow.Instance;
            w.Do(() => MainWindow.DM.addDigitizedLine(p.Select(q => new EVector3D(E0 + q.e, N0 + q.n, q.z)).ToList(), name));
            return w.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == name));
        }

        /// <summary>The line's vertices in metres relative to (E0, N0).</summary>
        public static (double e, double n, double z)[] Points(EDigitizedLine l) =>
            MainWindow.Instance.Do(() => l.m_vPointList_cm.Select(p => (p.x / 100 - E0, p.y / 100 - N0, p.z / 100)).ToArray());
    }
}
