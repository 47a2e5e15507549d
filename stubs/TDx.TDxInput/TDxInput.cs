// Stands for TDx.TDxInput, the COM interop of the 3Dconnexion 3D-mouse driver (Device, Sensor, Keyboard).
// No 3D mouse is attached here: the sensor reads a device at rest (no rotation, no translation).
namespace TDx.TDxInput
{
    public class AngleAxis
    {
        public double X, Y, Z, Angle;
    }

    public class Vector3D
    {
        public double X, Y, Z;
    }

    public class Sensor
    {
        public AngleAxis Rotation { get; } = new AngleAxis();
        public Vector3D Translation { get; } = new Vector3D();
    }

    public class Keyboard
    {
    }

    public interface Device
    {
        Sensor Sensor { get; }
        Keyboard Keyboard { get; }
    }

    public class DeviceClass : Device
    {
        public Sensor Sensor { get; } = new Sensor();
        public Keyboard Keyboard { get; } = new Keyboard();
    }
}
