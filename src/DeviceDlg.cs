/*
 * Fills the list with each connected unit's description and serial number on construction; OK or a
 * double-click stores the selected row's serial in Serialnumber and closes with OK.
 */
using System;
using System.Windows.Forms;

namespace TuermanagerIII
{
	/// <summary>
	/// Auswahl eines angeschlossenen Türmanagers
	/// </summary>
	public partial class DeviceDlg : Form
	{
		/// <summary>
		/// Seriennummer des ausgewählten Geräts
		/// </summary>
		public String Serialnumber = String.Empty;

		public DeviceDlg()
		{
			InitializeComponent();

			ConnectClass.DeviceInformation[] tDeviceInformations;
			UInt32 nCountOfDevices;
			// If ListDevices fails, the list stays empty.
			if( ConnectClass.Instance.ListDevices( out tDeviceInformations, out nCountOfDevices ) )
			{
				for( int i = 0; i < nCountOfDevices; i++ )
				{
					ListViewItem item = new ListViewItem( tDeviceInformations[ i ].Description );
					item.SubItems.Add( tDeviceInformations[ i ].SerialNumber );
					liVi_Devices.Items.Add( item );
				}
			}
		}

		private void Button_OKClick( object sender, EventArgs e )
		{
			// With no row selected, the dialog stays open and Serialnumber keeps its empty
			// default.
			if( liVi_Devices.SelectedItems.Count == 0 )
				return;
			Serialnumber = liVi_Devices.SelectedItems[ 0 ].SubItems[ 1 ].Text;
			DialogResult = DialogResult.OK;
		}
	}
}
