/*
 * Shows a "Go to location" dialog prefilled with the current target position in metres, then moves
 * to the entered point through a new Waypoint. The position editor's display format and source are
 * restored from the Recent settings and written back only when the dialog is accepted, so a
 * cancelled dialog leaves them unchanged.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public class GotoLocation
    {
        class GoToSettings : AutoForm.Host
        {
            ENBrick position;

            public GoToSettings(EVector3D p_m)
            {
                int cm_flags = 29;
                position = new ENBrick(p_m, cm_flags);

                // Both values default to 0 when nothing has been stored yet; the second read
                // reuses the variable format for the source setting.
                int format = Recent.getInt("PositionFormat", 0);
                position.SetFormat(format);
                format = Recent.getInt("GoToSource", 0);
                position.SetSource(format, 16);
            }

            public void ExposeGui(Handler v)
            {
                position.ExposeGui(v);
            }

            public void SetRecentSettings()
            {
                Recent.setInt("PositionFormat", position.GetFormat());
                Recent.setInt("GoToSource", position.GetSource());
            }

            public EVector3D GetLocation()
            {
                return position.p;
            }
        }

        public static void onGotoLocation()
        {
            GoToSettings ss = new GoToSettings(GlobalSingleton.getTargetENZ_m());
            if (!(new AutoForm(ss, "Go to location", 300, false)).ShowDialog(GlobalSingleton.MF))
            {
                return;
            }
            ss.SetRecentSettings();
            Waypoint wp = new Waypoint(ss.GetLocation());
            wp.onMoveTo();
        }
    }
}
