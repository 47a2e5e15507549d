/*
 * Loads every point record from an IDataSource into a DatabasePipeline, entirely inside the
 * constructor. The pipeline is first configured with the source's attributes, then the loader
 * registers itself as a provider and stores the source name to get an id. After that it connects,
 * streams the records tagged with that id, and signals the pipeline that it is done. Loading stops
 * early when the pipeline's cancellation token is cancelled.
 */
using System.Threading;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;

namespace NaviModel.Pointcloud.Database.Loaders
{
    public class DbLoader
    {
        private DatabasePipeline _dbPipeline;
        private AttributesInfo _attributesInfo;
        private CancellationTokenSource _cancelToken;
        private IDataSource _dataSource;
        private progressCallback _progressCallback;
        /// <summary>
        /// Stays -1 until StoreSource assigns the real id.
        /// </summary>
        private int _dbSourceID = -1;

        public DbLoader(IDataSource dataSource, DatabasePipeline dbPipeline, progressCallback cb)
        {
            _dataSource = dataSource;
            _dbPipeline = dbPipeline;
            _progressCallback = cb;
            // The token is shared with the pipeline, so cancelling the pipeline stops the record
            // loop.
            _cancelToken = _dbPipeline.GetCancellationToken;

            _attributesInfo = dataSource.GetAttributesInfo();
            _dbPipeline.ExecutePipeline(_attributesInfo, (state, message, progress) => { DatabaseManager.UpdateProgress(state, message, progress, cb); });
            _dbPipeline.AddProviderSource(this);
            _dbPipeline.StoreSource(dataSource.Name, out _dbSourceID);

            // The constructor blocks until every record is added or loading is cancelled.
            LoadPointRecords(_dataSource, _cancelToken, _progressCallback);
        }

        private void LoadPointRecords(IDataSource dataSource, CancellationTokenSource cancellationTokenSource, progressCallback progressCallback)
        {
            var connection = dataSource.Connect();

            ParseOverviewPoints(connection, cancellationTokenSource, progressCallback);
            ParseRemainingPoints(connection, cancellationTokenSource, progressCallback);

            // onDone is reached after a cancellation as well, because the parse methods just
            // return early.
            _dbPipeline.onDone(this);
        }

        private int ParseRemainingPoints(IConnection conn, CancellationTokenSource cancellationTokenSource, progressCallback progressCallback)
        {
            int bCount = 0;
            // Records are produced against the pipeline's attribute layout, which was set up from
            // this source's attributes.
            var points = conn.GetPoints(progressCallback, _dbPipeline.attributesInfo);

            foreach (var record in points)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    // Returns how many records were added before cancellation. The rest are never
                    // added.
                    return bCount;
                }

                record.sourceID = _dbSourceID;
                _dbPipeline.AddRecords(record, false);
                bCount++;
            }
            return bCount;
        }

        private int ParseOverviewPoints(IConnection conn, CancellationTokenSource cancellationTokenSource, progressCallback progressCallback)
        {
            return 0;
        }

        /// <summary>
        /// Forwards the flush to the pipeline.
        /// </summary>
        public void Flush()
        {
            _dbPipeline.Flush();
        }
    }
}
