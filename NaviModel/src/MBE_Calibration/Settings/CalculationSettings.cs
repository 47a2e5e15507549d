/*
 * Provides the settings tab for the MBE calibration calculator and keeps the calibration object in
 * step with it. The constructor turns tide and SVP correction on only when the calibration reports
 * such data, enables bathy correction and pushes those choices with Update. GetDynamicGrid builds
 * editor entries whose change handlers forward each new value to the calibration and refresh the
 * estimated final-step resolution shown as help text. For correction flags and search windows, the
 * handlers also call Update. ListSettings persists the method choice, the output choice and the
 * tide flag.
 */
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using static NaviModel.NaviModelOptions;
using System;
using System.Globalization;
using System.Linq;

namespace NaviModel.MBE_Calibration.Settings
{
    public class CalculationSettings : SettingsTab
    {
        /// <summary>
        /// Set at construction and cleared in Dispose; every handler and SetAllValues dereference
        /// it.
        /// </summary>
        private NaviModel.MBE.MBECalibration m_MBECalibration;
        public NaviModel.MBE.MBECalibration.autoMethods CalculationMethod;
        private bool UseTidalCorrection = true;
        private bool UseSVPCorrection = true;
        private bool UseBathyCorrection = true;
        /// <summary>
        /// Percentage of points drawn in the 3D view; the help text asks for a value from 1 to 100.
        /// </summary>
        private int UsepercentageOfPoitns = 100;

        private int NumberOfStepsAutoFind_deg = 18;
        /// <summary>
        /// The default search window is 20.48 degrees (0.5 * 2.0 * 1.024 * 20); the default time
        /// window is 0.64 s with 11 steps.
        /// </summary>
        private double BruteForceInterval_deg = 0.5 * 2.0 * 1.024 * 20;
        private int NumberOfStepsAutoFind_time = 10 + 1;
        private double BruteForceInterval_time = 0.64;
        private OutPutResults OutPutResult = OutPutResults.Stddev;
        private NaviModel.MBE.MBECalibration.SteppingTypes steppingType = NaviModel.MBE.MBECalibration.SteppingTypes.Symmetrical;

        /// <summary>
        /// Placeholder help text, used until updateEstimatedResolution replaces it with the
        /// computed final-step resolution.
        /// </summary>
        private string estimatedResolution_deg = "Select the number of steps to reach the result.";
        private string estimatedResolution_time = "Select the number of steps to reach the result.";

        public CalculationSettings(NaviModel.MBE.MBECalibration mbeCalibration) : base("Calculator Settings")
        {
            m_MBECalibration = mbeCalibration;
            UseTidalCorrection = m_MBECalibration.AnyTideExist();
            UseSVPCorrection = m_MBECalibration.AnySVPExist();
            // UseBathyCorrection starts true, so anyChanges always ends up true here and Update
            // always runs at construction.
            bool anyChanges = false;
            if (UseTidalCorrection)
            {
                m_MBECalibration.SetTideUsage(UseTidalCorrection); anyChanges = true;
            }
            if (UseSVPCorrection)
            {
                m_MBECalibration.SetSVPUsage(UseSVPCorrection); anyChanges = true;
            }
            if (UseBathyCorrection)
            {
                m_MBECalibration.SetBathyUsage(UseBathyCorrection); anyChanges = true;
            }
            if (anyChanges)
            {
                m_MBECalibration.Update(m_MBECalibration);
            }
        }

        /// <summary>
        /// Selects which calculation results the status bar shows; Display maps each combination
        /// back to the individual methods.
        /// </summary>
        enum OutPutResults
        {
            [FriendlyName("Std. Deviation")]
            Stddev = 0,
            [FriendlyName("Average")]
            Mean,
            [FriendlyName("Median")]
            Median,
            [FriendlyName("Std. Deviation & Average")]
            StddevAndMean,
            [FriendlyName("Std. Deviation & Median")]
            StddevAndMedian,
            [FriendlyName("Average & Median")]
            MeanAndMedian,
            [FriendlyName("All")]
            All
        }

        public override void Dispose()
        {
            m_MBECalibration = null;
            base.Dispose();
        }

        /// <summary>
        /// Tells whether the given method's result is part of the chosen output; for example,
        /// StddevAndMedian gives true for Median and Stddev and false for Average. Any method not
        /// listed gives false.
        /// </summary>
        public bool Display(NaviModel.MBE.MBECalibration.autoMethods method)
        {
            switch (method)
            {
                case NaviModel.MBE.MBECalibration.autoMethods.Average:
                    return
                        OutPutResult == OutPutResults.Mean ||
                        OutPutResult == OutPutResults.MeanAndMedian ||
                        OutPutResult == OutPutResults.StddevAndMean ||
                        OutPutResult == OutPutResults.All;
                case NaviModel.MBE.MBECalibration.autoMethods.Median:
                    return
                        OutPutResult == OutPutResults.Median ||
                        OutPutResult == OutPutResults.MeanAndMedian ||
                        OutPutResult == OutPutResults.StddevAndMedian ||
                        OutPutResult == OutPutResults.All;
                case NaviModel.MBE.MBECalibration.autoMethods.Stddev:
                    return
                        OutPutResult == OutPutResults.Stddev ||
                        OutPutResult == OutPutResults.StddevAndMean ||
                        OutPutResult == OutPutResults.StddevAndMedian ||
                        OutPutResult == OutPutResults.All;
                default:
                    return false;
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Runs first so the step-count help texts built below show the current resolution
            // instead of the placeholder.
            updateEstimatedResolution();

            // The second argument of each entry matches the name of the field of this class that
            // the entry edits, and the handlers read that field after a change.
            dgc.addEnum(
                "Calculation Method",
                "CalculationMethod",
                "What method should be used for Auto calculations");

            dgc.addEnum(
                "Output Result",
                "OutPutResult",
                "What Calculation Result should be shown in the status bar");

            dynamicEntry tideCheck = dgc.addBool("Tidal Correction", "UseTidalCorrection", "Use Tidal Correction, Should be applied from within NaviEdit");
            tideCheck.onChanged += () =>
            {
                // Turning tide on without any tide data is rejected: a warning is shown, the flag
                // is reset to false, the grid is refreshed and the calibration is left as it was.
                // Turning tide off is always passed on.
                if (!m_MBECalibration.AnyTideExist() && UseTidalCorrection)
                {
                    EMessageBox.Show("No Tide found for any blocks.\nTide should be applied from within NaviEdit Jobplanner", "No Tide!", Alvetro.Utils.MessageIcon.Warning);
                    UseTidalCorrection = false;
                    Refresh(this);
                    return;
                }
                m_MBECalibration.SetTideUsage(UseTidalCorrection);
                m_MBECalibration.Update(m_MBECalibration);
            };


            dynamicEntry sVPCheck = dgc.addBool("SVP Correction", "UseSVPCorrection", "Use SVP Correction, Should be applied from within NaviEdit");
            sVPCheck.onChanged += () =>
            {
                // Same guard as for tide: SVP can only be turned on when at least one block has
                // SVP data.
                if (!m_MBECalibration.AnySVPExist() && UseSVPCorrection)
                {
                    EMessageBox.Show("No SVP found for any blocks.\nSVP should be applied from within NaviEdit Jobplanner", "No SVP Info!", Alvetro.Utils.MessageIcon.Warning);
                    UseSVPCorrection = false;
                    Refresh(this);
                    return;
                }
                m_MBECalibration.SetSVPUsage(UseSVPCorrection);
                m_MBECalibration.Update(m_MBECalibration);
            };

            dynamicEntry bathyCheck = dgc.addBool("Bathy Correction", "UseBathyCorrection", "Use Bathy Correction, Should be applied to use bathy correction.");
            bathyCheck.onChanged += () =>
            {
                m_MBECalibration.SetBathyUsage(UseBathyCorrection);
                m_MBECalibration.Update(m_MBECalibration);
            };

            // The help text is chosen when the grid is built, so an out-of-range value shows the
            // error message only after the grid is rebuilt.
            dynamicEntry pecentageOfPoints = dgc.addInt("Draw percentage in 3D view ", "UsepercentageOfPoitns", "%", 1, (UsepercentageOfPoitns > 0 && UsepercentageOfPoitns < 101) ? "Only use part of the points for drawing. Lowering the value will ease the stress on the system." : "Value must be > 0% and <= 100%");
            pecentageOfPoints.onChanged += () =>
            {
                // Only stores the percentage on the calibration; no Update follows.
                m_MBECalibration.SetDrawProcentageUsage(UsepercentageOfPoitns);
            };



            dgc.addCategory("Stepping method");

            dynamicEntry steppingTypeEntry = dgc.addEnum(
                "Stepping type ",
                "steppingType",
                "Select the stepping type to use for finding the minimum");
            // Changing the stepping type changes how the final resolution is computed, so the help
            // texts are recomputed and the grid is rebuilt to show them.
            steppingTypeEntry.onChanged += () =>
            {
                m_MBECalibration.SetSteppingType(steppingType);
                updateEstimatedResolution();
                RefreshDynamicGrid();
            };

            dgc.addCategory("Roll pitch and heading");

            dynamicEntry rollPitchSlider = dgc.addDouble(
                "Search window",
                "BruteForceInterval_deg",
                "°",
                1,
                (BruteForceInterval_deg > 0) ? "Select window for calculation " : "Value must be >= 0"
                );
            // A window change is stored, the resolution text is refreshed and the grid rebuilt,
            // and then Update runs on the calibration.
            rollPitchSlider.onChanged += () =>
            {
                m_MBECalibration.SetBruteForceInterval_deg(BruteForceInterval_deg);
                updateEstimatedResolution();
                RefreshDynamicGrid();
                m_MBECalibration.Update(m_MBECalibration);
            };

            dynamicEntry rollPitchEntry = dgc.addInt(
                "Number of steps ",
                "NumberOfStepsAutoFind_deg",
                "",
                1,
                (NumberOfStepsAutoFind_deg > 0) ? estimatedResolution_deg : "Value must be > 0"
            );
            // A step-count change updates the stored value and the resolution text only; no Update
            // follows.
            rollPitchEntry.onChanged += () =>
            {
                m_MBECalibration.SetNumberOfStepsAutoFind_deg(NumberOfStepsAutoFind_deg);
                updateEstimatedResolution();
                RefreshDynamicGrid();
            };


            dgc.addCategory("Time");

            dynamicEntry timeSlider = dgc.addDouble(
                "Search interval",
                "BruteForceInterval_time",
                "s",
                1,
                (BruteForceInterval_time > 0) ? "Select interval for fixed step calculation " : "Value must be >= 0"
            );
            timeSlider.onChanged += () =>
            {
                m_MBECalibration.SetBruteForceInterval_time(BruteForceInterval_time);
                updateEstimatedResolution();
                RefreshDynamicGrid();
                m_MBECalibration.Update(m_MBECalibration);
            };

            dynamicEntry timeEntry = dgc.addInt(
                "Number of steps ",
                "NumberOfStepsAutoFind_time",
                "",
                1,
                (NumberOfStepsAutoFind_time > 0) ? estimatedResolution_time : "Value must be > 0"
            );
            timeEntry.onChanged += () =>
            {
                m_MBECalibration.SetNumberOfStepsAutoFind_time(NumberOfStepsAutoFind_time);
                updateEstimatedResolution();
                RefreshDynamicGrid();
            };

            // Pushes the stepping type, windows and step counts into the calibration each time the
            // grid is built, so the calibration matches these fields even if no entry is changed.
            SetAllValues();
        }

        /// <summary>
        /// Both values use the current steppingType; with the defaults and Symmetrical stepping,
        /// the texts read 0.00031° and 0.00125s.
        /// </summary>
        private void updateEstimatedResolution()
        {
            double estimatedResolution_deg = GetResolutionOfLastStepsDeg(BruteForceInterval_deg, NumberOfStepsAutoFind_deg);
            double estimatedResolution_time = GetResolutionOfLastStepsDeg(BruteForceInterval_time, NumberOfStepsAutoFind_time);
            this.estimatedResolution_deg = "Select the number of steps to reach the result. " +
                Environment.NewLine +
                "Final step resolution " + estimatedResolution_deg.ToString("F5", CultureInfo.InvariantCulture) + "°";
            this.estimatedResolution_time = "Select the number of steps to reach the result." +
                Environment.NewLine +
                "Final step resolution " + estimatedResolution_time.ToString("F5", CultureInfo.InvariantCulture) + "s";
        }

        private void SetAllValues()
        {
            m_MBECalibration.SetSteppingType(steppingType);

            m_MBECalibration.SetBruteForceInterval_deg(BruteForceInterval_deg);
            m_MBECalibration.SetNumberOfStepsAutoFind_deg(NumberOfStepsAutoFind_deg);

            m_MBECalibration.SetBruteForceInterval_time(BruteForceInterval_time);
            m_MBECalibration.SetNumberOfStepsAutoFind_time(NumberOfStepsAutoFind_time);
        }

        /// <summary>
        /// Also used for the time window. Symmetrical stepping halves the window stepNumber - 2
        /// times, or not at all for 2 or fewer steps: 20.48 with 18 steps gives 20.48 / 65536 =
        /// 0.0003125, and 0.64 with 11 steps gives 0.64 / 512 = 0.00125. Fixed stepping divides the
        /// window evenly, so 20.48 / 18 ≈ 1.13778, and 0 steps gives infinity because the division
        /// is done in double. Other stepping types give 0.
        /// </summary>
        private double GetResolutionOfLastStepsDeg(double interval, int stepNumber)
        {
            double step = 0;
            switch (steppingType)
            {
                case NaviModel.MBE.MBECalibration.SteppingTypes.Symmetrical:
                    double st = interval;
                    for (int i = 1; i < (stepNumber - 1); i++)
                    {
                        st *= 0.5;
                    }
                    step = st;
                    break;

                case NaviModel.MBE.MBECalibration.SteppingTypes.FixedStepSize:
                    step = interval / stepNumber;
                    break;
            }
            return step;
        }

        /// <summary>
        /// Only the calculation method, the output choice and the tide flag are read or written
        /// here, and both enums default to Stddev. The other fields keep their initial values.
        /// </summary>
        public override void ListSettings(ESettingsFile sf)
        {
            sf.Enumm<NaviModel.MBE.MBECalibration.autoMethods>(ref CalculationMethod, "CalculationMethod", NaviModel.MBE.MBECalibration.autoMethods.Stddev);
            sf.Enumm<OutPutResults>(ref OutPutResult, "OutPutResult", OutPutResults.Stddev);
            sf.Boolean(ref UseTidalCorrection, "UseTidalCorrection");

            // On load, the stored tide flag is replaced by whether any tide data exists, matching
            // what the constructor does.
            if (sf.IsLoading())
            {
                UseTidalCorrection = m_MBECalibration.AnyTideExist();
            }
        }
    }
}
