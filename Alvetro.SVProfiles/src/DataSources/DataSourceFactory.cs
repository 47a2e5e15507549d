/*
 * Maps a DataSourceTypes value to a new ISVPDataSource instance through a static switch. Only
 * NaviEditSource receives the server, database name and folder arguments; the other cases ignore
 * them.
 */
namespace Alvetro.SVProfiles.DataSources
{
    public class DataSourceFactory
    {
        public enum DataSourceTypes
        {
            NullImplementation,
            TestSource3Profiles,
            NaviEditSource,
        }

        public static ISVPDataSource CreateDataSource(
            DataSourceTypes sourceType, 
            string databaseServer, 
            string databaseName, 
            string dataFolder)
        {
            switch(sourceType)
            {
                case DataSourceTypes.NullImplementation:
                    return new NullImplementationDataSource();
                case DataSourceTypes.TestSource3Profiles:
                    return new SVPDataSourceStub();
                case DataSourceTypes.NaviEditSource:
                    return new NaviEditDataSource(databaseServer, databaseName, dataFolder);
                // Values outside the enum, possible through casts, fall back to the null
                // implementation instead of throwing.
                default:
                    return new NullImplementationDataSource();
            }
        }
    }
}
