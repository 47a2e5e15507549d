/*
 * Converts ROV missions between the program's behaviour objects and a JSON action-list format made
 * of the J-prefixed classes. When writing, it serializes with full type names and then shortens
 * every "$type" entry of a JSON class to a plain "type" entry. When reading, it expands those
 * entries back before deserializing, so both steps must build matching patterns. Positions are in
 * centimetres on the mission side and in metres in the JSON, so each crossing multiplies by 100 or
 * by 0.01.
 */
using Alvetro;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using JsonRovMissionClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NaviModel
{
    class JsonUtil
    {
        /// <summary>
        /// Overwrites fn with the packed JSON.
        /// </summary>
        public static void saveasjson(Object k, string fn)
        {
            string json = getJsonString(k);
            File.WriteAllText(fn, json);

        }

        public static string getJsonString(Object k)
        {
            JsonSerializerSettings st = new JsonSerializerSettings();
            // TypeNameHandling.All writes a "$type" entry at the start of each object, which
            // pack_uggly_class_names then rewrites. Indented formatting gives the exact "key":
            // "value" spacing its patterns expect.
            st.TypeNameHandling = TypeNameHandling.All;
            string json_with_csharp_type_names = JsonConvert.SerializeObject(k, Newtonsoft.Json.Formatting.Indented, st);
            return pack_uggly_class_names(json_with_csharp_type_names);
        }


        /**
         * converts json from XX{} to type:XX
         */
        public static string pack_uggly_class_names(string json)
        {
            // Each type that isJsonClass accepts gets one pattern. The pattern is the "$type"
            // entry naming JsonRovMissionClasses.J plus the type name without its first letter, in
            // the assembly of JActionList, with its trailing comma. For JDive that entry becomes
            // "type": "Dive",. Any other "$type" entry, such as those written for lists, stays
            // unchanged.
            Type[] n = Assembly.GetExecutingAssembly().GetTypesSafe();
            foreach (Type t in n)
            {
                if (isJsonClass(t))
                {
                    string old = "\"$type\": \"JsonRovMissionClasses.JQQQ, " + typeof(JActionList).Assembly.GetName().Name + "\",";
                    string newer = "\"type\": \"QQQ\",";


                    string token = t.Name.Substring(1);
                    old = old.Replace("QQQ", token);
                    newer = newer.Replace("QQQ", token);

                    json = json.Replace(old, newer);
                }
            }

            return json;
        }

        /**
         * converts json from type:XX to XX{}
         */
        private static string unpack_to_uggly_class_names(string json)
        {
            Type[] n = Assembly.GetExecutingAssembly().GetTypesSafe();
            foreach (Type t in n)
            {
                if (isJsonClass(t))
                {
                    // These patterns carry no trailing comma, so a "type" entry is expanded even
                    // when it is the last one in its object. The closing quote keeps one token
                    // from matching inside a longer one.
                    string newer = "\"type\": \"QQQ\"";
                    string old = "\"$type\": \"JsonRovMissionClasses.JQQQ, " + typeof(JActionList).Assembly.GetName().Name + "\"";

                    string token = t.Name.Substring(1);
                    old = old.Replace("QQQ", token);
                    newer = newer.Replace("QQQ", token);

                    json = json.Replace(newer, old);
                }
            }

            return json;
        }

        private static bool isJsonClass(Type t)
        {
            try
            {
                // Any exception thrown by these checks is swallowed, and the type then counts as
                // not a JSON class.
                if (t.IsSubclassOf(typeof(JBehavior)))
                {
                    return true;
                }
                if (t.Namespace == "JsonRovMissionClasses")//catches instruments, waypoints and the likes
                {
                    return true;
                }
            }
            catch(Exception) { }

            return false;
        }



        /// <summary>
        /// A null list gives an empty list, and null points become null waypoints. No scaling is
        /// done here, so callers pass metres.
        /// </summary>
        public static List<JWaypointEN> toWaypointList(List<EVector3D> path_m)
        {
            List<JWaypointEN> res = new List<JWaypointEN>();
            if (path_m == null)
            {
                return res;
            }
            foreach (var p in path_m)
            {
                res.Add(toWaypointEN(p));
            }

            return res;
        }

        private static JWaypointEN toWaypointEN(EVector3D pos_m)
        {
            if (pos_m == null)
            {
                return null;
            }

            return new JWaypointEN() { easting_m = pos_m.x, northing_m = pos_m.y, z_pos_m = pos_m.z };
        }

        private static List<JPosition> poslist2jposlist(List<EVector3D> path_m)
        {
            List<JPosition> res = new List<JPosition>();
            if (path_m == null)
            {
                return res;
            }
            foreach (var p in path_m)
            {
                res.Add(pos2jpos(p));
            }

            return res;
        }

        /// <summary>
        /// Only easting and northing are kept and z is dropped. jpos2pos puts 0 back as z.
        /// </summary>
        private static JPosition pos2jpos(EVector3D pos_m)
        {
            if (pos_m == null)
            {
                return null;
            }

            return new JPosition() { easting_m = pos_m.x, northing_m = pos_m.y };
        }

        private static EVector3D jpos2pos(JPosition p)
        {
            if (p == null)
            {
                return null;
            }

            return new EVector3D(p.easting_m, p.northing_m, 0);
        }

        private static List<EVector3D> jposlist2poslist(List<JPosition> pts)
        {
            List<EVector3D> res = new List<EVector3D>();
            if (pts == null)
            {
                return res;
            }
            foreach (var p in pts)
            {
                res.Add(jpos2pos(p));
            }

            return res;
        }

        /// <summary>
        /// Loads a ROV mission from the ActionList format
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public static RovMission_Not_Used tryloadFromJActionListFormat(string fn)
        {
            // Errors reading the file are not caught here. RovMissionFromJSon logs only errors
            // from parsing and converting.
            var s = File.ReadAllText(fn);
            var res = RovMissionFromJSon(s);
            if (res == null)
            {
                return null;
            }
            // The mission is named after the file, so "survey.json" gives "survey".
            res.EModel.Name = Path.GetFileNameWithoutExtension(fn);
            return res;
        }




        /// <summary>
        /// Returns null after logging, both for a null string and for any exception thrown while
        /// expanding, deserializing or converting.
        /// </summary>
        public static RovMission_Not_Used RovMissionFromJSon(string s)
        {
            try
            {
                if (s == null)
                {
                    GlobalSingleton.LogError("E5467129 No json");
                    return null;
                }
                return  RovMissionFromJSon_Risky(s);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("E591654 " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Allow fail
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static RovMission_Not_Used RovMissionFromJSon_Risky(string s)
        {
            var settings = new JsonSerializerSettings();
            settings.TypeNameHandling = TypeNameHandling.All;
            // The "$type" entries unpacked from "type" above are read wherever they stand in an object.
            settings.MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead;
            // The short "type" entries must be expanded before deserializing so the J classes can
            // be created from their "$type" names.
            s = unpack_to_uggly_class_names(s);
            var jActionList = JsonConvert.DeserializeObject<JActionList>(s, settings);


            RovMission_Not_Used rovmark = new RovMission_Not_Used();
            rovmark.mission_id = jActionList.mission_id;

            // Only JNewBehaviors actions are read and every other action is ignored. Behaviours
            // that createRovBehavior does not know are left out. A null result or a null actions
            // list throws here, and the caller logs it.
            foreach (var action in jActionList.actions)
            {
                if (action is JNewBehaviors)
                {
                    foreach (var behavior in (action as JNewBehaviors).behaviors)
                    {
                        RovMission.MissionBehavior rovBehavior = createRovBehavior(behavior);
                        if (rovBehavior != null)
                        {
                            rovmark.AddChildNoLog(rovBehavior);
                        }
                    }
                }
            }
            // Called once, after every behaviour has been added.
            rovmark.initNextId();
            return rovmark;
        }

        /// <summary>
        /// Creates the object shared from JSon format
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        public static RovMission.MissionBehavior createRovBehavior(JBehavior j)
        {
            // Only these six kinds are read back. Any other JBehavior returns null, and the caller
            // skips it.
            if (j is JDive)
            {
                return createRovDive(j as JDive);
            }
            if (j is JRoute)
            {
                return createRovRoute(j as JRoute);
            }
            if (j is JSurvey)
            {
                return createRovSurvey(j as JSurvey);
            }
            if (j is JSurface)
            {
                return createRovSurface(j as JSurface);
            }
            if (j is JWait)
            {
                return createRovWait(j as JWait);
            }
            if(j is JCardinal)
            {
                return createRovCardinal(j as JCardinal);
            }

            return null;
        }

        private static RovMission.MissionBehavior createRovCardinal(JCardinal j)
        {
            RovCardinal rm = new RovCardinal();
            copyBehavior(j, rm);
            return rm;
        }

        private static RovSurface createRovSurface(JSurface j)
        {
            RovSurface rm = new RovSurface();
            copyBehavior(j, rm);
            return rm;
        }

        private static RovMission.MissionBehavior createRovWait(JWait j)
        {

            RovWait rm = new RovWait();
            // minutes is stored unchanged as the wait time.
            rm.EModel.time = j.minutes;
            copyBehavior(j, rm);
            return rm;
        }

        private static RovSurvey createRovSurvey(JSurvey j)
        {
            RovSurvey rm = new RovSurvey();
            copyBehavior(j, rm);
            rm.EModel.zmode = j.zmode;
            rm.EModel.z_m = j.z;
            rm.EModel.linespacing_m = j.linespacing;
            rm.EModel.surveyDirection_deg = j.surveydirection;
            rm.EModel.speed_mps = j.speed;

            // The area and the starting point are in metres in the JSON and are multiplied by 100.
            // The starting point's z is set to 0.
            rm.EModel.controlPoints_cm = Geometry.scale(jposlist2poslist(j.area), 100);
            rm.EModel.startingPoint_cm = new EVector3D(j.startingpoint.easting_m * 100, j.startingpoint.northing_m * 100, 0);

            rm.setPoints(loadpoints(j.waypoints));
            return rm;
        }

        internal static RovRoute createRovRoute(JRoute j)
        {


            RovRoute rm = new RovRoute();
            copyBehavior(j, rm);
            rm.EModel.zmode = j.zmode;
            rm.EModel.speed_mps = j.speed;
            rm.EModel.finalHeading_deg = j.finalheading;
            rm.setPoints(loadpoints(j.waypoints));
            return rm;
        }

        /// <summary>
        /// Every waypoint, z included, is multiplied by 100, so (12.5, 40, 3) m becomes (1250,
        /// 4000, 300).
        /// </summary>
        private static List<EVector3D> loadpoints(List<JWaypointEN> vv)
        {
            var l = new List<EVector3D>();
            foreach (var w in vv)
            {
                EVector3D e=new EVector3D(w.easting_m, w.northing_m, w.z_pos_m);
                l.Add(e*100);
            }
            return l;
        }

        internal static RovDive createRovDive(JDive j)
        {

            RovDive rm = new RovDive();
            copyBehavior(j, rm);
            rm.EModel.zmode = j.zmode;
            rm.EModel.z_m = j.z;

            return rm;
        }

        private static void copyBehavior(JBehavior s, RovMission.MissionBehavior d)
        {
            d.Id = s.id;
            // Each instrument state becomes a new instrument with the same name and enabled flag,
            // added to the behaviour.
            foreach (var i in s.instrumentstates)
            {
                var r = createRovInstrument(i);
                d.AddInstrument(r);
            }
       
        }

        public static RovMission.RovInstrument createRovInstrument(JInstrumentState k)
        {
            return new RovMission.RovInstrument() { Model = { m_sName = k.name, Enabled = k.enabled } };
        }


        public static List<JBehavior> getBehaviors(Mission rovm)
        {
            List<JBehavior> res = new List<JBehavior>();
            // Behaviours of kinds that getBehavior does not know are added to the list as null
            // entries.
            foreach (var b in rovm?.getSelectables<RovMission.MissionBehavior>())
            {
                JBehavior j = getBehavior(b);
                res.Add(j);
            }
            return res;
        }

        public static JBehavior getBehavior(RovMission.MissionBehavior b)
        {
            // RovInspect and RovSearch are handled here but not in createRovBehavior, so they are
            // written out but not read back.
            if(b is RovDive)
            {
                return getDive(b as RovDive);
            }
            if (b is RovRoute)
            {
                return getRoute(b as RovRoute);
            }
            if (b is RovSurvey)
            {
                return getSurvey(b as RovSurvey);
            }
            if (b is RovSurface)
            {
                return getSurface(b as RovSurface);
            }
            if (b is RovWait)
            {
                return getWait(b as RovWait);
            }
            if (b is RovInspect)
            {
                return getInspect(b as RovInspect);
            }
            if (b is RovSearch)
            {
                return getSearch(b as RovSearch);
            }
            if (b is RovCardinal)
            {
                return getCardinal(b as RovCardinal);
            }
            return null;

        }

        private static JBehavior getCardinal(RovCardinal d)
        {
            // The JCardinal is built from the behaviour, and then copyBehavior sets its id and
            // instrument states.
            JCardinal j = new JCardinal(d);
            copyBehavior(d, j);
            return j;
        }

        private static JSurface getSurface(RovSurface d)
        {
            JSurface j = new JSurface();
            copyBehavior(d, j);
            return j;
        }

        private static JBehavior getWait(RovWait d)
        {
            // The JSON wait is built only by the JWait constructor; copyBehavior is not called
            // here.
            return new JWait(d);
        }

        public static JSurvey getSurvey(RovSurvey d)
        {
            JSurvey j = new JSurvey();
            copyBehavior(d, j);
            j.zmode = d.EModel.zmode;
            j.z = d.EModel.z_m;
            j.linespacing = d.EModel.linespacing_m;
            j.surveydirection = d.EModel.surveyDirection_deg;
            j.speed = d.EModel.speed_mps;
            // The starting point and the area come from the centimetre getters and are scaled by
            // 0.01. The waypoints take the control points and the survey's z_m.
            j.startingpoint = getStartingPoint(d);
            j.area = getArea(d);
            j.waypoints = getwaypoints(d.getControlPoints(), d.EModel.z_m);

            return j;
        }

        public static JInspect getInspect(RovInspect d)
        {
            return new JInspect(d);
        }
        public static JSearch getSearch(RovSearch d)
        {
            return new JSearch(d);
        }

        private static List<JPosition> getArea(RovSurvey d)
        {
            return poslist2jposlist(Geometry.scale(d.getControlPoints_cm(), 0.01));
        }

        private static JPosition getStartingPoint(RovSurvey d)
        {
            return pos2jpos(d.getStartingPoint_cm() * 0.01);
        }

        private static JRoute getRoute(RovRoute d)
        {
            JRoute j = new JRoute();
            copyBehavior(d, j);
            j.zmode = d.EModel.zmode;
            j.speed = d.EModel.speed_mps;
            j.finalheading = d.EModel.finalHeading_deg;
            j.waypoints = getwaypoints(d.getControlPoints(), d.EModel.z_m);

            return j;
        }

        private static List<JWaypointEN> getwaypoints(List<EVector3D> v, double z_m)
        {
            // Points are scaled from centimetres to metres, and then every z is overwritten with
            // z_m, so all waypoints share the behaviour's single depth. For example, (120000,
            // 45000, 300) cm with z_m 25 gives (1200, 450, 25).
            var l = Geometry.scale(v, 0.01);
            foreach (var p in l)
            {
                p.z = z_m;
            }
            return toWaypointList(l);
        }

        private static JDive getDive(RovDive d)
        {
            JDive j = new JDive();
            copyBehavior(d, j);
            j.z = d.EModel.z_m;
            j.zmode = d.EModel.zmode;
            return j;
        }
        private static void copyBehavior(RovMission.MissionBehavior from, JBehavior to)
        {
            // Replaces any instrument state list the JSON object already had with one built from
            // the behaviour's instruments.
            to.id = from.Id;
            to.instrumentstates = getInstrumentStates(from); 
        }

        public static List<JInstrumentState> getInstrumentStates(RovMission.MissionBehavior k)
        {
            List<JInstrumentState> res = new List<JInstrumentState>();
            foreach (var i in k.GetInstruments())
            {
                JInstrumentState j = getInstrument(i);
                res.Add(j);
            }
            return res;
        }

        private static JInstrumentState getInstrument(RovMission.RovInstrument ri)
        {
            return new JInstrumentState() { name = ri.Model.m_sName, enabled = ri.Model.Enabled };
        }
    }
}
