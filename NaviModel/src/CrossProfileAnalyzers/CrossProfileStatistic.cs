/*
 * Keeps analyzer statistics for each profile centre point and saves them to, and loads them from,
 * a separate file through ESerializer. Values are stored as strings in a two-level map. The outer
 * key is the centre point's ToString text, and the inner key is an analyzer name with a statistic
 * type, so a point holds at most one value per analyzer and type. Add writes into the map and
 * GetData and GetDataTypes read it. SaveData flattens the map into CrossprofileDataObject items,
 * and grs rebuilds it from them when LoadData reads a file; Serialize links this to the project's
 * own save and load.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using NaviModel.ProjectTree;

namespace NaviModel.CrossProfileAnalyzers
{
    public class CrossProfileStatistic
    {
        /// <summary>
        /// Keyed by point text rather than by EVector3D, so a lookup matches only when ToString
        /// gives the same text. The outer map is concurrent; the inner maps are plain Dictionary
        /// instances.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<Tuple<string/*AnalyzerName*/, ProfileAnalyzer.StatisticType>, string>> _Data =
                new ConcurrentDictionary<string, Dictionary<Tuple<string/*AnalyzerName*/, ProfileAnalyzer.StatisticType>, string>>();
        /// <summary>
        /// Inserts or overwrites: a second Add for the same point, analyzer and type replaces the
        /// earlier value. If an entry for the point appears between ContainsKey and TryAdd, TryAdd
        /// returns false and the existing inner map is used.
        /// </summary>
        public void Add(EVector3D centerPoint, string analyzerName, ProfileAnalyzer.StatisticType type, string data)
        {
            string ce = centerPoint.ToString();
            if(!_Data.ContainsKey(ce))
            {
                _Data.TryAdd(ce, new Dictionary<Tuple<string, ProfileAnalyzer.StatisticType>, string>());
            }
            Tuple<string, ProfileAnalyzer.StatisticType> ty = new Tuple<string, ProfileAnalyzer.StatisticType>(analyzerName, type);
            if (!_Data[ce].ContainsKey(new Tuple<string, ProfileAnalyzer.StatisticType>(analyzerName, type)))
            {
                _Data[ce].Add(ty, data);
            }
            else
            {
                _Data[ce][ty] = data;
            }
        }
        /// <summary>
        /// Formatted with the invariant culture before storing.
        /// </summary>
        public void Add(EVector3D centerPoint, string analyzerName, ProfileAnalyzer.StatisticType type, int data)
        {
            Add(centerPoint, analyzerName, type, data.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// The invariant culture stores, for example, 2.5 rather than 2,5, so the stored text does
        /// not depend on the machine's locale.
        /// </summary>
        public void Add(EVector3D centerPoint, string analyzerName, ProfileAnalyzer.StatisticType type, double data)
        {
            Add(centerPoint, analyzerName, type, data.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Returns null for a null point, an unknown point, or a missing analyzer and type pair.
        /// </summary>
        public string GetData(EVector3D centerPoint, string analyzerName, ProfileAnalyzer.StatisticType type)
        {
            if (centerPoint != null)
            {
                string ce = centerPoint.ToString();
                if (_Data.ContainsKey(ce))
                {
                    Tuple<string, ProfileAnalyzer.StatisticType> ty = new Tuple<string, ProfileAnalyzer.StatisticType>(analyzerName, type);
                    if (_Data[ce].ContainsKey(ty))
                        return _Data[ce][ty];
                }
            }
            return null;
        }

        /// <summary>
        /// Lists each distinct analyzer and type pair found at any point, once per pair. The order
        /// follows dictionary enumeration and is not sorted.
        /// </summary>
        public List<CrossProfileDataTypes> GetDataTypes()
        {
            Dictionary<string, HashSet<ProfileAnalyzer.StatisticType>> dataFiltered = new Dictionary<string, HashSet<ProfileAnalyzer.StatisticType>>();
            foreach(var data in _Data.Values)
            {
                foreach(var k in data.Keys)
                {
                    if(!dataFiltered.ContainsKey(k.Item1))
                    {
                        dataFiltered.Add(k.Item1, new HashSet<ProfileAnalyzer.StatisticType>());
                    }
                    if(!dataFiltered[k.Item1].Contains(k.Item2))
                    {
                        dataFiltered[k.Item1].Add(k.Item2);
                    }
                }
            }
            List<CrossProfileDataTypes> dataTypes = new List<CrossProfileDataTypes>();
            foreach (var type in dataFiltered)
            {
                foreach(var dat in type.Value)
                {
                    dataTypes.Add(new CrossProfileDataTypes(type.Key, dat));
                }
            }
            return dataTypes;
        }
        /// <summary>
        /// Every value stored at one point, with its analyzer and type; empty when the point has
        /// none.
        /// </summary>
        public List<CrossProfileDataSet> GetData(EVector3D centerPoint)
        {
            string ce = centerPoint.ToString();
            List<CrossProfileDataSet> data = new List<CrossProfileDataSet>();
            if(_Data.ContainsKey(ce))
            {
                foreach(var d in _Data[ce])
                {
                    data.Add(new CrossProfileDataSet(d.Key.Item1, d.Key.Item2, d.Value));
                }
            }
            return data;
        }

        /// <summary>
        /// One stored value, with the analyzer and type it belongs to.
        /// </summary>
        public class CrossProfileDataSet : CrossProfileDataTypes
        {
            public string Data;
            public CrossProfileDataSet(string analyzerName, ProfileAnalyzer.StatisticType type, string data) : base(analyzerName, type)
            {
                Data = data;
            }
        }
        /// <summary>
        /// Analyzer name and statistic type without a value, as returned by GetDataTypes.
        /// </summary>
        public class CrossProfileDataTypes
        {
            public string CrossProfileAnalyzer;
            public ProfileAnalyzer.StatisticType DataType;

            public CrossProfileDataTypes(string analyzerName, ProfileAnalyzer.StatisticType type)
            {
                CrossProfileAnalyzer = analyzerName;
                DataType = type;
            }
        }

        /// <summary>
        /// Saves to a fixed file name in the ProfilesManager folder and remembers the path in
        /// SaveFile.
        /// </summary>
        public void SaveProfileAnalyserFile()
        {
            string ProfileDir = ProfilesManager.GetFolderPath(true);
            SaveFile = Path.Combine(ProfileDir, "ProfileAnalyser" + ProfilesManager.fileExtension);
            SaveData(SaveFile);
        }

        private string SaveFile = null;
        /// <summary>
        /// On save, writes the data file next to the data model's save path and stores its path,
        /// relative to the serializer, under "file". On load, reads that path back, makes it
        /// absolute and replaces the data with the file's contents.
        /// </summary>
        internal void Serialize(ESerializer ser)
        {
            if (ser.IsSaving())
            {
                SaveFile = GlobalSingleton.DataModel.GetSavePath("ProfileAnalyser") + ".xml";
                SaveData(SaveFile);
                string relFile = ser.GetRelativePath(SaveFile);
                ser.SerializeString(ref relFile, "file", "");
            }
            if(ser.IsLoading())
            {
                string relDestination = "";
                ser.SerializeString(ref relDestination, "file", "");
                SaveFile = ser.GetAbsolutePath(relDestination);
                LoadData(SaveFile);
            }
        }

        /// <summary>
        /// grs receives the loaded content, and Factory builds each list item from its stored type
        /// name.
        /// </summary>
        public void LoadData(string sFile)
        {
            ESerializer ser = new ESerializer(sFile);
            ExternalFileSerializer d = new ExternalFileSerializer(grs, null, GetTypeName);
            ser.Load(d, "CrossProfileAnalyzerData", new Factory());
        }
        /// <summary>
        /// Creates a CrossprofileDataObject for its own type name and returns null for any other.
        /// </summary>
        public class Factory : IObjectFactory
        {
            public ESerializable CreateSerializable(string sTypeName, string guid)
            {
                if (sTypeName == CrossprofileDataObject.s_GetTypeName())
                    return new CrossprofileDataObject();
                return null;
            }
        }
        /// <summary>
        /// Replaces all data with the items read. The map is cleared first, then rebuilt with the
        /// same insert-or-overwrite rule as Add, so a duplicated point, analyzer and type in the
        /// file keeps its last value. The list name must match the one SaveData writes.
        /// </summary>
        private void grs(ESerializer ser)
        {
            List<CrossprofileDataObject> items = new List<CrossprofileDataObject>();
            ser.SerializeList(ref items, "CrossProfileAnalyzerData");
            _Data.Clear();
            foreach(var item in items)
            {
                // The key is rebuilt from the loaded vector's text, so it equals the saved key
                // only if EVector3D's ToString and string constructor round-trip.
                string ce = item.centerPoint.ToString();
                if (!_Data.ContainsKey(ce))
                {
                    _Data.TryAdd(ce, new Dictionary<Tuple<string, ProfileAnalyzer.StatisticType>, string>());
                }
                Tuple<string, ProfileAnalyzer.StatisticType> ty = new Tuple<string, ProfileAnalyzer.StatisticType>(item.analyzerName, item.dataType);
                if (!_Data[ce].ContainsKey(ty))
                {
                    _Data[ce].Add(ty, item.data);
                }
                else
                {
                    _Data[ce][ty] = item.data;
                }
            }
        }

        /// <summary>
        /// One flattened map entry as it is written to and read from the file.
        /// </summary>
        private class CrossprofileDataObject : ESerializable
        {
            public EVector3D centerPoint;
            public string analyzerName;
            public ProfileAnalyzer.StatisticType dataType;
            public string data;

            public static string s_GetTypeName() { return "CrossprofileDataObject"; }
            public string GetTypeName() { return s_GetTypeName(); }

            public void Serialize(ESerializer ser)
            {
                ser.SerializeVector(ref centerPoint, "centerpoint");
                ser.SerializeString(ref analyzerName, "analyzername", "");
                // A missing datatype reads as AIC.
                ser.SerializeEnum(ref dataType, "datatype", ProfileAnalyzer.StatisticType.AIC);
                ser.SerializeString(ref data, "data", "");
            }

            public CrossprofileDataObject()
            { }

            public CrossprofileDataObject(EVector3D center, string analyzername, ProfileAnalyzer.StatisticType dataType, string data)
            {
                this.centerPoint = center;
                this.analyzerName = analyzername;
                this.dataType = dataType;
                this.data = data;
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }
        }

        /// <summary>
        /// Flattens every point, analyzer and type into one item and writes them all as a list
        /// under the name grs reads.
        /// </summary>
        private void SaveData(string sFile)
        {
            ESerializer ser = new ESerializer(sFile);
            List<CrossprofileDataObject> items = new List<CrossprofileDataObject>();
            ExternalFileSerializer d = new ExternalFileSerializer(fileSer =>
            {
                foreach (var pd in _Data.Keys)
                {
                    foreach (var pdt in _Data[pd].Keys)
                    {
                        // new EVector3D(pd) parses the point back from its key text, so the saved
                        // vector is whatever that text yields.
                        items.Add(new CrossprofileDataObject(new EVector3D(pd), pdt.Item1, pdt.Item2, _Data[pd][pdt]));
                    }
                }
                fileSer.SerializeList(ref items, "CrossProfileAnalyzerData");
            }, null, GetTypeName);
            ser.Save(d, "CrossProfileAnalyzerData");
        }

        public string GetTypeName() { return "CrossProfileAnalyzerData"; }
    }
}
