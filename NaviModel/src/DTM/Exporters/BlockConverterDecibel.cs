/*
 * Converts blocks of raster values in place from linear amplitude to scaled decibels,
 * 20·log10(value/reference)·scaleFactor, for byte, short, ushort, int, uint, float and double
 * elements. The generic outer class picks one nested per-type converter in its constructor by
 * comparing TS with each supported type. After that it forwards ApplyBlockConversion and
 * ScaleFactor to that converter. Each nested converter walks the array once. No-data cells are
 * only multiplied by the scale factor, cells below 1 become zero, and all other cells get the
 * logarithmic conversion, rounded into the element type for integer types.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    public class BlockConverterDecibel<TS> : IBlockConverter<TS>
    {
        /// <summary>
        /// The per-type converter chosen in the constructor. Every public member delegates to it,
        /// and it is set on every path that does not throw.
        /// </summary>
        private IBlockConverter<TS> _blockConverter;

        /// <summary>
        /// Each branch narrows noDataValue to the element type with Convert, which throws
        /// OverflowException when the value does not fit, e.g. a no-data of -9999 with TS byte,
        /// ushort or uint. The as-cast cannot yield null, because a branch only runs when its
        /// nested class implements IBlockConverter of exactly TS.
        /// </summary>
        public BlockConverterDecibel(double noDataValue, double scaleFactor, double referenceValue)
        {

            if (typeof(TS) == typeof(byte))
            {
                var converter = new BlockConverterByteDecibel(Convert.ToByte(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(int))
            {
                var converter = new BlockConverterInt32Decibel(Convert.ToInt32(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(short))
            {
                var converter = new BlockConverterInt16Decibel(Convert.ToInt16(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(uint))
            {
                var converter = new BlockConverterUInt32Decibel(Convert.ToUInt32(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(ushort))
            {
                var converter = new BlockConverterUInt16Decibel(Convert.ToUInt16(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(float))
            {
                var converter = new BlockConverterSingleDecibel(Convert.ToSingle(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            if (typeof(TS) == typeof(double))
            {
                var converter = new BlockConverterDoubleDecibel(Convert.ToDouble(noDataValue), scaleFactor, referenceValue);
                _blockConverter = converter as IBlockConverter<TS>;
                return;
            }
            // Any other element type, e.g. long or decimal, is rejected here at construction, so
            // delegation never reaches an unset converter.
            throw new NotSupportedException("BlockConverterDecibel of type " + typeof(TS)?.ToString() + " is not supported.");
        }

        /// <summary>
        /// Mutates the caller's array directly; nothing is returned.
        /// </summary>
        public void ApplyBlockConversion(TS[] xyz)
        {
            _blockConverter.ApplyBlockConversion(xyz);
        }
        /// <summary>
        /// Reports the scale factor passed to the constructor, as held by the selected converter.
        /// </summary>
        public double ScaleFactor => _blockConverter.ScaleFactor;

        /// <summary>
        /// Byte variant: results are rounded by Convert.ToByte, which rounds halves to even and
        /// throws OverflowException for anything outside 0..255. That includes negative decibels,
        /// which occur when a cell is below the reference.
        /// </summary>
        public class BlockConverterByteDecibel : IBlockConverter<byte>
        {
            private byte _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            /// <summary>
            /// Never assigned, so it keeps the default 0, and every cell below ThresholdDecibel
            /// becomes 0.
            /// </summary>
            private readonly byte OutOfRangeDbMin;
            /// <summary>
            /// Cells must be at least 1 to reach Log10, which keeps zero and negatives away from
            /// the logarithm. Log10(0) is negative infinity and would make the integer conversion
            /// throw.
            /// </summary>
            private readonly int ThresholdDecibel = 1;
            /// <summary>
            /// Fixed at 1, so the final division leaves the result unchanged.
            /// </summary>
            private readonly double resultScaling = 1;

            public BlockConverterByteDecibel(byte noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(byte[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    // No-data cells bypass the decibel formula and are only multiplied by the
                    // scale factor. With no-data 255 and scale 0.5 the cell becomes 127.5, rounded
                    // to 128. A scale above 1 overflows byte here and throws.
                    if (xyz[iX] == _noDataValue)
                    {
                        xyz[iX] = Convert.ToByte(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }
            public double ScaleFactor => _scaleFactor;           
            
            /// <summary>
            /// Worked example with reference 1 and scale 1: a cell of 100 gives 20·log10(100) = 40,
            /// and a cell of 2 gives 6.02, stored as 6. With scale 10 the first becomes 400 and
            /// Convert.ToByte throws.
            /// </summary>
            private byte ConvertToDecibelAndScale(double val)
            {
                return Convert.ToByte(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
        }

        /// <summary>
        /// Int32 variant with the same per-cell rules as the byte variant, except that negative
        /// decibels fit. A cell of 1 with reference 2 gives 20·log10(0.5) ≈ -6.02, stored as -6.
        /// </summary>
        public class BlockConverterInt32Decibel : IBlockConverter<int>
        {
            private int _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly int OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterInt32Decibel(int noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(int[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    // The no-data test runs before the threshold test, so a zero or negative
                    // no-data value is scaled instead of being replaced by 0.
                    if (xyz[iX] == _noDataValue)
                    {
                        // The scaled no-data is rounded to even, so a fractional scale moves it:
                        // -9999 × 0.5 = -4999.5 becomes -5000.
                        xyz[iX] = Convert.ToInt32(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }

            public double ScaleFactor => _scaleFactor;

            private int ConvertToDecibelAndScale(double val)
            {
                return Convert.ToInt32(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
        }

        /// <summary>
        /// UInt32 variant: unsigned results cannot hold negative decibels, so a scaled result below
        /// -0.5 makes Convert.ToUInt32 throw OverflowException. That happens for any cell enough
        /// smaller than the reference.
        /// </summary>
        public class BlockConverterUInt32Decibel : IBlockConverter<uint>
        {
            private uint _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly uint OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterUInt32Decibel(uint noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(uint[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    if (xyz[iX] == _noDataValue)
                    {
                        xyz[iX] = Convert.ToUInt32(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    // Comparing the uint cell with the int threshold promotes both to long, so the
                    // test is exact for every uint value.
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }
            public double ScaleFactor => _scaleFactor;

            private uint ConvertToDecibelAndScale(double val)
            {
                return Convert.ToUInt32(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
        }

        /// <summary>
        /// Int16 variant: scaled decibels must fit -32768..32767. A 40 dB cell with scale factor
        /// 1000 gives 40000, which throws OverflowException.
        /// </summary>
        public class BlockConverterInt16Decibel : IBlockConverter<short>
        {
            private short _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly short OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterInt16Decibel(short noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(short[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    if (xyz[iX] == _noDataValue)
                    {
                        xyz[iX] = Convert.ToInt16(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    // Short cells are promoted to int for the comparison, so negative cells take
                    // the out-of-range branch and become 0.
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }

            public double ScaleFactor => _scaleFactor;

            private short ConvertToDecibelAndScale(double val)
            {
                return Convert.ToInt16(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
        }

        /// <summary>
        /// UInt16 variant: like the UInt32 variant but capped at 65535. Results below -0.5 and
        /// scaled results above the cap both throw.
        /// </summary>
        public class BlockConverterUInt16Decibel : IBlockConverter<ushort>
        {
            private ushort _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly ushort OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterUInt16Decibel(ushort noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(ushort[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    if (xyz[iX] == _noDataValue)
                    {
                        xyz[iX] = Convert.ToUInt16(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }
            public double ScaleFactor => _scaleFactor;

            private ushort ConvertToDecibelAndScale(double val)
            {
                return Convert.ToUInt16(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
        }

        /// <summary>
        /// Single variant: nothing is rounded. Convert.ToSingle only narrows the double result, so
        /// fractional decibels such as 6.02 are kept.
        /// </summary>
        public class BlockConverterSingleDecibel : IBlockConverter<float>
        {
            private float _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly float OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterSingleDecibel(float noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(float[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    // Floating-point cells match no-data when their absolute difference is under
                    // 1e-9, instead of being compared with ==.
                    if (Math.Abs(xyz[iX] - _noDataValue) < 1e-9)
                    {
                        xyz[iX] = Convert.ToSingle(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }
            public double ScaleFactor => _scaleFactor;

            private float ConvertToDecibelAndScale(double val)
            {
                return Convert.ToSingle(20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling);
            }
            
        }

        public class BlockConverterDoubleDecibel : IBlockConverter<double>
        {
            private double _noDataValue;
            private double _scaleFactor;
            private double _referenceValue;
            private readonly double OutOfRangeDbMin;
            private readonly int ThresholdDecibel = 1;
            private readonly double resultScaling = 1;

            public BlockConverterDoubleDecibel(double noDataValue, double scaleFactor, double referenceValue)
            {
                _noDataValue = noDataValue;
                _scaleFactor = scaleFactor;
                _referenceValue = referenceValue;
            }

            public void ApplyBlockConversion(double[] xyz)
            {
                for (int iX = 0; iX < xyz.Length; ++iX)
                {
                    if (Math.Abs(xyz[iX] - _noDataValue) < 1e-9)
                    {
                        xyz[iX] = Convert.ToDouble(_scaleFactor * xyz[iX]);
                        continue;
                    }
                    if (xyz[iX] < ThresholdDecibel)
                        xyz[iX] = OutOfRangeDbMin;
                    else
                        xyz[iX] = ConvertToDecibelAndScale(xyz[iX]);
                }
            }
            public double ScaleFactor => _scaleFactor;

            private double ConvertToDecibelAndScale(double val)
            {
                // A cell of 5 with reference 10 and scale 1 gives 20·log10(0.5) ≈ -6.0206, which
                // is kept as a negative double.
                return 20 * Math.Log10(val / _referenceValue) * _scaleFactor / resultScaling;
            }
            
        }
    }
}
