using System;
using System.Text;

namespace TuermanagerIII
{
	/// <summary>
	/// Hilfsfunktionen für die Umwandlung zwischen Text und Bytes (ASCII, wie ConnectClass.OpenDevice)
	/// </summary>
	public static class helperfunc
	{
		/// <summary>
		/// Bytes vom Türmanager oder aus den Ressourcen als Text
		/// </summary>
		public static String ByteArrayToString( byte[] cBuf )
		{
			return Encoding.ASCII.GetString( cBuf );
		}

		/// <summary>
		/// Text als Bytes für den Türmanager
		/// </summary>
		public static byte[] StringToByteArray( String strBuf )
		{
			return Encoding.ASCII.GetBytes( strBuf );
		}
	}
}
