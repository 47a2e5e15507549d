/*
 * Defines a named, coloured range on the KP axis strips panel, made of two range strings, a set
 * rule and a list of dependency strings. When Serialize loads a range, it registers the range with
 * the strips panel through NewRangeCreated. On removal the range is taken off the panel again,
 * unless the remove mode is MacroDeleteSave. ExportString produces the semicolon-separated line
 * that KpAxis.Export writes and KpAxis.LoadFile parses back. Equals and GetHashCode compare the
 * ranges, pen, rule and name.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    public class CustomKpAxisRange: ENMSelectable
    {
        public string m_sRange1;
        public string m_sRange2;
        /// <summary>
        /// Starts as an empty list, but the constructor stores whatever it is given, including
        /// null, so Serialize and ExportString both check for null.
        /// </summary>
        public List<string> m_vDependency = new List<string>();
        /// <summary>
        /// Color and ExportString read this pen's colour, so it must be set before either is used;
        /// loading always creates a new one.
        /// </summary>
        public Pen m_pen;
        public KpAxisStripsPanel.setRules m_rule;
        public static string s_GetTypeName()
        {
            return "CustomRange";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public string Range1
        {
            get { return m_sRange1; }
        }
        public string Range2
        {
            get { return m_sRange2; }
        }
        public Color Color
        {
            get { return m_pen.Color; }
        }
        public string Rule
        {
            get { return m_rule.ToString(); }
        }
        public string Name
        {
            get { return EModel.Name; }
        
        }
        /// <summary>
        /// For MacroDeleteSave the panel keeps the range; otherwise the panel range matching both
        /// range strings, the rule and the name is removed.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            if(mode==RemoveEvents.MacroDeleteSave)
                return;

            GlobalSingleton.MF._KpAxisWindow.kpAxisStripsPanel1.RemoveCustomRange(m_sRange1, m_sRange2, m_rule, EModel.Name);
            Update();
        }

       
        public CustomKpAxisRange()
        { }
        public CustomKpAxisRange(string sRange1, string sRange2, Pen pen, KpAxisStripsPanel.setRules rule, string sName, List<string> vDependency)
        {
            m_sRange1 = sRange1;
            m_sRange2 = sRange2;
            m_pen = pen;
            m_rule = rule;
            EModel.Name = sName;
            m_vDependency = vDependency;
        }

        public override void Serialize(ESerializer ser)
        {
            // The name lives on EModel rather than in a field, so it is read and written through
            // the getter and setter delegates.
            ser.SerializeString(GetNameValue, SetNameValue,"Name");
            ser.SerializeString(ref m_sRange1, "Range1");
            ser.SerializeString(ref m_sRange2, "Range2");
            ser.SerializeEnum<KpAxisStripsPanel.setRules>(ref m_rule, "Rule", KpAxisStripsPanel.setRules.Intersect);
            if (ser.IsLoading())
            {
                // On load the colour falls back to red if absent and a fresh Pen is built from it.
                Color c = default(Color);
                ser.SerializeColor(ref c, "Color", Color.Red);
                m_pen = new Pen(c);
                ser.SerializeStringList(ref m_vDependency, "Dependency");
            }
            else
            {
                Color c = m_pen.Color;
                ser.SerializeColor(ref c, "Color", Color.Red);
                // A null dependency list writes no Dependency entry at all when saving.
                if (m_vDependency != null)
                    ser.SerializeStringList(ref m_vDependency, "Dependency");
            }
            if (ser.IsLoading())
            {
                // Registration happens only after every field has been read, so the panel receives
                // the complete range.
                GlobalSingleton.MF._KpAxisWindow.kpAxisStripsPanel1.NewRangeCreated(m_sRange1, m_sRange2, m_rule, EModel.Name, m_pen, m_vDependency);
            }
            base.Serialize(ser);
        }

        public override bool Equals(object obj)
        {
            bool b = false;
            if (obj is CustomKpAxisRange)
            {
                CustomKpAxisRange ckar = (CustomKpAxisRange)obj;
                // Pen has no == overload, so pens are compared by reference: two ranges with the
                // same colour but separate Pen objects are not equal.
                if (ckar.m_sRange1 == m_sRange1 &&
                    ckar.m_sRange2 == m_sRange2 &&
                    ckar.m_pen == m_pen &&
                    ckar.m_rule == m_rule &&
                    ckar.EModel.Name == EModel.Name)
                    b = true;
            }
            return b;
        }

        // writes each valuable info in a string, seperated by ';' (used to export into ckr file)
        public string ExportString()
        {
            // Example: name A, ranges r1 and r2, rule Intersect, red pen and one dependency d1
            // give "A;r1;r2;Intersect;-65536;d1;", with every field including the last followed by
            // ';'.
            string s = "";
            s += Name + ";";
            s += Range1 + ";";
            s += Range2 + ";";
            s += Rule + ";";
            s += Color.ToArgb().ToString() + ";";
            if (m_vDependency != null)
            {
                foreach (string st in m_vDependency)
                    s += st + ";";
            }
            return s;
        }

        public override int GetHashCode()
        {
            // Each member's hash code is appended as decimal text and the resulting string is
            // hashed, so objects that Equals matches produce the same value.
            return ("" + m_sRange1.GetHashCode() + m_sRange2.GetHashCode() + m_pen.GetHashCode() + m_rule.GetHashCode() + EModel.Name.GetHashCode()).GetHashCode();
        }

        string GetNameValue() { return EModel.Name; }
        void SetNameValue(string n) { EModel.Name = n; }
    }
}
