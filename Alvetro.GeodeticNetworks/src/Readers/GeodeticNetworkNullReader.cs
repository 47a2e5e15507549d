/*
 * Acts as a reader with no data source: every method that returns a list gives a new empty list,
 * every other query returns null, and Close does nothing. The factory below hands it out for
 * unsupported sources and failed reader construction.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.GeodeticNetworks.Readers
{
    public class GeodeticNetworkNullReader : IGeodeticNetworkReader
    {
        public IGeodeticNetworkReaderSettings GetAutoHostUISettings()
        {
            return null;
        }

        public IGeodeticNetworkGeodesy GetGeodesy()
        {
            return null;
        }

        public List<IGeodeticNetworkStation> GetNetworkStationList(string projectName)
        {
            return new List<IGeodeticNetworkStation>();
        }

        /// <summary>
        /// Callers get null here rather than an empty observations object, so they must check the
        /// result before using it.
        /// </summary>
        public IGeodeticNetworkObservations GetNetworkObservations(string sourceStation, string destinationStation)
        {
            return null;
        }

        public IGeodeticNetworkSoundVelocityModel GetSoundVelocityModel(string projectName, EVector3D profilePosition)
        {
            return null;
        }

        public void Close()
        {
        }

        public List<string> GetProjectList()
        {
            return new List<string>();
        }

        public List<(string, string, string)> GetDistinctObservationsFrom(string projectName)
        {
            return new List<(string, string, string)>();
        }
    }
}
