/*
 * Wraps frexp, which returns a mantissa and writes the exponent through a ref argument, so callers
 * can get either part as a plain return value for double or float input. It also holds masks that
 * pick out the sign, exponent and mantissa fields of an IEEE 754 double.
 */
namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    public static partial class AdditionalMathsFunctions
    {
        /// <summary>
        /// Each wrapper runs a full frexp and throws one output away, so a caller needing both
        /// values pays for two calls.
        /// </summary>
        public static double frexp_mantissa(double number) 
        {
            int exponent = 0;
            double result = frexp(number, ref exponent);
            return result;
        }

        public static int frexp_exponent(double number)
        {
            int exponent = 0;
            double result = frexp(number, ref exponent);
            return exponent;
        }

        /// <summary>
        /// The float mantissa is widened to double on return.
        /// </summary>
        public static double frexp_mantissa(float number)
        {
            int exponent = 0;
            float result = frexp(number, ref exponent);
            return result;
        }

        public static int frexp_exponent(float number)
        {
            int exponent = 0;
            float result = frexp(number, ref exponent);
            return exponent;
        }
        
        private const long DBL_EXP_MASK = 0x7FF0000000000000L;
        private const int DBL_MANT_BITS = 52;
        /// <summary>
        /// -1 - long.MaxValue equals long.MinValue, so only bit 63 is set; the hex literal
        /// 0x8000000000000000 would be typed as ulong in C#.
        /// </summary>
        private const long DBL_SGN_MASK = -1 - 0x7FFFFFFFFFFFFFFFL;
        private const long DBL_MANT_MASK = 0x000FFFFFFFFFFFFFL;
        /// <summary>
        /// ANDing a double's bits with this clears the 11 exponent bits and keeps the sign and the
        /// 52 mantissa bits.
        /// </summary>
        private const long DBL_EXP_CLR_MASK = DBL_SGN_MASK | DBL_MANT_MASK;
    }
}
