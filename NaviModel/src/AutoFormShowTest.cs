/*
 * Static test entry points that build AutoForm dialogs around small host objects and log what
 * happens. Variants A to C each replace the shared TestHost1 in uu and differ in which Show
 * overload and callbacks they use. D and E use a TestHost2 that is not kept anywhere.
 * s_onAFInstanceContents logs uu's current a and b together with a running count from uurev, and
 * s_onAFInstanceReset sets that count back to zero. The host it reads must therefore come from an
 * earlier A, B or C call.
 */
using System;
using SelroNor;
using System.Windows.Forms;


namespace NaviModel
{
	public class AutoFormShowTest
	{
		/// <summary>
		/// Counts s_onAFInstanceContents calls since the last reset and starts at zero.
		/// </summary>
		private static int uurev;
		static TestHost1 uu;

		public static void s_onAutoFormShowA()
		{
			uu = new TestHost1();
			AutoForm af = new AutoForm(uu, "Show test"){
				onOkClick = delegate (AutoForm.Host h) {log("FG51 OK");},
				onCancelClick = delegate (AutoForm.Host h) {log("HV54 CANCEL");},
			};

			af.Show(GlobalSingleton.MF, true);
		}


		public static void s_onAutoFormShowB()
		{
			uu = new TestHost1();
			AutoForm af = new AutoForm(uu, "Show test"){
				onCancelClick = delegate (AutoForm.Host h) {log("NJ65 CANCEL");},
			};

			af.Show(GlobalSingleton.MF);
		}


		public static void s_onAutoFormShowC()
		{
			uu = new TestHost1();
			AutoForm af = new AutoForm(uu, "Show test");

			af.Show(GlobalSingleton.MF, "A|B|C", null, delegate (int i) {log("BF54 "+i);});
		}


		public static void s_onAutoFormShowD()
		{
			GlobalSingleton.LogMessage("auto d1");
			AutoForm af = new AutoForm(new TestHost2(), "Show test D");
			af.Show(GlobalSingleton.MF);
			GlobalSingleton.LogMessage("auto d2");
		}


		public static void s_onAutoFormShowE()
		{
			AutoForm af = new AutoForm(new TestHost2(), "Show test E");
			af.Show(GlobalSingleton.MF, true);
		}


		private static void log(string s)
		{
			GlobalSingleton.LogMessage(s);
		}

		class TestHost1 : AutoForm.Host
		{
			public int a = 1234567890;
			public string b = "1234567890";

			public void ExposeGui (AutoControl.Handler v)
			{
				v.Int("Int", ref a);
				v.String("String", ref b);
			}
		}


		class TestHost2 : AutoForm.Host
		{
			public int a = 0;
			public string b = "1234567890";

			public void ExposeGui (AutoControl.Handler v)
			{
				v.Radio("Radio", ref a, new string[]{"A", "B", "C"});
				// The String field is exposed only while the radio index is 0, so the form's
				// content depends on the current selection.
				if (a == 0)
					v.String("String", ref b);
			}
		}


		public static void s_onAFInstanceReset()
		{
			uurev = 0;
		}


		public static void s_onAFInstanceContents()
		{
			++uurev;

			GlobalSingleton.LogMessage(uurev.ToString() + " a="+uu.a + ", b=" + uu.b);
		}
	}
}
