namespace Alvetro.SVProfiles
{
    /// <summary>
    /// Holds all quantities measured at one depth. Each defaults to NaN, which the profile
    /// statistics treat as not measured; an absent quantity is passed as NaN or left out.
    /// </summary>
    public class SVPSamplesAtDepth
    {
        private double soundVelocity_mps = double.NaN;
        private double pressure = double.NaN;
        private double density = double.NaN;
        private double salinity = double.NaN;
        private double conductivity = double.NaN;
        private double temperature_celcius = double.NaN;
        
        public SVPSamplesAtDepth(double soundVelocity_mps,
            double pressure = double.NaN,
            double density = double.NaN,
            double salinity = double.NaN,
            double conductivity = double.NaN,
            double temperature_celcius = double.NaN)
        {
            this.soundVelocity_mps = soundVelocity_mps;
            this.pressure = pressure;
            this.density = density;
            this.salinity = salinity;
            this.conductivity = conductivity;
            this.temperature_celcius = temperature_celcius;
        }
        public double SoundVelocity_mps { get { return soundVelocity_mps; } }
        public double Pressure { get { return pressure; } }
        public double Density { get { return density; } }
        public double Salinity { get { return salinity; } }
        public double Conductivity { get { return conductivity; } }
        public double Temperature_celcius { get { return temperature_celcius; } }
    }
}
