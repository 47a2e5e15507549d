/*
 * Holds the settings for a PDF export of profile plots: the chainage range and its unit, step,
 * page split, output path and profile width, plus which line kinds to draw and in which colour.
 * Several draw flags and the point-colour mode take their first values from Alvetro.Utils.Recent
 * under fixed keys. GetColorFromName and SkipLineBasedOnName map a line's name to its colour or
 * draw flag. Both test the name parts in the same order, so the two always agree about which kind
 * a name belongs to.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    public class ExportPDFOptions
    {
        public Color m_bgColor;
        public Color m_textColor;
        public double m_dStart;
        public double m_dEnd;
        /// <summary>
        /// Unit in which m_dStart, m_dEnd and m_dStep are expressed.
        /// </summary>
        public enum unit
        {
            Kp,
            Meter
        };
        public unit m_Unit;
        public double m_dStep;
        /// <summary>
        /// Starts from the value that Alvetro.Utils.Recent gives for the key "DrawCrossProfileDTM",
        /// with true as the default argument; the next three Recent fields work the same way with
        /// their own keys.
        /// </summary>
        public bool m_Draw_01_DTM = Alvetro.Utils.Recent.getBool("DrawCrossProfileDTM", true);
        public bool m_Draw_02_Points = Alvetro.Utils.Recent.getBool("DrawCrossProfilePoints", true);
        public Color m_RawPointsColor = AlvetroWebColors.getNextProfileColor();
        public Color m_DTMColor;
        /// <summary>
        /// The nullable colours stay null until set, and GetColorFromName passes that null on to
        /// the caller.
        /// </summary>
        public Color? m_PipeColor;
        public Color? m_RawPipColor;
        public Color? m_FilteredPipColor;
        public Color? m_RunlineColor;
        public Color? m_TinColor;
        public Color? m_LOuterColor;
        public Color? m_LInnerColor;
        public Color? m_RInnerColor;
        public Color? m_ROuterColor;
        public Color? m_CoverColor;
        public bool m_Draw_03_Pipe = true;
        public bool m_Draw_04_PtRaw = true;
        public bool m_Draw_05_PtFil = true;
        public bool m_Draw_06_Runline = true;
        public bool m_Draw_07_Tin = true;
        public bool m_Draw_08_LOuter = true;
        public bool m_Draw_09_LInner = true;
        public bool m_Draw_10_RInner = true;
        public bool m_Draw_11_ROuter = true;
        public bool m_Draw_12_Cover = true;
        /// <summary>
        /// The Description texts give the display names of the three modes.
        /// </summary>
        public enum PointColorModes { [Description("Color per source file")] PerSourceFile, [Description("Color per DTM")] PerDTM, [Description("Common Color")] AllSame };
        public PointColorModes PointColorMode = Alvetro.Utils.Recent.getEnum<PointColorModes>("ProfilePointColorMode", PointColorModes.PerDTM);
        public Color m_DeletedPointColor = Color.Gray;
        public string m_sPDFPath;
        public int m_nPDFSplit;
        public double m_dProfileWidth;

        /// <summary>
        /// Picks the colour by the first name part the name contains, so the order matters:
        /// "Pipetracker" contains "Pipe" and must be tested before the Pipe type name. For example,
        /// "Pipetracker 3" returns m_RawPipColor, while "Pipe top" returns m_PipeColor. A name
        /// containing "Range" goes to m_FilteredPipColor even if it also contains "Pipe". Returns
        /// null when no part matches or when the matching colour is unset.
        /// </summary>
        public Color? GetColorFromName(string name)
        {
            if (name.Contains("Pipetracker"))
                return m_RawPipColor;
            if (name.Contains("Range"))
                return m_FilteredPipColor;
            if (name.Contains(EDigitizedLine.Types.Pipe.ToString()))
                return m_PipeColor;
            if (name.Contains(EDigitizedLine.Types.LeftSeabedOuter.ToString()))
                return m_LOuterColor;
            if (name.Contains(EDigitizedLine.Types.LeftSeabedInner.ToString()))
                return m_LInnerColor;
            if (name.Contains(EDigitizedLine.Types.RightSeabedInner.ToString()))
                return m_RInnerColor;
            if (name.Contains(EDigitizedLine.Types.RightSeabedOuter.ToString()))
                return m_ROuterColor;
            if (name.Contains(EDigitizedLine.Types.Cover.ToString()))
                return m_CoverColor;
            return null;

        }

        /// <summary>
        /// Tests the name parts in the same order as GetColorFromName and returns true (skip) when
        /// the draw flag for the matching kind is off. A name that matches no kind is never
        /// skipped.
        /// </summary>
        public bool SkipLineBasedOnName(string name)
        {
            if (name.Contains("Pipetracker"))
                return !m_Draw_04_PtRaw;
            if (name.Contains("Range"))
                return !m_Draw_05_PtFil;
            if (name.Contains(EDigitizedLine.Types.Pipe.ToString()))
                return !m_Draw_03_Pipe;
            if (name.Contains(EDigitizedLine.Types.LeftSeabedOuter.ToString()))
                return !m_Draw_08_LOuter;
            if (name.Contains(EDigitizedLine.Types.LeftSeabedInner.ToString()))
                return !m_Draw_09_LInner;
            if (name.Contains(EDigitizedLine.Types.RightSeabedInner.ToString()))
                return !m_Draw_10_RInner;
            if (name.Contains(EDigitizedLine.Types.RightSeabedOuter.ToString()))
                return !m_Draw_11_ROuter;
            if (name.Contains(EDigitizedLine.Types.Cover.ToString()))
                return !m_Draw_12_Cover;
            return false;
        }

        public bool m_bDrawTarget = Alvetro.Utils.Recent.getBool("DrawTargetInProfile", false);
    }
}
