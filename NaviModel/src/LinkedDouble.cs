/*
 * Holds a double that is either a user-set value or linked to a live data channel of an
 * ENMSelectable provider, optionally taking one component of a vector channel and optionally
 * passed through a formula. Reading val goes through _value, which returns the latest live record
 * or falls back to userValue, then evaluates Formula with [me] replaced by that value and returns
 * the raw value if evaluation fails. Assigning val drops the link and the formula. getSaveString
 * and initFromSaveString convert to and from a plain invariant-culture number or a
 * "LINKED,key=value,..." string, and loading hands the weak reference with an id or GUID to a
 * refmanager taken from Alvetro.Common.Utils.Temp.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils.Calculator;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Globalization;
using System.Linq;

namespace NaviModel
{
    public class LinkedDouble : IValueAndUnit
    {
        /// <summary>
        /// Fallback value, returned when there is no provider or no live record.
        /// </summary>
        private double userValue;
        /// <summary>
        /// Expression evaluated on every read of val; the [me] tag stands for the underlying value.
        /// </summary>
        public string Formula;

        public string Dataname { get; private set; }
        //the autosubscriber wrapped as a weakreference
        private WeakReference wr = new WeakReference(null);

        /// <summary>
        /// Null when Dataname is null even if a target is set, and also once the weakly held
        /// provider has been garbage collected, after which the value behaves as unlinked.
        /// </summary>
        public ENMSelectable Provider { get => Dataname == null ? null : wr.Target as ENMSelectable; }

        /// <summary>
        /// Index into a vector record: Easting 0, Northing 1, Depth 2; None means the channel is
        /// read as a plain double.
        /// </summary>
        public enum PositionPart:int
        {
            None = -1,
            Easting = 0,
            Northing = 1,
            Depth = 2
        }

        public PositionPart DataPart = PositionPart.None;

        public LinkedDouble()
        {
        }

        public LinkedDouble(double val)
        {
            // Goes through the val setter, which also clears any link and formula.
            this.val = val;
        }

        public override string ToString()
        {
            string formula_short = getLinkString();
            if(formula_short == null)
                formula_short = val.ToString(CultureInfo.InvariantCulture);
            return formula_short;
        }


        /// <summary>
        /// the pure value
        /// </summary>
        private double _value
        {
            get
            {

                //lastVal will come from the live data source, otherwise it's the user set val
                if (Provider is ENMSelectable livedata)
                {
                    if (DataPart == PositionPart.None)
                    {
                        Record<double> result = GlobalSingleton.LiveDataHandler.Last<double>(livedata, Dataname);
                        if (result == null)
                            return userValue;

                        return result.Data;
                    }
                    else
                    {
                        Record<EVector3D> result = GlobalSingleton.LiveDataHandler.Last<EVector3D>(livedata, Dataname);

                        if (result == null)
                            return userValue;

                        // E.g. with DataPart Northing, component 1 of the latest vector is
                        // returned.
                        return result.Data[(int)DataPart];
                        
                    }

                }

                return userValue;
            }

            set
            {
                userValue = value;

                //Autosubscription always has priority. Setting userval means removing autosubscriber
                Dataname = null;
                wr.Target = null;

                // now we are not linked, but we don't know about the formula. But resetting is requested, so remove the formula too
                Formula = null;

            }
        }

      

        /// <summary>
        /// LinkedDouble now has a formula feature, so val now returns formula results if available
        /// </summary>
        public double val
        {

            get
            {

                double temp = _value;

                if(Formula != null)
                {
                    string replaced = ReplaceTags(Formula);
                    // E.g. Formula "[me]*2" with a raw value of 3 is handed to the calculator as
                    // "3*2"; if it cannot compute, the raw value is returned.
                    if (calc.calc(replaced, out double result))
                    {
                        return result;
                    }
                }
               
                return temp;
            }

            set{

                _value = value;
            }
        }

        public string unit { 
            get
            {
                // Empty when unlinked or when the handler knows no unit.
                if (IsLinked)
                {
                    string u = GlobalSingleton.LiveDataHandler.getUnit(Provider, Dataname);
                    if (u == null)
                        return "";
                    return u;
                }
                return "";
            }
        }

        public bool valid { 
            get
            {
                // Unlinked values always count as valid; linked ones depend on the handler's
                // online state.
                if( Provider == null || Dataname == null)
                    return true;

                return GlobalSingleton.LiveDataHandler.isOnline(Provider, Dataname);
            }
        }

        private static Calculator calc = new Calculator();

        /// <summary>
        /// Replaces the [me] tag in the formula with the current value
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        private string ReplaceTags(string formula)
        {
            return formula.Replace("[me]", String.Format(CultureInfo.InvariantCulture, "{0}", _value));
        }

        /// <summary>
        /// check that value is set. It is not set if there is no userval and no autosubscriber
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Linked but without data gives false even though val would still return
                // userValue.
                if (Provider is ENMSelectable gle)
                {
                    return GlobalSingleton.LiveDataHandler.HasData(gle, Dataname);
                }
                else
                {
                    // we always have a user-value
                    return true;
                }
            }
        }

        public bool IsLinked { 
            get
            {
                // Stricter than Provider, which only needs Dataname to be non-null: an empty name
                // counts as unlinked here.
                return Provider != null && !string.IsNullOrEmpty(Dataname);
            }
        }

        public string getLinkString()
        {
            if (Provider is  ENMSelectable gle)
            {
                // E.g. "label: dataname - Northing", with the suffix left out when DataPart is
                // None.
                return gle.GetLabel() + ": " + Dataname + ((DataPart == PositionPart.None)? "" : (" - " + DataPart.ToString()));
            }
            return null;
        }

        public void setLink(ENMSelectable dataProvider, string dataName)
        {
            // Keeps Formula and userValue; userValue stays the fallback when no record exists.
            wr.Target = dataProvider;
            Dataname = dataName;
            DataPart = PositionPart.None;
        }

        public void setLink(ENMSelectable dataProvider, string dataName, PositionPart part)
        {
            wr.Target = dataProvider;
            Dataname = dataName;
            DataPart = part;
        }

        public void setLink( LinkedDouble d)
        {
            // DataPart is reset first so an unlinked source does not leave an old component index
            // behind.
            DataPart = PositionPart.None;
            if(d.IsLinked) { 
                wr.Target = d.Provider;
                Dataname = d.Dataname;
                Formula = d.Formula;
                DataPart = d.DataPart;
            }
            else
            {
                // Copies d's evaluated value, formula included, through the setter, which clears
                // this instance's link and formula.
                this.val = d.val;
            }
        }

        public TimeSeriesKey ToLiveDataType()
        {
            return GlobalSingleton.LiveDataHandler.getTimeSeriesKey(Provider, Dataname);
        }

        public void doSerialize(Alvetro.Common.ESerializer.ESerializer ser, string name, double defaultValue)
        {
            // One method both saves and loads: s is filled from this instance when saving, and
            // from the serializer when loading.
            string s = null;
            if(ser.IsSaving())
            {
                s = getSaveString();
            }

            ser.SerializeString(ref s, name, "");

            if (ser.IsLoading())
                initFromSaveString(s, defaultValue);
        }

        public void initFromSaveString(string s, double defaultValue)
        {


            // Starts from an unlinked default so any early return below leaves a plain value;
            // DataPart is not reset here.
            Dataname = null;
            wr.Target = null;
            userValue = defaultValue;


            if (s.StartsWith("LINKED,")) // new version
            {
                // Without a refmanager the link is not restored and defaultValue stays in place.
                if (!(Alvetro.Common.Utils.Temp.get("refmanager") is ENMSelectable.RefManager r))
                    return;

                // E.g. "LINKED,REF_ID=12,DATANAME=Speed,VAL=3.5" splits into four parts, the
                // minimum accepted below.
                string[] v = s.Split(new char[] { ',' });


                if (v.Length < 4)
                    return;

                Guid newGuid = Guid.Empty;
                bool ok = true;
                bool ok2 = true;
                bool ok3 = true;
                // REF_ID is first read as an integer and otherwise as a GUID, which is the form
                // getSaveString writes.
                int id = getInt(v, "REF_ID", ref ok);

                if(!ok)
                {
                    ok = true;
                    string id_or_guid = getString(v, "REF_ID", ref ok);
                    if(ok)
                        ok = Guid.TryParse(id_or_guid,out newGuid);
                }


                // A missing DATANAME or VAL clears ok and aborts at the check below; a missing
                // FORMULA only affects ok2, which is never checked.
                string dataname = getString(v, "DATANAME", ref ok);
                double val = getDouble(v, "VAL", ref ok);
                string formula = getString(v,"FORMULA",ref ok2);
                // FORMULA is written after VAL and before the optional DATAPART, so its text is
                // taken whole from the string, since it may contain commas.
                int formulaStart = s.IndexOf(", FORMULA=");
                if (formulaStart >= 0)
                {
                    formulaStart += ", FORMULA=".Length;
                    // LastIndexOf is used so a formula containing commas still ends at the
                    // trailing DATAPART entry.
                    int formulaEnd = s.LastIndexOf(", DATAPART=");
                    formula = (formulaEnd >= formulaStart ? s.Substring(formulaStart, formulaEnd - formulaStart) : s.Substring(formulaStart)).Trim();
                }
                int dataPart = getInt(v, "DATAPART", ref ok3);

                if (!ok)
                    return;

                // Strips a " [deg]" suffix from the stored channel name.
                dataname = dataname.Replace(" [deg]", "");

                // DataPart is only changed when DATAPART parsed and is below 3; otherwise it keeps
                // its current value.
                if(ok3 && dataPart < 3)
                {
                    DataPart = (PositionPart)dataPart;
                }

                this.Dataname = dataname;
                userValue = val;
                Formula = formula;
                // A parsed GUID takes precedence; an integer REF_ID leaves newGuid empty and is
                // registered instead.
                if(newGuid != Guid.Empty)
                    r.add(wr, newGuid);
                else
                    r.add(wr, id);
                return;
            }
            else if (double.TryParse(s, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out userValue))
            {
                return;
            }

            userValue = defaultValue;
            return;

        }

        public string getSaveString()
        {
            
            ENMSelectable storage = Provider;

            // The linked form is only written when a refmanager exists; otherwise the plain
            // userValue is saved and the link and formula are dropped.
            if (storage != null && Alvetro.Common.Utils.Temp.get("refmanager") is ENMSelectable.RefManager)
            {
                // VAL stores val, the formula result, which becomes userValue on the next load.
                string result = string.Format("LINKED,REF_ID={0},DATANAME={1},VAL={2}", storage.GUID, this.Dataname, this.val.ToString(CultureInfo.InvariantCulture) );

                if (!string.IsNullOrEmpty(Formula))
                    result += ", FORMULA=" + Formula;

                if(DataPart != PositionPart.None)
                    result += ", DATAPART=" + ((int) DataPart).ToString();

                return result;
            }
            return userValue.ToString(CultureInfo.InvariantCulture);
        }

        private static double getDouble(string[] keyvaltable, string name, ref bool ok)
        {
            // Keys match case-insensitively after trimming; an entry with more than one '=' is
            // skipped, and a missing key sets ok to false and returns 0.
            foreach (string s in keyvaltable)
            {
                string[] t = s.Split(new char[] { '=' });

                if (t.Length == 2 && t[0].Trim().ToLower() == name.Trim().ToLower())
                {

                    double num = 0;
                    ok = System.Double.TryParse(t[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out num);
                    return num;
                }
            }

            ok = false;
            return 0;
        }

        private static int getInt(string[] keyvaltable, string name, ref bool ok)
        {
            foreach (string s in keyvaltable)
            {
                string[] t = s.Split(new char[] { '=' });

                if (t.Length == 2 && t[0].Trim().ToLower() == name.Trim().ToLower())
                {
                    Int32 num = 0;
                    // Parses with the current culture, unlike getDouble, which uses the invariant
                    // culture and NumberStyles.Any.
                    ok = Int32.TryParse(t[1], out num);
                    return num;
                }
            }

            ok = false;
            return 0;
        }

        private static string getString(string[] keyvaltable, string name, ref bool ok)
        {

            foreach (string s in keyvaltable)
            {
                string[] t = s.Split(new char[] { '=' });
                if (t.Length == 2 && t[0].Trim().ToLower() == name.Trim().ToLower())
                {
                    // A found key leaves ok untouched, so earlier failures still carry through.
                    return t[1].Trim();
                }
            }
            ok = false;
            return null;
        }



        public string getUnit()
        {
            // Same result as the unit property.
            return unit;
        }

        public double getValue()
        {
            // Returns val, so a formula is evaluated here as well.
            return val;
        }
    }
}
