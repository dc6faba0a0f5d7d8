using System;
using Aladdin.HASP;

namespace ValnoRo
{
	internal static class Challenges
	{
		private static Random challengeRoulette = new Random();

		/// <summary>
		/// Encrypts a buffer of random bytes on the key; false when Encrypt fails or leaves the
		/// buffer unchanged.
		/// </summary>
		internal static bool ChallengeFeature(Hasp license)
		{
			byte[] testa = new byte[challengeRoulette.Next(20, 128)];
			challengeRoulette.NextBytes(testa);

			byte[] testb = (byte[])testa.Clone();

			if (HaspStatus.StatusOk != license.Encrypt(testa))
				return false;

			for (int nL = 0; nL < testa.Length; ++nL)
				if (testa[nL] != testb[nL])
					return true;

			return false;
		}
	}
}
