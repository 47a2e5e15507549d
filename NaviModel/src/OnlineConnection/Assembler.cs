/*
 * Reassembles a message sent in numbered parts into one byte buffer; the caller sets totalparts,
 * then feeds parts to TreatPart until it reports that the last one is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.OnlineConnection
{
	internal class Assembler
	{
		public uint messageid;
		public uint totalparts;
		public uint partcounter;
		public uint alivecounter;
		public byte[] array;

		internal Assembler()
		{
			messageid=0;
			totalparts=0;
			partcounter=0;
			alivecounter=0;
			array=new byte[1];
		}

		/// <summary>
		/// Each part's payload is bytes minus its 16-byte header, placed at pos*64000: pos 1 with
		/// 1016 bytes puts 1000 bytes at offset 64000. The buffer is enlarged here to totalbytes
		/// and is never shrunk here. True comes on the accepted call that brings partcounter to
		/// totalparts, and a repeated part counts again.
		/// </summary>
		internal bool TreatPart(ref byte[] data, int pos, int bytes, int totalbytes)
		{
			if (data!=null && pos>=0 && pos<totalparts && bytes>=16 && bytes<=data.Length
				&& totalbytes>=0 && (long)totalbytes<=(long)totalparts*64000)
			{
				long offset=(long)pos*64000;
				int count=bytes-16;
				if (offset+count>Math.Max((long)totalbytes, (long)array.Length))
				{
					return false;
				}
				if (totalbytes>array.Length)
				{
					Array.Resize(ref array, totalbytes);
				}
				data.Skip(16).Take(count).ToArray().CopyTo(array, (int)offset);
				if (++partcounter==totalparts)
				{
					return true;
				}
			}
			return false;
		}
	}
}
