using System;
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
    /// <summary>
    /// Chooses one typed merger for TS when constructed and forwards all calls to it. Each typed
    /// merger writes, for every cell index, the largest non-missing value across all blocks into
    /// one reused result buffer.
    /// </summary>
    public class BlockMergerMaxValue<TS> : IBlockMerger<TS>
    {
        private IBlockMerger<TS> _blockMerger;

        /// <summary>
        /// The typeof checks compare exact types, so each "as IBlockMerger&lt;TS&gt;" cast below
        /// matches the chosen merger and _blockMerger is never left null. Any other TS throws
        /// NotSupportedException here, not later during a merge.
        /// </summary>
        public BlockMergerMaxValue(TS noDataValue)
        {
            if (typeof(TS) == typeof(byte))
            {
                BlockMergerMaxValueByte blockMergerMaxValueByte = new BlockMergerMaxValueByte
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<byte>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueByte as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(Int32))
            {
                BlockMergerMaxValueInt32 blockMergerMaxValueInt32 = new BlockMergerMaxValueInt32
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<Int32>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueInt32 as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(Int16))
            {
                BlockMergerMaxValueInt16 blockMergerMaxValueInt16 = new BlockMergerMaxValueInt16
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<Int16>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueInt16 as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(UInt32))
            {
                BlockMergerMaxValueUInt32 blockMergerMaxValueUInt32 = new BlockMergerMaxValueUInt32
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<UInt32>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueUInt32 as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(UInt16))
            {
                BlockMergerMaxValueUInt16 blockMergerMaxValueUInt16 = new BlockMergerMaxValueUInt16
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<UInt16>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueUInt16 as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(float))
            {
                BlockMergerMaxValueSingle blockMergerMaxValueSingle = new BlockMergerMaxValueSingle
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<float>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueSingle as IBlockMerger<TS>;
            }
            else if (typeof(TS) == typeof(double))
            {
                BlockMergerMaxValueDouble blockMergerMaxValueDouble = new BlockMergerMaxValueDouble
                {
                    NoDataValue = BlockMergerHelper.ConvertValue<double>(noDataValue)
                };
                _blockMerger = blockMergerMaxValueDouble as IBlockMerger<TS>;
            }
            else throw new NotSupportedException("BlockMergerMax of type " + typeof(TS) + " is not supported.");
        }

        /// <summary>
        /// Setting this changes the marker used by the next merge. Cells produced by earlier merges
        /// keep the old marker.
        /// </summary>
        public TS NoDataValue
        {
            get => _blockMerger.NoDataValue;
            set => _blockMerger.NoDataValue = value;
        }

        /// <summary>
        /// Every array in blockDataList must hold at least widthX * heightY values in the same row
        /// layout. A shorter array throws IndexOutOfRangeException partway through, leaving the
        /// result buffer partly written.
        /// </summary>
        public TS[] MergeBlocks(List<TS[]> blockDataList, uint widthX, uint heightY)
        {
            return _blockMerger.MergeBlocks(blockDataList, widthX, heightY);
        }

        public class BlockMergerMaxValueByte : IBlockMerger<byte>
        {
            private byte _noDataValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<byte> _resultArray;

            public BlockMergerMaxValueByte()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<byte>(_sizeX, _sizeY);
            }

            public byte NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            /// <summary>
            /// The result buffer keeps its size between calls and is resized only when the
            /// dimensions change. Repeated merges of 64 x 64 blocks therefore reuse the buffer
            /// built in the constructor.
            /// </summary>
            public byte[] MergeBlocks(List<byte[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                // This uint product wraps without error if widthX * heightY exceeds uint.MaxValue,
                // because the code is unchecked by default. For example, 65536 * 65536 gives 0 and
                // no cells are merged.
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    // Each cell is reset before blocks are scanned, so values left from a previous
                    // call never carry into this result.
                    _resultArray[i] = 0; // Min Byte

                    // Block order does not matter, because taking the maximum gives the same
                    // result in any order.
                    for (int j = 0; j < numCoordinates; j++)
                    {
                        if (blockDataList[j][i] != _noDataValue)
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    if (_resultArray[i] == 0)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        public class BlockMergerMaxValueInt32 : IBlockMerger<Int32>
        {
            private Int32 _noDataValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<Int32> _resultArray;

            public BlockMergerMaxValueInt32()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<Int32>(_sizeX, _sizeY);
            }

            public Int32 NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            /// <summary>
            /// Works the same way as the byte merger. The scan starts each cell at Int32.MinValue,
            /// so any real value is at least as large.
            /// </summary>
            public Int32[] MergeBlocks(List<Int32[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    // The starting value doubles as the "nothing found" sentinel that is checked
                    // after the scan.
                    _resultArray[i] = Int32.MinValue; // Min Int32

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        if (blockDataList[j][i] != _noDataValue)
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    if (_resultArray[i] == Int32.MinValue)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        public class BlockMergerMaxValueInt16 : IBlockMerger<Int16>
        {
            /// <summary>
            /// The field starts at Int16.MinValue, but the outer class's constructor always
            /// overwrites it through NoDataValue.
            /// </summary>
            private Int16 _noDataValue = Int16.MinValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<Int16> _resultArray;

            public BlockMergerMaxValueInt16()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<Int16>(_sizeX, _sizeY);
            }

            public Int16 NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            /// <summary>
            /// Works the same way as the byte merger, with Int16.MinValue as both the starting
            /// value and the sentinel.
            /// </summary>
            public Int16[] MergeBlocks(List<Int16[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    _resultArray[i] = Int16.MinValue; // Min Int16

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        if (blockDataList[j][i] != _noDataValue)
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    if (_resultArray[i] == Int16.MinValue)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        public class BlockMergerMaxValueUInt32 : IBlockMerger<UInt32>
        {
            private UInt32 _noDataValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<UInt32> _resultArray;

            public BlockMergerMaxValueUInt32()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<UInt32>(_sizeX, _sizeY);
            }

            public UInt32 NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            /// <summary>
            /// Works the same way as the byte merger. 0 is the smallest UInt32, so it serves as
            /// both the starting value and the sentinel.
            /// </summary>
            public UInt32[] MergeBlocks(List<UInt32[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    _resultArray[i] = 0; // Min UInt32

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        if (blockDataList[j][i] != _noDataValue)
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    if (_resultArray[i] == 0)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        public class BlockMergerMaxValueUInt16 : IBlockMerger<UInt16>
        {
            private UInt16 _noDataValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<UInt16> _resultArray;

            public BlockMergerMaxValueUInt16()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<UInt16>(_sizeX, _sizeY);
            }

            public UInt16 NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            /// <summary>
            /// Works the same way as the byte merger. 0 is the smallest UInt16, so it serves as
            /// both the starting value and the sentinel.
            /// </summary>
            public UInt16[] MergeBlocks(List<UInt16[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    _resultArray[i] = 0; // Min UInt16

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        if (blockDataList[j][i] != _noDataValue)
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    if (_resultArray[i] == 0)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Floating-point grids are compared with a tolerance instead of exact equality when
        /// testing for the missing-data marker.
        /// </summary>
        public class BlockMergerMaxValueSingle : IBlockMerger<float>
        {
            /// <summary>
            /// At magnitudes above about 1e-8, float spacing is coarser than this threshold, so
            /// there the test is in effect exact equality.
            /// </summary>
            private const float EqualityThreshold = 0.000000000000001f;

            private float _noDataValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<float> _resultArray;

            public BlockMergerMaxValueSingle()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<float>(_sizeX, _sizeY);
            }

            public float NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            public float[] MergeBlocks(List<float[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    // Single.MinValue is the most negative finite float, not the smallest positive
                    // one, so every finite value is at least as large.
                    _resultArray[i] = Single.MinValue; // Min Float

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        // A value within EqualityThreshold of NoDataValue counts as missing, so
                        // markers that differ only by rounding are still skipped. The test is
                        // negated rather than written with >= so that any value failing the "close
                        // to the marker" test is treated as data.
                        if (!(Math.Abs(blockDataList[j][i] - _noDataValue) < EqualityThreshold))
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    // Only a cell that took no value above the starting Single.MinValue reaches
                    // this point. With an empty block list every cell ends up as NoDataValue.
                    if (_resultArray[i] <= Single.MinValue)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }
        /// <summary>
        /// This is the double counterpart of the single-precision merger, with the same
        /// tolerance-based test for missing data.
        /// </summary>
        public class BlockMergerMaxValueDouble : IBlockMerger<double>
        {
            /// <summary>
            /// This is the double that is closest to the float constant 1e-15f, so both mergers use
            /// the same tolerance.
            /// </summary>
            private const double EqualityThreshold = 1.0000000036274937e-15d;

            /// <summary>
            /// The field starts at Int16.MinValue (-32768.0), but the outer class's constructor
            /// always overwrites it through NoDataValue.
            /// </summary>
            private double _noDataValue = Int16.MinValue;
            private uint _sizeX = 64;
            private uint _sizeY = 64;
            private ValueProviderBuffer<double> _resultArray;

            public BlockMergerMaxValueDouble()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<double>(_sizeX, _sizeY);
            }

            public double NoDataValue
            {
                get => _noDataValue;
                set => _noDataValue = value;
            }

            public double[] MergeBlocks(List<double[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }

                int numCoordinates = blockDataList.Count;
                uint numValues = _sizeX * _sizeY;
                for (int i = 0; i < numValues; i++)
                {
                    // Double.MinValue is the most negative finite double, so every finite value is
                    // at least as large.
                    _resultArray[i] = Double.MinValue; // Min Double

                    for (int j = 0; j < numCoordinates; j++)
                    {
                        // A value within EqualityThreshold of NoDataValue counts as missing, so
                        // markers that differ only by rounding are still skipped. The test is
                        // negated rather than written with >= so that any value failing the "close
                        // to the marker" test is treated as data.
                        if (!(Math.Abs(blockDataList[j][i] - _noDataValue) < EqualityThreshold))
                        {
                            _resultArray[i] = Math.Max(_resultArray[i], blockDataList[j][i]);
                        }
                    }

                    // Only a cell that took no value above the starting Double.MinValue reaches
                    // this point. With an empty block list every cell ends up as NoDataValue.
                    if (_resultArray[i] <= Double.MinValue)
                    {
                        _resultArray[i] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }
    }
}
