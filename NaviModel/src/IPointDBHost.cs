/*
 * Contract for an object that exposes its IPointDB.
 */
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    public interface IPointDBHost
    {
        IPointDB getPointDB();
    }
}
