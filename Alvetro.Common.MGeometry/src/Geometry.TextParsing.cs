/*
 * Collects static helpers of the Geometry partial class: an index-range lookup with tolerance in a
 * sorted list, bisector planes on polylines, splitting degrees into minutes and seconds, a
 * four-byte float decoder, and hand-written scanners that read numbers, integers and booleans from
 * text lines in invariant culture. The private scanners parseNumber, parseInt, parseuInt and
 * parseBool share one contract. Each starts at idx, moves idx past the characters it accepts and
 * then calls TryParse. The public parseLine overloads therefore first move idx to the start of a
 * number, directly or through findNumber, and then call the scanners in sequence. Further helpers
 * write a plot file, format numbers to a digit count, read Unix timestamps, turn point lists into
 * text and back, and build and measure boundaries made of several closed loops joined in one list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using System.IO;

namespace Alvetro.Common.MGeometry {

   public static partial class Geometry {

      /// <summary>
      /// Finds the index range of the ascending-sorted list vs whose values lie in [s0, s1],
      /// widened by 1e-05 at both ends; s0 and s1 may come in either order. i0 ends as the first
      /// index with a value at or above the lower bound, and i1 as the last index at or below the
      /// upper bound. So i0 &gt; i1 means no value falls inside, and callers must test for that
      /// before indexing. With plus set and a non-empty range, one extra neighbour is taken on each
      /// side, and then both ends are clamped to the list.
      /// </summary>
      public static void CalculateIndexRange( double s0, double s1, List<double> vs, out int i0, out int i1, bool plus ) {
         sortMinMax( ref s0, ref s1 );
         s0 -= 1e-05;
         s1 += 1e-05;
         
         // BinarySearch returns the match index, or the bitwise complement of the insertion point,
         // which is the first element larger than the searched value and so the lower end.
         // Example: vs = 0,1,2,3,4 and s0 = 1.5 search for 1.49999, get insertion point 2, so i0 =
         // 2.
         i0 = vs.BinarySearch( s0 );
         if (i0 < 0) {
            i0 = ~i0;
         }

         i1 = vs.BinarySearch( s1 );
         if (i1 < 0) {
            i1 = ~i1;
            // The insertion point is the first value above s1, so one less is the last value
            // inside. With the example list and s1 = 2.5, the search for 2.50001 gives insertion
            // point 3 and i1 = 2; plus then widens the range to 1..3.
            i1 = i1 - 1;
         }
         
         // Widening is skipped for an empty range so that i0 > i1 survives. Example: s0 = s1 = 10
         // on the example list gives i0 = 5 and i1 = 4, and i0 stays equal to Count.
         if (plus && i0 <= i1) {
            i0--;
            i1++;
         }

         if (i0 < 0) {
            i0 = 0;
         }

         if (i1 >= vs.Count) {
            i1 = vs.Count - 1;
         }

      }

      /// <summary>
      /// Swaps the two values when they are out of order, so afterwards tomin &lt;= tomax; equal
      /// values stay as they are.
      /// </summary>
      public static void sortMinMax( ref DateTime tomin, ref DateTime tomax ) {

         if (!(tomin <= tomax)) {
            var v = tomin;
            tomin = tomax;
            tomax = v;
         }

      }

      public static void sortMinMax( ref int tomin , ref int tomax ) {

         if (tomin > tomax) {
            var v = tomin;
            tomin = tomax;
            tomax = v;
         }

      }

      /// <summary>
      /// Written as !(tomin &lt;= tomax) rather than tomin &gt; tomax. When either value is NaN the
      /// comparison fails and the two values are swapped; for ordinary numbers both forms behave
      /// the same.
      /// </summary>
      public static void sortMinMax( ref double tomin, ref double tomax ) {

         if (!(tomin <= tomax)) {
            var v = tomin;
            tomin = tomax;
            tomax = v;
         }

      }

      /// <summary>
      /// Builds a plane at vertex i from the vertex and the mean of the unit directions of the
      /// segment leading into it and the segment leaving it, so the plane bisects the bend there.
      /// Null input or fewer than two points gives null. Closed polylines take their neighbours
      /// cyclically. Open ones clamp at the ends, so the first and last vertex use only their
      /// single adjacent segment.
      /// </summary>
      public static EPlane getPolylinePlane( List<EVector3D> v, int i ) {

         if (v == null) {
            return null;
         }

         if (v.Count < 2) {
            return null;
         }

         // A polyline whose first and last points are equal is treated as closed, and neighbours
         // wrap around. Repeated points equal to vertex i are skipped on both sides so that no
         // zero-length segment gets normalised. If every point is equal, each loop stops after one
         // full turn.
         if (v.First().equalTo( v.Last() )) {

            //close
            var i0 = i;
            var i1 = i;
            var i2 = i;
            while (v[i0].equalTo( v[i1] )) {
               //minus 1
               i0 = indexModuloCircularArray( i0 - 1, v.Count );
               if (i0 == i1) {
                  break;
               }
            }

            while (v[i2].equalTo( v[i1] )) {
               //plus 1
               i2 = indexModuloCircularArray( i2 + 1, v.Count );
               if (i2 == i1) {
                  break;
               }
            }

            var v0 = v[i2] - v[i1];
            var v1 = v[i1] - v[i0];

            v0.normalize( 1 );
            v1.normalize( 1 );

            // Averaging two unit vectors gives the bisecting direction. On a straight run it
            // equals the segment direction; where the path doubles back, the two vectors cancel to
            // a zero vector.
            var v2 = (v1 + v0) * .5;

            return new EPlane( v[i1], v2 );
         }

         // Open polyline: segment k runs from point k to point k+1, and both indices are clamped
         // into 0..Count-2. At i = 0 both become segment 0, and at the last vertex both become the
         // last segment. Example with four points: i = 3 gives nextSegment 2 (clamped) and
         // prevSegment 2, while i = 1 gives segments 1 and 0.
         var nextSegment = i;
         var prevSegment = i - 1;

         if (nextSegment > v.Count - 2) {
            nextSegment = v.Count - 2;
         }

         if (prevSegment < 0) {
            prevSegment = 0;
         }
         //not close
         var v0i = v[nextSegment + 1] - v[nextSegment];
         var v1i = v[prevSegment + 1] - v[prevSegment];

         v0i.normalize( 1 );
         v1i.normalize( 1 );

         var v2i = (v1i + v0i) * .5;

         return new EPlane( v[i], v2i );
      }

      /// <summary>
      /// Splits an angle in decimal degrees into whole degrees, minutes, seconds and milliseconds.
      /// The magnitude is truncated to a whole count of milliseconds and then taken apart with %
      /// and /. Example: 12.5 gives 45,000,000 ms, so ms = 0, sec = 0, min = 30 and deg = 12.
      /// </summary>
      public static void getDegreesMinutesSeconds( double degrees, out int deg, out int min, out int sec, out int ms ) {
         var neg = false;
         if (degrees < 0) {
            neg = true;
            degrees *= -1;
         }

         long milliseconds = (long)(degrees * 60.0 * 60.0 * 1000.0);

         ms = (int)(milliseconds % 1000);
         milliseconds /= 1000;

         sec = (int)(milliseconds % 60);
         milliseconds /= 60;

         min = (int)(milliseconds % 60);
         milliseconds /= 60;

         deg = (int)(milliseconds);

         // Only deg carries the sign and the other parts stay non-negative. An angle between -1
         // and 0 yields deg 0, so its sign shows in no output.
         if (neg) {
            deg = deg * -1;
         }
         return;
      }

      /// <summary>
      /// Same split with fractional seconds. The total seconds are taken modulo 60 without
      /// truncation, while minutes and degrees are truncated to int. Example: 12.5 gives 45000 s,
      /// so sec = 0; that is 750 min, so min = 30 and deg = 12.
      /// </summary>
      public static void getDegreesMinutesSeconds( double degrees, out int deg , out int min, out double sec ) {
         var neg = false;
         if (degrees < 0) {
            neg = true;
            degrees *= -1;
         }

         var seconds = (double)(degrees * 60.0 * 60.0);

         sec = seconds % 60;
         seconds /= 60;

         min = (int)(seconds % 60);
         seconds /= 60;

         deg = (int)(seconds);

         if (neg) {
            deg = deg * -1;
         }
      }

      /// <summary>
      /// Decodes four bytes with the fraction in bytes 0 to 2 and the sign plus exponent in byte 3.
      /// The exponent is reduced by _exponentBias. The fraction bytes are read as an integer in
      /// BitConverter's byte order and divided by _threeByteShift, and the result is sign *
      /// _ibmBase^exponent * fraction. An array shorter than four bytes makes BitConverter throw.
      /// </summary>
      public static float IbmFloat2float( byte[] value ) {
         //Convert value back to float.               
         if (value == null) throw new ArgumentNullException( "value" );
         //Special-case 0, because it is special.     
         if (BitConverter.ToInt32( value, 0 ) == 0) return 0f;

         //Mask the sign and exponent.                
         int exp = value[3];
         double sign = 1.0d;
         // Values of 128 and up have the top bit set; that bit is taken as the sign and removed,
         // leaving the exponent in the low seven bits.
         if (exp >= 128) { sign = -1.0; exp -= 128; }

         exp -= _exponentBias;

         var pow = Math.Pow( _ibmBase, exp );
         var fract = ((float)BitConverter.ToInt32( new byte[] { value[0], value[1], value[2], (byte)0 }, 0 )
            / (float)_threeByteShift);
         return (float)(sign * pow * fract);

      }

      #region parse to uint,int,double,string.


      /// <summary>
      /// Reads the run of ASCII letters (either case) starting at idx and parses it with
      /// bool.TryParse, which takes true or false in any letter case. idx is left after the letters
      /// even when parsing fails. d is reset to false first, so a failed call leaves false in d. No
      /// letter at idx returns false with idx unchanged.
      /// </summary>
      private static bool parseBool( string line, ref int idx, ref bool d ) {
         if (line == null) {
            //does not happen
            return false;
         }
         if (idx >= line.Length) {
            //does not happen
            return false;
         }

         d = false;
         var init = idx;
         while (idx < line.Length) {
            if ('a' <= char.ToLower( line[idx] ) && char.ToLower( line[idx] ) <= 'z') {
               //advance
            } else {
               break;
            }
            idx++;
         }

         if (init == idx) {
            return false;
         }

         var subStr = line.Substring( init, idx - init );
         return bool.TryParse( subStr, out d );
      }

      /// <summary>
      /// Takes the run of digits, '.', 'e', 'E' and '-' from idx and parses it with
      /// NumberStyles.Any in invariant culture. The decimal point and exponent are accepted by both
      /// the scan and the parse, so a token such as 3.0 or 1e3 still yields an integer, while 3.5
      /// fails. '+' ends the run, so a leading plus sign gives an empty token and false. On failure
      /// idx has still moved past the token and d holds 0.
      /// </summary>
      private static bool parseInt( string line, ref int idx, ref int d ) {
         if ( line == null ) {
            //does not happen
            return false;
         }
         if ( idx >= line.Length ) {
            //does not happen
            return false;
         }

         d = 0;
         var init = idx;
         while ( idx < line.Length ) {
            if ((line[idx] < '0' || line[idx] > '9')
                && line[idx] != '.' && line[idx] != 'e' && line[idx] != 'E' && line[idx] != '-'
                ) {
               break;
            } else {
               //advance
            }
            idx++;
         }
         if ( init == idx ) {
            return false;
         } else {
            var subStr = line.Substring(init, (idx - init));
            return int.TryParse( subStr, NumberStyles.Any, CultureInfo.InvariantCulture, out d );
         }
      }

      /// <summary>
      /// Unsigned form of parseInt with the same scan; uint.TryParse rejects a negative token such
      /// as -5, so the call returns false.
      /// </summary>
      private static bool parseuInt( string line, ref int idx, ref uint d ) {
         if ( line == null ) {
            //does not happen
            return false;
         }
         if ( idx >= line.Length ) {
            //does not happen
            return false;
         }

         d = 0;
         var init = idx;
         while ( idx < line.Length ) {
            var z = line[idx];
            if ((z < '0' || line[idx] > '9')
                && z != '.' && z != 'e' && z != 'E' && z != '-'
                ) {
               break;
            } else {
               //advance
            }
            idx++;
         }
         if ( init == idx ) {
            return false;
         } else {
            var subStr = line.Substring(init, (idx - init));
            return uint.TryParse( subStr, NumberStyles.Any, CultureInfo.InvariantCulture, out d );
         }
      }

      /// <summary>
      /// Double form of the scan. A '-' inside the run stays in the token, so 1-2 is one token and
      /// fails to parse. Commas never join the token, which lets callers use them as separators.
      /// </summary>
      private static bool parseNumber( string line, ref int idx, ref double d ) {
         if ( line == null ) {
            //does not happen
            return false;
         }
         if ( idx >= line.Length ) {
            //does not happen
            return false;
         }

         d = 0.0;
         var init = idx;
         while ( idx < line.Length ) {
            if ( (line[idx] < '0' || line[idx] > '9')
                && line[idx] != '.' && line[idx] != 'e' && line[idx] != 'E'
                && line[idx] != '-' 
                ) {
               break;
            } else {
               //advance
            }
            idx++;
         }
         if ( init == idx ) {
            return false;
         } else {
            var subStr = line.Substring(init, (idx - init));
            return double.TryParse( subStr, NumberStyles.Any, CultureInfo.InvariantCulture, out d );
         }
      }

      /// <summary>
      /// Reads the first three numbers of a line into e, n and z and multiplies them by scale. The
      /// whole line is first checked against a fixed set of characters (digits, '.', ',', ';', ':',
      /// tab, space, CR, LF, '-', 'e', 'E'), and any other character rejects it before parsing.
      /// Numbers may be separated by any run of non-number characters from that set, and text after
      /// the third number is ignored. Example: 10.5;20;-3 gives e = 10.5, n = 20 and z = -3.
      /// </summary>
      public static bool parseLine( string line, ref double e, ref double n, ref double z, double scale ) {
         if (line == null) {
            // eh....
            return false;
         }

         foreach (var c in line) {
            if( c >= '0' && c <= '9' ) {
               continue;
            }
            if( c == '.' || c == ',' || c == ';' || c=='\t' || c==' ' || c==':' || c== '\r' || c=='\n' 
               || c=='-' || c=='E' || c=='e' ) {
               continue;
            }
            return false;
         }

         var i = 0;
         if ( line.Length == 0 ) {
            return false;
         }
         while (true) {
            // A number starts at '-', '.' or a digit. A ':' met before the first number rejects
            // the line; colons between later values only act as separators.
            if ( line[i] == '-' || line[i] == '.' || (line[i] >= '0' && line[i] <= '9') ) {
               break;
            }
            if ( line[i] == ':' ) {
               return false;
            }
            i++;
            if ( i >= line.Length ) {
               //does not happen
               return false;
            }
         }

         if (parseNumber( line, ref i, ref e ) == false) {
            //does not happen
            return false;
         }

         // The line must continue after each of the first two numbers, so a line holding only one
         // or two numbers returns false.
         if ( i >= line.Length ) {
            //does not happen
            return false;
         }

         while (true) {
            if ( line[i] == '-' || line[i] == '.' || (line[i] >= '0' && line[i] <= '9') ) {
               break;
            }
            i++;
            if ( i >= line.Length ) {
               //does not happen
               return false;
            }
         }

         if (parseNumber( line, ref i, ref n ) == false) {
            //does not happen
            return false;
         }

         if ( i >= line.Length ) {
            //does not happen
            return false;
         }

         while (true) {
            if ( line[i] == '-' || line[i] == '.' || (line[i] >= '0' && line[i] <= '9') ) {
               break;
            }
            i++;
            if ( i >= line.Length ) {
               //does not happen
               return false;
            }
         }

         if (parseNumber( line, ref i, ref z ) == false) {
            //does not happen
            return false;
         }

         // Scaling is skipped only when scale is exactly 1, which leaves the parsed values
         // untouched.
         if (scale != 1) {
            e *= scale;
            n *= scale;
            z *= scale;
         }

         return true;
      }

      /// <summary>
      /// Moves idx over spaces and tabs and, when allowDelimiter is set, over at most one ',' or
      /// ';'. It then reports whether idx sits at a digit, '-' or '.'. A second delimiter before
      /// the next number marks an empty field and returns false, as do the end of the line and any
      /// other character. Example: at the comma of 1, ;2, the comma and space are skipped and the
      /// scan stops with false at ';'. idx stays where the scan stopped.
      /// </summary>
      private static bool findNumber( string line, ref int idx, bool allowDelimiter ) {
         var delDeteced = false;
         while (true) {
            if ( idx == line.Length ) {
               return false;
            }

            if ( line[idx] == ' ' || line[idx] == '\t') {
               idx++;
               continue;
            }

            if ( allowDelimiter && (line[idx] == ',' || line[idx] == ';')) {
               if ( delDeteced ) {
                  return false;
               }
               delDeteced = true;
               idx++;
               continue;
            }

            break;
         }

         if ( '0' <= line[idx] && line[idx] <= '9' ) {
            return true;
         }
         else if ( line[idx] == '-' ) {
            return true;
         }
         else if ( line[idx] == '.' ) {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Fills target with scaled numbers from the line and returns how many were stored. It
      /// returns -1 as soon as a number is found while target is already full; values stored before
      /// that stay in target. Delimiters are not allowed before the first number, so a line
      /// starting with ',' gives 0. Example: 1, 2;3 with a two-slot target stores 1 and 2, then
      /// returns -1.
      /// </summary>
      public static int parseLine( string line, double[] target, double scale) {
         var col = 0;
         var i = 0;
         if ( line.Length == 0 ) {
            return 0;
         }
         double d = 0.0;
         while (true) {
            if ( findNumber( line, ref i, col > 0 ) == false ) {
               //done..
               return col;
            }
            if ( parseNumber( line, ref i, ref d ) == false ) {
               //done..
               return col;
            }
            // The check comes after parseNumber, so a full target counts as overflow only when
            // another number really follows.
            if ( col == target.Length ) {
               //more than target
               return -1;
            }
            target[col++] = d * scale;
         }
      }

      /// <summary>
      /// Same scan as the array overload without a size limit. Every number up to the first empty
      /// field, unexpected character or end of line is scaled and appended, and null or empty input
      /// gives an empty list. Example: 1,,2 yields only 1 because the second comma ends the scan.
      /// </summary>
      public static List<double> parseLine( string line, double scale = 1.0 ) {
         var result = new List<double>();
         var i = 0;

         if ( line == null ) {
            return result;
         }

         if ( line.Length == 0 ) {
            return result;
         }

         var d = 0.0;
         while (true) {
            if ( findNumber( line, ref i, result.Count > 0 ) == false ) {
               //done..
               return result;
            }
            if ( parseNumber( line, ref i, ref d ) == false ) {
               //done..
               return result;
            }
            result.Add( d * scale );
         }

      }




      /// <summary>
      /// Reads a record of the form int int int uint bool, such as 5 100 200 7 true, into depth, E,
      /// N, External_ID and deleted. It returns false if any field is missing or cannot be parsed.
      /// Only spaces and tabs may come before the first field, and between fields any character
      /// that cannot start a number is skipped. Before the last field letters also count as a
      /// start, so the boolean word is found. Parameters parsed before a failure keep their new
      /// values.
      /// </summary>
      public static bool parseLine( string line, ref int depth, ref int E, ref int N, ref uint External_ID, ref bool deleted ) {
         if ( line == null ) {
            // does not happen
            return false;
         }
         if ( line.Length == 0 ) {
            // does not happen
            return false;
         }
         var n = 0;
         while (true) {
            if ( n == line.Length ) {
               // does happen...
               return false;
            }
            if ( (line[n] >= '0' && line[n] <= '9') || line[n] == '-' || line[n] == '.' ) {
               break;
            }
            if ( line[n] == ' ' || line[n] == '\t') {
               n++;
               continue;
            }
            return false;
         }

         if (parseInt( line, ref n, ref depth ) == false) {
            // does not happen
            return false;
         }

         while (true) {
            if ( n == line.Length ) {
               //does not happen
               return false;
            }
            if ( (line[n] >= '0' && line[n] <= '9') || line[n] == '-' || line[n] == '.' ) {
               break;
            }
            n++; continue;
         }

         if (parseInt( line, ref n, ref E ) == false) {
            // does not happen
            return false;
         }

         while (true) {
            if ( n == line.Length ) {
               //does not happen
               return false;
            }
            if ( (line[n] >= '0' && line[n] <= '9') || line[n] == '-' || line[n] == '.' ) {
               break;
            }
            n++; continue;
         }

         if (parseInt( line, ref n, ref N ) == false) {
            return false;
         }

         while (true) {
            if ( n == line.Length ) {
               //does not happen
               return false;
            }
            if ( (line[n] >= '0' && line[n] <= '9') || line[n] == '-' || line[n] == '.' ) {
               break;
            }
            n++; continue;
         }

         if (parseuInt( line, ref n, ref External_ID ) == false) {
            return false;
         }

         while (true) {
            if ( n == line.Length ) {
               //does not happen
               return false;
            }
            
            if ( (line[n] >= '0' && line[n] <= '9') || line[n] == '-' || line[n] == '.'
                 || ('a' <= char.ToLower( line[n] ) && char.ToLower( line[n] ) <= 'z')
                  ) {
               break;
            }
            n++; continue;
         }

         if (parseBool( line, ref n, ref deleted ) == false) {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Like the first three-number parseLine but without the check of all characters up front.
      /// Only spaces and tabs may come before the first number, and any non-number characters
      /// separate the next two. Whatever follows is returned through remain: one character after
      /// the third number is skipped as its separator, so 1 2 3 abc gives remain = abc. When
      /// nothing is left, remain keeps the value the caller passed in.
      /// </summary>
      public static bool parseLine( string line, ref double e, ref double n, ref double z, double scale, ref string remain ) {
         if ( line == null ) {
            // eh....
            return false;
         }

         if ( line.Length == 0 ) {
            return false;
         }

         int i = 0;
         while (true) {
            if ( i == line.Length ) {
               return false;
            }

            if ( (line[i] >= '0' && line[i] <= '9') || line[i] == '-' || line[i] == '.' ) {
               break;
            }
            if ( line[i] == ' ' || line[i] == '\t') {
               i++;
               continue;
            }
            return false;
         }

         if ( parseNumber( line, ref i, ref e ) == false ) {
            //does not happen
            return false;
         }

         while (true) {
            if ( i == line.Length ) {
               return false;
            }

            if ( (line[i] >= '0' && line[i] <= '9') || line[i] == '-' || line[i] == '.' ) {
               break;
            }
            i++;
         }

         if ( parseNumber( line, ref i, ref n ) == false ) {
            //does not happen
            return false;
         }

         while (true) {
            if ( i == line.Length ) {
               return false;
            }

            if ( (line[i] >= '0' && line[i] <= '9') || line[i] == '-' || line[i] == '.' ) {
               break;
            }
            i++;
         }

         if ( parseNumber( line, ref i, ref z ) == false ) {
            //does not happen
            return false;
         }

         // If the third number ends the line, i now equals Length + 1 and the check below skips
         // remain.
         i++; // may fall outside

         if ( scale != 1 ) {
            e *= scale;
            n *= scale;
            z *= scale;
         }

         if ( i < line.Length ) {
            remain = line.Substring( i );
         }

         return true;
      }
      #endregion






      /// <summary>
      /// Writes up to four point lists to a sectioned text plot file with a .gr extension. The file
      /// holds axis labels, the grid window, display options and an empty dataplot named Plot1.
      /// Then each non-empty list gets one dataplot section (Plot2 to Plot5, each with its own
      /// colour and shape number), with x and y tab-separated in invariant culture. Lists 2 to 4
      /// may be null. When all four zoom values are equal, the window is computed from the points
      /// instead of taken from the arguments.
      /// </summary>
      public static void GraphmaticaPlot( string sFile
                                       , double dZoomX_min
                                       , double dZoomX_max
                                       , double dZoomY_min
                                       , double dZoomY_max
                                       , List<EVector2D> vPlot1
                                       , List<EVector2D> vPlot2
                                       , List<EVector2D> vPlot3
                                       , List<EVector2D> vPlot4
                                       ) {
         var culture = CultureInfo.InvariantCulture;

         // Automatic window: take the bounding box of every point, then pad the shorter side
         // equally at both ends so both spans match. Example: x from 0 to 10 and y from 0 to 4
         // give dx = 10 and dy = 4, so y is widened by 3 on each side to -3..7.
         if ( dZoomX_min == dZoomX_max && dZoomX_max == dZoomY_min && dZoomY_min == dZoomY_max ) {
            //Automatisk def.


            var minx = (double)int.MaxValue;
            var maxx = (double)int.MinValue;
            var miny = (double)int.MaxValue;
            var maxy = (double)int.MinValue;

            foreach (var v in vPlot1) {
               if ( v == null ) {
                  continue;
               }
               minx = Math.Min( v.x, minx );
               maxx = Math.Max( v.x, maxx );

               miny = Math.Min( v.y, miny );
               maxy = Math.Max( v.y, maxy );
            }


            if ( vPlot2 != null ) {
               foreach (var v in vPlot2) {
                  minx = Math.Min( v.x, minx );
                  maxx = Math.Max( v.x, maxx );

                  miny = Math.Min( v.y, miny );
                  maxy = Math.Max( v.y, maxy );
               }
            }


            if ( vPlot3 != null ) {
               foreach (var v in vPlot3) {
                  minx = Math.Min( v.x, minx );
                  maxx = Math.Max( v.x, maxx );

                  miny = Math.Min( v.y, miny );
                  maxy = Math.Max( v.y, maxy );
               }
            }


            if ( vPlot4 != null ) {
               foreach (var v in vPlot4) {
                  minx = Math.Min( v.x, minx );
                  maxx = Math.Max( v.x, maxx );

                  miny = Math.Min( v.y, miny );
                  maxy = Math.Max( v.y, maxy );
               }
            }


            dZoomX_min = minx;
            dZoomX_max = maxx;

            dZoomY_min = miny;
            dZoomY_max = maxy;

            var dx = dZoomX_max - dZoomX_min;
            var dy = dZoomY_max - dZoomY_min;
            if ( dx < dy ) {
               var ddx = dy - dx;
               dZoomX_max += (ddx) / 2.0;
               dZoomX_min -= (ddx) / 2.0;
            } else {
               var ddy = dx - dy;
               dZoomY_max += (ddy) / 2.0;
               dZoomY_min -= (ddy) / 2.0;
            }
         }



         var sb = new StringBuilder();
         sb.Append( "[saved-setup]\n" );
         sb.Append( "\n" );
         sb.Append( "[labels]\n" );
         sb.Append( "xaxis=x\n" );
         sb.Append( "yaxis=y\n" );
         sb.Append( "\n" );
         sb.Append( "[grid]\n" );
         sb.Append( "left=" + dZoomX_min.ToString( culture ) + "\n" );
         sb.Append( "right=" + dZoomX_max.ToString( culture ) + "\n" );
         sb.Append( "top=" + dZoomY_max.ToString( culture ) + "\n" );
         sb.Append( "bottom=" + dZoomY_min.ToString( culture ) + "\n" );
         sb.Append( "\n" );
         sb.Append( "[options]\n" );
         sb.Append( "detail=grid\n" );
         sb.Append( "axes=1808\n" );
         sb.Append( "showdataplot=on\n" );
         sb.Append( "\n" );
         sb.Append( "[functions]\n" );
         sb.Append( "\n" );
         sb.Append( "[dataplot]\n" );
         sb.Append( "name=Plot1\n" );
         sb.Append( "numpoints=0\n" );
         sb.Append( "color=2\n" );
         sb.Append( "shape=4\n" );
         sb.Append( "\n" );

         if ( vPlot1.Count > 0 ) {
            sb.Append( "[dataplot]\n" );
            sb.Append( "name=Plot2\n" );
            sb.Append( "numpoints=" + vPlot1.Count.ToString() + "\n" );
            sb.Append( "color=3\n" );
            sb.Append( "shape=3\n" );

            // Null entries of vPlot1 are skipped here, as in the bounding box loop.
            foreach (var v in vPlot1) {
               if ( v == null ) {
                  continue;
               }

               sb.Append( v.x.ToString( culture ) + "\t" + v.y.ToString( culture ) + "\n" );
            }

            sb.Append( "\n" );
         }


         if ( vPlot2 != null && vPlot2.Count > 0 ) {
            sb.Append( "[dataplot]\n" );
            sb.Append( "name=Plot3\n" );
            sb.Append( "numpoints=" + vPlot2.Count.ToString() + "\n" );
            sb.Append( "color=4\n" );
            sb.Append( "shape=1\n" );

            foreach (var v in vPlot2) {
               sb.Append( v.x.ToString( culture ) + "\t" + v.y.ToString( culture ) + "\n" );
            }

            sb.Append( "\n" );
         }


         if ( vPlot3 != null && vPlot3.Count > 0 ) {
            sb.Append( "[dataplot]\n" );
            sb.Append( "name=Plot4\n" );
            sb.Append( "numpoints=" + vPlot3.Count.ToString() + "\n" );
            sb.Append( "color=5\n" );
            sb.Append( "shape=2\n" );

            foreach (var v in vPlot3) {
               sb.Append( v.x.ToString( culture ) + "\t" + v.y.ToString( culture ) + "\n" );
            }

            sb.Append( "\n" );
         }


         if ( vPlot4 != null && vPlot4.Count > 0 ) {
            sb.Append( "[dataplot]\n" );
            sb.Append( "name=Plot5\n" );
            sb.Append( "numpoints=" + vPlot4.Count.ToString() + "\n" );
            sb.Append( "color=6\n" );
            sb.Append( "shape=5\n" );

            foreach (var v in vPlot4) {
               sb.Append( v.x.ToString( culture ) + "\t" + v.y.ToString( culture ) + "\n" );
            }

            sb.Append( "\n" );
         }

         // The extension comparison is case-sensitive, so a name ending in .GR gets .gr appended.
         // The StreamWriter creates the file or overwrites an existing one.
         if ( Path.GetExtension( sFile ) != ".gr" ) {
            sFile += ".gr";
         }


         var file = new StreamWriter( sFile );
         file.Write( sb );
         file.Close();
      }

      /// <summary>
      /// Counts the decimals needed to show d by formatting with eight fixed decimals, stripping
      /// trailing zeros and counting what follows the point. Example: 2.5 becomes 2.50000000, then
      /// 2.5, giving 1; 3.0 becomes 3. and gives 0. Digits past the eighth decimal are rounded
      /// away, so the result is at most 8.
      /// </summary>
      public static int calcNumDecimals(double d){
         var s = d.ToString("F8", CultureInfo.InvariantCulture).TrimEnd(new []{ '0' } );
         var i = s.IndexOf('.');
         return s.Length - i - 1;
      }

      /// <summary>
      /// Rejects NaN, both infinities and the exact value 1.0e+300.
      /// </summary>
      public static bool isValidDouble( double val ) {
         if ( double.IsNaN( val ) ) {
            return false;
         }
         if ( double.IsInfinity( val ) ) {
            return false;
         }

         if ( val == 1.0e+300 ) {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Formats val to at most numDigits digits in total, counting digits both before and after
      /// the point; invalid values give the text NaN.
      /// </summary>
      public static string formatSignificantDigits( double val, int numDigits ) {
         if (!isValidDouble( val )) {
            return "NaN";
         }

         return formatnow( val, numDigits );
      }

      /// <summary>
      /// Tries decimal counts from numDigits - 1 down to 0 and returns the first result whose digit
      /// count fits. Example: 123.456 with 4 digits tries 123.456 (6 digits) and 123.46 (5), then
      /// returns 123.5 (4). At 0 decimals the string is returned even when too long, so 12345 with
      /// 3 digits gives 12345. A numDigits below 1 is treated as 1.
      /// </summary>
      private static string formatnow(double val, int numDigits){
         if ( numDigits < 1 ) {
            numDigits = 1;
         }
         for (var i=numDigits-1;i>=0;i--) {
            var s=format( val, i, true );
            if ( i==0 || (getNumDigits(s) <= numDigits) ) {
               return s;
            }
         }
         return "";
      }

      /// <summary>
      /// Rounds halves away from zero before formatting with a fixed number of decimals in
      /// invariant culture, so 2.5 with 0 decimals gives 3.
      /// </summary>
      public static string format( double d, int numDecimals, bool invariant ){
				const MidpointRounding mode = MidpointRounding.AwayFromZero;
            return System.Math.Round(d, numDecimals, mode).ToString("F" + numDecimals.ToString(), CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Counts ASCII digits only, ignoring sign, point and exponent letters, so -12.30 has 4.
      /// </summary>
      private static int getNumDigits(string s) {
			int num = 0;
			foreach (Char c in s) {
				if ( '0'<=c && c<='9' ){
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// True when every character is an ASCII digit, so an empty string also returns true.
		/// </summary>
		public static bool onlyDigits( string s ) {
			foreach (Char c in s) {
				if ( '0' > c || c > '9' ){
               return false;
				}
			}
         return true;
		}



      /// <summary>
      /// Turns a Unix timestamp string into a DateTime. Strings that isUnixTimeInSeconds rejects
      /// give DateTime.MinValue. The digits from getDigits are read as milliseconds when there are
      /// 13 of them, and as seconds multiplied by 1000 when there are 10; any other count leaves
      /// the value at zero. The result is the UTC clock time from
      /// DateTimeOffset.FromUnixTimeMilliseconds, so 1000000000 becomes 1000000000000 ms.
      /// </summary>
      public static DateTime parseUnixTime( string time ) {
         if ( !isUnixTimeInSeconds( time ) ) {
            return DateTime.MinValue;
         }
         var onlyDigits = getDigits( time );
         long milliSeconds=0;
         if ( onlyDigits.Length == 13 ) {
            if ( !long.TryParse( onlyDigits, out milliSeconds ) ) {
               milliSeconds = 0;
            }
         }

         if ( onlyDigits.Length == 10 ) {
            if ( !long.TryParse( onlyDigits, out milliSeconds ) ) {
               milliSeconds = 0;
            }
            milliSeconds *= 1000;
         }

         // A timestamp of exactly zero cannot be told apart from a failed parse, so it also yields
         // DateTime.MinValue.
         if ( milliSeconds == 0 ) {
            return DateTime.MinValue;
         }

         return DateTimeOffset.FromUnixTimeMilliseconds( milliSeconds ).DateTime;
      }


      /// <summary>
      /// Accepts two shapes: 14 characters with a '.' fourth from the end, or exactly 10 ASCII
      /// digits. The first shape does not check its other characters.
      /// </summary>
      public static bool isUnixTimeInSeconds( string time ) {
         if ( time.Length == 14 && time[time.Length - 4] == '.' ) {
            return true;
         }
         if ( time.Length == 10 && onlyDigits( time ) ) {
            return true;
         }
         return false;
      }

		/// <summary>
		/// Returns the smallest decimal count from 0 to 10 at which the fixed-point text of val is
		/// longer than targetDigits characters, or 10 if none is; formatting uses the current
		/// culture. Example: 12.3 with targetDigits 4 gives texts of length 2, 4 and 5 for 0, 1 and
		/// 2 decimals, so the result is 2.
		/// </summary>
		public static int calcOptimalNumDecimals(double val, int targetDigits){
			for( int i=0; i<=10; i++ ){
				string s=val.ToString("F"+i.ToString());
				if ( s.Length > targetDigits ) {
					return i;
				}
			}
			return 10;
		}



      /// <summary>
      /// Writes all points as one flat, space-separated list x y z x y z in invariant culture, the
      /// form fromString_ListEVector3D reads back. An empty list gives an empty string.
      /// </summary>
      public static string toString( List<EVector3D> v ) {
         var sb = new StringBuilder();
         for ( int i=0;i<v.Count; i++ ){
            if ( i > 0 ) {
               sb.Append( ' ' );
            }

            sb.Append( v[i].x.ToString(CultureInfo.InvariantCulture) );
            sb.Append( ' ' );
            sb.Append( v[i].y.ToString( CultureInfo.InvariantCulture ) );
            sb.Append( ' ' );
            sb.Append( v[i].z.ToString( CultureInfo.InvariantCulture ) );
         }

         var rr = sb.ToString();
         return rr;

      }

      /// <summary>
      /// Reads every number in the text and groups them in threes as x, y, z; one or two trailing
      /// values that cannot fill a triple are dropped. Null or empty text gives an empty list.
      /// </summary>
      public static List<EVector3D> fromString_ListEVector3D( string k ) {

         if ( string.IsNullOrEmpty( k ) ) {
            return new List<EVector3D>();
         }

         var vals = Geometry.parseLine( k, 1.0 );
         var num = vals.Count / 3;

         var vv = new List<EVector3D>( num );

         for ( int i=0;i<num;i++ ){
            vv.Add( new EVector3D( vals[3 * i + 0], vals[3 * i + 1], vals[3 * i + 2] ) );
         }

         return vv;
      }

      /// <summary>
      /// Builds a closed outline of the given width around line. A two-point profile from -width/2
      /// to +width/2 goes to createParallelLines. The points of the first resulting strip are
      /// followed by the reversed points of the last, so the outline runs forward along one and
      /// back along the other. Null input, fewer than two points, fewer than two strips or an empty
      /// result give null.
      /// </summary>
      public static List<EVector3D> createCorridor( double width, List<EVector3D> line, double bulgeInterpolationStep_deg = 10 ) {
         List<EVector3D> res = null;

         if (line == null || line.Count < 2) {
            return res;
         }

         var shape = new List<EVector2D>();
         shape.Add( new EVector2D( -width * .5, 0 ) );
         shape.Add( new EVector2D( width * .5, 0 ) );

         //                                                                                                makeEmptyEnd
         var strips = createParallelLines( line, shape, bulgeInterpolationStep_deg, false, true ).Select( x => x.points ).ToList();

         if (strips == null) {
            return res;
         }

         if ( strips.Count < 2 ) {
            return res;
         }

         var creek = new List<EVector3D>( line.Count * 2 );
         creek.AddRange( strips[0] );
         creek.AddRange( reverse( strips[strips.Count - 1] ) );

         if ( creek.Count == 0 ) {
            return res;
         }

         return creek;
      }

      /// <summary>
      /// Arithmetic mean of the array; an empty array gives 0 instead of dividing by zero.
      /// </summary>
      public static double calcAverage( double[] a ) {
         if ( a.Length == 0 ) {
            return 0;
         }

         var s = 0.0;
         foreach ( var aa in a ) {
            s += aa;
         }

         return s / a.Length;
      }

		/// <summary>
		/// Appends a loop of at least three points to a boundary that holds several loops in one
		/// list. If the boundary already has points, a copy of its first point goes before the loop
		/// and a copy of the loop's first point after it. The previous loop thus closes back to its
		/// start and the new one ends at its own start. Example: a, b, c then d, e, f gives a b c a
		/// d e f d. Null inputs and loops of fewer than three points are ignored.
		/// </summary>
		private static void addLoop( List<EVector3D> loop, List<EVector3D> boundary ) {
			if ( loop == null ) {
				return;
			}
			if ( loop.Count < 3 ) {
				return;
			}

			if ( boundary == null ) {
				return;
			}

			var inv = boundary.Count > 0;

			if ( inv ) {
				boundary.Add( new EVector3D( boundary[0]) ); // Reconnect last to first
			}
			loop = scale( loop, 1.0 );
			boundary.AddRange( loop );
			if ( inv ) {
				boundary.Add( new EVector3D( loop[0]) ); // Reconnect last to first
			}
		}

		/// <summary>
		/// Joins the loops in order through addLoop; the first loop stays unclosed until a second
		/// loop follows it.
		/// </summary>
		public static List<EVector3D> createBoundary( List<List<EVector3D>> vv_m ) {
			var boundary = new List<EVector3D>();
			foreach (var loop in vv_m ) {
				addLoop( loop, boundary );
			}
			return boundary;
		}


		/// <summary>
		/// Recognises a boundary whose last five points are the closed square with corners at plus
		/// and minus r, in the order invertBoundary appends them. Nine points is the minimum: the
		/// three-point loop that addLoop needs at least, plus the six points invertBoundary adds.
		/// </summary>
		private static bool isInvertedBoundary( List<EVector3D> boundary_cm ) {
			if ( boundary_cm == null ) {
				return false;
			}
			if ( boundary_cm.Count < 9 ) {
				return false;
			}
			var n=boundary_cm.Count;
			var r = 1<<30;
			return 
				   boundary_cm[n-5].x==-r && boundary_cm[n-5].y == -r
				&& boundary_cm[n-4].x== r && boundary_cm[n-4].y == -r
				&& boundary_cm[n-3].x== r && boundary_cm[n-3].y == r
				&& boundary_cm[n-2].x==-r && boundary_cm[n-2].y == r
				&& boundary_cm[n-1].x==-r && boundary_cm[n-1].y == -r;
		}

		/// <summary>
		/// Appends a square loop with corners at plus and minus 2^30 at the average height of the
		/// boundary, unless it is already present. Through addLoop this adds six points: a copy of
		/// the first boundary point, the four corners and a closing copy of the first corner.
		/// </summary>
		public static void invertBoundary( List<EVector3D> boundary_cm ) {
			if ( boundary_cm == null ) {
				return;
			}
			if ( isInvertedBoundary( boundary_cm ) ) {
				// Already inverted.
				return;
			}
			var c=calcAverage( boundary_cm );
			var r = 1<<30;

			addLoop( new List<EVector3D>{
					new EVector3D( -r, -r, c.z ),
					new EVector3D( r, -r, c.z ),
					new EVector3D( r, r, c.z ),
					new EVector3D( -r, r, c.z )
				}, boundary_cm ); 

		}

		/// <summary>
		/// Removes the six points invertBoundary appended, but only when isInvertedBoundary finds
		/// the square at the end; otherwise the list is left as it is.
		/// </summary>
		public static void unInvertBoundary( List<EVector3D> boundary_cm ) {
			if ( boundary_cm == null ) {
				return;
			}
			if ( isInvertedBoundary( boundary_cm ) ) {
				// Already inverted.
				boundary_cm.RemoveRange( boundary_cm.Count - (1 + 5), 1+5 );
				return;
			}
		}


      /// <summary>
      /// Counts loops and points in a boundary where each loop closes by repeating its first point.
      /// The first point of a loop becomes the separator, and a later point equal to it ends the
      /// loop without being counted. Example: a b c a d e f d gives 2 loops and 6 points. A
      /// trailing loop without its closing point still counts.
      /// </summary>
      public static void getBoundaryStats( List<EVector3D> v, out int loops, out int points ) {
         loops = 0;
         points = 0;

         if ( v == null ) {
            return;
         }

         EVector3D separator=null;
         for (int i=0;i<v.Count;i++){
            if ( separator == null ) {
               separator = v[i];
               loops++;
            } else {
               if ( v[i].equalTo( separator ) ) {
                  separator = null;
                  continue;
               }
            }
            points++;
         }

      }

      /// <summary>
      /// Averages each coordinate separately, leaving out values equal to int.MinValue, so each
      /// axis may be divided by a different count. An axis with no usable values averages to 0, and
      /// null input gives null.
      /// </summary>
      public static EVector3D calcAverage( List<EVector3D> v ) {
         if ( v == null ) {
            return null;
         }

         var res = new EVector3D( );
         var dx = 0;
         var dy = 0;
         var dz = 0;
         foreach (var vi in v) {
            if ( vi.x != int.MinValue ) {
               res.x += vi.x;
               dx++;
            }
            if ( vi.y != int.MinValue ) {
               res.y += vi.y;
               dy++;
            }
            if ( vi.z != int.MinValue ) {
               res.z += vi.z;
               dz++;
            }
         }
         res.x = dx == 0 ? 0 : (res.x / dx);
         res.y = dy == 0 ? 0 : (res.y / dy);
         res.z = dz == 0 ? 0 : (res.z / dz);

         return res;
      }

      /// <summary>
      /// Uses horizontal distances.
      /// </summary>
      public static List<double> calculateDal( List<EVector3D> line) {
         return calculateDal( line, true );
      }
      /// <summary>
      /// Builds the running distance along line. Entry 0 is 0, and each non-null point adds its
      /// distance, horizontal or 3D, from the nearest earlier non-null point; a null point repeats
      /// the previous total. Example: P0, null, P2 gives 0, 0, |P0P2|. The result has one entry per
      /// input point, and null input gives null.
      /// </summary>
      public static List<double> calculateDal( List<EVector3D> line, bool horizontal ) {
         if ( line == null ) {
            return null;
         }

         var dal = new List<double>( line.Count );

         if ( line.Count == 0 ) {
            return dal;
         }

         var s = 0.0;
         dal.Add( s );

         for (int i=1;i<line.Count;i++){
            if ( line[i] == null ) {
               //Use s unchanged.
            } else {
               //Look for previous point.
               for ( int k = i - 1; k >= 0; k-- ) {
                  if (line[k] == null) {
                     //skip bad reference point
                     continue;
                  }

						if( horizontal ) {
							s += line[k].horizontalDistance( line[i] );
						} else {
							s += line[k].Distance( line[i] );
						}

                  break;
               }
            }
            dal.Add( s );
         }

         return dal;
      }

      /// <summary>
      /// Cuts the polyline wherever two consecutive points are more than maxAllowedDistance apart
      /// in 3D; the first point always opens the first piece. Example: points at x = 0, 1 and 5
      /// with a limit of 2 give [0, 1] and [5]. An empty input gives an empty list.
      /// </summary>
      public static List<List<EVector3D>> splitLine( List<EVector3D> v, double maxAllowedDistance ) {
         var vv = new List<List<EVector3D>>();

         List<EVector3D> vc = new List<EVector3D>();

         for (int i=0;i<v.Count;i++){
            var split = i == 0;

            if (!split) {
               if (v[i].Distance( v[i-1] ) > maxAllowedDistance) {
                  split = true;
               }
            }

            if (split) {
               //new polyline
               vc = new List<EVector3D>();
               vv.Add( vc );
            }
            
            vc.Add( v[i] );
         }

         return vv;
      }

      #region Generic mathematical functions...
      /// <summary>
      /// Same result as limit.
      /// </summary>
      public static T Clamp<T>( T value, T min, T max )
           where T : System.IComparable<T> {
         return limit( value, min, max );

      }

      /// <summary>
      /// Tests min first and max second, so when min is greater than max every value ends as max.
      /// </summary>
      public static T limit<T>( T d, T min, T max ) where T:System.IComparable<T> {
			if (d.CompareTo( min ) < 0) {
				d = min;
			}
			if ( d.CompareTo( max) > 0 ) {
				d = max;
			}
			return d;
		}
      #endregion

      /// <summary>
      /// Wraps any index into 0..lengthOfArray-1, negatives included. C#'s % keeps the sign of the
      /// dividend, so a negative remainder gets the length added once. Example: -1 with length 5
      /// gives 4, and 7 gives 2. lengthOfArray must be positive; zero makes % throw
      /// DivideByZeroException.
      /// </summary>
      public static int indexModuloCircularArray( int index, int lengthOfArray ) {
         if ( 0 <= index && index < lengthOfArray ) {
            return index;
         }

         index %= lengthOfArray;
         if ( index < 0 ) {
            index += lengthOfArray;
         }

         return index;
      }

      /// <summary>
      /// Total length of the polyline, summing distance2d or distance3d over consecutive pairs;
      /// null, empty and single-point lists give 0.
      /// </summary>
      public static double calculateLength( List<EVector3D> v, bool horizontal ) {

         if ( v == null ) {
            return 0.0;
         }

         if ( v.Count == 1 ) {
            return 0.0;
         }
         
         double d = 0.0;
         for (int i=1;i<v.Count;i++) {
				if ( horizontal ) {
					d += distance2d( v[i-1], v[i] );
				} else {
					d += distance3d( v[i-1], v[i] );
				}
         }
         return d;
      }


   }
}
