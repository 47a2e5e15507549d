/*
 * Merges several equally sized grid blocks into one by taking, for each cell, the smallest value
 * among the blocks whose cell is not the no-data value. The generic outer class picks one typed
 * merger in its constructor, out of seven supported element types, and forwards NoDataValue and
 * MergeBlocks to it. Each typed merger starts every cell at its type's maximum as a "nothing seen
 * yet" sentinel. It folds in the valid samples with Math.Min and writes the no-data value wherever
 * the sentinel survives. Results go into a buffer that each merger keeps between calls and resizes
 * when the requested block size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.DTM.Exporters
{
    public class BlockMergerMinValue<TS>: IBlockMerger<TS>
    {
        /// <summary>
        /// The typed merger chosen in the constructor; every public member delegates to it, and
        /// construction either assigns it or throws.
        /// </summary>
        private IBlockMerger<TS> _blockMerger;

        /// <summary>
        /// noDataValue is converted to the concrete element type and stored on the new typed
        /// merger; a TS outside the seven listed types throws NotSupportedException.
        /// </summary>
        public BlockMergerMinValue(TS noDataValue)
        {
            if (typeof(TS) == typeof(byte))
            {
                // TS is byte in this branch, so ConvertValue<byte> converts to the same type and
                // the "as" cast to IBlockMerger<TS> succeeds; each branch below works the same way
                // for its own type.
                BlockMergerMinValueByte blockMerger = new BlockMergerMinValueByte() { NoDataValue = BlockMergerHelper.ConvertValue<byte>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(Int32))
            {
                BlockMergerMinValueInt32 blockMerger = new BlockMergerMinValueInt32() { NoDataValue = BlockMergerHelper.ConvertValue<Int32>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(Int16))
            {
                BlockMergerMinValueInt16 blockMerger = new BlockMergerMinValueInt16() { NoDataValue = BlockMergerHelper.ConvertValue<Int16>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(UInt32))
            {
                BlockMergerMinValueUInt32 blockMerger = new BlockMergerMinValueUInt32() { NoDataValue = BlockMergerHelper.ConvertValue<UInt32>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(UInt16))
            {
                BlockMergerMinValueUInt16 blockMerger = new BlockMergerMinValueUInt16() { NoDataValue = BlockMergerHelper.ConvertValue<UInt16>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(Single))
            {
                BlockMergerMinValueSingle blockMerger = new BlockMergerMinValueSingle() { NoDataValue = BlockMergerHelper.ConvertValue<Single>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            if (typeof(TS) == typeof(Double))
            {
                BlockMergerMinValueDouble blockMerger = new BlockMergerMinValueDouble() { NoDataValue = BlockMergerHelper.ConvertValue<double>(noDataValue) };
                _blockMerger = blockMerger as IBlockMerger<TS>;
                return;
            }

            // Reached for any TS not matched above, for example long or decimal.
            throw new NotSupportedException("BlockMergerMin of type " + typeof(TS) + " is not supported.");

        }

        /// <summary>
        /// Reads and writes go straight to the typed merger, so setting this changes the value that
        /// MergeBlocks skips and writes into empty cells.
        /// </summary>
        public TS NoDataValue
        {
            get
            {
                return _blockMerger.NoDataValue;
            }
            set
            {
                _blockMerger.NoDataValue = value;
            }
        }

        /// <summary>
        /// Precondition: every block in the list holds at least widthX * heightY values, or
        /// indexing inside the typed merger throws.
        /// </summary>
        public TS[] MergeBlocks(List<TS[]> blockDataList, uint widthX, uint heightY)
        {
            return _blockMerger.MergeBlocks(blockDataList, widthX, heightY);
        }

        /// <summary>
        /// Byte merger; 255 is the starting sentinel, so after the loop a cell whose smallest valid
        /// sample is 255 cannot be told apart from a cell with no valid sample, and it gets the
        /// no-data value.
        /// </summary>
        public class BlockMergerMinValueByte : IBlockMerger<byte>
        {
            private byte _noDataValue;
            private readonly ValueProviderBuffer<byte> _resultArray;
            /// <summary>
            /// Current buffer dimensions; they start at 64 x 64 to match the buffer built in the
            /// constructor and change only inside MergeBlocks.
            /// </summary>
            private uint _sizeX = 64, _sizeY = 64;

            public BlockMergerMinValueByte()
            {
                _sizeX = 64;
                _sizeY = 64;
                // The buffer is allocated once here and reused by every MergeBlocks call on this
                // instance.
                _resultArray = new ValueProviderBuffer<byte>(_sizeX, _sizeY);
            }

            public byte NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public byte[] MergeBlocks(List<byte[]> blockDataList, uint widthX, uint heightY)
            {
                // Resizes only when the requested size differs, so repeated calls with the same
                // size reuse the allocation.
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                // The product is unchecked uint arithmetic; a 64 x 64 request gives 4096 cells.
                uint totalSize = _sizeX * _sizeY;

                for (int index = 0; index < totalSize; ++index)
                {
                    // Reset for every cell, so values left from an earlier call never carry into
                    // this one.
                    _resultArray[index] = 255;
                    // With an empty list the inner loop never runs, the sentinel stays, and every
                    // cell becomes the no-data value.
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        // Example with no-data 0: samples 12, 0 and 7 at one cell skip the 0 and
                        // leave min(255, 12, 7) = 7.
                        if (blockDataList[arrayIdx][index] != _noDataValue)
                        {
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    // The sentinel is still present only if no block had a valid sample at this
                    // cell.
                    if (_resultArray[index] == 255)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                 }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Same scheme as the byte merger, with int.MaxValue as the sentinel; the field starts at
        /// 0, but the outer constructor always assigns NoDataValue.
        /// </summary>
        public class BlockMergerMinValueInt32 : IBlockMerger<int>
        {
            private int _noDataValue;
            private ValueProviderBuffer<int> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;

            public BlockMergerMinValueInt32()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<int>(_sizeX, _sizeY);
            }

            public int NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public int[] MergeBlocks(List<int[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                // Example with no-data -9999: samples 40, -9999 and -3 give min(int.MaxValue, 40,
                // -3) = -3; if every sample is -9999, the sentinel survives and the cell becomes
                // -9999.
                for (int index = 0; index < totalSize; ++index)
                {
                    _resultArray[index] = int.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        if (blockDataList[arrayIdx][index] != _noDataValue)
                        {
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    if (_resultArray[index] == int.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Int16 variant; its field starts at Int16.MinValue rather than 0, which matters only if
        /// NoDataValue is never assigned.
        /// </summary>
        public class BlockMergerMinValueInt16 : IBlockMerger<Int16>
        {
            private Int16 _noDataValue = Int16.MinValue;
            private ValueProviderBuffer<Int16> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;

            public BlockMergerMinValueInt16()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<Int16>(_sizeX, _sizeY);
            }

            public Int16 NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public Int16[] MergeBlocks(List<Int16[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                for (int index = 0; index < totalSize; ++index)
                {
                    _resultArray[index] = Int16.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        if (blockDataList[arrayIdx][index] != _noDataValue)
                        {
                            // Math.Min has a short overload, so the minimum stays Int16 and needs
                            // no cast.
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    if (_resultArray[index] == Int16.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Same scheme with UInt32.MaxValue as the sentinel; because the no-data check is exact
        /// equality, samples equal to the no-data value never reach Math.Min.
        /// </summary>
        public class BlockMergerMinValueUInt32 : IBlockMerger<UInt32>
        {
            private UInt32 _noDataValue;
            private ValueProviderBuffer<UInt32> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;

            public BlockMergerMinValueUInt32()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<UInt32>(_sizeX, _sizeY);
            }

            public UInt32 NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public UInt32[] MergeBlocks(List<UInt32[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                // Example with no-data 0: samples 0 and 500 give min(UInt32.MaxValue, 500) = 500;
                // samples 0 and 0 leave the sentinel, which is then replaced by 0.
                for (int index = 0; index < totalSize; ++index)
                {
                    _resultArray[index] = UInt32.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        if (blockDataList[arrayIdx][index] != _noDataValue)
                        {
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    if (_resultArray[index] == UInt32.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Same scheme with UInt16.MaxValue (65535) as the sentinel.
        /// </summary>
        public class BlockMergerMinValueUInt16 : IBlockMerger<UInt16>
        {
            private UInt16 _noDataValue;
            private ValueProviderBuffer<UInt16> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;

            public BlockMergerMinValueUInt16()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<UInt16>(_sizeX, _sizeY);
            }

            public UInt16 NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public UInt16[] MergeBlocks(List<UInt16[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                for (int index = 0; index < totalSize; ++index)
                {
                    // Reset for each cell before the blocks are scanned, as in the other typed
                    // mergers.
                    _resultArray[index] = UInt16.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        if (blockDataList[arrayIdx][index] != _noDataValue)
                        {
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    if (_resultArray[index] == UInt16.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Floating-point variant: a sample counts as no-data when its absolute difference from the
        /// no-data value is below EqualityThreshold, and the sentinel test uses &gt;=
        /// Single.MaxValue.
        /// </summary>
        public class BlockMergerMinValueSingle : IBlockMerger<Single>
        {
            private Single _noDataValue;
            private ValueProviderBuffer<Single> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;
            /// <summary>
            /// For ordinary magnitudes 1e-15 is far below the spacing between adjacent floats, so
            /// in practice only samples equal to the no-data value are skipped; near zero, tiny
            /// nonzero samples can also fall under it.
            /// </summary>
            private const Single EqualityThreshold = (Single)1e-15;

            public BlockMergerMinValueSingle()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<Single>(_sizeX, _sizeY);
            }

            public Single NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public Single[] MergeBlocks(List<Single[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                for (int index = 0; index < totalSize; ++index)
                {
                    _resultArray[index] = Single.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        // With a NaN no-data value the difference is NaN and the comparison is
                        // false, so no sample is skipped.
                        if (Math.Abs(blockDataList[arrayIdx][index] - _noDataValue) < EqualityThreshold)
                        {
                            // do nothing
                        }
                        else
                        {
                            // Math.Min returns NaN when either argument is NaN, so one NaN sample
                            // makes the whole cell NaN.
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    // Math.Min never raises a cell above its start, so only an untouched sentinel
                    // reaches Single.MaxValue here; a NaN cell fails this test and stays NaN.
                    if (_resultArray[index] >= Single.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

        /// <summary>
        /// Double variant that mirrors the Single merger; _noDataValue starts at -32768
        /// (Int16.MinValue) until it is assigned.
        /// </summary>
        public class BlockMergerMinValueDouble : IBlockMerger<Double>
        {
            private double _noDataValue = Int16.MinValue;
            private ValueProviderBuffer<Double> _resultArray;
            private uint _sizeX = 64, _sizeY = 64;
            /// <summary>
            /// The literal is first rounded to float and then widened to double, so the threshold
            /// is close to, but not exactly, 1e-15.
            /// </summary>
            private const Double EqualityThreshold = (Single)1e-15;

            public BlockMergerMinValueDouble()
            {
                _sizeX = 64;
                _sizeY = 64;
                _resultArray = new ValueProviderBuffer<Double>(_sizeX, _sizeY);
            }

            public Double NoDataValue
            {
                get
                {
                    return _noDataValue;
                }
                set
                {
                    _noDataValue = value;
                }
            }

            public Double[] MergeBlocks(List<Double[]> blockDataList, uint widthX, uint heightY)
            {
                if (widthX != _sizeX || heightY != _sizeY)
                {
                    _sizeX = widthX;
                    _sizeY = heightY;
                    _resultArray.Resize(_sizeX, _sizeY);
                }
                int length = blockDataList.Count;
                uint totalSize = _sizeX * _sizeY;

                for (int index = 0; index < totalSize; ++index)
                {
                    _resultArray[index] = Double.MaxValue;
                    for (int arrayIdx = 0; arrayIdx < length; ++arrayIdx)
                    {
                        // Example with no-data -32768: samples 2.5 and -32768 give
                        // min(Double.MaxValue, 2.5) = 2.5.
                        if (Math.Abs(blockDataList[arrayIdx][index] - _noDataValue) < EqualityThreshold)
                        {
                            // do nothing
                        }
                        else
                        {
                            _resultArray[index] = Math.Min(_resultArray[index], blockDataList[arrayIdx][index]);
                        }
                    }

                    // As in the Single merger, a NaN result fails this test and is returned as NaN
                    // rather than as the no-data value.
                    if (_resultArray[index] >= Double.MaxValue)
                    {
                        _resultArray[index] = _noDataValue;
                    }
                }

                return _resultArray.GetBuffer();
            }
        }

    }
}
