using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TuermanagerIII
{
	/// <summary>
	/// Wertet die WM_DEVICECHANGE-Meldungen aus
	/// </summary>
	public class DeviceManagement
	{
		/// <summary>
		/// Gerätetyp einer Schnittstelle (COM-Port) im DEV_BROADCAST_HDR
		/// </summary>
		private const int DBT_DEVTYP_PORT = 3;

		/// <summary>
		/// true, wenn die Meldung eine Schnittstelle betrifft, deren Name mit name beginnt
		/// </summary>
		/// <param name="m">WM_DEVICECHANGE-Meldung, LParam zeigt auf DEV_BROADCAST_HDR</param>
		/// <param name="name">Anfang des Schnittstellennamens, z.B. "COM"</param>
		public bool DeviceNameMatch( Message m, String name )
		{
			if( m.LParam == IntPtr.Zero )
				return false;
			//
			//	DEV_BROADCAST_HDR: dbch_size, dbch_devicetype, dbch_reserved; danach dbcp_name
			//
			if( Marshal.ReadInt32( m.LParam, 4 ) != DBT_DEVTYP_PORT )
				return false;
			String strPort = Marshal.PtrToStringUni( new IntPtr( m.LParam.ToInt64() + 12 ) );
			return strPort != null && strPort.StartsWith( name, StringComparison.OrdinalIgnoreCase );
		}
	}
}
