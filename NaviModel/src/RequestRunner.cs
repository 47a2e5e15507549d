/*
 * Runs queued actions one at a time in FIFO order on a background thread started by the
 * constructor, polling every 100 ms while the queue is empty. addRequest can drop pending requests
 * with the same id so only the newest stays queued; a request already taken off the queue still
 * runs.
 */
using System;
using System.Collections.Generic;

namespace NaviModel
{
	class RequestRunner
	{
		List<Request> requests = new List<Request>();
		public RequestRunner()
		{
			new System.Threading.Thread(run) { IsBackground = true }.Start();
		}
		void run()
		{
			while(true)
			{
				Request r = null;
				lock(requests)
				{
					if(requests.Count > 0)
					{
						r = requests[0];
						requests.RemoveAt(0);
					}
				}
				if(r == null)
				{
					System.Threading.Thread.Sleep(100);
				}
				else
				{
					// An exception here is caught so later requests still run.
					try
					{
						r.execute();
					}
					catch(Exception e)
					{
						System.Diagnostics.Debug.WriteLine(e);
					}
				}
			}
		}

		public void addRequest(Action execute, string id, bool removePreviousRequestsForThisId)
		{
			Request r = new Request();
			r.execute = execute;
			r.id = id;
			lock(requests)
			{
				if(removePreviousRequestsForThisId)
				{
					for(int i = 0; i < requests.Count; i++)
					{
						if(requests[i].id == id)
						{
							// Decrementing i keeps the index on the element that shifted into the
							// removed slot.
							requests.RemoveAt(i--);
						}
					}
				}
				requests.Add(r);
			}
		}

		class Request
		{
			public string id;
			public Action execute;
		}
	}
}
