using System;
using System.Linq;
using System.Globalization;
using System.Diagnostics;

namespace Alvetro.Utils
{
    [DebuggerDisplay("AlvetroVersion {a}.{b}.{c}.{d}")]
    public class AlvetroVersion : IComparable<AlvetroVersion>
    {
        int a;
        int b;
        int c;
        int d;

        public AlvetroVersion(string a_b_c_d)
        {
            string[] si = a_b_c_d.Trim('[', ']').Split('.');
            if (si.Length > 0)
                int.TryParse(si[0], NumberStyles.Any, CultureInfo.InvariantCulture, out a);
            if (si.Length > 1)
                int.TryParse(si[1], NumberStyles.Any, CultureInfo.InvariantCulture, out b);
            if (si.Length > 2)
                int.TryParse(si[2], NumberStyles.Any, CultureInfo.InvariantCulture, out c);
            if (si.Length > 3)
                int.TryParse(si[3], NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            // Both tests hold only for a = 4 and 4 <= b <= 9, with 927 <= d <= 22313; then d is
            // raised by 65534.
            bool needsFix1 = a >= 4 && b >= 4 && d >= 927;
            bool needsFix2 = a <= 4 && b <= 9 && d <= 22313;
            if (needsFix1 && needsFix2) // 5.0.927.0-22313.0
                d += 65534;
        }
        public  string GetVersionAssemblied()
        {
            return string.Format("{0}.{1}.{2}.{3}", a,b,c,d);
        }
        /// <summary>
        /// Returns the first numbers parts; asking for more than 4 returns all four.
        /// </summary>
        public string GetVersion(int numbers= 4)
        {
            string nn = GetVersionAssemblied();
            if (nn == null)
                return null;
            string [] sp = nn.Split('.');
            if (sp.Length < numbers)
                return nn;
            string n = "";
            for (int i=0;i<numbers;i++)
            {
                n += sp[i];
                if (i != numbers - 1)
                    n += ".";
            }
            return n;
        }
        public int CompareTo(AlvetroVersion other)
        {
            // if this is in NEXT format - it will be after other 
            // if the other is next format - it will be after this object
            if (this.d >= 3000)
                return d.CompareTo(other.d);
            if (other.d >= 3000)
                return -1;

            int temp = 0;
            temp = this.a.CompareTo(other.a);
            if (temp != 0)
                return temp;
            temp = this.b.CompareTo(other.b);
            if (temp != 0)
                return temp;
            temp = this.c.CompareTo(other.c);
            if (temp != 0)
                return temp;
            temp = this.d.CompareTo(other.d);
            if (temp != 0)
                return temp;
            return 0;
        }
        /// <summary>
        /// short cut for this object CompareTo(k) less than or equal 0
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public bool le(AlvetroVersion k)
        {
            return CompareTo(k) <= 0;
        }
        /// <summary>
        /// short cut for this object CompareTo(k) greater than 0
        /// </summary>
        /// <param name="k"></param>
        /// <returns></returns>
        public bool gt(AlvetroVersion k)
        {
            return CompareTo(k) > 0;
        }
        /// <summary>
        /// parse a version of the form a.b.c.d, optionally enclosed in [ ]
        /// </summary>
        /// <param name="a_b_c_d"></param>
        /// <returns>AlvetroVersion</returns>
        public static AlvetroVersion fromString(string a_b_c_d)
        {
            return new AlvetroVersion(a_b_c_d);
        }
    }
}
