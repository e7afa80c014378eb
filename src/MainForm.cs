/*
 * Edits, stores, prints and transfers a device's settings through two singletons: ConnectClass
 * owns the serial link and TuerMangagerClass holds the settings model and runs the transfer
 * protocol. Each control's change handler writes its value into the model at once, and setValues
 * copies the model back into the controls, so screen and model stay in step. A read or a send sets
 * m_TypeOfCommunication and calls detectDevice. The model's OnStatus events then drive the rest:
 * they build the command list, step the progress bar and refresh the controls when all commands
 * are done. The serial number of the last device opened is kept in the exe's configuration file so
 * the next start can reconnect. A separate update path pushes a flash image to a bootloader over
 * the same link, using a one-shot timer as the timeout for its polling loops.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace TuermanagerIII
{
	public partial class MainForm : Form
	{
		#region Enums

		/// <summary>
		/// Direction of the pending transfer. OnCharlyStatus reads it to choose between building
		/// read or send commands, and to decide whether the controls are refreshed after AllSend.
		/// </summary>
		enum eCommunicationTyps
		{
			/// <summary>
			/// Initial value; if DeviceIsDetected arrives in this state, neither branch builds
			/// commands and the progress maximum stays 0.
			/// </summary>
			NOTHING,
			SENDING,
			READING
		}

		/// <summary>
		/// Named stages of a bootloader update; the UpdateModus field holds a value of this type.
		/// </summary>
		enum eUpdateModes
		{
			um_WaitForBootloader,
			um_WaitForBootloaderAktiv,
			um_WaitForBootloaderGetId,
			um_WaitForBootloaderGetSWVersion,
			um_WaitForBootloaderGetSignature,
			um_WaitForBootloaderGetHasAutoIncement,
			um_WaitForBootloaderSetAdresse,
			um_StartUpdate,
			um_WaitForBootloaderPreEnd,
			um_WaitForBootloaderEnd
		}

		/// <summary>
		/// Signatures used to rebuild a call through Invoke when a method runs off the UI thread;
		/// each matches the method it wraps.
		/// </summary>
		private delegate void MethodSetProgressBar(int nMaxCount, bool value);
		private delegate void MethodSetEnableMainForm(bool value);
		private delegate void MethodSetValues();
		private delegate void MethodSetVoidFunc();

		#endregion

		#region Fields

		private ToolStripMenuItem englischToolStripMenuItem;
		private ToolStripMenuItem deutschToolStripMenuItem;
		private ToolStripMenuItem spracheToolStripMenuItem;
		/// <summary>
		/// Set by readKonfig or MenuItemSet_configClick just before detectDevice, and read when the
		/// device reports back.
		/// </summary>
		private eCommunicationTyps m_TypeOfCommunication = eCommunicationTyps.NOTHING;
		private eUpdateModes UpdateModus;
		/// <summary>
		/// Filled by connect_chip from the bootloader's answer to 'a'. When false,
		/// avr_paged_write_flash sends the address again after every page.
		/// </summary>
		private bool m_bAutoIncement;
		/// <summary>
		/// One-shot timer created by the update handler; its callback clears m_WaitUpdateTime and
		/// so ends the polling loops. It must exist before UpdateTimerAufziehen runs, because that
		/// method calls Change on it.
		/// </summary>
		private System.Threading.Timer m_UpdateControlTimer;
		/// <summary>
		/// Reader pair for the update image, opened in avr_paged_write_flash; closing br also
		/// closes fs.
		/// </summary>
		private FileStream fs;
		private BinaryReader br;
		private String m_strUpdatefile = String.Empty;
		private ToolStripStatusLabel tostla_device;
		/// <summary>
		/// Loop flag for the update polling. UpdateTimerAufziehen sets it to true and the timer
		/// callback sets it to false. A loop that stops the timer and breaks leaves it true, so
		/// false after a loop means the timeout expired.
		/// </summary>
		private Boolean m_WaitUpdateTime = true;
		private Label label4;
		private Label label1;
		private PrintPreviewDialog printPreviewDialog;
		private ToolStripMenuItem vorschauToolStripMenuItem;
		private PrintDocument printDocument;
		private PrintDialog printDialog;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripSeparator toolStripMenuItem2;
		private ToolStripMenuItem druckenToolStripMenuItem;
		/// <summary>
		/// Path of the last config file loaded or saved; while it is empty, save_config asks for a
		/// name first.
		/// </summary>
		private String m_strConfigFileName = String.Empty;
		/// <summary>
		/// Serial of the selected device. It is read from the config file at start, set by the
		/// device dialog and cleared by closeConnection. While it is non-empty, OnDeviceChange
		/// checks removal messages against it.
		/// </summary>
		private String m_strSerialNumber = String.Empty;
		/// <summary>
		/// Localised strings and help-text blobs. Lookups without an explicit culture use the
		/// thread's current UI culture.
		/// </summary>
		private ResourceManager rm = new ResourceManager("TuermanagerIII.strressourcen", Assembly.GetExecutingAssembly());
		private RichTextBox ritebo_HlpText;
		/// <summary>
		/// Used by OnDeviceChange to test whether a device-change message concerns a COM port.
		/// </summary>
		private DeviceManagement _MyDeviceManagement = new DeviceManagement();
		private String strAntwort = String.Empty;
		private ComponentResourceManager resources = new ComponentResourceManager( typeof( MainForm ) );
		private SaveFileDialog saveFileDialog;
		private OpenFileDialog openFileDialog;
		private ToolStripProgressBar toProBa_Progress;
		private ToolStripStatusLabel tostla_version;
		private ImageList imgli;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem werkseinstellungenSetzenToolStripMenuItem;
		private ToolStripMenuItem übertragenToolStripMenuItem;
		private ToolStripMenuItem lesenToolStripMenuItem;
		private ToolStripMenuItem konfigurationToolStripMenuItem;
		private ToolStripMenuItem speichernUnterToolStripMenuItem;
		/// <summary>
		/// Print queue; each entry is { string text, Font, StringFormat }. PrintingText fills it at
		/// BeginPrint and PrintPage consumes it in order, with m_nLineCount as the cursor across
		/// pages.
		/// </summary>
		private List<object[]> m_printObjList = new List<object[]>();
		private ToolStripButton tobtn_connect;
		private ToolStripButton tobtn_load_config;
		private ToolStripButton tobtn_save_config;
		private ToolStripButton tobtn_print_config;
		private ToolStripButton tobtn_default_setting;
		private ToolStripButton tobtn_edit_settings;
		private ToolStripButton tobtn_set_config;
		private ToolStripButton tobtn_exit;
		private Panel panel_help;
		/// <summary>
		/// Set from the -u switch in Main after construction; the Load handler turns it into a
		/// visible Update menu.
		/// </summary>
		public bool m_showUpdateMenu = false;
		private ToolStripStatusLabel tostla_status;
		private ToolStripSeparator toolStripSeparator1;
		private StatusStrip statusStrip1;
		private ToolStrip toolStrip1;
		private ToolStripMenuItem infoToolStripMenuItem;
		private ToolStripMenuItem hilfeToolStripMenuItem;
		private ToolStripMenuItem beendenToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem speichernToolStripMenuItem;
		private ToolStripMenuItem ladenToolStripMenuItem;
		private ToolStripMenuItem dateiToolStripMenuItem;
		private MenuStrip menuStrip1;
		private Panel panel_config;
		private GroupBox groupBox1;
		private Label label17;
		private ComboBox cobo_ReadingTime;
		private GroupBox groupBox8;
		private Label label88;
		private Label label14;
		private Label label87;
		private Label label18;
		private Label label95;
		private Label label2;
		private ComboBox cobo_DoorOpenTime;
		private ComboBox cobo_WahlWaitTime;
		private Label label5;
		private Label label3;
		private Label label8;
		private Label label7;
		private Label label6;
		private TextBox tebo_KlingelNr1;
		private TextBox tebo_SpeechQuit;
		private TextBox tebo_DoorCode;
		private TextBox tebo_KlingelNr2;
		private TextBox tebo_KlingelNr3;
		private TextBox tebo_AKZ_Number;
		private Label label9;
		private TextBox tebo_FlashCode;
		private Label label10;
		private Label label11;
		private ComboBox cobo_System;
		private PictureBox pictureBox2;
		private CheckBox chebo_Freespeech;
		private CheckBox cheBo_UseAKZ3;
		private CheckBox cheBo_UseAKZ2;
		private CheckBox cheBo_UseAKZ1;
		private Label label12;
		private TextBox tebo_RefreshSpeechTime;
		private Label label13;
		private ToolStripMenuItem updateToolStripMenuItem;
		private OpenFileDialog openUpdateFileDialog;

		/// <summary>
		/// Culture chosen in the language menu. It stays null until then, and rm.GetString with a
		/// null culture falls back to the current UI culture.
		/// </summary>
		System.Globalization.CultureInfo cInfo;

		private TextBox teBo_Rel2zeit;
		private TextBox teBo_Rel2aus;
		private TextBox teBo_Rel2ein;
		private Label label15;
		private Label label19;
		private Label label16;
		/// <summary>
		/// Index of the next print entry; it survives between PrintPage calls so a new page resumes
		/// where the last one stopped.
		/// </summary>
		private int m_nLineCount;
		/// <summary>
		/// Page number for the footer, incremented after each page is drawn; BeginPrint resets it
		/// to 1.
		/// </summary>
		private int m_nPageCount;

		int nCount;

		#endregion

		#region Main

		/// <summary>
		/// A parse error shows the parser help with the message and returns before any form is
		/// created. Otherwise the UI culture follows the regional settings, and the form runs only
		/// when LaunchMe.CanRun returns true.
		/// </summary>
		[STAThread]
		public static void Main( string[] args )
		{
			CMDLine.CMDLineParser parser = new CMDLine.CMDLineParser();
			CMDLine.CMDLineParser.Option updateSwitch = parser.AddBoolSwitch( "-u", "Show UpdateMenu" );
			updateSwitch.AddAlias( "/u" );
			try
			{
				parser.Parse( args );
			}
			catch( CMDLine.CMDLineParser.CMDLineParserException ex )
			{
				MessageBox.Show( parser.HelpMessage() + "\r\nError: " + ex.Message );
				return;
			}
			// Makes resource lookups follow the user's regional culture until the language menu
			// changes it.
			Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
			if( LaunchMe.CanRun() )
			{
				Debug.Listeners.Add( new TextWriterTraceListener( Console.Out ) );
				Debug.AutoFlush = true;
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault( false );
				MainForm mainForm = new MainForm();
				// Assigned after the constructor has run, so the constructor's own check still
				// sees false. MainFormLoad repeats the check once this value is set.
				mainForm.m_showUpdateMenu = updateSwitch.isMatched;
				Application.Run( mainForm );
			}
		}

		#endregion
		
		#region Constructor

		/// <summary>
		/// InitializeComponent builds the controls and wires their handlers. The status text is
		/// then set and the model is copied into the controls. Next it probes the native link
		/// library: if the DLL or one of its entry points is missing, it shows an error and
		/// disables connect, read and send, but the form stays usable for file work. Last, it
		/// subscribes to link and model events.
		/// </summary>
		public MainForm()
		{
			this.DoubleBuffered = true;

			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			// m_showUpdateMenu still holds its initializer value here, because Main assigns it
			// after construction.
			if( m_showUpdateMenu)
				updateToolStripMenuItem.Visible = true;

			tostla_status.Text = rm.GetString( "strStatus" ) + rm.GetString( "strStatus.NoConnect" );
			tobtn_connect.ToolTipText = rm.GetString( "strConnect" );

			// Setting the index fires cobo_ReadingTime_SelectedIndexChanged, which writes 0 into
			// the model's ReadingTime before setValues copies the model back.
			cobo_ReadingTime.SelectedIndex = 0;

			setValues();
			try
			{
				// Called only to force the native library to load; the two catch blocks tell a
				// missing DLL apart from a missing export.
				ConnectClass.Instance.getLibraryVersion();
			}
			catch( DllNotFoundException )
			{
				MessageBox.Show( rm.GetString( "strError.DLLNotFoundDAU" ), rm.GetString( "strError.Caption" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
					tobtn_connect.Enabled = false;
					tobtn_edit_settings.Enabled = false;
					tobtn_set_config.Enabled = false;
					lesenToolStripMenuItem.Enabled = false;
					übertragenToolStripMenuItem.Enabled = false;
			}
			catch( EntryPointNotFoundException e )
			{
				MessageBox.Show( string.Format( rm.GetString( "strError.DLLNotFound" ), e.Message ), rm.GetString( "strError.Caption" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
					tobtn_connect.Enabled = false;
					tobtn_edit_settings.Enabled = false;
					tobtn_set_config.Enabled = false;
					lesenToolStripMenuItem.Enabled = false;
					übertragenToolStripMenuItem.Enabled = false;
			}
			//
			//	EventHandler abonnieren
			//
			ConnectClass.Instance.OnWriteError += OnWriteErrorEvent;
			// The handlers marshal their UI updates through InvokeRequired checks, so they can be
			// raised from a non-UI thread.
			TuerMangagerClass.Instance.OnError += OnCharlyError;
			TuerMangagerClass.Instance.OnStatus += OnCharlyStatus;
		}
		#endregion;

		#region USB-Device changed

		/// <summary>
		/// A device arrival triggers no action. On a removal that matches a COM device while a
		/// serial is selected, it lists the attached devices. If the selected serial is no longer
		/// among them, it reports the lost connection and calls closeConnection. Any exception is
		/// shown through HandleException.
		/// </summary>
		private void OnDeviceChange(Message m)
		{
			try
			{
				if( m.WParam.ToInt32() == CONST.USB.DBT_DEVICEARRIVAL )
				{
					//
					//	DeviceHub ist angekommen
					//
					if( _MyDeviceManagement.DeviceNameMatch( m, "COM" ) )
					{
					}
				}
				else if( m.WParam.ToInt32() == CONST.USB.DBT_DEVICEREMOVECOMPLETE )
				{
					//
					//	DeviceHub ist weg
					//
					if( m_strSerialNumber != String.Empty && _MyDeviceManagement.DeviceNameMatch( m, "COM" ) )
					{
						bool bFound = false;
						ConnectClass.DeviceInformation[] tDeviceInformations;
						UInt32 nCountOfDevices;
						if( ConnectClass.Instance.ListDevices( out tDeviceInformations, out nCountOfDevices ) )
						{
							// Iterates up to the count the library returned, not the array length.
							for( int i = 0; i < nCountOfDevices; i++ )
							{
								if( String.Compare( m_strSerialNumber, tDeviceInformations[i].SerialNumber ) == 0 )
									bFound = true;
							}
						}
						// bFound also stays false when ListDevices fails, so a failed listing is
						// treated the same as a removed device.
						if( !bFound )
						{
							MessageBox.Show( rm.GetString( "strConnectionLost" ), rm.GetString( "strConnectionLostCaption" ) );
							closeConnection();
						}
					}
				}

			}
			catch( Exception ex )
			{
				MainForm.HandleException( this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex );
			}

		}

		/// <summary>
		/// Device-change messages are inspected first; base.WndProc then handles every message as
		/// usual. An exception is reported rather than allowed to escape the message loop.
		/// </summary>
		protected override void WndProc( ref Message m )
		{
			try
			{
				if( m.Msg == CONST.USB.WM_DEVICECHANGE )
				{
					OnDeviceChange( m );
				}
				base.WndProc( ref m );
			}
			catch( Exception ex )
			{
				MainForm.HandleException( this.Name + ":" + System.Reflection.MethodBase.GetCurrentMethod(), ex );
			}
		}
		#endregion
		#region Sub

		/// <summary>
		/// Builds a message from the exception text, the caller's module string and the name of the
		/// method that threw. Everything sits inside a try block, so if showing the report fails
		/// (for example when TargetSite is null), nothing is shown and nothing is thrown.
		/// </summary>
		public static void HandleException( String moduleName, Exception e )
		{
			try
			{
				String strMsg = String.Format( "Exception: {0}{1}Module: {2}{3}Method: {4}", e.Message, System.Environment.NewLine, moduleName, System.Environment.NewLine, e.TargetSite.Name );
				String strCap = "Unexpected Exception";
				MessageBox.Show( strMsg, strCap, MessageBoxButtons.OK );
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// MainForm wird angezeigt
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainFormShown( object sender, EventArgs e )
		{
			// Auto-connect: with a stored serial, it tries to open that device and read its
			// settings. If the open fails, the user picks a device and the open is tried once
			// more. Without a stored serial, nothing happens.
			getConnectedUSBinConfig();
 			if( m_strSerialNumber != String.Empty )
			{
				//
				// öffne ein bekanntes Device
				//
				if( openDevice() )
					readKonfig();
				else
				{
					// Only an OK in the dialog replaces m_strSerialNumber before the second
					// attempt.
					if( DeviceAuswahlDlg() )
					{
						if( openDevice() )
							readKonfig();
					}
				}
			}
		}

		private void MainFormLoad( object sender, EventArgs e )
		{
			// Resets the model to defaults and shows them, so the controls hold defaults until a
			// read from the device completes.
			TuerMangagerClass.Instance.setDefault();

			setValues();

			if( m_showUpdateMenu )
				updateToolStripMenuItem.Visible = true;
		}

		#endregion

		#region private Functions

		private void MemberProperty()
		{
			Hlp_Anschluss( this, new EventArgs() );
		}

		private void BeendenToolStripMenuItemClick( object sender, EventArgs e )
		{
			Application.Exit();
		}

		/// <summary>
		/// Releases the link on every close path, including Application.Exit from the menu.
		/// </summary>
		private void MainFormFormClosing( object sender, FormClosingEventArgs e )
		{
			ConnectClass.Instance.CloseDevice();
		}

		private void Tobtn_connectClick( object sender, EventArgs e )
		{
			// Checked is the connection flag, kept by openDevice and closeConnection.
			if( tobtn_connect.Checked ) //Conncted
				closeConnection();
			else
			{
				if( DeviceAuswahlDlg() )
					openDevice();
			}
		}

		/// <summary>
		/// Reads USBKennung from the USBSection of the exe's configuration. If the section is
		/// missing, the serial stays empty and MainFormShown skips auto-connect; configuration
		/// errors are only written to the console.
		/// </summary>
		private void getConnectedUSBinConfig()
		{
			try
			{
				// Get the configuration file
				Configuration ApplicationConfiguration = ConfigurationManager.OpenExeConfiguration( ConfigurationUserLevel.None );

				// Get config section.
				if( ApplicationConfiguration.Sections[ "USBSection" ] != null )
				{
					USBSection objSection = ( USBSection )ApplicationConfiguration.Sections[ "USBSection" ];
					//
					// Nimm die letzte Serial Nummer
					//
					m_strSerialNumber = objSection.USBKennung;
				}
			}
			catch( ConfigurationErrorsException ex )
			{
				Console.WriteLine( ex.ToString() );
			}
		}

		/// <summary>
		/// Writes the current serial into USBSection, creating the section on first use. It is
		/// called after each successful openDevice so the next start opens the same device. A
		/// configuration error is logged and does not undo the open.
		/// </summary>
		private void setConnectedUSBinConfig()
		{
			try
			{
				// Get the application configuration file.
				Configuration ApplicationConfiguration = ConfigurationManager.OpenExeConfiguration( ConfigurationUserLevel.None );

				USBSection objSection;
				// Get config section.
				if( ApplicationConfiguration.Sections[ "USBSection" ] == null )
				{
					objSection = new USBSection();
					ApplicationConfiguration.Sections.Add( "USBSection", objSection );
				}
				else
				{
					objSection = ( USBSection )ApplicationConfiguration.Sections[ "USBSection" ];
				}
				// ForceSave writes the section out even when the framework would consider it
				// unchanged.
				objSection.SectionInformation.ForceSave = true;
				objSection.USBKennung = m_strSerialNumber;

				ApplicationConfiguration.Save( ConfigurationSaveMode.Full );

				Console.WriteLine( "Section name: {0} created", objSection.SectionInformation.Name );
			}
			catch( ConfigurationErrorsException ex )
			{
				Console.WriteLine( ex.ToString() );
			}
		}

		/// <summary>
		/// Closes the link and clears the serial, which also stops OnDeviceChange from checking
		/// removals. It then puts the connect button and the status text back into the disconnected
		/// state.
		/// </summary>
		private void closeConnection()
		{
			ConnectClass.Instance.CloseDevice();
			// Clearing the serial here also means MainFormShown will not find a device to reopen
			// until the config is written again.
			m_strSerialNumber = String.Empty;
			tobtn_connect.Image = imgli.Images[ "connect" ];
			tobtn_connect.Checked = false;
			tobtn_connect.ToolTipText = rm.GetString( "strConnect" );
			tostla_status.Text = rm.GetString( "strStatus" ) + rm.GetString( "strStatus.NoConnect" );

		}

		private void MenuItem_InfoClick( object sender, EventArgs e )
		{
			AboutDlg aboutDlg = new AboutDlg();
			aboutDlg.ShowDialog( this );
		}

		/// <summary>
		/// Both print and preview use printDocument, so each run passes through
		/// PrintDocumentBeginPrint and then PrintDocumentPrintPage.
		/// </summary>
		private void MenuItem_PrintClick( object sender, EventArgs e )
		{
			if( printDialog.ShowDialog() == DialogResult.OK )
			{
				printDocument.Print();
			}
		}

		private void MenuItem_PrintVorschauClick( object sender, EventArgs e )
		{
			printPreviewDialog.ShowDialog();
		}

		/// <summary>
		/// Rebuilds the queue from the current controls and rewinds both counters for every run, so
		/// a preview and a later print each start at entry 0 on page 1.
		/// </summary>
		private void PrintDocumentBeginPrint( object sender, PrintEventArgs e )
		{
			PrintingText();
			m_nLineCount = 0;
			m_nPageCount = 1;
		}

		/// <summary>
		/// The first entry is the panel heading, centred, in bold underlined 18-point type. The
		/// rest are one 11-point left-aligned line per setting, made of the label text plus the
		/// value. Empty strings give blank lines, and the checkbox prints as [x] or [ ].
		/// </summary>
		private void PrintingText()
		{
			m_printObjList.Clear();

			string TextBereich = string.Empty;

			StringFormat format = new StringFormat();
			Font PrintFont = new Font( "Arial", 18, FontStyle.Bold | FontStyle.Underline );
			format.Alignment = StringAlignment.Center;
			m_printObjList.Add( new object[] { label95.Text, PrintFont, format } );

			//
			//	Jede Einstellung mit dem Text ihres Labels
			//
			StringFormat TextFormat = new StringFormat();
			Font TextFont = new Font( "Arial", 11 );
			// Order here is print order; a new setting shows up on paper only once it is added to
			// this array.
			String[] Zeilen = new String[] {
				String.Empty,
				groupBox8.Text,
				label88.Text + " " + tebo_KlingelNr1.Text,
				label3.Text + " " + tebo_KlingelNr2.Text,
				label5.Text + " " + tebo_KlingelNr3.Text,
				String.Empty,
				label11.Text + " " + cobo_System.Text,
				label17.Text + " " + cobo_ReadingTime.Text + " " + label6.Text,
				label2.Text + " " + cobo_DoorOpenTime.Text + " " + label7.Text,
				label14.Text + " " + cobo_WahlWaitTime.Text + " " + label8.Text,
				label18.Text + " " + tebo_DoorCode.Text,
				label9.Text + " " + tebo_AKZ_Number.Text,
				label87.Text + " " + tebo_SpeechQuit.Text,
				label13.Text + " " + tebo_RefreshSpeechTime.Text,
				label10.Text + " " + tebo_FlashCode.Text,
				chebo_Freespeech.Text + ( chebo_Freespeech.Checked ? "[x]" : "[ ]" ),
				label15.Text + " " + teBo_Rel2ein.Text + "   " + label16.Text + " " + teBo_Rel2aus.Text + "   " + label19.Text + " " + teBo_Rel2zeit.Text };
			foreach( String Zeile in Zeilen )
				m_printObjList.Add( new object[] { Zeile, TextFont, TextFormat } );
		}



		/// <summary>
		/// Draws entries from m_nLineCount downward, starting at the top-left of the margin bounds.
		/// Before drawing, it checks whether the next line would reach the bottom margin; if so, it
		/// sets HasMorePages and leaves the cursor on that entry. For example, if 15 lines fit,
		/// page 1 prints entries 0–14 and page 2 starts at entry 15. Centred entries are anchored
		/// at the horizontal middle of the margin area.
		/// </summary>
		private void PrintDocumentPrintPage( object sender, PrintPageEventArgs e )
		{
			StringFormat sformat = new StringFormat();
			Font MarginFont = new Font( "Arial", 12, FontStyle.Bold | FontStyle.Underline );
			SizeF MessungSchriftFläche = new SizeF();
			RectangleF rec;
			PointF Position;

			MessungSchriftFläche.Height = 0;
			MessungSchriftFläche.Width = 0;
			rec = e.MarginBounds;
			Position = rec.Location;


			while( m_nLineCount < m_printObjList.Count )
			{
				MessungSchriftFläche = e.Graphics.MeasureString( ( string )m_printObjList[ m_nLineCount ][ 0 ], ( Font )m_printObjList[ m_nLineCount ][ 1 ] );

				// The test comes before drawing, so a line is never split across pages.
				if( Position.Y + MessungSchriftFläche.Height >= rec.Bottom )
				{
					e.HasMorePages = true;
					break;
				}

				// Zentrierte Zeilen um die Mitte des Druckbereichs
				PointF Ort = ( ( StringFormat )m_printObjList[ m_nLineCount ][ 2 ] ).Alignment == StringAlignment.Center ? new PointF( rec.Left + rec.Width / 2, Position.Y ) : Position;
				e.Graphics.DrawString( ( string )m_printObjList[ m_nLineCount ][ 0 ], ( Font )m_printObjList[ m_nLineCount ][ 1 ], Brushes.Black, Ort, ( StringFormat )m_printObjList[ m_nLineCount ][ 2 ] );

				// When the measured height is zero, the font's line height is used instead, so a
				// blank entry still moves the pen down.
				Position.Y += ( MessungSchriftFläche.Height > 0 ) ? MessungSchriftFläche.Height : ( ( Font )m_printObjList[ m_nLineCount ][ 1 ] ).GetHeight( e.Graphics );
				m_nLineCount++;
			}

			//
			// Margin rechts unten drucken
			//
			sformat.LineAlignment = StringAlignment.Far;
			// Far vertical alignment inside the full margin rectangle puts the page number at its
			// bottom centre; m_nPageCount is post-incremented after it is formatted.
			sformat.Alignment = StringAlignment.Center;

			// Print margin area 
			e.Graphics.DrawString( String.Format( rm.GetString("Print.Seite" ), m_nPageCount++ ), MarginFont, Brushes.Black, rec, sformat );

		}

		/// <summary>
		/// Cancelling the dialog changes nothing. A return value of 0 from loadConfig is treated as
		/// failure and shows an error. On success, the title shows the path and the controls are
		/// refreshed from the model.
		/// </summary>
		private void MenuItemLoad_configClick( object sender, EventArgs e )
		{
			DialogResult res = openFileDialog.ShowDialog();

			if( res == DialogResult.OK )
				m_strConfigFileName = openFileDialog.FileName;
			else
				return;

			if( TuerMangagerClass.Instance.loadConfig( m_strConfigFileName ) == 0 )
			{
				MessageBox.Show( rm.GetString( "Error.LoadKonfig" ), rm.GetString( "Error.LoadKonfigCaption" ) );
				return;
			}
			Text = rm.GetString( "MainForm.Caption" ) + " " + m_strConfigFileName;

			setValues();
		}

		/// <summary>
		/// Asks for a file name only when none is known yet. During the save it shows a saving
		/// status and then restores the previous status text.
		/// </summary>
		private void save_config()
		{
			if( m_strConfigFileName == String.Empty )
			{
				//
				//	Kein vorhandenes File gefunden --> NameSaveAsDlg
				//
				DialogResult res = saveFileDialog.ShowDialog();

				if( res == DialogResult.OK )
					m_strConfigFileName = saveFileDialog.FileName;
				else
					return;
			}

			// Keeps the current status so the connection state reappears after the save.
			String strStatus = tostla_status.Text;
			tostla_status.Text = rm.GetString( "strStatus" ) + " " + rm.GetString( "Status.Save" );

			TuerMangagerClass.Instance.saveConfig( m_strConfigFileName );
			Text = rm.GetString( "MainForm.Caption" ) + " " + m_strConfigFileName;

			tostla_status.Text = strStatus;

		}

		/// <summary>
		/// Always asks for a name; save_config then finds m_strConfigFileName set and skips its own
		/// dialog.
		/// </summary>
		private void SpeichernUnterToolStripMenuItemClick( object sender, EventArgs e )
		{
			DialogResult res = saveFileDialog.ShowDialog();

			if( res == DialogResult.OK )
				m_strConfigFileName = saveFileDialog.FileName;
			else
				return;

			save_config();
		}

		private void MenuItemSave_configClick( object sender, EventArgs e )
		{
			save_config();
		}

		/// <summary>
		/// Only an OK in the confirmation resets the model through setDefault and copies the
		/// defaults into the controls.
		/// </summary>
		private void MenuItemDefault_settingClick( object sender, EventArgs e )
		{
			DialogResult res = MessageBox.Show( rm.GetString( "strWerkseinstellungQuestion" ), rm.GetString( "strWerkseinstellungCaption" ), MessageBoxButtons.OKCancel );

			if( res == DialogResult.OK )
			{
				TuerMangagerClass.Instance.setDefault();
				setValues();
			}
		}

		/// <summary>
		/// Starts a read; the actual work continues in OnCharlyStatus once the model reports
		/// DeviceIsDetected.
		/// </summary>
		private void readKonfig()
		{
			m_TypeOfCommunication = eCommunicationTyps.READING;
			TuerMangagerClass.Instance.detectDevice();
		}

		private void MenuItemEdit_settingsClick( object sender, EventArgs e )
		{
			this.Focus();
			if( !isConnect() )
				return;

			readKonfig();
		}

		/// <summary>
		/// Checks the model's values before the connection, so invalid input is reported without
		/// any connect prompt. Only valid values with a working link start a send.
		/// </summary>
		private void MenuItemSet_configClick( object sender, EventArgs e )
		{
			this.Focus();
			// checkCorrect fills this list with one message per invalid value; the messages are
			// joined with line breaks for a single box.
			List<String> strIllegalValues = new List<string>();
			if( !TuerMangagerClass.Instance.checkCorrect(ref strIllegalValues ) )
			{
				String strText = String.Empty;
				foreach( String str in strIllegalValues )
				{
					strText = strText + str + "\r\r\n";
				}
				MessageBox.Show( strText, rm.GetString( "MainFormError.ParameterWrong" ) );
				return;
			}
			// A send needs an open link; isConnect may open one via the device dialog.
			if( !isConnect() )
				return;


			m_TypeOfCommunication = eCommunicationTyps.SENDING;
			TuerMangagerClass.Instance.detectDevice();

		}

		/// <summary>
		/// Returns true at once when the link is open. Otherwise it asks the user, and the
		/// &amp;&amp; chain stops at the first refusal: No skips the dialog, and a cancelled dialog
		/// skips the open.
		/// </summary>
		private bool isConnect()
		{
			if( ConnectClass.Instance.Connected )
				return true;
			//
			//	Nicht verbunden --> USB-Dlg
			//
			DialogResult res = MessageBox.Show( rm.GetString( "strNotConnected" ), rm.GetString( "strNotConnectCaption" ), MessageBoxButtons.YesNo );
			// Yes, then OK in the device dialog, then a successful openDevice are all needed for
			// true.
			return res == DialogResult.Yes && DeviceAuswahlDlg() && openDevice();
		}
		/// <summary>
		/// USBHID-Verbindung auswählen
		/// </summary>
		/// <returns></returns>
		private bool DeviceAuswahlDlg()
		{
			// Only an OK in the dialog replaces the stored serial; Cancel keeps the previous one.
			DeviceDlg deviceDlg = new DeviceDlg();
			DialogResult res = deviceDlg.ShowDialog( this );

			if( res == DialogResult.OK )
			{
				m_strSerialNumber = deviceDlg.Serialnumber;
				return true;
			}
			else
				return false;

		}

		/// <summary>
		/// Opens the device by m_strSerialNumber and sets 9600 baud, 8 data bits, 1 stop bit, no
		/// parity and no flow control. Either step failing returns false before any UI or config
		/// change. On success the serial is saved for the next start and the toolbar shows the
		/// connected state.
		/// </summary>
		private bool openDevice()
		{
			if( !ConnectClass.Instance.OpenDevice( m_strSerialNumber ) )
				return false;
			// These are the normal settings; the update path switches away from them and restores
			// them afterwards.
			if( !ConnectClass.Instance.setDeviceValues( ConnectClass.FT_BAUD_9600, ConnectClass.FT_BITS_8, ConnectClass.FT_STOP_BITS_1, ConnectClass.FT_PARITY_NONE, ConnectClass.FT_FLOW_NONE, true ) )
				return false;

			// Written only after both steps succeed, so a device that failed to open is not
			// remembered.
			setConnectedUSBinConfig();

			tobtn_connect.Image = imgli.Images[ "disconnect" ];
			tobtn_connect.Checked = true;
			tobtn_connect.ToolTipText = rm.GetString( "strUnConnect" );
			tostla_status.Text = rm.GetString( "strStatus" ) + rm.GetString( "strStatus.Connect" );
			return true;
		}

		/// <summary>
		/// A link write error aborts the transfer: it shows the message, hides the progress bar,
		/// closes the link and re-enables the form that OnCharlyStatus disabled.
		/// </summary>
		private void OnWriteErrorEvent( object sender, EventArgs e, Int32 ECode, String strError )
		{
			MessageBox.Show( strError );
			setProgressBar( 100, false );
			tobtn_connect.Checked = false;
			closeConnection();
			EnableMainForm( true );
		}

		/// <summary>
		/// A protocol error shows the error and a failure note, hides the progress bar and
		/// re-enables the form. Unlike a write error, it leaves the link open.
		/// </summary>
		private void OnCharlyError( object sender, EventArgs e, TuerMangagerClass.Errors ECode, String strError )
		{
			MessageBox.Show( strError, rm.GetString( "strKommunikationError", cInfo ) );
			setProgressBar( 100, false );
			MessageBox.Show( rm.GetString( "strTransmissionFailed", cInfo ) );
			EnableMainForm( true );
		}

		/// <summary>
		/// Drives a transfer from the model's status events. DeviceIsDetected builds the command
		/// list for the chosen direction, sizes the progress bar, locks the form and starts
		/// sending. Each SendNextKommando advances the bar by one. AllSend unlocks the form,
		/// refreshes the controls after a read, hides the bar and reports success. For example, if
		/// createConfigToSend returns 20, the bar's maximum is 20 and it fills after 20 steps.
		/// </summary>
		private void OnCharlyStatus( object sender, EventArgs e, TuerMangagerClass.Status StatusCode )
		{
			switch( StatusCode )
			{
				case TuerMangagerClass.Status.DeviceIsDetected:
					// A local that stays 0 when no direction was set; it hides the class field of
					// the same name.
					Int32 nCount = 0;
					switch( m_TypeOfCommunication )
					{
						case eCommunicationTyps.READING:
							nCount = TuerMangagerClass.Instance.createConfigToRead();
							break;
						case eCommunicationTyps.SENDING:
							nCount = TuerMangagerClass.Instance.createConfigToSend();
							break;
					}
					// The command count becomes the bar's maximum, so each later setFortschritt
					// call stands for one command.
					setProgressBar( nCount, true );
					EnableMainForm( false );
					TuerMangagerClass.Instance.beginConfigSend();
					break;
				case TuerMangagerClass.Status.SendNextKommando:
					setFortschritt();
					break;
				case TuerMangagerClass.Status.AllSend:
					EnableMainForm( true );
					// Only a read brings new values from the device; after a send, the controls
					// already show what was sent.
					if( m_TypeOfCommunication == eCommunicationTyps.READING )
					{
						setValues();
					}
					setProgressBar( 100, false );
					MessageBox.Show( rm.GetString( "strTransmissionSuccess", cInfo ) );
					break;
				default:
					break;
			}
		}
		/// <summary>
		///  Abfangen, da der Sender von Aussen übergeben wird 
		/// </summary>
		/// <param name="value"></param>
		private void EnableMainForm( bool bEnable )
		{

			// Called from event handlers that may run on another thread. In that case it
			// re-invokes itself synchronously on the UI thread and returns. Disabling the whole
			// form keeps the user from editing or starting a second transfer during one.
			if( this.InvokeRequired == true )
			{
				MethodSetEnableMainForm m = new MethodSetEnableMainForm( EnableMainForm );
				Object[] value = new object[] { bEnable };

				this.Invoke( m, value );

				return;
			}
			this.Enabled = bEnable;

		}

		/// <summary>
		///  Abfangen, da der Sender von Aussen übergeben wird 
		/// </summary>
		/// <param name="value"></param>
		private void setFortschritt()
		{
			// Same marshalling pattern; the strip and the form share the UI thread, so checking
			// the strip and invoking on the form are equivalent.
			if( this.statusStrip1.InvokeRequired == true )
			{
				MethodSetVoidFunc m = new MethodSetVoidFunc( setFortschritt );

				this.Invoke( m );

				return;
			}
			toProBa_Progress.Increment( 1 );
		}


		/// <summary>
		///  Abfangen, da der Sender von Aussen übergeben wird 
		/// </summary>
		/// <param name="value"></param>
		private void setProgressBar( Int32 nCountOfCommandos, bool bVisible )
		{

			// Marshals onto the UI thread like the others. Calls of the form (100, false) are used
			// to hide the bar.
			if( this.statusStrip1.InvokeRequired == true )
			{
				MethodSetProgressBar m = new MethodSetProgressBar( setProgressBar );
				Object[] value = new object[] { nCountOfCommandos, bVisible };

				this.Invoke( m, value );

				return;
			}
			// The maximum is set first and the value reset to 0, so a reused bar always starts
			// empty.
			toProBa_Progress.Maximum = nCountOfCommandos;
			toProBa_Progress.Value = 0;
			toProBa_Progress.Visible = bVisible;
		}


		private void setVersion()
		{
			tostla_version.Text = rm.GetString( "strVersion" ) + TuerMangagerClass.Instance.SW_Version + "/" + TuerMangagerClass.Instance.HW_Version;
		}

		private void setDescription()
		{
			// Shows only the first three characters of the device identifier, or nothing when it
			// is empty.
			tostla_device.Text = ( ( TuerMangagerClass.Instance.Devicekennung != String.Empty ) ? TuerMangagerClass.Instance.Devicekennung.Substring( 0, 3 ) : String.Empty );
		}

		private void setDoorOpenTime()
		{
			// The model stores item indexes, not values. For example, DoorOpenTime 1 selects "7",
			// and ReadingTime 3 selects "120" from 20/40/60/120/180.
			cobo_DoorOpenTime.SelectedIndex = TuerMangagerClass.Instance.DoorOpenTime;
		}

		private void setReadingTime()
		{
			cobo_ReadingTime.SelectedIndex = TuerMangagerClass.Instance.ReadingTime;
		}

		private void setWahlWaitTime()
		{
			cobo_WahlWaitTime.SelectedIndex = TuerMangagerClass.Instance.WahlWaitTime;
		}

		private void setUseSystem()
		{
			cobo_System.SelectedIndex = TuerMangagerClass.Instance.UseSystem;
		}

		private void setDoorCode()
		{
			tebo_DoorCode.Text = TuerMangagerClass.Instance.DoorCode;
		}

		private void setSpeechQuit()
		{
			tebo_SpeechQuit.Text = TuerMangagerClass.Instance.SpeechQuitCode;
		}

		private void setRefreshSpeechTime()
		{
			tebo_RefreshSpeechTime.Text = TuerMangagerClass.Instance.RefreshSpeechTime;
		}

		private void setBellNumber()
		{
			TextBox[] bellNumberBoxes = new TextBox[] { tebo_KlingelNr1, tebo_KlingelNr2, tebo_KlingelNr3 };

			// The loop bound comes from MAX_KLINGELTASTER but indexes a three-element array, so
			// that constant must not exceed three. Box i holds BellNumber[i].
			for( int i = 0; i < TuerMangagerClass.MAX_KLINGELTASTER; i++ )
				bellNumberBoxes[ i ].Text = TuerMangagerClass.Instance.BellNumber[ i ];
		}

		private void setUseAKZ()
		{
			CheckBox[] useAKZBoxes = new CheckBox[] { cheBo_UseAKZ1, cheBo_UseAKZ2, cheBo_UseAKZ3};

			// Same bound and order as setBellNumber; box i holds UseAKZ[i].
			for( int i = 0; i < TuerMangagerClass.MAX_KLINGELTASTER; i++ )
				useAKZBoxes[ i ].Checked = TuerMangagerClass.Instance.UseAKZ[ i ];
		}

		private void setAKZNumber()
		{
			tebo_AKZ_Number.Text = TuerMangagerClass.Instance.AKZNumber;
		}

		private void setFlashCode()
		{
			tebo_FlashCode.Text = TuerMangagerClass.Instance.FlashCode;
		}

		private void setFreeSpeech()
		{
			chebo_Freespeech.Checked = TuerMangagerClass.Instance.FreeSpeech;
		}

		private void setLightCode()
		{
			// Index 0 is the on value, 1 the off value and 2 the time; the text-changed handlers
			// at the end write back to the same indexes.
			teBo_Rel2ein.Text = TuerMangagerClass.Instance.LichtCode[ 0 ];
			teBo_Rel2aus.Text = TuerMangagerClass.Instance.LichtCode[ 1 ];
			teBo_Rel2zeit.Text = TuerMangagerClass.Instance.LichtCode[ 2 ];
		}

		/// <summary>
		/// Status Setzen
		/// </summary>
		/// <param name="value"></param>
		private void setValues()
	 {
		 // Marshals onto the UI thread when the model's AllSend event calls it from elsewhere.
		 if( this.InvokeRequired == true )
		 {
			 MethodSetValues m = new MethodSetValues( setValues );

			 this.Invoke( m );

			 return;
		 }
			// Each assignment below fires the control's change handler, which writes the same
			// value back into the model, so a refresh leaves the model unchanged.
			setVersion();
			setDescription();
			setDoorOpenTime();
			setReadingTime();
			setWahlWaitTime();
			setUseSystem();
			setDoorCode();
			setBellNumber();
			setUseAKZ();
			setAKZNumber();
			setSpeechQuit();
			setRefreshSpeechTime();
			setFlashCode();
			setFreeSpeech();
			setLightCode();
		}
		#endregion;

		#region Events

		/// <summary>
		/// Each help handler loads an RTF byte blob from the resources, turns it into a string with
		/// helperfunc.ByteArrayToString and shows it in the read-only help box. The designer wires
		/// them to MouseHover on the matching labels and inputs.
		/// </summary>
		private void Hlp_Anschluss( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpAnschluss" ) );
		}
		private void Hlp_Bellnumber( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpBellnumber" ) );
		}
		private void Hlp_SpeechTime( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpSpeechTime" ) );
		}
		private void Hlp_DoorOpenTime( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpDoorOpenTime" ) );
		}
		private void Hlp_DoorCode( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpDoorCode" ) );
		}
		private void Hlp_AKZ( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpAKZ" ) );
		}
		private void Hlp_SpeechQuit( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpSpeechQuit" ) );
		}
		private void Hlp_FlashSign( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpFlashSign" ) );
		}
		private void Hlp_System( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpSystem" ) );
		}
		private void Hlp_WaitTimeBeforChoice( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpWaitTimeBeforChoice" ) );
		}
		private void HlpFreeSpeech( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpFreeSpeech" ) );
		}
		private void Hlp_RefreshSpeechTime( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString((byte[])rm.GetObject("hlpRefreshSpeechTime"));
		}

		/// <summary>
		/// Shared by the three relay text boxes and their labels.
		/// </summary>
		private void Hlp_RelaisLicht( object sender, EventArgs e )
		{
			ritebo_HlpText.Rtf = helperfunc.ByteArrayToString( ( byte[] )rm.GetObject( "hlpRelais2" ) );
		}

		#endregion

		#region Input register
		/// <summary>
		/// Key filter for the bell-number boxes. It accepts digits, R, r, # and * plus backspace,
		/// and marks every other typed key handled so it never reaches the text.
		/// </summary>
		private void textBox_KeyPress( object sender, KeyPressEventArgs e )
		{
			String max = "1234567890R#*r" + "\b";
			if( max.IndexOf( ( e.KeyChar ).ToString() ) < 0 )
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Key filter for numeric fields; only digits and backspace pass.
		/// </summary>
		private void textBox_KeyPressNumbersAllow( object sender, KeyPressEventArgs e )
		{
			String max = "1234567890" + "\b";
			if( max.IndexOf( ( e.KeyChar ).ToString() ) < 0 )
			{
				e.Handled = true;
			}
		}
		#endregion

		#region Language Change

		private void DeutschToolStripMenuItemClick( object sender, EventArgs e )
		{
			SwitchLanguage( "de" );
		}

		private void EnglischToolStripMenuItemClick( object sender, EventArgs e )
		{
			SwitchLanguage( "en" );
		}

		/// <summary>
		/// Reapplies all localised designer resources for the chosen culture. It then makes that
		/// culture the thread's UI culture so later rm lookups without a culture follow it, and
		/// finally updates the dialogs that are not controls.
		/// </summary>
		private void SwitchLanguage( String culture )
		{
			cInfo = new CultureInfo( culture );
			ComponentResourceManager resources = new ComponentResourceManager( GetType() );

			// ApplyResources on the form would also reset its position from the resources, so the
			// current location is saved and restored.
			System.Drawing.Point location = Location;
			resources.ApplyResources( this, "$this", cInfo );
			Location = location;

			ApplyRessourcesAllControls( this, resources, cInfo );

			// Needed because most rm.GetString calls pass no culture and read the thread's UI
			// culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo( culture, false );

			SwitchOther( resources );

		}

		private void SwitchOther( ComponentResourceManager resources )
		{
			//
			//	Komponenten, die keine Controls sind: die Titel der Dialoge
			//
			resources.ApplyResources( openFileDialog, "openFileDialog", cInfo );
			resources.ApplyResources( saveFileDialog, "saveFileDialog", cInfo );
			resources.ApplyResources( openUpdateFileDialog, "openUpdateFileDialog", cInfo );
			resources.ApplyResources( printPreviewDialog, "printPreviewDialog", cInfo );
		}

		/// <summary>
		/// Walks the control tree depth-first, children before their parent. ToolStrip controls are
		/// handed on, because their items are not in Controls.
		/// </summary>
		private void ApplyRessourcesAllControls( Control control, ComponentResourceManager resManager, CultureInfo cInfo )
		{
			foreach( Control ctrl in control.Controls )
			{
				if( ctrl.Controls.Count > 0 )
				{
					ApplyRessourcesAllControls( ctrl, resManager, cInfo );
				}

				// Resources are keyed by the control's Name, so a renamed control loses its
				// translations.
				resManager.ApplyResources( ctrl, ctrl.Name, cInfo );
				if( ctrl is ToolStrip )
					ApplyRessourcesAllToolStrips( ( ToolStrip )ctrl, resManager, cInfo );
			}
		}

		/// <summary>
		/// Localises each strip item and, through ApplyAllToolStripItems, every nested drop-down
		/// level, then the strip itself.
		/// </summary>
		private void ApplyRessourcesAllToolStrips( ToolStrip ts, ComponentResourceManager resManager, CultureInfo cInfo )
		{
			foreach( ToolStripItem tsi in ts.Items )
			{
				ToolStripDropDownItem tsddi = tsi as ToolStripDropDownItem;
				if( tsddi != null && tsddi.DropDownItems.Count > 0 )
				{
					ApplyAllToolStripItems( tsddi, resManager, cInfo );
				}
				resManager.ApplyResources( tsi, tsi.Name, cInfo );
			}
			resManager.ApplyResources( ts, ts.Name, cInfo );
		}

		/// <summary>
		/// Recurses through drop-downs of any depth; for example, Hilfe → Sprache → Deutsch is
		/// reached in two levels.
		/// </summary>
		private void ApplyAllToolStripItems( ToolStripItem tsi, ComponentResourceManager resManager, CultureInfo cInfo )
		{
			ToolStripDropDownItem tsddi = tsi as ToolStripDropDownItem;
			if( tsddi != null )
			{
				foreach( ToolStripItem item in tsddi.DropDownItems )
				{
					ToolStripDropDownItem i = item as ToolStripDropDownItem;
					if( i != null && i.DropDownItems.Count > 0 )
					{
						ApplyAllToolStripItems( i, resManager, cInfo );
					}
					resManager.ApplyResources( item, item.Name, cInfo );
				}

			}
			resManager.ApplyResources( tsi, tsi.Name, cInfo );
		}

		#endregion // Language change
		#region Config Change

		/// <summary>
		/// Stores the selected system index as a byte, the same as
		/// cobo_System_SelectedIndexChanged.
		/// </summary>
		private void cebo_UseSystem_SelectedIndexChanged( object sender, EventArgs e )
		{
			ComboBox box = ( ComboBox )sender;
			TuerMangagerClass.Instance.UseSystem =Convert.ToByte( box.SelectedIndex );
		}
		/// <summary>
		/// The config handlers push every control change straight into the model, so a send or save
		/// always uses what is on screen. Combo boxes store their SelectedIndex, not the item text.
		/// </summary>
		private void cobo_WahlWaitTime_SelectedIndexChanged( object sender, EventArgs e )
		{
			ComboBox box = ( ComboBox )sender;
			TuerMangagerClass.Instance.WahlWaitTime = Convert.ToByte( box.SelectedIndex );
		}

		private void cobo_DoorOpenTime_SelectedIndexChanged( object sender, EventArgs e )
		{
			ComboBox box = ( ComboBox )sender;
			TuerMangagerClass.Instance.DoorOpenTime = Convert.ToByte( box.SelectedIndex );
		}

		private void cobo_ReadingTime_SelectedIndexChanged( object sender, EventArgs e )
		{
			ComboBox box = ( ComboBox )sender;
			TuerMangagerClass.Instance.ReadingTime = Convert.ToByte( box.SelectedIndex );
		}

		private void tebo_DoorCode_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.DoorCode = box.Text;
		}

		/// <summary>
		/// The designer's Tag strings "0", "1" and "2" give the array slot; for example,
		/// tebo_KlingelNr2 with Tag "1" writes BellNumber[1].
		/// </summary>
		private void tebo_KlingelNr_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			// Convert.ToByte parses the string Tag into the index.
			Byte nPos = Convert.ToByte( box.Tag );
			TuerMangagerClass.Instance.BellNumber[ nPos ] = box.Text;
		}

		private void tebo_SpeechQuit_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.SpeechQuitCode = box.Text;
		}

		private void tebo_AKZ_Number_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.AKZNumber = box.Text;
		}

		private void tebo_FlashCode_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.FlashCode = box.Text;
		}

		private void chebo_Freespeech_CheckedChanged( object sender, EventArgs e )
		{
			CheckBox box = ( CheckBox )sender;
			TuerMangagerClass.Instance.FreeSpeech = box.Checked;
		}

		private void cobo_System_SelectedIndexChanged( object sender, EventArgs e )
		{
			ComboBox box = ( ComboBox )sender;
			TuerMangagerClass.Instance.UseSystem = Convert.ToByte( box.SelectedIndex );
		}

		/// <summary>
		/// Same Tag scheme as the bell numbers: cheBo_UseAKZ3 with Tag "2" writes UseAKZ[2].
		/// </summary>
		private void chebo_AKZ_CheckedChanged( object sender, EventArgs e )
		{
			CheckBox box = ( CheckBox )sender;
			Byte nPos = Convert.ToByte( box.Tag );
			TuerMangagerClass.Instance.UseAKZ[nPos] = box.Checked;
		}

		private void tebo_RefreshSpeechTime_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.RefreshSpeechTime = box.Text;
		}

		#endregion
		#region Update
		/// <summary>
		/// Sends 'A' followed by the address as big-endian bytes and waits up to 3000 ms for '\r'.
		/// For example, 384 (0x0180) goes out as 0x01, 0x80. Returns 1 on the acknowledgement and 0
		/// on timeout.
		/// </summary>
		private int set_addr( UInt16 addr )
		{
			Byte[] cmd = new Byte[ 3 ];
			// addr-set
			cmd[ 0 ] = ( Byte )'A';
			// Shifts and masks split the 16-bit value into its high and low bytes.
			cmd[ 1 ] = ( Byte )( ( addr >> 8 ) & 0xFF );
			cmd[ 2 ] = ( Byte )( addr & 0xFF );
			ConnectClass.Instance.Write( cmd );
			return wait_for_sequenz( '\r', 3000, "set addr" );
		}

		/// <summary>
		/// Queries the bootloader in two rounds. First it sends 'S' and collects up to 8 bytes
		/// until 0x0d or a 2 s timeout. Then it sends 'a' and collects the answer in the same way.
		/// Auto-increment is taken as on only when that answer begins with 'Y'. More than 8 bytes
		/// in either round shows an error and returns 0; a timeout simply ends the round. Returns 1
		/// otherwise.
		/// </summary>
		private Int32 connect_chip()
		{
			Byte[] data = new Byte[ 10 ];
			Byte i;

			/* request signature */
			ConnectClass.Instance.Write( "S" );
			i = 0;
			UpdateTimerAufziehen( 2000 );
			do
			{
				// Reads one byte per call; null means nothing arrived yet, and the loop keeps
				// polling until the timer clears the flag.
				Byte[] input = ConnectClass.Instance.read( 1 );
				if( input != null )
				{
					if( input[ 0 ] == 0x0d )
					{
						m_UpdateControlTimer.Change( -1, -1 );
						break;
					}
					else if( i < 8 )
						data[ i++ ] = input[ 0 ];
					else
					{
						MessageBox.Show( "Fehler bei Update!" );
						return 0;
					}
				}
			} while( m_WaitUpdateTime );
			/* check for autoincrement */
			ConnectClass.Instance.Write( "a" );
			UpdateTimerAufziehen( 2000 );
			// A timeout leaves autoInc zeroed, so the check below then selects per-page
			// addressing.
			Byte[] autoInc = new Byte[ 10 ];
			i = 0;
			do
			{
				Byte[] input = ConnectClass.Instance.read( 1 );
				if( input != null )
				{
					if( input[ 0 ] == 0x0d )
					{
						m_UpdateControlTimer.Change( -1, -1 );
						break;
					}
					else if( i < 8 )
						autoInc[ i++ ] = input[ 0 ];
					else
					{
						MessageBox.Show( "Fehler bei Update!" );
						return 0;
					}
				}
			} while( m_WaitUpdateTime );
			if( autoInc[ 0 ] == 'Y' )
			{
				m_bAutoIncement = true;
			}
			else
			{
				m_bAutoIncement = false;
			}
			return 1;
		}

		#endregion

		#region Timer
		/// <summary>
		/// Runs on a thread-pool thread; clearing the flag is the only way a polling loop ends
		/// without a matching byte.
		/// </summary>
		private void UpdateControlTimerTick( object sender )
		{
			m_WaitUpdateTime = false;
		}

		/// <summary>
		/// The flag must be set before the timer is armed. Otherwise a very short timeout could
		/// fire first and be overwritten, leaving the loop without an end. A period of -1 makes the
		/// timer fire once.
		/// </summary>
		private void UpdateTimerAufziehen( uint TimeMS )
		{
			m_WaitUpdateTime = true;
			m_UpdateControlTimer.Change( TimeMS, -1 );
		}
		#endregion

		/// <summary>
		/// Polls one byte at a time with 10 ms pauses and discards any byte that does not match. On
		/// a match it stops the timer and returns 1; on timeout it returns 0.
		/// </summary>
		private int wait_for_sequenz( char zeichen, uint waittime, string errmsg )
		{
			m_WaitUpdateTime = true;
			UpdateTimerAufziehen( waittime );
			do
			{
				Byte[] input = ConnectClass.Instance.read( 1 );
				if( input != null )
				{
					if( ( char )input[ 0 ] == zeichen )
					{
						m_UpdateControlTimer.Change( -1, -1 );
						return 1;
					}
				}
				// Unlike the loops in connect_chip and the update handler, this one yields between
				// reads.
				Thread.Sleep( 10 );
			} while( m_WaitUpdateTime );

			return 0;
		}

		/// <summary>
		/// Writes a fixed 28672-byte image in 128-byte pages, 224 of them, which is 0xE0, the
		/// progress maximum. It starts by setting address 0, loads the file into a zero-filled
		/// buffer, then for each page sends the 4-byte header followed by the page and waits up to
		/// 3 s for '\r'. Without auto-increment, the address is sent again after each page. For
		/// example, after three pages i is 384 and set_addr(384) follows.
		/// </summary>
		private int avr_paged_write_flash( String fname )
		{
			Byte[] cmd = new Byte[ 4 ];
			Byte[] pg = new Byte[ 28672 ];
			Byte[] arr = new Byte[ 128 ];
			UInt16 i = 0;

			// Bytes 1–2 form 0x0080, i.e. 128, the same as each page's length.
			cmd[ 0 ] = ( Byte )'W';
			cmd[ 1 ] = 0x00;
			cmd[ 2 ] = 0x80;
			cmd[ 3 ] = 0x46;
			// initial set addr  
			if( set_addr( i ) == 0 )
				return 0;
			try
			{
				// An unopenable file returns 0 after the address was already set, before any page
				// is written.
				fs = File.OpenRead( fname );
				br = new BinaryReader( fs );
			}
			catch
			{
				return 0;
			}
			try
			{
				// eine kürzere Datei füllt nur den Anfang, der Rest bleibt 0
				br.ReadBytes( 28672 ).CopyTo( pg, 0 );
			}
			catch
			{
				return 0;
			}
			finally
			{
				br.Close();
			}

			// One progress step per page; 0xE0 equals 28672 / 128.
			setProgressBar( 0xE0, true );
			// i is UInt16; its largest value here, 28672, fits below 65535.
			while( i < 28672 )
			{
				/* write one page of flash memory to AVR */
				Array.Copy( pg, i, arr, 0, 128 );
				ConnectClass.Instance.Write( cmd );
				ConnectClass.Instance.Write( arr );
				if( wait_for_sequenz( '\r', 3000, "write byte" ) == 0 )
					break;
				i += 128;
				// Auto-incrementing bootloaders keep their own address pointer; others need it
				// sent before each new page.
				if( !m_bAutoIncement )
				{ /* reset address pointers after 128 words */
					if( set_addr( i ) == 0 )
						break;
				}
				setFortschritt();
			}
			setProgressBar( 0xE0, false );
			// 0, wenn der Chip eine Seite oder Adresse nicht quittiert hat
			return ( i < 28672 ) ? 0 : i;
		}
	
		/// <summary>
		/// Updateroutine
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void updateToolStripMenuItem_Click( object sender, EventArgs e )
		{

			// Runs the update only after a file is chosen. It creates the timeout timer and sends
			// "GU;" at the normal settings, waiting up to 2 s for 0x3b. It then switches the link
			// to 38400 baud, 8 data bits, even parity and 1 stop bit, and follows one of two
			// handshakes depending on whether that echo came. It then queries the chip and writes
			// the flash. "X" is sent only after a full write, and the normal 9600-baud settings
			// are restored once the chip has answered.
			if( openUpdateFileDialog.ShowDialog() == DialogResult.OK )
			{
				
				m_strUpdatefile = openUpdateFileDialog.FileName;

				try
				{
					TimerCallback TMCB = new TimerCallback( UpdateControlTimerTick );
					// Due time and period of -1 create the timer disarmed; UpdateTimerAufziehen
					// arms it for each wait.
					m_UpdateControlTimer = new System.Threading.Timer( TMCB, null, -1, -1 );
				}
				catch
				{
					MessageBox.Show( "1" );
				}

				// enter updateloader
				ConnectClass.Instance.Write( "GU;" );
				// Waits at the normal settings for the device to acknowledge the switch to its
				// loader.
				UpdateTimerAufziehen( 2000 );
				do
				{
					Byte[] input = ConnectClass.Instance.read( 1 );
					if( input != null )
					{
						// Stopping the timer before the break keeps m_WaitUpdateTime true, which
						// the branch below reads as "acknowledged".
						if( input[ 0 ] == 0x3b )
						{
							m_UpdateControlTimer.Change( -1, -1 );
							break;
						}
					}
				} while( m_WaitUpdateTime );
				// The bootloader side is spoken at these settings from here on, whichever
				// handshake follows.
				ConnectClass.Instance.setDeviceValues( ConnectClass.FT_BAUD_38400, ConnectClass.FT_BITS_8, ConnectClass.FT_STOP_BITS_1, ConnectClass.FT_PARITY_EVEN, ConnectClass.FT_FLOW_NONE, false );
				// False means the 2 s ran out without 0x3b. When the echo came, the code waits 2
				// s, sends "P" and waits for 0x0d. Otherwise it waits for 0xEE, answers "p" and
				// then waits for 0x70.
				if( !m_WaitUpdateTime )
				{
					System.Threading.Thread.Sleep( 2000 );
					ConnectClass.Instance.Write( "P" );
					UpdateTimerAufziehen( 2000 );
					do
					{
						Byte[] input = ConnectClass.Instance.read( 1 );
						if( input != null )
						{
							if( input[ 0 ] == 0x0d )
							{
								m_UpdateControlTimer.Change( -1, -1 );
								break;
							}
						}
					} while( m_WaitUpdateTime );
				}
				else
				{
					// Each of the two waits in this branch gets its own fresh 2 s timeout.
					UpdateTimerAufziehen( 2000 );
					do
					{
						Byte[] input = ConnectClass.Instance.read( 1 );
						if( input != null )
						{
							if( input[ 0 ] == 0xEE )
							{
								m_UpdateControlTimer.Change( -1, -1 );
								ConnectClass.Instance.Write( "p" );
								break;
							}
						}
					} while( m_WaitUpdateTime );
					UpdateTimerAufziehen( 2000 );
					do
					{
						Byte[] input = ConnectClass.Instance.read( 1 );
						if( input != null )
						{
							if( input[ 0 ] == 0x70 )
							{
								m_UpdateControlTimer.Change( -1, -1 );
								break;
							}
						}
					} while( m_WaitUpdateTime );
				}
				// A failed chip query skips the flash write and the "X" command.
				if( connect_chip() != 0 )
				{
					// nur ein geschriebener Flash verlässt den Bootloader
					if( avr_paged_write_flash( m_strUpdatefile ) != 0 )
						ConnectClass.Instance.Write( "X" );
					else
						MessageBox.Show( "Fehler bei Update!" );
					// Restores the same settings openDevice uses, so normal reads and sends work
					// again after an update.
					ConnectClass.Instance.setDeviceValues( ConnectClass.FT_BAUD_9600, ConnectClass.FT_BITS_8, ConnectClass.FT_STOP_BITS_1, ConnectClass.FT_PARITY_NONE, ConnectClass.FT_FLOW_NONE, true );
				}
			}
		}

		/// <summary>
		/// The three relay boxes write LichtCode[0], [1] and [2], matching the indexes setLightCode
		/// reads.
		/// </summary>
		private void teBo_Rel2ein_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.LichtCode[ 0 ] = box.Text;

		}

		private void teBo_Rel2aus_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.LichtCode[ 1 ] = box.Text;

		}

		private void teBo_Rel2zeit_TextChanged( object sender, EventArgs e )
		{
			TextBox box = ( TextBox )sender;
			TuerMangagerClass.Instance.LichtCode[ 2 ] = box.Text;

		}
	}
}
