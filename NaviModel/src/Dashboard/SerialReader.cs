/*
 * Reads text lines from a serial port on a worker thread and feeds the numeric key=value pairs in
 * them to the live data handler. The nested SerialConnection owns the port and the thread,
 * reconnects after errors and queues each line it receives. The outer SerialReader, a node under
 * the LiveDataManager, replaces the connection when the port setting changes and takes one queued
 * line on each timer tick. A line is parsed only when the wall clock has entered a new
 * interval_sec bucket; other dequeued lines are dropped, and all of them are dropped when
 * interval_sec is 0.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using System.Globalization;
using System.Drawing;
using Alvetro.Utils;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.Utils;
using NaviModel;

namespace NaviModel.Dashboard
{
	class SerialReader : ENMSelectable
	{
		SerialConnection reader;

		string port;
		int interval_sec;

		public static void s_onSerialReader(logWindowParams parameters)
		{
			var sr = new SerialReader();
			// The last chosen port is remembered across sessions through Recent, with COM3 as the
			// fallback.
			sr.port = Recent.getString("serialport", "COM3");
			GlobalSingleton.DataModel.GetManager<LiveDataManager>(true).AddChild(sr);
		}

		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);
			if(reader!=null)
			{
				tni.status_bulps.Add(connected, "Connected", "Disconnected");
			}
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeString(ref port, "port", "COM1");
			ser.SerializeInt(ref interval_sec, "interval", 0);
		}

		bool connected => reader == null ? false : reader.connected;

		public override bool OnTimer(int ticks)
		{
			base.OnTimer(ticks);

			if (DirtyCheck.begin(this, "q").add(port).isDirty())
			{
				Recent.setString("serialport", port);
				// The old connection is stopped and its port closed before a connection to the new
				// port name is made.
				reader?.close();
				reader = new SerialConnection(port);
			}
			if (DirtyCheck.begin(this, "connection").add(connected).isDirty())
			{
				//Row refresh
				Refresh(this);
			}

			var msg = reader.getMessage();
			if (msg != null)
			{
				if (interval_sec > 0)
				{
					DateTime doNow = DateTime.Now;
					// Seconds within the hour, divided by the interval: with interval 10 at mm:ss
					// 34:27 this gives 2067/10 = 206, and only the first line seen in bucket 206
					// is parsed. The count starts again each hour.
					int nowInterval = (doNow.Minute * 60 + doNow.Second) / interval_sec;
					if (DirtyCheck.begin(this, "interval").add(nowInterval).isDirty())
					{
						// A line such as "a=1.5 b=2" gives the value 1.5 named a and 2 named b;
						// tokens without exactly one '=' or with a number that won't parse are
						// skipped.
						var parts = msg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						foreach (var p in parts)
						{
							var kv = p.Split('=');
							if (kv.Length == 2)
							{
								double v;
								if (Double.TryParse(kv[1], NumberStyles.Any, CultureInfo.InvariantCulture, out v))
								{
									if (Double.IsNaN(v))
									{
										// The alert id includes the value name, so each name gets
										// its own warning.
										AlertAbout.Warning($"31368454_{kv[0]}", $"Value was NAN");
									}
									else
									{
										GlobalSingleton.LiveDataHandler.AddData(this, v, kv[0], "Serial");
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		public override void OnRemoved(RemoveEvents mode)
		{
			base.OnRemoved(mode);
			reader?.close();
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			var ports = SerialPort.GetPortNames();
			dgc.addList("Port", "port", ports, "ddd");
			dgc.addInt("Interval", "interval_sec", "s", 1);
		}

		public override void getInfo(InfoWindow.InfoWindowItems q)
		{
			base.getInfo(q);
			q.addStatus("Connection", reader.status, reader.connected?Color.Green:Color.Red);
		}

		class SerialConnection
		{
			SerialPort sport;
			bool stop = false;
			public string status;
			ConcurrentQueue<string> received = new ConcurrentQueue<string>();

			public SerialConnection(string comport)
			{
				Thread th = new Thread(() => run(comport));
				th.Name = "TQX_SerialReader";
				th.Start();
			}

			private void run(string comport)
			{
				// Loops until close sets stop: wait a second, open the port and read; on any
				// error, record the message as status, pause, count down, and try again.
				while (!stop)
				{
					status = "Connecting";
					Thread.Sleep(1000);
					try
					{
						run_risky(comport);
					}
					catch (Exception q)
					{
						// Closing a port whose device is gone can throw as well; the port is dropped either way.
						try { sport?.Close(); } catch (Exception) { }
						status = q.Message;
						Thread.Sleep(2000);
						waitToRetry();
						continue;
					}
				}
				status = "Ended";
			}

			void waitToRetry()
			{
				for(int i=10;i>0;i--)
				{
					if (stop)
						break;
					// Shows a one-second countdown in 10 steps of 100 ms, which close can cut
					// short.
					status = "Retry in " + i.ToString();
					Thread.Sleep(100);
				}
			}

			void run_risky(string comport)
			{
				sport = new SerialPort(comport);
				sport.BaudRate = 9600;
				sport.Open();
				while (!stop)
				{
					try
					{
						var msg = sport.ReadLine();
						received.Enqueue(msg);
					}
					catch (TimeoutException)
					{
						Thread.Sleep(100);
					}
					// Set after every read or timeout, so status reads Connected once the port is
					// open and the read loop is running.
					status = "Connected";
				}
			}

			/// <summary>
			/// Connected is derived from the status text, so error messages, countdowns and
			/// "Connecting" all count as disconnected.
			/// </summary>
			internal bool connected => status != null && status.ToLower() == "connected";

			public string getMessage()
			{
				string msg;
				if (received.TryDequeue(out msg))
				{
					return msg;
				}
				return null;
			}

			public void close()
			{
				// stop ends both loops, and closing the port frees it for a new connection.
				stop = true;
				sport?.Close();
			}
		}
	}
}
