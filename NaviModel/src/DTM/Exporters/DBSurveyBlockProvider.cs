/*
 * Supplies merged grid values for a requested window, drawn from one or more surveyed surfaces
 * across several DTM databases. The constructors record the merger and the converter chain, then
 * collect a TileInfo for every requested surface that has tiles, one list per DtmInfo, while
 * accumulating a shared bounding box. GetValues reads each tile's block, rewrites that tile's
 * no-data cells to one common int marker, and converts the data to TS. It then merges the blocks,
 * applies the converters in list order and, when the no-data value is NaN, turns the marker back
 * into NaN. The reported scale combines the surface's scaling with a scaling built from the
 * converters' reciprocal factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
    public class DBSurveyBlockProvider<T> : IValueProvider where T: IComparable<T>
    {
        private ISurfaceScaling _scalingSurface = null;
        private ISurfaceScaling _scalingConverterChain = null;
        private IBlockMerger<T> _blockMerger;
        /// <summary>
        /// Holds one inner list per DtmInfo, in input order; an inner list is empty when none of
        /// the requested surfaces has tiles in that database.
        /// </summary>
        private List<List<TileInfo>> _tileInfoListList = new List<List<TileInfo>>();
        private List<string> _surfaceNameList = new List<string>();
        private List<IBlockConverter<T>> _blockConverterChain;
        private EBoundingBox _bb = new EBoundingBox("DBSurveyBlockProvider");

        /// <summary>
        /// Single-surface form; the scaling and SurfaceName both come from surfaceMap.
        /// </summary>
        public DBSurveyBlockProvider(List<DtmInfo> dtmInfo, string surfaceMap, IBlockMerger<T> blockMerger, List<IBlockConverter<T>> blockConverterChain)
        {
            _scalingSurface = new SurfaceScaling(surfaceMap);
            _blockMerger = blockMerger;
            _blockConverterChain = blockConverterChain;
            _scalingConverterChain = BlockConverterScalingToApply(blockConverterChain);
            _surfaceNameList.Add(surfaceMap);

            InitializeSettings(dtmInfo, _surfaceNameList);
        }

        /// <summary>
        /// Scaling comes from the first surface name only, and First throws on an empty list; the
        /// caller's list object is stored as is.
        /// </summary>
        public DBSurveyBlockProvider(List<DtmInfo> dtmInfo, List<string> surfaceMapList, IBlockMerger<T> blockMerger, List<IBlockConverter<T>> blockConverterChain)
        {
            _scalingSurface = new SurfaceScaling(surfaceMapList.First());
            _blockMerger = blockMerger;
            _blockConverterChain = blockConverterChain;
            _scalingConverterChain = BlockConverterScalingToApply(blockConverterChain);
            _surfaceNameList = surfaceMapList;

            InitializeSettings(dtmInfo, _surfaceNameList);
        }

        /// <summary>
        /// Starts a FixedScaling at 1 and passes each converter's 1 / ScaleFactor to
        /// ScaleDefaultMapScaling; an empty chain leaves the starting scaling of 1.
        /// </summary>
        private ISurfaceScaling BlockConverterScalingToApply(List<IBlockConverter<T>> blockConverterChain)
        {
            var newScaling = new FixedScaling(1);
            foreach (IBlockConverter<T> item in blockConverterChain)
            {
                newScaling.ScaleDefaultMapScaling((1.0/item.ScaleFactor));
            }
            return newScaling;
        }

        // config has multiple files, each file has unique _tileInfoListList
        private void InitializeSettings(List<DtmInfo> dtmInfo, List<string> surfaceMapList)
        {
            foreach (DtmInfo item in dtmInfo)
            {
                List<TileInfo> tileInfoList = new List<TileInfo>();

                foreach (string surfaceMap in surfaceMapList)
                {
                    // check if the surface exists
                    bool surfaceExistsInDatabase = item.sur.tree.db.getAllSurfacesThatActuallyHaveTiles().Contains(surfaceMap, StringComparer.InvariantCultureIgnoreCase);
                    if (surfaceExistsInDatabase)
                    {
                        TileInfo tileInfo = new TileInfo(item, surfaceMap);
                        // Only accepted tiles add their surface box to _bb, so surfaces without
                        // tiles leave the global box unchanged.
                        _bb.Add(tileInfo.SurfaceBoundingBox);
                        tileInfoList.Add(tileInfo);
                    }
                }

                _tileInfoListList.Add(tileInfoList);
            }
        }

        public bool HasBlockData
        {
            get
            {
                // Counts tiles across all inner lists, so the result is true as soon as any
                // DtmInfo contributed one.
                int tileCount = 0;
                foreach (List<TileInfo> item in _tileInfoListList)
                {
                    foreach (TileInfo tile in item)
                    {
                        tileCount++;
                    }
                }
                return (tileCount > 0);
            }
        }

        private TS[] ProcessBlocks<TS>(List<TS[]> blockDataList, uint widthX, uint heightY, IBlockMerger<TS> blockMerger) where TS : IComparable<TS>
        {
            // An empty list, such as when no tile produced data, yields a new array filled with
            // the merger's no-data value without calling the merger.
            if (blockDataList.Count > 0)
            {
                return blockMerger.MergeBlocks(blockDataList, widthX, heightY);
            }
            else
            {
                TS noDataValue = blockMerger.NoDataValue;
                uint totalSize = widthX * heightY;
                TS[] m_dataBuffer = new TS[totalSize];
                for (int i = 0; i < totalSize; i++)
                {
                    m_dataBuffer[i] = noDataValue;
                }
                return m_dataBuffer;
            }
        }

        public string SurfaceName
        {
            get
            {
                return _surfaceNameList.First();
            }
        }

        public EBoundingBox GlobalBoundingBox
        {
            get
            {
                return _bb;
            }
        }

        public EVector2D TopLeftPosition_m
        {
           get
            {
                // Takes the minimum x and maximum y of the box for the top-left corner and scales
                // both by CM2M.
                return new EVector2D(_bb.xmin * DBSurveyExporterHelper.CM2M, _bb.ymax * DBSurveyExporterHelper.CM2M);
            }
        }

        public double NoDataValue
        {
            get
            {
                // A float or double NaN no-data value stays NaN here, and GetValues tests for
                // exactly that.
                return Convert.ToDouble(_blockMerger.NoDataValue);
            }
        }

        public double ScaleFactor
        {
            get
            {
                return GetTotalScaling();
            }
        }

        /// <summary>
        /// Replacing the merger also changes NoDataValue and the marker that GetValues derives from
        /// it.
        /// </summary>
        public void SetBlockMerger(IBlockMerger<T> blockMerger)
        {
            _blockMerger = blockMerger;
        }

        private double GetTotalScaling()
        {
            return (_scalingSurface.ScaleFactor * _scalingConverterChain.ScaleFactor);
        }

        public TS[] GetValues<TS>(EVector2D posTopLeft, uint sizeX, uint sizeY, double cellSizeX_m, double cellSizeY_m, double rotationDeg, out double scale) where TS : IComparable<TS>
        {
            scale = GetTotalScaling();
            List<TS[]> blockDataList = new List<TS[]>();

            // One int marker shared by all tiles, because GetBlock3 returns int data before any
            // conversion to TS.
            int DummyNoDataValue;
            bool isNoDataNaN = false;

            if (double.IsNaN(NoDataValue))
            {
                DummyNoDataValue = int.MinValue;
                isNoDataNaN = true;
            }
            else
            {
                // Convert.ToInt32 rounds to the nearest integer, with ties to even, and throws
                // OverflowException outside the int range; for example, -9999.0 gives -9999.
                DummyNoDataValue = Convert.ToInt32(NoDataValue);
                isNoDataNaN = false;
            }

            foreach (List<TileInfo> item in _tileInfoListList)
            {
                foreach (TileInfo tile in item)
                {
                    int[] bData = tile.GetBlock3(posTopLeft.x, posTopLeft.y, sizeX, sizeY, cellSizeX_m, cellSizeY_m);
                    uint totalSize = sizeX*sizeY;
                    int tileNoDataValue = tile.NoDataValue;

                    // Problematic! In case of Trimble database consists of garbage added, the NoDataValue is of a big negative value
                    // The negative big value will influence MergeBlocksMinValue calculation
                    // Convert it to the common NoDataValue
                    if (totalSize > 0)
                    {
                        // Example: a tile whose no-data value is -32767, under a common no-data
                        // value of -9999, has those cells rewritten to -9999 before merging.
                        for (var i = 0; i < totalSize; i++)
                        {
                            if (bData[i] == tileNoDataValue)
                                bData[i] = DummyNoDataValue;
                        }
                        // Each int goes through Convert.ChangeType, so a value outside TS's range
                        // throws OverflowException, for example -9999 converted to byte.
                        TS[] typedData = Array.ConvertAll(bData, value => (TS)Convert.ChangeType(value, typeof(TS)));
                        blockDataList.Add(typedData);
                    }
                }
            }

            // TS must equal T; for any other TS the "as" cast yields null, and both merging and
            // the empty-list fill throw.
            TS[] dataResult = ProcessBlocks(blockDataList, sizeX, sizeY, _blockMerger as IBlockMerger<TS>);

            // Apply the conversion chain
            foreach (var blockConverter in _blockConverterChain)
            {
                (blockConverter as IBlockConverter<TS>).ApplyBlockConversion(dataResult);
            }

            // With a NaN no-data value the marker is int.MinValue, which float and double
            // represent exactly, so cells still equal to it after the converters become NaN; any
            // other TS keeps the marker.
            if (isNoDataNaN)
            {
                if (typeof (TS) == typeof(float))
                {
                    ProcessNoDataNaNSingle((object)dataResult as float[], DummyNoDataValue);
                }

                if (typeof(TS) == typeof(double))
                {
                    ProcessNoDataNaNDouble((object)dataResult as double[], DummyNoDataValue);
                }
            }

            return dataResult;
        }

        private void ProcessNoDataNaNSingle(float[] blockData, int NoDataValueTemp)
        {
            int length = blockData.Length;
            for (int i = 0; i < length; ++i)
            {
                // Float minus int is computed in float, and at a magnitude of 2^31 adjacent floats
                // are 256 apart, so this test passes only on an exact match with the marker.
                if (Math.Abs(blockData[i] - NoDataValueTemp) < 1e-9)
                    blockData[i] = float.NaN;
            }
        }

        private void ProcessNoDataNaNDouble(double[] blockData, int NoDataValueTemp)
        {
            int length = blockData.Length;
            for (int i = 0; i < length; ++i)
            {
                // At a magnitude of 2^31 adjacent doubles differ by about 5e-7, so this tolerance
                // of 1e-9 also passes only on an exact match.
                if (Math.Abs(blockData[i] - NoDataValueTemp) < 1e-9)
                    blockData[i] = double.NaN;
            }
        }

    }
}
