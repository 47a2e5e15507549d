using System;

namespace CaltaTec.Textures
{
    /// <summary>
    /// A texture used as a ring buffer of rows: AddLine writes the row at NextIndex and moves NextIndex on,
    /// wrapping at Height (a waterfall's newest row is the one below NextIndex).
    /// </summary>
    public class UpdateableTexture2D : Texture2D
    {
        public int NextIndex { get; private set; }

        public UpdateableTexture2D(int width, int height) : base(width, height)
        {
        }

        /// <summary>Writes one row (Width pixels in the format of the last SetValues) at NextIndex.</summary>
        public void AddLine(float[] line)
        {
            lock (_sync)
            {
                if (_values == null)
                    return;
                int rowLength = _values.Length / Height;
                Array.Copy(line, 0, _values, NextIndex * rowLength, Math.Min(line.Length, rowLength));
                NextIndex = (NextIndex + 1) % Height;
                _dirty = true;
            }
        }
    }
}
