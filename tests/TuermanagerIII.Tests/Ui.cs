using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace TuermanagerIII.Tests
{
	/// <summary>
	/// Drives the program's own main window as a person would: calls the handlers its menus and
	/// buttons call, and answers the dialogs it opens (message boxes, device, file and print dialogs).
	/// </summary>
	public sealed class Ui : IDisposable
	{
		public readonly MainForm Form;

		/// <summary>Texts of the message boxes shown, in order.</summary>
		public static readonly List<String> Messages = new List<String>();
		/// <summary>Titles of the other dialogs shown.</summary>
		public static readonly List<String> Dialogs = new List<String>();
		/// <summary>Answer to a message box that asks.</summary>
		public static DialogResult Answer;
		/// <summary>Name typed into a file dialog; null cancels it.</summary>
		public static String FilePath;
		/// <summary>Unit chosen in the device dialog; null cancels it.</summary>
		public static String Serial;
		/// <summary>Pages of the last print preview.</summary>
		public static int PreviewPages;

		private static readonly Dictionary<Form, DateTime> handled = new Dictionary<Form, DateTime>();

		static Ui()
		{
			Thread watcher = new Thread( Watch );
			watcher.IsBackground = true;
			watcher.Start();
		}

		public Ui( String devices = "TM3A0001", bool keepLastUnit = false )
		{
			Reset( devices, keepLastUnit );
			Form = new MainForm();
			Form.Show();
			Pump( () => Form.Visible );
			Pump( 200 );
		}

		/// <summary>Attaches these units, forgets what was shown and, unless kept, the last unit.</summary>
		public static void Reset( String devices, bool keepLastUnit = false )
		{
			Environment.SetEnvironmentVariable( "FTD2XX_DEVICES", devices );
			// the neutral (German) texts, whatever the machine's language
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
			Clear();
			Answer = DialogResult.Yes;
			FilePath = null;
			Serial = devices.Split( ',' )[ 0 ];
			PreviewPages = 0;
			if( !keepLastUnit )
			{
				Configuration config = ConfigurationManager.OpenExeConfiguration( ConfigurationUserLevel.None );
				USBSection section = ( USBSection )config.Sections[ "USBSection" ];
				if( section != null )
				{
					section.USBKennung = String.Empty;
					config.Save( ConfigurationSaveMode.Full );
				}
			}
		}

		public static void Clear()
		{
			lock( Messages )
			{
				Messages.Clear();
				Dialogs.Clear();
			}
		}

		/// <summary>Connects through the toolbar's Connect button and the device dialog.</summary>
		public void Connect()
		{
			Click( "Tobtn_connectClick" );
			Assert.True( ConnectClass.Instance.Connected );
		}

		/// <summary>Reads the unit's settings through the menu and waits for the end.</summary>
		public void Read()
		{
			Clear();
			Click( "MenuItemEdit_settingsClick" );
			WaitFor( Text( "strTransmissionSuccess" ) );
			Pump( 300 );
		}

		public TextBox Box( String name )
		{
			return Get<TextBox>( name );
		}

		/// <summary>
		/// Runs a test that ends the message loop (Application.Run or Exit) on a thread of its own,
		/// so the quit message it leaves does not end later tests' windows.
		/// </summary>
		public static void OwnThread( Action test )
		{
			Exception failure = null;
			Thread thread = new Thread( () => { try { test(); } catch( Exception e ) { failure = e; } } );
			thread.SetApartmentState( ApartmentState.STA );
			thread.Start();
			thread.Join();
			if( failure != null )
				throw new Exception( failure.Message, failure );
		}

		/// <summary>What a command prints.</summary>
		public static String Output( String command, String arguments )
		{
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo( command, arguments );
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.StandardOutputEncoding = System.Text.Encoding.UTF8;
			using( System.Diagnostics.Process process = System.Diagnostics.Process.Start( start ) )
				return process.StandardOutput.ReadToEnd();
		}

		public static T Get<T>( object o, String name )
		{
			Type t = o.GetType();
			while( t.GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ) == null )
				t = t.BaseType;
			return ( T )t.GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( o );
		}

		public T Get<T>( String name )
		{
			return Get<T>( Form, name );
		}

		public static object Call( object o, String name, params object[] args )
		{
			try
			{
				Type t = o.GetType();
				while( t.GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ) == null )
					t = t.BaseType;
				return t.GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).Invoke( o, args );
			}
			catch( TargetInvocationException e )
			{
				throw e.InnerException;
			}
		}

		/// <summary>Calls a click handler of the main window, as its menu item or button does.</summary>
		public void Click( String handler )
		{
			Call( Form, handler, Form, EventArgs.Empty );
		}

		public static void Pump( Func<bool> until, int ms = 15000 )
		{
			DateTime end = DateTime.Now.AddMilliseconds( ms );
			while( !until() )
			{
				if( DateTime.Now > end )
					throw new TimeoutException( "waited in vain; messages: " + String.Join( " | ", MessagesNow() ) + "; dialogs: " + String.Join( " | ", Dialogs.ToArray() ) );
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
		}

		public static void Pump( int ms )
		{
			DateTime end = DateTime.Now.AddMilliseconds( ms );
			Pump( () => DateTime.Now > end );
		}

		public static String[] MessagesNow()
		{
			lock( Messages )
				return Messages.ToArray();
		}

		/// <summary>Waits until the message with this text of strressourcen has been shown.</summary>
		public static void WaitFor( String text )
		{
			Pump( () => Array.IndexOf( MessagesNow(), text ) >= 0 );
		}

		public static String Text( String name )
		{
			return new System.Resources.ResourceManager( "TuermanagerIII.strressourcen", typeof( MainForm ).Assembly ).GetString( name, System.Globalization.CultureInfo.InvariantCulture );
		}

		public void Dispose()
		{
			Unhook( Form );
		}

		/// <summary>Takes a closed main window's handlers off the shared instances and closes the connection.</summary>
		public static void Unhook( MainForm Form )
		{
			TuerMangagerClass.Instance.OnStatus -= ( TuerMangagerClass.OnStatusEventHandler )Delegate.CreateDelegate( typeof( TuerMangagerClass.OnStatusEventHandler ), Form, "OnCharlyStatus" );
			TuerMangagerClass.Instance.OnError -= ( TuerMangagerClass.OnErrorEventHandler )Delegate.CreateDelegate( typeof( TuerMangagerClass.OnErrorEventHandler ), Form, "OnCharlyError" );
			ConnectClass.Instance.OnWriteError -= ( ConnectClass.OnErrorEventHandler )Delegate.CreateDelegate( typeof( ConnectClass.OnErrorEventHandler ), Form, "OnWriteErrorEvent" );
			ConnectClass.Instance.CloseDevice();
			Form.Dispose();
			Pump( 100 );
		}

		private static void Watch()
		{
			while( true )
			{
				Thread.Sleep( 30 );
				try
				{
					foreach( Form f in new List<Form>( System.Linq.Enumerable.Cast<Form>( Application.OpenForms ) ) )
					{
						if( !f.Visible || f is MainForm )
						{
							lock( handled )
								handled.Remove( f );
							continue;
						}
						lock( handled )
						{
							// a dialog still open a second after its answer is answered again
							DateTime last;
							if( handled.TryGetValue( f, out last ) && ( f.GetType().Name == "MessageBoxForm" || DateTime.Now < last.AddSeconds( 1 ) ) )
								continue;
							handled[ f ] = DateTime.Now;
						}
						Form form = f;
						form.BeginInvoke( new MethodInvoker( () => Respond( form ) ) );
					}
				}
				catch( Exception )
				{
				}
			}
		}

		private static void Respond( Form f )
		{
			if( f.GetType().Name == "MessageBoxForm" )
			{
				lock( Messages )
					Messages.Add( Get<String>( f, "msgbox_text" ) );
				MessageBoxButtons buttons = Get<MessageBoxButtons>( f, "msgbox_buttons" );
				f.DialogResult = buttons == MessageBoxButtons.OK ? DialogResult.OK : Answer;
				return;
			}
			lock( Messages )
				Dialogs.Add( f.Text );
			if( f is DeviceDlg )
			{
				ListView list = Get<ListView>( f, "liVi_Devices" );
				foreach( ListViewItem item in list.Items )
					item.Selected = item.SubItems[ 1 ].Text == Serial;
				if( Serial == null )
					f.DialogResult = DialogResult.Cancel;
				else
					Get<Button>( f, "button_OK" ).PerformClick();
			}
			else if( f is PrintPreviewDialog )
			{
				PrintPreviewControl preview = ( ( PrintPreviewDialog )f ).PrintPreviewControl;
				Call( preview, "GeneratePreview" );
				PreviewPages = Get<Array>( preview, "page_infos" ).Length;
				f.Close();
			}
			else if( f.GetType().Name == "DialogForm" )
			{
				object owner = Get<object>( f, "owner" );
				if( owner is FileDialog && FilePath != null )
				{
					Get<ComboBox>( owner, "fileNameComboBox" ).Text = FilePath;
					Call( owner, "OnClickOpenSaveButton", owner, EventArgs.Empty );
				}
				else if( owner is PrintDialog )
					Get<Button>( owner, "accept_button" ).PerformClick();
				else
					f.DialogResult = DialogResult.Cancel;
			}
			else
				f.DialogResult = DialogResult.OK;
		}
	}
}
