/*
 * Finds 2D routes around an obstacle with A* search, either along the obstacle's outline or across
 * a grid of whole-unit points. For the outline route, CreateNeighbourhood turns the obstacle's
 * distinct vertices into Nodes linked along polygon edges, and AddNodeToNeighbourhood splices a
 * start or end point onto the edge it lies on. FindPathAroundObstical then searches that graph,
 * and CircumnavigateObstical builds a longer list from the search result plus a walk along the
 * outline. For the grid route, CreateGrid scales inputs by 100, samples points and drops those
 * inside obstacles, and FindPathFromGrid searches 8-way neighbours and scales the result back
 * down. Both searches write gCost, hCost and Parent into the Node objects and nothing here resets
 * them, so a Grid reused for a second search still carries values from the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    internal class EPathfinding2D
    {
        /// <summary>
        /// Returns a two-point straight list when there is no obstacle or an outline vertex lies
        /// outside areaBoundary, null when start or end cannot be placed on the outline, and
        /// otherwise the A* path, then outline vertices gathered by walking from the end, then the
        /// A* path again.
        /// </summary>
        public List<EVector2D> CircumnavigateObstical(EVector3D startPos,
                                              EVector3D endPos,
                                              List<EVector2D> areaBoundary,
                                              List<EVector3D> obstical)
        {
            if (obstical.Count == 0) { return new List<EVector2D>() { startPos.to2D(), endPos.to2D() }; }
            List<Node> area = CreateNeighbourhood(areaBoundary, obstical);
            // CreateNeighbourhood marks a vertex blocked when it lies outside areaBoundary, so any
            // blocked node means the outline leaves the area and the straight segment is used
            // instead.
            if (!area.TrueForAll(x => x.blocked == false)) { return new List<EVector2D>() { startPos.to2D(), endPos.to2D() }; }
            // Each call can rebuild the whole node list through CreateNeighbourhood, so the result
            // must be reassigned; node objects from before the call are not part of the new list.
            area = AddNodeToNeighbourhood(startPos, area, areaBoundary);
            area = AddNodeToNeighbourhood(endPos, area, areaBoundary);

            // Find matches by exact 2D position, so start and end must coincide with an outline
            // vertex or have been inserted onto an edge; otherwise this is null and null is
            // returned.
            Node start = area.Find(x => x.pos == startPos.to2D());
            if (start == null) { return null; }
            // The spliced-in start or end can be marked blocked by the rebuild if it lies outside
            // areaBoundary; clearing the flag keeps it usable.
            start.blocked = false;
            Node end = area.Find(x => x.pos == endPos.to2D());
            if (end == null) { return null; }
            end.blocked = false;

            // This call builds its own neighbourhood from the same inputs, so its nodes are
            // separate objects from area here and only positions are shared.
            List<EVector2D> pathAroundObstical = FindPathAroundObstical(startPos, endPos, areaBoundary, obstical);

            // Seeding with the A* path makes the walk below skip every vertex that path already
            // visits.
            List<EVector2D> bypass = new List<EVector2D>();
            bypass.AddRange(pathAroundObstical);
            // Each pass adds the current position and every unseen neighbour, moving n to the last
            // one added; the walk ends at start's position or when a pass adds nothing. For a
            // square outline A,B,C,D with start A, end C and path A,B,C, the walk adds only D and
            // stops, giving A,B,C,D,A,B,C.
            Node n = end;
            while (n.pos != start.pos)
            {
                Node nodeA = n;

                if (!bypass.Contains(n.pos))
                { bypass.Add(n.pos); }

                foreach (Node node in n.neighbours)
                {
                    if (!bypass.Contains(node.pos))
                    {
                        bypass.Add(node.pos);
                        n = node;
                        if (n.neighbours.Count == 0)
                        {
                            n.neighbours = area.Find(x => x.pos == node.pos).neighbours;
                        }
                    }
                }

                // When no neighbour was new, n did not move, and this break ends what would
                // otherwise be an endless loop.
                if (nodeA == n) { break; }
            }

            bypass.AddRange(pathAroundObstical);
            return bypass;
        }





        /// <summary>
        /// Returns an empty list when there is no obstacle or the end is unreachable, and null when
        /// start or end cannot be placed on the outline.
        /// </summary>
        public List<EVector2D> FindPathAroundObstical(EVector3D startPos,
                                               EVector3D endPos,
                                               List<EVector2D> areaBoundary,
                                               List<EVector3D> obstical)
        {
            if (obstical.Count == 0) { return new List<EVector2D>(); }
            List<Node> area = CreateNeighbourhood(areaBoundary, obstical);

            area = AddNodeToNeighbourhood(startPos, area, areaBoundary);
            area = AddNodeToNeighbourhood(endPos, area, areaBoundary);

            Node start = area.Find(x => x.pos == startPos.to2D());
            if (start == null) { return null; }
            start.blocked = false;
            Node end = area.Find(x => x.pos == endPos.to2D());
            if (end == null) { return null; }
            end.blocked = false;

            start.gCost = 0;
            // Nodes start with double.MaxValue costs, so start must be seeded here before fCost
            // can rank it.
            start.hCost = GetDistanceBetweenNodes(start, end);
            List<Node> openSet = new List<Node> { start };
            List<Node> closedSet = new List<Node>();

            while (openSet.Count > 0)
            {
                // The open set is a plain list scanned in full: lowest fCost wins, and ties go to
                // the lower hCost.
                Node currentNode = openSet[0];
                foreach (Node node in openSet)
                {
                    if (node.fCost < currentNode.fCost ||
                        node.fCost == currentNode.fCost &&
                        node.hCost < currentNode.hCost)
                    {
                        currentNode = node;
                    }
                }

                openSet.Remove(currentNode);
                closedSet.Add(currentNode);

                // The search ends only when the end node is taken from the open set, not when it
                // is first reached.
                if (currentNode.pos.equalTo(end.pos))
                {
                    break;
                }

                foreach (Node node in currentNode.neighbours)
                {
                    if (!closedSet.Contains(node) && !node.blocked)
                    {
                        double newMovementCostToNode = currentNode.gCost + GetDistanceBetweenNodes(currentNode, node);

                        // A node not yet in the open set still holds double.MaxValue, so its first
                        // visit always takes this branch.
                        if (newMovementCostToNode < node.gCost ||
                            !openSet.Contains(node))
                        {
                            node.gCost = newMovementCostToNode;
                            node.hCost = GetDistanceBetweenNodes(node, end);
                            node.Parent = currentNode;

                            if (!openSet.Contains(node))
                            { openSet.Add(node); }

                            if (node.pos.equalTo(end.pos))
                            {
                                end.Parent = currentNode;
                                // This break leaves only the neighbour loop; the outer loop keeps
                                // running until the end node is popped.
                                break;
                            }
                        }
                    }
                }
            }

            return RetraceFromEndNode(start, end);
        }






        /// <summary>
        /// Duplicate obstacle points are dropped by exact 3D equality, keeping the first
        /// occurrence. Each remaining vertex becomes a node whose depthPenalty is its z value.
        /// Nodes are linked by matching edge endpoints against node positions in 2D.
        /// </summary>
        public List<Node> CreateNeighbourhood(List<EVector2D> areaBoundary,
                                      List<EVector3D> obstical)
        {
            List<Node> result = new List<Node>();
            EPolygon2D areaPoly = new EPolygon2D(areaBoundary);

            List<EVector3D> connectedObst = new List<EVector3D>();
            foreach (EVector3D pos in obstical)
            {
                if (!connectedObst.Contains(pos)) { connectedObst.Add(pos); }
            }
            EPolygon2D obsticalPoly = new EPolygon2D(connectedObst);

            for (int i = 0; i < connectedObst.Count; i++)
            {
                EVector2D position_cm = new EVector2D(connectedObst[i]);
                Node n = new Node(position_cm, !areaPoly.pointInside(position_cm), false);
                n.depthPenalty = connectedObst[i].z;
                result.Add(n);
            }

            for (int i = 0; i < result.Count; i++)
            {
                foreach (EPolygon2D.Line line in obsticalPoly.lines)
                {
                    if (line.A == result[i].pos)
                    {
                        result[i].AddNeighbour(result.Find(x => x.pos == line.B));
                    }
                    else if (line.B == result[i].pos)
                    {
                        result[i].AddNeighbour(result.Find(x => x.pos == line.A));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// By the triangle inequality, AC + BC is never less than AB, so in effect only the upper
        /// bound tests closeness. With A(0,0), B(10,0) and C(5,0.1), the sum is about 10.002, which
        /// passes with a range of 0.01.
        /// </summary>
        private bool IsPointCOnLineAB(EVector2D A, EVector2D B, EVector2D C, double betweenRange = 0)
        {
            double distanceAC = A.Distance(C);
            double distanceBC = B.Distance(C);
            double distanceAB = A.Distance(B);

            return distanceAC + distanceBC <= distanceAB + betweenRange &&
                distanceAC + distanceBC >= distanceAB - betweenRange;
        }

        /// <summary>
        /// The current nodes are turned back into 3D points, with depthPenalty as z. newPoint is
        /// inserted between the endpoints of the first edge it lies on, within 0.01, and the whole
        /// neighbourhood is rebuilt. If it lies on no edge, the list comes back unchanged.
        /// </summary>
        private List<Node> AddNodeToNeighbourhood(EVector3D newPoint,
                                                  List<Node> neighbourhood,
                                                  List<EVector2D> areaBoundary)
        {
            List<EVector3D> posList = new List<EVector3D>();
            neighbourhood.ForEach(n => posList.Add(new EVector3D(n.pos, n.depthPenalty)));
            EPolygon2D posListPoly = new EPolygon2D(posList);
            for (int i = 0; i < posListPoly.lines.Count; i++)
            {
                if (IsPointCOnLineAB(posListPoly.lines[i].A, posListPoly.lines[i].B, newPoint.to2D(), 0.01))
                {
                    int indexA = posList.FindIndex(x => x.to2D() == posListPoly.lines[i].A);

                    // When A sits at the end of the list, the edge either runs back to its
                    // predecessor, in which case newPoint goes before A, or closes to the first
                    // vertex, in which case newPoint is appended.
                    if (indexA + 1 >= posListPoly.lines.Count)
                    {
                        if (posList[indexA - 1].to2D() == posListPoly.lines[i].B)
                        {
                            posList.Insert(indexA, newPoint);
                        }
                        else { posList.Add(newPoint); }
                    }
                    else
                    {
                        // For points P0,P1,P2,P3 and newPoint on edge P1-P2, indexA is 1 and P2
                        // follows, so newPoint is inserted at 2, giving P0,P1,new,P2,P3.
                        if (posList[indexA + 1].to2D() == posListPoly.lines[i].B)
                        { indexA += 1; }
                        posList.Insert(indexA, newPoint);
                    }
                    return CreateNeighbourhood(areaBoundary, posList);
                }
            }
            return neighbourhood;
        }
        /// <summary>
        /// Both points are scaled by 100 and truncated to integers so they line up with the grid
        /// that CreateGrid built. The path comes back divided by 100, or as an empty list when the
        /// end is not reached.
        /// </summary>
        public List<EVector2D> FindPathFromGrid(EVector2D startPos, EVector2D endPos, Grid grid)
        {
            if (grid.gridList.Count == 0) { return null; }
            Node start = new Node(startPos * 100, false, true);
            Node end = new Node(endPos * 100, false, true);




            // If either point lies outside the area, the first two crossings of the start-end
            // segment with the area outline become the new start and end, without truncation.
            if (!IsStartAndEndPointInsideGrid(start.pos, end.pos, grid))
            {
                List<EVector2D> intersections = grid.areaPoly.intersections(start.pos, end.pos);
                if (intersections.Count < 2) { return new List<EVector2D>(); }
                start = new Node(intersections[0]);
                end = new Node(intersections[1]);

            }

            // The end node must be in gridList so that neighbour lookups can reach it. A grid
            // point within 0.1 on both axes, at an index past 0, is replaced by end, keeping
            // gridList and gridListPos aligned; with no such point, end is appended to both.
            if (grid.gridListPos.IndexOf(end.pos) == -1)//if didn't find
            {
                int index = grid.gridList.FindIndex(node => node.pos.x + 0.1 > end.pos.x && end.pos.x > node.pos.x - 0.1 &&
                                                                  node.pos.y + 0.1 > end.pos.y && end.pos.y > node.pos.y - 0.1);
                if (index > 0)
                {
                    grid.gridListPos[index] = end.pos;
                    grid.gridList[index] = end;
                }
                else if (index < 0)
                {
                    grid.gridListPos.Add(end.pos);
                    grid.gridList.Add(end);
                }
            }

            start.gCost = 0;
            start.hCost = GetDistanceBetweenNodes(start, end);
            List<Node> openSet = new List<Node>() { start };
            List<Node> closedSet = new List<Node>();
            openSet.Add(start);

            while (openSet.Count > 0)
            {
                Node currentNode = openSet[0];
                foreach (Node node in openSet)
                {
                    if (node.fCost < currentNode.fCost ||
                        node.fCost == currentNode.fCost &&
                        node.hCost < currentNode.hCost)
                    {
                        currentNode = node;
                    }
                }

                openSet.Remove(currentNode);
                closedSet.Add(currentNode);

                // end.Parent is set as soon as a neighbour comes near enough, which stops the
                // search early.
                if (currentNode.pos.equalTo(end.pos) || end.Parent != null) { break; }

                foreach (int indexOfNeighbour in GetNeighboursIndexes(currentNode, grid))
                {


                    if (grid.gridList[indexOfNeighbour].blocked || closedSet.Contains(grid.gridList[indexOfNeighbour])) { continue; }
                    double newMovementCostToNode = currentNode.gCost + GetDistanceBetweenNodes(currentNode, grid.gridList[indexOfNeighbour]);
                    if (newMovementCostToNode < grid.gridList[indexOfNeighbour].gCost ||
                        !openSet.Contains(grid.gridList[indexOfNeighbour]))
                    {

                        grid.gridList[indexOfNeighbour].gCost = newMovementCostToNode;
                        grid.gridList[indexOfNeighbour].hCost = GetDistanceBetweenNodes(grid.gridList[indexOfNeighbour], end);
                        grid.gridList[indexOfNeighbour].Parent = currentNode;

                        if (!openSet.Contains(grid.gridList[indexOfNeighbour])) { openSet.Add(grid.gridList[indexOfNeighbour]); }

                        // A neighbour within squared distance 1 counts as the end: with a
                        // neighbour at (5,5) and end at (5.4,5.6), 0.16 + 0.36 = 0.52, so the path
                        // jumps from currentNode straight to end.
                        if (grid.gridList[indexOfNeighbour].pos.equalTo(end.pos) || grid.gridList[indexOfNeighbour].pos.SquaredDistance(end.pos) <= 1)
                        {
                            end.Parent = currentNode;
                            break;
                        }

                    }





                }
            }

            return RetraceFromEndNode(start, end, true);
        }

        /// <summary>
        /// Only points of area_m that lie inside areaBoundary are kept, in their original order,
        /// before the grid is built.
        /// </summary>
        public Grid CreateGrid(List<EVector2D> areaBoundary, List<EVector2D> area_m, List<List<EVector2D>> obsticals)
        {
            List<EVector2D> playingArea = new List<EVector2D>();
            EPolygon2D areaBoundaryPoly = new EPolygon2D(areaBoundary);
            foreach (EVector2D point_m in area_m)
            {
                if (areaBoundaryPoly.pointInside(point_m))
                {
                    playingArea.Add(point_m);
                }
            }

            return CreateGrid(playingArea, obsticals);
        }

        /// <summary>
        /// Returns null when no sample point falls inside the enlarged area. Points inside an
        /// obstacle are left out entirely rather than stored as blocked, so every stored node has
        /// blocked false.
        /// </summary>
        public Grid CreateGrid(List<EVector2D> area_m, List<List<EVector2D>> obsticals_m)
        {
            Grid grid = new Grid();

            List<EVector2D> area_cm = new List<EVector2D>();
            area_m.ForEach(x => area_cm.Add(new EVector2D(x.x * 100.0, x.y * 100.0)));

            grid.areaPoly = new EPolygon2D(area_cm);

            // Sampling tests against the outline grown by 1.5, so points just outside the area
            // boundary are still included.
            EPolygon2D grownArea = new EPolygon2D(grid.areaPoly.GetEnlargedPolygon(1.5));

            grid.xmax = grid.areaPoly.getBoundingBox().xmax;
            grid.xmin = grid.areaPoly.getBoundingBox().xmin;
            grid.ymax = grid.areaPoly.getBoundingBox().ymax;
            grid.ymin = grid.areaPoly.getBoundingBox().ymin;

            List<EVector2D> allPoints = new List<EVector2D>();
            // Samples step by 1 from the bounding box minimum, which gives integer positions only
            // when xmin and ymin are whole numbers.
            for (double x = grid.xmin; x <= grid.xmax; x++)
            {
                for (double y = grid.ymin; y <= grid.ymax; y++)
                {
                    EVector2D p = new EVector2D(x, y);
                    if (grownArea.pointInside(p)) { allPoints.Add(p); }
                }
            }
            if (allPoints.Count == 0)
            { return null; }

            foreach (EVector2D point in allPoints)
            {
                bool isInsideObstical = false;

                foreach (List<EVector2D> obstical_m in obsticals_m)
                {
                    List<EVector2D> obstical_cm = new List<EVector2D>();
                    obstical_m.ForEach(x => obstical_cm.Add(new EVector2D(x.x * 100.0, x.y * 100.0)));

                    EPolygon2D obsticalPoly = new EPolygon2D(obstical_cm);

                    if (obsticalPoly.pointInside(point))
                    {
                        isInsideObstical = true;
                        break;
                    }
                }

                if (!isInsideObstical)
                {
                    grid.gridList.Add(new Node(point, isInsideObstical));
                    grid.gridListPos.Add(point);
                }
            }
            return grid;
        }



        /// <summary>
        /// Walks parent links from the end back to the start. Every node, the start included, is
        /// divided by 100 when asked.
        /// </summary>
        private List<EVector2D> RetraceFromEndNode(Node startNode, Node endNode, bool divedeBy100 = false)
        {
            // A null end parent means the end was never reached. The loop relies on the Parent
            // chain reaching a node at start's position.
            if (endNode.Parent == null) { return new List<EVector2D>(); }
            List<EVector2D> path = new List<EVector2D>();
            Node currentNode = endNode;
            while (!currentNode.pos.equalTo(startNode.pos))
            {
                EVector2D pos = currentNode.pos;
                if (divedeBy100) { pos /= 100; }
                path.Add(pos);

                currentNode = currentNode.Parent;
            }

            path.Add(divedeBy100 ? startNode.pos / 100 : startNode.pos);
            path.Reverse();
            return path;

        }

        /// <summary>
        /// The eight surrounding offsets are clipped to the grid bounds, truncated to integers and
        /// looked up by exact position. Positions with no grid point, such as obstacle cells, are
        /// skipped.
        /// </summary>
        private List<int> GetNeighboursIndexes(Node focusNode, Grid grid)
        {
            List<int> results = new List<int>();
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x == 0 && y == 0) { continue; }

                    double xPos = focusNode.pos.x - x;
                    double yPos = focusNode.pos.y - y;

                    if (xPos >= grid.xmin && xPos <= grid.xmax && yPos >= grid.ymin && yPos <= grid.ymax)
                    {
                        EVector2D pos = new EVector2D((int)xPos, (int)yPos);

                        int i = grid.gridListPos.IndexOf(pos);

                        if (i >= 0 && i <= (grid.gridListPos.Count - 1))
                        { results.Add(i); }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Estimates cost as 10 per straight step and 14 per diagonal step: for dx = 3 and dy = 1
        /// it gives 14·1 + 10·2 = 34.
        /// </summary>
        private double GetDistanceBetweenNodes(Node A, Node B)
        {
            double distanceX = Math.Abs(A.pos.x - B.pos.x);
            double distanceY = Math.Abs(A.pos.y - B.pos.y);

            if (distanceX > distanceY)
            { return 14 * (double)distanceY + 10 * (double)(distanceX - distanceY); }
            return 14 * distanceX + 10 * (distanceY - distanceX);
        }

        private bool IsStartAndEndPointInsideGrid(EVector2D startPos, EVector2D endPos, Grid grid)
        {
            // An area polygon with no edges counts as not containing either point.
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
    /// gridList and gridListPos are parallel lists in which the same index holds a node and its
    /// position, and FindPathFromGrid edits both together.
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

    class Node
    {
        public EVector2D pos = new EVector2D();
        public bool blocked;
        /// <summary>
        /// double.MaxValue marks a node whose cost has not been set yet.
        /// </summary>
        public double gCost = double.MaxValue;
        public double hCost = double.MaxValue;
        public Node Parent;
        public List<Node> neighbours = new List<Node>();
        public double depthPenalty;


        /// <summary>
        /// convertToInt truncates toward zero, so (12.7, -3.9) becomes (12, -3).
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
        /// The depth penalty scales the sum: gCost 20 and hCost 30 with depthPenalty 0.5 give 75.
        /// Grid nodes keep depthPenalty 0.
        /// </summary>
        public double fCost { get { return (gCost + hCost) * (depthPenalty + 1); } }

        public void AddNeighbour(Node node)
        {
            neighbours.Add(node);
        }

    }
}
