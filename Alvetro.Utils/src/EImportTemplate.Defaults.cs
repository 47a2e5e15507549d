using System;

namespace Alvetro.Utils
{
    // The forms the program calls without a default value: a column that can't be read gives 0 (and false).
    public partial class EImportTemplate
    {
        public bool ParseDouble(string[] aColumns, string index, out double d) => ParseDouble(aColumns, index, out d, 0.0);
        public bool ParseDoubleWithXYUnit(string[] aColumns, string index, out double d_m) => ParseDoubleWithXYUnit(aColumns, index, out d_m, 0.0);
        public bool ParseDoubleWithZUnit(string[] aColumns, string index, out double d_m) => ParseDoubleWithZUnit(aColumns, index, out d_m, 0.0);
        public bool ParseInt(string[] aColumns, string index, out int n) => ParseInt(aColumns, index, out n, 0);
    }
}
