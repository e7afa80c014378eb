using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace TuermanagerIII.Tests
{
	/// <summary>
	/// The jobs that talk to the unit (the stand-in of stubs/ftd2xx): connect, read, send, unplug, update.
	/// </summary>
	public class KonfigurationTests
	{
		static TuerMangagerClass Tm { get { return TuerMangagerClass.Instance; } }

		[Fact]
		public void Verbinden_ueber_den_Geraetedialog_und_Trennen()
		{
			using( Ui ui = new Ui( "TM3A0001,TM3A0002" ) )
			{
				Ui.Serial = null;
				ui.Click( "Tobtn_connectClick" );
				Assert.False( ConnectClass.Instance.Connected );

				Ui.Serial = "TM3A0002";
				ui.Connect();
				Assert.True( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
				Assert.Equal( Ui.Text( "strStatus" ) + Ui.Text( "strStatus.Connect" ), ui.Get<ToolStripStatusLabel>( "tostla_status" ).Text );

				ui.Click( "Tobtn_connectClick" );
				Assert.False( ConnectClass.Instance.Connected );
				Assert.False( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
			}
		}

		[Fact]
		public void Geraetedialog_ohne_Auswahl_endet_nicht_mit_OK()
		{
			Ui.Reset( "," );
			using( DeviceDlg dlg = new DeviceDlg() )
			{
				Assert.Empty( Ui.Get<ListView>( dlg, "liVi_Devices" ).Items );
				Ui.Call( dlg, "Button_OKClick", dlg, EventArgs.Empty );
				Assert.NotEqual( DialogResult.OK, dlg.DialogResult );
				Assert.Equal( String.Empty, dlg.Serialnumber );
			}
		}

		[Fact]
		public void Beim_Start_wird_der_letzte_Tuermanager_verbunden_und_ausgelesen()
		{
			using( Ui ui = new Ui( "TM3A0004" ) )
				ui.Connect();
			using( Ui ui = new Ui( "TM3A0004", keepLastUnit: true ) )
			{
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 300 );
				Assert.True( ConnectClass.Instance.Connected );
				Assert.Equal( "123", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Empty( Ui.Dialogs );
			}
		}

		[Fact]
		public void Auslesen_fuellt_jedes_Feld_mit_den_Werten_des_Geraets()
		{
			using( Ui ui = new Ui() )
			{
				ui.Read();
				Assert.Contains( Ui.Text( "strNotConnected" ), Ui.MessagesNow() );
				Assert.Single( Ui.MessagesNow(), Ui.Text( "strTransmissionSuccess" ) );
				Assert.Equal( 1, ui.Get<ComboBox>( "cobo_ReadingTime" ).SelectedIndex );
				Assert.Equal( "123", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Equal( "0301234", ui.Box( "tebo_KlingelNr1" ).Text );
				Assert.Equal( "R12", ui.Box( "tebo_KlingelNr3" ).Text );
				Assert.True( ui.Get<CheckBox>( "cheBo_UseAKZ1" ).Checked );
				Assert.Equal( "77", ui.Box( "tebo_SpeechQuit" ).Text );
				Assert.Equal( "R", ui.Box( "tebo_FlashCode" ).Text );
				Assert.Equal( 1, ui.Get<ComboBox>( "cobo_System" ).SelectedIndex );
				Assert.Equal( "51", ui.Box( "teBo_Rel2ein" ).Text );
				Assert.Equal( "52", ui.Box( "teBo_Rel2zeit" ).Text );
				Assert.Equal( "TM3", ui.Get<ToolStripStatusLabel>( "tostla_device" ).Text );
				Assert.Equal( Ui.Text( "strVersion" ) + "1.1.8/2.0", ui.Get<ToolStripStatusLabel>( "tostla_version" ).Text );
			}
		}

		[Fact]
		public void Antwortet_der_Tuermanager_nicht_kommt_nach_zwei_Sekunden_ConnectAbort()
		{
			using( Ui ui = new Ui() )
			{
				ui.Connect();
				Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", "TM3A9999" );
				DateTime start = DateTime.Now;
				ui.Click( "MenuItemEdit_settingsClick" );
				Ui.WaitFor( Ui.Text( "charlyClassError.ConnectAbort" ) );
				Assert.InRange( ( DateTime.Now - start ).TotalSeconds, 1.9, 5 );
				Ui.WaitFor( Ui.Text( "strTransmissionFailed" ) );
				Ui.Pump( () => ui.Form.Enabled );
			}
		}

		[Fact]
		public void Uebertragen_schreibt_jede_Einstellung_und_meldet_ein_abgelehntes_Kommando()
		{
			using( Ui ui = new Ui( "TM3A0003" ) )
			{
				ui.Read();
				ui.Box( "tebo_DoorCode" ).Text = "456";
				ui.Box( "tebo_KlingelNr3" ).Text = "0#7*";
				ui.Box( "tebo_SpeechQuit" ).Text = "12";
				ui.Box( "teBo_Rel2ein" ).Text = "61";
				ui.Box( "teBo_Rel2aus" ).Text = "60";
				ui.Box( "teBo_Rel2zeit" ).Text = "62";
				ui.Get<ComboBox>( "cobo_System" ).SelectedIndex = 2;
				ui.Get<CheckBox>( "chebo_Freespeech" ).Checked = false;
				Ui.Clear();
				ui.Click( "MenuItemSet_configClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 300 );
				Assert.Single( Ui.MessagesNow() );

				// the old door code is now out of date: the unit refuses DC
				Ui.Clear();
				ui.Click( "MenuItemSet_configClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionFailed" ) );
				Assert.Equal( "DC123456;\r\n", Ui.MessagesNow()[ 0 ] );
				Ui.Pump( () => ui.Form.Enabled );
				Ui.Pump( 300 );

				Tm.setDefault();
				ui.Read();
				Assert.Equal( "456", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Equal( "0#7*", ui.Box( "tebo_KlingelNr3" ).Text );
				Assert.Equal( "12", ui.Box( "tebo_SpeechQuit" ).Text );
				Assert.Equal( new[] { "61", "60", "62" }, Tm.LichtCode );
				Assert.Equal( 2, ui.Get<ComboBox>( "cobo_System" ).SelectedIndex );
				Assert.False( ui.Get<CheckBox>( "chebo_Freespeech" ).Checked );
			}
		}

		[Fact]
		public void Geraeteerkennung_allein_endet_mit_AllSend()
		{
			Ui.Reset( "TM3A0001" );
			List<TuerMangagerClass.Status> seen = new List<TuerMangagerClass.Status>();
			TuerMangagerClass.OnStatusEventHandler handler = ( s, e, status ) => { lock( seen ) seen.Add( status ); };
			Tm.OnStatus += handler;
			try
			{
				Assert.True( ConnectClass.Instance.OpenDevice( "TM3A0001" ) );
				ConnectClass.Instance.setDeviceValues( 9600, 8, 0, 0, 0, true );
				Tm.detectDevice();
				Ui.Pump( () => { lock( seen ) return seen.Contains( TuerMangagerClass.Status.AllSend ); } );
				Ui.Pump( 300 );
				Assert.Equal( new[] { TuerMangagerClass.Status.DeviceIsDetected, TuerMangagerClass.Status.SendNextKommando, TuerMangagerClass.Status.AllSend }, seen.ToArray() );
			}
			finally
			{
				Tm.OnStatus -= handler;
				ConnectClass.Instance.CloseDevice();
			}
		}

		static void DeviceChange( Ui ui, int wParam, String port )
		{
			int size = 12 + ( port.Length + 1 ) * 2;
			IntPtr p = Marshal.AllocHGlobal( size );
			try
			{
				Marshal.WriteInt32( p, 0, size );
				Marshal.WriteInt32( p, 4, 3 );
				Marshal.WriteInt32( p, 8, 0 );
				for( int i = 0; i <= port.Length; i++ )
					Marshal.WriteInt16( p, 12 + 2 * i, i < port.Length ? port[ i ] : '\0' );
				Message m = Message.Create( ui.Form.Handle, CONST.USB.WM_DEVICECHANGE, new IntPtr( wParam ), p );
				Ui.Call( ui.Form, "WndProc", m );
			}
			finally
			{
				Marshal.FreeHGlobal( p );
			}
		}

		[Fact]
		public void Abgesteckter_Tuermanager_wird_gemeldet_und_getrennt()
		{
			using( Ui ui = new Ui() )
			{
				ui.Connect();
				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "COM7" );
				Assert.True( ConnectClass.Instance.Connected );

				Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", "TM3A9999" );
				DeviceChange( ui, CONST.USB.DBT_DEVICEARRIVAL, "COM7" );
				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "LPT1" );
				Assert.True( ConnectClass.Instance.Connected );
				Assert.Empty( Ui.MessagesNow() );

				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "COM7" );
				Assert.Equal( new[] { Ui.Text( "strConnectionLost" ) }, Ui.MessagesNow() );
				Assert.False( ConnectClass.Instance.Connected );
				Assert.False( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
			}
		}

		[Fact]
		public void Update_schreibt_die_ganze_bin_Datei_in_den_Flash()
		{
			String bin = Path.Combine( Path.GetTempPath(), "tm3-update.bin" );
			String flash = Path.Combine( Path.GetTempPath(), "tm3-flash.bin" );
			byte[] image = new byte[ 28672 ];
			new Random( 7 ).NextBytes( image );
			File.WriteAllBytes( bin, image );
			File.Delete( flash );
			Environment.SetEnvironmentVariable( "FTD2XX_FLASH", flash );
			using( Ui ui = new Ui( "TM3A0005" ) )
			{
				ui.Connect();
				System.Threading.Thread reader = Ui.Get<System.Threading.Thread>( ConnectClass.Instance, "m_pThreadRead" );
				Ui.FilePath = bin;
				ui.Click( "updateToolStripMenuItem_Click" );
				Assert.Equal( image, File.ReadAllBytes( flash ) );
				// the read thread was stopped for the bootloader, and only a new one reads afterwards
				Assert.False( reader.IsAlive );
				ui.Read();
				Assert.Single( Ui.MessagesNow() );
			}
		}
	}
}
