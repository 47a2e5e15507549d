/*
 * Finds 2D paths with A* in two ways. For an obstacle outline, CreateNeighbourhood turns the
 * outline points into nodes linked along polygon edges and blocks those outside the area boundary.
 * AddNodeToNeighbourhood splices start or end into the edge they lie on, FindPathAroundObstical
 * searches that graph, and CircumnavigateObstical builds on it. For open areas, CreateGrid samples
 * the area at unit steps after multiplying coordinates by 100, and FindPathFromGrid searches its
 * 8-connected cells and scales the result back. Both searches write costs and Parent links into
 * shared Node objects, which RetraceFromEndNode turns into a point list.
 */
using Alvetro.Common;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.EPolygon2D;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace Alvetro.Utils
{
    class EPathfinding2D
    {
        public EPathfinding2D()
        {
         
        }

        /// <summary>
        /// Returns the straight segment start–end when there are no obstacle points or when some
        /// outline point lies outside areaBoundary. Otherwise it takes the A* path from
        /// FindPathAroundObstical and walks the outline from the end node, appending each position
        /// not yet in the result; the A* path is added both before and after that walk. Returns
        /// null when start or end cannot be matched to an outline node.
        /// </summary>
        public List<EVector2D> CircumnavigateObstical(EVector3D startPos, EVector3D endPos, List<EVector2D> areaBoundary, List<EVector3D> obstical)
        {
            if(obstical.Count == 0) 
            {
                List<EVector2D> ret = new List<EVector2D>() { startPos.to2D(), endPos.to2D() };
                return ret;
            }

            //find the neighbours of the obsticals and save them in a list
            List<Node> obsticalNodes = CreateNeighbourhood(areaBoundary, obstical);
            
            // True only when no outline node is blocked, that is, every outline point lies inside
            // areaBoundary. Any blocked node leads to the straight-segment return below.
            bool diedgeInSomePlace = obsticalNodes.TrueForAll(x => x.blocked == false);

            if(!diedgeInSomePlace)
            {
                List<EVector2D> ret = new List<EVector2D>() { startPos.to2D(), endPos.to2D() };
                return ret;
            }

            // Each call rebuilds the node list when the point lies on an outline edge and leaves
            // it unchanged otherwise, so the node lookups below must come after both calls.
            obsticalNodes = AddNodeToNeighbourhood(startPos, obsticalNodes, areaBoundary);
            obsticalNodes = AddNodeToNeighbourhood(endPos, obsticalNodes, areaBoundary);

            // Find returns null when start or end is not on the obstacle outline; then null is
            // returned.
            Node startNode = obsticalNodes.Find(x => x.pos == startPos.to2D());
            if (startNode == null)
            {
                return null;
            }
            // Start and end are unblocked even if they lie outside the area boundary, so the walk
            // may begin and end on them.
            startNode.blocked = false;

            Node endNode = obsticalNodes.Find(x => x.pos == endPos.to2D());
            if (endNode == null)
            {
                return null;
            }
            endNode.blocked = false;

            // FindPathAroundObstical builds its own node set, so the nodes walked below are
            // separate objects from the ones it searched.
            List<EVector2D> path = FindPathAroundObstical(startPos, endPos, areaBoundary, obstical);
            List<EVector2D> directSearchResult = new List<EVector2D>();
            directSearchResult.AddRange(path);
            Node curNode = endNode;

            while (curNode.pos != startNode.pos)
            {
                Node lastCurNode = curNode;
                if(!directSearchResult.Contains(curNode.pos))
                    directSearchResult.Add(curNode.pos);
                // The foreach reads the neighbour list once, from the node that was current when
                // the loop began, so reassigning curNode inside does not change what is iterated.
                // Every unvisited neighbour is appended, and curNode ends on the last of them.
                foreach (var neighbour in curNode.neighbours)
                {
                    if (!directSearchResult.Contains(neighbour.pos))
                    {
                        directSearchResult.Add(neighbour.pos);
                        curNode = neighbour;
                        if (curNode.neighbours.Count == 0)
                        {
                            curNode.neighbours = obsticalNodes.Find(x => x.pos == neighbour.pos).neighbours;
                        }
                    }
                }
                //no neighbour found that is not already inside the directSearchResult list
                if (lastCurNode == curNode) break;
            }

            directSearchResult.AddRange(path);
            return directSearchResult;
        }


        /// <summary>
        /// Runs A* over the outline graph from start to end. Each of the two must either match an
        /// outline point exactly or lie on an edge closely enough for IsPointCOnLineAB; otherwise
        /// null is returned. Blocked nodes are never entered. The result is an empty list when no
        /// obstacle points are given or when the end is unreachable.
        /// </summary>
        public List<EVector2D> FindPathAroundObstical(EVector3D startPos, EVector3D endPos, List<EVector2D> areaBoundary, List<EVector3D> obstical)
        {

            if (obstical.Count == 0)
            {
                return new List<EVector2D>(); //no obstical no path around it required
            }

            //find the neighbours of the obsticals and save them in a list
            List<Node> obsticalNodes = CreateNeighbourhood(areaBoundary, obstical);
            obsticalNodes = AddNodeToNeighbourhood(startPos, obsticalNodes, areaBoundary);
            obsticalNodes = AddNodeToNeighbourhood(endPos, obsticalNodes, areaBoundary);

            //Set the start and endnode to unblocked
            Node startNode = obsticalNodes.Find(x => x.pos == startPos.to2D());
            if (startNode == null)
            {
                return null;
            }
            startNode.blocked = false;

            Node endNode = obsticalNodes.Find(x => x.pos == endPos.to2D());
            if (endNode == null)
            {
                return null;
            }
            endNode.blocked = false;
            startNode.gCost = 0;
            // All other nodes keep gCost and hCost at double.MaxValue, so their sum overflows to
            // infinity and their fCost is infinite until the search reaches them.
            startNode.hCost = GetDistanceBetweenNodes(startNode, endNode);

            //Solve using A* Algorithm
            //https://en.wikipedia.org/wiki/A*_search_algorithm
            List<Node> openSet = new List<Node>() { startNode };
            List<Node> closedSet = new List<Node>();
            while (openSet.Count > 0)
            {
                // A linear scan picks the open node with the lowest fCost and breaks ties by the
                // lower hCost.
                Node curNode = openSet[0];
                foreach (var node in openSet)
                {
                    if (node.fCost < curNode.fCost || (node.fCost == curNode.fCost && node.hCost < curNode.hCost))
                    {
                        curNode = node;
                    }
                }

                openSet.Remove(curNode);
                closedSet.Add(curNode);
                if (curNode.pos.equalTo(endNode.pos))
                {
                    break;
                }

                foreach (var neighbour in curNode.neighbours)
                {
                    if (closedSet.Contains(neighbour) || neighbour.blocked) { continue; }
                    double newCurNodeToNeighbour = curNode.gCost + GetDistanceBetweenNodes(curNode, neighbour);
                    // A neighbour that is not yet open is always taken; an open one is updated
                    // only when this route is cheaper. gCost sums plain step distances, while
                    // depthPenalty only scales the fCost used for ordering.
                    if (newCurNodeToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
                    {
                        neighbour.gCost = newCurNodeToNeighbour;
                        neighbour.hCost = GetDistanceBetweenNodes(neighbour, endNode);
                        neighbour.Parent = curNode;
                        if (!openSet.Contains(neighbour)) { openSet.Add(neighbour); }
                        // Reaching the end as a neighbour stops scanning this node's neighbours.
                        // The outer loop still runs until the end node itself is taken from the
                        // open set.
                        if (neighbour.pos.equalTo(endNode.pos))
                        {
                            endNode.Parent = curNode;
                            break;
                        }
                    }
                }
            }

            // Empty when the end never received a Parent.
            return RetraceFromEndNode(startNode, endNode);

        }

        /// <summary>
        /// Builds one node per distinct obstacle point, in input order. Each node takes the point's
        /// z as depthPenalty and is blocked when the point lies outside areaBoundary. Each node is
        /// then linked to the node at the other end of every obstacle polygon edge that touches its
        /// position, so the neighbours follow the outline.
        /// </summary>
        public List<Node> CreateNeighbourhood(List<EVector2D> areaBoundary, List<EVector3D> obstical)
        {
            List<Node> ret = new List<Node>();

            EPolygon2D areaBoundaryPoly = new EPolygon2D(areaBoundary);
            List<EVector3D> obsticalUni = new List<EVector3D>();

            //Remove doubled entries
            foreach (var o in obstical)
            {
                // Keeps the first occurrence of each point in its original order, which fixes the
                // order of the polygon's edges.
                if (!obsticalUni.Contains(o))
                {
                    obsticalUni.Add(o);
                }
            }
            EPolygon2D obsticalPoly = new EPolygon2D(obsticalUni);

            //Create neighbourhood 
            for (int i = 0; i < obsticalUni.Count; i++)
            {
                EVector2D curPos = new EVector2D(obsticalUni[i]);
                Node node = new Node(curPos, !areaBoundaryPoly.pointInside(curPos));
                // This z travels back out as the point's z when AddNodeToNeighbourhood rebuilds
                // the point list.
                node.depthPenalty = obsticalUni[i].z;
                ret.Add(node);

            }
            for (int i = 0; i < ret.Count; i++)
            {
                foreach (var line in obsticalPoly.lines)
                {
                    if (line.A == ret[i].pos)
                    {
                        // Matching uses exact position equality. Both edge directions are checked,
                        // so a node collects the point at the far end of each edge it is on.
                        ret[i].AddNeighbour(ret.Find(x => x.pos == line.B));
                    }
                    else if (line.B == ret[i].pos)
                    {
                        ret[i].AddNeighbour(ret.Find(x => x.pos == line.A));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Triangle-inequality test: AC + BC equals AB exactly when C lies on segment AB, and
        /// betweenRange is the allowed slack. With A=(0,0) and B=(4,0), C=(2,0) gives 2+2=4 and
        /// passes, while C=(2,1) gives about 4.47 and fails with a slack of 0.01.
        /// </summary>
        private bool IsPointCOnLineAB(EVector2D A, EVector2D B, EVector2D C, double betweenRange = 0.0)
        {
            double AC = A.Distance(C);
            double BC = B.Distance(C);
            double AB = A.Distance(B);
            return (AC + BC <= AB + betweenRange && AC + BC >= AB - betweenRange);
        }

        /// <summary>
        /// Turns the nodes back into points, with depthPenalty as z. For the first edge that
        /// newPoint lies on, it inserts newPoint between that edge's endpoints and rebuilds the
        /// whole neighbourhood. The rebuild creates new Node objects, so references into the old
        /// list no longer belong to the graph. When no edge contains the point, the original list
        /// is returned unchanged.
        /// </summary>
        private List<Node> AddNodeToNeighbourhood(EVector3D newPoint, List<Node> neighbourhood, List<EVector2D> areaBoundary)
        {
            List<EVector3D> posList = new List<EVector3D>();
            neighbourhood.ForEach(n => posList.Add(new EVector3D(n.pos, n.depthPenalty)));
            EPolygon2D posListPoly = new EPolygon2D(posList);

            for (int i = 0; i < posListPoly.lines.Count; i++)
            {
                if (IsPointCOnLineAB(posListPoly.lines[i].A, posListPoly.lines[i].B, newPoint.to2D(), 0.01))
                {
                    int index = posList.FindIndex(x => x.to2D() == posListPoly.lines[i].A);
                    // When index + 1 reaches the edge count, A is treated as the last point. The
                    // new point then goes before A if the previous point is B, and is appended
                    // after A otherwise, between the last point and the first.
                    if (index + 1 >= posListPoly.lines.Count)
                    {
                        if (posList[index - 1].to2D() == posListPoly.lines[i].B)
                        {
                            posList.Insert(index, newPoint);
                        }    
                        else
                        {
                            posList.Add(newPoint);
                        }
                    }
                    else
                    {
                        // Otherwise the new point goes right after A when B follows A in the list,
                        // and right before A when it does not.
                        if (posList[index + 1].to2D() == posListPoly.lines[i].B)
                        {
                            index += 1;
                        } 
                        posList.Insert(index, newPoint);
                    }
                    return CreateNeighbourhood(areaBoundary, posList);
                }
            }

            return neighbourhood;
        }

        /// <summary>
        /// Positions are multiplied by 100 and truncated to integers to match grid positions.
        /// Returns null for an empty grid, and an empty list when the segment between outside
        /// points crosses the area polygon fewer than twice or when no route exists. The search
        /// writes gCost, hCost and Parent into the grid's nodes and may insert the end node, so the
        /// Grid passed in is changed by each call.
        /// </summary>
        public List<EVector2D> FindPathFromGrid(EVector2D startPos, EVector2D endPos, Grid grid)
        {
            if(grid.gridList.Count == 0)
            {
                return null;
            }

            Node startNode = new Node(startPos * 100.0f, false, true);
            Node endNode = new Node(endPos * 100.0f, false, true);

            //Start or endple are outside the grid. Calc Sub grid
            if(!IsStartAndEndPointInsideGrid(startNode.pos, endNode.pos, grid))
            {
                // When start or end lies outside the area polygon, the search instead runs between
                // the first two crossings of the start–end segment with the polygon. These
                // crossing positions are not truncated.
                List<EVector2D> intersections = grid.areaPoly.intersections(startNode.pos, endNode.pos);
                //No intersection found. No Way to path
                if(intersections.Count < 2)
                {
                    return new List<EVector2D>(); //return empty path.
                }

                startNode = new Node(intersections[0], false, false);
                endNode = new Node(intersections[1], false, false);
            }

            //if endNode is blocked by obstical pick next free node for path
            if(grid.gridListPos.IndexOf(endNode.pos) == -1 )
            {
                //The blocked node and free node shall have the same hash therfore they must have the same index in gridList and gridListPos
                int index = grid.gridList.FindIndex(node => node.pos.x+0.1 > endNode.pos.x && endNode.pos.x > node.pos.x-0.1 &&
                                                           node.pos.y + 0.1 > endNode.pos.y && endNode.pos.y > node.pos.y - 0.1);
                // A grid node within 0.1 in both x and y is replaced by the end node in both lists
                // at the same index, which keeps the lists aligned. With no such node, the end is
                // appended to both.
                if(index > 0)
                {
                    grid.gridListPos[index] = endNode.pos;
                    grid.gridList[index] = endNode;
                }
                else if(index < 0)
                {
                    grid.gridListPos.Add(endNode.pos);
                    grid.gridList.Add(endNode);
                }
            }

            startNode.gCost = 0;
            startNode.hCost = GetDistanceBetweenNodes(startNode, endNode);
            List<Node> openSet = new List<Node>() { startNode };
            List<Node> closedSet = new List<Node>();
            openSet.Add(startNode);

            while (openSet.Count > 0)
            {
                Node curNode = openSet[0];
                foreach (var node in openSet)
                {
                    if (node.fCost < curNode.fCost || (node.fCost == curNode.fCost && node.hCost < curNode.hCost))
                    {
                        curNode = node;
                    }
                }

                openSet.Remove(curNode);
                closedSet.Add(curNode);
                // The search also stops once endNode.Parent is set, which the neighbour check
                // below can do before the end node is ever taken from the open set.
                if(curNode.pos.equalTo(endNode.pos) || endNode.Parent != null)
                {
                    break;
                }

                // Neighbours come as indexes into gridList; blocked nodes and nodes already closed
                // are skipped.
                foreach (var index in GetNeighboursIndexes(curNode, grid))
                {
                    if (grid.gridList[index].blocked || closedSet.Contains(grid.gridList[index])) { continue; }
                    double newCurNodeToNeighbour = curNode.gCost + GetDistanceBetweenNodes(curNode, grid.gridList[index]);
                    if (newCurNodeToNeighbour < grid.gridList[index].gCost || !openSet.Contains(grid.gridList[index]))
                    {
                        grid.gridList[index].gCost = newCurNodeToNeighbour;
                        grid.gridList[index].hCost = GetDistanceBetweenNodes(grid.gridList[index], endNode);
                        grid.gridList[index].Parent = curNode;
                        if (!openSet.Contains(grid.gridList[index])) { openSet.Add(grid.gridList[index]); }
                        // Arrival also counts when the neighbour is within squared distance 1 of
                        // the end, one orthogonal step away (a diagonal step is 2). The end's
                        // Parent is then set to curNode, not to that neighbour.
                        if (grid.gridList[index].pos.equalTo(endNode.pos) || grid.gridList[index].pos.SquaredDistance(endNode.pos) <= 1)
                        {
                            endNode.Parent = curNode;
                            break;
                        }
                    }
                }
            }

            // Passing true divides every returned position by 100, back to the caller's units.
            return RetraceFromEndNode(startNode, endNode, true);
        }

        /// <summary>
        /// Keeps only the area points inside areaBoundary, then builds the grid from those points
        /// and the obstacles.
        /// </summary>
        public Grid CreateGrid(List<EVector2D> areaBoundary, List<EVector2D> area_m, List<List<EVector2D>> obsticals)
        {
            List<EVector2D> area = new List<EVector2D>();
            EPolygon2D areaBoundaryPoly = new EPolygon2D(areaBoundary);

            //filter area
            foreach(EVector2D areaPos in area_m)
            {
                if (areaBoundaryPoly.pointInside(areaPos))
                {
                    area.Add(areaPos);
                }
            }

            return CreateGrid(area, obsticals);
        }

        /// <summary>
        /// Multiplies area and obstacle coordinates by 100, then samples the area polygon's
        /// bounding box in steps of 1 starting at xmin and ymin. A sample becomes a free node when
        /// it is inside the enlarged area polygon and inside no obstacle. Samples inside an
        /// obstacle are left out rather than stored as blocked. Returns null when no sample falls
        /// inside. For a 2 by 1 area the scaled box is 200 by 100, which gives about 201 × 101 =
        /// 20301 samples.
        /// </summary>
        public Grid CreateGrid(List<EVector2D> area_m, List<List<EVector2D>> obsticals_m)
        {
            Grid grid = new Grid();

            List<EVector2D> area_cm = new List<EVector2D>();
            area_m.ForEach(x => area_cm.Add(new EVector2D(x.x * 100.0f, x.y * 100.0f)));
            grid.areaPoly = new EPolygon2D(area_cm);
            // Membership is tested against the copy returned by GetEnlargedPolygon(1.5), in scaled
            // units, while the bounding box below comes from the unenlarged polygon.
            EPolygon2D areaPoly = new EPolygon2D(grid.areaPoly.GetEnlargedPolygon(1.5));

            grid.xmax = grid.areaPoly.getBoundingBox().xmax;
            grid.xmin = grid.areaPoly.getBoundingBox().xmin;
            grid.ymax = grid.areaPoly.getBoundingBox().ymax;
            grid.ymin = grid.areaPoly.getBoundingBox().ymin;

            List<EVector2D> allPosInsideBoundingBox = new List<EVector2D>();
            for (double x = grid.xmin; x <= grid.xmax; x++)
            {
                for (double y = grid.ymin; y <= grid.ymax; y++)
                {
                    EVector2D curPos = new EVector2D(x, y);
                    if (areaPoly.pointInside(curPos))
                    {
                        allPosInsideBoundingBox.Add(curPos);
                    }
                }
            }


            if (allPosInsideBoundingBox.Count == 0)
            {
                //shouldn't ever happen but it happens :/
                return null;
            }

            foreach (var pos in allPosInsideBoundingBox)
            {
                bool obsticalFound = false;
                // Each obstacle's scaled polygon is rebuilt for every sample, so the work grows
                // with samples × obstacles × obstacle size.
                foreach(List<EVector2D> obstical in obsticals_m)
                {
                    List<EVector2D> obstical_cm = new List<EVector2D>();
                    obstical.ForEach(x => obstical_cm.Add(new EVector2D(x.x * 100.0f, x.y * 100.0f)));
                    EPolygon2D obsticalPoly = new EPolygon2D(obstical_cm);

                    if (obsticalPoly.pointInside(pos))
                    {
                        obsticalFound = true;
                        break;
                    }
                }               
                if (!obsticalFound)
                {
                    // gridList and gridListPos are appended together, so one index refers to the
                    // same cell in both.
                    grid.gridList.Add(new Node(pos, obsticalFound));
                    grid.gridListPos.Add(pos);
                }
            }

            return grid;
        }

        //internal stuff
        private List<EVector2D> RetraceFromEndNode(Node startNode, Node endNode, bool divedeBy100 = false)
        {
            // Follows Parent links from the end until it reaches a node at the start's position,
            // then reverses the list, so the path runs from start to end and includes both.
            if (endNode.Parent == null) { return new List<EVector2D>(); }
            List<EVector2D> path = new List<EVector2D>();
            Node curNode = endNode;
            while (!curNode.pos.equalTo(startNode.pos))
            {
                EVector2D nodePos = curNode.pos;
                if (divedeBy100)
                {
                    nodePos /= 100.0f;
                }
                path.Add(nodePos);
                curNode = curNode.Parent;
            }
            path.Add(divedeBy100 ? startNode.pos / 100.0f : startNode.pos);
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Collects the indexes of up to eight surrounding positions (offsets -1 to 1 in x and y)
        /// that lie inside the grid's bounding box and exist in gridListPos. Positions are
        /// truncated to int before the lookup, so only grid points with integer coordinates can
        /// match. IndexOf scans the list, so each call is linear in grid size.
        /// </summary>
        private List<int> GetNeighboursIndexes(Node focusNode, Grid grid)
        {
            List<int> neighbours = new List<int>();
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x == 0 && y == 0) { continue; }

                    double neighbourHoodX = focusNode.pos.x - x;
                    double neighbourhoodY = focusNode.pos.y - y;

                    if (neighbourHoodX >= grid.xmin && neighbourHoodX <= grid.xmax && neighbourhoodY >= grid.ymin && neighbourhoodY <= grid.ymax)
                    {
                        EVector2D position = new EVector2D((int)neighbourHoodX, (int)neighbourhoodY);
                        int targetIndex = grid.gridListPos.IndexOf(position);
                        if(targetIndex >= 0 && targetIndex <= grid.gridListPos.Count-1)
                        {
                            neighbours.Add(targetIndex);
                        }
                    }
                }
            }

            return neighbours;
        }

        /// <summary>
        /// Octile distance scaled by 10: 14 per diagonal step and 10 per straight step. For dx = 3
        /// and dy = 1, one diagonal and two straight steps give 14 + 20 = 34. Both the step cost
        /// and the estimate to the end use this measure.
        /// </summary>
        private double GetDistanceBetweenNodes(Node A, Node B)
        {
            double distX = Math.Abs(A.pos.x - B.pos.x);
            double distY = Math.Abs(A.pos.y - B.pos.y);
            if (distX > distY)
            {
                return 14 * distY + 10 * (distX - distY);
            }
            else
            {
                return 14 * distX + 10 * (distY - distX);
            }
        }

        private bool IsStartAndEndPointInsideGrid(EVector2D startPos, EVector2D endPos, Grid grid)
        {
            // An area polygon with no edges counts as containing nothing.
            if (grid.areaPoly.lines.Count == 0)
            {
                return false;
            }

            if (!grid.areaPoly.pointInside(startPos) || !grid.areaPoly.pointInside(endPos))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Cells for FindPathFromGrid. gridList and gridListPos are parallel lists, so position i
    /// belongs to node i. The bounds are the scaled area polygon's bounding box and stay 0 until
    /// CreateGrid sets them.
    /// </summary>
    class Grid
    {
        public double xmax;
        public double xmin;
        public double ymax;
        public double ymin;

        public List<Node> gridList = new List<Node>();
        public List<EVector2D> gridListPos = new List<EVector2D>();
        public EPolygon2D areaPoly = new EPolygon2D();
        public Grid()
        {
            xmax = 0;
            xmin = 0;
            ymax = 0;
            ymin = 0;
        }
    }

    /// <summary>
    /// Search state for both path finders: gCost is the cheapest cost from the start found so far,
    /// hCost the estimate to the end, and Parent the predecessor on that route. neighbours is
    /// filled only for outline graphs; grid searches find neighbours by position.
    /// </summary>
    class Node
    {
        //Parent is here the element from which the distance to it's neighbours is calculated.
        public Node Parent;
        public EVector2D pos = new EVector2D();
        public bool blocked;

        public double gCost = double.MaxValue;
        public double hCost = double.MaxValue;
        public double depthPenalty;
        public List<Node> neighbours = new List<Node>();

        /// <summary>
        /// pos is copied into the node's own vector. convertToInt truncates toward zero, so 12.9
        /// becomes 12 and -0.5 becomes 0.
        /// </summary>
        public Node(EVector2D pos, bool blocked = false, bool convertToInt = false)
        {
            this.blocked = blocked;
            this.pos.x = pos.x;
            this.pos.y = pos.y;
            if (convertToInt)
            {
                this.pos.x = (int)pos.x;
                this.pos.y = (int)pos.y;
            }

        }

        /// <summary>
        /// depthPenalty scales the whole sum: g 20, h 30 and depthPenalty 0.5 give (20 + 30) × 1.5
        /// = 75. Grid nodes keep depthPenalty 0, so for them fCost is just g + h.
        /// </summary>
        public double fCost 
        {
            get
            {
                return (gCost + hCost) * (depthPenalty + 1);
            } 
        } 

        public void AddNeighbour(Node node)
        {
            neighbours.Add(node);
        }
    };
}
