/*
 * Fills in surface z values in place for a range of east/north points of a survey. It can retry
 * points still holding the nWaterDepth marker with ever larger cell sizes, and returns the same
 * list through OnCommandCompleted.
 */
namespace NaviModel.Commands
{
  using Alvetro.Common.MGeometry;
  using Alvetro.Utils;
  using System.Collections.Generic;
  using System.Linq;

  public class CmdGetZValue : Command
  {
    #region private members
    private BaseSurvey m_survey;

    public List<EVector3D> m_ENZList;
    private string surface;

    public int m_iBeg;

    public int m_iEnd;
    #endregion

    #region public members
    public bool m_bUpScaleCellSize;

    public int m_nMaxCellSize = 1000;

    #endregion


    /// <summary>
    /// Covers the whole list with no named surface, so surface stays null.
    /// </summary>
    public CmdGetZValue(BaseSurvey survey, List<EVector3D> East_North_Z_cm)
      : base("Depth Measuring")
    {
      m_survey = survey;
      m_ENZList = East_North_Z_cm;
      m_iBeg = 0;
      m_iEnd = (m_ENZList.Count - 1);
    }

    /// <summary>
    /// i0 and i1 give the inclusive index range passed to GetDTMZ along with the named surface.
    /// </summary>
    public CmdGetZValue(BaseSurvey survey, List<EVector3D> East_North_Z_cm,string surface,int i0,int i1)
      : base("Depth Measuring")
    {
      m_survey = survey;
      m_ENZList = East_North_Z_cm;
      this.surface = surface;
      m_iBeg = i0;
      m_iEnd = i1;
    }
    public override void Execute()
    {
      if (m_survey == null)
        return;
      
      m_survey.GetDTMZ(m_ENZList, surface, m_iBeg, m_iEnd, 1,
        new geometryProgress(p => { OnProgressChanged(p, "Measuring Depth"); }));

      // Retries select from the whole list, not only m_iBeg to m_iEnd. The selected points are the
      // list's own objects, so found z values land in m_ENZList. Cell size runs 10, 15, 20 and so
      // on; with the default maximum of 1000, the last retry uses 1005, and retries stop early
      // once no marker points remain.
      if (m_bUpScaleCellSize)
      {
        int cellsize = 5;
        do
        {
          var temp = m_ENZList.Where(x => x.z == Alvetro.Common.Utils.DTMHeight.nWaterDepth).ToList();

          if (temp.Count == 0)
            break;

          m_survey.GetDTMZ(temp, surface, 0, (temp.Count - 1), (cellsize += 5),
             new geometryProgress(p => { OnProgressChanged(p, "Measuring Depth"); }));


        } while (cellsize <= m_nMaxCellSize);
      }
      
      OnCommandCompleted(m_ENZList);
    }
  }
}
