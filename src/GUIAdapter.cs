/*
 * Turns UI requests into RPC calls on a Connection and renders the JSON replies into WinForms
 * controls. Each public Get method builds a request with Procedures, sends it through JsonRequest
 * and passes the parsed result to the matching static Evaluate method. Each Evaluate method
 * re-invokes itself on the control's thread when needed, replaces the control's contents and shows
 * any failure while reading the reply in a message box. Device tree nodes carry the text
 * "name[key]" and, in Tag, a channel filter that GetProcessData sends along with the key.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for GUIAdapter.
	/// </summary>
	public class GUIAdapter
	{
		/// <summary>
		/// Background of every second row in value lists.
		/// </summary>
		public static Color AlternateListColor = SystemColors.InactiveCaptionText;

		/// <summary>
		/// Each delegate matches one Evaluate method so it can be passed to Control.Invoke.
		/// </summary>
		private delegate void GetDevicesDelegate(TreeView treeView, JsonObject result);
		private delegate void GetPlantOverviewDelegate(ListView listView, JsonObject result);
		private delegate void GetProcessDataChannelsDelegate(CheckedListBox listBox, JsonObject result, string deviceId);
		private delegate void GetProcessDataDelegate(ListView listView, JsonObject result);

		/// <summary>
		/// When null, every Get method returns without sending anything.
		/// </summary>
		protected Connection _connection = null;

		public Connection Connection
		{
			get { return _connection; }
		}

		public static string PlantString
		{
			get { return "Plant"; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public GUIAdapter(Connection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// Returns the text after the first "[" without its last character, so "Meter[7]" gives
		/// "7"; text without "[" is returned unchanged.
		/// </summary>
		protected static string ExtractDeviceId(string deviceId)
		{
			int start = deviceId.IndexOf("[");
			if (start >= 0) return deviceId.Substring(start + 1, deviceId.Length - start - 2);
			else return deviceId;
		}

		protected static void AddValueArray(ListView listView, JsonArray array)
		{
			// Each element must be a JSON object; its name, meta, value and unit fill the four
			// columns in that order.
			for (int i = 0; i < array.Length; i++)
			{
				JsonObject json = array[i] as JsonObject;
				ListViewItem item = new ListViewItem(Convert.ToString(json["name"]));
				item.SubItems.Add(Convert.ToString(json["meta"]));
				item.SubItems.Add(Convert.ToString(json["value"]));
				item.SubItems.Add(Convert.ToString(json["unit"]));
				listView.Items.Add(item);
				/* alternate background */
				if (i % 2 == 1)
				{
					item.BackColor = AlternateListColor;
				}
			}
		}

		/// <summary>
		/// Recursively adds a node per device and per entry of its "children" array; a missing or
		/// non-array "children" gives null and ends the recursion there.
		/// </summary>
		protected static void ReadDevices(TreeNode parent, JsonArray devices)
		{
			if (devices != null)
			{
				for (int i = 0; i < devices.Length; i++)
				{
					JsonObject json = devices[i] as JsonObject;
					TreeNode node = new TreeNode();
					parent.Nodes.Add(node);
					node.Text = String.Format("{0}[{1}]",
						Convert.ToString(json["name"]),
						Convert.ToString(json["key"]));
					// Empty Tag marks the node as using all channels.
					node.Tag = String.Empty;
					ReadDevices(node, json["children"] as JsonArray);
				}
			}
		}

		public static void SetColumnHeaders(ListView listView)
		{
			// Columns are rebuilt only when the count differs from four, so a list that already
			// has four columns keeps their widths across refreshes.
			if (listView.Columns.Count != 4 /* number of VALUE fields per procedure */ )
			{
				// Widths come to 180, 96, 96 and 48 pixels.
				int width = 6; // An 'M'
				listView.Columns.Clear();
				listView.Columns.Add("Name", width * 30);
				listView.Columns.Add("Meta", width * 16);
				listView.Columns.Add("Value", width * 16);
				listView.Columns.Add("Unit", width * 8);
				listView.View = View.Details;
				listView.FullRowSelect = true;
				listView.GridLines = true;
			}
		}

		public static void EvaluateGetPlantOverview(ListView listView, JsonObject result)
		{
			if (listView.InvokeRequired)
			{ // we are not the owning thread
				listView.Invoke(new GetPlantOverviewDelegate(EvaluateGetPlantOverview), 
					new object[] {listView, result});
			}
			else
			{
				listView.Items.Clear();
				listView.BeginUpdate();
				SetColumnHeaders(listView);
				try
				{
					// Expects {"result":{"overview":[...]}}; a missing level throws and leads to
					// the message box, keeping any rows added before the failure.
					JsonArray array = (result["result"] as JsonObject)["overview"] as JsonArray;
					AddValueArray(listView, array);
				}
				catch (Exception e)
				{
					MessageBox.Show(String.Format("JSON Error:\n{0}", e), "Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				finally
				{
					listView.EndUpdate();
				}
			}
		}

		public void GetPlantOverview(ListView listView)
		{
			if (_connection == null) return;
			// The reply is rendered on whichever thread calls this; Evaluate moves the work to the
			// control's thread.
			JsonObject result = _connection.JsonRequest(Procedures.GetPlantOverview());
			EvaluateGetPlantOverview(listView, result);
		}

		public static void EvaluateGetDevices(TreeView treeView, JsonObject result)
		{
			if (treeView.InvokeRequired)
			{ // we are not the owning thread
				treeView.Invoke(new GetDevicesDelegate(EvaluateGetDevices), 
					new object[] {treeView, result});
			}
			else
			{
				treeView.BeginUpdate();
				treeView.Nodes.Clear();
				// The root is always added, even when parsing fails, and is expanded in finally.
				TreeNode root = new TreeNode(PlantString);
				treeView.Nodes.Add(root);
				try
				{
					JsonArray array = (result["result"] as JsonObject)["devices"] as JsonArray;
					ReadDevices(root, array);
				}
				catch (Exception e)
				{
					MessageBox.Show(String.Format("JSON Error:\n{0}", e), "Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				finally
				{
					treeView.EndUpdate();
					root.Expand();
				}
			}
		}

		public void GetDevices(TreeView treeView)
		{
			if (_connection == null) return;
			JsonObject result = _connection.JsonRequest(Procedures.GetDevices());
			EvaluateGetDevices(treeView, result);
		}

		public static void EvaluateGetProcessDataChannels(CheckedListBox listBox, JsonObject result,
			string deviceId)
		{
			if (listBox.InvokeRequired)
			{ // we are not the owning thread
				listBox.Invoke(new GetProcessDataChannelsDelegate(EvaluateGetProcessDataChannels), 
					new object[] {listBox, result, deviceId});
			}
			else
			{
				listBox.BeginUpdate();
				listBox.Items.Clear();
				try
				{
					// The result object is keyed by the device id, whose value is an array of
					// channel names.
					JsonArray array = (result["result"] as JsonObject)[deviceId] as JsonArray;
					for (int i = 0; i < array.Length; i++)
					{
						listBox.Items.Add(Convert.ToString(array[i]));
					}
				}
				catch (Exception e)
				{
					MessageBox.Show(String.Format("JSON Error:\n{0}", e), "Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				finally
				{
					listBox.EndUpdate();
				}
			}
		}

		public void GetProcessDataChannels(CheckedListBox listBox, TreeNode node)
		{
			if (_connection == null || node == null) return;
			// The root node has no device id, so nothing is requested for it.
			if (node.Text == PlantString) return;
			JsonObject result = _connection.JsonRequest(
				Procedures.GetProcessDataChannels(ExtractDeviceId(node.Text)));
			EvaluateGetProcessDataChannels(listBox, result, ExtractDeviceId(node.Text));
		}

		public static void EvaluateGetProcessData(ListView listView, JsonObject result)
		{
			if (listView.InvokeRequired)
			{ // we are not the owning thread
				listView.Invoke(new GetProcessDataDelegate(EvaluateGetProcessData), 
					new object[] {listView, result});
			}
			else
			{
				listView.BeginUpdate();
				listView.Items.Clear();
				SetColumnHeaders(listView);
				try
				{
					JsonArray devices = (result["result"] as JsonObject)["devices"] as JsonArray;
					// Only the first device of the reply is shown.
					JsonArray channels = (devices[0] as JsonObject)["channels"] as JsonArray;
					GUIAdapter.AddValueArray(listView, channels);
				}
				catch (Exception e)
				{
					MessageBox.Show(String.Format("JSON Error:\n{0}", e), "Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				finally
				{
					listView.EndUpdate();
				}
			}
		}

		public void GetProcessData(ListView listView, TreeNode node)
		{
			if (_connection == null || node == null) return;
			// Selecting the root shows the plant overview instead.
			if (node.Text == PlantString)
			{
				GetPlantOverview(listView);
				return;
			}
			StringBuilder deviceIds = new StringBuilder(ExtractDeviceId(node.Text));
			// Sends one string "id,channels": node "Meter[7]" with Tag "A,B" gives "7,A,B", and an
			// empty Tag gives "7,".
			deviceIds.AppendFormat(",{0}", node.Tag.ToString());
			JsonObject result = _connection.JsonRequest(
				Procedures.GetProcessData(new string[] { deviceIds.ToString() }));
			EvaluateGetProcessData(listView, result);
		}

	}
}
