/*
 * Turns a drawn area, given in centimetres, into a polygon and registers a command that sets the
 * deleted flag of the survey's points inside it to the tool's mode. The command writes back only
 * the points whose flag actually changed, passes the command callback on to the database, and then
 * queues a reset of the survey tree. Nothing happens when the survey, its tree or its database is
 * missing.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// An area tool that rejects (or accepts) every raw point of the active survey inside the area drawn,
    /// as a command, and rebuilds the maps there.
    /// </summary>
    public class DeleteTool : AreaTool
    {
        private readonly bool reject;

        public DeleteTool(bool reject)
        {
            this.reject = reject;
        }

        protected override void execute(List<EVector3D> area_cm)
        {
            DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey(ToString());
            if (sur?.tree?.db == null)
                return;
            var polygon = new EPolygon2D(area_cm);
            NaviModelBaseDB db = sur.tree.db;
            GlobalSingleton.CmdManager.Add(ToString(), (simpleCommand)((o, cb) =>
            {
                var changed = new List<DatabaseRecord>();
                foreach (DatabaseRecord p in db.getPointsInBoundary(polygon, reject, !reject, false))
                    if (p.deleted != reject)
                    {
                        p.deleted = reject;
                        changed.Add(p);
                    }
                // The command's callback goes to modifyPoints, which performs the write.
                db.modifyPoints(changed, null, false, cb);
                // The tree reset is queued through MF_BeginInvoke after the points are modified,
                // so the rebuilt maps see the new flags.
                GlobalSingleton.MF_BeginInvoke(() => sur.tree.Reset(GlobalSingleton.glp, true));
            }));
        }

        public override string ToString()
        {
            return reject ? "Reject points in area" : "Accept points in area";
        }
    }
}
