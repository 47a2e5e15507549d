/*
 * Shows the latest live-data value of one named series of an owner object as text. GetValue
 * prefers the last numeric sample, formatted with the unit fetched in Init, and otherwise falls
 * back to the last string sample. GetValue also updates IsValid. The owner reference, name and
 * formatter are persisted through ESerializer and shown in the property grid.
 */
using static SelroNor.dynamicGridContent;
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils.LiveData;



namespace NaviModel
{
	public class KeyValue : IPropertyHost, ESerializable
	{
        public string GetTypeName() { return s_GetTypeName(); }

        public static string s_GetTypeName() { return "KeyValue"; }


		private NMReference<ENMSelectable> _ownerRef = new NMReference<ENMSelectable>();
		public ENMSelectable Owner { get {return _ownerRef.Target; } set { _ownerRef.Target = value; } }
		
		private string _name;
		public string Name {
			get { return _name; }
			set{_name = value; }
		}


		UnitFormatter formatter = new UnitFormatter();

		public string Value{
			get { return GetValue(); }
		}

		private bool _isValid;
		/// <summary>
		/// Starts false and changes only when GetValue runs, so it shows the state of the most
		/// recent value read.
		/// </summary>
		public bool IsValid {
			get { return _isValid; }
		}
		public KeyValue() { }

		public KeyValue(ENMSelectable o, string s)
		{
			Init(o, s);
		}

		public void Init(ENMSelectable o, string s)
		{
			_name = s;
			Owner = o;
			// The unit is looked up once, at initialisation. Setting Owner later does not look it
			// up again.
			formatter.unit = GlobalSingleton.LiveDataHandler.getUnit(Owner, _name);
		}

		public TimeSeriesKey GetLiveDataKey()
		{
			return GlobalSingleton.LiveDataHandler.getTimeSeriesKey(Owner, Name);
		}


		public void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory(_name+ " Series");
			dgc.addStringReadOnly("Provider", Owner?.GetLabel()).setReadOnly(true);
			dgc.addStringReadOnly("Provider Name", _name).setReadOnly(true);
			dgc.addClass(formatter);
		}

		public void Serialize(ESerializer ser)
		{
			ser.SerializeReference(_ownerRef, "provider");
			ser.SerializeString(ref _name, "ProviderName");
			ser.SerializeSerializable(formatter, "Formatter");
		}

		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
		{
		}



		public string GetString(ENMSelectable o)
		{
			// An owner that is already set takes precedence; o is used only while none is set.
			if(Owner == null)
				Owner = o;

			string str = GetValue();

			return _name+ " " +str;
		}
		


		public string GetString()
		{
			// With no owner the value is not queried and the text is the name followed by " -".
			if(Owner == null)
				return _name+ " -";

			string str = GetValue();
			
			return _name+ " " +str;
		}


		public string GetValue()
		{
			string res;

			double? v = GlobalSingleton.LiveDataHandler.Last<double>(Owner, _name)?.Data;
			// The flag is reset to true on every read. It becomes false only when a numeric sample
			// exists and the owner reports invalid data.
			_isValid = true;

			// A missing or NaN number falls back to the last string sample. If that is null or
			// empty, "-" is shown.
			if (!v.HasValue || double.IsNaN(v.Value))
			{
				res = "-";
				var dataStr = GlobalSingleton.LiveDataHandler.Last<string>(Owner, _name)?.Data;
				if (!string.IsNullOrEmpty(dataStr))
				{
					res = dataStr;
				}
			}
			else
			{
				if (Owner?.IsValidData() == false)
					_isValid = false;
				res = formatter.asString(v.Value);
			}

			return res;
		}

	}
}
