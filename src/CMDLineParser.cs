/*
 * Matches command-line arguments against registered switches. AddBoolSwitch registers an Option,
 * and AddAlias adds other spellings to it. Parse marks each argument's Option as isMatched and
 * throws CMDLineParserException on the first unknown one. HelpMessage lists every switch with its
 * aliases and description. Switches must be registered before Parse runs.
 */
using System;
using System.Collections.Generic;

namespace CMDLine
{
	/// <summary>
	/// Liest die Schalter der Kommandozeile
	/// </summary>
	public class CMDLineParser
	{
		/// <summary>
		/// Ein Argument, das kein bekannter Schalter ist
		/// </summary>
		public class CMDLineParserException : Exception
		{
			public CMDLineParserException( String message ) : base( message )
			{
			}
		}

		/// <summary>
		/// Ein Schalter mit seinen Aliasnamen
		/// </summary>
		public class Option
		{
			public String Name;
			public String Description;
			public List<String> Aliases = new List<String>();
			public bool isMatched = false;

			public void AddAlias( String alias )
			{
				Aliases.Add( alias );
			}
		}

		private List<Option> m_Options = new List<Option>();

		public Option AddBoolSwitch( String name, String description )
		{
			Option option = new Option();
			option.Name = name;
			option.Description = description;
			m_Options.Add( option );
			return option;
		}

		public void Parse( String[] args )
		{
			foreach( String arg in args )
			{
				// Matching is exact and case-sensitive; if two options share a spelling, Find
				// returns the one registered first.
				Option found = m_Options.Find( o => o.Name == arg || o.Aliases.Contains( arg ) );
				if( found == null )
					throw new CMDLineParserException( "Unknown argument: " + arg );
				found.isMatched = true;
			}
		}

		public String HelpMessage()
		{
			String strHelp = "Options:";
			foreach( Option option in m_Options )
			{
				// An option -u with alias /u gives the line "  -u, /u", then a tab and its
				// description.
				strHelp += "\r\n  " + option.Name;
				foreach( String alias in option.Aliases )
					strHelp += ", " + alias;
				strHelp += "\t" + option.Description;
			}
			return strHelp;
		}
	}
}
