/*
 * Posts robot test data to a remote server over HTTP and reports whether this machine counts as a
 * NUC. UploadResult sends a string dictionary as JSON and only logs failures, UploadScreenshots
 * sends files as one multipart form and returns the reply, and RobotRestartAfterFail posts build
 * and machine details. All three share one static HttpClient and block until each reply arrives,
 * while RunningOnNUC checks two marker files once and caches the answer.
 */
using Alvetro.Utils;
using Alvetro.Utils.AboutBox;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Alvetro.Utils
{
    class NUC
    {
        /// <summary>
        /// Shared by all three upload methods and created once, when the class is first used.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Cache for RunningOnNUC: -1 means not yet checked, 0 means no, 1 means yes.
        /// </summary>
        static int isNUC = -1;

        internal static void UploadResult(Dictionary<string, string> values, string url)
        {
            // The status is logged before the null check, so a null dictionary still leaves a
            // trace with status null.
            RobotDiagnostics.log("G9461", "UploadResult() " + url + " " + getStatus(values));
            if (values == null)
                return;
            try
            {
                var json = JsonConvert.SerializeObject(values);
                ECrashLog.sLogMessage("Robot uploading results: \n-----------\n"+ json + "\n-----------\n");
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // Waits synchronously for the post and then the reply body; any failure, such as
                // an unreachable server, is caught below and only logged.
                var result = httpClient.PostAsync(url, content).Result;
                var resultContent = result.Content.ReadAsStringAsync().Result;
                ECrashLog.sLogMessage("Robot uploading results, done: \n-----------\n" + resultContent + "\n-----------\n");
                RobotDiagnostics.log("J6432", "UploadResult() " + resultContent);
            }
            catch (Exception e)
            {
                RobotDiagnostics.log("J5461", "UploadResult() " + e.Message);
            }
        }

        internal static string UploadScreenshots(List<string> files)
        {
            string url = "http://robothost.example/uploadScreenshot.php";
            ECrashLog.sLogMessage("Robot uploading Screenshots\n");
            using (var content = new MultipartFormDataContent())
            {
                var c = 0;
                // Each file is read whole into memory and added under the form fields file0, file1
                // and so on, keeping its own file name; an empty list posts an empty form.
                foreach (var filename in files)
                {
                    var file = File.ReadAllBytes(filename);
                    content.Add(new StreamContent(new MemoryStream(file)), "file" + c++, Path.GetFileName(filename));
                }
                var result = httpClient.PostAsync(url, content).Result;
                string resultContent = result.Content.ReadAsStringAsync().Result;
                ECrashLog.sLogMessage("Robot uploading screenshots, done: \n-----------\n" + resultContent + "\n-----------\n");
                // Trailing commas are stripped from the reply, so a body of a,b,, is returned as
                // a,b.
                return resultContent.TrimEnd(',');
            }
        }
        internal static bool RobotRestartAfterFail()
        {
            var values = new Dictionary<string, string>()
            {
                { "Application", EUtil.GetApplicationName() },
                { "AppVersion", EUtil.GetApplicationVersionSVNRevCompensated() },
                { "AppTitle", ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion() },
                { "AppType", ProductVersionInfo.Global.ReleaseType },
                { "PlayTime", TestRobotForm.sourceTimeAtPlayClick.ToStringEE() },
                { "MachineName", Environment.MachineName},
            };

            // Runs under an attached debugger report AppType Debug instead of the release type.
            if (Debugger.IsAttached)
                values["AppType"] = "Debug";

            var json = JsonConvert.SerializeObject(values);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var result = httpClient.PostAsync("http://robothost.example/RobotRestartAfterFail.php", content).Result;
            // True only for a success status code; exceptions from the post are not caught here
            // and reach the caller.
            return result.IsSuccessStatusCode;
        }

        private static string getStatus(Dictionary<string, string> values)
        {
            if (values == null)
                return "null";
            string value;
            if (values.TryGetValue("Status", out value))
                return value;
            // Returned when the dictionary has no Status entry.
            return "E78943";
        }

        internal static bool RunningOnNUC()
        {
            if (isNUC == -1)
            {
                isNUC = 0;
                // Either marker file is enough; NucTagExists is not checked once QRes.exe is
                // found.
                if (QresExists() || NucTagExists())
                    isNUC = 1;
            }
            return isNUC == 1;
        }

        private static bool QresExists()
        {
            //note:  we assume kit installed on E:\Service always
            bool ret = File.Exists(@"E:\Service\QRes.exe");
            RobotDiagnostics.log("D4630", string.Format("RunningOnNUC - QRes exists in E: = {0}", ret));
            return ret;
        }

        private static bool NucTagExists()
        {
            bool ret = File.Exists(@"C:\Service\nuc.tag");
            RobotDiagnostics.log("D4631", string.Format("RunningOnNUC - Nuc tag exists in C: = {0}", ret));
            return ret;
        }

    }
}
