/*
 * Sensitivity levels for the detector, declared from Ultra to Low. Their implicit values run from
 * 0 to 3, so Ultra is the default.
 */
using CaltaTec;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.MGeometry;
using NaviModel.NaviPacStaticObjects;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using SelroNor;
using static Alvetro.Utils.ProgressForm;
using Alvetro.Common.MGeometry.RayTracing;
using static Alvetro.AlvetroLock;
using System.Xml.Schema;

namespace NaviModel.ImageProcessing
{
    namespace Detector
    {
        public enum DetectionSensitivity
        {
            Ultra,
            High,
            Medium,
            Low
        }
    }
}
