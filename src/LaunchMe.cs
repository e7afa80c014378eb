using System;
using System.Threading;

namespace TuermanagerIII
{
	/// <summary>
	/// Sorgt dafür, dass das Programm nur einmal läuft
	/// </summary>
	public static class LaunchMe
	{
		/// <summary>
		/// Wird für die Laufzeit des Programms gehalten
		/// </summary>
		private static Mutex m_Mutex;

		/// <summary>
		/// false, wenn das Programm schon läuft
		/// </summary>
		public static bool CanRun()
		{
			bool bErster;
			m_Mutex = new Mutex( true, "TuermanagerIII.LaunchMe", out bErster );
			return bErster;
		}
	}
}
