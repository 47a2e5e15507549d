/*
 * GUI host for the raw-point display settings and for a readout of the currently selected raw
 * point. Construction copies the colour mode from the global static parameters into a local combo
 * index. Each ExposeGui pass builds the rows and refills the key and value lists from the
 * selection. On an apply action it writes the combo index and the accepted/rejected choice back
 * into the static parameters. The key and value label callbacks read those lists through running
 * cursors that ExposeGui resets before the readout rows.
 */
using System.Collections.Generic;
using System.Linq;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.GeneralObject;
using CaltaTec;
using Alvetro.Common.MGeometry;
using NaviModel.NaviEdit;

namespace NaviModel
{
    // Описывает общие параметры отображения ВСЕХ сырых точек,
    // включая глобальные настройки и интерфейс для кисти.
    class RawPointsSettings : Host
    {
        public RawPointsSettings()
        {
            initFromStaticPar(GlobalSingleton.glp.StaticPar);
        }

        public void ExposeGui(Handler v ) // очень похоже на EStaticParams::ExposeGui, но с небольшой разницей ключевой является разница по строке с  StaticPar
        {
            // sp is read with a null-conditional before the null check, so a missing glp yields
            // null here and the method returns before any row is built.
            EStaticParameters sp = GlobalSingleton.glp?.StaticPar;
            if (GlobalSingleton.glp == null)
                return;

            // The position in this list is the value of cm, which applyToStaticPar translates.
            // Index 0 becomes the Quality mode.
            v.KRow("HG", null).combo( ref cm, new string[] { "Status", "Depth", "Head", "Beam", "Block", "Scan" }, true);
            ( ( RowQ ) v.DoubleWithXYUnit("Window",ref sp.m_dRawPointsWindowDiameterx_m ))
                .button("-", (k) => RawPointCommands.on_area_smaller())
                .button("+", (k) => RawPointCommands.on_area_larger());


            // Binds the scan visibility flag directly by reference, unlike the colour mode and
            // point filter, which go through local fields.
            v.RadioBool("Scan", ref sp.m_bShowRawPointsScan, "Hide|Show");

            // newline
            v.Separator("ku1");

            // what holds 0, 1 or 2 for the three choices; applyToStaticPar turns it into the two
            // show flags.
            v.KRow("FG", null).radio(ref what, new string[] { "Accepted", "Rejected", "All" });
            // The buttons step the cube size, and the label between them shows its current value.
            v.KRow("CV", null).button("-", pointsize_minus, null, 3).label(pointsizelabel).button("+", pointsize_plus, null, 3);
            
            // copies from selection info
            v.Separator("ku");
            // Every field is reset to "-" on each pass. Without a selection, or when a value is
            // absent, the readout shows a dash instead of text left over from an earlier point.
            file = "-";
            head = "-"; beam = "-"; scan = "-"; time = "-"; backscatter = "-"; status = "-"; range = "-"; angle = "-"; quality = "-";
            var s = MouseTouchInfo.Selectable as NMRawPoint;
            if (s != null)
            {
                // On the selected point, null, int.MinValue and float.MaxValue mark an absent
                // value, and each such field keeps its dash.
                if (s.file != null)
                    file = s.file;
                if (s.head != int.MinValue)
                    head = s.head.ToString();
                if (s.beam != int.MinValue)
                    beam = s.beam.ToString();
                if (s.scan != int.MinValue)
                    scan = s.scan.ToString();
                // time is divided by 1000 and shown with three decimals, e.g. 12345 becomes
                // "12.345 s".
                if (s.time != int.MinValue)
                    time = (s.time / 1000.0).ToString("F3") + " s";
                if (s.quality != float.MaxValue)
                    quality = Geometry.formatSignificantDigits(s.quality, 3);
                if (s.backscatter != float.MaxValue)
                    backscatter = Geometry.formatSignificantDigits(s.backscatter, 3);
                if (s.p.range_sec != float.MaxValue)
                    range = s.p.range_sec.ToString("F3") + " s";
                if (s.p.angle_deg != float.MaxValue)
                    angle = s.p.angle_deg.ToString("F2") + " deg";
                // A selected point always gets a status, unlike the other fields, which may stay
                // "-".
                status = s.p.IsAccepted ? "ACCEPTED" : "REJECTED";
            }

            // The lists are rebuilt each pass in the order the key and value labels below consume
            // them.
            kk.Clear();
            vv.Clear();

            kk.Add("File"); vv.Add(file);
            kk.Add("Head"); vv.Add(head);
            kk.Add("Beam"); vv.Add(beam);
            kk.Add("Scan"); vv.Add(scan);
            kk.Add("Time"); vv.Add(time);
            kk.Add("Quality"); vv.Add(quality);
            kk.Add("Backscatter"); vv.Add(backscatter);
            kk.Add("Range"); vv.Add(range);
            kk.Add("Bearing"); vv.Add(angle);
            // pairs
            ik = 0; iv = 0;
            
            // keylabel and vallabel advance their cursors on every call, so the pairing follows
            // the order in which the handler calls them. In the listed order, AA/BB show File,
            // CC/DD Head and Beam, EE/FF Scan and Time, GG/HH Quality and Backscatter, and II/JJ
            // Range and Bearing.
            v.KRow("BB2", null).label(statuslabel);
            v.Separator("kl");
            v.KRow("AA", null).label(keylabel);
            v.KRow("BB", null).label(vallabel);
            v.KRow("CC", null).label(keylabel).label(keylabel);
            v.KRow("DD", null).label(vallabel).label(vallabel);
            v.KRow("EE", null).label(keylabel).label(keylabel);
            v.KRow("FF", null).label(vallabel).label(vallabel);
            v.KRow("GG", null).label(keylabel).label(keylabel);
            v.KRow("HH", null).label(vallabel).label(vallabel);
            v.KRow("II", null).label(keylabel).label(keylabel);
            v.KRow("JJ", null).label(vallabel).label(vallabel);

            // Settings reach the static parameters only on apply; other passes change just the
            // local fields.
            if (v.action == exposeaction.apply)
            {
                GlobalSingleton.updateAllViews();
                applyToStaticPar();
            }
        }

        void statuslabel(LabelSettings s, int arg2)
        {
            s.alignx = 1;
            s.text = status;
            // Any status other than ACCEPTED, including the "-" placeholder, is shown as Bad.
            s.status = status == "ACCEPTED" ? LabelSettings.eStatus.Good : LabelSettings.eStatus.Bad;
        }


        void pointsize_minus(string s)
        {
            // The stepped size is clamped to 1..10 px, so pressing minus at 1 px stays at 1.
            var next = Geometry.naturalStep(GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px, -1);
            GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px = Geometry.limit(next, 1, 10);
        }
        void pointsize_plus(string s)
        {
            var next = Geometry.naturalStep(GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px, 1);
            GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px = Geometry.limit(next, 1, 10);
        }
        void pointsizelabel(LabelSettings s, int arg2)
        {
            s.alignx = 1;
            s.status = LabelSettings.eStatus.NA;
            s.text = GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px.ToString("F1") + " px";
        }

        void keylabel(LabelSettings s, int i)
        {
            s.alignx = 1;
            s.status = LabelSettings.eStatus.NA;
            // ik advances only while keys remain; once the list runs out, every further key label
            // reads NA.
            s.text = ik < kk.Count ? kk[ik++] : "NA";
        }

        void vallabel(LabelSettings s, int arg2)
        {
            s.alignx = 1;
            s.status = LabelSettings.eStatus.Good;
            // Same cursor scheme as keylabel, but over values.
            s.text = iv < vv.Count ? vv[iv++] : "NA";
        }

        #region private:

        private int what; // 0 = accepted, 1 = deleted, 2 = all
        private int cm; // color mode
        string file = "NA";
        string head = "NA", beam = "NA", scan = "NA", time = "NA", quality = "NA", backscatter = "NA", status = "NA", range = "NA", angle = "NA";
        /// <summary>
        /// Readout keys and values, filled by ExposeGui and read in step by keylabel and vallabel
        /// through ik and iv.
        /// </summary>
        private List<string> kk = new List<string>();
        private List<string> vv = new List<string>();
        private int ik;
        private int iv;


        /// <summary>
        /// Maps the enum to a combo position. A mode outside these six leaves cm unchanged, which
        /// is 0 on a new instance.
        /// </summary>
        void initFromStaticPar(EStaticParameters sp)
        {
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Quality)             cm = 0;
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Depth)      cm = 1;
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Head)      cm = 2;
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Beam)    cm = 3;
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Block)     cm = 4;
              if (sp.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Scan)   cm = 5;
        }
        /// <summary>
        /// Inverse of initFromStaticPar.
        /// </summary>
        void applyToStaticPar()
        {
            EStaticParameters sp = GlobalSingleton.glp.StaticPar;

            if (cm == 0) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Quality;
            if (cm == 1) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Depth;
            if (cm == 2) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Head;
            if (cm == 3) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Beam;
            if (cm == 4) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Block;
            if (cm == 5) sp.m_eRawPointsColorMode = EStaticParameters.rawPointsColorMode.Scan;

            // A what outside 0..2 leaves both show flags as they were.
            if (what == 0)
            {
                sp.m_bShowGoodPoints = true;
                sp.m_bShowDeletedPoints = false;
            }
            else if (what == 1)
            {
                sp.m_bShowGoodPoints = false;
                sp.m_bShowDeletedPoints = true;
            }
            else if (what == 2)
            {
                sp.m_bShowGoodPoints = true;
                sp.m_bShowDeletedPoints = true;
            }
        }

        #endregion end private
    }
}
