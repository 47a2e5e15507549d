using System;
using System.Collections.Generic;
using SelroNor;
using static SelroNor.AutoForm;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Settings of the profile analyser's pipe (circle fit) calculation, edited straight into the
    /// calculation setup: how the pipe is found (the low-high-low filter over sections of points,
    /// a polynomial, or a single data point), the pipe diameter, the zone around the found point
    /// whose data points are used, their filter and thickness, and how the pipe is placed. These
    /// are the settings the created pipe's creation info lists. The survey's opacity at opening is
    /// kept so the handler can restore it when the dialog closes.
    /// </summary>
    class CircleFitDialog : Host
    {
        private static readonly CrossBeamCalculationSetup.PipeFindMethod[] methods =
        {
            CrossBeamCalculationSetup.PipeFindMethod.LowHighLow,
            CrossBeamCalculationSetup.PipeFindMethod.Polynomial,
            CrossBeamCalculationSetup.PipeFindMethod.Point,
        };

        private CrossBeamCalculationSetup setup;
        private Func<IEnumerable<Profile>> profileSubset;
        private EProfile profile;
        public double _origOpacity;

        public CircleFitDialog(Func<IEnumerable<Profile>> profileSubset, ref CrossBeamCalculationSetup setup, EProfile profile)
        {
            this.setup = setup;
            this.profileSubset = profileSubset;
            this.profile = profile;
            _origOpacity = GlobalSingleton.DataModel.getSelectable<DBSurvey>()?.m_dOpacity ?? 1.0;
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            if (setup == null) return;

            int method = Math.Max(0, Array.IndexOf(methods, setup.PipeFindType));
            v.Radio("Method", ref method, new[] { "Low-high-low sections", "Polynomial", "Single data point" });
            setup.PipeFindType = methods[method];

            double diameter_m = setup.minPipeRadius_cm * 2 * 0.01;
            v.DoubleWithXYUnit("Pipe diameter", ref diameter_m);
            setup.minPipeRadius_cm = diameter_m * 100 * 0.5;

            if (setup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.LowHighLow)
            {
                int points = setup.numberOfPoints;
                v.Int("Data points within a section", ref points, "", 1, points > 0 ? null : "At least one point");
                setup.numberOfPoints = points;
            }
            if (setup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.Polynomial)
            {
                int degree = setup.polynomialDegree;
                v.Int("Polynomial degree", ref degree, "", 1, degree > 0 ? null : "At least degree one");
                setup.polynomialDegree = degree;
                int onTop = setup.placePipeOnTopPoint ? 0 : 1;
                v.Radio("Pipe point zone location", ref onTop, new[] { "Highest point on the polynomial", "Lowest point on the polynomial" });
                setup.placePipeOnTopPoint = onTop == 0;
            }
            if (setup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.Point)
            {
                int extremum = setup.usePolynomialExtremum;
                v.Radio("Pipe point zone location", ref extremum, new[] { "Highest data point", "Lowest data point" });
                setup.usePolynomialExtremum = extremum;
            }

            int zone = setup.SelectionZone;
            v.Int("Pipe point zone width", ref zone, "% of diameter", 1, zone > 0 ? null : "Must be positive");
            setup.SelectionZone = zone;

            bool filter = setup.useBestEsitmatedCirclePoints;
            v.Check("Pipe point filter", ref filter);
            setup.useBestEsitmatedCirclePoints = filter;

            double threshold_m = setup.Pipepointadjoining * 0.01;
            v.DoubleWithXYUnit("Threshold", ref threshold_m);
            setup.Pipepointadjoining = threshold_m * 100;

            double thickness_m = setup.PipeDiameterSelectionZone * 0.01;
            v.DoubleWithXYUnit("Thickness", ref thickness_m);
            setup.PipeDiameterSelectionZone = thickness_m * 100;

            int placement = Math.Max(0, Math.Min(2, setup.CircleFitType));
            v.Radio("Pipe placement", ref placement, new[] { "Fixed pipe diameter", "LSQ estimated pipe diameter", "Highest pipe point" });
            setup.CircleFitType = placement;
        }

        /// <summary>
        /// Ends the dialog's part in the calculation: the setup, profiles and profile view are let go.
        /// </summary>
        public void Kill()
        {
            setup = null;
            profileSubset = null;
            profile = null;
        }
    }
}
