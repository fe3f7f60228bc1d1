using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENMENO.WebBox.RPC;
using RENMENO.WebBox.RPC.Forms;
using Xunit;

public class StandIn : IDisposable
{
	public readonly string Address;
	readonly WebBox.Server _server;

	public StandIn()
	{
		// Port 0 makes the OS choose a free port; the listener is stopped again so the server's
		// HttpListener can take it.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		Address = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		_server = new WebBox.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plant.json"));
		_server.Start(Address, "127.0.0.2");
	}

	public void Dispose()
	{
		_server.Stop();
	}
}

public class JobTests : IClassFixture<StandIn>
{
	readonly GUIAdapter _adapter;

	public JobTests(StandIn standIn)
	{
		// LogTextBox is static and is set by any MainForm; clearing it keeps these requests from
		// writing into another test's form.
		Connection.LogTextBox = null;
		HttpConnection connection = new HttpConnection();
		connection.Open(standIn.Address);
		_adapter = new GUIAdapter(connection);
	}

	/// <summary>
	/// The texts of all sub-items, the first being the item's own text, such as Power, Pac, 1520,
	/// W.
	/// </summary>
	static string[] Row(ListViewItem item)
	{
		return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
	}

	static void AssertTree(TreeView treeView)
	{
		TreeNode root = treeView.Nodes.Cast<TreeNode>().Single();
		Assert.Equal("Plant", root.Text);
		Assert.Equal(new[] { "WR5000[SN:2000001]", "WR3000[SN:2000002]" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
		Assert.Equal("SensorBox[SN:2000011]", root.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
		// A device node's Tag starts as "", which GetProcessData reads as all channels.
		Assert.Equal("", root.Nodes[1].Nodes[0].Tag);
	}

	[Fact]
	public void GetDevicesOverHttp()
	{
		TreeView treeView = new TreeView();
		// Each reply must free its connection, or the third request waits for one.
		Task requests = Task.Run(() => { for (int i = 0; i < 3; i++) _adapter.GetDevices(treeView); });
		// A bounded wait makes a request that never frees its connection fail the test instead of
		// hanging it.
		Assert.True(requests.Wait(TimeSpan.FromSeconds(30)));
		AssertTree(treeView);
	}

	[Fact]
	public void GetDevicesOverUdp()
	{
		UDPConnection connection = new UDPConnection();
		connection.Open("127.0.0.2");
		TreeView treeView = new TreeView();
		new GUIAdapter(connection).GetDevices(treeView);
		AssertTree(treeView);
	}

	[Fact]
	public void GetProcessDataListsTheChannelsOfTag()
	{
		ListView listView = new ListView();
		TreeNode node = new TreeNode("WR5000[SN:2000001]");
		node.Tag = "";
		// Tag "" lists all four channels of this device, and "Pac,E-Total" lists only those two,
		// in that order.
		_adapter.GetProcessData(listView, node);
		Assert.Equal(4, listView.Items.Count);
		node.Tag = "Pac,E-Total";
		_adapter.GetProcessData(listView, node);
		Assert.Equal(2, listView.Items.Count);
		Assert.Equal(new[] { "Power", "Pac", "1520", "W" }, Row(listView.Items[0]));
		Assert.Equal(new[] { "Energy total", "E-Total", "10234.5", "kWh" }, Row(listView.Items[1]));
	}

	[Fact]
	public void RootListsThePlantOverview()
	{
		ListView listView = new ListView();
		// A node whose text is PlantString reads the plant overview, with three rows; GridPower
		// sums every device's Pac as a decimal.
		_adapter.GetProcessData(listView, new TreeNode(GUIAdapter.PlantString));
		Assert.Equal(3, listView.Items.Count);
		Assert.Equal(new[] { "GridPower", "GriPwr", "2810.0", "W" }, Row(listView.Items[0]));
	}

	[Fact]
	public void ThreadedAdapterRunsQueuedCallsInOrder()
	{
		ThreadedGUIAdapter threaded = new ThreadedGUIAdapter(_adapter.Connection);
		TreeView treeView = new TreeView();
		ListView listView = new ListView();
		threaded.GetDevices(treeView);
		threaded.GetPlantOverview(listView);
		// Polls for at most 100 × 100 ms = 10 s; because queued calls run in order, the tree is
		// already filled once the list has rows.
		for (int i = 0; i < 100 && listView.Items.Count == 0; i++) Thread.Sleep(100);
		Assert.Equal(3, listView.Items.Count);
		AssertTree(treeView);
	}

	static void SelectChannels(GUIAdapter adapter, TreeNode node, Action<CheckedListBox> choose)
	{
		// A Windows Forms timer ticks on the message loop that ShowDialog runs, so its handler
		// reaches the open dialog.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			// Stopping it first makes the handler run only once per dialog.
			timer.Stop();
			Form form = Application.OpenForms.OfType<SelectChannelsForm>().Single();
			choose(form.Controls.OfType<CheckedListBox>().Single());
			// Setting DialogResult closes the modal dialog with OK.
			form.DialogResult = DialogResult.OK;
		};
		timer.Start();
		SelectChannelsForm.SelectChannels(adapter, node);
	}

	[Fact]
	public void SelectChannelsStoresTheChoiceInTag()
	{
		TreeNode node = new TreeNode("WR5000[SN:2000001]");
		node.Tag = "Pac,E-Total";
		SelectChannels(_adapter, node, listBox =>
		{
			Assert.Equal(new object[] { "Pac", "E-Today", "E-Total", "Upv-Ist" }, listBox.Items.Cast<object>());
			Assert.Equal(new object[] { "Pac", "E-Total" }, listBox.CheckedItems.Cast<object>());
			listBox.ContextMenu.MenuItems[2].PerformClick(); // Invert selection
		});
		// Inverting {Pac, E-Total} over the four channels leaves E-Today and Upv-Ist, which are
		// stored in list order.
		Assert.Equal("E-Today,Upv-Ist", node.Tag);
		SelectChannels(_adapter, node, listBox => listBox.ContextMenu.MenuItems[0].PerformClick()); // Select all
		// With all channels checked, the Tag becomes "", the same value that means all channels.
		Assert.Equal("", node.Tag);
	}

	[Fact]
	public void MainFormLogsRequestsAndReplies()
	{
		using (MainForm mainForm = new MainForm())
		{
			RichTextBox log = Connection.LogTextBox;
			Assert.NotNull(log);
			string request = Procedures.GetDevices();
			// This request goes through the test's own connection but still lands in the form's
			// log, because LogTextBox is static.
			string reply = _adapter.Connection.Request(request);
			string sent = Procedures.IndentJSONString(request);
			int start = log.Text.IndexOf(sent);
			Assert.True(start >= 0);
			Assert.Contains(Procedures.IndentJSONString(reply), log.Text);
			log.Select(start, sent.Length);
			// The sent request's text is coloured with SendColor.
			Assert.Equal(Connection.SendColor.ToArgb(), log.SelectionColor.ToArgb());
		}
	}
}
