/*
 * Holds a grid of sizeX by sizeY values in one flat row-major array, where x=2, y=1 with sizeX=4
 * gives index 6. Resize swaps in a new default-filled array. InitializeBuffer with sizes resizes
 * only when a dimension differs, then fills every cell.
 */
namespace NaviModel.DTM.Exporters
{
    internal class ValueProviderBuffer<T>
    {
        private T[] _buffer;
        private uint _sizeX;
        private uint _sizeY;
        public ValueProviderBuffer(uint sizeX, uint sizeY)
        {
            _sizeX = sizeX;
            _sizeY = sizeY;
            _buffer = new T[Length];
        }

        /// <summary>
        /// Returns the live array, so writes through it change the buffer. After Resize, an array
        /// obtained earlier is no longer the one in use.
        /// </summary>
        public T[] GetBuffer()
        {
            return _buffer;
        }

        public uint BufferSizeX
        {
            get
            {
                return _sizeX;
            }
        }

        public uint BufferSizeY
        {
            get
            {
                return _sizeY;
            }
        }

        public uint Length
        {
            get
            {
                // Computed in uint, so a product above the uint maximum wraps around in the
                // default unchecked context.
                return _sizeX * _sizeY;
            }
        }

        public void InitializeBuffer(T initValue)
        {
            uint length = Length;
            // Initialize buffer
            for (int c = 0; c < length; c++)
            {
                _buffer[c] = initValue;
            }
        }

        public void InitializeBuffer(T initValue, uint sizeX, uint sizeY)
        {
            if (_sizeX != sizeX || _sizeY != sizeY)
            {
                Resize(sizeX, sizeY);
            }
            uint length = Length;
            // Initialize buffer
            for (int c = 0; c < length; c++)
            {
                _buffer[c] = initValue;
            }
        }

        public T this[int i]
        {
            get
            {
                return _buffer[i];
            }
            set
            {
                _buffer[i] = value;
            }
        }

        /// <summary>
        /// x must stay below BufferSizeX. A larger x lands in a following row rather than failing,
        /// and only an index at or beyond Length throws.
        /// </summary>
        public T GetBufferValueAt(uint x, uint y)
        {
            return _buffer[Coor2Idx(x, y)];
        }

        private uint Coor2Idx(uint x, uint y)
        {
            return y * _sizeX + x;
        }

        public void Resize(uint sizeX, uint sizeY)
        {
            _sizeX = sizeX;
            _sizeY = sizeY;
            _buffer = new T[Length];
        }
    }
}
