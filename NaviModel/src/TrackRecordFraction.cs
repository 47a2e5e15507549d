/*
 * Plain holder of two integer indices, a fraction and a TrackLine with no logic of its own; the
 * parameterless constructor leaves the numbers at zero and the line null.
 */
using NaviModel.Runline;

namespace NaviModel {

    public class TrackRecordFraction {

        public int i0;
        public int i1;
        public double dFraction;
        public TrackLine line;

        public TrackRecordFraction() {
        }

        public TrackRecordFraction(int i0, int i1, double dFraction, TrackLine line) {
            this.i0 = i0;
            this.i1 = i1;
            this.dFraction = dFraction;
            this.line = line;
        }
    }
}
