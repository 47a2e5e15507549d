/*
 * Runs DirtyCheck through scripted rounds and returns true only if each round's isDirty matches
 * the expected value. The first part adds nine values of mixed types for 50 rounds, changing one
 * value on each even round from 2 to 18, so dirty is expected on those rounds and round 0 and
 * nowhere else. The second part feeds single vector lists to a fresh checker to cover null, empty
 * and null-containing lists.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
namespace Alvetro.Common.Utils
{
    public class DirtyCheckQuickTest
    {
        public enum SomeEnum { high,normal,low};
        public static bool TestDirtyCheck()
        {
            bool success = true;
            double d1 = 1.3;
            int i1 = 2;
            string s1 = "tobias";
            bool b1 = false;
            EVector3D v1 = new EVector3D(1, 2, 3);
            EVector2D v2 = new EVector2D(1, 2);
            SomeEnum e1 = SomeEnum.high;
            List<EVector3D> pl1 = new List<EVector3D>(new EVector3D[] { new EVector3D(1, 2, 3), new EVector3D(4, 5, 6), new EVector3D(7, 8, 9) });
            List<string> sl1 = new List<string>(new string[] { "AA", "BB", "CC" });
            
            DirtyCheck dc = new DirtyCheck();
            for (int i = 0; i < 50; i++)
            {
                if (i == 2) d1 = 1.4;
                if (i == 4) i1 = 222;
                if (i == 6) s1 = "blabla";
                if (i == 8) b1 = true;
                if (i == 10) v1 = new EVector3D(6, 2, 7);
                if (i == 12) v2 = new EVector2D(8, 1);
                if (i == 14) e1 = SomeEnum.low;
                // An in-place change to a list element; it is detected only because the checker
                // keeps a copied snapshot of the coordinates.
                if (i == 16) pl1[0].x = 0;
                if (i == 18) sl1[0] = "GG";
                dc.begin();
                dc.add(d1).add(i1).add(s1).add(b1).add(v1).add(v2).add(e1).add(pl1).add(sl1);
                switch (i)
                {
                    // Round 0 is dirty because every position is new.
                    case 0:
                    case 2:
                    case 4:
                    case 6:
                    case 8:
                    case 10:
                    case 12:
                    case 14:
                    case 16:
                    case 18:
                        success &= dc.isDirty();
                        break;
                    default:
                        success &= !dc.isDirty();
                        break;
                }
            }

            List<EVector3D> pla;
            List<EVector3D> plb;
            List<EVector3D> plc;

            pla = null;
            plb = new List<EVector3D>();
            plc = new List<EVector3D>(new EVector3D[] { new EVector3D(1, 0, 0), new EVector3D(2, 0, 0), new EVector3D(3, 0, 0) });
            List<EVector3D> pld = new List<EVector3D>(new EVector3D[] { new EVector3D(1, 0, 0), null, new EVector3D(1, 0, 0) });
            dc = new DirtyCheck();
            // Expected: null on a new position is dirty, null again is clean, an empty list after
            // null is dirty, and a list holding a null vector matches itself on the second repeat
            // because its NaN slots compare by IsNaN.
            success &= check(dc, pla, true);
            success &= check(dc, pla, false);
            success &= check(dc, plb, true);
            success &= check(dc, plc, true);
            success &= check(dc, pld, true);
            success &= check(dc, pla, true);
            success &= check(dc, pld, true);
            success &= check(dc, pld, false);
            
            return success;
            
        }

        private static bool check(DirtyCheck dc, List<EVector3D> v, bool dirtyexpected)
        {            
            dc.begin();
            dc.add(v);
            return dc.isDirty() == dirtyexpected;
        }
    }
}
