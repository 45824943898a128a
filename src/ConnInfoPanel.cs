/*
 * User control holding server, database, user ID and password boxes and an integrated-security
 * checkbox. Its fields are public so the owning form can fill them from the install XML and read
 * them back, and Guid links the panel to its XML element.
 */
using System;
using System.Windows.Forms;

namespace SimInst
{
	public class ConnInfoPanel : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.CheckBox cbIS;
		public System.Windows.Forms.Label lblIS;
		public System.Windows.Forms.TextBox tbPassword;
		public System.Windows.Forms.TextBox tbUserId;
		public System.Windows.Forms.Label lblUserId;
		public System.Windows.Forms.TextBox tbDatabase;
		public System.Windows.Forms.Label lblDatabase;
		public System.Windows.Forms.TextBox tbServer;
		public System.Windows.Forms.Label lblServer;
		public System.Windows.Forms.Label lblPassword;

		private string _guid;

		public string Guid
		{
			get{return _guid;}
			set{_guid = value;}
		}

		private System.ComponentModel.Container components = null;

		public ConnInfoPanel()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.cbIS = new System.Windows.Forms.CheckBox();
			this.lblIS = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.tbUserId = new System.Windows.Forms.TextBox();
			this.lblUserId = new System.Windows.Forms.Label();
			this.tbDatabase = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.tbServer = new System.Windows.Forms.TextBox();
			this.lblServer = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cbIS
			// 
			this.cbIS.Location = new System.Drawing.Point(152, 68);
			this.cbIS.Name = "cbIS";
			this.cbIS.Size = new System.Drawing.Size(196, 24);
			this.cbIS.TabIndex = 19;
			this.cbIS.CheckedChanged += new System.EventHandler(this.cbIS_CheckedChanged);
			// 
			// lblIS
			// 
			this.lblIS.AutoSize = true;
			this.lblIS.Location = new System.Drawing.Point(16, 72);
			this.lblIS.Name = "lblIS";
			this.lblIS.Size = new System.Drawing.Size(134, 17);
			this.lblIS.TabIndex = 18;
			this.lblIS.Text = "Integrated Security: ";
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(152, 124);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(196, 21);
			this.tbPassword.TabIndex = 17;
			this.tbPassword.Text = "";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(16, 128);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(66, 17);
			this.lblPassword.TabIndex = 16;
			this.lblPassword.Text = "Password: ";
			// 
			// tbUserId
			// 
			this.tbUserId.Location = new System.Drawing.Point(152, 96);
			this.tbUserId.Name = "tbUserId";
			this.tbUserId.Size = new System.Drawing.Size(196, 21);
			this.tbUserId.TabIndex = 15;
			this.tbUserId.Text = "";
			// 
			// lblUserId
			// 
			this.lblUserId.AutoSize = true;
			this.lblUserId.Location = new System.Drawing.Point(16, 100);
			this.lblUserId.Name = "lblUserId";
			this.lblUserId.Size = new System.Drawing.Size(60, 17);
			this.lblUserId.TabIndex = 14;
			this.lblUserId.Text = "User ID: ";
			// 
			// tbDatabase
			// 
			this.tbDatabase.Location = new System.Drawing.Point(152, 40);
			this.tbDatabase.Name = "tbDatabase";
			this.tbDatabase.Size = new System.Drawing.Size(196, 21);
			this.tbDatabase.TabIndex = 13;
			this.tbDatabase.Text = "";
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(16, 44);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(66, 17);
			this.lblDatabase.TabIndex = 12;
			this.lblDatabase.Text = "Database: ";
			// 
			// tbServer
			// 
			this.tbServer.Location = new System.Drawing.Point(152, 12);
			this.tbServer.Name = "tbServer";
			this.tbServer.Size = new System.Drawing.Size(196, 21);
			this.tbServer.TabIndex = 11;
			this.tbServer.Text = "";
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(16, 16);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(54, 17);
			this.lblServer.TabIndex = 10;
			this.lblServer.Text = "Server: ";
			// 
			// ConnInfoPanel
			// 
			this.Controls.Add(this.cbIS);
			this.Controls.Add(this.lblIS);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.tbUserId);
			this.Controls.Add(this.lblUserId);
			this.Controls.Add(this.tbDatabase);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.tbServer);
			this.Controls.Add(this.lblServer);
			this.Name = "ConnInfoPanel";
			this.Size = new System.Drawing.Size(616, 320);
			this.ResumeLayout(false);

		}
		#endregion

		private void cbIS_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checking integrated security disables the user and password boxes but keeps their
			// text, so unchecking brings the earlier values back.
			tbUserId.Enabled = !cbIS.Checked;
			tbPassword.Enabled = !cbIS.Checked;
		}
	}
}
