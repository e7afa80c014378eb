using System;
using System.Configuration;

namespace TuermanagerIII
{
	/// <summary>
	/// Abschnitt der .config-Datei mit der Seriennummer des zuletzt verbundenen Türmanagers
	/// </summary>
	public class USBSection : ConfigurationSection
	{
		[ConfigurationProperty( "USBKennung", DefaultValue = "" )]
		public String USBKennung
		{
			get { return ( String )this[ "USBKennung" ]; }
			set { this[ "USBKennung" ] = value; }
		}
	}
}
