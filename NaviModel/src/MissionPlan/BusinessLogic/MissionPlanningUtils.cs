/*
 * Mission-planning helpers for deep copies of plain and ESerializable objects, reflection lookup
 * of assignable types, a 2D position transform under the active geodesy, and range-check messages
 * for edited values. RovInstrumentService decides whether an instrument list has changed and
 * merges a new list with an old one. Both use the same structural test of model name plus ordered
 * attribute names. ReuseInstrumentSettings carries the previous behavior's instrument settings
 * over to the current behavior when the general option allows it.
 */
using static NaviModel.ENMSelectable;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using NaviModel.MBE;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument;
using NaviModel.RovMission;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Media.TextFormatting;
using Alvetro.Utils;

namespace NaviModel.MissionPlan.BusinessLogic
{
    internal static class MissionPlanningUtils
    {

        /// <summary>
        /// Copies by a round trip through System.Text.Json. IncludeFields makes public fields
        /// travel along with public properties, while members the serializer skips come back with
        /// default values.
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            JsonSerializerOptions opts = new JsonSerializerOptions
            {
                IncludeFields = true
            };
            var json = System.Text.Json.JsonSerializer.Serialize(obj, opts);
            return System.Text.Json.JsonSerializer.Deserialize<T>(json, opts);
        }


        /// <summary>
        /// USE ONLY FOR ESERIALIZABLE CLASSES !!!
        /// A DeepCopy is needed to copy our Eserializable classes, but the
        /// DTO lib used (ObjectDupStd) does not support our implementation 
        /// with IDictionaryGuids. Use this method to only handle these copies
        /// </summary>
        /// <param name="copyFrom">Aka in obj</param>
        /// <param name="copyTo">Aka out obj</param>
        /// 
        public static void DeepCopyESerializable(ESerializable copyFrom, ESerializable copyTo, string uniqueName) 
        {
            // Saves copyFrom into an in-memory stream and rewinds it to 0, so Load reads the same
            // bytes back into copyTo under the same uniqueName.
            MemoryStream ms = new MemoryStream();
            ESerializer s = new ESerializer(ms);
            s.Save(copyFrom, uniqueName);
            ms.Position = 0;
            // The RefManager sits in Temp under "refmanager" while Load runs, and apply() is
            // called once Load is done. If Load throws, the key stays in Temp.
            RefManager refmanager = new RefManager();
            Alvetro.Common.Utils.Temp.set("refmanager", refmanager);
            s.Load(copyTo, uniqueName, new SimpleObjectFactory());
            refmanager.apply();
            Alvetro.Common.Utils.Temp.remove("refmanager");
        }

        /// <summary>
        /// Scans every assembly loaded at call time. The result can include targetType itself and
        /// interfaces or abstract types assignable to it, not only concrete classes.
        /// </summary>
        public static List<Type> GetTypesOfType(Type targetType)
        {
            List<Type> implementations = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypesSafe())
                .Where(targetType.IsAssignableFrom)
                .ToList();

            return implementations;
        }


        /// <summary>
        /// Only the horizontal part of location is used. With no datum shift defined it is returned
        /// as is; otherwise a NADCON setup takes the forward transformation and any other setup the
        /// reverse one.
        /// </summary>
        public static EVector2D EVector3dToWGS84_deg(EVector3D location)
        {
            EVector2D latLong  = location.to2D();
          
            if (GlobalSingleton.DataModel.GetGeodesy().DatumShiftDefined)
            {
                if(GlobalSingleton.DataModel.GetGeodesy().IsNADCONTransformation)
                  latLong = GlobalSingleton.DataModel.GetGeodesy().ForwardTransformation_deg(location.to2D());
                else
                  latLong = GlobalSingleton.DataModel.GetGeodesy().ReverseTransformation_deg(location.to2D());
            }
            return latLong;
        }

        public static string GetErrorSpeedAndSpecifyMinMaxInKnot(double speed_mps, double min_kt, double max_kt)
        {
            // The speed and both knot bounds are brought to the same display unit, the knots by
            // way of m/s, so GetError compares like with like and its message shows the bounds in
            // that unit.
            double num = speed_mps * GlobalUnitScheme.GetSpeedUnitScale();
            double min = EUtil.knots2mps(min_kt) * GlobalUnitScheme.GetSpeedUnitScale();
            double max = EUtil.knots2mps(max_kt) * GlobalUnitScheme.GetSpeedUnitScale();
            return GetError(num, min, max);
        }

        /// <summary>
        /// Used by EInterfaceForm in order to determine whether a customized value in a control is correct or not
        /// </summary>
        /// <param name="number">Number to be tested</param>
        /// <param name="min">Minimum number, default value corresponds to unbounded</param>
        /// <param name="max">Maximum number, default value corresponds to unbounded</param>
        /// <returns></returns>
        public static string GetError(double number,
            double min = double.MinValue,
            double max = double.MaxValue)
        {
            // Default bounds mean unbounded, so with both left at their defaults any number
            // returns null, meaning no error. With min 0 and max left default, a number that lt
            // finds below 0 returns "Value must be greater or equal to 0".
            if (min == double.MinValue && max == double.MaxValue) return null;
            if (max == double.MaxValue && number.lt(min)) return $"Value must be greater or equal to {min}";
            if (min == double.MinValue && number.gt(max)) return $"Value must be less or equal to {max}";
            if (number.isInRange(min, max)) return null;
            return $"Value must be between {min} and {max}";
        }
    }

    public static class RovInstrumentService
    {
        
        /// <summary>
        /// A different count, or any pair at the same index differing in model name or attribute
        /// names, means an update. The same instruments in another order also count as a change.
        /// </summary>
        public static bool  InstrumentsNeedUpdate(List<RovInstrument> a, List<RovInstrument> b)
        {
            if (EqualInstrumentLists(a, b))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The result follows the order of newInstruments. A new instrument that matches an old one
        /// is replaced by that old copy, keeping its settings; an unmatched one is added as given;
        /// old instruments missing from the new list are dropped. For example, old [A set to 1] and
        /// new [A set to 5, B] give [A set to 1, B].
        /// </summary>
        public static List<RovInstrument> updateInstruments(List<RovInstrument> Instruments, List<RovInstrument> newInstruments)
        {
            // Both lists are cloned by a Newtonsoft JSON round trip, so the returned list shares
            // no objects with either argument.
            newInstruments = JsonConvert.DeserializeObject<List<RovInstrument>>(
                JsonConvert.SerializeObject(newInstruments));

            List<RovInstrument> origInstruments = JsonConvert.DeserializeObject<List<RovInstrument>>(
                JsonConvert.SerializeObject(Instruments));

            List<RovInstrument> updatedList = new List<RovInstrument>();


            foreach (RovInstrument newInstrument in newInstruments)
            {
                bool found = false;
                // The first matching old instrument wins, so two new instruments that both match
                // it get the same object in the result.
                foreach (RovInstrument origInstrument in origInstruments) 
                {
                    if (EqualInstruments(newInstrument, origInstrument))
                    {
                        //keep old props
                        updatedList.Add(origInstrument);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    updatedList.Add(newInstrument);
                }

            }


           
            return updatedList;


        }

        private static bool EqualInstrumentLists(List<RovInstrument> a, List<RovInstrument> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (var i = 0; i < a.Count; i++)
            {
                if (!EqualInstruments(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares structure only: the model name and the attribute names in order. Attribute
        /// values and enabled state are ignored.
        /// </summary>
        private static bool EqualInstruments(RovInstrument a, RovInstrument b)
        {
            if (a.Model.m_sName != b.Model.m_sName || a.Model.Attributes.Count != b.Model.Attributes.Count)
            {
                return false;
            }

            for (var i = 0; i < a.Model.Attributes.Count; i++)
            {
                if (a.Model.Attributes[i].Name != b.Model.Attributes[i].Name)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing for a null list, when the ReuseInstrumentSettings general setting is off,
        /// or when the current behavior is first in the list or absent from it (IndexOf then gives
        /// -1).
        /// </summary>
        public static void ReuseInstrumentSettings(List<MissionBehavior> behaviors, MissionBehavior currentMissionBehavior) 
        {
            if (behaviors == null)
            {
                return;
            }
            if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().ReuseInstrumentSettings)
            {

                var CurrBehaviorPosition = behaviors?.IndexOf(currentMissionBehavior)??0;
                if (CurrBehaviorPosition > 0)
                {
                    var prebehavior = behaviors?.ElementAt(CurrBehaviorPosition - 1);
                    if (prebehavior != null)
                    {
                        var preInstruments = prebehavior.EModel.Instruments;
                        // Settings are copied by index and assume both behaviors list their
                        // instruments in the same order. Only indices present in both
                        // behaviors are copied.
                        for (int i = 0; i < preInstruments.Count && i < currentMissionBehavior.EModel.Instruments.Count; i++)
                        {
                            var newInstrument = currentMissionBehavior.EModel.Instruments[i];
                            if (i >= 0 && i < preInstruments.Count)
                            {
                                // Copies the enabled flag and the attributes of the instrument at
                                // the same index in the previous behavior.
                                newInstrument.SetEnabled(preInstruments[i].GetEnabled());

                                var serializedAttributes = JsonConvert.SerializeObject(preInstruments[i].Model.Attributes);
                                newInstrument.Attributes = JsonConvert.DeserializeObject<List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig>>(serializedAttributes);

                                newInstrument.Attributes = preInstruments[i].cloneAttributes();
                            }
                        }

                    }
                }
               

            }

               

        }
    }


}
