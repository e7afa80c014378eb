using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TuermanagerIII.Tests
{
	public class KonfigurationTests
	{
		[Fact]
		public void Auslesen_fuellt_jedes_Feld_mit_den_Werten_des_Geraets()
		{
			using( Ui ui = new Ui() )
			{
				ui.Click( "MenuItemEdit_settingsClick" );
				Ui.WaitFor( Ui.Text( "strTransmissionSuccess" ) );
				Ui.Pump( 500 );
				Assert.Equal( "0301234", ui.Get<TextBox>( "tebo_KlingelNr1" ).Text );
				Assert.Equal( "52", ui.Get<TextBox>( "teBo_Rel2zeit" ).Text );
				Assert.Single( Ui.MessagesNow(), Ui.Text( "strTransmissionSuccess" ) );
			}
		}
	}
}
