/*
 * A sample property host that declares seven fields. Each time getProperties runs, it passes them
 * by reference to an IPropertyList together with labels, scales, units and enabled flags, so a
 * list implementation such as the changers can read or write the fields directly.
 */
using System;

namespace PropertyView
{
    public class SomeObject : IPropertyHost
    {
        private double m_dDouble_cm;
        private int m_nInteger_cm;
        private double m_dAngle;
        private bool m_bCheck;
        private int m_nCombo;
        private int m_nColor;
        private string m_sString;

        public SomeObject()
        {
            m_nColor = 0xffff00;
            m_dDouble_cm = 123;
            m_nInteger_cm = 456;
            m_bCheck = false;
            m_nCombo = 1;
            m_dAngle = 90;
            m_sString = "Some string";
        }

        public void getProperties(IPropertyList v)
        {
            // The value is stored in centimetres with scale 0.01. On apply, text that parses to
            // 1.23 becomes 1.23 / 0.01, which stores 123.
            v.Double("Double", ref m_dDouble_cm, 0.01, "m", true).addComment("The variable in memory is in centimeters, but the user sees it as meters.");
            v.Int("Integer", ref m_nInteger_cm, 0.01, "m", true);
            // The Bool row is enabled only while the Double field is nonzero. The rows after it
            // are enabled only while the check field is true.
            v.Bool("Enabled", ref m_bCheck, m_dDouble_cm != 0);
            v.String("String", ref m_sString, m_bCheck);
            v.Slider("Angle", ref m_dAngle, 1.0, "", 0, 180, m_bCheck).addComment("slide me good");
            v.Combo("Choice", ref m_nCombo, m_bCheck).addString("A").addString("B").addString("C").addString("D");
            v.Color("Color", ref m_nColor, m_bCheck);
        }
    }
}
