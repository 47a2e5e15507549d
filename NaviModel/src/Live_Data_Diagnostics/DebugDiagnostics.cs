/*
 * Feeds synthetic test values into live data on each timer tick, and writes a version info table
 * to the log. AddDebugDiagnosticsToLiveData does nothing unless DataModel.IsTestVersion() is true;
 * otherwise it posts the elapsed time t1 - t0, sine values driven by Environment.TickCount, a
 * drifting simulated position, two points sent on alternating ticks and a cycling state string.
 * The points and the simulated position live in static fields that each call advances, so their
 * values carry over from call to call. s_onVersionInfo gathers rows of name, type and value from
 * application and product version properties and logs the formatted table line by line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Utils.AboutBox;
using Alvetro.Utils.LiveData;

namespace NaviModel.Live_Data_Diagnostics {
	class DebugDiagnostics {
		/// <summary>
		/// ticks decides which of the periodic groups below fire on this call; t1 - t0 is posted
		/// with unit ms.
		/// </summary>
		public static void AddDebugDiagnosticsToLiveData(EProject _Project, double t0, double t1, int ticks) {
			if (DataModel.IsTestVersion()) {
                GlobalSingleton.LiveDataHandler.AddData(_Project, t1 - t0, "OnTimer()", "NaviModel Performance", "ms");
                GlobalSingleton.LiveDataHandler.AddData(_Project, GetSinus(), "Sinus", "Debug Diagnostics");
                GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(_Project, GetSinus(), "SomeDegree", "Debug Diagnostics");
                GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(_Project, GetSinus(), "SomeLat", "Debug Diagnostics");
                GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(_Project, GetSinus(), "SomeLon", "Debug Diagnostics");
                GlobalSingleton.LiveDataHandler.AddDataWithSpeedUnit(_Project, GetSinus(), "SomeSpeed", "Debug Diagnostics");
                // Shifts the sine so this value swings between 4.8 and 5.2.
                GlobalSingleton.LiveDataHandler.AddData(_Project, GetSinus() * .2 + 5, "Sim Methane", "Debug Diagnostics", "ppm");

                GlobalSingleton.LiveDataHandler.AddData(_Project, GetSinus(), "SinusRad", "Debug Diagnostics", "rad");
                GlobalSingleton.LiveDataHandler.AddPosition(_Project, GetNextSimPos(), "Simpos", "Debug Diagnostics");
				int speed = 100;
				// With speed 100, P0 is sent on ticks 0, 100, 200 and so on, and each send moves
				// its x by one.
				if(ticks % speed == 0) {
                    GlobalSingleton.LiveDataHandler.AddData(_Project, p0.x, "P0_E", "Debug Diagnostics", "m");
					GlobalSingleton.LiveDataHandler.AddData(_Project, p0.y, "P0_N", "Debug Diagnostics", "m");
					GlobalSingleton.LiveDataHandler.AddData(_Project, p0.z, "P0_Z", "Debug Diagnostics", "m");
					p0.x++;
				}

				// The half-period offset sends P1 on ticks 50, 150, 250 and so on, so P0 and P1
				// never fire on the same tick.
				if((ticks+speed/2) % speed == 0) {
                    GlobalSingleton.LiveDataHandler.AddData(_Project, p1.x, "P1_E", "Debug Diagnostics", "m");
					GlobalSingleton.LiveDataHandler.AddData(_Project, p1.y, "P1_N", "Debug Diagnostics", "m");
					GlobalSingleton.LiveDataHandler.AddData(_Project, p1.z, "P1_Z", "Debug Diagnostics", "m");
					p1.x++;
				}

				// n steps every 10 ticks and ii every 100 ticks, cycling 0 to 3; ticks 250 gives
				// n=25 and ii=2, which is "bad". When ii is 3 no branch matches and sState stays
				// empty.
				int n = ticks/10;
				int ii = (n/10)%4;
				string sState = "";
				if(ii==0) sState = "good";
				if(ii==1) sState = "warning";
				if(ii==2) sState = "bad";

                // Produces text such as string25{state=bad}.
                GlobalSingleton.LiveDataHandler.AddData(_Project, ("string" + n + "{state=" + sState + "}"), "SomeString", "Debug Diagnostics");

                GlobalSingleton.LiveDataHandler.AddData(_Project, ii.ToString(), "Count string", "Debug Diagnostics");
                GlobalSingleton.LiveDataHandler.AddData(_Project, (double)(ii), "Count double", "Debug Diagnostics");
            }
        }

	    static double GetSinus() {
	        // TickCount counts milliseconds, so one sine period is 2π/0.002 ms, about 3.14
	        // seconds.
	        return Math.Sin(System.Environment.TickCount * .002);
	    }

		/// <summary>
		/// P0 and P1 start 2 m apart in x; each send moves the point's x by one.
		/// </summary>
		static EVector3D p0 = new EVector3D(500000, 6000000, 0);
		static EVector3D p1 = new EVector3D(500002, 6000000, 0);

		static EVector3D simpos = new EVector3D(500000, 6000000, 0);
        static EVector3D GetNextSimPos() {
			// Returns the position from before the step, so the first call yields the starting
			// point.
			var o = simpos;
			// t is the current minute times 6, so at minute 10 it is 60; the step is built from t
			// and scaled by 0.05.
			double t = DateTime.Now.Minute*2*3;
			simpos += new EVector3D(t)*0.05;
			return o;
		}

		public static void s_onVersionInfo() {
			var table = new List<string[]>();
			// row is the same list as table, so each Add appends one row to the table.
			var row = table;

			row.Add(format("EUtil.GetApplicationFileDescription()",                                 EUtil.GetApplicationFileDescription()));
			row.Add(format("EUtil.GetApplicationName()",                                            EUtil.GetApplicationName()));
			row.Add(format("EUtil.GetApplicationVersionSVNRevCompensated()",                        EUtil.GetApplicationVersionSVNRevCompensated()));
			row.Add(format("ProductVersionInfo.BuildDate",                                          ProductVersionInfo.Global.BuildDate));
			row.Add(format("ProductVersionInfo.Global.ReleaseType",                                 ProductVersionInfo.Global.ReleaseType));
			row.Add(format("ProductVersionInfo.Global.ProductName",                                 ProductVersionInfo.Global.ProductName));
			row.Add(format("ProductVersionInfo.Global.Branding",                                    ProductVersionInfo.Global.Branding));
			row.Add(format("ProductVersionInfo.Global.BuildGuid",                                   ProductVersionInfo.Global.BuildGuid));
			row.Add(format("ProductVersionInfo.Global.Bundle",                                      ProductVersionInfo.Global.Bundle));
			row.Add(format("ProductVersionInfo.Global.BundleReleaseType",                           ProductVersionInfo.Global.BundleReleaseType));
			row.Add(format("ProductVersionInfo.Global.BundleVersion",                               ProductVersionInfo.Global.BundleVersion));
			row.Add(format("ProductVersionInfo.Global.getHumanReadableProductNameAndVersion()",     ProductVersionInfo.Global.getHumanReadableProductNameAndVersion()));
			row.Add(format("ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion()", ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion()));


			var lines = EUtil.formatTable(table, separator: " ");
			foreach(string line in lines) {
				GlobalSingleton.LogMessage(line);
			}
		}
		static string[] format(string name, object o) {
			// A null value gets "?" as its type, so every row keeps three columns.
			if(o==null) return new string[]{ name, "?", "null"};
			return new string[]{ name, o.GetType().Name.ToString(), o.ToString()};
		}
	}
}
