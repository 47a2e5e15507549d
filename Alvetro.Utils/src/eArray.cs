/*
 * Stores a large array as blocks of 8192 elements so no single huge allocation is needed, and
 * records in eArrayStats the largest size ever requested. Index i lives in block i >> 13 at offset
 * i & 8191, e.g. 10000 is block 1, offset 1808.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Linq;

namespace Alvetro.Utils
{
	public class eArrayStats
	{
		public static int maxSize = 0;
	}

	[Serializable]
	public class eArray<T>
	{
		/// <summary>
		/// Static per closed type T, so every eArray&lt;T&gt; of the same T shares and overwrites
		/// this buffer.
		/// </summary>
		private static T[] staticVar = new T[3000000];
		T[][] data;
		private int size;
		public int Length {  get { return size; } }
		public eArray(int size)
		{
			if (size > eArrayStats.maxSize)
			{
				eArrayStats.maxSize = size;
			}
			this.size = size;
			// One block more than size / 8192, so a size of 8192 gets 2 blocks.
			int num = size >> 13;
			num++;
			data = new T[num][];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = new T[8192];
			}
		}

		/// <summary>
		/// No check against Length: any index inside the allocated blocks works, and one past them
		/// throws from the inner array.
		/// </summary>
		public T this[int i]
		{
			get
			{
				int iSecondLevel = i >> 13;
				return data[iSecondLevel][i&8191];
			}
			set
			{
				int iSecondLevel = i >> 13;
				data[iSecondLevel][i&8191] = value;
			}
		}

		/// <summary>
		/// Copies every block whole, so the result holds the block-rounded capacity, not just
		/// Length; the shared buffer is enlarged when the capacity exceeds it.
		/// </summary>
		public T[] getStaticBuffer()
		{
			int copyOffset = 0;
			if (staticVar.Length < data.Length * 8192)
			{
				staticVar = new T[data.Length * 8192];
			}

			for (int i = 0; i < data.Length; i++)
			{
				System.Array.Copy(data[i], 0, staticVar, copyOffset, 8192);
				copyOffset += 8192;
			}

			return staticVar;
		}


		/// <summary>
		/// Existing blocks and values are kept; growing adds blocks of default values, shrinking
		/// drops trailing blocks, and Length changes even when the block count does not.
		/// </summary>
		public void resize(int newSize)
		{
			if ( newSize > eArrayStats.maxSize)
			{
				eArrayStats.maxSize = newSize;
			}
            int num = size >> 13;
            num++;
            int newNum = newSize >> 13;
            newNum++;
            size = newSize;
			if (newNum == num)
			{
				return;
			}
			try
			{
				System.Array.Resize(ref data, newNum);
				for (int i = num; i < data.Length; i++)
				{
					if (data[i] == null)
					{
						data[i] = new T[8192];
					}
				}
			}
			catch (OutOfMemoryException)
			{
				data = null;
				GC.Collect();
				throw new OutOfMemoryException("Out of memory when resizing " + typeof(T).ToString() + " array from " + size + " to " + newSize);
			}
		}
	}
}
