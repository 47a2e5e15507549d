using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using EOpenCL.OpenCL;

namespace NaviModel.EC3D
{
    /// <summary>
    /// Sorts accepted points into a grid of cells in centimetres for the OpenCL cleaning and builds
    /// the arrays drawn in the preview.
    /// </summary>
    public class PreparePointsForOpenCL
    {
        private byte[] color_good = new byte[] { 0, 255, 0 };
        private byte[] color_bad = new byte[] { 255, 0, 0 };
        private const int maxDrawPointNumber = 5000000;

        /// <summary>
        /// This Method puts the points of the cell nodes into arrays.
        /// (The number of points is limited to maxDrawPointNumber if there are very many points)
        /// It is used to calculate a preview of the points as a pointcloud.
        /// For each of these points following data information is extracted: coordinates xyz and color rgb.
        /// The coordinates are transformed into a space relative to pointsCenter_cm.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="Nodes"></param>
        /// <param name="Xres"></param>
        /// <param name="Yres"></param>
        /// <param name="pointsCenter_cm"></param>
        /// <param name="CurrentDrapPointNumber"></param>
        /// <param name="deleted"></param>
        /// <param name="xyz"></param>
        /// <param name="rgb"></param>
        public static void setupDrawPoints(List<DatabaseRecord> points, List<CellNodeInformation> Nodes, int Xres,
            int Yres, EVector3D pointsCenter_cm, ref int CurrentDrapPointNumber, out bool[] deleted, out float[] xyz,
            out byte[] rgb)
        {
            //The cell nodes are used to create the preview
            if (points.Count > maxDrawPointNumber)
            {
                CurrentDrapPointNumber = maxDrawPointNumber;
            }
            else
            {
                CurrentDrapPointNumber = points.Count;
            }

            // deleted has one entry per input point, whereas xyz and rgb have one entry per drawn
            // point.
            deleted = new bool[points.Count]; //number of the calculated points	
            xyz = new float[CurrentDrapPointNumber * 3]; //point locations to draw
            rgb = new byte[CurrentDrapPointNumber * 3]; //colors of points to draw

            int insertPosition = 0;
            foreach( var node in Nodes)
            {
                if(node.points != null)
                {
                    for(int i = 0; i < node.pointCount; i++)
                    {
                        if(insertPosition >= CurrentDrapPointNumber)
                        {
                            break;
                        }
                        // Node points are stored relative to the node centre; adding the centre
                        // and taking away pointsCenter_cm moves them into drawing space.
                        xyz[insertPosition * 3] = (float)(node.points[i * 3] + node.centerPoint.x - pointsCenter_cm.x);
                        xyz[insertPosition * 3 + 1] = (float)(node.points[i * 3 + 1] + node.centerPoint.y - pointsCenter_cm.y);
                        xyz[insertPosition * 3 + 2] = (float)(node.points[i * 3 + 2] + node.centerPoint.z - pointsCenter_cm.z);
                        rgb[insertPosition * 3] = 0; //all green 
                        rgb[insertPosition * 3 + 1] = 255;
                        rgb[insertPosition * 3 + 2] = 0;
                        insertPosition++;
                    }
                }
            }
        }
        
        /// <summary>
        /// deleted starts all false, so each change only adds to the count and _numBad ends up as
        /// the number of values outside [min_cm, max_cm].
        /// </summary>
        public static void reCleanCLI(float[] nearestNeighbourDistance, double min_cm, double max_cm, out int _numBad , out bool[] deleted)
        {
            _numBad = 0; 
            deleted = new bool[nearestNeighbourDistance.Length];
            for (int index = 0; index < nearestNeighbourDistance.Length; index++)
            {
                double val = nearestNeighbourDistance[index];
                bool del = val < min_cm || val > max_cm;
                if (del != deleted[index])
                {
                    deleted[index] = del;
                    _numBad += del ? 1 : -1;
                }
            }
        }

        public static OpenClDto prepare(List<DatabaseRecord> points, ref Alvetro.Common.MGeometry.EBoundingBox area,
            out EVector3D pointsCenter_cm, out List<CellNodeInformation> CellNodes,
            out int NumberOfCleaningPoints, out double tempResolution)
        {
            try
            {
                // With no area given, the box is built from every point scaled from metres to
                // centimetres, and the caller gets that box back.
                if (area == null)
                {
                    EBoundingBox a = new EBoundingBox();

                    for (int i = 0; i < points.Count; i++)
                    {
                        a.Add(points[i].ToEVector3D_m() * 100);
                    }

                    area = a;
                }
                //Bounding box which contains all the points
                EBoundingBox boundingbox = area;
                int pointCount = points.Count; 
                double NodeNumber = 10000;

                EBoundingBox dummyboundingbox = new EBoundingBox();
                for (int i = 0; i < Math.Min(NodeNumber, points.Count); i++)
                {
                    dummyboundingbox.Add(points[i].ToEVector3D_m());
                }
                double xdif = boundingbox.xmax - boundingbox.xmin;
                double ydif = boundingbox.ymax - boundingbox.ymin;

                //Compute an initial Resolution to estimate the number of cells
                tempResolution = 500;
                // The +1 keeps at least one cell on each axis, so the division below is never by
                // zero.
                int resx = (int) (xdif / tempResolution) + 1;
                int resy = (int) (ydif / tempResolution) + 1;

                double averagePointsPerCell = pointCount / ((double) resx * resy);

                // The starting cell is 500 cm; only an empty point list gives zero points per cell
                // here.
                if (averagePointsPerCell == 0)
                {
                    pointsCenter_cm = new EVector3D();
                    CellNodes = new List<CellNodeInformation>();
                    NumberOfCleaningPoints = 0;
                    return null; //This could be a entity which is all graded as noise 
                }

                int i2 = 0;
                // The cell size is grown or shrunk by 20 % until cells hold 1500 to 2500 points on
                // average, it stops growing once one cell covers the box, and it gives up after
                // 5000 rounds.
                while (averagePointsPerCell < 1500 || averagePointsPerCell > 2500)
                {

                    if (averagePointsPerCell > 2500)
                    {
                        tempResolution = tempResolution * 0.8;
                    }
                    else if (averagePointsPerCell < 1500)
                    {
                        tempResolution = tempResolution * 1.2;

                        if (tempResolution > Math.Max(xdif, ydif))
                        {
                            break;
                        }
                    }
                    resx = (int)(xdif / tempResolution) + 1;
                    resy = (int)(ydif / tempResolution) + 1;

                    // This is integer division, so e.g. 2999 points in 2 cells counts as 1499 and
                    // the cells are made larger again.
                    averagePointsPerCell = pointCount / (resx * resy);

                    i2++;
                    if (i2 > 5000)
                    {
                        break;
                    }
                }


                CellNodeInformation[,] allCellNodes = new CellNodeInformation[resx, resy];
                for(int i = 0; i < resx; i++)
                {
                    for(int j = 0; j < resy; j++)
                    {
                        allCellNodes[i, j] = new CellNodeInformation(new EVector3D(boundingbox.xmin + (i * tempResolution) + (0.5 * tempResolution), boundingbox.ymin + (j * tempResolution) + (0.5 *tempResolution), 0.0), tempResolution);  
                    }
                }
                
                double minEC = boundingbox.xmin;
                double minNC = boundingbox.ymin;


                EBoundingBox exactboundingbox = new EBoundingBox();

                //The Points have to be appended to the previously generated cells.
                int pointPointer = 0;
                NumberOfCleaningPoints = 0;
                foreach (DatabaseRecord point in points)
                {
                    // Rejected points are skipped but still move pointPointer on, so it always
                    // matches the index in points.
                    if (!point.IsAccepted)
                    {
                        pointPointer++;
                        continue;
                    }

                    //The position of the point relative to the minpoints
                    double globalPointPositionEC_cm = point.E_cm - minEC;
                    double globalPointPositionNC_cm = point.N_cm - minNC;

                    //The index in the cell array of the node, where the point has to be stored.
                    int xIndexOfNode = (int) (globalPointPositionEC_cm / tempResolution);
                    int yIndexOfNode = (int) (globalPointPositionNC_cm / tempResolution);

                    // Points outside the box are left out but still move pointPointer on, so
                    // later indices keep matching the index in points.
                    bool isPointOutsideBox = xIndexOfNode < 0 || yIndexOfNode < 0 || xIndexOfNode >= resx ||
                                             yIndexOfNode >= resy;
                    if (isPointOutsideBox)
                    {
                        pointPointer++;
                        continue;
                    }

                    allCellNodes[xIndexOfNode, yIndexOfNode].addPoint(point.E_cm, point.N_cm, point.depth_cm,
                        pointPointer);
                                       
                    exactboundingbox.Add(point.ToEVector3D_m());
                    NumberOfCleaningPoints++; 
                     //This value may differ from points.Count , because only the accepted points are added to the array
                    pointPointer++; //This value is needed to make assignments between the DBRaw and the ECPoint in the point cloud. 
                }

                // The exact box is built in metres and scaled to centimetres here, to match the
                // cell coordinates.
                pointsCenter_cm = exactboundingbox.Center * 100;

                OpenClDto TuplePoints = new OpenClDto();

                List<CellNodeInformation> final = new List<CellNodeInformation>();
                foreach (CellNodeInformation allCellNode in allCellNodes)
                {   
                    // Cells with too many points are split into quarters until each holds no more
                    // than 10000; empty cells are left out.
                    SubdivideNodeIfToHighCount(allCellNode,  ref final);
                }
                CellNodes = final;
                foreach (var final2 in final)
                {
                    AddNodeValues(final2, TuplePoints);
                }
                
                return TuplePoints;
            }
            catch (OutOfMemoryException)
            {
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    GlobalSingleton.LogError("System runned out of memory while preparing points for cleaning. Clean will be aborted");
                });
                pointsCenter_cm = new EVector3D();
                CellNodes = new List<CellNodeInformation>();
                NumberOfCleaningPoints = 0;
                tempResolution = 500;

                return null;
            }
        }

        private static List<CellNodeInformation> splitNodes(CellNodeInformation[] cellNodes)
        {
            List < CellNodeInformation > result = new List<CellNodeInformation>();
            foreach(var node in cellNodes)
            {
                List<CellNodeInformation> tempResult = new List<CellNodeInformation>();
                SubdivideNodeIfToHighCount(node, ref tempResult);
                result.AddRange(tempResult);
            }
            return result;
        }

        private static void SubdivideNodeIfToHighCount(CellNodeInformation node, ref List<CellNodeInformation> result)
        {
            if (node.points == null)
            {
                return;
            }

            // Splitting continues while a node holds more than 10000 points.
            if (node.pointCount > 10000)
            {
                foreach (var cellNode in splitNode(node))
                {
                    SubdivideNodeIfToHighCount(cellNode, ref result);
                }
                return;
            }
            result.Add(node);
        }

        /// <summary>
        /// Recursive function to transform the CellNode into an OpenClDto, further subdivides the node, if the point count is too high
        /// </summary>
        /// <param name="node"></param>
        /// <param name="TuplePoints"></param>
        private static void AddNode(CellNodeInformation node, ref OpenClDto TuplePoints)
        {
            if(node.points == null)
            {
                return;
            }

            if (node.pointCount > 10000)
            {
                foreach (var cellNode in splitNode(node))
                {
                    AddNode(cellNode, ref TuplePoints);
                }
                return;
            }
            AddNodeValues(node, TuplePoints);  
        }

        private static void AddNodeValues(CellNodeInformation node, OpenClDto TuplePoints)
        {
            XyzPointInfo xyzPset = new XyzPointInfo
            {
                X = node.centerPoint.x,
                Y = node.centerPoint.y,
                Z = node.centerPoint.z,
                GlPointLength = node.pointCount,
                Size = node.size
            };
            // The point buffer is cut to exactly pointCount*3 values so the kernel does not read
            // unused space; this changes the node itself.
            Array.Resize(ref node.points, node.pointCount * 3);
            TuplePoints.Add(xyzPset,
                node.points,
                new List<int> { }, //number of neighbours, important later
                null, //angle list 
                null, //Height list
                null //Intensity list
                    );
        }

        /// <summary>
        /// Each child is half as wide and its centre sits a quarter of the parent width from the
        /// parent centre. Points are relative to the parent centre and get moved by that quarter so
        /// they become relative to the child centre; e.g. for size 100, x=30 goes to a right child
        /// with x=5.
        /// </summary>
        private static CellNodeInformation[] splitNode(CellNodeInformation NodeInfo) 
        {      
            double newsize = NodeInfo.size * 0.25; 
            CellNodeInformation[] result = new CellNodeInformation[4];

            result[0] = new CellNodeInformation(new EVector3D(NodeInfo.centerPoint.x - newsize, NodeInfo.centerPoint.y - newsize, NodeInfo.centerPoint.z), 2*newsize);  //lower left child node
            result[1] = new CellNodeInformation(new EVector3D(NodeInfo.centerPoint.x + newsize, NodeInfo.centerPoint.y - newsize, NodeInfo.centerPoint.z), 2 * newsize);  //lower right child node
            result[2] = new CellNodeInformation(new EVector3D(NodeInfo.centerPoint.x - newsize, NodeInfo.centerPoint.y + newsize, NodeInfo.centerPoint.z), 2 * newsize);  //upper left child node
            result[3] = new CellNodeInformation(new EVector3D(NodeInfo.centerPoint.x + newsize, NodeInfo.centerPoint.y + newsize, NodeInfo.centerPoint.z), 2 * newsize);  //upper right child node

            float offset = (float)(NodeInfo.size * 0.25);

            for (int i = 0; i < NodeInfo.pointCount; i++)
            {
                float x = NodeInfo.points[3 * i];
                float y = NodeInfo.points[3 * i + 1];
                float z = NodeInfo.points[3 * i + 2];
                int index = 0;
                // A value of exactly zero goes to the right or upper child.
                if (x >= 0)
                {
                    index += 1;
                    x -= offset;
                }
                else
                {
                    x += offset;
                }
                if (y >= 0)
                {
                    index += 2;
                    y -= offset;
                }
                else
                {
                    y += offset;
                }
                result[index].addPoint(x, y, z, NodeInfo.pointDBRawPointIndex[i]);
            }

            NodeInfo.childNodes = result;
            return result;
        }
    }
}
