/*
 * Opens a dialog that feeds a new waterfall with generated scans. Start creates the waterfall,
 * adds it to the data model and starts a background loop. Stop, or removing the waterfall from the
 * model, ends that loop, and Pause idles it. The loop reads the dialog's fields on every pass, so
 * changes apply to the next scan.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Waterfall;

public class WaterfallSimulator : SelroNor.AutoForm.Host
{
	public enum ContentTypes
	{
		lines,
		random,
		EveryX
	}

	private SelroNor.AutoForm autoForm;

	private bool running;

	private bool _pause;

	private ContentTypes contentType;

	private int numOfValues = 4000;

	private int threadSleep = 25;

	private double shipSpeed = 6.27;

	private int everyXnum = 2;

	private Random _random = new Random();

	private float altitude = 10.13f;

	public static void s_onFakeWaterfall(ENMSelectable.logWindowParams arg)
	{
		WaterfallSimulator waterfallSimulator = new WaterfallSimulator();
		waterfallSimulator.Run();
	}

	private WaterfallSimulator()
	{
	}

	public void Run()
	{
		OpenAutoForm();
	}

	private void OpenAutoForm()
	{
		// The form is built and shown on the main UI thread.
		GlobalSingleton.MF_Invoke((Action)delegate
		{
			autoForm = new SelroNor.AutoForm(this, "Waterfall Simulator", 300, false, null, null, 600);
			autoForm.FormClosed += AutoForm_FormClosed;
			autoForm.Show(GlobalSingleton.MF, false, null);
		});
	}

	private void AutoForm_FormClosed(object sender, FormClosedEventArgs e)
	{
	}

	private void RunSimulator()
	{
		Waterfall wf = new Waterfall();
		GlobalSingleton.DataModel.AddChild(wf);
		wf.OnOpenWaterfall();
		Task.Run(delegate
		{
			DateTime dt = DateTime.Now;
			Alvetro.Common.MGeometry.EVector3D enz = new Alvetro.Common.MGeometry.EVector3D();
			while (running)
			{
				bool hasParent = false;
				// The parent check runs on the UI thread; once the waterfall leaves the data
				// model, the loop ends.
				GlobalSingleton.MF_Invoke((Action)delegate
				{
					hasParent = wf.m_Parent != null;
				});
				if (!hasParent)
				{
					break;
				}
				if (_pause)
				{
					Thread.Sleep(100);
					continue;
				}
				// Milliseconds since the loop started, passed into the scan header.
				int num = (int)(DateTime.Now - dt).TotalMilliseconds;
				// The position moves along x by shipSpeed / 100 per scan, so the default 6.27 adds
				// 0.0627.
				enz.x += shipSpeed / 100.0;
				Waterfall.WaterfallHeader header = new Waterfall.WaterfallHeader(new Alvetro.Common.MGeometry.EVector3D(enz), altitude, 4e-05f, 1500f, 130f, numOfValues, num);
				float[] array = new float[numOfValues];
				// lines sets every second sample to 255, EveryX sets every everyXnum-th sample to
				// 255, and random fills each sample uniformly from [0, 256).
				if (contentType == ContentTypes.lines)
				{
					for (int j = 0; j < numOfValues; j += 2)
					{
						array[j] = 255f;
					}
				}
				else if (contentType == ContentTypes.EveryX)
				{
					for (int i = 0; i < numOfValues; i += everyXnum)
					{
						array[i] = 255f;
					}
				}
				else
				{
					for (int k = 0; k < numOfValues; k++)
					{
						array[k] = (float)_random.NextDouble() * 256f;
					}
				}
				// Channel 0 is created if it is missing.
				wf.GetChannelOrCreate(0u, true).AddScan(header, array);
				Thread.Sleep(threadSleep);
			}
		});
	}

	public void ExposeGui(SelroNor.AutoControl.Handler v)
	{
		v.RadioEnum("Content", ref contentType);
		v.Slider("Count", ref numOfValues, 1, 10000, false, true);
		v.Slider("ThreadSleep", ref threadSleep, 0, 100, false, true);
		v.Slider("Ship speed cm/scan", ref shipSpeed, 0.1, 10.0, false, true, "", 5, -1);
		v.Slider("Altitude", ref altitude, 0f, 100.0, false, true);
		if (contentType == ContentTypes.EveryX)
		{
			v.IntNumericUpDown("EveryX", ref everyXnum);
		}
		v.Buttons("bb", new string[3] { "Start", "Stop", "Pause/Play" }, OnClickAction, null, true);
	}

	private void OnClickAction(int obj)
	{
		if (obj == 2)
		{
			_pause = !_pause;
		}
		if (obj == 1)
		{
			running = false;
		}
		// Button 0 is Start, 1 is Stop and 2 is Pause/Play; Start is ignored while a loop is
		// running, and otherwise clears pause.
		if (obj == 0 && !running)
		{
			_pause = false;
			running = true;
			RunSimulator();
		}
	}
}
