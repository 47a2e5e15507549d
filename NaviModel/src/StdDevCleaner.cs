/*
 * Rectangle tool that runs a standard-deviation cleaner on the raw points of a DBSurvey inside the
 * selected rectangle. execute loads those points and queues doRun with the command manager. doRun
 * cleans, asks the user whether to delete the flagged points, and clears the list. While the
 * flagged list is being computed or cleared, drawing skips it.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using Utils = Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel
{
    class StdDevCleaner : RectTool
    {

        DBSurveyAutoCleaner.DBSurveyCleaner cl =
            new DBSurveyAutoCleaner.stddevCleaner(new DBSurveyAutoCleaner.stddevCleaner.stddevCleanerSettings());
        
        public override void execute()
        {
            // Only a DBSurvey supplies raw points; any other survey leaves the tool idle.
            if (!(sur is DBSurvey dbsur))
                return;

            cl.addPoints(dbsur.GetRawPoints(m_Rect));
            GlobalSingleton.CmdManager.Add("Cleaner",
                doRun);
        }

        bool thrRunning;

        void doRun(object obj, progressCallback cb)
        {
            lock (this)
            {
                thrRunning = true;
            }

            cl.clean();
            thrRunning = false;

            if (EMessageBox.Show(
                    cl.modifyedPoints.Count + " points marked as bad. Delete?", "",
                    System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                // If the survey is not a DBSurvey at this point, the method returns before the
                // flagged list is cleared.
                if (!(sur is DBSurvey dbsur))
                    return;
                dbsur.ChangeRawPoints(cl.modifyedPoints);
            }

            lock (this)
            {
                thrRunning = true;
            }

            cl.modifyedPoints.Clear();
            thrRunning = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The grid edits the cleaner's settings, not the tool's own properties.
            dgc.currentClientObject = cl;
            cl.GetDynamicGrid(dgc);
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
            lock (this)
            {
                if (thrRunning)
                    return;
                DBNode.drawPoints(cl.modifyedPoints, Glp);
            }
        }

    }
}
