using System;
using System.Linq;
using EMWCore.Interfaces;
using IDL.ALVETRO.VSLAM;


namespace NaviModel.Photogrammetry.AttitudeDataProvider
{
	/// <summary>
	/// Provides attitude data from a DDS topic, allowing subscription to attitude updates.
	/// This class handles the subscription to attitude data topics and raises events when new data is available.
	/// </summary>
	internal class AttitudeSubscriber : IAttitudeDataProvider, IDisposable
	{
		/// <summary>
		/// Subscriber for roll attitude data.
		/// </summary>
		private readonly IDDSSubscriber<LiveData> rollSubscriber;
		/// <summary>
		/// Subscriber for pitch attitude data.
		/// </summary>
		private readonly IDDSSubscriber<LiveData> pitchSubscriber;
		/// <summary>
		/// Subscriber for heading (yaw) attitude data.
		/// </summary>
		private readonly IDDSSubscriber<LiveData> yawSubscriber; 

		/// <summary>
		/// The current heading value updated from the heading subscriber.
		/// </summary>
		private double heading;
		/// <summary>
		/// The current pitch value updated from the pitch subscriber.
		/// </summary>
		private double pitch;
		/// <summary>
		/// The latest roll value updated from the roll subscriber.
		/// </summary>
		private double roll;
		/// <summary>
		/// The latest time when data was received from any of the subscribers.
		/// </summary>
		private DateTime latestDataReceived = DateTime.MinValue;

		/// <summary>
		/// Event raised when new attitude data is available from any of the subscribers.
		/// This event is triggered when roll, pitch, or heading data is updated.
		/// </summary> 
		public event EventHandler AttitudeDataUpdated;

		/// <summary>
		/// Constructor for the AttitudeSubscriber class. Initializes the subscribers for roll, pitch, and heading
		/// data, and starts listening for data on those topics.
		/// </summary>
		/// <param name="topicNamePrefix">The common prefix for all topic names</param>
		public AttitudeSubscriber(string topicNamePrefix)
		{
			// Each axis has its own topic, so the three values can come from different samples and
			// updates arrive once per axis.
			IDDSNode node = EDDS.DDSParticipantSingleton.Instance;
			rollSubscriber = node.CreateSubscriber<LiveData>(topicNamePrefix + "/Roll");
			rollSubscriber.DataAvailable += RollSubscriber_DataAvailable;
			rollSubscriber.StartListening();

			pitchSubscriber = node.CreateSubscriber<LiveData>(topicNamePrefix + "/Pitch");
			pitchSubscriber.DataAvailable += PitchSubscriber_DataAvailable;
			pitchSubscriber.StartListening();

			yawSubscriber = node.CreateSubscriber<LiveData>(topicNamePrefix + "/Yaw");
			yawSubscriber.DataAvailable += YawSubscriber_DataAvailable;
			yawSubscriber.StartListening();
		} 

		/// <summary>
		/// Event handler for when new roll data is available from the roll subscriber.
		/// </summary>
		private void RollSubscriber_DataAvailable(LiveData data)
		{
			// Each axis event fires AttitudeDataUpdated separately, so one full attitude sample
			// produces three notifications.
			roll = data.data().number(); 
			UpdateLatestDataReceivedTime();
			AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event handler for when new pitch data is available from the pitch subscriber.
		/// </summary>
		private void PitchSubscriber_DataAvailable(LiveData data)
		{
			pitch = data.data().number(); 
			UpdateLatestDataReceivedTime();
			AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Event handler for when new yaw (heading) data is available from the yaw subscriber.
		/// </summary>
		private void YawSubscriber_DataAvailable(LiveData data)
		{
			heading = data.data().number(); 
			UpdateLatestDataReceivedTime();
			AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Updates the timestamp of the latest data received to the current time.
		/// This is used to track when new data is available from any of the subscribers.
		/// </summary>
		private void UpdateLatestDataReceivedTime()
		{
			// Any single axis refreshes the timestamp, so the selector treats the source as live
			// even if the other two axes have stopped.
			latestDataReceived = DateTime.Now;
		}

		/// <summary>
		/// Gets the latest heading data.
		/// </summary>
		/// <returns>The latest heading value in degrees, updated from the heading subscriber.</returns>
		public double GetHeading()
		{
			return heading;
		}

		/// <summary>
		/// Gets the latest pitch data.
		/// </summary>
		/// <returns>The latest pitch value in degrees, updated from the pitch subscriber.</returns>
		public double GetPitch()
		{
			return pitch;
		}

		/// <summary>
		/// Gets the latest roll data.
		/// </summary>
		/// <returns>The latest roll value in degrees, updated from the roll subscriber.</returns>
		public double GetRoll()
		{
			return roll;
		}

		/// <summary>
		/// Gets the latest data received timestamp.
		/// </summary>
		/// <returns>The DateTime of the latest data received, updated when any subscriber receives new data.</returns>
		public DateTime GetLatestDataReceived()
		{
			return latestDataReceived;
		}

		public void Dispose()
		{
			// Each subscriber is detached before it stops and is disposed, so no callback runs
			// into a half-disposed instance.
			if (rollSubscriber != null)
			{
				rollSubscriber.DataAvailable -= RollSubscriber_DataAvailable;
				rollSubscriber.StopListening();
                rollSubscriber.Dispose();
			}

			if (pitchSubscriber != null)
			{
				pitchSubscriber.DataAvailable -= PitchSubscriber_DataAvailable;
				pitchSubscriber.StopListening();
                pitchSubscriber.Dispose();
			}

			if (yawSubscriber != null)
			{
				yawSubscriber.DataAvailable -= YawSubscriber_DataAvailable;
				yawSubscriber.StopListening();
				yawSubscriber?.Dispose();
			}
		}
	}
}
