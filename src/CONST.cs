using System;

namespace TuermanagerIII
{
	/// <summary>
	/// Konstanten des Programms
	/// </summary>
	public static class CONST
	{
		/// <summary>
		/// Windows-Meldungen für das An- und Abstecken von USB-Geräten
		/// </summary>
		public static class USB
		{
			public const int WM_DEVICECHANGE = 0x0219;
			public const int DBT_DEVICEARRIVAL = 0x8000;
			public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		}
	}
}
