/*
 * Implements INeDbReader without reading anything: Execute only reports progress 1 once, and
 * GetBinGridInfo returns null, so callers have to handle a missing result.
 */
using System;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{
    internal class NeDbNullReader : INeDbReader
    {
        public NeDbNullReader(NaviEditBlock block)
        {
        }

        public void Execute(ReaderHub.PointEater dbPointEater)
        {
            OnNeDbReaderProgress(1);
        }

        public event EventHandler<double> NeDbReaderProgress;

        public IBinGridInfo GetBinGridInfo()
        {
            return null;
        }

        private void OnNeDbReaderProgress(double progress)
        {
            NeDbReaderProgress?.Invoke(this, progress);
        }
    }
}
