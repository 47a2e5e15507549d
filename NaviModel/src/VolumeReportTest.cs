/*
 * Runs the newMethodQ volume comparison on synthetic grids. It places a regular point grid near
 * one UTM 32N location, projects it into each of UTM zones 32N to 38N, bins the points into a cell
 * map with a constant value per cell, and compares each model with itself. Each projected grid is
 * also saved as an xyz file named after its projection.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public class VolumeReportTest
    {
        public static bool execute()
        {
            bool yesnoProfileSamplingOnly = true;

            int cellsize_cm = 10;
            // Grid points are spaced half a cell apart (5 cm for 10 cm cells), so about four
            // points fall in each cell before projection distortion.
            List<EVector3D> vll = builLonLatGrid(cellsize_cm / 2, 100);
            int epsgid_first = 32;
            int epsgid_last = 38;
            List<double> responses = new List<double>();
            for (int epsgid = epsgid_first; epsgid <= epsgid_last; epsgid++)
            {
                // 32600 plus a zone number gives the EPSG code of WGS 84 / UTM north for that
                // zone, e.g. zone 32 gives 32632, used as the key into referenceSystems.
                int id = 32600 + epsgid;
                SimpleGeodesy geo = new SimpleGeodesy(ReferenceSystem.referenceSystems[id]);
                model m1 = makeModel(vll, cellsize_cm, geo);
                // The same model serves as reference and comparison, so the result describes a
                // self-comparison.
                newMethodQ nmq = new newMethodQ(m1, m1, null);
                VolumeReportResult vrr = nmq.execute(yesnoProfileSamplingOnly, geo);
                responses.Add(vrr.aEqual);
            }
            return true;
        }

        private static model makeModel(List<EVector3D> vll, int cellsize_cm, SimpleGeodesy geo)
        {
            List<EVector3D> en = new List<EVector3D>(vll.Count);
            
            foreach (EVector3D llv in vll)
            {
                EVector3D env = geo.LonLat2EN_m(llv);
                // Easting and northing are turned from metres into centimetres so they share units
                // with cellsize_cm for cell indexing.
                env *= 100.0;
                en.Add(env);
            }
            string proj = geo.ProjectionName;
            Geometry.saveAsXyz(en, $"c:\\temp\\grid_{proj}.xyz");

            QuadMap<Alvetro.Common.MGeometry.EStatistics> qm = new QuadMap<EStatistics>(null);
            foreach (EVector3D v in en)
            {
                Geometry.calculateMapCell(v.x, v.y, cellsize_cm, out int i, out int j);
                EStatistics es = qm.getPixel(i, j);
                if (es == null)
                {
                    es = new EStatistics(false);
                    qm.setPixel(i, j, es);
                }
                // Every point adds the value 1, so each occupied cell's mean, which getDTMZ
                // returns as its height, is 1.
                es.AddValue(1);
            }
            return new model(qm, cellsize_cm);
        }

        private static List<EVector3D> builLonLatGrid(int cellsize_cm, int squarew_m)
        {
            SimpleGeodesy geo = new SimpleGeodesy(ReferenceSystem.WGS84_UTM32N);
            double E0 = 500000;
            double N0 = 6000000;
            List<EVector3D> vll = new List<EVector3D>();
            EVector3D vUTM = new EVector3D();
            // For 5 cm cells on a 100 m square: w = 100*100/2/5 = 1000, so i and j run from -1000
            // to 999, giving 4,000,000 points.
            int w = squarew_m * 100 / 2 / cellsize_cm;
            double dCellSize_m = cellsize_cm * 0.01;
            for (int i = -w; i < w; i++)
            {
                for (int j = -w; j < w; j++)
                {
                    // Points sit at cell centres offset from (500000, 6000000), spanning about ±50
                    // m in each axis.
                    vUTM.x = E0 + (j + 0.5) * dCellSize_m;
                    vUTM.y = N0 + (i + 0.5) * dCellSize_m;
                    EVector3D llv = geo.EN2LonLat_deg(vUTM);
                    vll.Add(llv);
                }
            }
            return vll;
        }

        /// <summary>
        /// Surface over a cell map keyed by integer cell indices, with cell size in centimetres.
        /// </summary>
        private class model : ISomeSurface
        {
            QuadMap<EStatistics> qm;
            /// <summary>
            /// The default 100 is always replaced by the constructor argument.
            /// </summary>
            int cellsize_cm = 100;

            public model(QuadMap<EStatistics> qm, int cellsize_cm)
            {
                this.cellsize_cm = cellsize_cm;
                this.qm = qm;
            }

            public EBoundingBox getBoundingBox()
            {
                qm.getBounds(out int minI, out int minJ, out int maxI, out int maxJ);
                EBoundingBox bb = new EBoundingBox();
                bb.AddXY(minI, minJ);
                bb.AddXY(maxI, maxJ);
                // Cell indices are multiplied by the cell size to give box corners in centimetres.
                bb.Scale(cellsize_cm);
                return bb;
            }

            public void getDTMZ(List<EVector3D> v)
            {
                foreach (EVector3D vv in v)
                {
                    Geometry.calculateMapCell(vv.x, vv.y, cellsize_cm, out int i, out int j);
                    EStatistics es = qm.getPixel(i, j);
                    // An empty cell yields int.MinValue as its height.
                    vv.z = es == null ? int.MinValue : es.Mean();
                }
            }

            public IterateData GetIterateData(EPolygon2D boundary)
            {
                throw new NotImplementedException();
            }

            public string GetModelCharacteristics(EPolygon2D boundary, IterateData itd, double dBoundaryArea_m, progressCallback cb)
            {
                throw new NotImplementedException();
            }

            public string getName()
            {
                throw new NotImplementedException();
            }

            public int getOptimalSamplingSize()
            {
                // Reports the model's own cell size as its sampling size.
                return cellsize_cm;
            }

            public string getTypeName()
            {
                throw new NotImplementedException();
            }
        }
    }
}
