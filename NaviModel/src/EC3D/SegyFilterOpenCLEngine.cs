/*
 * Runs the SegyFilter OpenCL kernel on a flat float array of node points through one
 * EOpenCLEC3DEngine after choosing an OpenCL device. The device is picked by the platform name
 * saved in the general settings. When no name is saved, one is chosen from the detected platforms
 * and stored for later calls. The floats returned come straight from Segy2, and null stands for
 * any failure on the way.
 */
using System;
using EOpenCL.OpenCL;
using System.Linq;
using System.Collections.Generic;

namespace NaviModel.EC3D
{
	public class SegyFilterOpenCLEngine
	{
		public float[] setupSegyFilterCalculation(float[] nodepoints, int width, int height, int searchwindowhalf, int searchHeight, float tracedeltaDist_m, float Traceseparation_m, float objectSize_m, int activeDeviceNumber = 1, string methodName = "SegyFilter")
		{
			if (calculationEngine == null)
			{
				return null;
			}
            // SetupOpenCLPlatform returns true on failure, so true stops here; the
            // activeDeviceNumber passed in is replaced by the index it finds.
            if(SetupOpenCLPlatform(out activeDeviceNumber))
            {
                return null;
            }

            if (calculationEngine.SetupCalculation(activeDeviceNumber, methodName))
			{
				return calculationEngine.Segy2(nodepoints, width, height, searchwindowhalf, searchHeight, tracedeltaDist_m, Traceseparation_m,objectSize_m);
			}
			return null;
		}

        private bool SetupOpenCLPlatform(out int activeDeviceNumber)
        {
            activeDeviceNumber = 0;
            var platformName =
                GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_selectedPlatform;
            if (platformName == null)
            {
                List<PlatformInformationOpenCL> platformList = calculationEngine.PlatformAndDeviceList;
                List<string> PlatformAndDeviceName = new List<string>();
                foreach (var element in platformList)
                {
                    // Each label is "platform: device", built from the first device of the
                    // platform with the last character of both names dropped. The lookup below
                    // builds labels the same way, so the two must stay in step.
                    PlatformAndDeviceName.Add(element.PlatformName.Substring(0, element.PlatformName.Length - 1) + ": " +
                                              element.DeviceInformationList[0].DeviceName.Substring(0,
                                                  element.DeviceInformationList[0].DeviceName
                                                      .Length - 1));
                }

                if (PlatformAndDeviceName.Count == 0)
                {
                    GlobalSingleton.LogError("No OpenCL platform, stopping");
                    return true;
                }

                // With several platforms, the first label that lacks "intel" in any letter case is
                // chosen; otherwise the first label is used.
                if (PlatformAndDeviceName.Count > 1)
                {
                    platformName =
                        PlatformAndDeviceName.FirstOrDefault(x =>
                            !x.ToLower().Contains("intel"));
                }

                if (platformName == null)
                {
                    platformName = PlatformAndDeviceName[0];
                }

                GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_selectedPlatform = platformName;
            }

            // If no label matches the saved name, device index 0 is used.
            int i = 0;
            foreach (var element in calculationEngine.PlatformAndDeviceList)
            {
                if ((element.PlatformName.Substring(0, element.PlatformName.Length - 1) + ": " +
                     element.DeviceInformationList[0].DeviceName.Substring(0,
                         element.DeviceInformationList[0].DeviceName.Length - 1)).Equals(platformName))
                {
                    activeDeviceNumber = i;
                    break;
                }

                i++;
            }

            return false;
        }

        private EOpenCLEC3DEngine calculationEngine = new EOpenCLEC3DEngine();
	}
}
