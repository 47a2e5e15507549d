/*
 * Provides a pass-through block converter for the same seven element types the decibel converter
 * supports. The constructor selects a nested no-op implementation matching TS.
 * ApplyBlockConversion then leaves the array untouched, and ScaleFactor is always 1.0. Any other
 * element type throws NotSupportedException at construction.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    public class BlockConverterNullImpl<TS> : IBlockConverter<TS>
    {
        /// <summary>
        /// Set on every constructor path that does not throw; both public members rely on it.
        /// </summary>
        private IBlockConverter<TS> _blockConverter;

        /// <summary>
        /// Each as-cast succeeds, because a branch only runs when its nested class implements
        /// IBlockConverter of exactly TS.
        /// </summary>
        public BlockConverterNullImpl()
        {
            if (typeof(TS) == typeof(byte))
            {
                var converter = new BlockConverterByteNullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(int))
            {
                var converter = new BlockConverterInt32NullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(short))
            {
                var converter = new BlockConverterInt16NullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(uint))
            {
                var converter = new BlockConverterUInt32NullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(ushort))
            {
                var converter = new BlockConverterUInt16NullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(float))
            {
                var converter = new BlockConverterSingleNullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(double))
            {
                var converter = new BlockConverterDoubleNullImpl();
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            throw new NotSupportedException("BlockConverterNullImpl of type " + typeof(TS)?.ToString() + " is not supported.");
        }
        /// <summary>
        /// The delegated call does no work, so any array, including an empty one, comes back
        /// unchanged.
        /// </summary>
        public void ApplyBlockConversion(TS[] xyz)
        {
            _blockConverter.ApplyBlockConversion(xyz);
        }
        /// <summary>
        /// Returns 1.0 from the selected no-op converter, so multiplying a value by it leaves the
        /// value as it is.
        /// </summary>
        public double ScaleFactor => _blockConverter.ScaleFactor;
        /// <summary>
        /// One stateless no-op converter per element type. Each ignores its input and reports the
        /// neutral scale factor 1.0.
        /// </summary>
        public class BlockConverterByteNullImpl : IBlockConverter<byte>
        {
            /// <summary>
            /// Empty body: the block stays exactly as read.
            /// </summary>
            public void ApplyBlockConversion(byte[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterInt32NullImpl : IBlockConverter<int>
        {
            public void ApplyBlockConversion(int[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterInt16NullImpl : IBlockConverter<short>
        {
            public void ApplyBlockConversion(short[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterUInt32NullImpl : IBlockConverter<uint>
        {
            public void ApplyBlockConversion(uint[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterUInt16NullImpl : IBlockConverter<ushort>
        {
            public void ApplyBlockConversion(ushort[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterSingleNullImpl : IBlockConverter<float>
        {
            public void ApplyBlockConversion(float[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }

        public class BlockConverterDoubleNullImpl : IBlockConverter<double>
        {
            public void ApplyBlockConversion(double[] xyz)
            {
            }

            public double ScaleFactor => 1.0;
        }
    }
}
