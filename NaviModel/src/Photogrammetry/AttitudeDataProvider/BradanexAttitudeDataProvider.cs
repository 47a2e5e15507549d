/*
 * Converts orientation quaternions from navigation data callbacks into heading, pitch and roll in
 * degrees and serves them through the attitude provider interface. The constructor registers the
 * callback, and each callback overwrites the three stored angles and the receive time, then raises
 * AttitudeDataUpdated so listeners read fresh values through the getters. Dispose removes that
 * same callback.
 */
using System;

using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.AttitudeDataProvider
{
    internal class BradanexAttitudeDataProvider : IAttitudeDataProvider, IDisposable
    {
        private readonly IBradanexApiInstance bradanexApiInstance;

        private double heading;
        private double pitch;
        private double roll;

        /// <summary>
        /// MinValue means no data yet; PilotOverlayDataSelector skips providers still at this
        /// value.
        /// </summary>
        private DateTime latestDataReceived = DateTime.MinValue;

        public BradanexAttitudeDataProvider(IBradanexApiInstance bradanexApiInstance)
        {
            if (bradanexApiInstance == null)
                throw new ArgumentNullException(nameof(bradanexApiInstance), "Bradanex API instance cannot be null.");

            this.bradanexApiInstance = bradanexApiInstance;

            bradanexApiInstance.SetCallback<NavData>(BradanexCallbackTypes.NavDataCallback, OnNavDataReceived);
        }
        private void OnNavDataReceived(NavData data)
        {
            QuaternionToEulerAngles2(data.orientation, out heading, out pitch, out roll);

            AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void QuaternionToEulerAngles2(Quaternion q, out double heading, out double pitch, out double roll)
        {
            double w = q.w, x = q.x, y = q.y, z = q.z;

            // Roll (X-axis rotation)
            double sinr_cosp = 2 * (w * x + y * z);
            double cosr_cosp = 1 - 2 * (x * x + y * y);
            // Identity quaternion (w=1, others 0) gives Atan2(0, 1) = 0 degrees roll.
            roll = Math.Atan2(sinr_cosp, cosr_cosp) * (180.0 / Math.PI);

            // Pitch (Y-axis rotation)
            double sinp = 2 * (w * y - z * x);
            // Rounding can push sinp slightly past ±1, where Math.Asin returns NaN, so pitch is
            // clamped instead; e.g. 1.0000001 gives 90.
            if (Math.Abs(sinp) >= 1)
                pitch = Math.Sign(sinp) * 90.0; // clamp
            else
                pitch = Math.Asin(sinp) * (180.0 / Math.PI);

            // Yaw (Heading, Z-axis rotation)
            double siny_cosp = 2 * (w * z + x * y);
            double cosy_cosp = 1 - 2 * (y * y + z * z);
            heading = Math.Atan2(siny_cosp, cosy_cosp) * (180.0 / Math.PI);

            // Atan2 yields -180 to 180 degrees, so -90 becomes 270 and 180 stays 180.
            heading = ConvertHeadingTo360Range(heading);

            // Stamped here, before OnNavDataReceived raises the event, so handlers see the new
            // receive time.
            latestDataReceived = DateTime.Now;
        }
        private double ConvertHeadingTo360Range(double heading)
        {
            // One add or subtract of 360 only; e.g. 370 becomes 10.
            if (heading < 0)
                heading += 360;
            else if (heading >= 360)
                heading -= 360;

            return heading;
        }


        public event EventHandler AttitudeDataUpdated;

        public double GetHeading()
        {
            return heading;
        }

        public double GetPitch()
        {
            return pitch;
        }

        public double GetRoll()
        {
            return roll;
        }

        public DateTime GetLatestDataReceived()
        {
            return latestDataReceived;
        }

        public void Dispose()
        {
            // Removes the same method registered in the constructor so the API stops calling this
            // instance.
            bradanexApiInstance.RemoveCallback<NavData>(BradanexCallbackTypes.NavDataCallback, OnNavDataReceived);
        }
    }
}
