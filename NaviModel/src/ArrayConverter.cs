/*
 * Chooses how to decode a raw byte buffer into a float series by trying four decodings: float or
 * ushort, each with the bytes as stored or fully reversed. For each candidate, createConverter
 * calls calcStdev, which scores the candidate by EStatistics.Var of its neighbour differences. The
 * lowest score wins.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

using arrTy = System.Byte[];

namespace NaviModel
{
    internal abstract class ArrayConverter
    {
        public abstract float[] convert(arrTy a);

        static float[] floats_from_floats(arrTy a)
        {
            // Length/4 truncates, so trailing bytes that do not fill a float are dropped; 10 bytes
            // give 2 floats.
            float[] fa = new float[a.Length / 4];
            System.Buffer.BlockCopy(a, 0, fa, 0, fa.Length * 4);
            return fa;
        }
        static float[] floats_from_ushort(arrTy a)
        {
            // Same truncation for 2-byte values: 10 bytes give 5 ushorts, each widened to float by
            // Array.Copy.
            ushort[] us = new ushort[a.Length / 2];
            System.Buffer.BlockCopy(a, 0, us, 0, us.Length * 2);
            float[] res = new float[us.Length];
            Array.Copy(us, res, us.Length);
            return res;
        }
        static arrTy reverse(arrTy a)
        {
            // Works on a copy, so the input buffer is left unchanged. Reversing the whole array
            // swaps the byte order within each element and also reverses the element order.
            arrTy r = new byte[a.Length];
            Array.Copy(a, r, a.Length);
            Array.Reverse(r);
            return r;
        }

        internal static ArrayConverter createConverter(arrTy aa)
        {
            List<ArrayConverter> a = new List<ArrayConverter>();
            a.Add(new FloatConverter_be());
            a.Add(new FloatConverter_le());
            a.Add(new UShortConverter_be());
            a.Add(new UShortConverter_le());

            // find the correct converter:
            double lowScore = 1e30;
            // The strict < below keeps the earlier candidate on ties. If no score is below 1e30
            // (for example NaN), the first candidate, FloatConverter_be, is returned.
            ArrayConverter best = a[0];
            for (int i = 0; i < a.Count; i++)
            {
                double score = calcStdev(aa, a[i]);
                if (score < lowScore)
                {
                    best = a[i];
                    lowScore = score;
                }
            }

            return best;
        }

        private static double calcStdev(arrTy a, ArrayConverter converter)
        {
            float[] fa = converter.convert(a);
            EStatistics stat = new EStatistics(false);
            // Only differences between neighbours are added, so n values give n-1 samples.
            float lastValue = 0;
            for (int i = 0; i < fa.Length; i++)
            {
                float value = fa[i];
                if (i > 0)
                {
                    float dif = value - lastValue;
                    stat.AddValue(dif);
                }
                lastValue = value;
            }
            return stat.Var();
        }

        class FloatConverter_le : ArrayConverter
        {
            public override float[] convert(arrTy a)
            {
                return floats_from_floats(a);
            }
        }//, FloatConverter_le
        class FloatConverter_be : ArrayConverter
        {
            public override float[] convert(arrTy a)
            {
                return floats_from_floats(reverse(a));
            }
        }//, FloatConverter_be
        class UShortConverter_le : ArrayConverter
        {
            public override float[] convert(arrTy a)
            {
                return floats_from_ushort(a);
            }
        }//, UShortConverter_le
        class UShortConverter_be : ArrayConverter
        {
            public override float[] convert(arrTy a)
            {
                return floats_from_ushort(reverse(a));
            }
        }//, UShortConverter_be

    }// class ArrayConverter
}
