/*
 * Holds the attribute values of many records in four typed flat arrays (byte, int, float and
 * double), each sized from the shared AttributesInfo header's count for that type times Capacity.
 * Each array is interleaved by record: attribute k of record r sits at r * count + k, where
 * callers pass k as index and r * count as offset. When the header gains an attribute after
 * allocation, the matching Ensure method must run before that attribute is written; it rebuilds
 * the array and fills the new slots with the type's fill constant.
 */
namespace Alvetro.Common.BasicStructure
{
    public class AttributesBuffer
    {
        public AttributesInfo Header { get; private set; }

        public int Capacity { get; private set; }

        public float[] FloatAttributes { get; private set; }

        public int[] IntAttributes { get; private set; }

        public double[] DoubleAttributes { get; private set; }

        public byte[] ByteAttributes { get; private set; }

        /// <summary>
        /// Fill values that ExpandArray writes into the slots opened for attributes added after
        /// allocation.
        /// </summary>
        const byte NaN_Byte = 0;
        const int NaN_Int = int.MinValue;
        const float NaN_Float = float.MaxValue;
        const double NaN_Double = double.MaxValue;



        /// <summary>
        /// Capacity is the number of records; the arrays are allocated at once from the header's
        /// counts as they stand at this moment.
        /// </summary>
        public AttributesBuffer(int capacity, AttributesInfo header)
        {
            Capacity = capacity;
            Header = header;

            AllocateArrays();
        }


        /// <summary>
        /// Example: with three float attributes, attribute 1 of record 2 is read with index 1 and
        /// offset 6, which gives slot 7.
        /// </summary>
        public float GetFloatValue(int index, int offset)
        {
            return FloatAttributes[index + offset];
        }

        public void SetFloatValue(int index, int offset, float value)
        {
            FloatAttributes[index + offset] = value;
        }

        public int GetIntValue(int index, int offset)
        {
            return IntAttributes[index + offset];
        }

        public void SetIntValue(int index, int offset, int value)
        {
            IntAttributes[index + offset] = value;
        }

        public byte GetByteValue(int index, int offset)
        {
            return ByteAttributes[index + offset];
        }

        public void SetByteValue(int index, int offset, byte value)
        {
            ByteAttributes[index + offset] = value;
        }

        public double GetDoubleValue(int index, int offset)
        {
            return DoubleAttributes[index + offset];
        }

        public void SetDoubleValue(int index, int offset, double value)
        {
            DoubleAttributes[index + offset] = value;
        }

        /// <summary>
        /// A type with no attributes gets a zero-length array rather than null, so the Length
        /// checks in the Ensure methods work for all four arrays.
        /// </summary>
        private void AllocateArrays()
        {
            if(Header.NumberOfByteAttribute > 0 ) ByteAttributes = new byte[Header.NumberOfByteAttribute * Capacity];
            else ByteAttributes = new byte[0];

            if (Header.NumberOfIntAttribute > 0) IntAttributes = new int[Header.NumberOfIntAttribute * Capacity];
            else IntAttributes = new int[0];

            if (Header.NumberOfFloatAttribute > 0) FloatAttributes = new float[Header.NumberOfFloatAttribute * Capacity];
            else FloatAttributes = new float[0];

            if (Header.NumberOfDoubleAttribute > 0) DoubleAttributes = new double[Header.NumberOfDoubleAttribute * Capacity];
            else DoubleAttributes = new double[0];
        }


        //Might need to redesign if old array structure is needed for performance
        private T[] ExpandArray<T>(T[] originalArray, int newNumberOfAttributes , int newLength , T nanValue)
        {
            // Rebuilds the interleaved layout for more attributes per record, keeping existing
            // values and putting the fill value in each record's new trailing slots; this relies
            // on added attributes taking the highest indices of their type.
            var newArray = new T[newLength];

            // An empty source yields an array of default values (zero), not the fill value.
            if (originalArray.Length == 0)
            {
                return newArray;
            }

            // The old attribute count per record is derived from the old length, so the array must
            // hold exactly Capacity records.
            int originalNumberOfAttributes = originalArray.Length / Capacity;
            // nanCounter counts the fill slots written so far, so i - nanCounter is the next
            // unread source position.
            int nanCounter = 0;

            int lastNewAttribute = newNumberOfAttributes - 1;

            // Example: Capacity 2, old values [a0, a1] with one attribute, now two: i=0 copies a0,
            // i=1 fills (counter 1), i=2 copies source[1]=a1, i=3 fills, giving [a0, fill, a1,
            // fill].
            for (int i = 0; i < newLength; i++)
            {
                int indexInThisPoint = i % newNumberOfAttributes;
                if (indexInThisPoint < originalNumberOfAttributes)
                {
                    newArray[i] = originalArray[i - nanCounter];
                }
                else
                {
                    newArray[i] = nanValue;
                    nanCounter++;
                }
            }

            return newArray;
        }

        public void EnsureIntArraySizeCorrect()
        {
            int correctLenght = Header.NumberOfIntAttribute * Capacity;

            // Grows only; an array that is already long enough, even one longer than needed, is
            // left as it is.
            if (IntAttributes.Length < correctLenght)
            {
                IntAttributes = ExpandArray(IntAttributes,Header.NumberOfIntAttribute, correctLenght, NaN_Int);
            }
        }

        public void EnsureFloatArraySizeCorrect()
        {
            int correctLenght = Header.NumberOfFloatAttribute * Capacity;

            if (FloatAttributes.Length < correctLenght)
            {
                FloatAttributes = ExpandArray(FloatAttributes, Header.NumberOfFloatAttribute, correctLenght, NaN_Float);
            }
        }


        public void EnsureDoubleArraySizeCorrect()
        {
            int correctLenght = Header.NumberOfDoubleAttribute * Capacity;

            if (DoubleAttributes.Length < correctLenght)
            {
                DoubleAttributes = ExpandArray(DoubleAttributes, Header.NumberOfDoubleAttribute, correctLenght, NaN_Double);
            }
        }


        public void EnsureByteArraySizeCorrect()
        {
            int correctLenght = Header.NumberOfByteAttribute * Capacity;

            if (ByteAttributes.Length < correctLenght)
            {
                ByteAttributes = ExpandArray(ByteAttributes, Header.NumberOfByteAttribute, correctLenght, NaN_Byte);
            }
        }
    }
}
