/*
 * Decodes fields from an AIS payload that is already a string of '0'/'1' characters. Each method
 * cuts a substring by start and length and converts it from base fromBase, which is binary by
 * default. The result is then scaled, sign-corrected or mapped to text. Callers must supply valid
 * bit offsets, because Substring throws if start plus length runs past the payload.
 */
using System;

namespace Alvetro.Utils.AIS {
    class AISParserUtility {
        public static T ToEnum<T>(string payload, int start, int length, int fromBase = 2) where T : struct, IConvertible {
            if(!typeof(T).IsEnum) {
                throw new ArgumentException("T must be an enumerated type.");
            }
            // The boxed int unboxes to T only when the enum's underlying type is int; any other
            // underlying type throws InvalidCastException.
            return (T)(object)AISParserUtility.ToInt(payload, start, length, fromBase);
        }

        public static int ToInt(string payload, int start, int length, int fromBase = 2) {
            return Convert.ToInt32(payload.Substring(start, length), fromBase);
        }

        public static uint ToUInt(string payload, int start, int length, int fromBase = 2) {
            return Convert.ToUInt32(payload.Substring(start, length), fromBase);
        }

        public static double ToDouble(string payload, int start, int length, int decimals = 4, int fromBase = 2) {
            string substring = payload.Substring(start, length);
            double num = (double)Convert.ToInt32(substring, fromBase);
            // A leading '1' marks a negative two's-complement value: for "1111", 15 - 2^4 gives
            // -1.
            if(substring[0] == '1') {
                num -= Math.Pow(2.0, (double)substring.Length);
            }
            return Math.Round(num, decimals);
        }

        public static string ToString(string payload, int start, int length = -1, int fromBase = 2, int bits = 6) {
            string str;
            if(length == -1) {
                str = payload.Substring(start);
            } else {
                str = payload.Substring(start, length);
            }
            string text = string.Empty;
            // Each six-bit group from 0 to 31 is shifted to 64-95 ('@' to '_'), while 32-63 stay
            // as they are, so "000001" becomes 65, 'A'. The value 64 (raw 0, '@') is skipped, and
            // leftover bits short of a full group are ignored.
            for(int i = 0; i < str.Length / bits; i++) {
                int num = Convert.ToInt32(str.Substring(i * bits, bits), fromBase);
                if(num < 32 && num >= 0) {
                    num += 64;
                }
                if(num != 64) {
                    text += Convert.ToChar(num).ToString();
                }
            }
            return text;
        }

        public static double ToSpeedOverGround(string payload, int start, int length, double resolution = 10.0, int decimals = 1, int fromBase = 2) {
            // Raw 123 with the default resolution of 10 gives 12.3.
            return Math.Round((double)AISParserUtility.ToUInt(payload, start, length, fromBase) / resolution, decimals);
        }

        public static double ToCourseOverGround(string payload, int start, int length, double resolution = 10.0, int decimals = 1, int fromBase = 2) {
            return Math.Round((double)AISParserUtility.ToUInt(payload, start, length, fromBase) / resolution, decimals);
        }

        public static double ToGeographicCoordinate(string payload, int start, int length, int decimals = 4, int fromBase = 2) {
            // Dividing by 600000 (60 minutes times 10000) turns ten-thousandths of a minute into
            // degrees, so a raw 600000 gives 1.0.
            return Math.Round(AISParserUtility.ToDouble(payload, start, length, fromBase, 2) / 600000.0, decimals);
        }

        public static double ToDraught(string payload, int start, int length, double resolution = 10.0, int decimals = 1, int fromBase = 2) {
            return Math.Round((double)AISParserUtility.ToUInt(payload, start, length, fromBase) / resolution, decimals);
        }
    }
}
