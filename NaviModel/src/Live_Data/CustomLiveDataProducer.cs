using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.Utils.LiveData;
using SelroNor;

namespace NaviModel.Live_Data
{
    /// <summary>
    /// A live value of the user's own: a chosen numeric live value, passed through the link's
    /// formula when it has one ([me] stands for the value), published again under this node's
    /// name in the "Custom" group, at most once a second while the source has data.
    /// </summary>
    public class CustomLiveDataProducer : ENMSelectable
    {
        private readonly LinkedDouble _source = new LinkedDouble();

        /// <summary>Asks for the source value; null when the user picks none.</summary>
        public static CustomLiveDataProducer GetCustomLiveDataProducer()
        {
            var key = GlobalSingleton.LiveDataHandler.SelectLiveDataType(LiveDataHandler.NumericTypes, "Custom Live Data");
            if (key == null)
                return null;
            var producer = new CustomLiveDataProducer();
            producer._source.setLink(key.DataProvider as ENMSelectable, key.DataName);
            producer.EModel.Name = "Custom " + key.DataName;
            return producer;
        }

        public static string s_GetTypeName() { return "CustomLiveDataProducer"; }

        public override string GetTypeName() { return s_GetTypeName(); }

        public override bool OnTimer(int ticks)
        {
            if (_source.HasValue && DirtyCheck.begin(this, "customLiveData").add(DateTime.Now.Second).isDirty())
                GlobalSingleton.LiveDataHandler.AddData(this, _source.getValue(), EModel.Name, "Custom", _source.getUnit(), DateTime.Now);
            return base.OnTimer(ticks);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleLiveDataLinked("Source", _source, "", "The live value published again");
            dgc.addString("Formula", _source, nameof(LinkedDouble.Formula), "Applied to the source value; [me] stands for it");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            _source.doSerialize(ser, "Source", 0);
        }
    }
}
