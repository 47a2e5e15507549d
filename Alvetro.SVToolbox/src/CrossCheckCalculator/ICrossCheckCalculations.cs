namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Calculations Contract
    /// </summary>
    public interface ICrossCheckCalculations
    {
        /// <summary>
        /// Compute Cross Check
        /// </summary>
        /// <param name="baseLine">Base Line</param>
        /// <param name="checkLine">Check Line</param>
        /// <returns>Cross Check Results</returns>
        CrossCheckResults ComputeCrossCheck(int baseLine, int checkLine);

        /// <summary>
        /// Load Overlap Data
        /// </summary>
        /// <param name="BlockID">Block ID.</param>
        /// <param name="E">Easting</param>
        /// <param name="N">Northing</param>
        /// <param name="D">Depth</param>
        /// <param name="BAngle">Beam Angle</param>
        void LoadOverlapData(int BlockID, int E, int N, int D, float BAngle);

        /// <summary>
        /// Add Point To DTM
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <param name="Easting">Easting</param>
        /// <param name="Northing">Northing</param>
        /// <param name="Depth">Depth</param>
        /// <param name="beamAngle">Beam Angle</param>
        /// <param name="TxDepth">Tx Depth</param>
        /// <returns>Bool</returns>
        bool AddPointToDTM(int BlockID, int Easting, int Northing, int Depth, float beamAngle, int TxDepth);
    }
}
