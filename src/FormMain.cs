/*
 * Entry point and main window of an installer driven by the XML in SimInst.Doc. Command-line
 * arguments choose install, uninstall or update runs without the window. Otherwise the form adds a
 * path tab per component and a connection tab per SQL entry, and copies their edits back into the
 * XML when Summary is shown or Install is pressed. Install then runs SimInst.Install on a worker
 * thread, and Instance exposes the progress methods to other code.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace SimInst
{
	public class FormMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// The constructor sets this, so it holds the most recently created form; Main creates no
		/// form in the argument modes.
		/// </summary>
		private static FormMain _instance;
		private System.Windows.Forms.TabControl tc;
		private System.Windows.Forms.TabPage tpSummary;
		private System.Windows.Forms.Button btnInstall;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox tbSummary;
		private System.Windows.Forms.ProgressBar pb;
		private System.Windows.Forms.Label lbl;

		public static FormMain Instance
		{
			get{return _instance;}
			set{_instance = value;}
		}

		private System.ComponentModel.Container components = null;

		public FormMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Instance = this;
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.tc = new System.Windows.Forms.TabControl();
			this.tpSummary = new System.Windows.Forms.TabPage();
			this.tbSummary = new System.Windows.Forms.TextBox();
			this.btnInstall = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.pb = new System.Windows.Forms.ProgressBar();
			this.lbl = new System.Windows.Forms.Label();
			this.tc.SuspendLayout();
			this.tpSummary.SuspendLayout();
			this.SuspendLayout();
			// 
			// tc
			// 
			this.tc.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.tc.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tc.Controls.Add(this.tpSummary);
			this.tc.ItemSize = new System.Drawing.Size(84, 20);
			this.tc.Location = new System.Drawing.Point(4, 4);
			this.tc.Name = "tc";
			this.tc.SelectedIndex = 0;
			this.tc.Size = new System.Drawing.Size(624, 348);
			this.tc.TabIndex = 0;
			this.tc.SelectedIndexChanged += new System.EventHandler(this.tc_SelectedIndexChanged);
			// 
			// tpSummary
			// 
			this.tpSummary.Controls.Add(this.tbSummary);
			this.tpSummary.Location = new System.Drawing.Point(4, 24);
			this.tpSummary.Name = "tpSummary";
			this.tpSummary.Size = new System.Drawing.Size(616, 320);
			this.tpSummary.TabIndex = 0;
			this.tpSummary.Text = "Summary";
			// 
			// tbSummary
			// 
			this.tbSummary.BackColor = System.Drawing.SystemColors.Window;
			this.tbSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbSummary.Location = new System.Drawing.Point(0, 0);
			this.tbSummary.Multiline = true;
			this.tbSummary.Name = "tbSummary";
			this.tbSummary.ReadOnly = true;
			this.tbSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbSummary.Size = new System.Drawing.Size(616, 320);
			this.tbSummary.TabIndex = 0;
			this.tbSummary.Text = "";
			// 
			// btnInstall
			// 
			this.btnInstall.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnInstall.Location = new System.Drawing.Point(464, 420);
			this.btnInstall.Name = "btnInstall";
			this.btnInstall.TabIndex = 1;
			this.btnInstall.Text = "&Install";
			this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(548, 420);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "&Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// pb
			// 
			this.pb.Location = new System.Drawing.Point(8, 384);
			this.pb.Name = "pb";
			this.pb.Size = new System.Drawing.Size(616, 23);
			this.pb.Step = 1;
			this.pb.TabIndex = 3;
			// 
			// lbl
			// 
			this.lbl.Location = new System.Drawing.Point(8, 356);
			this.lbl.Name = "lbl";
			this.lbl.Size = new System.Drawing.Size(616, 23);
			this.lbl.TabIndex = 4;
			// 
			// FormMain
			// 
			this.AcceptButton = this.btnInstall;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(632, 453);
			this.Controls.Add(this.lbl);
			this.Controls.Add(this.pb);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnInstall);
			this.Controls.Add(this.tc);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Installer";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.tc.ResumeLayout(false);
			this.tpSummary.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		[STAThread]
		static void Main(string[] args)
		{
			// The first argument picks a mode, and further arguments are ignored. An unrecognised
			// first argument falls through to the normal window.
			if(args.Length > 0)
			{
				if(args[0] == "install")
				{
					SimInst.Install();
					return ;
				}
				else if(args[0] == "uninstall")
				{
					if(MessageBox.Show(string.Format("Do you want delete \"{0}\"?", 
						SimInst.Name), "Delete Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
						SimInst.Uninstall();
					return ;
				}
				else if(args[0] == "update")
				{
					// Update needs an installed document and an installed version strictly lower
					// than this one. Version compares numerically field by field, so 1.10 is
					// higher than 1.9.
					if(SimInst.OldDoc != null)
						if(new Version(SimInst.OldVer) < new Version(SimInst.Ver))
							SimInst.Update();
						else
							MessageBox.Show("The installed version is higher or equal to the " +
								"version of update program, update failed!");
					else
						MessageBox.Show("Software not installed or destroyed, " +
							"update failed!");
					return ;
				}
				else if(args[0] == "updatenoui")
				{
					// Same check as update, but if it fails the program exits silently.
					if(SimInst.OldDoc != null &&
						new Version(SimInst.OldVer) < new Version(SimInst.Ver))
							SimInst.UpdateNoUI();
					return ;
				}
			}

			Application.Run(new FormMain());
		}


		private void FormMain_Load(object sender, System.EventArgs e)
		{
			this.Text = "\"" + SimInst.Doc.DocumentElement.GetAttribute("Name") + " " + 
				SimInst.Doc.DocumentElement.GetAttribute("Ver") + "\" Installer";
			FillSummary();
			FillPath();
			FillConnInfo();
		}

		private void btnInstall_Click(object sender, System.EventArgs e)
		{
			if(UpdateInfo())
			{
				// Install, Close and the close box stay disabled while the worker runs. Finish
				// re-enables only Close and the close box, so Install can start once per window.
				btnInstall.Enabled = false;
				btnClose.Enabled = false;
				ControlBox = false;
				Thread t = new Thread(new ThreadStart(SimInst.Install));
				t.Start();
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void tc_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Edits are saved before the summary is rebuilt, so it shows edited target
			// directories. If saving fails, the old summary stays.
			if(tc.SelectedTab == tpSummary)
				if(UpdateInfo())
					FillSummary();
		}


		private void FillSummary()
		{
			tbSummary.Clear();
			tbSummary.AppendText(string.Format("Welcome to \"{0}\" installer, " +
				"this program will install: ", SimInst.Name) + Environment.NewLine);
			tbSummary.AppendText(Environment.NewLine);
			tbSummary.AppendText(string.Format("Product Name: {0}", SimInst.Name) + 
				Environment.NewLine);
			tbSummary.AppendText(string.Format("Product Version: {0}", SimInst.Ver) + 
				Environment.NewLine);
			tbSummary.AppendText(Environment.NewLine);

			foreach(System.Xml.XmlElement comp in SimInst.Doc.SelectNodes("/SimInst/Component"))
			{
				tbSummary.AppendText(string.Format("Component: {0}", comp.GetAttribute("Name")) + Environment.NewLine);
				tbSummary.AppendText(string.Format("Target Directory: {0}", comp.GetAttribute("TargetDir")) + Environment.NewLine);

				// Shortcuts
				tbSummary.AppendText("Create Shortcuts: " + Environment.NewLine);
				foreach(System.Xml.XmlElement shortcut in comp.SelectNodes("./Shortcuts/Shortcut"))
				{
					tbSummary.AppendText(string.Format("\t{0}", shortcut.GetAttribute("Name")) + Environment.NewLine);
				}

				// RegCom
				tbSummary.AppendText("Register COM: " + Environment.NewLine);
				foreach(System.Xml.XmlElement regCom in comp.SelectNodes("./RegComs/RegCom"))
				{
					tbSummary.AppendText(string.Format("\t{0}", regCom.GetAttribute("Name")) + Environment.NewLine);
				}

				// Service
				tbSummary.AppendText("Install Windows Service: " + Environment.NewLine);
				foreach(System.Xml.XmlElement service in comp.SelectNodes("./Services/Service"))
				{
					tbSummary.AppendText(string.Format("\t{0}", service.GetAttribute("Name")) + Environment.NewLine);
				}

				// Site
				tbSummary.AppendText("Create Virtual Site and Dir: " + Environment.NewLine);
				foreach(System.Xml.XmlElement site in comp.SelectNodes("./Sites/Site"))
				{
					tbSummary.AppendText(string.Format("\tVirtual Site: {0}", site.GetAttribute("Name")) + Environment.NewLine);
					foreach(System.Xml.XmlElement dir in site.ChildNodes)
					{
						tbSummary.AppendText(string.Format("\t\tVirtual Dir: {0}", dir.GetAttribute("Name")) + Environment.NewLine);
					}
				}

				// Sql
				tbSummary.AppendText("Execute SQL Scripts: " + Environment.NewLine);
				foreach(System.Xml.XmlElement sql in comp.SelectNodes("./Sqls/Sql"))
				{
					tbSummary.AppendText(string.Format("\t{0}", sql.GetAttribute("Name")) + Environment.NewLine);
				}
			}
		}

		private void FillPath()
		{
			foreach(System.Xml.XmlElement comp in SimInst.Doc.SelectNodes("/SimInst/Component"))
			{
				// The Guid lets UpdatePath find this component's element when it saves the edited
				// directory.
				TabPage tp = new TabPage(comp.GetAttribute("Name"));
				tc.TabPages.Add(tp);
				PathPanel p = new PathPanel();
				tp.Controls.Add(p);
				p.Guid = comp.GetAttribute("Guid");
				p.tbPath.Text = comp.GetAttribute("TargetDir");
			}
		}

		private void FillConnInfo()
		{
			foreach(System.Xml.XmlElement conn in SimInst.Doc.SelectNodes("/SimInst/Component/Sqls/Sql"))
			{
				TabPage tp = new TabPage(conn.GetAttribute("Name"));
				tc.TabPages.Add(tp);
				ConnInfoPanel p = new ConnInfoPanel();
				tp.Controls.Add(p);
				p.Guid = conn.GetAttribute("Guid");
				p.tbServer.Text = conn.GetAttribute("Server");
				p.tbDatabase.Text = conn.GetAttribute("Database");
				// bool.Parse accepts only True or False, in any case, and throws otherwise.
				// Setting Checked fires the panel handler, which disables user and password when
				// the box is true.
				p.cbIS.Checked = bool.Parse(conn.GetAttribute("IntegratedSecurity"));
				p.tbUserId.Text = conn.GetAttribute("UserId");
				p.tbPassword.Text = conn.GetAttribute("Password");

				// Only MySql disables the checkbox, since DB.ExecSql ignores integrated security
				// for MySQL. An unknown DbType leaves it enabled.
				string t = conn.GetAttribute("DbType");
				if(t == "Sql")
					p.cbIS.Enabled = true;
				else if		(t == "Oracle")
					p.cbIS.Enabled = true;
				else if		(t == "MySql")
					p.cbIS.Enabled = false;
			}
		}


		private bool UpdateInfo()
		{
			if(!UpdatePath())
				return false;
			if(!UpdateConnInfo())
				return false;
			return true;
		}

		private bool UpdatePath()
		{
			foreach(TabPage tpComp in tc.TabPages)
			{
				// Tabs are told apart by their first control, so the Summary and connection tabs
				// are skipped here.
				if(tpComp.Controls.Count > 0 && 
					tpComp.Controls[0] is PathPanel)
				{
					PathPanel p = tpComp.Controls[0] as PathPanel;

					// Check Directory Valid
					try
					{
						// Constructing DirectoryInfo only checks that the text forms a valid path;
						// the directory need not exist. On failure the user is sent back to that
						// tab with the text selected.
						new DirectoryInfo(p.tbPath.Text.Trim());
					}
					catch
					{
						MessageBox.Show("Target directory is invalid, please select again!");
						tc.SelectedTab = tpComp;
						p.tbPath.Focus();
						p.tbPath.SelectAll();
						return false;
					}

					// If no Component has the panel's Guid, the edited path is dropped without
					// error.
					System.Xml.XmlElement comp = SimInst.Doc.SelectSingleNode(
						"/SimInst/Component[@Guid=\"" + p.Guid + "\"]") 
						as System.Xml.XmlElement;
					if(comp != null)
					{
						comp.SetAttribute("TargetDir", p.tbPath.Text.Trim());
					}
				}
			}
			return true;
		}

		private bool UpdateConnInfo()
		{
			foreach(TabPage tpComp in tc.TabPages)
			{
				if(tpComp.Controls.Count > 0 && 
					tpComp.Controls[0] is ConnInfoPanel)
				{
					ConnInfoPanel p = tpComp.Controls[0] as ConnInfoPanel;

					System.Xml.XmlElement conn = SimInst.Doc.SelectSingleNode(
						"/SimInst/Component/Sqls/Sql[@Guid=\"" + p.Guid + "\"]") 
						as System.Xml.XmlElement;
					if(conn != null)
					{
						conn.SetAttribute("Server", p.tbServer.Text.Trim());
						conn.SetAttribute("Database", p.tbDatabase.Text.Trim());
						// Checked.ToString writes True or False, the form bool.Parse reads back in
						// FillConnInfo.
						conn.SetAttribute("IntegratedSecurity", p.cbIS.Checked.ToString());
						conn.SetAttribute("UserId", p.tbUserId.Text.Trim());
						conn.SetAttribute("Password", p.tbPassword.Text.Trim());
					}
				}
			}
			// Always true: connection fields are not validated.
			return true;
		}


		public void SetLabel(string text)
		{
			this.lbl.Text = text;
		}

		public void SetMax(int max)
		{
			this.pb.Maximum = max;
		}

		/// <summary>
		/// The bar's Step is 1, so each call advances one unit toward the maximum given to SetMax.
		/// </summary>
		public void Step()
		{
			this.pb.PerformStep();
		}

		public void Finish()
		{
			this.btnClose.Enabled = true;
			this.ControlBox = true;
		}
	}
}
