/*
 * Tracks the open boundary of a set of triangular faces as a list of edges. Adding a face toggles
 * each of its edges: an edge already present is removed, otherwise it is added. Edges shared by
 * two added faces therefore cancel, and GetFaces builds one new face from each remaining edge to a
 * given point.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;

namespace NaviModel.Ixrario
{
    public class CSBoundary<DataRecord> where DataRecord: IVector3DConvertable
    {
        List<CSEdge<DataRecord>> edges = new List<CSEdge<DataRecord>>();
        IEqualityComparer<DataRecord> comparer;

        public CSBoundary(IEqualityComparer<DataRecord> comparer)
        {
            this.comparer = comparer;
        }

        public List<CSFace<DataRecord>> GetFaces(DataRecord p)
        {
            List<CSFace<DataRecord>> faces = new List<CSFace<DataRecord>>();
            foreach (CSEdge<DataRecord>  e in edges)
            {
                CSFace<DataRecord> cs = new CSFace<DataRecord>(e, p, comparer);
                faces.Add(cs);
            }
            return faces;

        }

        public void Add(CSFace<DataRecord> face)
        {
            foreach (CSEdge<DataRecord> e in face.GetEdges()) 
            {
                 // List.Remove uses CSEdge.Equals, which ignores direction, so edge b-a cancels a
                 // stored a-b.
                 if (!edges.Remove(e))
                    edges.Add(e);
            }
        }
    }

    

}
