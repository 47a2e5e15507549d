/*
 * Holds the settings for a bathymetry plot: direction, X and Y steps, distance, min/max search,
 * raw-point, removal and gridding switches, plus a surface mode and the list of surface modes to
 * choose from. The constructor fills that list from the map displayers of the selectable DB
 * surveys. ListSettings then binds each field by reference to the settings file under a key with a
 * default, so it is used both to load and to store them.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel {
    public class BathyPlotOptions : ISettingsObject
    {
        public BathyPlotOptions()
        {
            // With no data model the object keeps its field defaults and an empty mode list.
            if (GlobalSingleton.DataModel == null)
                return;
            var dbSurveys = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
            if (dbSurveys.Count > 0)
            {
                List<GeometryMapDisplayer> displayers = new List<GeometryMapDisplayer>();
                foreach(var sur in dbSurveys)
                {
                    // Surveys without a tree or database are skipped and add no modes.
                    if (null != sur && null != sur.tree && null != sur.tree.db)
                    {
                        var list = GeometryMapDisplayer.getDisplayers(sur.tree.db);
                        displayers.AddRange(list);
                        // Overwritten for each qualifying survey, so the surface of the last one
                        // in the selection order is kept.
                        this.sGeometryMode = sur.GetSurface().ToString();
                    }
                }
                foreach(var disp in displayers)
                {
                    // The IndexOf check keeps each display name once, in first-seen order.
                    if (vGeometryModes.IndexOf(disp.ToString()) == -1)
                        vGeometryModes.Add(disp.ToString());
                }
            }
        }        

        public double dBathyDirection_deg = 0;
        public double dX_m = 10;
        public double dY_m = 10;
        public double dDist_m = 10;
        public bool bFindMin = false;
        public bool bFindMax = false;

        public bool bUseRawPoints = false;
        public double dRawpointRadius = 10;

        public double dRemoveRadius_m = 0;
        public bool bRemovePoints = false;

        public bool bGridTheData = false;

        public string sGeometryMode = "";
        public List<string> vGeometryModes = new List<string>();

        public void ListSettings(ESettingsFile sf)
        {
            sf.Double(ref dBathyDirection_deg, "BathyDirection", 0);
            sf.Double(ref dX_m, "BathyDx", 10);
            sf.Double(ref dY_m, "BathyDy", 10);
            sf.Double(ref dDist_m, "BathyDistance", 10);
            sf.Boolean(ref bFindMin, "FindMin", false);
            sf.Boolean(ref bFindMax, "FindMax", false);
            sf.Boolean(ref bUseRawPoints, "UseRawPoints", false);
            sf.Double(ref dRawpointRadius, "RawPointRadius", 10);
            sf.Double(ref dRemoveRadius_m, "PointRadius", 0);
            sf.Boolean(ref bGridTheData, "GridData", false);
            sf.Boolean(ref bRemovePoints, "RemovePoints", false);
            // The Surface key is only bound when modes exist, so a settings file without it keeps
            // the default when none were found.
            if (vGeometryModes.Count > 0)
                sf.String(ref sGeometryMode, "Surface", "Average");
        }
    }
}
