/*
 * Passes blocks through without merging: each typed implementation returns the first array of the
 * list as it is, ignoring the width, height and no-data value. The generic outer class picks the
 * typed implementation in its constructor from the runtime type of TS and forwards NoDataValue and
 * MergeBlocks to it. The no-data value is stored and can be read back, but it plays no part in the
 * result.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
	/// <summary>
	/// Accepts byte, int, short, uint, ushort, float and double; any other TS throws
	/// NotSupportedException from the constructor.
	/// </summary>
	public class BlockMergerNullImpl<TS> : IBlockMerger<TS>
	{
		/// <summary>
		/// Typed implementation cast to IBlockMerger&lt;TS&gt;; the as-cast succeeds because each
		/// branch builds the implementation whose element type equals TS.
		/// </summary>
		private readonly IBlockMerger<TS> _blockMerger;

		public BlockMergerNullImpl(TS noDataValue)
		{
			// The supplied no-data value is converted to the concrete type so that it can be set
			// on the typed implementation.
			if (typeof (TS) == typeof (byte))
			{
				var blockMerger = new BlockMergerNullImplByte {NoDataValue = BlockMergerHelper.ConvertValue<byte>(noDataValue)};
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (int))
			{
				var blockMerger = new BlockMergerNullImplInt32 { NoDataValue = BlockMergerHelper.ConvertValue<int>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (short))
			{
				var blockMerger = new BlockMergerNullImplInt16 { NoDataValue = BlockMergerHelper.ConvertValue<short>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (uint))
			{
				var blockMerger = new BlockMergerNullImplUInt32 { NoDataValue = BlockMergerHelper.ConvertValue<uint>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (ushort))
			{
				var blockMerger = new BlockMergerNullImplUInt16 { NoDataValue = BlockMergerHelper.ConvertValue<ushort>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (float))
			{
				var blockMerger = new BlockMergerNullImplSingle { NoDataValue = BlockMergerHelper.ConvertValue<float>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else if (typeof (TS) == typeof (double))
			{
				var blockMerger = new BlockMergerNullImplDouble { NoDataValue = BlockMergerHelper.ConvertValue<double>(noDataValue) };
				this._blockMerger = blockMerger as IBlockMerger<TS>;
			}
			else
			{
				throw new NotSupportedException("BlockMergerNullImpl of type " + typeof(TS) + " is not supported.");
			}
		}

		public TS NoDataValue
		{
			get => this._blockMerger.NoDataValue;
			set => this._blockMerger.NoDataValue = value;
		}

		/// <summary>
		/// Returns what the typed implementation returns. That is the caller's own first array, not
		/// a copy, so later writes to that array also show in the result.
		/// </summary>
		public TS[] MergeBlocks(List<TS[]> blockDataList, uint widthX, uint heightY)
		{
			return this._blockMerger.MergeBlocks(blockDataList, widthX, heightY);
		}

		/// <summary>
		/// Byte pass-through; the nested types below repeat it for their own element types.
		/// </summary>
		public class BlockMergerNullImplByte : IBlockMerger<byte>
		{
			private byte _noDataValue = 0;

			public byte NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}
			
			/// <summary>
			/// A null list gives null, and an empty list makes First throw
			/// InvalidOperationException. Otherwise the first array is returned whole, whatever its
			/// length or the widthX and heightY requested.
			/// </summary>
			public byte[] MergeBlocks(List<byte[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplInt32 : IBlockMerger<int>
		{
			private int _noDataValue = 0;

			public int NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}
			
			/// <summary>
			/// A list of three int blocks yields the first one, and no cell of the other two is
			/// read.
			/// </summary>
			public int[] MergeBlocks(List<int[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplInt16 : IBlockMerger<short>
		{
			private short _noDataValue = 0;

			public short NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			/// <summary>
			/// Same behaviour for short blocks: null in gives null out, and otherwise the first
			/// block is returned.
			/// </summary>
			public short[] MergeBlocks(List<short[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplUInt32 : IBlockMerger<uint>
		{
			private uint _noDataValue = 0;

			public uint NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public uint[] MergeBlocks(List<uint[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplUInt16 : IBlockMerger<ushort>
		{
			private ushort _noDataValue = 0;

			public ushort NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			public ushort[] MergeBlocks(List<ushort[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplSingle : IBlockMerger<float>
		{
			private float _noDataValue = 0;

			public float NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			/// <summary>
			/// Float blocks are returned without any tolerance test against NoDataValue, since no
			/// cell is examined.
			/// </summary>
			public float[] MergeBlocks(List<float[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}

		public class BlockMergerNullImplDouble : IBlockMerger<double>
		{
			private double _noDataValue = 0;

			public double NoDataValue
			{
				get => _noDataValue;
				set => _noDataValue = value;
			}

			/// <summary>
			/// Double blocks follow the same rule: the first array of a non-empty list is returned.
			/// </summary>
			public double[] MergeBlocks(List<double[]> blockDataList, uint widthX, uint heightY) {
				if (blockDataList == null) {
					return null;
				}

				return blockDataList.First();
			}
		}
	}
}
