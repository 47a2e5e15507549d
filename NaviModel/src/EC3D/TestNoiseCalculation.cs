/*
 * Builds a random landscape of points over a 5000 by 5000 square and wraps each point as a
 * DatabaseRecord, for OpenCL calculations run at program start.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Diagnostics;

namespace NaviModel.EC3D
{
    /// <summary>
    /// This Tests are for some OpenCL calculations at the start of the programm, to prepare it, to start the openCL engine.
    /// </summary>
    class TestNoiseCalculation
    {
        public List<DatabaseRecord> pointsdbRawPoint = new List<DatabaseRecord>();
        public eList<EVector3D> pointsEVector3D = new eList<EVector3D>();
        /// <summary>
        /// Both lists hold the same points in the same order, index for index. Each record gets a
        /// new one-attribute buffer and 0 as its last argument.
        /// </summary>
        public TestNoiseCalculation()
        {
            List<EVector2D> list = new List<EVector2D>();

            list.Add(new EVector2D(0.0, 0.0));
            list.Add(new EVector2D(5000.0, 0.0));
            list.Add(new EVector2D(0.0, 5000.0));
            list.Add(new EVector2D(5000.0, 5000.0));

            AttributesInfo info = new AttributesInfo();
            EPolygon2D poly = new EPolygon2D(list);

            pointsEVector3D = Geometry.createRandomLandscape(poly, 25.0);
            for (int i = 0; i < pointsEVector3D.Count; i++)
            {
                pointsdbRawPoint.Add(new DatabaseRecord(pointsEVector3D[i].x, pointsEVector3D[i].y, pointsEVector3D[i].z, new AttributesBuffer(1, info), 0));
            }
        }

        public void makeCalculation()
        {
            NoiseCalcOpenCLEngine PreEngine = new NoiseCalcOpenCLEngine();
           
            List<double> durrations = new List<double>();
            for (int i = 0; i < 100; i++)
            {
                Stopwatch stopWatch = Stopwatch.StartNew();
            }
        }

    }
}
