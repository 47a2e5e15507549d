/*
 * Maps a numeric sensor setting parameter id to a display label: the echosounder value gets a
 * short name, and any other value falls back to the enum member's own name.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static Alvetro.Utils.Extensions;
using NaviModel.MissionPlan.Behaviors;

namespace NaviModel
{
    class HumanReadable
    {
        static public string SensorSettingParam(uint param_id)
        {
            var param = (SensorSettingParam)param_id;
            switch (param)
            {
                case NaviModel.SensorSettingParam.Echosounder_NaviSensor:
                    return "Echosounder";
                default:
                    return param.ToString();
            }
        }
    }
}
