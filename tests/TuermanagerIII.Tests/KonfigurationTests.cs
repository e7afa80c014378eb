/*
 * xUnit tests of connecting, reading, sending, unplugging and firmware update. Units are named by
 * serials such as TM3A0001. Setting FTD2XX_DEVICES to TM3A9999 during a test makes the connected
 * unit stop answering, and FTD2XX_FLASH names the file an update writes. Some tests call the
 * ConnectClass and TuerMangagerClass singletons directly; these close the device in finally so
 * that later tests can open it again.
 */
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
		/// <summary>
		/// Shortcut to the shared TuerMangagerClass.Instance, whose settings the checks read and
		/// reset.
		/// </summary>
		static TuerMangagerClass Tm { get { return TuerMangagerClass.Instance; } }

		[Fact]
		public void Verbinden_ueber_den_Geraetedialog_und_Trennen()
		{
			using( Ui ui = new Ui( "TM3A0001,TM3A0002" ) )
			{
				// With Ui.Serial null the connect click must leave the unit unconnected; with
				// TM3A0002, the second listed serial, ui.Connect succeeds.
				Ui.Serial = null;
				ui.Click( "Tobtn_connectClick" );
				Assert.False( ConnectClass.Instance.Connected );

				Ui.Serial = "TM3A0002";
				ui.Connect();
				Assert.True( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
				// The status bar shows the status prefix followed by the connect text.
				Assert.Equal( Ui.Text( "strStatus" ) + Ui.Text( "strStatus.Connect" ), ui.Get<ToolStripStatusLabel>( "tostla_status" ).Text );

				// A second click on the checked button disconnects and unchecks it.
				ui.Click( "Tobtn_connectClick" );
				Assert.False( ConnectClass.Instance.Connected );
				Assert.False( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
			}
		}

		[Fact]
		public void Geraetedialog_ohne_Auswahl_endet_nicht_mit_OK()
		{
			// After Ui.Reset(",") the dialog's list is empty, so Button_OKClick returns early:
			// DialogResult is not OK and Serialnumber stays empty.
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
			// The first Ui connects TM3A0004 and is disposed; the second, built with keepLastUnit,
			// must connect and read that unit at start with no dialog shown.
			using( Ui ui = new Ui( "TM3A0004" ) )
				ui.Connect();
			using( Ui ui = new Ui( "TM3A0004", keepLastUnit: true ) )
			{
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 300 );
				Assert.True( ConnectClass.Instance.Connected );
				// Door code 123 comes from the unit, not from the factory default 29.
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
				// Reading while unconnected yields the not-connected message and exactly one
				// success message.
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
				// The version label is strVersion followed by the two versions the unit reports,
				// joined by a slash.
				Assert.Equal( Ui.Text( "strVersion" ) + "1.1.8/2.0", ui.Get<ToolStripStatusLabel>( "tostla_version" ).Text );
			}
		}

		[Fact]
		public void Antwortet_der_Tuermanager_nicht_kommt_nach_zwei_Sekunden_ConnectAbort()
		{
			using( Ui ui = new Ui() )
			{
				ui.Connect();
				// Once the unit vanishes after connecting, ConnectAbort must come after about two
				// seconds, between 1.9 and 5 s, then the failure message, and the form must be
				// enabled again.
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
				// an empty code is no number: nothing is sent, and the code is named
				ui.Box( "tebo_DoorCode" ).Text = "";
				Ui.Clear();
				ui.Click( "MenuItemSet_configClick" );
				// The only message starts with the DC command prefix and strValueException
				// formatted with 0 and 999.
				Assert.StartsWith( "DC: " + String.Format( Ui.Text( "strValueException" ), 0, 999 ), Assert.Single( Ui.MessagesNow() ) );

				ui.Box( "tebo_DoorCode" ).Text = "456";
				ui.Box( "tebo_KlingelNr3" ).Text = "0#7*";
				ui.Box( "tebo_SpeechQuit" ).Text = "12";
				ui.Box( "teBo_Rel2ein" ).Text = "61";
				ui.Box( "teBo_Rel2aus" ).Text = "60";
				ui.Box( "teBo_Rel2zeit" ).Text = "62";
				ui.Get<ComboBox>( "cobo_System" ).SelectedIndex = 2;
				ui.Get<CheckBox>( "chebo_Freespeech" ).Checked = false;
				Ui.Clear();
				// A full send ends with strTransmissionSuccess as its only message.
				ui.Click( "MenuItemSet_configClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 300 );
				Assert.Single( Ui.MessagesNow() );

				// sent again: the codes just sent are the old codes now
				Ui.Clear();
				ui.Click( "MenuItemSet_configClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 300 );
				Assert.Single( Ui.MessagesNow() );

				// the code was changed on the unit meanwhile: the unit refuses DC
				ConnectClass.Instance.Write( "DC456789;" );
				Ui.Pump( 300 );
				Ui.Clear();
				ui.Click( "MenuItemSet_configClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionFailed" ) );
				Assert.Equal( "DC456456;\r\n", Ui.MessagesNow()[ 0 ] );
				Ui.Pump( () => ui.Form.Enabled );
				Ui.Pump( 300 );

				// setDefault clears the shared settings, so the read below proves each value came
				// from the unit: 789 from the direct write, the rest from the earlier send.
				Tm.setDefault();
				ui.Read();
				Assert.Equal( "789", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Equal( "0#7*", ui.Box( "tebo_KlingelNr3" ).Text );
				Assert.Equal( "12", ui.Box( "tebo_SpeechQuit" ).Text );
				// LichtCode holds on, off and time in that order: 61, 60, 62.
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
			// The handler and the wait both lock seen, since status events and the check can run
			// on different threads.
			TuerMangagerClass.OnStatusEventHandler handler = ( s, e, status ) => { lock( seen ) seen.Add( status ); };
			Tm.OnStatus += handler;
			try
			{
				Assert.True( ConnectClass.Instance.OpenDevice( "TM3A0001" ) );
				ConnectClass.Instance.setDeviceValues( 9600, 8, 0, 0, 0, true );
				// detectDevice alone must report DeviceIsDetected, SendNextKommando and AllSend,
				// in that order and nothing more.
				Tm.detectDevice();
				Ui.Pump( () => { lock( seen ) return seen.Contains( TuerMangagerClass.Status.AllSend ); } );
				Ui.Pump( 300 );
				Assert.Equal( new[] { TuerMangagerClass.Status.DeviceIsDetected, TuerMangagerClass.Status.SendNextKommando, TuerMangagerClass.Status.AllSend }, seen.ToArray() );
			}
			finally
			{
				Tm.OnStatus -= handler;
				// Closing in finally keeps a failed assert from leaving the device open for later
				// tests.
				ConnectClass.Instance.CloseDevice();
			}
		}

		[Fact]
		public void Nur_ein_Lesethread_und_read_liefert_nur_die_gelesenen_Bytes()
		{
			Ui.Reset( "TM3A0001" );
			try
			{
				Assert.True( ConnectClass.Instance.OpenDevice( "TM3A0001" ) );
				ConnectClass.Instance.setDeviceValues( 9600, 8, 0, 0, 0, true );
				System.Threading.Thread first = Ui.Get<System.Threading.Thread>( ConnectClass.Instance, "m_pThreadRead" );
				// Calling setDeviceValues again with true must end the first read thread, so only
				// one reads.
				ConnectClass.Instance.setDeviceValues( 9600, 8, 0, 0, 0, true );
				Assert.False( first.IsAlive );

				// After the call with false, the answer to SV; is read directly: read(10) asks for
				// up to ten bytes but must return only the three received.
				ConnectClass.Instance.setDeviceValues( 9600, 8, 0, 0, 0, false );
				ConnectClass.Instance.Write( "SV;" );
				System.Threading.Thread.Sleep( 100 );
				Assert.Equal( "OK;", helperfunc.ByteArrayToString( ConnectClass.Instance.read( 10 ) ) );
			}
			finally
			{
				ConnectClass.Instance.CloseDevice();
			}
		}

		/// <summary>
		/// Builds the header DeviceManagement reads: size at offset 0, device type 3 at 4, zero at
		/// 8, then the UTF-16 port name and a zero char from 12. For COM7 that is 12 + 5 * 2 = 22
		/// bytes. It then passes a WM_DEVICECHANGE message to the form's WndProc.
		/// </summary>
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
				// The memory is freed once WndProc returns, so the handler may only read it during
				// the call.
				Marshal.FreeHGlobal( p );
			}
		}

		[Fact]
		public void Abgesteckter_Tuermanager_wird_gemeldet_und_getrennt()
		{
			using( Ui ui = new Ui() )
			{
				ui.Connect();
				// A COM removal is ignored while the unit still answers.
				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "COM7" );
				Assert.True( ConnectClass.Instance.Connected );

				Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", "TM3A9999" );
				DeviceChange( ui, CONST.USB.DBT_DEVICEARRIVAL, "COM7" );
				// With the unit gone, an arrival event and a removal of a port not starting with
				// COM are both ignored.
				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "LPT1" );
				Assert.True( ConnectClass.Instance.Connected );
				Assert.Empty( Ui.MessagesNow() );

				// Only a COM removal with the unit gone reports strConnectionLost, disconnects and
				// unchecks the button.
				DeviceChange( ui, CONST.USB.DBT_DEVICEREMOVECOMPLETE, "COM7" );
				Assert.Equal( new[] { Ui.Text( "strConnectionLost" ) }, Ui.MessagesNow() );
				Assert.False( ConnectClass.Instance.Connected );
				Assert.False( ui.Get<ToolStripButton>( "tobtn_connect" ).Checked );
			}
		}

		/// <summary>A firmware image in the .bin file chosen for the update; the unit writes its flash to the other file.</summary>
		static byte[] Image( String bin, String flash, int seed )
		{
			// The image is 28672 random bytes, and a fixed seed makes it the same on every run;
			// the flash file is later compared at this length.
			byte[] image = new byte[ 28672 ];
			new Random( seed ).NextBytes( image );
			File.WriteAllBytes( bin, image );
			// Deleting the flash file first lets a later File.Exists show whether any write
			// happened.
			File.Delete( flash );
			Environment.SetEnvironmentVariable( "FTD2XX_FLASH", flash );
			Ui.FilePath = bin;
			return image;
		}

		[Fact]
		public void Update_schreibt_die_ganze_bin_Datei_in_den_Flash()
		{
			String flash = Path.Combine( Path.GetTempPath(), "tm3-flash.bin" );
			using( Ui ui = new Ui( "TM3A0005" ) )
			{
				byte[] image = Image( Path.Combine( Path.GetTempPath(), "tm3-update.bin" ), flash, 7 );
				ui.Connect();
				// The read thread is taken before the update so the test can check afterwards that
				// it has ended.
				System.Threading.Thread reader = Ui.Get<System.Threading.Thread>( ConnectClass.Instance, "m_pThreadRead" );
				ui.Click( "updateToolStripMenuItem_Click" );
				Assert.Equal( image, File.ReadAllBytes( flash ) );
				// the read thread was stopped for the bootloader, and only a new one reads afterwards
				Assert.False( reader.IsAlive );
				ui.Read();
				Assert.Single( Ui.MessagesNow() );

				// a shorter file fills the start of the flash, the rest with 0
				byte[] kurz = new byte[ 1000 ];
				new Random( 8 ).NextBytes( kurz );
				Ui.FilePath = Path.Combine( Path.GetTempPath(), "tm3-kurz.bin" );
				File.WriteAllBytes( Ui.FilePath, kurz );
				ui.Click( "updateToolStripMenuItem_Click" );
				// Clearing the buffer and copying the 1000 bytes in builds the expected flash: the
				// new bytes, then zeros up to 28672.
				Array.Clear( image, 0, image.Length );
				kurz.CopyTo( image, 0 );
				Assert.Equal( image, File.ReadAllBytes( flash ) );
			}
		}

		[Fact]
		public void Update_endet_mit_Fehler_wenn_der_Chip_nicht_mehr_antwortet()
		{
			String flash = Path.Combine( Path.GetTempPath(), "tm3-flash6.bin" );
			using( Ui ui = new Ui( "TM3A0006" ) )
			{
				byte[] image = Image( Path.Combine( Path.GetTempPath(), "tm3-update6.bin" ), flash, 6 );
				ui.Connect();
				// the unit is unplugged while the pages are written, and plugged in again after 5 s
				ToolStripProgressBar progress = ui.Get<ToolStripProgressBar>( "toProBa_Progress" );
				// Once the progress bar reaches 20, or after 30 s, the unit disappears for 5 s and
				// then returns with its serial.
				System.Threading.Thread unplug = new System.Threading.Thread( () =>
				{
					DateTime end = DateTime.Now.AddSeconds( 30 );
					while( progress.Value < 20 && DateTime.Now < end )
						System.Threading.Thread.Sleep( 1 );
					Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", "TM3A9999" );
					System.Threading.Thread.Sleep( 5000 );
					Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", "TM3A0006" );
				} );
				unplug.Start();
				ui.Click( "updateToolStripMenuItem_Click" );
				// Join waits until the unit is back, before the messages are checked and the
				// update is retried.
				unplug.Join();
				// The failure gives only this German text and writes no flash file.
				Assert.Equal( new[] { "Fehler bei Update!" }, Ui.MessagesNow() );
				// not told to leave the bootloader, the unit takes the update again
				Assert.False( File.Exists( flash ) );
				ui.Click( "updateToolStripMenuItem_Click" );
				Assert.Equal( image, File.ReadAllBytes( flash ) );
				Assert.Single( Ui.MessagesNow() );
			}
		}
	}
}
