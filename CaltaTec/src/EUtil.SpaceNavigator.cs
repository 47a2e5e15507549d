/*
 * Reads a six-axis input device through the TDxInput library. The constructor creates the device
 * object and caches its sensor and keyboard. Each read of ReadTransform polls the sensor and
 * returns its current motion as a DeviceTransform snapshot.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using TDx.TDxInput;


namespace CaltaTec
{
    /// <summary>
    /// Holds one sensor reading: a rotation given as an axis and an angle, and a translation split
    /// into X, Y and Z.
    /// </summary>
    public class DeviceTransform
    {
        public double Angle;
        public EVector3D rotaxis;
        public double X;
        public double Y;
        public double Z;
    }

    public class SpaceNavigator
    {
        public SpaceNavigator()
        {
            m_tdxDevice = new TDx.TDxInput.DeviceClass();
            m_tdxSensor = m_tdxDevice.Sensor;
            m_tdxKeyboard = m_tdxDevice.Keyboard;
        }

        private TDx.TDxInput.Device m_tdxDevice;
        private TDx.TDxInput.Sensor m_tdxSensor;
        private TDx.TDxInput.Keyboard m_tdxKeyboard;

        /// <summary>
        /// Every access reads the sensor again and returns a new object, so two reads in a row can
        /// give different values.
        /// </summary>
        public DeviceTransform ReadTransform
        {
            get
            {
                TDx.TDxInput.AngleAxis tdRot= m_tdxSensor.Rotation;
                TDx.TDxInput.Vector3D tdTrans = m_tdxSensor.Translation;
                DeviceTransform dt = new DeviceTransform();
                dt.rotaxis = new EVector3D(tdRot.X, tdRot.Y, tdRot.Z);
                dt.Angle = tdRot.Angle;
                dt.X = tdTrans.X;
                dt.Y = tdTrans.Y;
                dt.Z = tdTrans.Z;
                return dt;
            }
        }

    }
}
