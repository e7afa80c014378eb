/*
 * xUnit tests of program start, the form's fields and key filters, factory settings, help, About
 * and Exit. The start test and the Exit test run their bodies through Ui.OwnThread. The driver
 * test runs a copy of the program without its .so files in a separate mono process and watches the
 * X window tree for the error box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TuermanagerIII.Tests
{
	/// <summary>
	/// Start, the form's fields and its help, About and Exit.
	/// </summary>
	public class StartTests
	{
		static TuerMangagerClass Tm { get { return TuerMangagerClass.Instance; } }

		[Fact]
		public void Start_mit_u_zeigt_das_Updatemenue_ein_falsches_Argument_die_Hilfe()
		{
			Ui.OwnThread( Start );
		}

		static void Start()
		{
			Ui.Reset( "TM3A0001" );
			// An unknown switch makes Main return after a single message, the help text, which
			// lists -u with its alias /u and names -x.
			MainForm.Main( new[] { "-x" } );
			String help = Assert.Single( Ui.MessagesNow() );
			Assert.Contains( "-u, /u", help );
			Assert.Contains( "-x", help );

			MainForm shown = null;
			bool updateMenu = false;
			String doorCode = null;
			// Main with /u runs until its form closes, so a timer checks every 300 ms, records the
			// visible MainForm's update item and door code, then closes it so Main returns.
			Timer timer = new Timer();
			timer.Interval = 300;
			timer.Tick += ( s, e ) =>
			{
				foreach( Form f in Application.OpenForms )
				{
					if( f is MainForm && f.Visible )
					{
						timer.Stop();
						shown = ( MainForm )f;
						// Available is read rather than Visible, because Visible is false for an
						// item whose menu is not open.
						updateMenu = Ui.Get<ToolStripMenuItem>( f, "updateToolStripMenuItem" ).Available;
						doorCode = Ui.Get<TextBox>( f, "tebo_DoorCode" ).Text;
						f.Close();
						return;
					}
				}
			};
			timer.Start();
			MainForm.Main( new[] { "/u" } );
			Ui.Unhook( shown );
			Assert.True( updateMenu );
			// 29 matches the factory door code checked in Werkseinstellungen_nach_Bestaetigung.
			Assert.Equal( "29", doorCode );
		}

		[Fact]
		public void Ohne_FTDI_Treiber_meldet_der_Start_DLLNotFoundDAU()
		{
			String bin = Path.GetDirectoryName( typeof( MainForm ).Assembly.Location );
			String dir = Path.Combine( Path.GetTempPath(), "tm3-ohne-treiber" );
			Directory.CreateDirectory( dir );
			// Every file but the .so libraries is copied; removing LD_LIBRARY_PATH as well keeps
			// the copied program from finding the driver library, and LANG is set to C.
			foreach( String file in Directory.GetFiles( bin, "*.*" ) )
			{
				if( !file.EndsWith( ".so" ) )
					File.Copy( file, Path.Combine( dir, Path.GetFileName( file ) ), true );
			}
			ProcessStartInfo start = new ProcessStartInfo( "mono", "TuermanagerIII.exe" );
			start.WorkingDirectory = dir;
			start.UseShellExecute = false;
			start.EnvironmentVariables.Remove( "LD_LIBRARY_PATH" );
			start.EnvironmentVariables[ "LANG" ] = "C";
			using( Process program = Process.Start( start ) )
			{
				try
				{
					// Waits up to 30 s for xwininfo to list a window titled strError.Caption; the
					// process is killed whether or not it appears.
					Ui.Pump( () => Ui.Output( "xwininfo", "-root -tree" ).Contains( "\"" + Ui.Text( "strError.Caption" ) + "\"" ), 30000 );
				}
				finally
				{
					program.Kill();
				}
			}
		}

		[Fact]
		public void Felder_aendern_die_Einstellungen_und_weisen_falsche_Tasten_ab()
		{
			using( Ui ui = new Ui() )
			{
				// Each field writes straight into the shared settings: BellNumber[1] is the second
				// bell, LichtCode[1] the off value and UseAKZ[2] the third checkbox.
				ui.Get<ComboBox>( "cobo_ReadingTime" ).SelectedIndex = 4;
				ui.Get<ComboBox>( "cobo_WahlWaitTime" ).SelectedIndex = 1;
				ui.Box( "tebo_KlingelNr2" ).Text = "0815";
				ui.Box( "tebo_FlashCode" ).Text = "R";
				ui.Box( "teBo_Rel2aus" ).Text = "77";
				ui.Get<CheckBox>( "cheBo_UseAKZ3" ).Checked = true;
				Assert.Equal( 4, Tm.ReadingTime );
				Assert.Equal( 1, Tm.WahlWaitTime );
				Assert.Equal( "0815", Tm.BellNumber[ 1 ] );
				Assert.Equal( "R", Tm.FlashCode );
				Assert.Equal( "77", Tm.LichtCode[ 1 ] );
				Assert.True( Tm.UseAKZ[ 2 ] );

				// textBox_KeyPress accepts digits, R, #, * and backspace (Handled stays false) and
				// rejects a; textBox_KeyPressNumbersAllow accepts 7 but rejects R.
				foreach( char c in "5R#*\b" )
					Assert.False( Key( ui, "textBox_KeyPress", c ) );
				Assert.True( Key( ui, "textBox_KeyPress", 'a' ) );
				Assert.False( Key( ui, "textBox_KeyPressNumbersAllow", '7' ) );
				Assert.True( Key( ui, "textBox_KeyPressNumbersAllow", 'R' ) );
			}
		}

		/// <summary>
		/// Calls the named handler as if tebo_KlingelNr1 sent the key; true means the key was
		/// rejected.
		/// </summary>
		static bool Key( Ui ui, String handler, char c )
		{
			KeyPressEventArgs e = new KeyPressEventArgs( c );
			Ui.Call( ui.Form, handler, ui.Box( "tebo_KlingelNr1" ), e );
			return e.Handled;
		}

		[Fact]
		public void Werkseinstellungen_nach_Bestaetigung()
		{
			using( Ui ui = new Ui() )
			{
				ui.Box( "tebo_DoorCode" ).Text = "555";
				ui.Box( "teBo_Rel2ein" ).Text = "11";
				// Cancel leaves 555. OK then loads the defaults, and the question appears on both
				// clicks.
				Ui.Answer = DialogResult.Cancel;
				ui.Click( "MenuItemDefault_settingClick" );
				Assert.Equal( "555", ui.Box( "tebo_DoorCode" ).Text );

				Ui.Answer = DialogResult.OK;
				ui.Click( "MenuItemDefault_settingClick" );
				Assert.Equal( new[] { Ui.Text( "strWerkseinstellungQuestion" ), Ui.Text( "strWerkseinstellungQuestion" ) }, Ui.MessagesNow() );
				Assert.Equal( "29", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Equal( "41", ui.Box( "teBo_Rel2ein" ).Text );
				Assert.Equal( "**", ui.Box( "tebo_FlashCode" ).Text );
				Assert.Equal( 2, ui.Get<ComboBox>( "cobo_ReadingTime" ).SelectedIndex );
			}
		}

		[Fact]
		public void Hilfe_eines_Feldes_erscheint_im_Hilfefeld()
		{
			using( Ui ui = new Ui() )
			{
				ui.Click( "Hlp_DoorCode" );
				Assert.StartsWith( "Türöffnercode", ui.Get<RichTextBox>( "ritebo_HlpText" ).Text );
				// Each help click replaces the help box text.
				ui.Click( "Hlp_RelaisLicht" );
				Assert.StartsWith( "Relais 2", ui.Get<RichTextBox>( "ritebo_HlpText" ).Text );
			}
		}

		[Fact]
		public void Info_zeigt_den_Infodialog()
		{
			using( Ui ui = new Ui() )
			{
				ui.Click( "MenuItem_InfoClick" );
				// The only dialog recorded as shown is the one captioned Info.
				Assert.Equal( new[] { "Info" }, Ui.Dialogs );
			}
		}

		[Fact]
		public void Beenden_schliesst_Fenster_und_Verbindung()
		{
			Ui.OwnThread( () =>
			{
				using( Ui ui = new Ui() )
				{
					ui.Connect();
					// Exit must hide the form and close the connection; the test pumps until the
					// form is no longer visible.
					ui.Click( "BeendenToolStripMenuItemClick" );
					Ui.Pump( () => !ui.Form.Visible );
					Assert.False( ConnectClass.Instance.Connected );
				}
			} );
		}
	}
}
