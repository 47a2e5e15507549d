/*
 * Implements the system status monitor with constant readings; its update event fires only when
 * SimulateEvent is called.
 */
using System;
using System.Collections.Generic;
using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.Interface
{
	internal class FakeSystemStatusMonitor : ISystemStatusMonitor
	{
		public string SerialNumber { get; } = "";
		/// <summary>
		/// A new list is built on every read, so changes a caller makes to it do not carry over.
		/// </summary>
		public List<string> IpAddresses => new List<string>(){"203.0.113.123"};
		public double HousingTemperature { get; } = 30.3;
		public double HousingPressure { get; } = 20.2;
		public int DiskUsagePercent { get; } = 10;
		public string CameraVersion { get; } = "Fake";
		public ProductType ProductType { get; } = ProductType.Bradanex_Imaging_Underwater_Laser_Scanner;
		public event EventHandler SystemStatusUpdated;

		public void SimulateEvent()
		{
			SystemStatusUpdated?.Invoke(this, EventArgs.Empty);
		}
	}
}
