/*
 * Averages several equally sized blocks of grid values cell by cell, leaving a block out of a
 * cell's mean wherever that block holds the no-data value. The generic outer class picks one of
 * the nested typed mergers in its constructor from the runtime type of TS, then forwards
 * NoDataValue and MergeBlocks to it. Each typed merger keeps a running sum and a per-cell count in
 * buffers it owns and reuses between calls, reallocating them only when the requested width or
 * height changes. Integer types divide the sum by the count with integer division, while float and
 * double divide in floating point and test for no-data with a small tolerance.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
	/// <summary>
	/// Wraps one typed merger behind IBlockMerger&lt;TS&gt;; only byte, int, short, uint, ushort,
	/// float and double are accepted as TS.
	/// </summary>
	public class BlockMergerMeanValue<TS> : IBlockMerger<TS>
	{
		/// <summary>
		/// Holds the typed merger cast back to IBlockMerger&lt;TS&gt;; the as-cast succeeds because
		/// each constructor branch builds the merger whose element type equals TS.
		/// </summary>
		private readonly IBlockMerger<TS> _blockMerger;

		public BlockMergerMeanValue(TS noDataValue)
		{
			// Dispatches on the exact runtime type of TS and converts the supplied no-data value
			// to that type before building the merger, so the wrapper and the merger report one
			// and the same no-data value.
			if (typeof (TS) == typeof (byte))
			{
				var blockMerger = new BlockMergerMeanValueByte {NoDataValue = BlockMergerHelper.ConvertValue<byte>(noDataValue)};
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (int))
			{
				var blockMerger = new BlockMergerMeanValueInt32 { NoDataValue = BlockMergerHelper.ConvertValue<int>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (short))
			{
				var blockMerger = new BlockMergerMeanValueInt16 { NoDataValue = BlockMergerHelper.ConvertValue<short>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (uint))
			{
				var blockMerger = new BlockMergerMeanValueUInt32 { NoDataValue = BlockMergerHelper.ConvertValue<uint>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (ushort))
			{
				var blockMerger = new BlockMergerMeanValueUInt16 { NoDataValue = BlockMergerHelper.ConvertValue<ushort>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (float))
			{
				var blockMerger = new BlockMergerMeanValueSingle { NoDataValue = BlockMergerHelper.ConvertValue<float>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (double))
			{
				var blockMerger = new BlockMergerMeanValueDouble { NoDataValue = BlockMergerHelper.ConvertValue<double>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else
			{
				// Any other element type, such as long or sbyte, fails here at construction rather
				// than at the first merge.
				throw new NotSupportedException("BlockMergerMean of type " + typeof(TS) + " is not supported.");
			}
		}

		public TS NoDataValue
		{
			get => this._blockMerger.NoDataValue;
			set => this._blockMerger.NoDataValue = value;
		}

		/// <summary>
		/// Each array in blockDataList must hold at least widthX * heightY values, because every
		/// cell is read by its flat index from every block.
		/// </summary>
		public TS[] MergeBlocks(List<TS[]> blockDataList, uint widthX, uint heightY)
		{
			return this._blockMerger.MergeBlocks(blockDataList, widthX, heightY);
		}

		/// <summary>
		/// Byte merger: sums into a short buffer so that adding several byte values does not wrap
		/// at 255, then writes the means into a separate byte buffer that is returned.
		/// </summary>
		public class BlockMergerMeanValueByte : IBlockMerger<byte>
		{
			private byte _noDataValue = 0;
			/// <summary>
			/// Current buffer width and height; they start at 64 by 64 to match the buffers
			/// allocated in the constructor, so a first call at 64 by 64 only zeroes them.
			/// </summary>
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<short> _resultArray;
			private readonly ValueProviderBuffer<short> _countArray;
			private readonly ValueProviderBuffer<byte> _resultArrayFinal;

			public BlockMergerMeanValueByte()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
				_resultArrayFinal = new ValueProviderBuffer<byte>(_sizeX, _sizeY);
			}

			public byte NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public byte[] MergeBlocks(List<byte[]> blockDataList, uint widthX, uint heightY)
			{
				// A size change rebuilds the buffers for the new extent; otherwise the buffers are
				// zeroed. Either way, sums and counts from the previous call are not added into
				// this one.
				if (widthX != _sizeX || heightY != _sizeY)
				{
					_sizeX = widthX;
					_sizeY = heightY;
					_resultArray.Resize(_sizeX, _sizeY);
					_resultArrayFinal.Resize(_sizeX, _sizeY);
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_resultArrayFinal.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				// For each cell, every block is visited in list order. A no-data value is skipped
				// once the cell has a counted value; before that it sets the cell to NoDataValue
				// without counting. A valid value replaces the cell if it still holds NoDataValue,
				// otherwise adds to it, and bumps the count. Example with NoDataValue 255 and
				// values 255, 10, 20: the cell becomes 255, then 10 (count 1), then 30 (count 2).
				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (blockDataList[j][i] != NoDataValue || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (blockDataList[j][i] == NoDataValue && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (_resultArray[i] == NoDataValue)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					// Cells with no counted value keep NoDataValue, or 0 when blockDataList is
					// empty. The others take the truncated integer mean: sum 30 over count 2 gives
					// 15, and sum 31 over count 2 also gives 15.
					if (_countArray[i] > 0)
					{
						_resultArray[i] = Convert.ToInt16(_resultArray[i] / _countArray[i]);
					}
				}

				// Convert.ToByte throws OverflowException for a value outside 0 to 255 instead of
				// wrapping it.
				for (var i = 0; i < size; i++)
				{
					_resultArrayFinal[i] = Convert.ToByte(_resultArray[i]);
				}

				// The result is taken from the byte buffer, not from the short sum buffer.
				return _resultArrayFinal.GetBuffer();
			}
		}

		/// <summary>
		/// Int32 merger: sums and counts in int buffers and overwrites the sums with the means in
		/// place, so the sum buffer itself is returned.
		/// </summary>
		public class BlockMergerMeanValueInt32 : IBlockMerger<int>
		{
			private int _noDataValue = 0;
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<int> _resultArray;
			private readonly ValueProviderBuffer<int> _countArray;

			public BlockMergerMeanValueInt32()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<int>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<int>(_sizeX, _sizeY);
			}

			public int NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			/// <summary>
			/// Same merge rule as the byte merger. With NoDataValue -9999 and values 7, -9999, 8,
			/// the cell sums to 15 over count 2 and ends as 7. A negative mean truncates toward
			/// zero: -15 over 2 gives -7.
			/// </summary>
			public int[] MergeBlocks(List<int[]> blockDataList, uint widthX, uint heightY)
			{
				if (widthX != _sizeX || heightY != _sizeY)
				{
					_sizeX = widthX;
					_sizeY = heightY;
					_resultArray.Resize(_sizeX, _sizeY);
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (blockDataList[j][i] != NoDataValue || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (blockDataList[j][i] == NoDataValue && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (_resultArray[i] == NoDataValue)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					if (_countArray[i] > 0)
					{
						_resultArray[i] = Convert.ToInt32(_resultArray[i] / _countArray[i]);
					}
				}

				return _resultArray.GetBuffer();
			}
		}

		/// <summary>
		/// Int16 merger: the sum and the count are both short, and each compound addition narrows
		/// the running sum back to short.
		/// </summary>
		public class BlockMergerMeanValueInt16 : IBlockMerger<short>
		{
			private short _noDataValue = 0;
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<short> _resultArray;
			private readonly ValueProviderBuffer<short> _countArray;

			public BlockMergerMeanValueInt16()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
			}

			public short NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public short[] MergeBlocks(List<short[]> blockDataList, uint widthX, uint heightY)
			{
				if (widthX != _sizeX || heightY != _sizeY)
				{
					_sizeX = widthX;
					_sizeY = heightY;
					_resultArray.Resize(_sizeX, _sizeY);
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (blockDataList[j][i] != NoDataValue || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (blockDataList[j][i] == NoDataValue && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (_resultArray[i] == NoDataValue)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					// Both shorts promote to int for the division. The quotient always fits a
					// short, because the sum is a short and a counted cell has a count of at least
					// 1.
					if (_countArray[i] > 0)
					{
						_resultArray[i] = Convert.ToInt16(_resultArray[i] / _countArray[i]);
					}
				}

				return _resultArray.GetBuffer();
			}
		}

		/// <summary>
		/// UInt32 merger: values and sums are uint, while the counts are int.
		/// </summary>
		public class BlockMergerMeanValueUInt32 : IBlockMerger<uint>
		{
			private uint _noDataValue = 0;
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<uint> _resultArray;
			private readonly ValueProviderBuffer<int> _countArray;

			public BlockMergerMeanValueUInt32()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<uint>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<int>(_sizeX, _sizeY);
			}

			public uint NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public uint[] MergeBlocks(List<uint[]> blockDataList, uint widthX, uint heightY)
			{
				if (widthX != _sizeX || heightY != _sizeY)
				{
					_sizeX = widthX;
					_sizeY = heightY;
					_resultArray.Resize(_sizeX, _sizeY);
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (blockDataList[j][i] != NoDataValue || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (blockDataList[j][i] == NoDataValue && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (_resultArray[i] == NoDataValue)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					// A uint divided by an int promotes both to long, so the quotient is a long
					// that Convert.ToUInt32 narrows back; for example, sum 10 over count 4 gives
					// 2.
					if (_countArray[i] > 0)
					{
						_resultArray[i] = Convert.ToUInt32(_resultArray[i] / _countArray[i]);
					}
				}

				return _resultArray.GetBuffer();
			}
		}

		/// <summary>
		/// UInt16 merger: sums in a ushort buffer and counts in a short buffer.
		/// </summary>
		public class BlockMergerMeanValueUInt16 : IBlockMerger<ushort>
		{
			private ushort _noDataValue = 0;
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<ushort> _resultArray;
			private readonly ValueProviderBuffer<short> _countArray;

			public BlockMergerMeanValueUInt16()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<ushort>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
			}

			public ushort NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public ushort[] MergeBlocks(List<ushort[]> blockDataList, uint widthX, uint heightY)
			{
				if (widthX != _sizeX || heightY != _sizeY)
				{
					_sizeX = widthX;
					_sizeY = heightY;
					_resultArray.Resize(_sizeX, _sizeY);
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (blockDataList[j][i] != NoDataValue || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (blockDataList[j][i] == NoDataValue && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (_resultArray[i] == NoDataValue)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					// The ushort sum and the short count both promote to int for the division; for
					// example, sum 9 over count 2 gives 4.
					if (_countArray[i] > 0)
					{
						_resultArray[i] = Convert.ToUInt16(_resultArray[i] / _countArray[i]);
					}
				}

				return _resultArray.GetBuffer();
			}
		}

		/// <summary>
		/// Single merger: treats a value as no-data when it lies within EqualityThreshold of
		/// NoDataValue, and divides in floating point so that means keep their fraction.
		/// </summary>
		public class BlockMergerMeanValueSingle : IBlockMerger<float>
		{
			/// <summary>
			/// Tolerance for every no-data comparison in this merger: a difference from NoDataValue
			/// below it counts as equal.
			/// </summary>
			private const float EqualityThreshold = 0.000000000000001f;
			private float _noDataValue = 0;
			private uint _sizeX;
			private uint _sizeY;
			private readonly ValueProviderBuffer<float> _resultArray;
			private readonly ValueProviderBuffer<short> _countArray;

			public BlockMergerMeanValueSingle()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<float>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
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
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				// Same branch structure as the integer mergers, with the tolerance test in place
				// of ==. With NoDataValue -1 and values 1.5 and 2.0, the cell sums to 3.5 over
				// count 2.
				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (!(Math.Abs(blockDataList[j][i] - NoDataValue) < EqualityThreshold) || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (Math.Abs(blockDataList[j][i] - NoDataValue) < EqualityThreshold && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (Math.Abs(_resultArray[i] - NoDataValue) < EqualityThreshold)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					if (_countArray[i] > 0)
					{
						// The short count converts implicitly to float, so 3.5 over 2 gives 1.75;
						// cells with no counted value are not divided and keep NoDataValue.
						_resultArray[i] = _resultArray[i] / _countArray[i];
					}
				}

				return _resultArray.GetBuffer();
			}
		}

		/// <summary>
		/// Double merger: the same logic as the single merger with double sums and a short count.
		/// </summary>
		public class BlockMergerMeanValueDouble : IBlockMerger<double>
		{
			private const double EqualityThreshold = 0.000000000000001f;
			private double _noDataValue = 0;
			private readonly ValueProviderBuffer<double> _resultArray;
			private readonly ValueProviderBuffer<short> _countArray;
			/// <summary>
			/// The size fields are also set at declaration, and the constructor assigns the same 64
			/// again.
			/// </summary>
			private uint _sizeX = 64;
			private uint _sizeY = 64;

			public BlockMergerMeanValueDouble()
			{
				_sizeX = 64;
				_sizeY = 64;

				_resultArray = new ValueProviderBuffer<double>(_sizeX, _sizeY);
				_countArray = new ValueProviderBuffer<short>(_sizeX, _sizeY);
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
					_countArray.InitializeBuffer(0, _sizeX, _sizeY);
				}
				else
				{
					_resultArray.InitializeBuffer(0);
					_countArray.InitializeBuffer(0);
				}

				var blockCount = blockDataList.Count;
				var size = _sizeX * _sizeY;

				// The loop and tolerance test match the single merger. A value is skipped only
				// when it is within the tolerance of NoDataValue and the cell already has a
				// counted value.
				for (var i = 0; i < size; i++)
				{
					for (var j = 0; j < blockCount; j++)
					{
						// if NoDataValue, don't increment
						if (!(Math.Abs(blockDataList[j][i] - NoDataValue) < EqualityThreshold) || _countArray[i] <= 0)
						{
							// if NoDataValue given for valid value
							if (Math.Abs(blockDataList[j][i] - NoDataValue) < EqualityThreshold && _countArray[i] == 0)
							{
								_resultArray[i] = NoDataValue;
							}
							else
							{
								if (Math.Abs(_resultArray[i] - NoDataValue) < EqualityThreshold)
								{
									_resultArray[i] = blockDataList[j][i];
								}
								else
								{
									_resultArray[i] += blockDataList[j][i];
								}

								_countArray[i]++;
							}
						}
					}

					if (_countArray[i] > 0)
					{
						// Floating division by the count: sum 3.0 over count 2 gives 1.5.
						_resultArray[i] = _resultArray[i] / _countArray[i];
					}
				}

				return _resultArray.GetBuffer();
			}
		}
	}
}
