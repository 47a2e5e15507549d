/*
 * Keeps an arc radius in step across a slider, the ArcRadius property and the stored "radius"
 * setting, so the last value returns on reopening. Slider moves also redraw the current map view.
 */
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.Runline
{
    public partial class RunlineArcRadiusWindow : Form
    {
        private readonly DigitizedRunline _digitizedRunline;
        public double ArcRadius { get; private set; }
        public RunlineArcRadiusWindow(DigitizedRunline digitizedRunline)
        {
            _digitizedRunline = digitizedRunline;
            InitializeComponent();
            // Falls back to 50 when no radius is stored; the value is written back straight after
            // the slider is set up.
            ArcRadius = Recent.getDouble("radius", 50.0);
            sliderControl1?.init(0, 1000.0, ArcRadius, 2, NewSliderValue);
            Recent.setDouble("radius", ArcRadius);
            ShowInTaskbar = false;
            MapView3D currentMap = GlobalSingleton.currentMapView;
            if (currentMap != null)
            {
                Rectangle clientScreen = currentMap.RectangleToScreen(currentMap.ClientRectangle);
                // Places the window 10 pixels right and down from the map view's top-left corner,
                // in screen coordinates.
                Location = new Point(clientScreen.Location.X + 10, clientScreen.Location.Y + 10);
            }

        }

        /// <summary>
        /// Unlike NewSliderValue, this does not redraw the current view itself.
        /// </summary>
        public void SetValue(double value)
        {

            sliderControl1.Value = value;
            ArcRadius = value;
            Recent.setDouble("radius", ArcRadius);
        }


        private void NewSliderValue(double newvalue)
        {
            ArcRadius = newvalue;
            Recent.setDouble("radius", ArcRadius);
            GlobalSingleton.updateCurrentView();
        }

    }


}
