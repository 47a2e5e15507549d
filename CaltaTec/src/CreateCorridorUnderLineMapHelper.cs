/*
 * Fills empty cells inside a corridor around a polyline by fitting a polynomial across the gap.
 * For each cell, processMap copies existing values, and values outside the corridor, unchanged.
 * For an empty cell inside the corridor it takes a direction perpendicular to the nearest line
 * segment. StartPointOnSide then finds where data resumes on each side, fillInSidePoints samples
 * heights outward from there, and Polynom evaluates the fit at the cell. With multiple values
 * enabled, nine turned directions are combined by a trimmed mean with a variance check.
 */
using System;
using System.Collections.Generic;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class CreateCorridorUnderLineMapHelper : CreateMapHelper
    {
        readonly NaviModelBaseDB m_Db;
        readonly CurvedAxis m_CurvedAxis;

        private double Cellsize_m;
        private double m_CorridorWidth_m;
        private int m_NPoints, m_DeltaPoints;
        private int m_typeOfMap;
        readonly int m_polynomialDegree;
        private bool m_useMultipleValues;
        /// <summary>
        /// Polyline vertices in the same metre coordinates as the cell position o. At least two are
        /// needed, because the end cases read m_line[1] and m_line[Count - 2].
        /// </summary>
        private List<EVector3D> m_line;
        private List<string> m_gModes;
        private string m_target;

        /// <summary>
        /// NumberOfPoints sets how many samples fillInSidePoints gathers per side.
        /// DistBetweenSupportPoints sets its nominal step. CorridorLength is the width given to
        /// PointInsideXYCorridor.
        /// </summary>
        public CreateCorridorUnderLineMapHelper(double CorridorLength, int PolymonialDegree, int NumberOfPoints, int DistBetweenSupportPoints, int typeOfMap, bool multiplepoly,
            List<EVector3D> line, NaviModelBaseDB db, List<string> gModes, string target) : base(4)
        {
            m_Db = db;
            m_CurvedAxis = new CurvedAxis( line );
            Cellsize_m = db.cellSize * 0.01;
            m_CorridorWidth_m = CorridorLength;
            m_NPoints = NumberOfPoints;
            m_DeltaPoints = DistBetweenSupportPoints;
            m_typeOfMap = typeOfMap;
            m_line = line;
            m_useMultipleValues = multiplepoly;
            m_polynomialDegree = PolymonialDegree;
            m_target = target;
            m_gModes = gModes;
        }

        /// <summary>
        /// tile2en gives the tile origin in centimetres, and each cell position o is converted to
        /// metres. Reads that pass pd.mapID use tile-local x and y. Reads with two coordinates use
        /// cell indices obtained by flooring world metres by Cellsize_m.
        /// </summary>
        protected override void processMap(processData pd)
        {
            int x, y;
            int size = this.reader.mapSize;
            long t_xs, t_ys;
            m_Db.tile2en(pd.mapID[0], pd.mapID[1], pd.mapID[2], out t_xs, out t_ys);

            for (y = 0; y < size; y++)
            {
                for (x = 0; x < size; x++)
                {
                    // Example: t_xs 100000, x 3 and Cellsize_m 0.5 give (100000 + 150) * 0.01 =
                    // 1001.5.
                    EVector3D o = new EVector3D( t_xs + x * Cellsize_m * 100 , t_ys + y * Cellsize_m * 100 , 0 ) * 0.01;
                    bool crit = m_CurvedAxis.PointInsideXYCorridor( o , m_CorridorWidth_m );
                    int inn = this.reader.getPixel(pd.mapID[0], pd.mapID[1], x, y, pd.readerThreadData);

                    // Outside the corridor the source value is copied, and an empty cell stays
                    // unwritten.
                    if (!crit)
                    {
                        if (inn != int.MinValue)
                        {
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, inn, pd.writerThreadData);
                        }
                        continue;
                    }

                    // Inside the corridor only empty cells are interpolated; existing values pass
                    // through.
                    if (inn != int.MinValue)
                    {
                        this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, inn, pd.writerThreadData);
                        continue;
                    }

                    int nearestPoint = 0; 
                    double dist = int.MaxValue;
                    for (int i = 0; i < m_line.Count; i++)
                    {
                        if ((o - m_line[i]).Length < dist)
                        {
                            dist = (o - m_line[i]).Length;
                            nearestPoint = i;
                        }
                    }

                    EVector3D normalVector = new EVector3D();
                    EVector3D lineVector = new EVector3D();
                    int iterations = 1;

                    // At either end of the line only one adjacent segment exists, so it gives the
                    // direction.
                    if (nearestPoint == 0)
                    {
                        lineVector = m_line[0] - m_line[1];
                        
                    }
                    else if (nearestPoint == m_line.Count - 1)
                    {
                        lineVector = m_line[m_line.Count - 2] - m_line[m_line.Count - 1];
                    }
                    else
                    {
                        // a, b and c are squared lengths of the triangle previous vertex, nearest
                        // vertex, o. If a + b < c or a + c < b, one base angle is obtuse, so o
                        // does not project onto the previous segment and the next segment is used.
                        // Example: previous (0,0), nearest (1,0), o (2,0.1) give a 1, b 1.01, c
                        // 4.01, and 2.01 < 4.01.
                        double a = Math.Abs(Math.Pow(m_line[nearestPoint].x - m_line[nearestPoint - 1].x, 2) + Math.Pow(m_line[nearestPoint].y - m_line[nearestPoint - 1].y, 2));
                        double b = Math.Abs(Math.Pow(m_line[nearestPoint].x - o.x, 2) + Math.Pow(m_line[nearestPoint].y - o.y, 2));
                        double c = Math.Abs(Math.Pow(o.x - m_line[nearestPoint - 1].x, 2) + Math.Pow(o.y - m_line[nearestPoint - 1].y, 2));

                        if (a + b < c || a + c < b)
                        {
                            lineVector = m_line[nearestPoint] - m_line[nearestPoint + 1];
                        }
                        else
                        {
                            lineVector = m_line[nearestPoint - 1] - m_line[nearestPoint];
                        }
                        
                    }

                    // Turning the segment direction a quarter turn in the xy-plane gives the
                    // cross-line direction along which the samples are taken.
                    normalVector = new EVector3D(-lineVector.y, lineVector.x, 0);
                    normalVector = normalVector.normalize();
                    
                    // The first pass starts turned by -32, and each pass then turns by 8, so nine
                    // passes spread evenly from -32 to +32.
                    if (m_useMultipleValues)
                    {
                        normalVector = normalVector.rotate(-32, new EVector3D(0, 0, 1));
                        iterations = 9;
                    }
                        
                    EVector3D firstPoint = new EVector3D();
                    EVector3D secondPoint = new EVector3D();

                    List<double> writeValues = new List<double>();
                    double averageValueAroundCorridor = 0;
                    double sumAroundCorridor = 0;
                    int countAroundCorridor = 0;

                    for (int j = 0; j < iterations; j++)
                    {
                        List<EVector3D> points = new List<EVector3D>();
                        // Samples on the positive normal side are inserted at the front of points
                        // and the opposite side's are appended, so points runs across the gap in
                        // order.
                        firstPoint = StartPointOnSide(o, normalVector, m_CorridorWidth_m, pd);

                        if (firstPoint == null)
                        {
                            continue;
                        }

                        points = fillInSidePoints(points, firstPoint, normalVector, true, pd);
                        secondPoint = StartPointOnSide(o, normalVector * -1, m_CorridorWidth_m, pd);

                        if (secondPoint == null)
                        {
                            continue;
                        }

                        points = fillInSidePoints(points, secondPoint, normalVector * -1, false, pd);

                        for (int i = 0; i < points.Count; i++)
                        {
                            // Sums z in centimetres before the points are scaled to metres. The
                            // average is taken over the points of all iterations so far.
                            sumAroundCorridor += points[i].z;
                            countAroundCorridor++;
                            points[i] = points[i] * 0.01;
                        }

                        if(countAroundCorridor > 0)
                        averageValueAroundCorridor = sumAroundCorridor / countAroundCorridor;

                        // The fit runs on coordinates scaled by 0.01, o included, and its value is
                        // scaled back by 100 to the map's units.
                        double newValue = Polynom.FitPolynomialAndGetValueAt(points, o * 0.01, m_polynomialDegree) * 100;

                        // side1 and side2 are the source values at the two edge points, which the
                        // fitted value is checked against.
                        int pixelX = (int)System.Math.Floor(firstPoint.x / Cellsize_m);
                        int pixelY = (int)System.Math.Floor(firstPoint.y / Cellsize_m);

                        int side1 = this.reader.getPixel(pixelX, pixelY, pd.readerThreadData);

                        pixelX = (int)System.Math.Floor(secondPoint.x / Cellsize_m);
                        pixelY = (int)System.Math.Floor(secondPoint.y / Cellsize_m);

                        int side2 = this.reader.getPixel(pixelX, pixelY, pd.readerThreadData);

                        int count = 0;

                        // If the fitted value is more than 80 away from either edge value,
                        // sampling is repeated. fillInSidePoints draws new random steps, so a
                        // retry can give a different fit. The loop ends once count reaches ten.
                        // Example: side1 1200, side2 1250 and newValue 1300 retry, because 1300 >
                        // 1280.
                        while (newValue > side1 + 80 || newValue > side2 + 80 || newValue < side1 - 80 || newValue < side2 - 80) {
                           points = new List<EVector3D>();
                            firstPoint = StartPointOnSide(o, normalVector, m_CorridorWidth_m, pd);
                            if (firstPoint == null)
                            {
                                continue;
                            }
                            points = fillInSidePoints(points, firstPoint, normalVector, true, pd);
                            secondPoint = StartPointOnSide(o, normalVector * -1, m_CorridorWidth_m, pd);
                            if (secondPoint == null)
                            {
                                continue;
                            }
                            points = fillInSidePoints(points, secondPoint, normalVector * -1, false, pd);
                        

                            // Unlike the first pass, retried samples do not feed
                            // sumAroundCorridor.
                            for (int i = 0; i < points.Count; i++)
                            {
                                points[i] = points[i] * 0.01;
                            }

                            newValue = Polynom.FitPolynomialAndGetValueAt(points, o * 0.01, m_polynomialDegree) * 100;

                            pixelX = (int)System.Math.Floor(firstPoint.x / Cellsize_m);
                            pixelY = (int)System.Math.Floor(firstPoint.y / Cellsize_m);

                            side1 = this.reader.getPixel(pixelX, pixelY, pd.readerThreadData);

                            pixelX = (int)System.Math.Floor(secondPoint.x / Cellsize_m);
                            pixelY = (int)System.Math.Floor(secondPoint.y / Cellsize_m);

                            side2 = this.reader.getPixel(pixelX, pixelY, pd.readerThreadData);

                            count++;
                            if (count == 10) 
                                break;
                        }

                        writeValues.Add(newValue);

                        normalVector = normalVector.rotate(8, new EVector3D(0, 0, 1));
                    }

                    // Trimmed mean: the largest and smallest values are dropped and the rest
                    // averaged. Example: 100, 102, 104, 106, 108, 110, 112, 114 and 130 sum to
                    // 986, and (986 - 130 - 100) / 7 = 108.
                    if (m_useMultipleValues)
                    {
                        double max = int.MinValue;
                        double min = int.MaxValue;
                        double writeValue = 0;
                        for (int i = 0; i < writeValues.Count; i++)
                        {
                            if (writeValues[i] == (double)int.MinValue) continue;
                            if (writeValues[i] < min) 
                                min = writeValues[i];
                            if (writeValues[i] > max) 
                                max = writeValues[i];
                            writeValue += writeValues[i];
                        }

                        writeValue = writeValue - max - min;

                        if (writeValues.Count != 2) 
                            writeValue = writeValue / (writeValues.Count - 2); // So that it doesn't divide by zero;

                        // Mean squared spread of all values around the trimmed mean. Above 300, or
                        // with the mean more than 1000 from the average of first-pass sample
                        // heights, the cell is written as int.MinValue.
                        double variance = 0;

                        for (int i = 0; i < writeValues.Count; i++)
                        {
                            variance += Math.Pow(writeValue - writeValues[i], 2);
                        }

                        variance = variance / writeValues.Count;

                        if (variance > 300 || Math.Abs(writeValue - averageValueAroundCorridor) > 1000)
                        {
                            writeValue = int.MinValue;
                        }

                        // Only the edge points of the last pass decide whether the computed value
                        // or the source value is written.
                        if (firstPoint != null && secondPoint != null)
                        {
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, (int)System.Math.Round(writeValue), pd.writerThreadData);
                        }
                        else
                        {
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, inn, pd.writerThreadData);
                        }

                    }
                    else
                    {
                        // When no value was produced, inn is written, and on this path inn is
                        // always int.MinValue.
                        if (writeValues.Count > 0 && firstPoint != null && secondPoint != null)
                        {
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, (int)System.Math.Round(writeValues[0]), pd.writerThreadData);
                        }
                        else
                        {
                            this.writer.setPixel(pd.mapID[0], pd.mapID[1], x, y, inn, pd.writerThreadData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks from startPoint along direction in steps of 0.5, at most 100 of them, until a cell
        /// holds data, and returns null if none does. It then steps back by 0.05, at most 10 times,
        /// while the cells still hold data. The result is the last position still on data, so the
        /// gap edge is placed to within one 0.05 step.
        /// </summary>
        private EVector3D StartPointOnSide(EVector3D startPoint, EVector3D direction, double corridorLength, processData pd)
        {
            EVector3D start = startPoint;
            EVector3D tempStart = startPoint;
            int breakCount = 0;
            int tempSX = 0;
            int tempSY = 0;

            tempSX = (int)System.Math.Floor(startPoint.x / Cellsize_m);
            tempSY = (int)System.Math.Floor(startPoint.y / Cellsize_m);

            int NoDataCheck = this.reader.getPixel(tempSX, tempSY, pd.readerThreadData);

            while (NoDataCheck == int.MinValue && breakCount < 100)
            {
                start = start + direction * 0.5;

                tempSX = (int)System.Math.Floor(start.x / Cellsize_m);
                tempSY = (int)System.Math.Floor(start.y / Cellsize_m);

                NoDataCheck = this.reader.getPixel(tempSX, tempSY, pd.readerThreadData);

                breakCount++;
            }

            if (NoDataCheck == int.MinValue)
            {
                return null;
            }

            breakCount = 0;

            while (NoDataCheck != int.MinValue && breakCount < 10)
            {
                tempStart = new EVector3D(start);
                start = start - direction * 0.05;

                tempSX = (int)System.Math.Floor(start.x / Cellsize_m);
                tempSY = (int)System.Math.Floor(start.y / Cellsize_m);
                NoDataCheck = this.reader.getPixel(tempSX, tempSY, pd.readerThreadData);

                breakCount++;
            }

            return tempStart;
        }

        /// <summary>
        /// Adds the edge point with its source value as z, then steps along direction by
        /// m_DeltaPoints divided by a random 90 to 109. Example: m_DeltaPoints 10 and a draw of 100
        /// give a step of 0.1. Every sample that holds data is added, until m_NPoints have been
        /// gathered. firstTime inserts samples at the front, ahead of the other side.
        /// </summary>
        private List<EVector3D> fillInSidePoints(List<EVector3D> pointList, EVector3D startPoint, EVector3D direction, bool firstTime, processData pd)
        {

            int sx = 0;
            int sy = 0;

            sx = (int)System.Math.Floor(startPoint.x / Cellsize_m);
            sy = (int)System.Math.Floor(startPoint.y / Cellsize_m);

            int check = this.reader.getPixel(sx, sy, pd.readerThreadData);
            EVector3D tempStart = new EVector3D(startPoint);
            tempStart.z = check;

            pointList.Add(tempStart);

            System.Random rnd = new System.Random();
            int multiplicator = rnd.Next(90,110);
            int rand = 0;
            int breakCount = 1;

            while (rand < m_NPoints)
            {
                
                if (breakCount != rand)
                {
                    startPoint = startPoint + (direction * 1.0 / (double)multiplicator * (double)m_DeltaPoints);
                }

                tempStart = new EVector3D(startPoint);
                multiplicator = rnd.Next(90, 110);

                breakCount = rand;

                // rand counts accepted samples plus one possible reversal. A request for more than
                // 26 samples therefore ends here with an empty list.
                if (rand > 25)
                {
                    return new List<EVector3D>();
                }

                sx = (int)System.Math.Floor(startPoint.x / Cellsize_m);
                sy = (int)System.Math.Floor(startPoint.y / Cellsize_m);

                check = this.reader.getPixel(sx, sy, pd.readerThreadData);

                if (check != int.MinValue)
                {
                    rand++;
                    tempStart.z = check;

                    if (firstTime)
                    {
                        pointList.Insert(0, tempStart);
                    }
                    else
                    {
                        pointList.Add(tempStart);
                    }
                }
                else
                {
                    // The first empty cell reverses direction once, jumping two steps back. A
                    // later empty cell ends the walk and keeps the list only if it holds more than
                    // two points.
                    if (rand == 0)
                    {
                        direction = new EVector3D ( direction * -1 );
                        startPoint = startPoint + direction * 2.0 / (double)multiplicator * (double)m_DeltaPoints;
                        rand++;
                    }
                    else
                    {
                        if (pointList.Count > 2)
                        {
                            return pointList;
                        }
                        return new List<EVector3D>();    
                    }
                }
            }

            return pointList;
        }

        /// <summary>
        /// The source is the mode name at index typeOfMap in gModes. A null or empty target, or the
        /// default name itself, gives the default name; any other target is used as given.
        /// </summary>
        public override void getSourceAndTargetMapID(ref string sourceMapName, ref string targetMapName)
        {
            sourceMapName = m_gModes[m_typeOfMap];
            if (string.IsNullOrEmpty(m_target)) {
                targetMapName = "interpolated_under_line_custom.map"; // must be as this was prehave and only way to remove is user defined.
                return;
            }
            if (string.Compare(m_target, "interpolated_under_line_custom.map", System.StringComparison.Ordinal) == 0) {
                targetMapName = "interpolated_under_line_custom.map";
                return;
            }
            targetMapName = m_target;
        }

        /// <summary>
        /// Returns m_target as given, which may be null or empty even when getSourceAndTargetMapID
        /// substituted the default name.
        /// </summary>
        public override string getTargetMapMode()
        {
            return m_target;
        }
    }
}
