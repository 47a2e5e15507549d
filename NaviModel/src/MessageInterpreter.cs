/*
 * Reads typed fields in sequence from a byte message, with one cursor that starts at zero and
 * advances by each field's size. Structured readers like getMessageHeader (4+4+2 = 10 bytes) call
 * the primitive readers in a fixed order that must match the sender's layout. BitConverter uses
 * machine byte order and throws when a field would run past the array end.
 */
using System;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Common.AlertCenter;

namespace NaviModel
{
	public class MessageInterpreter
	{
		public MessageInterpreter(byte[] message)
		{
			data = message;
		}

		/// <summary>
		/// The header must be read first, because every later read continues from where this one
		/// leaves the cursor.
		/// </summary>
		public void getMessageHeader(MessageHeader h)
		{
			getInt(ref h.type);
			getUInt(ref h.size);
			getUShort(ref h.id);
		}

		public SensorSettings.Sensor getSensor(SensorSettings.Sensor s)
		{
			getByte(ref s.type);
			getByte(ref s.seq);
			return s;
		}

		public void getIntParam(SensorSettings.IntParam p)
		{
			getUInt(ref p.param_id);
			getBool(ref p.writable);
			// An IntParam takes 21 bytes: 4 for the id, 1 for the flag and 8 each for min and max.
			getLong(ref p.min);
			getLong(ref p.max);
		}

		public void getFloatParam(SensorSettings.FloatParam p)
		{
			getUInt(ref p.param_id);
			getBool(ref p.writable);
			getDouble(ref p.min);
			getDouble(ref p.max);
		}

		public void getDouble(ref double d)
		{
			d = BitConverter.ToDouble(data, cnt);
			cnt += 8;
		}

		public void getFloat(ref float f)
		{
			f = BitConverter.ToSingle(data, cnt);
			cnt += 4;
		}

		public void getLong(ref long i)
		{
			i = BitConverter.ToInt64(data, cnt);
			cnt += 8;
		}

		public void getULong(ref ulong i)
		{
			i = BitConverter.ToUInt64(data, cnt);
			cnt += 8;
		}

		public void getInt(ref int i)
		{
			i = BitConverter.ToInt32(data, cnt);
			cnt += 4;
		}

		public void getUInt(ref uint i)
		{
			i = BitConverter.ToUInt32(data, cnt);
			cnt += 4;
		}

		public void getUShort(ref ushort i)
		{
			i = BitConverter.ToUInt16(data, cnt);
			cnt += 2;
		}

		public void getByte(ref byte b)
		{
			b = data[cnt++];
		}

		public void getBool(ref bool b)
		{
			// Any nonzero byte reads as true.
			byte b2 = 0;
			getByte(ref b2);
			b = b2 != 0;
		}

		public void getobj(IReadable obj)
		{
			obj.read(this);
		}

		internal bool atEnd()
		{
			// This is true only when every byte has been consumed exactly.
			return cnt == data.Length;
		}

		private byte[] data;

		private int cnt;
	}
}
