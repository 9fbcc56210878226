/*
 * Plays Windows system sounds and ignores any failure to play them.
 */
using System.Security.Cryptography;

namespace CydaTra
{
	public static class NSSound
	{
		public static void Beep()
		{
			try
			{
				System.Media.SystemSounds.Beep.Play();
			}
			catch { }
		}

		public static void Hand()
		{
			try
			{
				System.Media.SystemSounds.Hand.Play();
			}
			catch { }
		}
	}
}
