/*
 * A user control showing one labelled text box for a directory. The text box and label are public,
 * so callers read and write the path through tbPath, and Guid is a plain read-write value.
 */
using System;
using System.Windows.Forms;

namespace SimInst
{
	/// <summary>
	/// Edits the target directory of one component. Guid ties the panel to the Component element
	/// it was filled from and is later written back to.
	/// </summary>
	public class PathPanel : System.Windows.Forms.UserControl
	{
		public System.Windows.Forms.TextBox tbPath;
		public System.Windows.Forms.Label lblPath;

		private string _guid;

		public string Guid
		{
			get{return _guid;}
			set{_guid = value;}
		}

		private System.ComponentModel.Container components = null;

		public PathPanel()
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
		/// <summary>
		/// This places the label at the left and the text box to its right. The text box starts
		/// empty until a caller sets its Text.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbPath = new System.Windows.Forms.TextBox();
			this.lblPath = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tbPath
			// 
			this.tbPath.Location = new System.Drawing.Point(152, 12);
			this.tbPath.Name = "tbPath";
			this.tbPath.Size = new System.Drawing.Size(440, 21);
			this.tbPath.TabIndex = 11;
			this.tbPath.Text = "";
			// 
			// lblPath
			// 
			this.lblPath.AutoSize = true;
			this.lblPath.Location = new System.Drawing.Point(16, 16);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(114, 17);
			this.lblPath.TabIndex = 10;
			this.lblPath.Text = "Target Directory: ";
			// 
			// PathPanel
			// 
			this.Controls.Add(this.tbPath);
			this.Controls.Add(this.lblPath);
			this.Name = "PathPanel";
			this.Size = new System.Drawing.Size(616, 320);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
