/*
 * Starts, once per process, a background loop that every second builds two cosine test values from
 * Environment.TickCount, logs them and posts them as two InfluxDB line-protocol records over HTTP.
 * s_onTestInfluxDB launches run, and run calls send again and again. Any exception from send is
 * logged and the loop goes on after the one-second pause, so a failing server gives one log entry
 * per second.
 */
using System;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using SelroNor;

namespace NaviModel.Dashboard
{
    class InfluxDBTest
    {
        /// <summary>
        /// 0 until the loop is started, then 1 for good, because nothing resets it.
        /// </summary>
        private static int s_started;

        public static void s_onTestInfluxDB(ENMSelectable.logWindowParams parameters)
        {
            // Exchange returns the previous value, so only the first caller sees 0 and starts the
            // thread; every later call returns at once.
            if (System.Threading.Interlocked.Exchange(ref s_started, 1) == 1)
                return;
            System.Threading.Thread th = new System.Threading.Thread(() => run());
            th.Name = "TQX_SerialReader";
            th.IsBackground = true;
            th.Start();
        }

        private static void run()
        {
            while (true)
            {
                try
                {
                    send();
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogMessage(e.Message);
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        private static readonly HttpClient client = new HttpClient();
        
        private static void send()
        {
            // The periods follow from the divisors on the millisecond tick count: 2π·16000 ms is
            // about 100 s for v1 (amplitude 1.2), and 2π·22000 ms is about 138 s for v2 (amplitude
            // 0.5).
            double v1 = 1.2 * Math.Cos((double)Environment.TickCount / 16000);
            double v2 = 0.5 * Math.Cos((double)Environment.TickCount / 22000);

            // InfluxDB http post 
            var message = "";
            // Invariant culture keeps the decimal separator as '.', and the newline separates the
            // two records.
            message += "test udenfor="+v1.ToString(CultureInfo.InvariantCulture ) + "\n";
            message += "test indenfor="+v2.ToString(CultureInfo.InvariantCulture);
            
            var url = "http://influxdb.example:8086/write?db=sampledb";
            GlobalSingleton.LogMessage(message);

            byte[] byteArray = Encoding.UTF8.GetBytes(message);

            // Create the Request.
            WebRequest myReq = WebRequest.Create(url);

            // Set method information.
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            myReq.ContentLength = byteArray.Length;

            // Write the body to the Request Stream.
            Stream newStream = myReq.GetRequestStream();
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();

            // Get the Response
            WebResponse myResp = myReq.GetResponse();
            // Any error response throws here; the loop logs it and tries again next second.
            Console.WriteLine(((HttpWebResponse)myResp).StatusDescription);


            // Print
            Stream streamResponse = myResp.GetResponseStream();
            StreamReader sr = new StreamReader(streamResponse);
            Console.WriteLine(sr.ReadToEnd());
            sr.Close();
            streamResponse.Close();
            myResp.Close();
        }
    }
}
