/*
 * Reader that feeds points to a point eater, raises progress events and gives bin grid
 * information.
 */
using System;
using Alvetro.Common.BasicStructure;

namespace NaviModel.NaviEdit.PxFormats
{
    public interface INeDbReader
    {
        void Execute(ReaderHub.PointEater dbPointEater);        
        event EventHandler<double> NeDbReaderProgress;

        IBinGridInfo GetBinGridInfo();
    }
}
