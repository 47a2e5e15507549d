/*
 * Appends each logged packet to a new .mlog file named from DateTime.Now via ToStringKK, as tick
 * count, packet id, length and raw bytes; CreateNew throws if that file exists, and stop closes
 * it.
 */
using System;
using System.IO;
using Alvetro.Utils;

namespace NaviModel.OnlineConnection
{
	internal class BinaryMessageLogger
	{
		BinaryWriter bw;
		internal BinaryMessageLogger()
		{
			bw=new BinaryWriter(new FileStream("c:\\temp\\"+DateTime.Now.ToStringKK()+".mlog",FileMode.CreateNew,FileAccess.Write));
		}

		internal void log(int packageid, byte[] data)
		{
			bw.Write((int)(Environment.TickCount));
			bw.Write(packageid);
			bw.Write(data.Length);
			bw.Write(data);
		}

		internal void stop()
		{
			bw.Close();
		}
	}
}
