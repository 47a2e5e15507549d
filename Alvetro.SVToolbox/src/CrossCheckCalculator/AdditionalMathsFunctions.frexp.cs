using System;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    public static partial class AdditionalMathsFunctions
    {
        /// <summary>
        /// Splits number into a mantissa in [0.5, 1) (with number's sign) and a power of two:
        /// number = mantissa * 2^exponent. Zero, infinities and NaN come back unchanged with
        /// exponent 0.
        /// </summary>
        public static double frexp(double number, ref int exponent)
        {
            exponent = 0;
            long bits = BitConverter.DoubleToInt64Bits(number);
            int exp = (int)((bits & DBL_EXP_MASK) >> DBL_MANT_BITS);
            if (exp == 0x7FF || number == 0.0)
                return number;
            if (exp == 0)
            {
                // subnormal: scale by 2^54 into the normal range first
                bits = BitConverter.DoubleToInt64Bits(number * 18014398509481984.0);
                exp = (int)((bits & DBL_EXP_MASK) >> DBL_MANT_BITS);
                exponent = -54;
            }
            exponent += exp - 1022;
            return BitConverter.Int64BitsToDouble((bits & DBL_EXP_CLR_MASK) | (1022L << DBL_MANT_BITS));
        }

        public static float frexp(float number, ref int exponent)
        {
            return (float)frexp((double)number, ref exponent);
        }
    }
}
