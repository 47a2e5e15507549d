/*
 * Plays a configured sound file on a background task, either once or in a loop. The file path is
 * the only serialized state and appears read-only in a property grid. The SoundPlayer is created
 * from SoundFile on first use and shared through a field. The one-shot path clears it after
 * playback, while the looping path keeps it so StopSound can stop it. Exceptions from playback are
 * swallowed.
 */
using System ;
using System.Collections.Generic;
using System.Media ;
using System.Threading.Tasks ;
using System.Windows.Forms ;

using Alvetro.Common.ESerializer ;
using SelroNor ;
using Alvetro.GeneralObject ;
using static Alvetro.AlvetroLock;
using Alvetro.Utils ;

namespace NaviModel {
	public class PlayASound : dynamicGridContent.IPropertyHost , ESerializable {

		#region Operational

		/// <summary>
		/// The second argument names the SoundFile field whose value the grid shows.
		/// </summary>
		public void GetDynamicGrid(dynamicGridContent dgc) {
			dgc.addStringReadOnly("Sound file" , "SoundFile");
		}

		public void Serialize(ESerializer ser) {
			ser.SerializeFile(ref SoundFile , "SoundFile");
		}

		public void SerializeList(string sListName , List<ESerializable> v , bool bSaving) { }

		public string GetTypeName() { return "PlayASound"; }

		#endregion

		private SoundPlayer SoundAlertPlayer;

		/// <summary>
		/// Holds only the most recently started task; StopSound clears this reference without
		/// waiting on or cancelling the task.
		/// </summary>
		private Task playSoundThread;

		private string SoundFile;

		#region Methods

		private void StartSoundLoopingThread()
		{
			this.playSoundThread = new Task(PlayLoopingSound);
			this.playSoundThread.Start();
		}

		public void StartSoundThread()
		{
			this.playSoundThread = new Task(PlaySound);
			this.playSoundThread.Start();
		}

		private void PlaySound()
		{
			// Null or not soundAlertPlayer ?
			if (SoundAlertPlayer == null && !string.IsNullOrEmpty(SoundFile)) SoundAlertPlayer = new SoundPlayer(SoundFile);
			// With no sound file configured no player exists, so nothing is played.
			if (string.IsNullOrEmpty(SoundAlertPlayer?.SoundLocation)) return;

			try
			{
				// PlaySync blocks this background task until the sound ends. The player is
				// cleared afterwards and built again from the sound file on the next call.
				SoundAlertPlayer?.PlaySync();
				SoundAlertPlayer?.Stop();
				SoundAlertPlayer = null;
			}
			catch (Exception exception)
			{
			}
		}


		private void PlayLoopingSound()
		{
			// Null or not soundAlertPlayer ?
			if (SoundAlertPlayer == null && !string.IsNullOrEmpty(SoundFile)) SoundAlertPlayer = new SoundPlayer(SoundFile);
			if (string.IsNullOrEmpty(SoundAlertPlayer?.SoundLocation))
				return;
			try
			{
				// PlayLooping returns at once and the player is kept, so a later Stop on the same
				// player ends the loop.
				SoundAlertPlayer?.PlayLooping();
			}
			catch (Exception e)
			{
				// ignored
			}
		}

		private void StopSound()
		{
			// Null or not soundAlertPlayer ?
			SoundAlertPlayer?.Stop();
			this.playSoundThread = null;
		}

		#endregion
	}
}
