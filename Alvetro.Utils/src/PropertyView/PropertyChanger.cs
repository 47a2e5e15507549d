/*
 * Passed to a host through getProperties. Each method takes a label, a ref to the backing variable
 * and an enabled flag. The base versions do nothing and return a placeholder property, so a
 * subclass overrides only the method for its own kind and ignores all other calls. The cmd field
 * decides what an override does, and m_bSuccess reports back whether a value was accepted.
 */
namespace PropertyView {

    public class PropertyChanger: IPropertyList {
		public PropertyChanger() {
		}
        public virtual PropertyString String(string label,
                                             ref string s,
                                             bool bEnabled) {
            return new PropertyString(null, null);
        }
        public virtual PropertyDouble Double(string label, 
                                             ref double d,
                                             double scale, 
                                             string unit,
                                             bool bEnabled) {
            return new PropertyDouble(null, 0, 0, null);
        }
        public virtual PropertyInt Int(string label, 
                                       ref int i,
                                       double scale, 
                                       string unit,
                                       bool enabled) {
            return new PropertyInt(null, i, scale, unit);
        }
        public virtual PropertyCheck Bool(string label, ref bool b, bool bEnabled) {
            return new PropertyCheck(null, false);
        }
        public virtual PropertyCombo Combo(string label, ref int n, bool bEnabled) {
            return new PropertyCombo(null, 0);
        }
        public virtual PropertyColor Color(string label, ref int c, bool enabled) {
            return new PropertyColor(null, 0);
        }
        public virtual PropertySlider Slider(string label, 
                                             ref double d, 
                                             double scale,
                                             string unit, 
                                             double min, 
                                             double max, 
                                             bool enabled) {
            return new PropertySlider(null, 0, 0, "", 0, 0);
        }


		public void Category(string label)
		{
		}

		/// <summary>
		/// Apply copies a control's value into the ref variable. Update pushes the caller's enabled
		/// flag into the control.
		/// </summary>
		public enum CommandType { Apply, Update };
        public CommandType cmd;
        /// <summary>
        /// Set by an override that accepted a value; Property.apply reads it to decide whether to
        /// raise PropertyChanged.
        /// </summary>
        public bool m_bSuccess;
    }
}
