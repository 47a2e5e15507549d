/*
 * A live data source that exposes its type name and label, whether it is alive, and whether its
 * data is valid.
 */
using Alvetro.Common.MGeometry;
using System.Windows;

namespace Alvetro.Utils.LiveData
{
    public interface ILiveDataProvider
    {
        string GetTypeName();

        string GetLabel();

        bool IsAlive();

        bool IsValidData();
    }
}
