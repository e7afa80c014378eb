namespace TuermanagerIII
{
	partial class AboutDlg
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			 if (disposing && (components != null)) {
			     components.Dispose();
			 }
			 base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.label_Name = new System.Windows.Forms.Label();
			this.label_Version = new System.Windows.Forms.Label();
			this.button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_Name
			// 
			this.label_Name.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
			this.label_Name.Location = new System.Drawing.Point(12, 12);
			this.label_Name.Name = "label_Name";
			this.label_Name.Size = new System.Drawing.Size(260, 20);
			this.label_Name.TabIndex = 0;
			// 
			// label_Version
			// 
			this.label_Version.Location = new System.Drawing.Point(12, 40);
			this.label_Version.Name = "label_Version";
			this.label_Version.Size = new System.Drawing.Size(260, 20);
			this.label_Version.TabIndex = 1;
			// 
			// button_OK
			// 
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_OK.Location = new System.Drawing.Point(197, 70);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 2;
			this.button_OK.Text = "OK";
			// 
			// AboutDlg
			// 
			this.AcceptButton = this.button_OK;
			this.ClientSize = new System.Drawing.Size(284, 105);
			this.Controls.Add(this.label_Name);
			this.Controls.Add(this.label_Version);
			this.Controls.Add(this.button_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Info";
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.Label label_Name;
		private System.Windows.Forms.Label label_Version;
		private System.Windows.Forms.Button button_OK;
	}
}
