/*
 * Base dialog logic for removing a virtual buoy by ID through the shared BuoyManager transmitter.
 * The constructor subscribes to the transmitter's parsed responses and builds the form. ExposeGui
 * binds buoyId to an integer field and routes the two buttons to the abstract click handlers.
 * Subclasses gate work with AllowedToDeleteBuoy and build the remove command with
 * CreateNavSimSentece. answersAwaited lets Transmitter_ResponseParsed take only answers to this
 * instance's commands. Results reach listeners through BuoyDeleted or BuoyDeleteFailed, each
 * raised inside GlobalSingleton.MF_BeginInvoke, and closing the form removes both subscriptions.
 */
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.RequestSentences;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;
using NaviModel.AIS.TCP_Communication;
using System;
using System.Threading;
using System.Windows.Forms;

namespace NaviModel.AIS
{
	public abstract class BuoyDeleter : SelroNor.AutoForm.Host
	{
		

		public delegate void OnBuoyDeleted(int id);
		/// <summary>
		/// Raised only on a SUCCESS response, with the value of buoyId read when the queued
		/// delegate runs.
		/// </summary>
		public event OnBuoyDeleted BuoyDeleted;

		public delegate void OnBuoyDeleteFailed(String errorMessage);
		/// <summary>
		/// Raised with a reason text, either from a failed precondition in AllowedToDeleteBuoy or
		/// from a non-SUCCESS response.
		/// </summary>
		public event OnBuoyDeleteFailed BuoyDeleteFailed;

		/// <summary>
		/// Bound by ref to the "Buoy ID" field, so it always holds the user's latest entry. It is
		/// used both for the outgoing command and for the ID reported on success.
		/// </summary>
		protected int buoyId = 1;
		/// <summary>
		/// Remove commands this instance has written whose answers have not come yet.
		/// </summary>
		protected int answersAwaited;
		protected SelroNor.AutoForm buoyDeleterForm;

		protected abstract bool OnDeleteClick();
		protected abstract void OnCloseClick();
		public abstract bool DeleteBuoy(int id, bool managerRemoved = false);

		public BuoyDeleter()
		{
			// The subscription is made only when a transmitter exists at construction time; an
			// instance built before that never sees responses.
			if (BuoyManager.Transmitter != null)
				BuoyManager.Transmitter.ResponseParsed += Transmitter_ResponseParsed;
			buoyDeleterForm = new SelroNor.AutoForm(this, "Delete Virtual Buoy");
		}

		public void ExposeGui(SelroNor.AutoControl.Handler handler) 
		{
			handler.Int("Buoy ID", ref buoyId);
			// The button array order defines the indices handled in onButtonClick: 0 is Delete, 1
			// is Close.
			handler.Buttons("", new string[] { "Delete", "Close" }, onButtonClick);
        }

		public void onButtonClick(int buttonIndex)
		{
			// Any index other than 0 or 1 is ignored.
			switch(buttonIndex)
			{
				case 0:
					OnDeleteClick();
					break;
				case 1:
					OnCloseClick();
					break;
			}
		}

		public void ShowDialog(Form parent)
		{
			// The handler is attached on each show and detaches itself on close, so repeated shows
			// do not stack handlers.
			buoyDeleterForm.FormClosed += BuoyDeleterForm_FormClosed;
			buoyDeleterForm.ShowDialogNoOkCancel(parent);
		}

		protected String CreateNavSimSentece()
		{
			NavSimSentenceRemove navSimSentenceRemove = new NavSimSentenceRemove();
			navSimSentenceRemove.VirtualBuoyId = buoyId.ToString();
			// The built sentence gets a CR LF terminator appended before it is returned, e.g.
			// buoyId 3 yields the remove sentence for "3" followed by "\r\n".
			String sentence = navSimSentenceRemove.ConstructSentenceStar() + "\r\n";

			return sentence;
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure. The fake-buoy flag bypasses
		/// every check. A null transmitter fails even when managerRemoved is set. The connection
		/// and GNNS-fix checks are skipped when managerRemoved is true. Each failure raises
		/// BuoyDeleteFailed asynchronously; the last two also show a blocking message box first.
		/// </summary>
		protected bool AllowedToDeleteBuoy(bool managerRemoved = false)
		{
			if (BuoyManager.CAN_CREATE_FAKE_BUOY)
				return true;

			if(BuoyManager.Transmitter == null)
			{
				GlobalSingleton.MF_BeginInvoke(delegate ()
				{
					if(BuoyDeleteFailed != null)
						BuoyDeleteFailed("Transmitter is null");
				});
				return false;
			}

			if (!BuoyManager.Transmitter.IsConnected() && !managerRemoved)
			{
				Alvetro.Utils.EMessageBox.Show("Transmitter is not connected. Operation was not performed.",
						"Operation not performed");

				GlobalSingleton.MF_BeginInvoke(delegate ()
				{
					if(BuoyDeleteFailed != null)
						BuoyDeleteFailed("Transmitter is not connected");
				});
				return false;
			}

			if (!BuoyManager.TransmitterGNNSFixReceived && !managerRemoved)
			{
				Alvetro.Utils.EMessageBox.Show("Transmitter has not yet received its GNNS fix. Operation was not performed.",
						"Operation not performed");
				GlobalSingleton.MF_BeginInvoke(delegate ()
				{
					if(BuoyDeleteFailed != null)
						BuoyDeleteFailed("Transmitter has not yet received its GNNS fix");
				});
				return false;
			}
			return true;
		}

		private void BuoyDeleterForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Unsubscribing here stops this instance from consuming responses after its dialog is
			// gone.
			BuoyManager.Transmitter.ResponseParsed -= Transmitter_ResponseParsed;
			buoyDeleterForm.FormClosed -= BuoyDeleterForm_FormClosed;
		}

		/// <summary>
		/// This receives every parsed response from the shared transmitter. An answer names no
		/// command, so it is taken only while a remove command sent by this instance awaits its
		/// answer; a SUCCESS then reports buoyId as deleted.
		/// </summary>
		public void Transmitter_ResponseParsed(NavSimSentenceResponse response)
		{
			// With nothing awaited the response belongs to some other command, so it is left
			// alone.
			if (answersAwaited == 0)
				return;
			// One response consumes one pending command, e.g. two sent removes accept exactly the
			// next two responses.
			Interlocked.Decrement(ref answersAwaited);
			String logMessage = "";

			// Maps the response type to a readable text. Only SUCCESS logs through
			// GlobalSingleton.LogMessage; every other text is passed to BuoyDeleteFailed instead.
			switch (response.ResponseType)
			{
				case NavSimSentenceResponse.RESPONSE_TYPES.SUCCESS:
					GlobalSingleton.MF_BeginInvoke(delegate ()
					{
						if (BuoyDeleted != null)
							BuoyDeleted(buoyId);
					});
					logMessage = "Success[0]: Command acknowledged and executed without any errors.";
					GlobalSingleton.LogMessage(logMessage);
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRENT_PARAMETERS:
					logMessage = "Error[1]: Incorrect number of parameters. Too few or too many parameters were sent. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_MMSI:
					logMessage = "Error[2]: Incorrect MMSI value. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_TYPE:
					logMessage = "Error[3]: Incorrect type. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_DIMENSION:
					logMessage = "Error[4]: Incorrect dimension values. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_POWER:
					logMessage = "Error[5]: Incorrect value of the power parameters. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_POSITION_ACCURACY:
					logMessage = "Error[6]: Incorrect value of the position accuracy parameter. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_HOUR_CHANNEL_A:
					logMessage = "Error[7]: Incorrect value of the start hour for A channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_MINUTE_CHANNEL_A:
					logMessage = "Error[8]: Incorrect value of the start minute for A channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_SLOT_CHANNEL_A:
					logMessage = "Error[9]: Incorrect value of the start slot for A channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_SLOT_INTERVAL_CHANNEL_A:
					logMessage = "Error[10]: Incorrect value of the slot interval for A channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_HOUR_CHANNEL_B:
					logMessage = "Error[11]: Incorrect value of the start hour for B channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_MINUTE_CHANNEL_B:
					logMessage = "Error[12]: Incorrect value of the start minute for B channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_SLOT_CHANNEL_B:
					logMessage = "Error[13]: Incorrect value of the start slot for B channel. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_SLOT_INTERVAL_CHANNEL_B:
					logMessage = "Error[14]: Incorrect value of the slot interval for B channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.CHANNELS_INACTIVE:
					logMessage = "Error[15]: Channel A and channel B are inactive. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.MAXIMUM_ATONS_EXCEEDED_OR_INVALID_ID:
					logMessage = "Error[16]: The maximum value of allowed virtual buoys has been exceeded, or the chosen ID was invalid, must be between 1 and 30. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.START_UP_PROCESS_NOT_COMPLETED_YET:
					logMessage = "Error[18]: The command was sent too early - start-up process has not been completed yet. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.VIRTUAL_AND_REAL_ATON_ARE_IDENTICAL:
					logMessage = "Error[19]: Virtual AtoN MMSI is the same as the real AtoN MMSI - please correct eiher one. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.PARAMETER_21_INCORRECT:
					logMessage = "Error[20]: Incorrect 21st parameter in the add command. Value should be 1 or 2. Command rejected.";
					break;
				case NavSimSentenceResponse.RESPONSE_TYPES.ATON_NAME_TOO_LONG:
					logMessage = "Error[21]: AtoN name too long, please make it shorter than 20 characters. Command rejected.";
					break;
				default:
					logMessage = "Error: Something unexpected went wrong.";
					break;
					
			}
			// Every non-SUCCESS type, including unknown ones from the default branch, raises
			// BuoyDeleteFailed with the text chosen above.
			if (response.ResponseType != NavSimSentenceResponse.RESPONSE_TYPES.SUCCESS)
			{
				GlobalSingleton.MF_BeginInvoke(delegate ()
				{
					if (BuoyDeleteFailed != null)
						BuoyDeleteFailed(logMessage);
				});
			}

		}
	}
}
