/*
 * Runs the GUIAdapter requests on one background thread so network round trips do not block the
 * caller. The public methods hide the base ones with new, pack their arguments into a Call and
 * enqueue it; the worker started by the constructor takes calls in order and runs the synchronous
 * base method, whose Evaluate step marshals the result back to the control. Only calls made
 * through a ThreadedGUIAdapter-typed reference are queued; a GUIAdapter-typed reference reaches
 * the base methods directly.
 */
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for ThreadedGUIAdapter.
	/// </summary>
	public class ThreadedGUIAdapter : GUIAdapter
	{
		private enum Procedure
		{
			GetPlantOverview,
			GetDevices,
			GetProcessDataChannels,
			GetProcessData,
			Undefined
		}

		private struct Call
		{
			public Procedure procedure;
			public ListView listView;
			public TreeView treeView;
			public CheckedListBox checkedListBox;
			public TreeNode treeNode;
		}

		/// <summary>
		/// Queue of Call values shared by callers and the worker, guarded by locking on the queue
		/// itself.
		/// </summary>
		private Queue _queue = new Queue();
		private Thread _thread = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ThreadedGUIAdapter(Connection connection) : base(connection)
		{
			_thread = new Thread(new ThreadStart(ProcessCalls));
			// A background thread does not keep the process alive on exit.
			_thread.IsBackground = true;
			_thread.Name = "ProcessCalls";
			_thread.Start();
		}

		private void AddCall(Call call)
		{
			lock (_queue)
			{
				_queue.Enqueue(call);
				// Wakes the worker if it is waiting; Monitor requires holding the lock, hence the
				// pulse inside it.
				Monitor.Pulse(_queue);
			}
		}

		private void ProcessCalls()
		{
			try
			{
				while (true)
				{
					Monitor.Enter(_queue);
					// Wait releases the lock while sleeping and takes it back before Dequeue runs.
					if (_queue.Count == 0) Monitor.Wait(_queue);
					Call call = (Call)_queue.Dequeue();
					// The lock is released before the request, so callers can enqueue during a
					// slow round trip.
					Monitor.Exit(_queue);
					switch (call.procedure)
					{
						case Procedure.GetPlantOverview:
							base.GetPlantOverview(call.listView);
							break;
						case Procedure.GetDevices:
							base.GetDevices(call.treeView);
							break;
						case Procedure.GetProcessData:
							base.GetProcessData(call.listView, call.treeNode);
							break;
						case Procedure.GetProcessDataChannels:
							base.GetProcessDataChannels(call.checkedListBox, call.treeNode);
							break;
					}
				}
			}
			catch (ThreadAbortException)
			{ // perform cleanup
				Monitor.Exit(_queue);
			}
		}

		public new void GetPlantOverview(ListView listView)
		{
			Call call = new Call();
			call.procedure = Procedure.GetPlantOverview;
			call.listView = listView;
			AddCall(call);
		}

		public new void GetDevices(TreeView treeView)
		{
			Call call = new Call();
			call.procedure = Procedure.GetDevices;
			call.treeView = treeView;
			AddCall(call);
		}

		public new void GetProcessDataChannels(CheckedListBox listBox, TreeNode node)
		{
			Call call = new Call();
			call.procedure = Procedure.GetProcessDataChannels;
			call.checkedListBox = listBox;
			call.treeNode = node;
			AddCall(call);
		}

		public new void GetProcessData(ListView listView, TreeNode node)
		{
			Call call = new Call();
			call.procedure = Procedure.GetProcessData;
			call.listView = listView;
			call.treeNode = node;
			AddCall(call);
		}

	}
}
