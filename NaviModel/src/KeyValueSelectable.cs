/*
 * Wraps a KeyValue as a selectable scene object so that one live-data series can be listed,
 * serialized and shown in the grid next to its owner.
 */
using static SelroNor.dynamicGridContent;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;


namespace NaviModel
{
	public class KeyValueSelectable : ENMSelectable
	{
		KeyValue _kv = new KeyValue();
		public string Value {
			get { return _kv.Value; }
		}
		/// <summary>
		/// Hides the base Name: this returns only the series name, while the base Name holds the
		/// owner label plus the series name, for example "Vessel Depth".
		/// </summary>
		public new string Name {
			get { return _kv.Name; }
		}
		public bool IsValid
		{
			get { return _kv?.IsValid ?? false; }
		}
		

		public KeyValueSelectable () { }
		public KeyValueSelectable(ENMSelectable o, string s)
		{
			_kv.Init(o, s);
			base.Name = o.Label + " " + s;
		}
		public TimeSeriesKey LiveDataKey
		{
			get { return _kv?.GetLiveDataKey(); }
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			_kv.GetDynamicGrid(dgc);
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			_kv.Serialize(ser);
		}
		/// <summary>
		/// The hash includes the current live value, so it changes whenever new data changes the
		/// displayed text.
		/// </summary>
		public override int GetHashCode()
		{
			Hash h = new Hash();
			h.add(Name);
			h.add(Value);
			return h.val;
		}
	}
}
