/*
 * Modal dialog for ticking which process-data channels of a device are requested. SelectChannels
 * fills the check list through the GUIAdapter, pre-ticks entries from the comma-separated list in
 * the tree node's Tag, and on OK writes the choice back to that Tag, where an empty string stands
 * for all channels. The context-menu handlers tick, clear or flip every entry.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace RENMENO.WebBox.RPC.Forms
{
	/// <summary>
	/// Summary description for SelectChannelsForm.
	/// </summary>
	public class SelectChannelsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Filled by SelectChannels; right-clicking it opens the select/clear/invert menu.
		/// </summary>
		private System.Windows.Forms.CheckedListBox channelListBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.MenuItem selectAllMenuItem;
		private System.Windows.Forms.MenuItem clearMenuItem;
		private System.Windows.Forms.MenuItem invertMenuItem;
		private System.Windows.Forms.ContextMenu selectContextMenu;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public SelectChannelsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectChannelsForm));
			this.label1 = new System.Windows.Forms.Label();
			this.channelListBox = new System.Windows.Forms.CheckedListBox();
			this.selectContextMenu = new System.Windows.Forms.ContextMenu();
			this.selectAllMenuItem = new System.Windows.Forms.MenuItem();
			this.clearMenuItem = new System.Windows.Forms.MenuItem();
			this.invertMenuItem = new System.Windows.Forms.MenuItem();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(354, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Available channels:";
			// 
			// channelListBox
			// 
			this.channelListBox.CheckOnClick = true;
			this.channelListBox.ContextMenu = this.selectContextMenu;
			this.channelListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.channelListBox.Location = new System.Drawing.Point(8, 31);
			this.channelListBox.Name = "channelListBox";
			this.channelListBox.Size = new System.Drawing.Size(354, 349);
			this.channelListBox.TabIndex = 1;
			// 
			// selectContextMenu
			// 
			this.selectContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.selectAllMenuItem,
																							  this.clearMenuItem,
																							  this.invertMenuItem});
			// 
			// selectAllMenuItem
			// 
			this.selectAllMenuItem.Index = 0;
			this.selectAllMenuItem.Text = "Select all";
			this.selectAllMenuItem.Click += new System.EventHandler(this.selectAllMenuItem_Click);
			// 
			// clearMenuItem
			// 
			this.clearMenuItem.Index = 1;
			this.clearMenuItem.Text = "Clear selection";
			this.clearMenuItem.Click += new System.EventHandler(this.clearMenuItem_Click);
			// 
			// invertMenuItem
			// 
			this.invertMenuItem.Index = 2;
			this.invertMenuItem.Text = "Invert selection";
			this.invertMenuItem.Click += new System.EventHandler(this.invertMenuItem_Click);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(8, 0);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(72, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "&Ok";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(88, 0);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "&Cancel";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(8, 384);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(354, 24);
			this.panel1.TabIndex = 4;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.okButton);
			this.panel2.Controls.Add(this.cancelButton);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel2.Location = new System.Drawing.Point(194, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(160, 24);
			this.panel2.TabIndex = 0;
			// 
			// SelectChannelsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(370, 416);
			this.Controls.Add(this.channelListBox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label1);
			this.DockPadding.All = 8;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SelectChannelsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select channels";
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void selectAllMenuItem_Click(object sender, System.EventArgs e)
		{
			// Ticks every entry.
			for (int i = 0; i < channelListBox.Items.Count; i++)
				channelListBox.SetItemChecked(i, true);
		}

		private void clearMenuItem_Click(object sender, System.EventArgs e)
		{
			// Unticks every entry.
			for (int i = 0; i < channelListBox.Items.Count; i++)
				channelListBox.SetItemChecked(i, false);
		}

		private void invertMenuItem_Click(object sender, System.EventArgs e)
		{
			// Flips each entry's tick state.
			for (int i = 0; i < channelListBox.Items.Count; i++)
				channelListBox.SetItemChecked(i, !channelListBox.GetItemChecked(i));
		}

		public static void SelectChannels(GUIAdapter guiAdapter, TreeNode node)
		{
			// The root node carries no device id, so channels can only be chosen for a device
			// node.
			if (node == null || node.Text == GUIAdapter.PlantString)
			{
				MessageBox.Show("Please select a device first!", "Select channels", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			using (SelectChannelsForm channelsForm = new SelectChannelsForm())
			{
				channelsForm.Text = String.Format("Select channels for {0}", node.Text);
				CheckedListBox listBox = channelsForm.channelListBox;
				// The parameter is typed GUIAdapter and ThreadedGUIAdapter only hides this method
				// with new, so this always runs the synchronous base version and the list is
				// filled before preselection.
				guiAdapter.GetProcessDataChannels(listBox, node);
				// An empty Tag means all channels, which is the value ReadDevices gives each new
				// node.
				if (node.Tag.ToString() == String.Empty)
				{ /* preselect all */
					for (int i = 0; i < listBox.Items.Count; i++)
						listBox.SetItemChecked(i, true);
				}
				else
				{
					string[] channels = node.Tag.ToString().Split(',');
					for (int i = 0; i < channels.Length; i++)
					{
						// Names not in the current list are skipped, e.g. Tag "A,B" with only A
						// listed ticks A alone.
						int index = listBox.Items.IndexOf(channels[i]);
						if (index >= 0) listBox.SetItemChecked(index, true);
					}
				}
				// Cancel leaves the Tag unchanged.
				if (channelsForm.ShowDialog() == DialogResult.OK)
				{
					// Ticking every entry stores the empty "all" marker rather than a full list.
					if (listBox.Items.Count ==  listBox.CheckedItems.Count)
					{ // all channels are selected
						node.Tag = String.Empty;
					}
					else
					{ // create channel list
						StringBuilder channelIds = new StringBuilder();
						foreach (string item in listBox.CheckedItems)
						{
							// Each name gets a trailing comma and the last one is cut off, so
							// ticked A and C give "A,C"; the length check keeps Remove from
							// failing when nothing is ticked.
							channelIds.AppendFormat("{0},", item);
						}
						if (channelIds.Length > 0) channelIds.Remove(channelIds.Length - 1, 1);
						node.Tag = channelIds.ToString();
					}
				}
			}
		}
	}
}
