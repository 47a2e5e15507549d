/*
 * Runs one cleaning method over the points of several scans at once and then gives each scan back
 * its own points. DoFilter tags every raw point with its scan number (blobID) and its position
 * within that scan (blobIndex), and pools all points into one list. It passes the pool through
 * CleanPointsEc3d to the cleaning calculator, then splits the result by blobID and sorts each part
 * by blobIndex. The method object and its type name are held as state, and Serialize depends on
 * the name being handled before the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.Model;

using Alvetro.DBIO.Filtering;

using EOpenCL;

namespace NaviModel.OnlineCleaning
{
    public class Ec3dOnlineCleaning : FilterAreaPointsBase
    {
        private EC3D.CleaningMethod _method;
        private string _methodName;
        /// <summary>
        /// One engine instance is created per filter object and reused by every CleanPointsEc3d
        /// call it makes.
        /// </summary>
        private readonly NoiseCalcOpenCLEngine _openClEngine = new NoiseCalcOpenCLEngine();

        public Ec3dOnlineCleaning()
        {
        }

        public Ec3dOnlineCleaning(EC3D.CleaningMethod m)
        {
            _method = m;
            _methodName = _method.GetTypeName();
        }

        public override List<ScanToFilter> DoFilter(List<ScanToFilter> scans)
        {
            List<Alvetro.Common.BasicStructure.DatabaseRecord> allPoints = new List<Alvetro.Common.BasicStructure.DatabaseRecord>();

            short numScan = 0;
            foreach (ScanToFilter scan in scans)
            {
                int index = 0;
                foreach (var pt in scan.DbRawPoints)
                {
                    // Tags overwrite whatever the points carried before; for example, scans of 3
                    // and 2 points get (blobID, blobIndex) pairs (0,0), (0,1), (0,2), (1,0) and
                    // (1,1).
                    pt.blobIndex = index++;
                    pt.blobID = numScan;
                }
                allPoints.AddRange(scan.DbRawPoints);

                numScan++;
            }

            var filteredOnScans = CleanPointsEc3d(allPoints, _method, false);
            for (Int16 i = 0; i < numScan; i++)
            {
                // Each scan gets back only the returned points that carry its blobID, and sorting
                // by blobIndex restores the input order whatever order the calculator returns them
                // in.
                scans[i].DbRawPoints = filteredOnScans.Where((x) => x.blobID == i).OrderBy((x) => x.blobIndex).ToList();
            }

            return scans;
        }

        private List<Alvetro.Common.BasicStructure.DatabaseRecord> CleanPointsEc3d(List<Alvetro.Common.BasicStructure.DatabaseRecord> pts, EC3D.CleaningMethod method, bool getUnCleanedOnly)
        {
            EC3D.DBCleanEC3D calc = new EC3D.DBCleanEC3D(pts, _openClEngine);
            calc.calculateCLI(method);

            if (getUnCleanedOnly)
            {
                return calc.GetUnCleanedPoints();
            }
            else // flag cleaned points as rejected and return them
            {
                return calc.FlagCleanedPointsAsRejected();
            }
        }

        public override EC3D.CleaningMethod GetCleaningMethod()
        {
            return _method;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // The name is read or written first because on load it is the key used to rebuild the
            // method object in the next step.
            ser.SerializeString(ref _methodName, "MethodName", "NONE");

            if (ser.IsLoading())
            {
                ser.NullableSerializeSerializable(ref _method, _methodName);
            }
            else
            {
                ser.SerializeClass(_method, _methodName);
            }
        }

        public override void SerializeList(string sListName, List<Alvetro.Common.ESerializer.ESerializable> v, bool bSaving)
        {
        }

        public override string GetTypeName()
        {
            return "Ec3dOnlineCleaning";
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            _method.GetDynamicGrid(dgc);
        }
    }
}
