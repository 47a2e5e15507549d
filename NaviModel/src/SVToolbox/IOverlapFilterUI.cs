/*
 * Overlap filter UI: fill a dynamic grid or expose GUI through a handler, optionally read-only,
 * and expose the IOverlapFilter.
 */
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public interface IOverlapFilterUI
    {
        void GetDynamicGrid(dynamicGridContent dgc, bool readOnly = false);
        void ExposeGui(Handler v, bool readOnly = false);
        IOverlapFilter Filter { get; }
    }
}
