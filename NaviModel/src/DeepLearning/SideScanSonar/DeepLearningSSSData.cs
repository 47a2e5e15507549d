/*
 * Parses a JSON detection result into side-scan sonar target objects and filters them by response.
 * Each element of the "targets" array must hold row, column and respons in its first three
 * entries. An element that fails to convert is skipped. If the whole document fails, SssObjects
 * becomes null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.DeepLearning.SideScanSonar
{
    public class DeepLearningSSSData
    {
        public List<DeepLearningSSSObject> SssObjects { get; private set; }

        public DeepLearningSSSData(string json)
        {
            SssObjects = JsonToList(json);
        }

        public List<DeepLearningSSSObject> GetTargets(float responsThreshold)
        {
            // The threshold is inclusive: 0.5 keeps a response of exactly 0.5. Returns null when
            // parsing failed.
            return SssObjects?.Where(t => t.Response >= responsThreshold).ToList();
        }

        private List<DeepLearningSSSObject> JsonToList(string json)
        {
            List<DeepLearningSSSObject> objects = new List<DeepLearningSSSObject>();
            try
            {
                dynamic jsonObj = JsonConvert.DeserializeObject(json);
                foreach (var item in jsonObj.targets)
                {
                    try
                    {
                        var obj = new DeepLearningSSSObject();
                        obj.Row = (int)item[0].row;
                        obj.Column = (int)item[1].column;
                        obj.Response = (float)item[2].respons;
                        obj.Type = SSSType.Target;

                        objects.Add(obj);
                    }
                    catch { }
                }
            }
            catch
            {
                objects = null;
            }

            return objects;
        }
    }
}
