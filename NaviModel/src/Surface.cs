/*
 * Thin wrapper around a BaseSurvey that captures its surface name at construction and forwards
 * cell size and DTM height queries.
 */
using Alvetro.Common.DTM.Maps;
using System;
using System.Collections.Generic;

namespace NaviModel
{
   class Surface
   {
      public String surface;
      private BaseSurvey sur;
      public bool isDBSurvey
      {
         get
         {
            return sur is DBSurvey;
         }
      }
      public Surface(BaseSurvey sur)
      {
         this.sur = sur;
         // Surface name is read once here; later changes on the survey are not reflected.
         this.surface = sur.GetSurface();
      }
      public int GetCellsize()
      {
         return sur.GetCellsize();
      }
      /// <summary>
      /// Calls both survey overloads on the same list and index range, the second passing the
      /// stored surface name.
      /// </summary>
      public void GetDTMZ(List<Alvetro.Common.MGeometry.EVector3D> vEN, int iBeg, int iEnd, int nSampleSize_cm, Alvetro.Common.MGeometry.geometryProgress progressCallback)
      {
         sur.GetDTMZ(vEN, iBeg, iEnd, nSampleSize_cm, progressCallback);
         sur.GetDTMZ(vEN, surface, iBeg, iEnd, nSampleSize_cm, progressCallback);
      }
   }
}
