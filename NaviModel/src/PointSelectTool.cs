/*
 * Turns an area the user marks into either a new named scan-fit area or a list of raw database
 * points. Everything happens in execute, which runs in one of two modes chosen by the constructor
 * flag. In points mode the points are stored for getScanPoints and pushed to m_DbRawProvider, so
 * that provider must be assigned before the tool runs. Otherwise the area is added as a child of
 * the model's NMScanFit, and the tool then closes.
 */
using System.Collections.Generic;

using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;

using NaviModel.Background;

namespace NaviModel
{

    public class PointSelectTool : AreaTool
    {
        /// <summary>
        /// Only filled in points mode; each run replaces the list rather than appending to it.
        /// </summary>
        private List<DatabaseRecord> DbRawPointList = new List<DatabaseRecord>();
        private bool onlyReturnDbRawPoints = false;
        /// <summary>
        /// Receives every point list that execute produces in points mode.
        /// </summary>
        public dbRawPointProvider m_DbRawProvider;
        public interface dbRawPointProvider
        {
            void GetPoints(List<DatabaseRecord> DbRawPointList);
        }


        public PointSelectTool()
        { }

        public PointSelectTool(ref bool scanpointUpdate, bool onlyPoints = false)
        {
            onlyReturnDbRawPoints = onlyPoints;
        }

        public List<DatabaseRecord> getScanPoints()
        {
            return DbRawPointList;
        }

        protected override void execute(List<EVector3D> area_cm)
        {
            // Points mode leaves the model unchanged and keeps the tool open.
            if (onlyReturnDbRawPoints)
            {
                EScanFitArea a = new EScanFitArea(area_cm);
                DbRawPointList = a.getDbRawPoints();
                m_DbRawProvider.GetPoints(DbRawPointList);
            }
            else
            {
                NMScanFit SF = GlobalSingleton.DataModel.getSelectable<NMScanFit>();
                List<EScanFitArea> areas = SF.getSelectables<EScanFitArea>();
                // Numbered by the areas already present, so with 3 existing areas the new one is
                // titled "Area 3".
                string title = "Area " + areas.Count.ToString();
                SF.AddChild(new EScanFitArea(area_cm, title));
                SF.Refresh();
                CloseTool();
            }
        }

        public override string ToString()
        {
            return "Point Select Editor";
        }

    }
}
