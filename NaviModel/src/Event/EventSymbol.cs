/*
 * Defines a fixed set of line-drawn event markers and turns a text label into one of them. Each
 * nested subclass fills the shared linesVertices array from the base constructor. getSymbols
 * builds one instance of each on first use and hands the same list to every caller. getSymbol
 * matches a string against the symbols' ToString names, with a few substring fallbacks. Draw sends
 * the stored 2D outline out as 3D points scaled by a factor. The base constructor is private, so
 * only types nested inside EventSymbol can derive from it, and a new symbol must be nested here
 * and registered in getSymbols to be found.
 */
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// Points are (x, y) pairs in symbol units, with the anchor at (0,0) and the figure drawn
    /// toward negative y, mostly within x of ±2 and down to y -8 or -9.
    /// </summary>
    public abstract class EventSymbol
    {
        /// <summary>
        /// Filled on first use and shared by all callers; its order matters because getSymbol falls
        /// back to index 0.
        /// </summary>
        static List<EventSymbol> v;
        /// <summary>
        /// Each subclass allocates linesVertices here with an even count of two-element entries; it
        /// is called from the base constructor, so it runs before any subclass constructor body.
        /// </summary>
        protected abstract void CreateEventSymbolLinesVertices();
        /// <summary>
        /// Entries are read in pairs as segment endpoints, which is why shared corners appear
        /// twice; Diamond, for example, repeats (0,-4) to end one edge and start the next.
        /// </summary>
        double[][] linesVertices;
        /// <summary>
        /// Creates the symbols on the first call and returns the same mutable list every time, so a
        /// caller that adds or removes entries changes what getSymbol sees.
        /// </summary>
        public static List<EventSymbol> getSymbols()
        {
            if (v == null)
            {
                v = new List<EventSymbol>();
                // Diamond is registered first and so becomes getSymbol's default result.
                v.Add(new Diamond());
                v.Add(new Triontip());
                v.Add(new Triangle());
                v.Add(new Square());
                v.Add(new Butterfly());
                v.Add(new Hexagon());
                v.Add(new BurialStart());
                v.Add(new BurialEnd());
                v.Add(new FreespanStart());
                v.Add(new FreespanEnd());
                v.Add(new Crossing());
                v.Add(new Video());
                v.Add(new VideoStart());
                v.Add(new VideoEnd());
                v.Add(new Pin());
            }
            return v;
        }
        /// <summary>
        /// Private, so the set of symbol types is limited to the nested classes; calling the
        /// abstract method here fills linesVertices during construction.
        /// </summary>
        private EventSymbol()
        {
            CreateEventSymbolLinesVertices();
        }
        /// <summary>
        /// Builds a fresh read-only copy on every read by copying each inner array into a list, so
        /// callers cannot change the stored vertices; the lambda's v is one inner array, not the
        /// static cache.
        /// </summary>
        public IReadOnlyCollection<IReadOnlyCollection<double>> LinesVertices => linesVertices.Select(v => v.ToList().AsReadOnly()).ToList().AsReadOnly();

        /// <summary>
        /// Stem to (0,-4), a 4x2 rectangle spanning y -4 to -6, and two small diamonds of
        /// half-width 0.5 centred at (-1,-5) and (1,-5).
        /// </summary>
        public class Video : EventSymbol
        {
            protected override void CreateEventSymbolLinesVertices()
            {
                // Entries 0-11 draw the stem and rectangle and return to (0,-4); entries 12-19 and
                // 20-27 each close one diamond.
                linesVertices = new double[28][];
                linesVertices[ 0] = new double[] { 0, 0};
                linesVertices[ 1] = new double[] { +0, -4};
                linesVertices[ 2] = new double[] { +0, -4};
                linesVertices[ 3] = new double[] { -2, -4};
                linesVertices[ 4] = new double[] { -2, -4};
                linesVertices[ 5] = new double[] { -2, -6};
                linesVertices[ 6] = new double[] { -2, -6};
                linesVertices[ 7] = new double[] { 2, -6};
                linesVertices[ 8] = new double[] { 2, -6};
                linesVertices[ 9] = new double[] { 2, -4};
                linesVertices[10] = new double[] { 2, -4};
                linesVertices[11] = new double[] { 0, -4 };
                linesVertices[12] = new double[] { -1.5, -5};
                linesVertices[13] = new double[] { -1, -5.5};
                linesVertices[14] = new double[] { -1, -5.5};
                linesVertices[15] = new double[] { -0.5, -5};
                linesVertices[16] = new double[] { -0.5, -5};
                linesVertices[17] = new double[] { -1, -4.5};
                linesVertices[18] = new double[] { -1, -4.5};
                linesVertices[19] = new double[] { -1.5, -5};
                linesVertices[20] = new double[] { 0.5, -5};
                linesVertices[21] = new double[] { 1, -5.5};
                linesVertices[22] = new double[] { 1, -5.5};
                linesVertices[23] = new double[] { 1.5, -5};
                linesVertices[24] = new double[] { 1.5, -5};
                linesVertices[25] = new double[] { 1, -4.5};
                linesVertices[26] = new double[] { 1, -4.5};
                linesVertices[27] = new double[] { 0.5, -5};
            }

            public override string ToString()
            {
                return "Video";
            }
        }
        /// <summary>
        /// Video's 28 entries unchanged, plus four segments below: a bar at x=-1 from y -7 to -9, a
        /// shaft from (-1,-8) to (1,-8), and two strokes meeting at (-1,-8).
        /// </summary>
        public class VideoStart : EventSymbol
        {
            /// <summary>
            /// This text is the key that getSymbol matches exactly after lowercasing, so
            /// "video_start" resolves here; renaming it changes which labels find this symbol.
            /// </summary>
            public override string ToString()
            {
                return "Video_Start";
            }

            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[36][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { +0, -4};
                linesVertices[2] = new double[] { +0, -4};
                linesVertices[3] = new double[] { -2, -4};
                linesVertices[4] = new double[] { -2, -4};
                linesVertices[5] = new double[] { -2, -6};
                linesVertices[6] = new double[] { -2, -6};
                linesVertices[7] = new double[] { 2, -6};
                linesVertices[8] = new double[] { 2, -6};
                linesVertices[9] = new double[] { 2, -4};
                linesVertices[10] = new double[] { 2, -4};
                linesVertices[11] = new double[] { 0, -4 };
                linesVertices[12] = new double[] { -1.5, -5};
                linesVertices[13] = new double[] { -1, -5.5};
                linesVertices[14] = new double[] { -1, -5.5};
                linesVertices[15] = new double[] { -0.5, -5};
                linesVertices[16] = new double[] { -0.5, -5};
                linesVertices[17] = new double[] { -1, -4.5};
                linesVertices[18] = new double[] { -1, -4.5};
                linesVertices[19] = new double[] { -1.5, -5};
                linesVertices[20] = new double[] { 0.5, -5};
                linesVertices[21] = new double[] { 1, -5.5};
                linesVertices[22] = new double[] { 1, -5.5};
                linesVertices[23] = new double[] { 1.5, -5};
                linesVertices[24] = new double[] { 1.5, -5};
                linesVertices[25] = new double[] { 1, -4.5};
                linesVertices[26] = new double[] { 1, -4.5};
                linesVertices[27] = new double[] { 0.5, -5 };
                linesVertices[28] = new double[] { -1, -7};
                linesVertices[29] = new double[] { -1, -9};
                linesVertices[30] = new double[] { -1, -8};
                linesVertices[31] = new double[] { 1, -8};
                linesVertices[32] = new double[] { 0, -9};
                linesVertices[33] = new double[] { -1, -8};
                linesVertices[34] = new double[] { -1, -8};
                linesVertices[35] = new double[] { 0, -7 };
            }
        }
        /// <summary>
        /// Entries 0-27 match Video; the extra mark mirrors VideoStart's, with the bar at x=+1 and
        /// the two strokes meeting at (1,-8).
        /// </summary>
        public class VideoEnd : EventSymbol
        {
            public override string ToString()
            {
                return "Video_End";
            }


            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[36][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { +0, -4};
                linesVertices[2] = new double[] { +0, -4};
                linesVertices[3] = new double[] { -2, -4};
                linesVertices[4] = new double[] { -2, -4};
                linesVertices[5] = new double[] { -2, -6};
                linesVertices[6] = new double[] { -2, -6};
                linesVertices[7] = new double[] { 2, -6};
                linesVertices[8] = new double[] { 2, -6};
                linesVertices[9] = new double[] { 2, -4};
                linesVertices[10] = new double[] { 2, -4};
                linesVertices[11] = new double[] { 0, -4 };
                linesVertices[12] = new double[] { -1.5, -5};
                linesVertices[13] = new double[] { -1, -5.5};
                linesVertices[14] = new double[] { -1, -5.5};
                linesVertices[15] = new double[] { -0.5, -5};
                linesVertices[16] = new double[] { -0.5, -5};
                linesVertices[17] = new double[] { -1, -4.5};
                linesVertices[18] = new double[] { -1, -4.5};
                linesVertices[19] = new double[] { -1.5, -5};
                linesVertices[20] = new double[] { 0.5, -5};
                linesVertices[21] = new double[] { 1, -5.5};
                linesVertices[22] = new double[] { 1, -5.5};
                linesVertices[23] = new double[] { 1.5, -5};
                linesVertices[24] = new double[] { 1.5, -5};
                linesVertices[25] = new double[] { 1, -4.5};
                linesVertices[26] = new double[] { 1, -4.5};
                linesVertices[27] = new double[] { 0.5, -5 };
                linesVertices[28] = new double[] { +1, -7};
                linesVertices[29] = new double[] { +1, -9};
                linesVertices[30] = new double[] { -1, -8};
                linesVertices[31] = new double[] { +1, -8};
                linesVertices[32] = new double[] { +0, -9};
                linesVertices[33] = new double[] { +1, -8};
                linesVertices[34] = new double[] { +1, -8};
                linesVertices[35] = new double[] { +0, -7 };
            }
        }
        /// <summary>
        /// Stem plus two parallel diagonals on y=x-5 and y=x-7, and a third line on y=-x-6 that is
        /// cut between them. Solving y=-x-6 with y=x-5 gives (-0.5,-5.5), and with y=x-7 gives
        /// (0.5,-6.5), which are the inner endpoints of entries 6-9.
        /// </summary>
        public class Crossing : EventSymbol
        {
            /// <summary>
            /// Crossing is also what getSymbol returns for a null or empty label.
            /// </summary>
            public override string ToString()
            {
                return "Crossing";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[10][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { 0, -4};
                linesVertices[2] = new double[] { -2, -7};
                linesVertices[3] = new double[] { 1, -4};
                linesVertices[4] = new double[] { -1, -8};
                linesVertices[5] = new double[] { 2, -5};
                linesVertices[6] = new double[] { -2, -4};
                linesVertices[7] = new double[] { -0.5, -5.5};
                linesVertices[8] = new double[] { 0.5, -6.5};
                linesVertices[9] = new double[] { 2, -8};
            }
        }
        /// <summary>
        /// A single segment from the anchor to (0,-8), with no head shape.
        /// </summary>
        public class Pin : EventSymbol
        {
            public override string ToString()
            {
                return "Pin";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[2][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { 0, -8};
            }
        }
        /// <summary>
        /// Stem to (0,-4) and a diamond through (-2,-6), (0,-8) and (2,-6).
        /// </summary>
        public class Diamond : EventSymbol
        {
            public override string ToString()
            {
                return "Diamond";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[10][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { 0, -4};
                linesVertices[2] = new double[] { 0, -4};
                linesVertices[3] = new double[] { -2, -6};
                linesVertices[4] = new double[] { -2, -6};
                linesVertices[5] = new double[] { 0, -8};
                linesVertices[6] = new double[] { 0, -8};
                linesVertices[7] = new double[] { 2, -6};
                linesVertices[8] = new double[] { 2, -6};
                linesVertices[9] = new double[] { 0, -4 };
            }
        }
        /// <summary>
        /// Triangle with its apex on the stem end at (0,-4) and a 4-unit base along y=-8.
        /// </summary>
        public class Triontip : EventSymbol
        {
            public override string ToString()
            {
                return "Triontip";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[8][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] {+0, -4};
                linesVertices[2] = new double[] {+0, -4};
                linesVertices[3] = new double[] {-2,-8};
                linesVertices[4] = new double[] {-2, -8};
                linesVertices[5] = new double[] {+2, -8};
                linesVertices[6] = new double[] {+2, -8};
                linesVertices[7] = new double[] {+0, -4 };
            }
        }
        /// <summary>
        /// Inverted relative to Triontip: a 4-unit top edge on y=-4 through the stem end, with the
        /// apex at (0,-8).
        /// </summary>
        public class Triangle : EventSymbol
        {
            public override string ToString()
            {
                return "Triangle";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[10][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] {+0, -4};
                linesVertices[2] = new double[] {+0, -4};
                linesVertices[3] = new double[] {-2,-4};
                linesVertices[4] = new double[] {-2, -4};
                linesVertices[5] = new double[] {+0, -8};
                linesVertices[6] = new double[] {+0, -8};
                linesVertices[7] = new double[] {+2, -4};
                linesVertices[8] = new double[] {+2, -4};
                linesVertices[9] = new double[] {+0, -4 };
            }
        }
        /// <summary>
        /// 4x4 square spanning x -2..2 and y -4..-8, entered and left at the stem end (0,-4) in the
        /// middle of its top edge.
        /// </summary>
        public class Square : EventSymbol
        {
            public override string ToString()
            {
                return "Square";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[12][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] {+0, -4};
                linesVertices[2] = new double[] {+0, -4};
                linesVertices[3] = new double[] {-2, -4};
                linesVertices[4] = new double[] {-2, -4};
                linesVertices[5] = new double[] {-2, -8};
                linesVertices[6] = new double[] {-2, -8};
                linesVertices[7] = new double[] {+2, -8};
                linesVertices[8] = new double[] {+2, -8};
                linesVertices[9] = new double[] {+2, -4};
                linesVertices[10] = new double[] {+2, -4};
                linesVertices[11] = new double[] {+0, -4 };
            }
        }
        /// <summary>
        /// Two triangles meeting at the stem end (0,-4); their outer edges run from y -3 to -6, so
        /// the top corners sit above the end of the stem.
        /// </summary>
        public class Butterfly : EventSymbol
        {
            public override string ToString()
            {
                return "Butterfly";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[14][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { +0, -4};
                linesVertices[2] = new double[] { +0, -4};
                linesVertices[3] = new double[] { -2, -3};
                linesVertices[4] = new double[] { -2, -3};
                linesVertices[5] = new double[] { -2, -6};
                linesVertices[6] = new double[] { -2, -6};
                linesVertices[7] = new double[] { +0, -4};
                linesVertices[8] = new double[] { +0, -4};
                linesVertices[9] = new double[] { +2, -6};
                linesVertices[10] = new double[] { +2, -6};
                linesVertices[11] = new double[] { +2, -3};
                linesVertices[12] = new double[] { +2, -3};
                linesVertices[13] = new double[] { +0, -4 };
            }
        }
        /// <summary>
        /// Regular hexagon with flat top and bottom edges, centred at (0,-6) and spanning y -4 to
        /// -8 like the other closed shapes.
        /// </summary>
        public class Hexagon : EventSymbol
        {
            public override string ToString()
            {
                return "Hexagon";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                // 2 / sin 60° = 4/√3 ≈ 2.309, chosen so the half-height r_out·sin 60° is exactly
                // 2.
                double r_out = 2.0 / Math.Sin(Math.PI / 3.0);
                // Half of r_out, ≈1.155, so the top and bottom edges are 2·r_in = r_out long, the
                // side length of a regular hexagon with circumradius r_out.
                double r_in = r_out / 2.0;
                // cos 60° is 0.5, so x_out = 0.5·r_out + 0.5·r_out = r_out ≈ 2.309: the side
                // corners on the centre line y=-6.
                double x_out = Math.Cos(Math.PI / 3.0) * r_out + r_out * 0.5;
                linesVertices = new double[16][];
                linesVertices[0] = new double[] { 0, 0};
                linesVertices[1] = new double[] { +0, -4};
                linesVertices[2] = new double[] { +0, -4};
                linesVertices[3] = new double[] { -r_in, -4 };
                linesVertices[4] = new double[] { -r_in, -4 };
                linesVertices[5] = new double[] { -x_out, -6 };
                linesVertices[6] = new double[] { -x_out, -6 };
                linesVertices[7] = new double[] { -r_in, -8 };
                linesVertices[8] = new double[] { -r_in, -8 };
                linesVertices[9] = new double[] { +r_in, -8 };
                linesVertices[10] = new double[] { +r_in, -8 };
                linesVertices[11] = new double[] { +x_out, -6 };
                linesVertices[12] = new double[] { +x_out, -6 };
                linesVertices[13] = new double[] { +r_in, -4 };
                linesVertices[14] = new double[] { +r_in, -4 };
                linesVertices[15] = new double[] { +0, -4 };
                        
           }



        }
        /// <summary>
        /// The stem sits at entries 6-7 here rather than first. The rest is a right triangle with
        /// corners (-1,-4), (2,-7) and (2,-4), plus two short ticks, (-2,-5)-(0,-5) and
        /// (-2,-4)-(-1,-4), on its left.
        /// </summary>
        public class BurialStart : EventSymbol
        {
            public override string ToString()
            {
                return "Burial_Start";
            }
            protected override void CreateEventSymbolLinesVertices()
            { 
                linesVertices = new double[12][];
                linesVertices[0] = new double[] { -1, -4 };
                linesVertices[1] = new double[] { +2, -7 };
                linesVertices[2] = new double[] { +2, -7 };
                linesVertices[3] = new double[] { +2, -4 };
                linesVertices[4] = new double[] { +2, -4 };
                linesVertices[5] = new double[] { -1, -4 };
                linesVertices[6] = new double[] { 0, 0};
                linesVertices[7] = new double[] { +0, -4};
                linesVertices[8] = new double[] { -2, -5};
                linesVertices[9] = new double[] { +0, -5};
                linesVertices[10] = new double[] { -2, -4 };
                linesVertices[11] = new double[] { -1, -4 };
            }

        }
        /// <summary>
        /// Left-right mirror of BurialStart: a triangle (-2,-4), (-2,-7), (1,-4) with ticks
        /// (0,-5)-(2,-5) and (1,-4)-(2,-4) on the right.
        /// </summary>
        public class BurialEnd : EventSymbol
        {
            public override string ToString()
            {
                return "Burial_End";
            }
            protected override void CreateEventSymbolLinesVertices()
            { 
                linesVertices = new double[12][];
                linesVertices[ 0] = new double[] { -2, -4 };
                linesVertices[ 1] = new double[] { -2, -7 };
                linesVertices[ 2] = new double[] { -2, -7 };
                linesVertices[ 3] = new double[] { +1, -4 };
                linesVertices[ 4] = new double[] { +1, -4 };
                linesVertices[ 5] = new double[] { -2, -4 };
                linesVertices[ 6] = new double[] { 0, 0};
                linesVertices[ 7] = new double[] { +0, -4 };
                linesVertices[ 8] = new double[] { +0, -5 };
                linesVertices[ 9] = new double[] { +2, -5 };
                linesVertices[10] = new double[] { +1, -4 };
                linesVertices[11] = new double[] { +2, -4 };
            }
        }
        /// <summary>
        /// Same triangle as BurialEnd, with two strokes at y=-6 from x -1 to 2 and at y=-5 from x 0
        /// to 2.
        /// </summary>
        public class FreespanStart : EventSymbol
        {
            public override string ToString()
            {
                return "Freespan_Start";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[12][];
                linesVertices[0] = new double[] { -2, -4 };
                linesVertices[1] = new double[] { -2, -7 };
                linesVertices[2] = new double[] { -2, -7 };
                linesVertices[3] = new double[] { +1, -4 };
                linesVertices[4] = new double[] { +1, -4 };
                linesVertices[5] = new double[] { -2, -4 };
                linesVertices[6] = new double[] { 0, 0};
                linesVertices[7] = new double[] { +0, -4 };
                linesVertices[8] = new double[] { -1, -6 };
                linesVertices[9] = new double[] { +2, -6 };
                linesVertices[10] = new double[] { +0, -5 };
                linesVertices[11] = new double[] { +2, -5 };
            }

        }
        /// <summary>
        /// Same triangle as BurialStart, with strokes (-2,-6)-(1,-6) and (-2,-5)-(0,-5), mirroring
        /// FreespanStart.
        /// </summary>
        public class FreespanEnd : EventSymbol
        {

            public override string ToString()
            {
                return "Freespan_End";
            }
            protected override void CreateEventSymbolLinesVertices()
            {
                linesVertices = new double[12][];
                linesVertices[0] = new double[] { -1, -4 };
                linesVertices[1] = new double[] { +2, -7 };
                linesVertices[2] = new double[] { +2, -7 };
                linesVertices[3] = new double[] { +2, -4 };
                linesVertices[4] = new double[] { +2, -4 };
                linesVertices[5] = new double[] { -1, -4 };
                linesVertices[6] = new double[] { 0, 0};
                linesVertices[7] = new double[] { +0, -4 };
                linesVertices[8] = new double[] { -2, -6 };
                linesVertices[9] = new double[] { +1, -6 };
                linesVertices[10] = new double[] { -2, -5 };
                linesVertices[11] = new double[] { +0, -5 };


            }
        }
        /// <summary>
        /// Resolves a label in stages: null or empty gives Crossing; then an exact case-insensitive
        /// match on ToString; then substring rules in the order burial, cross, video; and finally
        /// the first registered symbol. Example: "Burial Begin" has no exact match but contains
        /// "buri" and "beg", so it returns BurialStart.
        /// </summary>
        internal static EventSymbol getSymbol(string s)
        {
            if (String.IsNullOrEmpty(s))
                return getSymbols().OfType<Crossing>().First();
            s = s.ToLower();
            foreach (EventSymbol t in getSymbols())
            {
                if (t.ToString().ToLower() == s)
                    return t;
            }
            // A burial label with neither start/beg nor end falls through to the later checks, so
            // "burial crossing" ends as Crossing and "buried" ends as Diamond.
            if (s.Contains("buri"))
            {
                // start/beg is tested before end, so "burial start to end" yields BurialStart.
                if (s.Contains("start") || s.Contains("beg"))
                {
                    foreach (EventSymbol t in getSymbols())
                    {
                        if (t is BurialStart)
                            return t;
                    }
                }
                if (s.Contains("end"))
                {
                    foreach (EventSymbol t in getSymbols())
                    {
                        if (t is BurialEnd)
                            return t;
                    }
                }
            }
            if (s.Contains("cross"))
            {
                foreach (EventSymbol t in getSymbols())
                {
                    if (t is Crossing)
                        return t;
                }
            }
            // Only plain Video comes from this rule, so "video start" with a space misses the
            // exact "video_start" match and returns Video, not VideoStart.
            if (s.Contains("video"))
            {
                foreach (EventSymbol t in getSymbols())
                {
                    if (t is Video)
                        return t;
                }
            }

            // No substring rule covers freespan, pin or the plain shapes, so "freespan start" with
            // a space returns Diamond.
            return getSymbols()[0];
        }

        /// <summary>
        /// Sends each stored point (x, y) as (x·t, 0, y·t) between BeginLines and End, so t scales
        /// the symbol evenly in the plane of the first and third axes; with t=2, Diamond's bottom
        /// point (0,-8) is sent as (0,0,-16).
        /// </summary>
        public void Draw(double t)
        {
            eGl.BeginLines();
            foreach (var v in linesVertices)
            { eGl.glVertex(v[0] * t, 0, v[1] * t); }
            eGl.End();
        }
    }
}
