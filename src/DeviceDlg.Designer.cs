namespace TuermanagerIII
{
	partial class DeviceDlg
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
			this.liVi_Devices = new System.Windows.Forms.ListView();
			this.columnHeader_Description = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Serial = new System.Windows.Forms.ColumnHeader();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// liVi_Devices
			// 
			this.liVi_Devices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.columnHeader_Description,
									this.columnHeader_Serial});
			this.liVi_Devices.FullRowSelect = true;
			this.liVi_Devices.HideSelection = false;
			this.liVi_Devices.Location = new System.Drawing.Point(12, 12);
			this.liVi_Devices.MultiSelect = false;
			this.liVi_Devices.Name = "liVi_Devices";
			this.liVi_Devices.Size = new System.Drawing.Size(300, 150);
			this.liVi_Devices.TabIndex = 0;
			this.liVi_Devices.View = System.Windows.Forms.View.Details;
			this.liVi_Devices.DoubleClick += new System.EventHandler(this.Button_OKClick);
			// 
			// columnHeader_Description
			// 
			this.columnHeader_Description.Text = "Gerät";
			this.columnHeader_Description.Width = 180;
			// 
			// columnHeader_Serial
			// 
			this.columnHeader_Serial.Text = "Seriennummer";
			this.columnHeader_Serial.Width = 110;
			// 
			// button_OK
			// 
			this.button_OK.Location = new System.Drawing.Point(156, 172);
			this.button_OK.Name = "button_OK";
			this.button_OK.Size = new System.Drawing.Size(75, 23);
			this.button_OK.TabIndex = 1;
			this.button_OK.Text = "OK";
			this.button_OK.Click += new System.EventHandler(this.Button_OKClick);
			// 
			// button_Cancel
			// 
			this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_Cancel.Location = new System.Drawing.Point(237, 172);
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.Size = new System.Drawing.Size(75, 23);
			this.button_Cancel.TabIndex = 2;
			this.button_Cancel.Text = "Abbrechen";
			// 
			// DeviceDlg
			// 
			this.AcceptButton = this.button_OK;
			this.CancelButton = this.button_Cancel;
			this.ClientSize = new System.Drawing.Size(324, 207);
			this.Controls.Add(this.liVi_Devices);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.button_Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeviceDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Türmanager auswählen";
			this.ResumeLayout(false);
		}
		private System.Windows.Forms.ListView liVi_Devices;
		private System.Windows.Forms.ColumnHeader columnHeader_Description;
		private System.Windows.Forms.ColumnHeader columnHeader_Serial;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
	}
}
