/*
 * Feeds numeric live data into a property of a 3D model node. Both integer and double samples go
 * into one handler. That handler moves the work onto the UI thread, applies scale and then offset,
 * and walks from the data model to the project, its 3D model manager and the node at NodePath. It
 * then sets the property named by PropertyId. The path, property id, offset and scale are
 * serialized and editable in the grid.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using static NaviModel.NM3DObject;
using NaviModel.ProjectTree;

namespace NaviModel.Live_Data {
    public class LivePropertyValueProvider : LiveDataProviderNode {
        /// <summary>
        /// The id of the field to assign the value to
        /// <para>See <see cref="NM3DObject.VisualNodeProperty"/> for list of possible field names</para>
        /// </summary>
        public string PropertyId = "";
        public string NodePath;
        private double _Scale = 1.0;
        private double _Offset = 0.0;

        /// <summary>
        /// Builds a provider bound to the given node path and calls Init with 1, false and a 15
        /// millisecond interval before returning it.
        /// </summary>
        public static LivePropertyValueProvider GetLiveDataNode(string nodePath) {
            LivePropertyValueProvider livePropertyValueProvider = new LivePropertyValueProvider {
                NodePath = nodePath
            };
            livePropertyValueProvider.Init(1, false, new TimeSpan(0, 0, 0, 0, 15));

            return livePropertyValueProvider;
        }

        public LivePropertyValueProvider() : base() { }

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "LivePropertyValueProvider"; }

        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);
            ser.SerializeString(ref NodePath, "NodePath");
            ser.SerializeString(ref PropertyId, "PropertyId", "");
            ser.SerializeDouble(ref _Offset, "Offset");
            ser.SerializeDouble(ref _Scale, "Scale");
        }

        /// <summary>
        /// Shows only the text after the last '/', so "Ship/Hull/Crane" gives "Link: Crane". A path
        /// with no '/' gives index -1 + 1 = 0, which shows the whole path.
        /// </summary>
        public override string GetName(List<TimeSeriesKey> dataProviders) => $"Link: {NodePath.Substring(NodePath.LastIndexOf('/') + 1)}";

        public override List<Type> IncludeTypes() => LiveDataHandler.NumericTypes;

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            dgc.addString("Node Path", "NodePath");
            dgc.addString("Property", "PropertyId");
            dgc.addDouble("Offset", "_Offset");
            dgc.addDouble("Scale", "_Scale");
        }

        private delegate void DataDelegate(double data, DateTime time, TimeSeriesKey dataProvider);

        internal override void NewData(double data, DateTime time, TimeSeriesKey dataProvider) => Data(data, time, dataProvider);

        /// <summary>
        /// The integer is widened to double, so both overloads share one handler.
        /// </summary>
        internal override void NewData(int data, DateTime time, TimeSeriesKey dataProvider) => Data(data, time, dataProvider);

        /// <summary>
        /// When called off the UI thread, the method posts itself to the main form and returns. The
        /// posted call runs again on the UI thread, where the check fails and the work proceeds.
        /// </summary>
        private void Data(double data, DateTime time, TimeSeriesKey dataProvider) {
            if (GlobalSingleton.MF_InvokeRequired) {
                GlobalSingleton.MF.BeginInvoke(new DataDelegate(Data), data, time, dataProvider);
                return;
            }

            // Scale is applied before offset: a raw 10 with scale 2 and offset 1 becomes 10 * 2 +
            // 1 = 21.
            data *= _Scale;
            data += _Offset;

            // If the project, model manager or node is missing, or the child at NodePath is not an
            // NM3DNode, the sample is dropped silently.
            EProject eProject = GetDataModel().getChild<EProject>();
            if (eProject == null)
                return;

            E3DModelManager e3DModelManager = eProject.getChild<E3DModelManager>();
            if (e3DModelManager == null)
                return;

            NM3DNode nm3DNode = e3DModelManager.GetChild(NodePath) as NM3DNode;
            if (nm3DNode == null)
                return;
            nm3DNode.SetProperty(PropertyId, data);
        }
    }
}
