/*
 * Runs once at startup through the notification system. On the first project-loaded notification
 * it reads the ROV type and license variant, picks the matching startup wizard and invokes it,
 * then detaches itself from its parent. Every license check that fails shows an error box and ends
 * the process with Environment.Exit. Because of that, an unlicensed type never reaches the wizard.
 * Any exception is logged and produces a null wizard, and Notify then simply skips invoking it.
 */
using System;
using System.Windows.Forms;
using Alvetro;
using Alvetro.Utils;

namespace NaviModel.ROV_Protocols
{
    public class MobulaInitializer : ENMSelectable
    {
        /// <summary>
        /// A "None" type ends the process inside ShowNoROVLicense, so GetROVWizard is never reached
        /// for it.
        /// </summary>
        private Action GetStartupWizard()
        {
            try
            {
                var rov = Utility.GetROVType();
                if (rov == "None")
                    ShowNoROVLicense(true);

                var variant = Utility.GetMobulaLicenseVariant();

                return GetROVWizard(rov, variant);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError($"[GSTWZRD]\t {e}");
            }

            return null;
        }

        /// <summary>
        /// Maps the ROV type string to a wizard delegate. Before returning, each case checks the
        /// matching flag in the allowed-type set and ends the process if it is missing. BlueROV and
        /// BlueROV2 share one flag and one wizard, and VideoRayPro4 and VideoRayPro5 share one
        /// flag. VideoRayDefender also rejects the Core variant. An unknown string is logged and
        /// gives null.
        /// </summary>
        public static Action GetROVWizard(string rovType, Utility.MobulaVariant variant)
        {
            try
            {
                // The allowed set is read from the license lock at the application's startup
                // folder. For example, if only the BlueROV flag is set, "VideoRayPro5" shows the
                // error box and exits before returning its wizard.
                var rovs = AlvetroLock.GetAllowedMobulaRovType(Application.StartupPath);
                switch (rovType)
                {
                    case "BlueROV":
                    case "BlueROV2":
                    {
                        if(!rovs.HasFlag(AlvetroLock.MobulaRovTypes.BlueROV))
                            ShowNonLegalROVType(rovType, true);
                        return DataModel.onBlueROVWizard;
                    }
                    case "VideoRayPro4":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.VideoRayPro))
                            ShowNonLegalROVType(rovType, true);
                        return DataModel.onVideoRayPRO4Wizard;
                    }
                    case "VideoRayPro5":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.VideoRayPro))
                            ShowNonLegalROVType(rovType, true);
                        return DataModel.onVideoRayPRO5Wizard;
                    }
                    case "VideoRayDefender":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.VideoRayDefender))
                            ShowNonLegalROVType(rovType, true);
                        if(variant == Utility.MobulaVariant.Core)
                            ShowNonLegalMobulaVariant(rovType, variant, true);
                        return DataModel.onVideoRayDefenderWizard;
                    }
                    case "SeatronicsValor":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.Valor))
                            ShowNonLegalROVType(rovType, true);
                        return DataModel.onSeatronicsValorWizard;
                    }
                    case "Simulator":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.Simulator))
                            ShowNoSimulatorType(rovType, true);
                        return DataModel.onSimulator;
                    }
                    case "ResearchProjects":
                    {
                        if (!rovs.HasFlag(AlvetroLock.MobulaRovTypes.ResearchProjects))
                            ShowNonLegalROVType(rovType, true);
                        return NaviModel.ROV_Protocols.Code_Name_Flappy.Flappy.Start;
                    }
                    default:
                    {
                        GlobalSingleton.LogError("[GTRWZRD]\tNullWizard");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError($"[GTRWZRD]\t {e}");
            }

            return null;
        }

        /// <summary>
        /// With terminateProgram false, only the message box is shown and control returns to the
        /// caller.
        /// </summary>
        public static void ShowNoROVLicense(bool terminateProgram)
        {
            Alvetro.Utils.EUtil.ShowMessageBox($"No ROV license detected.\n" +
                                            $"Contact support@vendor.example to obtain.\n\n",
            "Missing Licence", "OK", MessageIcon.ERROR);

            if(terminateProgram)
                Environment.Exit(1432307);
        }

        private static void ShowNonLegalROVType(string rovType, bool terminateProgram)
        {
            Alvetro.Utils.EUtil.ShowMessageBox($"No license detected for the ROV type: {rovType}.\n" +
                                            $"Contact support@vendor.example to obtain.\n\n",
                                            "Missing Licence", "OK", MessageIcon.ERROR);

            if (terminateProgram)
                Environment.Exit(46290);
        }

        private static void ShowNoSimulatorType(string rovType, bool terminateProgram)
        {
            Alvetro.Utils.EUtil.ShowMessageBox($"No license detected for the Mobula Simulator (ROV type: {rovType}).\n" +
                                            $"Contact support@vendor.example to obtain.\n\n",
                                            "Missing Licence", "OK", MessageIcon.ERROR);

            if (terminateProgram)
                Environment.Exit(46290);
        }

        private static void ShowNonLegalMobulaVariant(string rovType, Utility.MobulaVariant variant, bool terminateProgram)
        {
            Alvetro.Utils.EUtil.ShowMessageBox($"Mobula {variant} is not available for {rovType}.\n" +
                                            $"Contact support@vendor.example to obtain.\n\n",
                                            "Illegal Mobula Variant", "OK", MessageIcon.ERROR);

            if (terminateProgram)
                Environment.Exit(46290);
        }

        /// <summary>
        /// Hides the base static with new; the instance override returns the same string so both
        /// lookups agree.
        /// </summary>
        public new static string s_GetTypeName()
        {
            return "MobulaInitializer";
        }

        public override string GetTypeName()
        {
           return s_GetTypeName();
        }

        /// <summary>
        /// Ignores every other notification. The wizard runs to completion before the initializer
        /// removes itself, and a null wizard is skipped.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
           if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
           {
               var startupWizard = GetStartupWizard();
               startupWizard?.Invoke();
               m_Parent.RemoveChild(this, RemoveEvents.Recursive);
           }
        }
    }
}
