/*
 * Holds several separate geometry and numeric helpers: a fixed-capacity ring buffer, statistics
 * that compare two 3D point clouds, a complex number type with a radix-2 FFT, cone mesh and volume
 * helpers, an angle unwrapper and a 2D affine grid transform. The ring buffer keeps its items in
 * one array addressed by start, end and size. Its pushes, pops and index lookups go through the
 * wrapping helpers Increment, Decrement and InternalIndex. The point cloud comparison computes its
 * statistics once in the constructor, and the threshold checks compare against those cached
 * values. FFT and IFFT each build a twiddle table and pass it to one shared butterfly routine.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Fixed-capacity ring buffer that overwrites from the opposite end when a push arrives on a
    /// full buffer. Items live in buffer from slot start onward and wrap past the last slot to slot
    /// 0. end is the slot just past the back item. start equals end both when the buffer is empty
    /// and when it is full, so size is what tells the two apart.
    /// </summary>
    public class CircularBufferAdvanced<T> : IEnumerable<T>
    {
        /// <summary>
        /// Backing store. Its length is the capacity and does not change after construction.
        /// </summary>
        private readonly T[] buffer;

        /// <summary>
        /// Slot of the front item.
        /// </summary>
        private int start;

        /// <summary>
        /// Slot where the next PushBack writes, one past the back item; wraps to 0.
        /// </summary>
        private int end;

        /// <summary>
        /// Count of stored items, from 0 to Capacity.
        /// </summary>
        private int size;

        public bool IsFull => Size == Capacity;

        public bool IsEmpty => Size == 0;

        public int Capacity => buffer.Length;

        public int Size => size;

        /// <summary>
        /// The index is logical, counted from the front item, and InternalIndex turns it into a
        /// slot. For example, with capacity 5 and start 3, index 3 maps to slot 1.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (IsEmpty)
                {
                    throw new IndexOutOfRangeException(string.Format("Cannot access index {0}. Buffer is empty.", index));
                }
                if (index >= size)
                {
                    throw new IndexOutOfRangeException(string.Format("Cannot acces index {0}. Buffer size is {1}.", index, size));
                }
                int slot = InternalIndex(index);
                return buffer[slot];
            }
            set
            {
                if (IsEmpty)
                {
                    throw new IndexOutOfRangeException(string.Format("Cannot access index {0}. Buffer is empty.", index));
                }
                if (index >= size)
                {
                    throw new IndexOutOfRangeException(string.Format("Cannot acces index {0}. Buffer size is {1}.", index, size));
                }
                int slot = InternalIndex(index);
                buffer[slot] = value;
            }
        }

        /// <summary>
        /// Creates an empty buffer of the given capacity by passing a zero-length item array to the
        /// other constructor.
        /// </summary>
        public CircularBufferAdvanced(int capacity)
            : this(capacity, new T[0])
        {
        }

        /// <summary>
        /// Copies items into slots 0 onward, so items[0] becomes the front. end wraps to 0 when the
        /// items fill the buffer. For example, capacity 4 with 2 items gives start 0 and end 2;
        /// with 4 items it gives start 0 and end 0.
        /// </summary>
        public CircularBufferAdvanced(int capacity, T[] items)
        {
            if (capacity < 1)
            {
                throw new ArgumentException("Circular buffer cannot have a negative or zero capacity.", "capacity");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (items.Length > capacity)
            {
                throw new ArgumentException("Too many items to fit in circular buffer", "items");
            }
            buffer = new T[capacity];
            Array.Copy(items, buffer, items.Length);
            size = items.Length;
            start = 0;
            end = ((size != capacity) ? size : 0);
        }

        public T Front()
        {
            ThrowIfEmpty("Cannot access an empty buffer.");
            return buffer[start];
        }

        /// <summary>
        /// Returns the raw array slot of the front item, not a logical index.
        /// </summary>
        public int FrontIndex()
        {
            return start;
        }

        public bool MoveFront()
        {
            return MoveFront(1);
        }

        /// <summary>
        /// Checks the target slot against the stored region, which has a different shape when the
        /// contents wrap (start &gt; end) and when they do not. On success, start moves forward
        /// amount slots, one at a time, through Increment. size and end are left as they are, and
        /// the slots passed over are not cleared.
        /// </summary>
        public bool MoveFront(int amount)
        {
            int newSlot = InternalIndex(amount);
            if (start > end)
            {
                if (newSlot > end && newSlot < start)
                {
                    return false;
                }
            }
            else if (newSlot >= end)
            {
                return false;
            }
            for (int i = 0; i < amount; i++)
            {
                Increment(ref start);
            }
            return true;
        }

        /// <summary>
        /// start is decremented before the IsFull check, and size is still the old count at that
        /// point, so IsFull means the buffer was already full before this push. In that case the
        /// slot just before start holds the back item: it is overwritten, end moves onto it, and
        /// size stays at Capacity. Example: a full [a,b,c] with start 0 gets start 2 after
        /// PushFront(x) and reads x, a, b.
        /// </summary>
        public void PushFront(T item)
        {
            Decrement(ref start);
            buffer[start] = item;
            if (IsFull)
            {
                end = start;
            }
            else
            {
                size++;
            }
        }

        /// <summary>
        /// Pushes in array order, so the last array item ends up at the front and the items read
        /// back reversed.
        /// </summary>
        public void PushFrontMultiple(T[] items)
        {
            foreach (T item in items)
            {
                PushFront(item);
            }
        }

        /// <summary>
        /// The vacated slot is reset to default(T) so the buffer stops holding the removed value.
        /// </summary>
        public T PopFront()
        {
            ThrowIfEmpty("Cannot take elements from an empty buffer.");
            T result = buffer[start];
            buffer[start] = default(T);
            Increment(ref start);
            size--;
            return result;
        }

        /// <summary>
        /// Items come out front first. If fewer than amountToPop items are stored, PopFront throws
        /// partway through, and the items popped so far are already gone.
        /// </summary>
        public T[] PopFrontMultiple(int amountToPop)
        {
            T[] popped = new T[amountToPop];
            for (int i = 0; i < amountToPop; i++)
            {
                popped[i] = PopFront();
            }
            return popped;
        }

        public T Back()
        {
            ThrowIfEmpty("Cannot access an empty buffer.");
            // end is one past the back item, so the back item is at end - 1, wrapping to the last
            // slot when end is 0.
            int slot = ((end != 0) ? end : Capacity) - 1;
            return buffer[slot];
        }

        /// <summary>
        /// Returns end, the slot after the back item, not the slot the back item is in.
        /// </summary>
        public int BackIndex()
        {
            return end;
        }

        public bool MoveBack()
        {
            return MoveBack(1);
        }

        /// <summary>
        /// After the range checks, steps start backward amount times through Decrement. size and
        /// end are not changed.
        /// </summary>
        public bool MoveBack(int amount)
        {
            int newSlot = InternalIndex(amount);
            if (start > end)
            {
                if (newSlot < end && newSlot < start)
                {
                    return false;
                }
                if (newSlot < end && newSlot > start)
                {
                    return false;
                }
            }
            for (int i = 0; i < amount; i++)
            {
                Decrement(ref start);
            }
            return true;
        }

        /// <summary>
        /// Writes at end and then advances it. IsFull reflects the count before this push, since
        /// size has not grown yet. When the buffer was already full, start follows end, so the
        /// oldest front item is dropped. Example: a full [a,b,c] with start 0 gets d in slot 0
        /// after PushBack(d); end and start both become 1, and it reads b, c, d.
        /// </summary>
        public void PushBack(T item)
        {
            buffer[end] = item;
            Increment(ref end);
            if (IsFull)
            {
                start = end;
            }
            else
            {
                size++;
            }
        }

        public void PushBackMultiple(T[] items)
        {
            foreach (T item in items)
            {
                PushBack(item);
            }
        }

        /// <summary>
        /// Steps end back onto the back item's slot and clears that slot. The removed value is not
        /// returned.
        /// </summary>
        public void PopBack()
        {
            ThrowIfEmpty("Cannot take elements from an empty buffer.");
            Decrement(ref end);
            buffer[end] = default(T);
            size--;
        }

        /// <summary>
        /// Derives the count from start and end rather than from size. When the contents do not
        /// wrap and the buffer is not full, the count is end - start. Otherwise it wraps: capacity
        /// 5, start 3 and end 1 give 5 - 3 + 1 = 3, and a full buffer with start == end gives
        /// Capacity.
        /// </summary>
        public int ElementsInBuffer()
        {
            if (start <= end && !IsFull)
            {
                return end - start;
            }
            return Capacity - start + end;
        }

        private void ThrowIfEmpty(string message = "Cannot access an empty buffer.")
        {
            if (IsEmpty)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// reference aliases index, so writing through it sets index to index + 1. Reaching
        /// Capacity then wraps index to 0.
        /// </summary>
        private void Increment(ref int index)
        {
            ref int reference = ref index;
            int next = index + 1;
            reference = next;
            if (next == Capacity)
            {
                index = 0;
            }
        }

        /// <summary>
        /// Wraps 0 to Capacity - 1, and otherwise subtracts one.
        /// </summary>
        private void Decrement(ref int index)
        {
            if (index == 0)
            {
                index = Capacity;
            }
            index--;
        }

        /// <summary>
        /// Subtracts Capacity at most once, so the slot is in range only while start + index is
        /// below twice Capacity.
        /// </summary>
        private int InternalIndex(int index)
        {
            int slot = start + index;
            if (slot >= Capacity)
            {
                slot -= Capacity;
            }
            return slot;
        }

        /// <summary>
        /// Takes the slice from the front item.
        /// </summary>
        public T[] Slice(int size)
        {
            return Slice(0, size);
        }

        /// <summary>
        /// Maps startIndex and startIndex + size to slots and checks both against the stored
        /// region, with separate rules for the wrapped (start &gt; end) and unwrapped layouts. In
        /// the wrapped case, a slice that would run past the last slot is copied in two runs: the
        /// part up to the array end, then the rest from slot 0.
        /// </summary>
        public T[] Slice(int startIndex, int size)
        {
            int startSlot = InternalIndex(startIndex);
            int endSlot = InternalIndex(startIndex + size);
            T[] result = new T[size];
            if (start > end)
            {
                if (startSlot < start && startSlot >= end)
                {
                    throw new IndexOutOfRangeException("Chosen start index is not within buffer.");
                }
                if (endSlot < start && endSlot > end)
                {
                    throw new IndexOutOfRangeException($"Cannot make slice of size {size} because the buffer only has space for {ElementsInBuffer()} more elements.");
                }
                if (startSlot + size < Capacity)
                {
                    Array.Copy(buffer, startSlot, result, 0, size);
                }
                else
                {
                    int firstLength = ((startSlot > start) ? ((startSlot + size > Capacity) ? (Capacity - startSlot) : size) : 0);
                    int length = ((endSlot < end) ? ((firstLength == 0) ? size : (size - firstLength)) : 0);
                    Array.Copy(buffer, startSlot, result, 0, firstLength);
                    Array.Copy(buffer, 0, result, firstLength, length);
                }
            }
            else
            {
                if (startSlot < start || startSlot > end)
                {
                    throw new IndexOutOfRangeException("Chosen start index is not within buffer.");
                }
                if (startSlot + size > end)
                {
                    throw new IndexOutOfRangeException($"Cannot make slice of size {size} because the buffer only has space for {ElementsInBuffer()} more elements.");
                }
                Array.Copy(buffer, startSlot, result, 0, size);
            }
            return result;
        }

        /// <summary>
        /// Concatenates the two segments, so result[0] is the front item and result[Size - 1] is
        /// the back item.
        /// </summary>
        public T[] ToArray()
        {
            T[] result = new T[Size];
            int destinationIndex = 0;
            ArraySegment<T>[] segments = new ArraySegment<T>[2]
            {
                ArrayOne(),
                ArrayTwo()
            };
            foreach (ArraySegment<T> arraySegment in segments)
            {
                Array.Copy(arraySegment.Array, arraySegment.Offset, result, destinationIndex, arraySegment.Count);
                destinationIndex += arraySegment.Count;
            }
            return result;
        }

        /// <summary>
        /// First run of items: from start up to end, or up to the array end when the contents wrap
        /// or fill the buffer. Example: capacity 5, start 3 and end 1 give slots 3 and 4 here and
        /// slot 0 in ArrayTwo. A full buffer with start == end splits into start..end-of-array plus
        /// 0..end, Capacity items in total.
        /// </summary>
        private ArraySegment<T> ArrayOne()
        {
            if (IsEmpty)
            {
                return EmptyArraySegment();
            }
            if (start < end)
            {
                return new ArraySegment<T>(buffer, start, end - start);
            }
            return new ArraySegment<T>(buffer, start, buffer.Length - start);
        }

        /// <summary>
        /// Second run, from slot 0 up to end. It is empty when the contents do not wrap.
        /// </summary>
        private ArraySegment<T> ArrayTwo()
        {
            if (IsEmpty)
            {
                return EmptyArraySegment();
            }
            if (start < end)
            {
                return new ArraySegment<T>(buffer, end, 0);
            }
            return new ArraySegment<T>(buffer, 0, end);
        }

        private ArraySegment<T> EmptyArraySegment()
        {
            return new ArraySegment<T>(new T[0]);
        }

        /// <summary>
        /// Yields lazily from the same two runs, front to back, so it reads buffer as it stands at
        /// each step.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            ArraySegment<T>[] arraySegments = new ArraySegment<T>[2]
            {
                ArrayOne(),
                ArrayTwo()
            };
            ArraySegment<T>[] segments = arraySegments;
            foreach (ArraySegment<T> arraySegment in segments)
            {
                for (int i = 0; i < arraySegment.Count; i++)
                {
                    yield return arraySegment.Array[arraySegment.Offset + i];
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Compares a target point cloud with a reference cloud by their mean points and per-axis
    /// spreads. All statistics are computed once in the constructor.
    /// IsAmountOfPointsWithinPercentage and the IsStdDev checks read the stored lists again at call
    /// time, so later changes to those lists affect those checks but not the cached values.
    /// </summary>
    public class ComparePointclouds
    {
        private EVector3D referenceMeanPoint_m;

        private EVector3D targetMeanPoint_m;

        private double meanDistance_m;

        /// <summary>
        /// Root-mean-square deviation of each cloud's coordinates about that cloud's own mean, per
        /// axis.
        /// </summary>
        private double stdDevXdim_ref_m;

        private double stdDevYdim_ref_m;

        private double stdDevZdim_ref_m;

        private double stdDevXdim_tar_m;

        private double stdDevYdim_tar_m;

        private double stdDevZdim_tar_m;

        private LinkedList<EVector3D> referencePC_m = new LinkedList<EVector3D>();

        private LinkedList<EVector3D> targetPC_m = new LinkedList<EVector3D>();

        public double MeanDistance_m => meanDistance_m;

        public EVector3D ReferenceMeanPoint_m => referenceMeanPoint_m;

        public EVector3D TargetMeanPoint_m => targetMeanPoint_m;

        public double StdDeviationXdim_ref_m => stdDevXdim_ref_m;

        public double StdDeviationYdim_ref_m => stdDevYdim_ref_m;

        public double StdDeviationZdim_ref_m => stdDevZdim_ref_m;

        public double StdDeviationXdim_tar_m => stdDevXdim_tar_m;

        public double StdDeviationYdim_tar_m => stdDevYdim_tar_m;

        public double StdDeviationZdim_tar_m => stdDevZdim_tar_m;

        /// <summary>
        /// Keeps the caller's lists rather than copies of them. An empty list makes the means and
        /// spreads NaN, since sums of 0.0 are divided by a zero count.
        /// </summary>
        public ComparePointclouds(LinkedList<EVector3D> referencePC_m, LinkedList<EVector3D> targetPC_m)
        {
            this.referencePC_m = referencePC_m;
            this.targetPC_m = targetPC_m;
            meanDistance_m = GetMeanDistance_m(referencePC_m, targetPC_m);
            referenceMeanPoint_m = GetMeanPoint(referencePC_m);
            targetMeanPoint_m = GetMeanPoint(targetPC_m);
            stdDevXdim_ref_m = GetStdDeviationAgainstTarget_m((from val in referencePC_m
                                                               select val.X).ToList(), referenceMeanPoint_m.X);
            stdDevYdim_ref_m = GetStdDeviationAgainstTarget_m((from val in referencePC_m
                                                               select val.Y).ToList(), referenceMeanPoint_m.Y);
            stdDevZdim_ref_m = GetStdDeviationAgainstTarget_m((from val in referencePC_m
                                                               select val.Z).ToList(), referenceMeanPoint_m.Z);
            stdDevXdim_tar_m = GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                               select val.X).ToList(), targetMeanPoint_m.X);
            stdDevYdim_tar_m = GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                               select val.Y).ToList(), targetMeanPoint_m.Y);
            stdDevZdim_tar_m = GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                               select val.Z).ToList(), targetMeanPoint_m.Z);
        }

        /// <summary>
        /// percentage is compared with a fraction of the reference count. For example, 100
        /// reference points and 95 target points give 5 / 100 = 0.05, which passes for 0.05. The
        /// division is done in float, and an empty reference list gives infinity or NaN, both of
        /// which fail the test.
        /// </summary>
        public bool IsAmountOfPointsWithinPercentage(double percentage)
        {
            if ((float)Math.Abs(referencePC_m.Count - targetPC_m.Count) / (float)referencePC_m.Count <= percentage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// meanDistance_m is the distance between the two mean points, not an average of
        /// point-to-point distances.
        /// </summary>
        public bool IsMeanDistanceWithinThreshold(double threshold_m)
        {
            if (meanDistance_m <= threshold_m)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Measures the target's X spread about the reference mean, not about its own mean, so a
        /// shift of the target mean also raises it. Example: reference X {0, 2} has mean 1 and
        /// spread 1; target X {1, 3} about 1 gives √2 ≈ 1.414, a difference of about 0.414.
        /// </summary>
        public bool IsStdDevXdimWithinThreshold(double threshold_m)
        {
            if (Math.Abs(GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                         select val.X).ToList(), referenceMeanPoint_m.X) - stdDevXdim_ref_m) <= threshold_m)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the X version, on the Y coordinate.
        /// </summary>
        public bool IsStdDevYdimWithinThreshold(double threshold_m)
        {
            if (Math.Abs(GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                         select val.Y).ToList(), referenceMeanPoint_m.Y) - stdDevYdim_ref_m) <= threshold_m)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the X version, on the Z coordinate.
        /// </summary>
        public bool IsStdDevZdimWithinThreshold(double threshold_m)
        {
            if (Math.Abs(GetStdDeviationAgainstTarget_m((from val in targetPC_m
                                                         select val.Z).ToList(), referenceMeanPoint_m.Z) - stdDevZdim_ref_m) <= threshold_m)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Population form: divides the summed squares by Count, not by Count - 1. Example: values
        /// {0, 2} about 1 give √((1 + 1) / 2) = 1.
        /// </summary>
        public static double GetStdDeviationAgainstTarget_m(List<double> values_m, double target_m)
        {
            double sumSquares = 0.0;
            foreach (double item in values_m)
            {
                sumSquares += (item - target_m) * (item - target_m);
            }
            sumSquares /= (double)values_m.Count;
            return Math.Sqrt(sumSquares);
        }

        /// <summary>
        /// Recomputes both mean points, which takes one full pass over each list.
        /// </summary>
        public static double GetMeanDistance_m(LinkedList<EVector3D> referencePC_m, LinkedList<EVector3D> targetPC_m)
        {
            EVector3D referenceMean = GetMeanPoint(referencePC_m);
            EVector3D targetMean = GetMeanPoint(targetPC_m);
            return referenceMean.Distance(targetMean);
        }

        /// <summary>
        /// Component-wise average. The divisor is the list's Count, so an empty list yields NaN
        /// components.
        /// </summary>
        public static EVector3D GetMeanPoint(LinkedList<EVector3D> points)
        {
            double sumX = 0.0;
            double sumY = 0.0;
            double sumZ = 0.0;
            foreach (EVector3D point in points)
            {
                sumX += point.X;
                sumY += point.Y;
                sumZ += point.Z;
            }
            sumX /= (double)points.Count;
            sumY /= (double)points.Count;
            sumZ /= (double)points.Count;
            return new EVector3D(sumX, sumY, sumZ);
        }
    }
}
namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Mutable complex number with public real part R and imaginary part I. The arithmetic
    /// operators return new instances and leave their operands unchanged.
    /// </summary>
    public class Complex
    {
        public double R;

        public double I;

        /// <summary>
        /// Prints the imaginary part's sign separately from its magnitude. For example, R 1 and I
        /// -2 give "1 -2 i", and I 2 gives "1 +2 i".
        /// </summary>
        public override string ToString()
        {
            string result = R.ToString() + " ";
            double imag = I;
            if (imag < 0.0)
            {
                result += "-";
                imag = 0.0 - imag;
            }
            else
            {
                result += "+";
            }
            return result + imag + " i";
        }

        private double _R => R;

        private double _I => I;

        /// <summary>
        /// Returns a new instance on each access, so changing one does not affect later uses.
        /// </summary>
        public static Complex i => new Complex(0.0, 1.0);

        public double Length => Math.Sqrt(R * R + I * I);

        /// <summary>
        /// Atan2 gives the argument in radians, in the range -π to π.
        /// </summary>
        public double Angle => Math.Atan2(I, R);

        public Complex()
        {
        }

        public Complex(Complex c)
        {
            R = c.R;
            I = c.I;
        }

        public Complex(double r, double i)
        {
            R = r;
            I = i;
        }

        /// <summary>
        /// Gives the same result as C().
        /// </summary>
        public Complex Conj()
        {
            return new Complex(R, 0.0 - I);
        }

        /// <summary>
        /// Unit complex number at angle i radians: cos i + i·sin i.
        /// </summary>
        public static Complex ExpI(double i)
        {
            return new Complex(Math.Cos(i), Math.Sin(i));
        }

        /// <summary>
        /// Computes e^R·(cos I + i sin I).
        /// </summary>
        public static Complex Exp(Complex c)
        {
            return new Complex(Math.Exp(c.R) * Math.Cos(c.I), Math.Exp(c.R) * Math.Sin(c.I));
        }

        public Complex C()
        {
            return new Complex(R, 0.0 - I);
        }

        public static Complex operator +(Complex c1, double d)
        {
            return new Complex(c1.R + d, c1.I);
        }

        public static Complex operator +(double d, Complex c1)
        {
            return new Complex(c1.R + d, c1.I);
        }

        public static Complex operator +(Complex c1, Complex c2)
        {
            return new Complex(c1.R + c2.R, c1.I + c2.I);
        }

        public static Complex operator -(Complex c1, Complex c2)
        {
            return new Complex(c1.R - c2.R, c1.I - c2.I);
        }

        public static Complex operator *(Complex c1, Complex c2)
        {
            return new Complex(c1.R * c2.R - c1.I * c2.I, c1.R * c2.I + c2.R * c1.I);
        }

        public static Complex operator *(Complex c1, double d)
        {
            return new Complex(c1.R * d, c1.I * d);
        }

        public static Complex operator *(double d, Complex c1)
        {
            return new Complex(c1.R * d, c1.I * d);
        }

        /// <summary>
        /// Multiplies numerator and denominator by the conjugate of c2. c2·conj(c2) is the real
        /// |c2|², so only its R is used. Example: (1 + 2i) / (1 + i) gives (3 + i) / 2 = 1.5 +
        /// 0.5i. A zero c2 divides by 0.0 and gives non-finite parts.
        /// </summary>
        public static Complex operator /(Complex c1, Complex c2)
        {
            Complex conjugate = c2.Conj();
            Complex numerator = c1 * conjugate;
            conjugate *= c2;
            return numerator / conjugate.R;
        }

        public static Complex operator /(Complex c1, double d)
        {
            return new Complex(c1.R / d, c1.I / d);
        }

        /// <summary>
        /// Treats d as d + 0i and reuses complex division.
        /// </summary>
        public static Complex operator /(double d, Complex c1)
        {
            return new Complex(d, 0.0) / c1;
        }
    }
    /// <summary>
    /// Fast Fourier transform on Complex arrays whose length is a power of two, built from a
    /// twiddle table and the shared butterfly routine fft_int.
    /// </summary>
    public class ComplexMath
    {
        /// <summary>
        /// Reverses the lowest bits bits of i. Example: i = 6 (110) with bits 3 gives 3 (011).
        /// </summary>
        public static int bitrev(int i, int bits)
        {
            int reversed = 0;
            while (bits > 0)
            {
                reversed <<= 1;
                if ((i & 1) != 0)
                {
                    reversed++;
                }
                i >>= 1;
                bits--;
            }
            return reversed;
        }

        /// <summary>
        /// Twiddle k is e^(−2πik/N) for k below N/2. The negative exponent gives the forward
        /// transform.
        /// </summary>
        public static Complex[] FFT(Complex[] c)
        {
            Complex[] twiddles = new Complex[c.Length / 2];
            for (int i = 0; i < twiddles.Length; i++)
            {
                twiddles[i] = Complex.ExpI(0.0 - Math.PI * (2.0 * (double)i / (double)c.Length));
            }
            return fft_int(c, twiddles);
        }

        /// <summary>
        /// Works like the Complex overload after turning each real sample into a Complex with a
        /// zero imaginary part.
        /// </summary>
        public static Complex[] FFT(double[] data)
        {
            Complex[] twiddles = new Complex[data.Length / 2];
            Complex[] input = new Complex[data.Length];
            for (int i = 0; i < twiddles.Length; i++)
            {
                twiddles[i] = Complex.ExpI(0.0 - Math.PI * (2.0 * (double)i / (double)data.Length));
            }
            for (int i = 0; i < data.Length; i++)
            {
                input[i] = new Complex(data[i], 0.0);
            }
            return fft_int(input, twiddles);
        }

        /// <summary>
        /// Uses positive-exponent twiddles, then scales every output by 1/N, so IFFT(FFT(x))
        /// returns x up to rounding. The scaling changes only the array returned by fft_int, not
        /// the caller's array.
        /// </summary>
        public static Complex[] IFFT(Complex[] c)
        {
            Complex[] twiddles = new Complex[c.Length / 2];
            for (int i = 0; i < twiddles.Length; i++)
            {
                twiddles[i] = Complex.ExpI(Math.PI * (2.0 * (double)i / (double)c.Length));
            }
            c = fft_int(c, twiddles);
            double scale = 1.0 / (double)c.Length;
            for (int i = 0; i < c.Length; i++)
            {
                c[i] *= scale;
            }
            return c;
        }

        /// <summary>
        /// Radix-2 decimation-in-frequency butterflies on a copy of c, so the caller's array is
        /// left unchanged. The length is expected to be a power of two. stages ends as log2(N), for
        /// example 3 for N = 8.
        /// </summary>
        private static Complex[] fft_int(Complex[] c, Complex[] W)
        {
            Complex[] work = new Complex[c.Length];
            int stages = 0;
            int n = c.Length;
            while (n > 1)
            {
                n >>= 1;
                stages++;
            }
            for (int i = 0; i < c.Length; i++)
            {
                work[i] = new Complex(c[i]);
            }
            // blocks is the number of blocks per stage and halfWidth the half-block width. For N = 8 they
            // go (1,4), (2,2), (4,1). Stepping twiddleIndex by blocks picks every blocks-th twiddle for the
            // shorter blocks.
            int blocks = 1;
            int halfWidth = c.Length / 2;
            for (int i = 0; i < stages; i++)
            {
                int pos = 0;
                for (int j = 0; j < blocks; j++)
                {
                    int twiddleIndex = 0;
                    for (int k = 0; k < halfWidth; k++)
                    {
                        // Butterfly: the top slot gets a + b, and the bottom slot gets (a −
                        // b)·W[twiddleIndex].
                        double otherR = work[pos + halfWidth].R;
                        double otherI = work[pos + halfWidth].I;
                        double r = work[pos].R;
                        double i2 = work[pos].I;
                        work[pos].R = r + otherR;
                        work[pos].I = i2 + otherI;
                        r -= otherR;
                        i2 -= otherI;
                        work[pos + halfWidth].R = r * W[twiddleIndex].R - i2 * W[twiddleIndex].I;
                        work[pos + halfWidth].I = r * W[twiddleIndex].I + i2 * W[twiddleIndex].R;
                        twiddleIndex += blocks;
                        pos++;
                    }
                    // Skips the bottom half that was just written, moving pos to the start of the
                    // next block.
                    pos += halfWidth;
                }
                blocks <<= 1;
                halfWidth >>= 1;
            }
            // The butterflies leave outputs in bit-reversed order, so reading work at bitrev(i)
            // restores natural order. For N = 8, result[1] is work[4].
            Complex[] reordered = new Complex[c.Length];
            for (int i = 0; i < c.Length; i++)
            {
                reordered[i] = work[bitrev(i, stages)];
            }
            return reordered;
        }
    }
    /// <summary>
    /// Builds cone side meshes and relates side angle, radius, height and volume. The side angle is
    /// measured from the cone axis, since the radius is tan(angle)·height.
    /// </summary>
    public class Cone
    {
        /// <summary>
        /// Converts the angle to radians for Math.Tan. For example, 45° and height 2 give radius 2.
        /// </summary>
        public static Triangulator TinFromSideAngleAndHeight(EVector3D top, double coneSideAngle_deg, double height)
        {
            double radius = Math.Tan(coneSideAngle_deg * Math.PI / 180.0) * height;
            return TinFromHeightAndRadius(top, height, radius);
        }

        /// <summary>
        /// The apex is vertex 0 and 100 rim points follow. Each rim point comes from rotating u =
        /// (radius, 0, height) with v = (0, 0, 1) as the second argument and adding the result to
        /// top. The angle passed goes from 0 to 356.4 in steps of 3.6. The triangles form a fan
        /// from the apex, with the last one closing back to vertex 1; there is no base cap.
        /// </summary>
        public static Triangulator TinFromHeightAndRadius(EVector3D top, double height, double radius)
        {
            EVector3D u = new EVector3D(radius, 0.0, height);
            EVector3D v = new EVector3D(0.0, 0.0, 1.0);
            List<EVector3D> vertices = new List<EVector3D>();
            vertices.Add(top);
            int segmentCount = 100;
            for (int i = 0; i < segmentCount; i++)
            {
                EVector3D u2 = u.rotate(360.0 * (double)i / (double)segmentCount, v);
                EVector3D item = top + u2;
                vertices.Add(item);
            }
            List<int[]> triangles = new List<int[]>(segmentCount);
            for (int j = 0; j < segmentCount; j++)
            {
                triangles.Add(new int[3] { 0, 1 + j, 1 + (j + 1) % segmentCount });
            }
            return Triangulator.fromTriangles(vertices, triangles);
        }

        /// <summary>
        /// Computes V = πr²h/3.
        /// </summary>
        public static double calculateVolume(double h, double r)
        {
            return h * r * r * Math.PI / 3.0;
        }

        /// <summary>
        /// Inverts calculateVolume using h = r / tan(angle): V = πr³ / (3 tan), which gives r = (3V
        /// tan / π)^(1/3). Example: 45° and volume π/3 give r = 1 and h = 1. An angle of 0 makes
        /// tan zero, so r is 0 and h is 0/0, which is NaN.
        /// </summary>
        public static void getRadiusAndHeightFromAngleAndVolume(double coneSideAngle_deg, double volume, out double r, out double h)
        {
            double tanAngle = Math.Tan(coneSideAngle_deg * Math.PI / 180.0);
            r = Math.Pow(3.0 * volume * tanAngle / Math.PI, 1.0 / 3.0);
            h = r / tanAngle;
        }
    }
    /// <summary>
    /// Unwraps a sequence of angles in degrees into a continuous value, adding or removing whole
    /// turns whenever consecutive inputs jump by more than 180.
    /// </summary>
    public class ContinuousAngle
    {
        /// <summary>
        /// 1e300 marks that no angle has been seen yet, so the first call applies no correction.
        /// </summary>
        private double lastAngle = 1.0E+300;

        private double baseAngle;

        /// <summary>
        /// Example: after 350, an input of 10 gives a diff of −340, so baseAngle grows by 360 and
        /// 370 is returned; a following 20 gives 380. baseAngle keeps its accumulated turns for the
        /// life of the instance.
        /// </summary>
        public double getContinuousAngle(double nextAngle)
        {
            if (lastAngle != 1.0E+300)
            {
                double diff = nextAngle - lastAngle;
                if (diff > 180.0)
                {
                    baseAngle -= 360.0;
                }
                if (diff < -180.0)
                {
                    baseAngle += 360.0;
                }
            }
            double result = nextAngle + baseAngle;
            lastAngle = nextAngle;
            return result;
        }
    }
    /// <summary>
    /// Affine map from grid or local coordinates to world coordinates. A point (x, y) goes to
    /// swcorner + u·x + v·y, where u and v are the scaled, rotated axis vectors.
    /// </summary>
    public class Transform
    {
        public EVector2D u;

        public EVector2D v;

        public EVector2D swcorner;

        /// <summary>
        /// Builds new EVector2D instances from the source's three vectors.
        /// </summary>
        public Transform(Transform tr)
        {
            u = new EVector2D(tr.u);
            v = new EVector2D(tr.v);
            swcorner = new EVector2D(tr.swcorner);
        }

        /// <summary>
        /// Each axis is one cell long and turned through rotateDEG by the rectangle's angle.
        /// swcorner sits half a cell along both axes from the lower-left corner, so grid point (0,
        /// 0) maps to the centre of the first cell.
        /// </summary>
        public Transform(ERect r, int cellSize)
        {
            u = new EVector2D((double)cellSize, 0.0);
            v = new EVector2D(0.0, (double)cellSize);
            u.rotateDEG(r.angle_deg);
            v.rotateDEG(r.angle_deg);
            swcorner = r.LowerLeft + u * 0.5 + v * 0.5;
        }

        /// <summary>
        /// Builds the same axes as the rectangle constructor, but uses swcorner as given, with no
        /// half-cell shift.
        /// </summary>
        public Transform(EVector2D swcorner, double cellSize, double angle_deg)
        {
            u = new EVector2D(cellSize, 0.0);
            v = new EVector2D(0.0, cellSize);
            u.rotateDEG(angle_deg);
            v.rotateDEG(angle_deg);
            this.swcorner = swcorner;
        }

        public Transform(EVector2D corner, EVector2D X, EVector2D Y)
        {
            swcorner = corner;
            u = X;
            v = Y;
        }

        /// <summary>
        /// Inverts the 3×3 matrix from getMatrix, then reads the new axes from columns 0 and 1 and
        /// the new origin from column 2. Returns null when Inverse gives null.
        /// </summary>
        public Transform invers()
        {
            EMatrix3D matrix = getMatrix();
            matrix = matrix.Inverse();
            if (matrix == null)
            {
                return null;
            }
            return new Transform(new EVector2D(matrix.col(2)), new EVector2D(matrix.col(0)), new EVector2D(matrix.col(1)));
        }

        public List<EVector2D> transform(IList<EVector2D> vList)
        {
            List<EVector2D> list = new List<EVector2D>(vList.Count);
            foreach (EVector2D v in vList)
            {
                list.Add(transform(v));
            }
            return list;
        }

        public EVector2D transform(EVector2D vec)
        {
            return swcorner + u * vec.x + v * vec.y;
        }

        /// <summary>
        /// Writes the result into target's components instead of building a new vector.
        /// </summary>
        public void transform(EVector2D vec, ref EVector2D target)
        {
            target.x = swcorner.x + u.x * vec.x + v.x * vec.y;
            target.y = swcorner.y + u.y * vec.x + v.y * vec.y;
        }

        public EVector2D transform(double x, double y)
        {
            return swcorner + u * x + v * y;
        }

        /// <summary>
        /// Gives only the x-component of transform(x, y), without building a vector.
        /// </summary>
        public double transformX(double x, double y)
        {
            return swcorner.x + u.x * x + v.x * y;
        }

        public double transformY(double x, double y)
        {
            return swcorner.y + u.y * x + v.y * y;
        }

        /// <summary>
        /// Columns 0 and 1 hold u and v, column 2 holds the origin, and [2, 2] is set to 1. This is
        /// the layout invers reads back after inverting.
        /// </summary>
        public EMatrix3D getMatrix()
        {
            EMatrix3D matrix = new EMatrix3D
            {
                [0, 0] = u.x,
                [0, 1] = v.x,
                [0, 2] = swcorner.x,
                [1, 0] = u.y,
                [1, 1] = v.y,
                [1, 2] = swcorner.y,
                [2, 2] = 1.0
            };
            return matrix;
        }
    }
}
