/*
 * Shows in the 3D views where each photo of an imaging series was taken and roughly where it lands
 * on the surface. showForm registers the object for drawing and timer ticks, queues prepareOverlay
 * on the command manager and opens a small form whose OK and Cancel buttons both call Kill to
 * unregister again. prepareOverlay finds the first imaging series manager, initializes its
 * projection object if needed and caches it. DrawGL reads that cached object on every redraw.
 * onTick re-queues prepareOverlay, but once a projection object is cached, later runs only refresh
 * the views.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    public class CameraPositionAndSetupIllustration : SimpleCommand, AutoForm.Host, DataModel.TimerTarget, DataModel.DrawListener
    {
        /// <summary>
        /// Bound to the form's "Draw Camera Points" check box through ExposeGui.
        /// </summary>
        private bool m_drawPoints;

        private List<string> maptype = new List<string>();
        private List<List<EVector3D>> profilePoints = new List<List<EVector3D>>();
        /// <summary>
        /// Holds one list per camera setup with the ROV positions of its pictures, filled by
        /// prepareOverlay in the same index order as m_CameraSetupList.
        /// </summary>
        private List<List<EVector3D>> CameraPosition = new List<List<EVector3D>>();
        /// <summary>
        /// Holds one list per camera setup with the approximate surface positions of its pictures,
        /// in the same order as CameraPosition.
        /// </summary>
        private List<List<EVector3D>> PicturePosition = new List<List<EVector3D>>();
        /// <summary>
        /// Cached projection object; it stays null until one is found and initialized, and while it
        /// is null DrawGL draws nothing.
        /// </summary>
        private PhotoSeriesProjection m_PhotoSeriesProjectionObject = null;

        #region ENC stuff
        List<EVector3D> curPos = new List<EVector3D>();
        #endregion

        private DirtyCheck dc = new DirtyCheck();
        private DirtyCheck animCheck = new DirtyCheck();

        public void ExposeGui(AutoControl.Handler v)
        {
            v.Check("Draw Camera Points", ref m_drawPoints, false, true, true);
        }


        public void showForm()
        {
            // Starts the timer baseline so that a tick arriving within a few seconds does not
            // queue the overlay a second time.
            m_LastCalcTime = DateTime.Now;

            GlobalSingleton.DataModel.applyTransparency(true);

            GlobalSingleton.DataModel.addDrawObject(this);

            GlobalSingleton.DataModel.addTimerTarget(this);

            // Loads the overlay data through the command manager, the same way onTick does,
            // instead of calling prepareOverlay directly.
            GlobalSingleton.CmdManager.Add("", prepareOverlay, null, true);

            openForm();
        }

        private void openForm()
        {
            AutoForm f = new AutoForm(this, "Photo Position Test", 300, false);

            f.onOkClick = x =>
            {
                Kill();
            };

            f.onCancelClick = x =>
            {
                Kill();
            };

            f.Show(GlobalSingleton.MF, true);
        }

        /// <summary>
        /// Unregisters from drawing and ticks, then redraws so the arrows and points disappear.
        /// </summary>
        private void Kill()
        {
            GlobalSingleton.DataModel.removeDrawObject(this);
            GlobalSingleton.DataModel.removeTimerTarget(this);
            GlobalSingleton.updateAllViews();
        }

        ~CameraPositionAndSetupIllustration()
        {
        }



        DateTime m_LastCalcTime;
        public void onTick()
        {
            // Compares only the seconds component of the span, not its total. After 6 s the
            // difference is -6 s and Abs gives 6, so the overlay is re-queued; after 2 s the
            // method returns.
            if (Math.Abs((m_LastCalcTime - DateTime.Now).Seconds) < 4)
                return;
            m_LastCalcTime = DateTime.Now;
            GlobalSingleton.CmdManager.Add("", prepareOverlay, null, true);
        }


        /// <summary>
        /// Runs as a queued command; whether or not data was loaded, it ends by refreshing all
        /// views so DrawGL picks up the current state.
        /// </summary>
        private void prepareOverlay(object a, progressCallback cb)
        {

            List<ENMSelectable> listEnmSelectable = GlobalSingleton.DataModel.GetSelectables(ProjectTree.ImagingSeriesManager.s_GetTypeName());

            // Only searches while nothing is cached, so once a projection object is kept, later
            // calls go straight to the view refresh.
            if (listEnmSelectable != null && listEnmSelectable.Count > 0 && m_PhotoSeriesProjectionObject == null)
            {
                bool isNMCMDataOpen = false;
                ImagingSeriesManager photoSeriesObj = (listEnmSelectable[0] as ImagingSeriesManager);
                m_PhotoSeriesProjectionObject = photoSeriesObj.getPhotoSeriesObjForDraping;

                if (m_PhotoSeriesProjectionObject != null && !m_PhotoSeriesProjectionObject.m_isInitialized)
                {
                    isNMCMDataOpen = m_PhotoSeriesProjectionObject.InitializeNMCM();
                }

                // If initialization did not open the data and the object still reports itself
                // uninitialized, it is dropped so the next call tries again.
                if (m_PhotoSeriesProjectionObject != null && !isNMCMDataOpen && !m_PhotoSeriesProjectionObject.m_isInitialized)
                {
                    m_PhotoSeriesProjectionObject = null;
                }

                if (m_PhotoSeriesProjectionObject != null)
                {
                    // Expects the per-camera picture list to have at least as many entries as
                    // m_CameraSetupList.
                    for (int i = 0; i < m_PhotoSeriesProjectionObject.m_CameraSetupList.Count; i++)
                    {
                        CameraPosition.Add(new List<EVector3D>());
                        PicturePosition.Add(new List<EVector3D>());

                        for (int j = 0; j < m_PhotoSeriesProjectionObject.m_CameraListofPictureInformationList[i].Count; j++)
                        {
                            CameraPosition[i].Add(m_PhotoSeriesProjectionObject.m_CameraListofPictureInformationList[i][j].PicturePositionROV);
                            PicturePosition[i].Add(m_PhotoSeriesProjectionObject.m_CameraListofPictureInformationList[i][j].ApproxPositionOnSurface);
                        }
                    }
                }

            }

            GlobalSingleton.updateAllViews();
        }

        public void DrawGL(GLParameters glp)
        {
            if (m_PhotoSeriesProjectionObject != null)
            {
                // These locals hide the fields of the same names, so the lists are rebuilt from
                // the projection object on every draw.
                List<List<EVector3D>> CameraPosition = new List<List<EVector3D>>();
                List<List<EVector3D>> PicturePosition = new List<List<EVector3D>>();
                EVector3D tmpCamPos;
                EVector3D tmpPicPos;

                for (int i = 0; i < m_PhotoSeriesProjectionObject.m_CameraSetupList.Count; i++)
                {
                    CameraPosition.Add(new List<EVector3D>());
                    PicturePosition.Add(new List<EVector3D>());

                    for (int j = 0; j < m_PhotoSeriesProjectionObject.m_CameraListofPictureInformationList[i].Count; j++)
                    {
                        PhotoSeriesProjection.PictureInformation pictureInfo = m_PhotoSeriesProjectionObject.m_CameraListofPictureInformationList[i][j];
                        tmpCamPos = pictureInfo.PicturePositionROV;
                        tmpPicPos = pictureInfo.ApproxPositionOnSurface;

                        // Draws one arrow per picture, from the ROV position to the approximate
                        // point on the surface.
                        glp.DrawArrow(tmpCamPos, tmpPicPos);

                        CameraPosition[i].Add(tmpCamPos);
                        PicturePosition[i].Add(tmpPicPos);
                    }
                }

                for (int i = 0; i < m_PhotoSeriesProjectionObject.m_CameraSetupList.Count; i++)
                {
                    // Setup indices 0 to 4 each get a dark colour for camera positions and a light
                    // colour for surface points. From index 5 on, the arrows are drawn but no
                    // points.
                    switch (i)
                    {
                        case 0:
                            glp.DrawPointList(CameraPosition[i], null, System.Drawing.Color.DarkBlue, 3);
                            glp.DrawPointList(PicturePosition[i], null, System.Drawing.Color.LightBlue, 3);
                            break;
                        case 1:
                            glp.DrawPointList(CameraPosition[i], null, System.Drawing.Color.DarkRed, 3);
                            glp.DrawPointList(PicturePosition[i], null, System.Drawing.Color.LightCoral, 3);
                            break;
                        case 2:
                            glp.DrawPointList(CameraPosition[i], null, System.Drawing.Color.DarkGreen, 3);
                            glp.DrawPointList(PicturePosition[i], null, System.Drawing.Color.LightGreen, 3);
                            break;
                        case 3:
                            glp.DrawPointList(CameraPosition[i], null, System.Drawing.Color.DarkTurquoise, 3);
                            glp.DrawPointList(PicturePosition[i], null, System.Drawing.Color.LightSkyBlue, 3);
                            break;
                        case 4:
                            glp.DrawPointList(CameraPosition[i], null, System.Drawing.Color.DarkKhaki, 3);
                            glp.DrawPointList(PicturePosition[i], null, System.Drawing.Color.LightGoldenrodYellow, 3);
                            break;
                        default:
                            break;
                    }

                }
            }
        }
        public override void wExecute(progressCallback cb)
        {
        }
    }
}
