/*
 * Stores one sound velocity profile as samples keyed by depth in a SortedList, together with a
 * name, id, position, UTC timestamp and linked ids. It keeps running minimum and maximum values
 * for each measured quantity. AddSVPSample updates those statistics incrementally, while
 * ApplySelectionFilter replaces the sample list and recomputes them from scratch. Unset statistics
 * keep their double.MaxValue/MinValue starting values, which the Has...Data properties use to tell
 * whether any value was recorded. GetModel hands the current samples to SVPCreateModelFactory to
 * build a sound velocity model.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    /// <summary>
    /// This class represent a profile with date and time, position and a profile sample list.
    /// It contains a filter mechanism and a statistics mechanism
    /// 
    /// FILTER:
    ///  The filter can be applied to remove samples above or below some depth threshold
    /// 
    /// STATISTICS:
    ///  Profiles will calculate the min and max of each value when new samples are added.
    ///  This way the profile statistics is more or less available with no extra calculatation
    /// </summary>
    public class SVProfile : ISVProfile
    {
        /// <summary>
        /// Counts samples refused by AddSVPSample because their depth was already present; samples
        /// rejected for a negative velocity are not counted.
        /// </summary>
        private int _svpSamplesDiscarded;
        private SortedList<double, SVPSamplesAtDepth> _svProfile = new SortedList<double, SVPSamplesAtDepth>();
        /// <summary>
        /// Each minimum starts at double.MaxValue and each maximum at double.MinValue, so the first
        /// real value replaces both; ResetMinMaxVariables restores these same values.
        /// </summary>
        private double _minSoundvelocity_mps = double.MaxValue;
        private double _maxSoundvelocity_mps = double.MinValue;
        private double _minPressure = double.MaxValue;
        private double _maxPressure = double.MinValue;
        private double _minDensity = double.MaxValue;
        private double _maxDensity = double.MinValue;
        private double _minSalinity = double.MaxValue;
        private double _maxSalinity = double.MinValue;
        private double _minConductivity = double.MaxValue;
        private double _maxConductivity = double.MinValue;
        private double _minTemperature_celcius = double.MaxValue;
        private double _maxTemperature_celcius = double.MinValue;

        /// <summary>
        /// Filled by UpdateLinkedIDs; the list instance is kept and only its contents are replaced.
        /// </summary>
        private List<int> _idList = new List<int>();

        /// <summary>
        /// Get-only auto properties can be assigned only in constructors; the other constructor
        /// runs this one first and then overwrites every value set here.
        /// </summary>
        public SVProfile()
        {
            Name = "Default Profile";
            Id = -1;
            Position = new EVector3D(0.0, 0.0, 0.0);

            // Definitions:
            //  UTC = Coordinated Universal Time
            TimeStamp_utc = DateTime.Now.ToUniversalTime();
        }

        public SVProfile(string name, int id, EVector3D position, DateTime timeStamp_utc)
            : this()
        {
            Name = name;
            Id = id;
            Position = position;
            TimeStamp_utc = timeStamp_utc;
        }

        public string Name { get; }

        public int Id { get; }

        public EVector3D Position { get; }

        /// <summary>
        /// Time stamp in UTC
        /// </summary>
        public DateTime TimeStamp_utc { get; }

        /// <summary>
        /// Returns the internal list itself; adding to it directly bypasses validation, duplicate
        /// counting and the statistics.
        /// </summary>
        public SortedList<double, SVPSamplesAtDepth> SVProfileSamples
        {
            get
            {
                return _svProfile;
            }
        }

        /// <summary>
        /// The filter's result becomes the sample list. For removal filters that is a new list, so
        /// a list obtained earlier from SVProfileSamples keeps the old samples. Statistics are
        /// recomputed afterwards because a minimum or maximum cannot be shrunk incrementally once
        /// its sample is gone.
        /// </summary>
        public void ApplySelectionFilter(ISVPSelectionFilter filter)
        {
            _svProfile = filter.Filter(_svProfile);
            UpdateMinMaxPropertiesFromProfile(_svProfile);
        }

        private void UpdateMinMaxPropertiesFromProfile(SortedList<double, SVPSamplesAtDepth> svProfile)
        {
            // Without the reset, values from removed samples would survive as minimum or maximum.
            ResetMinMaxVariables();
            foreach (KeyValuePair<double, SVPSamplesAtDepth> kvp in svProfile)
            {
                UpdateMinMaxSoundVelocity(kvp.Value.SoundVelocity_mps);
                UpdateMinMaxPressure(kvp.Value.Pressure);
                UpdateMinMaxDensity(kvp.Value.Density);
                UpdateMinMaxSalinity(kvp.Value.Salinity);
                UpdateMinMaxConductivity(kvp.Value.Conductivity);
                UpdateMinMaxTemperature(kvp.Value.Temperature_celcius);
            }
        }

        private void ResetMinMaxVariables()
        {
            _minSoundvelocity_mps = double.MaxValue;
            _maxSoundvelocity_mps = double.MinValue;
            _minPressure = double.MaxValue;
            _maxPressure = double.MinValue;
            _minDensity = double.MaxValue;
            _maxDensity = double.MinValue;
            _minSalinity = double.MaxValue;
            _maxSalinity = double.MinValue;
            _minConductivity = double.MaxValue;
            _maxConductivity = double.MinValue;
            _minTemperature_celcius = double.MaxValue;
            _maxTemperature_celcius = double.MinValue;
        }

        /// <summary>
        /// NaN marks an unmeasured quantity and is skipped; the same pattern repeats for
        /// conductivity, salinity, density and pressure.
        /// </summary>
        private void UpdateMinMaxTemperature(double temperature_celcius)
        {
            bool temperatureIsInvalid = double.IsNaN(temperature_celcius);
            if (temperatureIsInvalid)
            {
                return;
            }

            if (temperature_celcius < _minTemperature_celcius)
            {
                _minTemperature_celcius = temperature_celcius;
            }
            if (temperature_celcius > _maxTemperature_celcius)
            {
                _maxTemperature_celcius = temperature_celcius;
            }
        }

        private void UpdateMinMaxConductivity(double conductivity)
        {
            bool conductivityIsInvalid = double.IsNaN(conductivity);
            if (conductivityIsInvalid)
            {
                return;
            }

            if (conductivity < _minConductivity)
            {
                _minConductivity = conductivity;
            }
            if (conductivity > _maxConductivity)
            {
                _maxConductivity = conductivity;
            }
        }

        private void UpdateMinMaxSalinity(double salinity)
        {
            bool salinityIsInvalid = double.IsNaN(salinity);
            if (salinityIsInvalid)
            {
                return;
            }

            if (salinity < _minSalinity)
            {
                _minSalinity = salinity;
            }
            if (salinity > _maxSalinity)
            {
                _maxSalinity = salinity;
            }
        }

        private void UpdateMinMaxDensity(double density)
        {
            bool densityIsInvalid = double.IsNaN(density);
            if (densityIsInvalid)
            {
                return;
            }

            if (density < _minDensity)
            {
                _minDensity = density;
            }
            if (density > _maxDensity)
            {
                _maxDensity = density;
            }
        }

        private void UpdateMinMaxPressure(double pressure)
        {
            bool pressureIsInvalid = double.IsNaN(pressure);
            if (pressureIsInvalid)
            {
                return;
            }

            if (pressure < _minPressure)
            {
                _minPressure = pressure;
            }
            if (pressure > _maxPressure)
            {
                _maxPressure = pressure;
            }
        }

        /// <summary>
        /// SortedList keeps keys ascending, so the first key is the smallest depth value and the
        /// last key the largest; an empty profile reports 0.0 for both.
        /// </summary>
        public double MinDepth_m
        {
            get
            {
                if (_svProfile.Count > 0)
                {
                    return _svProfile.First().Key;
                }
                return 0.0;
            }
        }

        public double MaxDepth_m
        {
            get
            {
                if (_svProfile.Count > 0)
                {
                    return _svProfile.Last().Key;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// There is no HasData check for velocity; with no samples this returns double.MaxValue,
        /// and MaxSoundVelocity_mps returns double.MinValue.
        /// </summary>
        public double MinSoundVelocity_mps
        {
            get { return _minSoundvelocity_mps; }
        }

        public double MaxSoundVelocity_mps
        {
            get { return _maxSoundvelocity_mps; }
        }

        /// <summary>
        /// True once at least one non-NaN pressure has been recorded, since that moves both values
        /// off their starting values.
        /// </summary>
        public bool HasPressureData { get { return _minPressure < double.MaxValue && _maxPressure > double.MinValue; } }
        public double MinPressure { get { return _minPressure; } }
        public double MaxPressure { get { return _maxPressure; } }

        public bool HasDensityData { get { return _minDensity < double.MaxValue && _maxDensity > double.MinValue; } }
        public double MinDensity { get { return _minDensity; } }
        public double MaxDensity { get { return _maxDensity; } }

        public bool HasSalinityData { get { return _minSalinity < double.MaxValue && _maxSalinity > double.MinValue; } }
        public double MinSalinity { get { return _minSalinity; } }
        public double MaxSalinity { get { return _maxSalinity; } }

        public bool HasConductivityData { get { return _minConductivity < double.MaxValue && _maxConductivity > double.MinValue; } }
        public double MinConductivity { get { return _minConductivity; } }
        public double MaxConductivity { get { return _maxConductivity; } }

        public bool HasTemperatureData { get { return _minTemperature_celcius < double.MaxValue && _maxTemperature_celcius > double.MinValue; } }
        public double MinTemperature_celcius { get { return _minTemperature_celcius; } }
        public double MaxTemperature_celcius { get { return _maxTemperature_celcius; } }

        /// <summary>
        /// Only samples passing IsValid are stored. SortedList.Add throws ArgumentException for a
        /// depth already present, so the first sample at a depth wins and later ones are only
        /// counted as discarded. Example: adding 5 m at 1500, 2 m at 1490 and 5 m at 1480 keeps
        /// depths 2 and 5, discards one sample, and gives a velocity range of 1490 to 1500.
        /// </summary>
        public void AddSVPSample(double depth_m, SVPSamplesAtDepth svpSamplesAtDepth)
        {
            bool sampleIsValid = IsValid(depth_m, svpSamplesAtDepth.SoundVelocity_mps);
            if (sampleIsValid)
            {
                try
                {
                    _svProfile.Add(depth_m, svpSamplesAtDepth);
                }
                catch (System.ArgumentException)
                {
                    _svpSamplesDiscarded++;
                    return;
                }
                // Statistics are updated only after the add succeeds, so a rejected duplicate
                // never affects them.
                UpdateMinMaxSoundVelocity(svpSamplesAtDepth.SoundVelocity_mps);
                UpdateMinMaxPressure(svpSamplesAtDepth.Pressure);
                UpdateMinMaxDensity(svpSamplesAtDepth.Density);
                UpdateMinMaxSalinity(svpSamplesAtDepth.Salinity);
                UpdateMinMaxConductivity(svpSamplesAtDepth.Conductivity);
                UpdateMinMaxTemperature(svpSamplesAtDepth.Temperature_celcius);
            }
        }

        /// <summary>
        /// No NaN check is needed here; a NaN velocity leaves both values unchanged because every
        /// comparison with NaN is false.
        /// </summary>
        private void UpdateMinMaxSoundVelocity(double soundVelocity_mps)
        {
            if (soundVelocity_mps < _minSoundvelocity_mps)
            {
                _minSoundvelocity_mps = soundVelocity_mps;
            }
            if (soundVelocity_mps > _maxSoundvelocity_mps)
            {
                _maxSoundvelocity_mps = soundVelocity_mps;
            }
        }

        /// <summary>
        /// Depth is not checked; only a negative velocity is rejected, so zero and NaN velocities
        /// are accepted.
        /// </summary>
        private bool IsValid(double depth_m, double sv_mps)
        {
            if (sv_mps < 0.0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the current sample list. SVPModel copies the generated layers and depth range
        /// when it is constructed, so later changes to this profile do not reach the returned
        /// model. Model types other than SoundVelocityNaviEdit throw NotImplementedException.
        /// </summary>
        public ISVModel GetModel(SVModelType modelType)
        {
            return SVPCreateModelFactory.CreateModel(_svProfile, modelType);
        }

        /// <summary>
        /// A null list is ignored and leaves the current ids in place; otherwise the ids are copied
        /// in, replacing the previous ones.
        /// </summary>
        public void UpdateLinkedIDs(List<int> idList)
        {
            if(idList == null)
            {
                return;
            }
            _idList.Clear();
            _idList.AddRange(idList);
        }

        /// <summary>
        /// Returns the internal list, so changes made by a caller are seen by this profile.
        /// </summary>
        public List<int> LinkedIDs
        {
            get
            {
                return _idList;
            }
        }
    }
}
