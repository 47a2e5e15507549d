/*
 * Produces vehicle paths in local east/north metres for survey, search and inspect missions,
 * either by running an external desktop planner or by posting to an HTTP planning service. The
 * desktop route writes the mission as JSON to a temp file, runs the executable on that file and
 * reads its standard output line by line; MerlinUtil.getPath converts those coordinate lines with
 * the project geodesy. The REST route posts survey JSON and takes easting, northing and z straight
 * from the reply. Errors are logged or alerted, and the caller gets an empty or partial list
 * instead of an exception.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Windows = System.Windows;
using JsonRovMissionClasses;
using Alvetro.Common.AlertCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
namespace NaviModel
{
    public class MerlinUtil
    {
        /// <summary>
        /// Lines that parse to fewer than two numbers are skipped, so blank lines and the empty
        /// tail left by splitting output on newlines add no points.
        /// </summary>
        public static List<EVector3D> getPath(string[] lines, SimpleGeodesy geo)
        {
            List<EVector3D> list = new List<EVector3D>();
            double[] array = new double[3];
            foreach (string line in lines)
            {
                // The return value is the count of numbers written into the shared three-slot
                // array, which is reused for every line.
                int num = Alvetro.Common.MGeometry.Geometry.parseLine(line, array, 1.0);
                if (num >= 2)
                {
                    // The first two numbers go to WGS84LonLat2EN_m as lon/lat, and z is kept
                    // unprojected. For example, "10.5 59.9" gives num 2, so z is 0.
                    EVector2D en_m = geo.WGS84LonLat2EN_m(new EVector2D(array[0], array[1]));
                    double z = ((num <= 2) ? 0.0 : array[2]);
                    list.Add(new EVector3D(en_m, z));
                }
            }
            return list;
        }
    }
    class MerlinDesktop : DynamicGridOption, IMerlin
    {
        private string exe = EUtil.GetInstallFolder() + "\\merlin_desktop\\merlin_desktop.exe";

        private void appendFile(ref string args, string ifile)
        {
            args += " \"" + ifile + "\"";
        }

        private void appendUTMZone(ref string args, SimpleGeodesy geo)
        {
            string projectionName = geo.ProjectionName;
            // Only northern UTM projections add an argument. For "UTM 32N", the last
            // space-separated token "32N" becomes " 32". Any other projection name adds nothing.
            if (projectionName.StartsWith("UTM") && projectionName.EndsWith("N"))
            {
                string[] array = projectionName.Split(new char[1] { ' ' });
                string text = array[array.Length - 1].Replace("N", "");
                args += " " + text;
            }
        }

        /// <summary>
        /// Picks the command-line form by comparing the executable's byte size with one fixed
        /// length. That size gives version 1, and any other size gives 2.
        /// </summary>
        private int getMerlinVersion()
        {
            FileInfo fileInfo = new FileInfo(exe);
            if (fileInfo.Length == 2530024)
            {
                return 1;
            }
            return 2;
        }

        private bool merlinExists()
        {
            return File.Exists(exe);
        }

        private string[] read(string ifile, SimpleGeodesy geo)
        {
            string args = "";
            if (getMerlinVersion() == 1)
            {
                appendFile(ref args, ifile);
            }
            else
            {
                // Version 2 expects the zone number before the file path, so these two appends
                // must stay in this order.
                appendUTMZone(ref args, geo);
                appendFile(ref args, ifile);
            }

            EProcess eProcess = new EProcess
            {
                StartInfo = {
                    FileName = exe,
                    Arguments = args.Trim(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            eProcess.Start();
            // Standard output is read to the end before WaitForExit. Waiting first could block if
            // the child fills the redirected output buffer.
            string text = eProcess.StandardOutput.ReadToEnd();
            eProcess.WaitForExit();
            return text.Split(new char[1] { '\n' });
        }

        public List<EVector3D> getPathForSurvey(JSurvey input)
        {
            try
            {
               SimpleGeodesy geo=GlobalSingleton.DataModel.GetGeodesy();
                // An empty response, such as when the executable is missing, yields an empty path.
                return NaviModel.MerlinUtil.getPath(getMerlinResponse(input, "getsurveypath.json", geo), geo); 
            }
            catch (Exception e)
            {
                 GlobalSingleton.LogError( e.Message);
            }
            return new List<EVector3D>();
        }
        public List<EVector3D> getPathForSearch(JSearch input)
        {
            try
            {
                SimpleGeodesy geo = GlobalSingleton.DataModel.GetGeodesy();
                return NaviModel.MerlinUtil.getPath(getMerlinResponse(input, "getsearchpath.json", geo), geo);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError( e.Message);
            }
            return new List<EVector3D>();
        }
        public List<EVector3D> getPathForInspect(JInspect input)
        {
            try
            {
                SimpleGeodesy geo = GlobalSingleton.DataModel.GetGeodesy();
                return NaviModel.MerlinUtil.getPath(getMerlinResponse(input, "getinspectpath.json", geo), geo);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError(e.Message);
            }
            return new List<EVector3D>();
        }

        private string[] getMerlinResponse(object input, string commandname, SimpleGeodesy geo)
        {
            if (!merlinExists())
            {
                // If the executable is missing, the user gets an alert and no input file is
                // written.
                AlertAbout.Error("87934165", exe + " does not exist");
                return new string[0];
            }
            string tempFolder = EUtil.getTempFolder("merlin_desktop");
            string text = tempFolder + "\\" + commandname;
            // The command name is also the file name. Each call of the same kind overwrites the
            // previous input file in the temp folder.
            File.WriteAllText(text, JsonConvert.SerializeObject(input, Formatting.Indented));
            return read(text, geo);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        public override void Serialize(ESerializer ser)
        {
        }
    }

    class MerlinRest : IMerlin
    {
        public string url = "http://path-planner-test.example:8080/v0/";
        HttpClient client = new HttpClient();
        public List<EVector3D> getPathForSurvey(JSurvey input)
        {
            List<EVector3D> vs = new List<EVector3D>();
            try {
                
                string json = getSurveyJson(input);
                // A null result means post already alerted on the failure, so the empty list is
                // returned without another alert.
                JObject o = post("behaviors/plan", json, null);
                if (o == null)
                    return vs;
                SimpleGeodesy proj = GlobalSingleton.DataModel.GetGeodesy();
                // Unlike the desktop route, the service replies in easting/northing metres, so no
                // geodesy conversion is applied. The fetched geodesy is not used in this loop.
                foreach(var p in o["line"]){
                    var X = p["easting_m"] as JValue;
                    var Y = p["northing_m"] as JValue;
                    var Z = p["z"] as JValue;

                    // Each point must carry easting_m, northing_m and z; a missing field or
                    // non-numeric value throws and the points collected so far are returned after
                    // the alert.
                    double x = (double)X;
                    double y = (double)Y;
                    double z = (double)Z;
                    vs.Add(new EVector3D(x, y, z));
                }
                return vs;
            } catch (Exception e) {
                AlertAbout.Error("6835198", "Path for survey. " + e.Message);
            }
            return vs;
        }
        private static string getSurveyJson(JSurvey input)
        {
            // TypeNameHandling.Auto adds type names only where a value's runtime type differs from
            // its declared type. The result is then passed through JsonUtil.pack_uggly_class_names
            // before sending.
            JsonSerializerSettings set = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
            string oo = Newtonsoft.Json.JsonConvert.SerializeObject(input, Newtonsoft.Json.Formatting.Indented, set);
            return JsonUtil.pack_uggly_class_names(oo);
        }
        public JObject get(string command, RequestStatus status) {
            try{
            string commandUrl = combine(url, command);
            // Blocks on the async call via Result. Any non-success status skips the body, falls
            // through to the E784532 alert and returns null.
            HttpResponseMessage response = client.GetAsync(commandUrl).Result;
                fillStatus(status, response);
            if (response.IsSuccessStatusCode)
                    return JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result) as JObject;
            } catch(Exception e) {
                AlertAbout.Error("E693241", e.Message);
                // An exception also sets the status text to ERROR. Control then continues to the
                // second alert below, so both alerts are raised.
                if (status != null) {
                    status.state = estate.Red;
                    status.status = "ERROR";
                }
            }
            AlertAbout.Error("E784532", "Couldn't get command: " + command);
            return null;
        }
        public JObject post(string command, String json, RequestStatus status)
        {
            try
            {
                string commandUrl = combine(url, command);
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = client.PostAsync(commandUrl, httpContent).Result;
                fillStatus(status, response);
                // The body is parsed whatever the status code, so error replies with JSON still
                // return an object. When present, its message and request_id replace the status
                // text set by fillStatus.
                JObject res = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result) as JObject;
                if (status != null && res != null)
                {
                    var s = res["message"];
                    var i = res["request_id"];
                    if (s != null)
                    {
                        status.status = s.ToString();
                    }
                    if (i != null)
                    {
                        status.request_id = i.Value<int>();
                    }
                }
                return res;
            }
            catch(Exception e)
            {
                if (status != null)
                    status.state = estate.Red;
                AlertAbout.Error("E693241", e.Message);
            }
            return null;
        }
        private void fillStatus(RequestStatus status, HttpResponseMessage response) {
            if (status == null)
                return;
            status.status = response.ReasonPhrase;
            // OK maps to Green and Accepted to Yellow. Every other code, including those listed,
            // maps to Red.
            if (response.StatusCode == HttpStatusCode.OK) {
                status.state = estate.Green;
            } else if (response.StatusCode==HttpStatusCode.Accepted) {
                status.state = estate.Yellow;
            }else if (response.StatusCode==HttpStatusCode.Conflict) {
                status.state = estate.Red;
            } else if (response.StatusCode==HttpStatusCode.InternalServerError) {
                status.state = estate.Red;
            } else if (response.StatusCode==HttpStatusCode.NotFound) {
                status.state = estate.Red;
            } else {
                status.state = estate.Red;
            }
        }
        private string combine(string baseurl, string command) {
            string u = baseurl.TrimEnd('/');
            string c = command.TrimStart('/');
            if (u.ToLower().StartsWith("http://")) {
                u = u.Substring(7);
                return "http://" + u + "/" + c;
            } else if (u.ToLower().StartsWith("https://")) {
                u = u.Substring(8);
                return "https://" + u + "/" + c;
            }
            return null;
        }
    }
}
