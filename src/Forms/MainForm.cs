/*
 * Main window of the RPC client: a device tree on the left, and on the right a list of values
 * above a read-only log. The File menu opens an HTTP or UDP connection through Connect, which
 * swaps in a new ThreadedGUIAdapter and reads the device tree. Selecting a node, pressing F5 or
 * choosing channels all go through RefreshValues, which asks the adapter for the selected node's
 * data. The adapter field is the only connection state, and it stays null until the first
 * connection opens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RENMENO.WebBox.RPC.Forms
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem httpMenuItem;
		private System.Windows.Forms.MenuItem udpMenuItem;
		private System.Windows.Forms.MenuItem separatorMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem deviceMenuItem;
		private System.Windows.Forms.MenuItem selectChannelsMenuItem;
		private System.Windows.Forms.MenuItem refreshMenuItem;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.RichTextBox logTextBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Queues every request on its worker; null until the first connection is opened.
		/// </summary>
		private ThreadedGUIAdapter _adapter = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// LogTextBox is static, so every connection opened later logs into this form's box,
			// including ones the form never created.
			Connection.LogTextBox = logTextBox;
			// The list columns are set once here, before any request can fill rows.
			GUIAdapter.SetColumnHeaders(listView);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.httpMenuItem = new System.Windows.Forms.MenuItem();
			this.udpMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.deviceMenuItem = new System.Windows.Forms.MenuItem();
			this.selectChannelsMenuItem = new System.Windows.Forms.MenuItem();
			this.refreshMenuItem = new System.Windows.Forms.MenuItem();
			this.treeView = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.listView = new System.Windows.Forms.ListView();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.logTextBox = new System.Windows.Forms.RichTextBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.fileMenuItem,
																					 this.deviceMenuItem});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.httpMenuItem,
																						 this.udpMenuItem,
																						 this.separatorMenuItem,
																						 this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			// 
			// httpMenuItem
			// 
			this.httpMenuItem.Index = 0;
			this.httpMenuItem.Text = "Connect via &HTTP...";
			this.httpMenuItem.Click += new System.EventHandler(this.httpMenuItem_Click);
			// 
			// udpMenuItem
			// 
			this.udpMenuItem.Index = 1;
			this.udpMenuItem.Text = "Connect via &UDP...";
			this.udpMenuItem.Click += new System.EventHandler(this.udpMenuItem_Click);
			// 
			// separatorMenuItem
			// 
			this.separatorMenuItem.Index = 2;
			this.separatorMenuItem.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 3;
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// deviceMenuItem
			// 
			this.deviceMenuItem.Index = 1;
			this.deviceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.selectChannelsMenuItem,
																						   this.refreshMenuItem});
			this.deviceMenuItem.Text = "&Device";
			// 
			// selectChannelsMenuItem
			// 
			this.selectChannelsMenuItem.Index = 0;
			this.selectChannelsMenuItem.Text = "&Select channels...";
			this.selectChannelsMenuItem.Click += new System.EventHandler(this.selectChannelsMenuItem_Click);
			// 
			// refreshMenuItem
			// 
			this.refreshMenuItem.Index = 1;
			this.refreshMenuItem.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.refreshMenuItem.Text = "&Refresh";
			this.refreshMenuItem.Click += new System.EventHandler(this.refreshMenuItem_Click);
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeView.HideSelection = false;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(200, 473);
			this.treeView.TabIndex = 0;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(200, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 473);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.listView);
			this.panel1.Controls.Add(this.splitter2);
			this.panel1.Controls.Add(this.logTextBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(203, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(489, 473);
			this.panel1.TabIndex = 2;
			// 
			// listView
			// 
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(489, 270);
			this.listView.TabIndex = 0;
			// 
			// splitter2
			// 
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter2.Location = new System.Drawing.Point(0, 270);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(489, 3);
			this.splitter2.TabIndex = 1;
			this.splitter2.TabStop = false;
			// 
			// logTextBox
			// 
			this.logTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.logTextBox.Location = new System.Drawing.Point(0, 273);
			this.logTextBox.Name = "logTextBox";
			this.logTextBox.ReadOnly = true;
			this.logTextBox.Size = new System.Drawing.Size(489, 200);
			this.logTextBox.TabIndex = 2;
			this.logTextBox.Text = "";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(692, 473);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.treeView);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "WebBox RPC";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Opens the connection, asking for its address. On success the connection held before is
		/// closed and the device tree is read through the new one.
		/// </summary>
		private void Connect(Connection connection)
		{
			// If the open fails, the previous adapter and connection are left untouched and still
			// usable.
			if (!connection.Open()) return;
			// The old connection is closed only after the new one is open, so switching never
			// leaves the form without a working connection.
			if (_adapter != null) _adapter.Connection.Close();
			_adapter = new ThreadedGUIAdapter(connection);
			_adapter.GetDevices(treeView);
		}

		/// <summary>
		/// Reads the values of the selected node again.
		/// </summary>
		private void RefreshValues()
		{
			// Both checks are needed: there is no adapter before the first connection and no
			// selected node until one is chosen.
			if (_adapter != null && treeView.SelectedNode != null)
				_adapter.GetProcessData(listView, treeView.SelectedNode);
		}

		private void httpMenuItem_Click(object sender, System.EventArgs e)
		{
			Connect(new HttpConnection());
		}

		private void udpMenuItem_Click(object sender, System.EventArgs e)
		{
			Connect(new UDPConnection());
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void selectChannelsMenuItem_Click(object sender, System.EventArgs e)
		{
			// The dialog stores the chosen channels in the node's Tag, so the refresh that follows
			// reads the new choice.
			SelectChannelsForm.SelectChannels(_adapter, treeView.SelectedNode);
			RefreshValues();
		}

		private void refreshMenuItem_Click(object sender, System.EventArgs e)
		{
			RefreshValues();
		}

		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			RefreshValues();
		}
	}
}
