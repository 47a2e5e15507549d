/*
 * Publishes text messages as StringStatus samples over DDS on a fixed topic. The default
 * constructor uses the shared participant singleton. Publication-matched and incompatible-QoS
 * events are written to the console. Dispose releases the publisher.
 */
using System;
using System.Threading;
using System.Globalization;

using IDL.ALVETRO.Status;

using EDDS;
using EMWCore;
using EMWCore.Interfaces;

namespace NaviModel.RawIoMonitor
{
	public class DDSPub : IDisposable
	{
		private readonly IDDSPublisher<StringStatus> m_Publisher = null;
		/// <summary>
		/// A single sample object is reused for every publish, with only its message replaced each
		/// time.
		/// </summary>
		private	IDL.ALVETRO.Status.StringStatus m_Data;

		public DDSPub()
			:this(EDDS.DDSParticipantSingleton.Instance)
		{
		}

		public DDSPub(EMWCore.Interfaces.IDDSNode node)
		{
			m_Data = new IDL.ALVETRO.Status.StringStatus();
			var qos = EMW.DDS.DataWriterQosDefault();
			m_Publisher = node.CreatePublisher<IDL.ALVETRO.Status.StringStatus>("RenriNix", qos);
			m_Publisher.PublicationMatched += OnMatched;
			m_Publisher.OfferedIncompatibleQos += OnIncompatibleQos;
		}

		void OnIncompatibleQos(IDDSIncompatibleQosStatus status)
		{
			Console.WriteLine(string.Format("[DDS]: Publisher Offered Incompatible Qos {0}", status.TotalCount));
		}

		void OnUnmatched(IDDSMatchedStatus status)
		{
			Console.WriteLine(string.Format("[DDS]: Publisher Unmatched! {0}", status.TotalCount));
		}

		void OnMatched(IDDSMatchedStatus status)
		{
			Console.WriteLine(string.Format("[DDS]: Publisher Matched! {0}", status.TotalCount));
		}

		public void Dispose()
		{
			m_Publisher.Dispose();
		}
		
        public void PublishByteArray(string ss)
        {
			// Switches the calling thread to the invariant culture, and it stays that way after
			// the call returns.
			System.Threading.Thread.CurrentThread.CurrentCulture   = CultureInfo.InvariantCulture;
			System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

			m_Data.message(ss);
			m_Publisher.Publish(ref m_Data);
        }
	}
}
