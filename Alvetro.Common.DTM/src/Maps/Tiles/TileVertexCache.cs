using System.Collections.Generic;

namespace Alvetro.Common.DTM.Maps.Tiles
{
    /// <summary>
    /// One vertex template per mesh width, shared by every tile. Callers overwrite the z values in
    /// place.
    /// </summary>
    public class TileVertexCache
    {
        private Dictionary<int, float[]> _vertexArrays = new Dictionary<int, float[]>();

        public float[] getVertexArrayInt(int _nPriW)
        {
            float[] xyArray;

            // Locked, so concurrent first requests build only one array per width.
            lock (_vertexArrays)
            {
                if (!_vertexArrays.TryGetValue(_nPriW, out xyArray))
                {
                    xyArray = newVertexArray(_nPriW);

                    _vertexArrays.Add(_nPriW, xyArray);
                }
            }

            return xyArray;
        }


        /// <summary>
        /// Primary vertices sit at cell centres in unit tile space. Secondary vertices sit on the
        /// (n+1)-wide corner grid from 0 to 1. Example: n=2 gives centres at 0.25 and 0.75, corners
        /// at 0, 0.5 and 1.
        /// </summary>
        private float[] newVertexArray(int nPriW)
        {
            // create the vertex array here - set the X and Y values, and defaults for Z values, for the mesh
            int newLen = nPriW * nPriW * 3 + (nPriW + 1) * (nPriW + 1) * 3;
            float[] newArray = new float[newLen];

            float fW = 1.0f / nPriW;
            float xPos = fW * 0.5f;

            
            // Create a 'first level' array that represents the primary map
            int cvec = 0;
            // Values on x axis
            int vertIdx = 0;

            float yPos = xPos;

            for (int y = 0; y < nPriW; y++)
            {
                float xPosOff = xPos;

                for (int x = 0; x < nPriW; x++)
                {
                    newArray[vertIdx] = xPosOff;
                    vertIdx++;
                    newArray[vertIdx] = yPos;
                    vertIdx++;
                    newArray[vertIdx] = int.MinValue; // temporary value, has to be set when actually updating the buffer with data from the map
                    vertIdx++;

                    xPosOff += fW;

                    cvec++;
                }

                yPos += fW;
            }

            // Secondary level from here and onward!
            int nWW = nPriW + 1;
            cvec = 0;
            yPos = 0;

            // This first level keeps track of Y
            for (int y = 0; y < nWW; y++)
            {
                float xPosOff = 0;

                for (int x = 0; x < nWW; x++)
                {
                    newArray[vertIdx] = xPosOff;
                    vertIdx++;
                    newArray[vertIdx] = yPos;
                    vertIdx++;
                    newArray[vertIdx] = int.MinValue;
                    vertIdx++;

                    xPosOff += fW;
                    cvec++;
                }

                yPos += fW;
            }

            return newArray;
        }


    }
}
