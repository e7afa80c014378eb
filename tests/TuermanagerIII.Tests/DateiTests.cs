/*
 * xUnit tests that call the main form's file, print and language handlers by name, then check its
 * fields, caption, messages and printed lines. Each test works inside a using block over a Ui.
 * Static Ui values such as FilePath and Answer are set just before the click they belong to. Temp
 * supplies a fresh path in the temp directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TuermanagerIII.Tests
{
	/// <summary>
	/// Save and load, printing and the language: the hidden items of Datei and Hilfe.
	/// </summary>
	public class DateiTests
	{
		/// <summary>
		/// Deleting any leftover file first means File.Exists checks and loads see only what this
		/// test wrote; File.Delete does nothing if the file is absent.
		/// </summary>
		static String Temp( String name )
		{
			String path = Path.Combine( Path.GetTempPath(), name );
			File.Delete( path );
			return path;
		}

		[Fact]
		public void Speichern_und_Speichern_unter_werden_wieder_geladen()
		{
			// Two files are used, so each load can show that its own save kept its own values.
			String a = Temp( "tm3-a.cco" ), b = Temp( "tm3-b.cco" );
			using( Ui ui = new Ui() )
			{
				ui.Box( "tebo_DoorCode" ).Text = "321";
				ui.Box( "tebo_KlingelNr1" ).Text = "R55";
				ui.Box( "tebo_FlashCode" ).Text = "R";
				ui.Box( "teBo_Rel2zeit" ).Text = "99";
				ui.Get<ComboBox>( "cobo_DoorOpenTime" ).SelectedIndex = 1;
				ui.Get<CheckBox>( "chebo_Freespeech" ).Checked = true;
				Ui.FilePath = a;
				ui.Click( "MenuItemSave_configClick" );
				Assert.True( File.Exists( a ) );
				// After saving, the caption is the localized caption text, a space, then the saved
				// path.
				Assert.Equal( Ui.Text( "MainForm.Caption" ) + " " + a, ui.Form.Text );

				ui.Box( "tebo_DoorCode" ).Text = "654";
				Ui.FilePath = b;
				ui.Click( "SpeichernUnterToolStripMenuItemClick" );
				Ui.Answer = DialogResult.OK;
				// After Save As to b with door code 654, the factory-settings reset answered with
				// OK overwrites the form, so the loads below can only pass by reading the files.
				ui.Click( "MenuItemDefault_settingClick" );

				Ui.FilePath = a;
				ui.Click( "MenuItemLoad_configClick" );
				Assert.Equal( "321", ui.Box( "tebo_DoorCode" ).Text );
				Assert.Equal( "R55", ui.Box( "tebo_KlingelNr1" ).Text );
				Assert.Equal( "R", ui.Box( "tebo_FlashCode" ).Text );
				Assert.Equal( "99", ui.Box( "teBo_Rel2zeit" ).Text );
				Assert.Equal( 1, ui.Get<ComboBox>( "cobo_DoorOpenTime" ).SelectedIndex );
				Assert.True( ui.Get<CheckBox>( "chebo_Freespeech" ).Checked );

				// Loading b brings back 654, the value changed just before Save As, which shows
				// that Save As wrote the current form and not a's content.
				Ui.FilePath = b;
				ui.Click( "MenuItemLoad_configClick" );
				Assert.Equal( "654", ui.Box( "tebo_DoorCode" ).Text );
			}
		}

		[Fact]
		public void Laden_einer_Datei_ohne_Konfiguration_meldet_Error_LoadKonfig()
		{
			String fremd = Temp( "tm3-fremd.cco" ), falsch = Temp( "tm3-falsch.cco" );
			// fremd is well-formed XML but holds no configuration.
			File.WriteAllText( fremd, "<Fremd><Inhalt /></Fremd>" );
			using( Ui ui = new Ui() )
			{
				Ui.FilePath = falsch;
				ui.Click( "MenuItemSave_configClick" );
				// falsch is a real save with ReadingTime changed from 2 to 9, which the load is
				// expected to refuse.
				File.WriteAllText( falsch, File.ReadAllText( falsch ).Replace( "<ReadingTime>2<", "<ReadingTime>9<" ) );
				String caption = ui.Form.Text;
				// The door code is changed after saving, so an unchanged 777 proves a refused load
				// left the form untouched.
				ui.Box( "tebo_DoorCode" ).Text = "777";

				foreach( String file in new[] { fremd, falsch } )
				{
					Ui.Clear();
					Ui.FilePath = file;
					ui.Click( "MenuItemLoad_configClick" );
					// Each bad file gives exactly one message, the LoadKonfig error, and leaves
					// the caption as it was.
					Assert.Equal( new[] { Ui.Text( "Error.LoadKonfig" ) }, Ui.MessagesNow() );
					Assert.Equal( caption, ui.Form.Text );
					Assert.Equal( "777", ui.Box( "tebo_DoorCode" ).Text );
				}
			}
		}

		[Fact]
		public void Vorschau_und_Drucken_zeigen_Titel_und_jede_Einstellung()
		{
			// The printed output is looked for as a file under HOME/PDF; the folder is emptied
			// first so the wait below only sees this print.
			String pdfs = Path.Combine( Environment.GetEnvironmentVariable( "HOME" ), "PDF" );
			Directory.CreateDirectory( pdfs );
			foreach( String old in Directory.GetFiles( pdfs ) )
				File.Delete( old );
			int before = 0;
			using( Ui ui = new Ui() )
			{
				ui.Box( "tebo_KlingelNr2" ).Text = "0#4711";
				ui.Box( "tebo_AKZ_Number" ).Text = "0";
				ui.Box( "teBo_Rel2aus" ).Text = "123";
				ui.Get<CheckBox>( "chebo_Freespeech" ).Checked = false;
				ui.Click( "MenuItem_PrintVorschauClick" );
				// At default margins the settings fit on one preview page.
				Assert.Equal( 1, Ui.PreviewPages );
				List<object[]> lines = ui.Get<List<object[]>>( "m_printObjList" );
				List<String> printed = lines.ConvertAll( line => ( String )line[ 0 ] );
				Assert.Equal( "Einstellungen für AB-Adapter", printed[ 0 ] );
				Assert.Contains( "Klingeltaster 2 : 0#4711", printed );
				Assert.Contains( "Amtskennziffer : 0", printed );
				Assert.Contains( "Gesprächsdauerbegrenzung : 60 sec.", printed );
				Assert.Contains( "Freisprechen über a/b : [ ]", printed );
				// The relay line shows the untouched on and time values 41 and 42 beside the 123
				// typed here.
				Assert.Contains( "Relais2: ein 41   aus 123   Zeit 42", printed );
				Assert.Equal( lines.Count, ui.Get<int>( "m_nLineCount" ) );

				// a page that holds only a few lines: the rest goes on further pages, each numbered
				PrintDocument document = ui.Get<PrintDocument>( "printDocument" );
				PreviewPrintController preview = new PreviewPrintController();
				document.PrintController = preview;
				// A 900 bottom margin leaves room for only a few lines, which forces more than one
				// page.
				document.DefaultPageSettings.Margins = new Margins( 100, 100, 100, 900 );
				document.Print();
				int pages = preview.GetPreviewPageInfo().Length;
				Assert.True( pages >= 2 );
				// After a multi-page print, m_nPageCount ends one past the number of pages and
				// m_nLineCount again equals the number of lines.
				Assert.Equal( pages + 1, ui.Get<int>( "m_nPageCount" ) );
				Assert.Equal( lines.Count, ui.Get<int>( "m_nLineCount" ) );

				// printed on the stand-in printer: a PDF file with the same lines (Mono's preview
				// leaves its own controller on the document; StandardPrintController is Mono's default)
				document.PrintController = new StandardPrintController();
				document.DefaultPageSettings.Margins = new Margins( 100, 100, 100, 100 );
				ui.Click( "MenuItem_PrintClick" );
				// Waits up to 30 s for a file to appear, then pumps one more second before
				// pdftotext reads the first file.
				Ui.Pump( () => Directory.GetFiles( pdfs ).Length > before, 30000 );
				Ui.Pump( 1000 );
				String text = Ui.Output( "pdftotext", "\"" + Directory.GetFiles( pdfs )[ 0 ] + "\" -" );
				Assert.Contains( "Einstellungen für AB-Adapter", text );
				Assert.Contains( "Klingeltaster 2 : 0#4711", text );
				// The extracted text is matched with single spaces where the printed line has
				// three.
				Assert.Contains( "Relais2: ein 41 aus 123 Zeit 42", text );
			}
		}

		[Fact]
		public void Sprache_Englisch_und_zurueck_nach_Deutsch()
		{
			using( Ui ui = new Ui() )
			{
				// Switching to English relabels menus, labels, tooltips, dialog titles, the
				// caption and help text.
				ui.Click( "EnglischToolStripMenuItemClick" );
				Assert.Equal( "File", ui.Get<ToolStripMenuItem>( "dateiToolStripMenuItem" ).Text );
				Assert.Equal( "Door opener code :", ui.Get<Label>( "label18" ).Text );
				Assert.Equal( "Read settings", ui.Get<ToolStripButton>( "tobtn_edit_settings" ).ToolTipText );
				Assert.Equal( "Load update file", ui.Get<OpenFileDialog>( "openUpdateFileDialog" ).Title );
				Assert.Equal( "TM3  Configurator", ui.Form.Text );
				ui.Click( "Hlp_DoorCode" );
				Assert.StartsWith( "Door opener code", ui.Get<RichTextBox>( "ritebo_HlpText" ).Text );
				// Cancel keeps the factory-settings question from changing the form, so only its
				// English text is checked.
				Ui.Answer = DialogResult.Cancel;
				ui.Click( "MenuItemDefault_settingClick" );
				Assert.Equal( "Put the factory settings into the form?", Ui.MessagesNow()[ 0 ] );

				// Switching back to German restores each relabelled item.
				ui.Click( "DeutschToolStripMenuItemClick" );
				Assert.Equal( "Datei", ui.Get<ToolStripMenuItem>( "dateiToolStripMenuItem" ).Text );
				Assert.Equal( "Türöffnercode :", ui.Get<Label>( "label18" ).Text );
				Assert.Equal( "Updatedatei laden", ui.Get<OpenFileDialog>( "openUpdateFileDialog" ).Title );
				ui.Click( "Hlp_DoorCode" );
				Assert.StartsWith( "Türöffnercode", ui.Get<RichTextBox>( "ritebo_HlpText" ).Text );
			}
		}
	}
}
