/*
 * Predicts tide height at a given moment from the harmonic constants in Constants, choosing one of
 * three routes in GetTideAtTime after adding offset. The first reads a per-day table of angles and
 * factors from a text file and interpolates across each day. The second is an Admiralty-style sum
 * over M2, S2, K1 and O1, each with fixed-ratio minor constituents, plus two overtide terms. The
 * third sums every stored constituent with a positive amplitude, using a node factor f and phase
 * correction U from GetHarmonicAmplitudeAndPhase, which builds on the per-day astronomical
 * arguments of calculateSHPN and calculateIvE2v. AddConstant takes each constituent's speed from
 * HarmonicConstTotalList, CalculateTidesAdm samples GetTideAtTime at fixed steps into a series,
 * and static helpers round DateTime and TimeSpan values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class TideCalculator
    {
        /// <summary>
        /// Label carried over by Clone; no calculation in this class reads it.
        /// </summary>
        public string name;


        /// <summary>
        /// One harmonic constituent with speed in degrees per hour, amplitude in metres and phase
        /// in degrees, as read by the cosine and sine sums of every route.
        /// </summary>
        public struct TideConstant
        {
            /// <summary>
            /// Multiplied by hours since midnight in GetHarmonicValueSin and GetHarmonicValueCos,
            /// so the product is a phase advance in degrees.
            /// </summary>
            public double Speed_degperhour;
            public double Amplitude_m;
            /// <summary>
            /// Every route adds this phase to its angle and subtracts the astronomical correction
            /// and the time-driven advance.
            /// </summary>
            public double Phaseshift_deg;


            /// <summary>
            /// Parameters run phase, speed, amplitude, unlike the field order, so the first value
            /// of each HarmonicConstTotalList entry lands in Phaseshift_deg; AddConstant later
            /// overwrites phase and amplitude and keeps only the speed.
            /// </summary>
            public TideConstant(double phaseshift_Deg, double speed_degperhour, double amplitude_m)
            {
                this.Speed_degperhour = speed_degperhour;
                this.Amplitude_m = amplitude_m;
                this.Phaseshift_deg = phaseshift_Deg;
            }

        }

        /// <summary>
        /// One row of the daily table filled by loadValues: a date plus, for M2, S2, O1 and K1, an
        /// angle in degrees (the _A fields, interpolated with whole-turn handling) and a factor
        /// (the _F fields, multiplying the stored amplitude) used by
        /// CalculateTideAdmiralityFromTime.
        /// </summary>
        public struct MinorConstants
        {
            public DateTime Date;
            /// <summary>
            /// year and dayinyear are set only through this constructor; rows built by loadValues
            /// leave them at 0.
            /// </summary>
            public int year;
            public int dayinyear;
            public double M2_A;
            public double M2_F;
            public double S2_A;
            public double S2_F;
            public double O1_A;
            public double O1_F;
            public double K1_A;
            public double K1_F;
            
            /// <summary>
            /// Arguments pair angle and factor per constituent in the order M2, S2, O1, K1, whereas
            /// the file columns read by loadValues run M2, S2, K1, O1.
            /// </summary>
            public MinorConstants(DateTime date, int yeara, int dayinyeara, double M2A, double M2F, double S2A, double S2F, double O1A, double O1F, double K1A, double K1F)
            {
                this.Date = date;
                this.year = yeara;
                this.dayinyear = dayinyeara;
                this.M2_A = M2A;
                this.M2_F = M2F;
                this.S2_A = S2A;
                this.S2_F = S2F;
                this.O1_A = O1A;
                this.O1_F = O1F;
                this.K1_A = K1A;
                this.K1_F = K1F;
            }

        }
        /// <summary>
        /// Holds a constituent list and a mean sea level; within this class only Clone touches it,
        /// through m_position.
        /// </summary>
        public class TidePosition
        {
            public List<TideConstant> constants;
            public double meanSeaLevel;

            public TidePosition()
            {
            }
        }

        /// <summary>
        /// Clone copies this reference rather than the object, so a calculator and its clone share
        /// the same TidePosition and its list.
        /// </summary>
        public TidePosition m_position;


        /// <summary>
        /// Selects the Admiralty-style routes in GetTideAtTime; false sends every call to
        /// Calculate58Method regardless of the file path.
        /// </summary>
        public bool useAdmiralityMethod = true;
        /// <summary>
        /// A non-empty path makes GetTideAtTime use the file table through
        /// CalculateTideAdmiralityFromTime; an empty string keeps the computed Admiralty sum. The
        /// file is read only while admiralityList is empty.
        /// </summary>
        public string absoluteFilePathToAdmiralityConstants = String.Empty;
        /// <summary>
        /// Filled by loadValues. Because an empty list triggers a load on each
        /// CalculateTideAdmiralityFromTime call, a file that cannot be opened or holds no valid
        /// rows is read again on every prediction.
        /// </summary>
        public List<MinorConstants> admiralityList = new List<MinorConstants>();
        /// <summary>
        /// Multiplies the result of every route in GetTideAtTime, before any mean sea level is
        /// added by the two-argument overload or by CalculateTidesAdm, so sea level itself is not
        /// scaled.
        /// </summary>
        public double scaleFactor = 1.0;
        /// <summary>
        /// Added to the requested time before any calculation, so a positive offset returns the
        /// prediction for a later moment; the localTimeShiftHours of CalculateTidesAdm stacks on
        /// top of it.
        /// </summary>
        public TimeSpan offset = TimeSpan.Zero;

        // Name, Harmonic Constant
        public List<Tuple<string, TideConstant>> Constants = new List<Tuple<string, TideConstant>>();
        /// <summary>
        /// Added to each sample by CalculateTidesAdm only; GetTideAtTime itself never adds it.
        /// </summary>
        public double meanSealevel;
        public double LAT;
                
        /// <summary>
        /// Overtide coefficients for the quarter-diurnal term: f4 is a phase in degrees added to
        /// 2U, and F4 scales the square of the combined semidiurnal amplitude. With F4 at its
        /// default 0 the term vanishes for any finite amplitude.
        /// </summary>
        public double f4;
        public double F4;
        
        /// <summary>
        /// Same role for the sixth-diurnal term: W = 3U + f6, and F6 scales the cube of the
        /// combined semidiurnal amplitude.
        /// </summary>
        public double f6;
        public double F6;


        /// <summary>
        /// Speed lookup for AddConstant, matched by exact, case-sensitive key. Amplitudes are all 0
        /// and the first constructor value sits in the phase field, so only Speed_degperhour
        /// survives into Constants.
        /// </summary>
        public Dictionary<string, TideConstant> HarmonicConstTotalList = new Dictionary<string, TideConstant>()
        {
         {"M4", new TideConstant(6.210300601, 57.9682084, 0.0)},
         {"M6", new TideConstant(4.140200401, 86.9523127, 0.0)},
         {"MK3", new TideConstant(8.177140247, 44.0251729, 0.0)},
         {"S4", new TideConstant(6.0, 60.0, 0.0)},
         {"NM4", new TideConstant(6.269173724, 57.4238337, 0.0)},
         {"S6", new TideConstant(4.0, 90.0, 0.0)},
         {"M3", new TideConstant(8.280400802, 43.4761563, 0.0)},
         {"2MK3", new TideConstant(8.38630265, 42.9271398, 0.0)},
         {"M8", new TideConstant(3.1051503, 115.9364166, 0.0)},
         {"MS4", new TideConstant(6.103339275, 58.9841042, 0.0)},
         {"M2", new TideConstant(12.4206012, 28.9841042, 0.0)},
         {"S2", new TideConstant(12.0, 30.0, 0.0)},
         {"N2", new TideConstant(12.65834751, 28.4397295, 0.0)},
         {"V2", new TideConstant(12.62600509, 28.5125831, 0.0)},
         {"MU2", new TideConstant(12.8717576, 27.9682084, 0.0)},
         {"2N2", new TideConstant(12.90537297, 27.8953548, 0.0)},
         {"lambda2", new TideConstant(12.22177348, 29.4556253, 0.0)},
         {"T2", new TideConstant(12.01644934, 29.9589333, 0.0)},
         {"R2", new TideConstant(11.98359564, 30.0410667, 0.0)},
         {"2SM2", new TideConstant(11.60695157, 31.0158958, 0.0)},
         {"L2", new TideConstant(12.19162085, 29.5284789, 0.0)},
         {"K2", new TideConstant(11.96723606, 30.0821373, 0.0)},
         {"K1", new TideConstant(23.93447213, 15.0410686, 0.0)},
         {"O1", new TideConstant(25.81933871, 13.9430356, 0.0)},
         {"OO1", new TideConstant(22.30608083, 16.1391017, 0.0)},
         {"S1", new TideConstant(24.0, 15.0, 0.0)},
         {"M1", new TideConstant(24.84120241, 14.4920521, 0.0)},
         {"J1", new TideConstant(23.09848146, 15.5854433, 0.0)},
         {"Rho", new TideConstant(26.72305326, 13.4715145, 0.0)},
         {"Q1", new TideConstant(26.86835, 13.3986609, 0.0)},
         {"2Q1", new TideConstant(28.00621204, 12.8542862, 0.0)},
         {"P1", new TideConstant(24.06588766, 14.9589314, 0.0)},
         {"Mm", new TideConstant(661.3111655, 0.5443747, 0.0)},
         {"Ssa", new TideConstant(4383.076325, 0.0821373, 0.0)},
         {"Sa", new TideConstant(8766.15265, 0.0410686, 0.0)},
         {"Msf", new TideConstant(354.3670666, 1.0158958, 0.0)},
         {"Mf", new TideConstant(327.8599387, 1.0980331, 0.0)}
        };

        /// <summary>
        /// Starts with an empty Constants list and all overtide coefficients at 0; constituents are
        /// then added with AddConstant.
        /// </summary>
        public TideCalculator()
        {
        }

        /// <summary>
        /// Builds a new calculator from the instance it is called on: scalar settings and overtide
        /// coefficients are copied, m_position is shared, and Constants is rebuilt. admiralityList,
        /// meanSealevel and LAT are not copied, so a clone with a file path reloads the table on
        /// first use and starts with sea level 0.
        /// </summary>
        public TideCalculator Clone(TideCalculator original)
        {
            TideCalculator TC = new TideCalculator();
            TC.useAdmiralityMethod = this.useAdmiralityMethod;

            TC.F4 = F4;
            TC.F6 = F6;

            TC.f4 = f4;
            TC.f6 = f6;

            TC.m_position = m_position;
            TC.absoluteFilePathToAdmiralityConstants = absoluteFilePathToAdmiralityConstants;
            TC.name = name;
            TC.scaleFactor = scaleFactor;
            TC.offset = offset;
            // Fresh Tuple objects in a new list give the clone its own Constants, so AddConstant
            // on either instance leaves the other unchanged; TideConstant is a struct, so DD is an
            // independent copy.
            List<Tuple<string, TideConstant>> LL = new List<Tuple<string, TideConstant>>();
            for (int i = 0; i < Constants.Count; i++)
            {
                Tuple<string, TideConstant> TTT = Constants[i];
                TideConstant DD = new TideConstant();
                DD.Phaseshift_deg = TTT.Item2.Phaseshift_deg;
                DD.Amplitude_m = TTT.Item2.Amplitude_m;
                DD.Speed_degperhour = TTT.Item2.Speed_degperhour;
                LL.Add(new Tuple<string, TideConstant>(TTT.Item1, DD));
            }
            TC.Constants = LL;
            return TC;
        }


        /// <summary>
        /// Returns f * sin(G - U - speed * t) with the angle in degrees, where f and U are Item1
        /// and Item2 of the tuple from GetHarmonicAmplitudeAndPhase, G is the constituent phase and
        /// t is hours since midnight including seconds. The calendar day enters only through U,
        /// which changes once per day.
        /// </summary>
        public double GetHarmonicValueSin(Tuple<double, double> PhaseAndAmplitude, double Phaseshift_deg, double speed_DegperHour, DateTime date)
        {
            return PhaseAndAmplitude.Item1 * Math.Sin((Math.PI / 180d) * (Phaseshift_deg - PhaseAndAmplitude.Item2 - speed_DegperHour * (date.Hour + date.Minute / 60d + date.Second / 3600d)));
        }
        /// <summary>
        /// Cosine counterpart that forms the height. Example: f = 1.04, U = 10, G = 100 and speed
        /// 28.9841042 at 06:30:00 give t = 6.5 and angle 100 - 10 - 188.397 = -98.397 degrees, cos
        /// about -0.146, so the return is about -0.152, which the caller then multiplies by the
        /// amplitude.
        /// </summary>
        public double GetHarmonicValueCos(Tuple<double, double> PhaseAndAmplitude, double Phaseshift_deg, double speed_DegperHour, DateTime date)
        {
            return PhaseAndAmplitude.Item1 * Math.Cos((Math.PI / 180d) * (Phaseshift_deg - PhaseAndAmplitude.Item2 - speed_DegperHour * (date.Hour + date.Minute / 60d + date.Second / 3600d)));
        }
        
        #region Nodal corrections

        /// <summary>
        /// Phase correction in degrees as a function of N_deg in [0, 360), the range calculateSHPN
        /// produces: -1.8 below 35, a linear ramp up to -0.6 at 90, a ramp from -1.4 at 310 back to
        /// -1.8 at 360, and a degree-6 polynomial elsewhere. Example N = 50: -1.8 + (1.2 / 55) *
        /// 15, about -1.473.
        /// </summary>
        private double J1compensation(double N_deg)
        {
            // Coefficients in ascending power order; term i is multiplied by (N_deg - 12.11132) to
            // the power i. The list is rebuilt on every call.
            List<double> K1_correction_constants = new List<double>() { -1.7777607314346981, 0.02069416589947889, -0.0009449447893555146, 1.947435329141555E-05, -1.325775871889196E-07, 3.642628817230015E-10, -3.538029549563939E-13 };
            double res = 0.0;

            if (N_deg >= 0 && N_deg < 35)
            {
                return -1.8;
            }
            else if (N_deg >= 35 && N_deg < 90)
            {
                double tmp = N_deg - 35;
                return -1.8 + ((1.2 / 55) * tmp);
            }
            else if (N_deg >= 310 && N_deg <= 360)
            {
                double tmp = 360 - N_deg;
                return -1.8 + (tmp * 0.4 / 50);
            }
            else
            {
                for (int i = 0; i < K1_correction_constants.Count; i++)
                {
                    res += K1_correction_constants[i] * Math.Pow(N_deg - 12.11132, i);
                }
            }
            return res;
        }

        /// <summary>
        /// Piecewise like J1compensation: -3.3 below 15, a ramp reaching -2.5 at 60, a ramp from
        /// -2.1 at 300 down to -3.3 at 345, -3.3 up to 360, and otherwise a degree-6 polynomial
        /// centred on 275.41743824319997. N = 345 falls into the earlier branch, which also yields
        /// -3.3, so the value is the same either way.
        /// </summary>
        private double Mfcompensation(double N_deg)
        {
            List<double> Mf_correction_constants = new List<double>() { -0.9573657621902653, -0.05520729328828285, 0.0006735686025473543, -4.672903933172831E-06, -2.2290477007904444E-07, -1.3762730846934043E-09, -2.499070062768395E-12 };
            double res = 0.0;

            if (N_deg >= 0 && N_deg < 15)
            {
                return -3.3;
            }
            else if (N_deg >= 15 && N_deg < 60)
            {
                double tmp = N_deg - 15;
                return -3.3 + ((1.6 / 90) * tmp);
            }
            else if (N_deg >= 300 && N_deg <= 345)
            {
                double tmp = 345 - N_deg;
                return -3.3 + (tmp * 1.2 / 45);
            }
            else if (N_deg >= 345 && N_deg <= 360)
            {
                return -3.3;
            }
            else
            {
                for (int i = 0; i < Mf_correction_constants.Count; i++)
                {
                    res += Mf_correction_constants[i] * Math.Pow(N_deg - 275.41743824319997, i);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns 1.5 within 10 degrees either side of 0/360 and a degree-6 polynomial in (N_deg -
        /// 12.11132) in between; O1, Rho, Q1 and 2Q1 all subtract this value.
        /// </summary>
        private double O1compensation(double N_deg)
        {
            List<double> O1_correction_constants = new List<double>() { 1.4073920248892013, -0.0192841593146629, 0.0010153090342890007, -1.9922028233149275E-05, 1.335531109147703E-07, -3.661070359191993E-10, 3.5663856974909525E-13 };
            double res = 0.0;

            if (N_deg >= 0 && N_deg < 10)
            {
                return 1.5;
            }
            else if (N_deg >= 350 && N_deg <= 360)
            {
                return 1.5;
            }
            else
            {
                for (int i = 0; i < O1_correction_constants.Count; i++)
                {
                    res += O1_correction_constants[i] * Math.Pow(N_deg - 12.11132, i);
                }
            }
            return res;
        }
        /// <summary>
        /// -5.1 below 20, rising linearly to -3.75 at 60; from -1.8 at 280 falling to -4.2 at 320,
        /// then to -5.1 at 360; a degree-6 polynomial centred on 255.0892524792 covers 60 to 280.
        /// At 320 the [320, 360] branch wins and also gives -4.2.
        /// </summary>
        private double OO1compensation(double N_deg)
        {
            List<double> OO1_correction_constants = new List<double>() { 0.6312710735412721, -0.12201999196544398, 0.0009376813850816173, 1.417148285477005E-05, -1.405012300196524E-07, -1.5953411344555673E-09, -3.733174780391737E-12 };
            double res = 0.0;

            if (N_deg >= 0 && N_deg < 20)
            {
                return -5.1;
            }
            else if (N_deg >= 320 && N_deg <= 360)
            {
                double tmp = 360 - N_deg;
                return -5.1 + ((0.9 / 40) * tmp);
            }
            else if (N_deg >= 20 && N_deg < 60)
            {
                double tmp = N_deg - 20;
                return -5.1 + ((2.7 / 80) * tmp);
            }
            else if (N_deg >= 280 && N_deg <= 320)
            {
                double tmp = 320 - N_deg;
                return -4.2 + (tmp * 2.4 / 40);
            }
            else
            {
                for (int i = 0; i < OO1_correction_constants.Count; i++)
                {
                    res += OO1_correction_constants[i] * Math.Pow(N_deg - 255.0892524792, i);
                }
            }
            return res;
        }
        /// <summary>
        /// A single degree-6 polynomial in (N_deg - 11.11132) over the whole range, with no flat or
        /// linear pieces.
        /// </summary>
        private double K2compensation(double N_deg)
        {
            List<double> K2_correction_constants = new List<double>() { -2.73091376538578, 0.008828608322831426, -6.563623693642514E-05, 8.639417169803527E-06, -7.327674702712226E-08, 2.1098961557587764E-10, -2.034762791298365E-13 };
            double res = 0.0;

            for (int i = 0; i < K2_correction_constants.Count; i++)
            {
                res += K2_correction_constants[i] * Math.Pow(N_deg - 11.11132, i);
            }

            return res;
        }
        #endregion

        /// <summary>
        /// Given date and constant name, returns the node factor and the phase correction
        /// of the specified harmonic constant. If the constant isn't defined, both are 0.0.
        /// </summary>
        public Tuple<double, double> GetHarmonicAmplitudeAndPhase(DateTime date, string constantName) {
            
            double p1_deg;
            double N_deg;
            double h_deg;
            double s_deg;
            double p_deg;
            // Arguments depend only on the calendar day of date, because calculateSHPN multiplies
            // the hour term by 0, so every call on the same day gets the same f and U.
            calculateSHPN(date, out h_deg, out p_deg, out N_deg, out s_deg, out p1_deg);


            double I_deg;
            double nu_deg;
            double ksi_deg;
            double nup_deg;
            double nupp_deg;
            calculateIvE2v(N_deg, out I_deg, out nu_deg, out ksi_deg, out nup_deg, out nupp_deg);

            double I_rad = I_deg * Math.PI / 180.0;
            // PC is p - ksi in radians, the argument used by the M1 and L2 cases.
            double PC_rad = (p_deg - ksi_deg) * Math.PI / 180.0;

            // w is a small phase term in degrees, 0.37 times a cosine completing one cycle per
            // 18.5 years of fractional year; many cases subtract a multiple of it.
            double w = 0.37 * Math.Cos((date.Year + ((date.DayOfYear - 1) / 365.0)) / 18.5 * 2.0 * Math.PI + (1.5 * Math.PI / 10.0));

            // Fixed 180-degree term added in many of the cases below.
            double Q_deg = 180.0;

            // Values returned for a name with no case label; f = 0 makes GetHarmonicValueSin and
            // GetHarmonicValueCos return 0, so such an entry adds nothing in Calculate58Method.
            double f = 0.0;
            double U_deg = 0.0;
            
            switch (constantName)
            {
                case "M2":
                    // cos^4(I/2) / 0.91544 is about 1.038 at I = 18.3 degrees and about 0.963 at I
                    // = 28.6 degrees, so the M2-type factor swings a few percent around 1; several
                    // later cases reuse it or its powers.
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    // ksi and nu arrive folded into [0, 360); the whole turns this adds or removes
                    // do not change the cosine the tuple feeds.
                    U_deg = 2.0 * (-s_deg + h_deg + (ksi_deg - nu_deg)) - w;
                    break;
                case "S2":
                    f = 1.0;
                    U_deg = 0.0;
                    break;
                case "N2":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * h_deg - 3.0 * s_deg + p_deg + 2.0 * (ksi_deg - nu_deg) - w;
                    break;
                case "N":
                    f = 1.0;
                    U_deg = N_deg;
                    break;
                case "K1":
                    // The J1 correction is reused at 0.55 weight here and in the MK and 2MK cases.
                    double K1_corrections = 0.55 * J1compensation(N_deg);
                    f = Math.Sqrt(0.8965 * Math.Sin(2.0 * I_rad) * Math.Sin(2.0 * I_rad) + 0.6001 * Math.Sin(2.0 * I_rad) * Math.Cos(nu_deg * Math.PI / 180.0) + 0.1006);
                    U_deg = h_deg - 90.0 - nup_deg + Q_deg - w - K1_corrections;
                    break;
                case "M4":
                    f = Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 2);
                    U_deg = 4.0 * (-s_deg + h_deg) + 4.0 * (ksi_deg - nu_deg) - 2.0 * w;
                    break;
                case "O1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    double O1_corrections = O1compensation(N_deg);
                    // The C# % operator keeps the sign of its left operand, so U can be negative
                    // here; sine and cosine are unaffected, which is also why cases without % may
                    // leave U unreduced.
                    U_deg = (-2.0 * s_deg + h_deg + 90.0 + 2.0 * ksi_deg - nu_deg + Q_deg - O1_corrections) % 360;
                    break;
                case "M6":
                    f = Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 3);
                    U_deg = 6.0 * (-s_deg + h_deg) + 6.0 * (ksi_deg - nu_deg) - 3.0 * w;
                    break;
                case "MK3":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544 * Math.Sqrt(0.8965 * Math.Sin(2.0 * I_rad) * Math.Sin(2.0 * I_rad) + 0.6001 * Math.Sin(2.0 * I_rad) * Math.Cos(nu_deg * Math.PI / 180.0) + 0.1006);
                    U_deg = 3.0 * h_deg - 2.0 * s_deg - 90.0 + 2.0 * (ksi_deg - nu_deg) - w - nup_deg;
                    break;
                case "S4":
                    f = 1.0;
                    U_deg = 0.0;
                    break;
                case "MN4":
                    f = Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 2);
                    U_deg = 4.0 * h_deg - 5.0 * s_deg + p_deg + 4.0 * (ksi_deg - nu_deg) - 2.0 * w;
                    break;
                case "NU2":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = (-3.0 * s_deg + 4.0 * h_deg - p_deg + 2.0 * (ksi_deg - nu_deg) - w);
                    break;
                case "S6":
                    f = 1.0;
                    U_deg = 0.0;
                    break;
                case "MU2":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * (2.0 * h_deg - 2.0 * s_deg) + 2.0 * (ksi_deg - nu_deg) - w;
                    break;
                case "2N2":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * (-2.0 * s_deg + h_deg + p_deg) + 2.0 * (ksi_deg - nu_deg) - w;
                    break;
                case "OO1":
                    // sin I * sin^2(I/2) / 0.0164 runs from about 0.48 at I = 18.3 degrees to
                    // about 1.78 at I = 28.6 degrees.
                    f = Math.Sin(I_rad) * Math.Sin(I_rad / 2.0) * Math.Sin(I_rad / 2.0) / 0.0164;
                    double OO1_corrections = OO1compensation(N_deg);
                    U_deg = 2.0 * s_deg + h_deg - 90.0 - 2.0 * ksi_deg - nu_deg + Q_deg - OO1_corrections;
                    break;
                case "lambda2":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = -s_deg + p_deg + 180.0 + 2.0 * (ksi_deg - nu_deg) - w;
                    break;
                case "S1":
                    f = 1.0;
                    U_deg = Q_deg;
                    break;
                case "M1":
                    // Combines the O1-type factor with sqrt(2.31 + 1.435 cos 2PC); the extra phase
                    // Q_m1 comes from calculateQforM1.
                    f = Math.Sin(I_rad) * Math.Pow(Math.Cos(I_rad * 0.5), 2) / 0.37988 * Math.Sqrt(2.31 + 1.435 * Math.Cos(2d * PC_rad));
                    double Q_m1 = calculateQforM1(I_rad, PC_rad);
                    U_deg = -s_deg + h_deg - 90.0 + ksi_deg - nu_deg + Q_m1 + Q_deg - 0.5 * w;
                    break;
                case "J1":
                    double J1_corrections = J1compensation(N_deg);
                    f = Math.Sin(2.0 * I_rad) / 0.7214;
                    U_deg = s_deg + h_deg - p_deg - 90.0 - nu_deg + Q_deg - J1_corrections;
                    break;
                case "Mm":
                    // (2/3 - sin^2 I) / 0.5021 is about 1.13 at I = 18.3 degrees and about 0.87 at
                    // I = 28.6 degrees.
                    f = (2.0 / 3.0 - Math.Sin(I_rad) * Math.Sin(I_rad)) / 0.5021;
                    U_deg = s_deg - p_deg;
                    break;
                case "Ssa":
                    f = 1.0;
                    U_deg = 2.0 * h_deg;
                    break;
                case "Sa":
                    f = 1.0;
                    U_deg = h_deg;
                    break;
                case "Msf":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * (s_deg - h_deg) + 2.1 * Math.Sin((N_deg - 10) * Math.PI / 180.0);
                    break;
                case "Mf":
                    f = Math.Sin(I_rad) * Math.Sin(I_rad) / 0.1578;
                    U_deg = 2.0 * s_deg - 2.0 * ksi_deg - Mfcompensation(N_deg);
                    break;
                case "Rho":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    double Rho_O1compensation = O1compensation(N_deg);
                    U_deg = (3.0 * (h_deg - s_deg) - p_deg + 90.0 + 2.0 * ksi_deg - nu_deg + Q_deg - Rho_O1compensation) % 360;
                    break;
                case "Q1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    double Q1_O1compensation = O1compensation(N_deg);
                    U_deg = (-3.0 * s_deg + h_deg + p_deg + 90.0 + 2.0 * ksi_deg - nu_deg + Q_deg - Q1_O1compensation) % 360;
                    break;
                case "MK":
                    f = Math.Sqrt(0.8965 * Math.Sin(2.0 * I_rad) * Math.Sin(2.0 * I_rad) + 0.6001 * Math.Sin(2.0 * I_rad) * Math.Cos(nu_deg * Math.PI / 180.0) + 0.1006) * Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    double MK_K1compensation = 0.55 * J1compensation(N_deg);
                    U_deg = -2.0 * s_deg + 3.0 * h_deg - 90.0 + 2.0 * (ksi_deg - nu_deg) - w - nup_deg - MK_K1compensation + Q_deg;
                    break;
                case "T2":
                    f = 1.0;
                    U_deg = -h_deg + p1_deg;
                    break;
                case "R2":
                    f = 1.0;
                    U_deg = h_deg - p1_deg + 180.0;
                    break;
                case "2MK":
                    f = Math.Sqrt(0.8965 * Math.Sin(2.0 * I_rad) * Math.Sin(2.0 * I_rad) + 0.6001 * Math.Sin(2.0 * I_rad) * Math.Cos(nu_deg * Math.PI / 180.0) + 0.1006) * Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 2);
                    double TwoMK_K1compensation = 0.55 * J1compensation(N_deg);
                    U_deg = -4.0 * s_deg + 3.0 * h_deg + 90.0 + 4.0 * (ksi_deg - nu_deg) - 2.0 * w + nup_deg + TwoMK_K1compensation + Q_deg;
                    break;
                case "2Q1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    double Twoq1_O1compensation = O1compensation(N_deg);
                    U_deg = (-4.0 * s_deg + h_deg + 2.0 * p_deg + 90.0 + 2.0 * ksi_deg - nu_deg + Q_deg - Twoq1_O1compensation) % 360;
                    break;
                case "P1":
                    f = 1.0;
                    U_deg = -h_deg + 90.0 + Q_deg;
                    break;
                case "MS":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * (h_deg - s_deg) + 2.0 * (nu_deg - ksi_deg) - w - Math.Sin(N_deg * Math.PI / 180.0) * 4.3;
                    break;
                case "M3":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 6) / 0.8758;
                    U_deg = 3.0 * (-s_deg + h_deg) + 3.0 * (ksi_deg - nu_deg) - 1.5 * w + Q_deg;
                    break;
                case "L2":
                    // R from CalculateRforL2 is subtracted from U, and f multiplies the M2 factor
                    // by sqrt(1 - 12 tan^2(I/2) cos 2PC + 36 tan^4(I/2)).
                    double Q_l2 = CalculateRforL2(PC_rad, I_rad);
                    f = Math.Sqrt(1.0 - 12.0 * Math.Pow(Math.Tan((1.0 / 2.0) * I_rad), 2) * Math.Cos(2.0 * PC_rad) + 36.0 * Math.Pow(Math.Tan((1.0 / 2.0) * I_rad), 4)) * Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = -s_deg + 2.0 * h_deg - p_deg + 180.0 + 2.0 * (ksi_deg - nu_deg) - w - Q_l2;
                    break;
                case "2MK3":
                    f = Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 2) * Math.Sqrt(0.8965 * Math.Sin(2.0 * I_rad) * Math.Sin(2.0 * I_rad) + 0.6001 * Math.Sin(2.0 * I_rad) * Math.Cos(nu_deg * Math.PI / 180.0) + 0.1006);
                    U_deg = 3.0 * h_deg - 4.0 * s_deg + 90.0 + 4.0 * (ksi_deg - nu_deg) + nup_deg;
                    break;
                case "K2":
                    f = 0.001 + Math.Sqrt(19.0444 * Math.Pow(Math.Sin(I_rad), 4) + 2.7702 * Math.Pow(Math.Sin(I_rad), 2) * Math.Cos(2.0 * nu_deg * Math.PI / 180.0) + 0.0981);
                    double K2_corrections = K2compensation(N_deg);
                    U_deg = 2.0 * h_deg - nupp_deg - K2_corrections;
                    break;
                case "M8":
                    f = Math.Pow(Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544, 4);
                    U_deg = 8.0 * (-s_deg + h_deg) + 8.0 * (ksi_deg - nu_deg) - 4.0 * w;
                    break;
                case "2SM":
                    f = Math.Pow(Math.Cos((1.0 / 2.0) * I_rad), 4) / 0.91544;
                    U_deg = 2.0 * (s_deg - h_deg) - 2.0 * (ksi_deg - nu_deg) + w;
                    break;
                case "Pi1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    U_deg = -2.0 * h_deg + p1_deg + 90.0 + Q_deg;
                    break;
                case "Psi1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    U_deg = 2.0 * h_deg - p1_deg - 90.0 + Q_deg;
                    break;
                case "Phi1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    U_deg = 3.0 * h_deg - 90.0 + Q_deg;
                    break;
                case "Sigma1":
                    f = Math.Sin(I_rad) * Math.Cos(I_rad * 0.5) * Math.Cos(I_rad * 0.5) / 0.37988;
                    U_deg = (-4.0 * s_deg + 3.0 * h_deg + 90.0 + 2.0 * ksi_deg - nu_deg + Q_deg) % 360;
                    break;
            }

            // Item1 is the dimensionless node factor f and Item2 the phase correction U in
            // degrees; callers pass the tuple unchanged to GetHarmonicValueSin or
            // GetHarmonicValueCos.
            return new Tuple<double, double>(f, U_deg);
        }


        /// <summary>
        /// Calculate Q for M1
        /// </summary>
        /// <param name="I_rad"></param>
        /// <param name="PC_rad"></param>
        /// <returns></returns>
        static double calculateQforM1(double I_rad, double PC_rad)
        {
            double tmp = (5d * Math.Cos(I_rad) - 1.0) * Math.Sin(PC_rad);
            double tmp2 = (7d * Math.Cos(I_rad) + 1.0) * Math.Cos(PC_rad);
            // Atan2 keeps the quadrant of the two parts, so the result spans (-180, 180] degrees.
            return (180d / Math.PI) * Math.Atan2(tmp, tmp2);
        }

        /// <summary>
        /// Calculate R for L2
        /// </summary>
        /// <param name="PC"></param>
        /// <param name="I"></param>
        /// <returns></returns>
        internal double CalculateRforL2(double PC, double I)
        {
            double tmpnom = Math.Sin(2d * PC);
            double denom = (1.0 / 6.0) * Math.Pow(1.0 / Math.Tan((1.0 / 2.0) * I), 2) - Math.Cos(2d * PC);
            // Atan rather than Atan2 limits R to (-90, 90) degrees.
            double invtan = Math.Atan(tmpnom / denom); //in RAD
            return (invtan) * 180 / Math.PI; //in DEG
        }
        /// <summary>
        /// Calculates tide with the Admiralty method from the M2, S2, K1 and O1 constants and their minor constituents
        /// </summary>
        /// <param name="date"></param>
        /// <param name="Constants"></param>
        /// <returns></returns>
        public double CalculateAdmirality58Method(DateTime date, List<Tuple<string, TideConstant>> Constants)
        {
            // Sums the cosine parts of four groups and adds two overtide terms. Each group takes
            // amplitude and phase from the first entry named M2, S2, K1 or O1 in the Constants
            // argument; a missing entry leaves amplitude 0 and silences its whole group. Minor
            // constituents reuse the main amplitude scaled by a fixed ratio in thousandths and the
            // main phase, but keep their own speed and nodal f and U. Every
            // GetHarmonicAmplitudeAndPhase call recomputes the day's astronomical arguments.
            double result = 0.0;
            ///M2
            double M2 = 0.0;
            double G_M2 = 0;
            var M2Fromlist = Constants.FirstOrDefault(it => it.Item1=="M2");
            if (M2Fromlist != null)
            {
                M2 = M2Fromlist.Item2.Amplitude_m;
                G_M2 = M2Fromlist.Item2.Phaseshift_deg;
            }

            double M2_X = 0.0;
            double M2_Y = 0.0;
            // N2 adds 0.194 of the M2 amplitude, so with M2 = 1.2 m it contributes at most about
            // 0.233 m times its node factor.
            M2_X += M2 * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "M2"), G_M2, 28.9841042, date);
            M2_X += M2 * (194d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "N2"), G_M2, 28.4397295, date);
            M2_X += M2 * (38d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "NU2"), G_M2, 28.5125831, date);
            M2_X += M2 * (28d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "L2"), G_M2, 29.5284789, date);
            M2_X += M2 * (26d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "2N2"), G_M2, 27.8953548, date);
            M2_X += M2 * (24d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "MU2"), G_M2, 27.9682084, date);
            M2_X += M2 * (7d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "lambda2"), G_M2, 29.4556253, date);

            // Sine parts of the same seven terms; with the cosine sum they fix the phase and size
            // of the combined semidiurnal signal used only in the overtide step.
            M2_Y += M2 * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "M2"), G_M2, 28.9841042, date);
            M2_Y += M2 * (194d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "N2"), G_M2, 28.4397295, date);
            M2_Y += M2 * (38d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "NU2"), G_M2, 28.5125831, date);
            M2_Y += M2 * (28d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "L2"), G_M2, 29.5284789, date);
            M2_Y += M2 * (26d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "2N2"), G_M2, 27.8953548, date);
            M2_Y += M2 * (24d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "MU2"), G_M2, 27.9682084, date);
            M2_Y += M2 * (7d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "lambda2"), G_M2, 29.4556253, date);


            // tmpres through tmpres4 add one group's cosine sum at a time.
            double tmpres = result + M2_X;

            ///S2
            double S2 = 0.0;
            double G_S2 = 0.0;
            var S2Fromlist = Constants.FirstOrDefault((it) => it.Item1 == "S2");
            if (S2Fromlist != null)
            {
                S2 = S2Fromlist.Item2.Amplitude_m;
                G_S2 = S2Fromlist.Item2.Phaseshift_deg;
            }

            double S2_X = 0.0;
            double S2_Y = 0.0;

            // S2 group: K2, T2 and R2 at 272, 59 and 8 thousandths of the S2 amplitude, all at the
            // S2 phase.
            S2_X += S2 * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "S2"), G_S2, 30.0, date);
            S2_X += S2 * (272d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "K2"), G_S2, 30.0821373, date);
            S2_X += S2 * (59d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "T2"), G_S2, 29.9589333, date);
            S2_X += S2 * (8d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "R2"), G_S2, 30.0410667, date);

            S2_Y += S2 * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "S2"), G_S2, 30.0, date);
            S2_Y += S2 * (272d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "K2"), G_S2, 30.0821373, date);
            S2_Y += S2 * (59d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "T2"), G_S2, 29.9589333, date);
            S2_Y += S2 * (8d / 1000d) * GetHarmonicValueSin(GetHarmonicAmplitudeAndPhase(date, "R2"), G_S2, 30.0410667, date);


            double tmpres2 = tmpres + S2_X;
            /// K1
            double K1 = 0.0;
            double G_K1 = 0.0;
            var K1Fromlist = Constants.FirstOrDefault((it) => it.Item1 == "K1");
            if (K1Fromlist != null)
            {
                K1 = K1Fromlist.Item2.Amplitude_m;
                G_K1 = K1Fromlist.Item2.Phaseshift_deg;
            }

            // The diurnal groups contribute only cosine parts and take no part in the overtide
            // step.
            double K1_X = 0.0;
            K1_X += K1 * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "K1"), G_K1, 15.0410686, date);
            K1_X += K1 * (331d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "P1"), G_K1, 14.9589314, date);
            K1_X += K1 * (79d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "J1"), G_K1, 15.5854433, date);
            K1_X += K1 * (71d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "M1"), G_K1, 14.4966939, date);
            K1_X += K1 * (19d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Pi1"), G_K1, 14.92, date);
            K1_X += K1 * (14d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Phi1"), G_K1, 15.12, date);
            K1_X += K1 * (8d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Psi1"), G_K1, 15.08, date);

            double tmpres3 = tmpres2 + K1_X;

            /// O1

            double O1 = 0.0;
            double G_O1 = 0.0;
            var O1Fromlist = Constants.FirstOrDefault(it => it.Item1 == "O1");
            if (O1Fromlist != null)
            {
                O1 = O1Fromlist.Item2.Amplitude_m;
                G_O1 = O1Fromlist.Item2.Phaseshift_deg;
            }

            double O1_X = 0.0;
            O1_X += O1 * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "O1"), G_O1, 13.9430356, date);
            O1_X += O1 * (194d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Q1"), G_O1, 13.3986609, date);
            O1_X += O1 * (38d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Rho"), G_O1, 13.4715145, date);
            O1_X += O1 * (26d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "2Q1"), G_O1, 12.8542862, date);
            O1_X += O1 * (12d / 1000d) * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, "Sigma1"), G_O1, 13.4715145, date);

            /// Final            
            double tmpres4 = tmpres3 + O1_X;
            // U is the direction of the combined semidiurnal vector (X, Y), folded into [0, 180)
            // by the +180 step. Folding flips the sign of sin U and thus of tempry, which leaves
            // tempry^2 cos(2U + f4) unchanged and also tempry^3 cos(3U + f6), since adding 180 to
            // U turns cos(3U + f6) into its negative.
            double U = 57.29577951308232 * Math.Atan((M2_Y + S2_Y) / (M2_X + S2_X));
            if (U < 0)
                U = U + 180d;

            // tempry is the signed amplitude of that vector. Example X = 0.6, Y = 0.8: U = 53.13,
            // tempry = 1.0, and with F4 = 0.05 and f4 = 30 the quarter-diurnal term is 0.05 cos
            // 136.26, about -0.036. The sine sum must be nonzero: at exactly 0 the quotient is 0/0
            // and the result becomes NaN.
            double tempry = (M2_Y + S2_Y) / Math.Sin(Math.PI / 180d * U);
            double V = (2 * U) + f4;
            double dryv2 = tempry * tempry * F4;
            double W = (3 * U) + f6;
            double dryv3 = tempry * tempry * tempry * F6;

            double dryv2c = dryv2 * Math.Cos(Math.PI / 180d * V);
            double dryvc3 = dryv3 * Math.Cos(Math.PI / 180d * W);

            double woda = tmpres4 + dryv2c;
            woda = woda + dryvc3;
            return woda;
        }

        /// <summary>
        /// Calculates tide as the sum of the harmonic constituents
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public double Calculate58Method(DateTime date)
        {
            // Uses each entry's own speed and phase and skips entries whose amplitude is 0 or
            // below; an empty Constants list yields 0. No overtide terms are added on this route.
            double tide_58 = 0.0;
            for (var i = 0; i < Constants.Count; i++)
            {
                var constant = Constants[i];
                if (constant.Item2.Amplitude_m > 0.0)
                {
                    tide_58 += constant.Item2.Amplitude_m * GetHarmonicValueCos(GetHarmonicAmplitudeAndPhase(date, constant.Item1), constant.Item2.Phaseshift_deg, constant.Item2.Speed_degperhour, date);
                }
            }
            return tide_58;
        }
        /// <summary>
        /// Add harmonic constant
        /// </summary>
        /// <param name="name"></param>
        /// <param name="amplitude_m"></param>
        /// <param name="phase_deg"></param>
        /// <returns></returns>
        public bool AddConstant(string name, double amplitude_m, double phase_deg)
        {
            // TryGetValue leaves TTT at its all-zero default when the name is missing from
            // HarmonicConstTotalList, so an unknown name is stored with speed 0 and its term does
            // not move with time of day.
            TideConstant TTT;
            HarmonicConstTotalList.TryGetValue(name, out TTT);
            // The table's phase value and zero amplitude are replaced; only the speed comes from
            // the table.
            TTT.Amplitude_m = amplitude_m;
            TTT.Phaseshift_deg = phase_deg;
            bool sukces = false;
            // An entry with the same name is replaced in place, keeping list order, so names stay
            // unique; otherwise the constant is appended. The method returns true in both cases.
            for (int i = 0; i < Constants.Count; i++)
            {
                if (Constants[i].Item1 == name)
                {
                    sukces = true;
                    Constants[i] = new Tuple<string, TideConstant>(name, TTT);
                    break;
                }
            }
            if (!sukces)
            {
                Constants.Add(new Tuple<string, TideConstant>(name, TTT));
            }
            return true;
        }
        /// <summary>
        /// Loads Admiralty Constants
        /// </summary>
        public void loadValues()
        {
            // Invariant culture so decimal points and the date pattern parse the same under any
            // machine locale.
            System.Globalization.CultureInfo invCult = CultureInfo.InvariantCulture;

            StreamReader sr = null;
            // If the file cannot be opened, the method returns with admiralityList untouched, and
            // the next CalculateTideAdmiralityFromTime call tries again.
            try
            {
                sr = new StreamReader(absoluteFilePathToAdmiralityConstants);
            }
            catch (Exception) { }

            if (sr == null) return;

            // The list is replaced only once the file is open, dropping any rows from an earlier
            // load.
            admiralityList = new List<MinorConstants>();

            while (sr.EndOfStream == false)
            {
                // Tokens split on spaces and tabs with empty entries removed; only lines with
                // exactly 9 tokens count: a yyyy:MM:dd date, then angle and factor for M2, S2, K1
                // and O1 in that order.
                var obrane = sr.ReadLine().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (obrane.Length == 9)
                {
                    MinorConstants constants = new MinorConstants();
                    // Non-short-circuit & runs all nine parses, and the row is kept only if every
                    // one succeeds; a line with any bad token is dropped without notice. Rows keep
                    // file order, and CalculateTideAdmiralityFromTime interpolates each row toward
                    // the next over 24 hours, so consecutive rows need to be consecutive days.
                    if (
                         DateTime.TryParseExact((obrane[0]), "yyyy:MM:dd", invCult, DateTimeStyles.None, out constants.Date) &
                         double.TryParse(obrane[1 + 0], NumberStyles.Float, invCult, out constants.M2_A) &
                         double.TryParse(obrane[1 + 1], NumberStyles.Float, invCult, out constants.M2_F) &
                         double.TryParse(obrane[1 + 2], NumberStyles.Float, invCult, out constants.S2_A) &
                         double.TryParse(obrane[1 + 3], NumberStyles.Float, invCult, out constants.S2_F) &
                         double.TryParse(obrane[1 + 4], NumberStyles.Float, invCult, out constants.K1_A) &
                         double.TryParse(obrane[1 + 5], NumberStyles.Float, invCult, out constants.K1_F) &
                         double.TryParse(obrane[1 + 6], NumberStyles.Float, invCult, out constants.O1_A) &
                         double.TryParse(obrane[1 + 7], NumberStyles.Float, invCult, out constants.O1_F)
                         )
                    {
                        admiralityList.Add(constants);
                    }
                }
            }


        }
        /// <summary>
        /// Interpolates between the table row for the day containing TTime and the following row,
        /// applies those angles and factors to the stored M2, S2, K1 and O1 constants, sums their
        /// cosine terms and adds the two overtide terms.
        /// </summary>
        public double CalculateTideAdmiralityFromTime(DateTime TTime) {
            // Lazy load; if the file yields no rows, this reloads on every call and the method
            // returns 0.
            if (admiralityList.Count == 0) loadValues();


              int index = -1;

                double maxTime = 0.0;
                // Takes the first row whose Date is at most 24 hours before TTime (0 <= elapsed <
                // 24 hours); file dates carry no time of day, so this is the row for TTime's
                // calendar day.
                for (int i = 0; i < admiralityList.Count; i++)
                {                    
                    TimeSpan TimeSpan = TTime - admiralityList[i].Date;
                    if ((TimeSpan.TotalHours >= 0) && (TimeSpan.TotalHours < 24))
                    {
                        index = i;
                        maxTime = TimeSpan.TotalHours;
                        break;
                    }
                }

                // No row within the preceding 24 hours returns 0 rather than a tide value.
                if (index < 0)
                {                    
                    return 0;
                }
                else
                {
                    // The interpolation needs the following row as the end of the day, so a match
                    // on the last row also returns 0.
                    if (index + 1 >= admiralityList.Count) return 0;
                    MinorConstants I1;
                    MinorConstants I2;

                    I1 = admiralityList[index];
                    I2 = admiralityList[index+1];

                    double result = 0.0;
                    // t is hours since the matched row's Date, from 0 up to just under 24.
                    double t = maxTime;

                    TideConstant ttM2 = new TideConstant();
                    TideConstant ttS2 = new TideConstant();
                    TideConstant ttO1 = new TideConstant();
                    TideConstant ttK1 = new TideConstant();

                    // Unlike the FirstOrDefault lookups elsewhere, a later entry with the same
                    // name overrides an earlier one; a missing constituent stays a zero struct and
                    // contributes 0.
                    foreach (var PP in Constants)
                    {
                        if (PP.Item1 == "M2")
                        {
                            ttM2 = PP.Item2;
                        }
                        else if (PP.Item1 == "S2")
                        {
                            ttS2 = PP.Item2;
                        }
                        else if (PP.Item1 == "O1")
                        {
                            ttO1 = PP.Item2;
                        }
                        else if (PP.Item1 == "K1")
                        {
                            ttK1 = PP.Item2;
                        }
                    }

                    // Each difference is the first day's angle minus the next day's; MultiplePart
                    // then picks how many full turns to add so the daily advance exceeds 600
                    // degrees for M2 and S2 and 300 for K1 and O1.
                    double M2A1A2 = I1.M2_A - I2.M2_A;
                    double S2A1A2 = I1.S2_A - I2.S2_A;
                    double K1A1A2 = I1.K1_A - I2.K1_A;
                    double O1A1A2 = I1.O1_A - I2.O1_A;

                    double M2Addtime = 0;
                    double S2Addtime = 0;
                    double K1Addtime = 0;
                    double O1Addtime = 0;

                    MultiplePart(M2A1A2, 600, out M2Addtime);
                    MultiplePart(S2A1A2, 600, out S2Addtime);
                    MultiplePart(K1A1A2, 300, out K1Addtime);
                    MultiplePart(O1A1A2, 300, out O1Addtime);



                  

                    // Degrees per hour by which the angle falls through the day. Example: M2_A of
                    // 10 then 30 gives -20; MultiplePart returns 2 (700 > 600), so DM2A = 700 /
                    // 24, about 29.17. At t = 24 the angle is 10 - 700 = -690, which equals 30
                    // modulo 360 and meets the next row.
                    double DM2A = (M2A1A2 + 360.0*M2Addtime)/24.0;
                    double DS2A = (S2A1A2 + 360.0*S2Addtime)/24.0;
                    double DK1A = (K1A1A2 + 360.0*K1Addtime)/24.0;
                    double DO1A = (O1A1A2 + 360.0*O1Addtime)/24.0;

                    // Factors are interpolated linearly from I1 toward I2 over the 24 hours, with
                    // no turn handling since they are not angles.
                    double DM2F = (I2.M2_F - I1.M2_F) / 24.0;
                    double DS2F = (I2.S2_F - I1.S2_F) / 24.0;
                    double DK1F = (I2.K1_F - I1.K1_F) / 24.0;
                    double DO1F = (I2.O1_F - I1.O1_F) / 24.0;

                    // The stored constituent phase is added to the row's angle, which is then
                    // moved back by rate * t.
                    double M2Angle = I1.M2_A + ttM2.Phaseshift_deg;
                    double S2Angle = I1.S2_A + ttS2.Phaseshift_deg;
                    double K1Angle = I1.K1_A + ttK1.Phaseshift_deg;
                    double O1Angle = I1.O1_A + ttO1.Phaseshift_deg;

                    double NewM2Angle = M2Angle - DM2A * t;
                    double NewS2Angle = S2Angle - DS2A * t;
                    double NewK1Angle = K1Angle - DK1A * t;
                    double NewO1Angle = O1Angle - DO1A * t;


                    double NewM2Amplitude = ttM2.Amplitude_m * (I1.M2_F + DM2F * t);
                    double NewS2Amplitude = ttS2.Amplitude_m * (I1.S2_F + DS2F * t);
                    double NewK1Amplitude = ttK1.Amplitude_m * (I1.K1_F + DK1F * t);

                    double NewO1Amplitude = ttO1.Amplitude_m * (I1.O1_F + DO1F * t);

                    // Here the sine parts feed the overtides and the cosine parts form the height,
                    // with X and Y swapped relative to CalculateAdmirality58Method; the overtide
                    // algebra below is otherwise the same, and K1 and O1 add only cosine parts.
                    double M2_X = NewM2Amplitude * Math.Sin(Math.PI / 180d * NewM2Angle);
                    double S2_X = NewS2Amplitude * Math.Sin(Math.PI / 180d * NewS2Angle);


                    double M2_Y = NewM2Amplitude * Math.Cos(Math.PI / 180d * NewM2Angle);
                    double S2_Y = NewS2Amplitude * Math.Cos(Math.PI / 180d * NewS2Angle);
                    double K1_Y = NewK1Amplitude * Math.Cos(Math.PI / 180d * NewK1Angle);
                    double O1_Y = NewO1Amplitude * Math.Cos(Math.PI / 180d * NewO1Angle);


                    // Same folding as in CalculateAdmirality58Method: U in [0, 180) with tempry
                    // carrying the sign, and the same NaN result when the sine sum is exactly 0.
                    double U = 57.29577951308232 * Math.Atan((M2_X + S2_X) / (M2_Y + S2_Y));
                    if (U < 0)
                        U = U + 180d;

                    double tempry = (M2_X + S2_X) / Math.Sin(Math.PI / 180d * U);
                    double V = (2 * U) + f4;
                    double dryv2 = tempry * tempry * F4;
                    double W = (3 * U) + f6;
                    double dryv3 = tempry * tempry * tempry * F6;

                    double dryv2c = dryv2 * Math.Cos(Math.PI / 180d * V);
                    double dryvc3 = dryv3 * Math.Cos(Math.PI / 180d * W);

                    // Only the four main constituents form the height on this route; no minor
                    // constituents are added.
                    result += M2_Y;
                    result += S2_Y;
                    result += K1_Y;
                    result += O1_Y;

                    result += dryv2c;
                    result += dryvc3;

                    return result;

                }
        }
        /// <summary>
        /// Calculate tide and add the mean sea level
        /// </summary>
        /// <param name="date"></param>
        /// <param name="MSL_m"></param>
        /// <returns></returns>
        public double GetTideAtTime(DateTime date, double MSL_m)
        {
            // The inner call already applies offset and scaleFactor, so MSL_m is added unscaled.
            // Example: scaleFactor 1.2, raw tide 0.5 m and MSL_m 2.0 give 0.6 + 2.0 = 2.6 m.
            return GetTideAtTime(date) + MSL_m;
        }

        public double GetTideAtTime(DateTime date)
        {
            // offset is applied once here, before any route runs.
            date = date.Add(offset);
            double Result = 0.0;
            
            // With the Admiralty flag, a file path selects the per-day table and an empty path the
            // computed Admiralty sum; without the flag, the full harmonic sum is used.
            if (useAdmiralityMethod)
            {
                if (absoluteFilePathToAdmiralityConstants.Length > 0)
                {
                    Result = CalculateTideAdmiralityFromTime(date);
                }
                else
                {
                    Result = CalculateResult77Method(date);
                    if (Math.Abs(CalculateAdmirality58Method(date, Constants) - Result) > 0.1) {
                    }
                }
            }
            else
            {
                Result = Calculate58Method(date);
            }
            // scaleFactor applies to every route, including the 0 returned when the table has no
            // row for the date.
            return Result * scaleFactor;
        }

        private double CalculateResult77Method(DateTime date)
        {

            // Looks up the first M2, S2, O1 and K1 entries, each missing one defaulting to
            // amplitude and phase 0, and passes them with the day's astronomical arguments and
            // this instance's overtide coefficients to CalcAdmialityAtTime.
            double h_deg;
            double p_deg;
            double N_deg;
            double s_deg;
            double p1_deg;
            calculateSHPN(date, out h_deg, out p_deg, out N_deg, out s_deg, out p1_deg);

            // CalcAdmialityAtTime takes N in radians but s, h and p in degrees.
            double N_rad = N_deg * Math.PI / 180.0;
            var resM2 = Constants.FirstOrDefault((it) => it.Item1 == "M2");
            var resS2 = Constants.FirstOrDefault((it) => it.Item1 == "S2");
            var resO1 = Constants.FirstOrDefault((it) => it.Item1 == "O1");
            var resK1 = Constants.FirstOrDefault((it) => it.Item1 == "K1");
            //S2
            double A_S2 = 0.0, dlug_S2 = 0.0;
            if (resS2 != null)
            {
                A_S2 = resS2.Item2.Amplitude_m;
                dlug_S2 = resS2.Item2.Phaseshift_deg;
            }
            //M2
            double A_m2 = 0.0, dlug_m2 = 0.0;
            if (resM2 != null)
            {
                A_m2 = resM2.Item2.Amplitude_m;
                dlug_m2 = resM2.Item2.Phaseshift_deg;
            }
            //K1
            double A_K1 = 0.0, dlug_K = 0.0;
            if (resK1 != null)
            {
                A_K1 = resK1.Item2.Amplitude_m;
                dlug_K = resK1.Item2.Phaseshift_deg;
            }

            //O1
            double A_O1 = 0.0, dlug_O1 = 0.0;
            if (resO1 != null)
            {
                A_O1 = resO1.Item2.Amplitude_m;
                dlug_O1 = resO1.Item2.Phaseshift_deg;
            }

            // Hour of day without seconds, unlike GetHarmonicValueSin and GetHarmonicValueCos,
            // which include them; 10:15:45 gives 10.25.
            double timeInHours = date.Hour + date.Minute / 60d;
            return CalcAdmialityAtTime(timeInHours, N_rad, s_deg, h_deg, p_deg, this.F4, this.f4, this.F6, this.f6, A_m2, A_S2, A_K1, A_O1, dlug_m2, dlug_S2, dlug_K, dlug_O1);
        }
        #region Astronomical arguments and Admiralty method

        /// <summary>
        /// Calculate I, v, E2v
        /// </summary>
        /// <param name="N_deg"></param>
        /// <param name="I"></param>
        /// <param name="nu_deg"></param>
        /// <param name="ksi_deg"></param>
        /// <param name="nup_deg"></param>
        /// <param name="nupp_deg"></param>
        internal void calculateIvE2v(double N_deg, out double I, out double nu_deg, out double ksi_deg, out double nup_deg, out double nupp_deg)
        {
            I = Math.Acos(0.9136949 - 0.0356926 * Math.Cos(N_deg * Math.PI / 180.0)) * 180.0 / Math.PI;
            // Asin keeps nu_rad within [-90, 90] degrees; ksi on the next line uses this unfolded
            // value.
            double nu_rad = Math.Asin(0.0897056 * Math.Sin(N_deg * Math.PI / 180.0) / Math.Sin(I * Math.PI / 180.0));
            double ksi_rad = (N_deg * Math.PI / 180.0) - 2.0 * Math.Atan(0.64412 * Math.Tan(N_deg * Math.PI / 180.0 / 2.0)) - nu_rad;
            // Folding into [0, 360) needs the +360 step because asin and the C# % operator return
            // negative results for negative inputs; the whole turn leaves every sine and cosine
            // that uses these values unchanged.
            nu_deg = nu_rad * 180.0 / Math.PI % 360;
            if (nu_deg < 0) nu_deg = nu_deg + 360.0;
            if (nu_deg >= 360) nu_deg = nu_deg - 360.0;
            // The extra -360 and second % give a value in (-360, 0], which the next line lifts
            // into [0, 360).
            ksi_deg = (ksi_rad * 180.0 / Math.PI % 360 - 360.0) % 360;
            if (ksi_deg < 0) ksi_deg = ksi_deg + 360.0;
            if (ksi_deg >= 360) ksi_deg = ksi_deg - 360.0;
            // Atan rather than Atan2, so the raw angle lies within (-90, 90) degrees before
            // folding.
            nup_deg = Math.Atan(Math.Sin(2.0 * I * Math.PI / 180.0) * Math.Sin(nu_rad) / (Math.Sin(2.0 * I * Math.PI / 180.0) * Math.Cos(nu_rad) + 0.334766)) * 180.0 / Math.PI % 360;
            if (nup_deg < 0) nup_deg = nup_deg + 360.0;
            if (nup_deg >= 360) nup_deg = nup_deg - 360.0;
            nupp_deg = Math.Atan(Math.Pow(Math.Sin(I * Math.PI / 180.0), 2) * Math.Sin(2.0 * nu_rad) / (Math.Pow(Math.Sin(I * Math.PI / 180.0), 2) * Math.Cos(2.0 * nu_rad) + 0.0727)) * 180.0 / Math.PI % 360;
            if (nupp_deg < 0) nupp_deg = nupp_deg + 360.0;
            if (nup_deg >= 360) nup_deg = nup_deg - 360.0;
        }

        /// <summary>
        /// Calculate h, p, N, p1 and s
        /// </summary>
        /// <param name="date"></param>
        /// <param name="h_deg"></param>
        /// <param name="p_deg"></param>
        /// <param name="N_deg"></param>
        /// <param name="s_deg"></param>
        /// <param name="p1_deg"></param>
        internal void calculateSHPN(DateTime date, out double h_deg, out double p_deg, out double N_deg, out double s_deg, out double p1_deg)
        {
            // year counts from 1900; yearday is (Year - 1901) / 4 in integer division plus the
            // zero-based day of the year, so the per-day rates below also absorb leap days.
            int year = date.Year - 1900;

            int yearday = ((date.Year - 1901) / 4) + date.DayOfYear - 1;

            // The hour term is multiplied by 0.0, so s, h and p stay constant over a calendar day.
            // % 360.0 reduces them but keeps the sign of its operand, so unlike N they are not
            // folded.
            s_deg = (277.0256206 + 129.38482032 * year + 13.176396768 * +yearday + 0.0 * ((date.Hour) + (date.Minute) / 60.0)) % 360.0;
            h_deg = (280.1895014 - 0.238724988 * year + 0.9856473288 * yearday + 0.0 * ((date.Hour) + (date.Minute) / 60.0)) % 360.0;
            p_deg = (334.3837214 + 40.66246584 * year + 0.111404016 * yearday + 0.0 * ((date.Hour) + (date.Minute) / 60.0)) % 360.0;
            // Example with year = 100 and yearday = 24: 259.156 - 1932.819 - 1.271 = -1674.933; %
            // 360 gives -234.933, and the fold below gives 125.067 degrees.
            N_deg = (259.1560564 - 19.328185764 * year - 0.0529539336 * yearday - 0.0 * ((date.Hour) + (date.Minute) / 60.0));
            N_deg = N_deg % 360.0;
            if (N_deg < 0) N_deg = N_deg + 360.0;
            if (N_deg >= 360) N_deg = N_deg - 360.0;

            // p1 grows 0.017192 degrees per year and is left unreduced.
            p1_deg = 281.2209 + 0.017192 * year;
        }


        /// <summary>
        /// Calculates tide at given time from M2, S2, K1 and O1 with their minor constituents and the overtides
        /// </summary>
        /// <param name="timeInHours"></param>
        /// <param name="N">Longitude of the moon's node in radians</param>
        /// <param name="s"></param>
        /// <param name="h"></param>
        /// <param name="p"></param>
        /// <param name="F4"></param>
        /// <param name="ff4"></param>
        /// <param name="F6"></param>
        /// <param name="ff6"></param>
        /// <param name="M2Amplitude"></param>
        /// <param name="S2Amplitude"></param>
        /// <param name="K1Amplitude"></param>
        /// <param name="O1Amplitude"></param>
        /// <param name="M2Phaseshift_deg"></param>
        /// <param name="S2Phaseshift_deg"></param>
        /// <param name="K1Phaseshift_deg"></param>
        /// <param name="O1Phaseshift_deg"></param>
        /// <returns></returns>
        static double CalcAdmialityAtTime(double timeInHours, double N, double s, double h, double p,
                        double F4, double ff4,
                        double F6, double ff6,
                        double M2Amplitude, double S2Amplitude, double K1Amplitude, double O1Amplitude,
                        double M2Phaseshift_deg, double S2Phaseshift_deg, double K1Phaseshift_deg, double O1Phaseshift_deg
            )
        {
            // Static and free of instance state: every input, including the overtide coefficients,
            // comes through parameters, and timeInHours is the hour of day.
            double pi180 = Math.PI / 180.0;

            // f and the w_ values are node-factor series in cos kN, and the ksi_ values are phase
            // corrections in degrees from sine series in kN. Example: f is 0.9633 at N = 0 and
            // 1.0379 at N = pi.
            double f = 1.0004 - 0.0373 * Math.Cos(N) + 0.0002 * Math.Cos(2 * N);
            double w_m2 = 1.0241 + 0.2863 * Math.Cos(N) + 0.0083 * Math.Cos(2 * N) - 0.0015 * Math.Cos(3 * N);
            double w_k1 = 1.0060 + 0.1150 * Math.Cos(N) - 0.0088 * Math.Cos(2 * N) + 0.0006 * Math.Cos(3 * N);
            double w_o1 = 1.0129 + 0.1676 * Math.Cos(N) - 0.0170 * Math.Cos(2 * N) + 0.0016 * Math.Cos(3 * N);
            double w_p1 = 1.0089 + 0.1871 * Math.Cos(N) - 0.0147 * Math.Cos(2 * N) + 0.0014 * Math.Cos(3 * N);
            double ksi = -2.14 * Math.Sin(N);
            double ksi_m2 = -17.74 * Math.Sin(N) + 0.68 * Math.Sin(2 * N) - 0.04 * Math.Sin(3 * N);
            double ksi_k1 = -8.86 * Math.Sin(N) + 0.68 * Math.Sin(2 * N) - 0.07 * Math.Sin(3 * N);
            double ksi_o1 = -12.94 * Math.Sin(N) + 1.34 * Math.Sin(2 * N) - 0.19 * Math.Sin(3 * N);
            double ksi_p1 = -10.80 * Math.Sin(N) - 1.34 * Math.Sin(2 * N) + 0.19 * Math.Sin(3 * N);
            // 2 * Math.PI / 180 * p converts p from degrees and doubles it, and is then combined
            // with N, which is already in radians.
            double a_m2 = 1.0 - 0.2505 * Math.Cos(2 * Math.PI / 180 * p) - 0.1102 * Math.Cos(2 * Math.PI / 180 * p - N) - 0.0156 * Math.Cos(2 * Math.PI / 180 * p - 2 * N) - 0.0370 * Math.Cos(N);
            double b_m2 = -0.2505 * Math.Sin(2 * Math.PI / 180 * p) - 0.1102 * Math.Sin(2 * Math.PI / 180 * p - N) - 0.0156 * Math.Sin(2 * Math.PI / 180 * p - 2 * N) - 0.0370 * Math.Sin(N);
            double a_k1 = 2 * Math.Cos(Math.PI / 180 * p) + 0.4 * Math.Cos(Math.PI / 180 * p - N);
            double b_k1 = Math.Sin(Math.PI / 180 * p) + 0.2 * Math.Sin(Math.PI / 180 * p - N);
            double b_m2_atan2 = Math.Atan2(b_m2, a_m2);
            // Dividing a by cos(atan2(b, a)) equals sqrt(a^2 + b^2), so r and alfa are the
            // magnitudes of the (a, b) pairs and epsilon the K1 pair's angle in degrees; r scales
            // only the fourth M2-group term, alfa and epsilon only the fourth K1-group term.
            double r = a_m2 / Math.Cos(b_m2_atan2);
            double b_k1_atan2 = Math.Atan2(b_k1, a_k1);
            double alfa = a_k1 / Math.Cos(b_k1_atan2);
            double epsilon = b_k1_atan2 * 180.0 / Math.PI;

            // Arguments in degrees; each term below uses 360 - (argument + correction) + phase -
            // speed * t, and the 360 does not change the cosine.
            double alfaM2_deg = -2 * s + 2 * h;
            double alfaS2_deg = -3 * s + 2 * h + p;
            double alfaK1_deg = -3 * s + 4 * h - p;
            double alfaO1_deg = -1 * s + 2 * h - p + 180;
            double alfa1_deg = -4 * s + 2 * h + 2 * p;
            double alfa2_deg = -4 * s + 4 * h;
            double alfa3_deg = -1 * s + p + 180;
            double alfa4_deg = 0.0;
            double alfa5_deg = 2 * h;
            double alfa6_deg = -1 * h + 282;
            double alfa7_deg = 1 * h + 258;
            double alfa8_deg = h + 90.0;
            double alfa9_deg = -h + 270;
            double alfa10_deg = s + h - p + 90.0;
            double alfa11_deg = -s + h + 90.0;
            double alfa12_deg = -2 * h + 192.0;
            double alfa13_deg = 3 * h + 90.0;
            double alfa14_deg = s - h + p + 90.0;
            double alfa15_deg = 2 * h + 168.0;
            double alfa16_deg = 2 * s - h + 90.0;

            // Fixed phase offsets in degrees added to individual M2-group arguments; four of the
            // seven are 0.
            double m2ff = 0.0;
            double dff = 14.6;
            double kff = 1.1E1;
            double oo1ff = 0.0;
            double oo1ffp = 0.0;
            double rngff = 2.05E1;
            double pff = 0.0;

            ///M2
            double sumaX = 0.0;
            double sumaY = 0.0;
            // M2 group with the same ratios as CalculateAdmirality58Method (1, 0.194, 0.038,
            // 0.028, 0.026, 0.024, 0.007) and speeds rounded to two decimals; sumaX uses cosine
            // for the height and sumaY sine for the overtides.
            sumaX += f * M2Amplitude * 1.0 * Math.Cos(pi180 * (360.0 - (alfaM2_deg + ksi + m2ff) + M2Phaseshift_deg - 28.98 * timeInHours));
            sumaX += f * M2Amplitude * 0.194 * Math.Cos(pi180 * (360.0 - (alfaS2_deg + ksi + dff) + M2Phaseshift_deg - 28.44 * timeInHours));
            sumaX += f * M2Amplitude * 0.038 * Math.Cos(pi180 * (360.0 - (alfaK1_deg + ksi + kff) + M2Phaseshift_deg - 28.51 * timeInHours));
            sumaX += r * M2Amplitude * 0.028 * Math.Cos(pi180 * (360.0 - (alfaO1_deg + ksi + oo1ff) + M2Phaseshift_deg - 29.53 * timeInHours));
            sumaX += f * M2Amplitude * 0.026 * Math.Cos(pi180 * (360.0 - (alfa1_deg + ksi + oo1ffp) + M2Phaseshift_deg - 27.9 * timeInHours));
            sumaX += f * M2Amplitude * 0.024 * Math.Cos(pi180 * (360.0 - (alfa2_deg + ksi + rngff) + M2Phaseshift_deg - 27.97 * timeInHours));
            sumaX += f * M2Amplitude * 0.007 * Math.Cos(pi180 * (360.0 - (alfa3_deg + ksi + pff) + M2Phaseshift_deg - 29.46 * timeInHours));

            sumaY += f * M2Amplitude * 1.0 * Math.Sin(pi180 * (360.0 - (alfaM2_deg + ksi + m2ff) + M2Phaseshift_deg - 28.98 * timeInHours));
            sumaY += f * M2Amplitude * 0.194 * Math.Sin(pi180 * (360.0 - (alfaS2_deg + ksi + dff) + M2Phaseshift_deg - 28.44 * timeInHours));
            sumaY += f * M2Amplitude * 0.038 * Math.Sin(pi180 * (360.0 - (alfaK1_deg + ksi + kff) + M2Phaseshift_deg - 28.51 * timeInHours));
            sumaY += r * M2Amplitude * 0.028 * Math.Sin(pi180 * (360.0 - (alfaO1_deg + ksi + oo1ff) + M2Phaseshift_deg - 29.53 * timeInHours));
            sumaY += f * M2Amplitude * 0.026 * Math.Sin(pi180 * (360.0 - (alfa1_deg + ksi + oo1ffp) + M2Phaseshift_deg - 27.9 * timeInHours));
            sumaY += f * M2Amplitude * 0.024 * Math.Sin(pi180 * (360.0 - (alfa2_deg + ksi + rngff) + M2Phaseshift_deg - 27.97 * timeInHours));
            sumaY += f * M2Amplitude * 0.007 * Math.Sin(pi180 * (360.0 - (alfa3_deg + ksi + pff) + M2Phaseshift_deg - 29.46 * timeInHours));

            // Only the cosine sum enters the height; sumaY waits for the overtide step.
            double result = 0.0;
            result += sumaX;

            ///S2
            double S2_X = 0.0;
            double S2_Y = 0.0;
            // S2 group: four terms at ratios 1, 0.272, 0.059 and 0.028, with w_m2 and ksi_m2
            // applied to the second term only.
            S2_X += S2Amplitude * Math.Cos(pi180 * (360.0 - alfa4_deg + S2Phaseshift_deg - 30.0 * timeInHours));
            S2_X += S2Amplitude * 0.272 * w_m2 * Math.Cos(pi180 * (360.0 - (alfa5_deg + ksi_m2) + S2Phaseshift_deg - 30.08 * timeInHours));
            S2_X += S2Amplitude * 0.059 * Math.Cos(pi180 * (360.0 - alfa6_deg + S2Phaseshift_deg - 29.96 * timeInHours));
            S2_X += S2Amplitude * 0.028 * Math.Cos(pi180 * (360.0 - alfa7_deg + S2Phaseshift_deg - 30.04 * timeInHours));

            S2_Y += S2Amplitude * Math.Sin(pi180 * (360.0 - alfa4_deg + S2Phaseshift_deg - 30.0 * timeInHours));
            S2_Y += S2Amplitude * 0.272 * w_m2 * Math.Sin(pi180 * (360.0 - (alfa5_deg + ksi_m2) + S2Phaseshift_deg - 30.08 * timeInHours));
            S2_Y += S2Amplitude * 0.059 * Math.Sin(pi180 * (360.0 - alfa6_deg + S2Phaseshift_deg - 29.96 * timeInHours));
            S2_Y += S2Amplitude * 0.028 * Math.Sin(pi180 * (360.0 - alfa7_deg + S2Phaseshift_deg - 30.04 * timeInHours));

            result += S2_X;

            //K1
            result += K1Amplitude * w_k1 * Math.Cos(pi180 * (360.0 - (alfa8_deg + ksi_k1) + K1Phaseshift_deg - 15.04 * timeInHours));
            // The K1 group is nine cosine terms, some scaled by w_k1, w_o1, w_p1 or alfa; with no
            // sine sums kept, K1 takes no part in the overtides.
            result += K1Amplitude * 0.331 * Math.Cos(pi180 * (360.0 - alfa9_deg + K1Phaseshift_deg - 14.96 * timeInHours));
            result += K1Amplitude * w_o1 * 0.079 * Math.Cos(pi180 * (360.0 - alfa10_deg + ksi_o1 + K1Phaseshift_deg - 15.59 * timeInHours));
            result += K1Amplitude * alfa * 0.071 * Math.Cos(pi180 * (360.0 - alfa11_deg + epsilon + K1Phaseshift_deg - 14.49 * timeInHours));
            result += K1Amplitude * 0.019 * Math.Cos(pi180 * (360.0 - alfa12_deg + K1Phaseshift_deg - 14.92 * timeInHours));
            result += K1Amplitude * 0.014 * Math.Cos(pi180 * (360.0 - alfa13_deg + K1Phaseshift_deg - 15.12 * timeInHours));
            result += K1Amplitude * w_o1 * 0.008 * Math.Cos(pi180 * (360.0 - alfa14_deg + ksi_o1 + K1Phaseshift_deg - 15.51 * timeInHours));
            result += K1Amplitude * 0.008 * Math.Cos(pi180 * (360.0 - alfa15_deg + K1Phaseshift_deg - 15.08 * timeInHours));
            result += K1Amplitude * w_p1 * 0.006 * Math.Cos(pi180 * (360.0 - alfa16_deg - ksi_p1 + K1Phaseshift_deg - 16.06 * timeInHours));

            //O1
            double argO1 = (-2.0 * s + h + 270.0) % 360.0;
            // O1-group arguments reduced with % 360, which may leave them negative; they enter
            // with a minus sign and no 360 term, equivalent in cosine to the 360 - argument form
            // used above.
            double argQ1 = (-3.0 * s + h + p + 270.0) % 360.0;
            double argRho = (3.0 * (h - s) - p + 270.0) % 360.0;
            double arg2Q1 = (-4.0 * s + h + 2.0 * p + 270.0) % 360.0;
            double argSigma1 = (-4.0 * s + 3.0 * h + 270.0) % 360.0;

            // O1 group: five cosine terms at ratios 1, 0.194, 0.038, 0.026 and 0.012; only the
            // main term carries a node factor, w_p1.
            double O1_part = w_p1 * O1Amplitude * Math.Cos(pi180 * (-argO1 + O1Phaseshift_deg - 13.94 * timeInHours));
            double Q1_part = O1Amplitude * 0.194 * Math.Cos(pi180 * (-argQ1 + O1Phaseshift_deg - 13.4 * timeInHours));
            double Rho_part = O1Amplitude * 0.038 * Math.Cos(pi180 * (-argRho + O1Phaseshift_deg - 13.47 * timeInHours));
            double Q2_part = O1Amplitude * 0.026 * Math.Cos(pi180 * (-arg2Q1 + O1Phaseshift_deg - 12.85 * timeInHours));
            double Sigma1_part = O1Amplitude * 0.012 * Math.Cos(pi180 * (-argSigma1 + O1Phaseshift_deg - 12.93 * timeInHours));

            result += O1_part;
            result += Q1_part;
            result += Rho_part;
            result += Q2_part;
            result += Sigma1_part;

            // overtides
            double U = 57.29577951308232 * Math.Atan((sumaY + S2_Y) / (sumaX + S2_X));
            if (U < 0)
                U = U + 180d;

            // Overtides from the combined M2 and S2 sums, with the same folding, sign handling and
            // NaN case as in CalculateAdmirality58Method.
            double tempry = (sumaY + S2_Y) / Math.Sin(pi180 * U);
            double V = (2 * U) + ff4;
            double dryv2 = tempry * tempry * F4;
            double W = (3 * U) + ff6;
            double dryv3 = tempry * tempry * tempry * F6;
            double dryv2c = dryv2 * Math.Cos(pi180 * V);
            double dryvc3 = dryv3 * Math.Cos(pi180 * W);

            result += dryv2c;
            result += dryvc3;
            return result;
        }
        #endregion

        public static TimeSpan TimeSpanRoundToMinutes(TimeSpan timeSpan)
        {
            // Rounds up to the next whole 100 ms: 1234.5 ms becomes ceil(12.345) = 13, so 1300 ms;
            // negative spans move toward zero, -1234.5 ms giving -1200 ms. Convert.ToInt32 throws
            // OverflowException once the 100 ms count leaves the Int32 range, about 2485 days.
            return TimeSpan.FromMilliseconds(Convert.ToInt32(Math.Ceiling(timeSpan.TotalMilliseconds * 0.01)) * 100d);
        }
        public static DateTime DateTimeRoundUp(DateTime datetime, TimeSpan timeResolution)
        {
            // Ceiling to a multiple of timeResolution in ticks, keeping Kind: 1050 ticks with
            // resolution 100 gives (1050 + 99) / 100 * 100 = 1100, while 1000 stays 1000. A zero
            // resolution throws DivideByZeroException.
            return new DateTime((datetime.Ticks + timeResolution.Ticks - 1) / timeResolution.Ticks * timeResolution.Ticks, datetime.Kind);
        }

        public static DateTime DateTimeRoundUp2(DateTime dt, TimeSpan d)
        {
            // Same result as DateTimeRoundUp, reached through the remainder: 1050 % 100 = 50, so
            // delta is 50 and the result 1100; an exact multiple gets delta 0.
            var tick = dt.Ticks % d.Ticks;
            var delta = tick != 0 ? d.Ticks - tick : 0;
            return new DateTime(dt.Ticks + delta, dt.Kind);
        }
        public static DateTime DateTimeRoundDown(DateTime dt, TimeSpan d)
        {
            // Drops the remainder, so 1050 ticks with d of 100 become 1000.
            var delta = dt.Ticks % d.Ticks;
            return new DateTime(dt.Ticks - delta, dt.Kind);
        }
        public static DateTime DateTimeRoundToNearest(DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;
            // Rounds up only when the remainder is strictly more than half of d, so an exact
            // midpoint rounds down: with d of 10 minutes, 12:05:00 becomes 12:00 and 12:06 becomes
            // 12:10.
            var roundUp = delta > d.Ticks / 2;
            return new DateTime(dt.Ticks + (roundUp ? d.Ticks : 0) - delta, dt.Kind);
        }

        /// <summary>
        /// Sets n1 to the smallest n from 0 to 4 for which M2A1A2 + 360n exceeds maxDegree, leaving
        /// 0 if even n = 4 falls short. When both source angles lie in [0, 360), the difference is
        /// in (-360, 360), so n is 1 to 3 for 600 and 0 to 2 for 300; example -20 with 300 gives 1,
        /// with 600 gives 2.
        /// </summary>
        private static void MultiplePart(double M2A1A2, double maxDegree, out double n1) {
            n1 = 0;

            if (M2A1A2 > maxDegree)
            {
                n1 = 0;
            }
            else if (M2A1A2 + 360 > maxDegree)
            {
                n1 = 1;
            }
            else if (M2A1A2 + 720 > maxDegree)
            {
                n1 = 2;
            }
            else if (M2A1A2 + 1080 > maxDegree)
            {
                n1 = 3;
            }
            else if (M2A1A2 + 1440 > maxDegree)
            {
                n1 = 4;
            }
        }

        /// <summary>
        /// Samples the tide every min minutes from startTime up to but not including startTime plus
        /// days, so days = 7 and min = 15 give 7 * 24 * 4 = 672 points. Each y is GetTideAtTime
        /// (offset and scaleFactor applied) plus meanSealevel, and localTimeShiftHours moves only
        /// the time fed to that call. days of 0 or less returns an empty list, and min must be
        /// positive or the loop never reaches endTime.
        /// </summary>
        public List<EVector2D> CalculateTidesAdm(DateTime startTime, int days = 7, int min = 15, double shift = 0.0, double localTimeShiftHours = 0.0)
        {
            List<EVector2D> list = new List<EVector2D>();

            DateTime endTime = startTime.AddDays(days);
            TimeSpan range = endTime - startTime;

            DateTime current = startTime;

            while (range.TotalMinutes > 0)
            {
                double t = GetTideAtTime(current.AddHours(localTimeShiftHours));
                TimeSpan t1 = (current - startTime);
                TimeSpan t2 = t1.Add(TimeSpan.FromHours(shift));
                // x is the elapsed time plus shift hours, rounded up to a whole second: a shift of
                // 0.0001 h is 0.36 s, so the first point gets x = 1.
                double tsec = System.Math.Ceiling(t2.TotalSeconds);

                double zz = t + meanSealevel;
                list.Add(new EVector2D(tsec, zz));

                current = current.AddMinutes(min);
                range = endTime - current;
            }

            return list;
        }
    }
}
