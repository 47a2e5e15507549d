/*
 * Flags decodes a numeric bitmask string into enabled and visible settings, and Message pairs a
 * payload type id with an object that the data property reads and writes as a byte array.
 */
using System;

namespace NaviModel.OnlineConnection
{
	internal class Flags
	{
		public bool enabled;
		public bool visible;

		public Flags()
		{
			enabled=true;
			visible=true;
		}
		public Flags(string s)
		{
			convertToFlags(s);
		}

		private void convertToFlags(string s)
		{
			int bitmask;
			bool only;
			if (!string.IsNullOrEmpty(s))
			{
				if (Int32.TryParse(s, out bitmask))
				{
					// Bit 1 clears enabled and bit 2 clears visible, so "3" gives both false;
					// empty or unparseable text also leaves both false, because this constructor
					// sets no defaults.
					only=((bitmask&1)!=0);
					enabled=!only;
					visible=(bitmask&2)!=2;
				}
			}
		}
	}

	internal class Message
	{
		public NaviScanCommunication.NaviScanPackages.PayloadType id;
		public object obj;
		public byte[] data
		{
			// The cast throws if obj holds anything other than a byte array or null.
			get { return (byte[])obj; }
			set { obj=value; }
		}
	}
}
