/*
 * Decrypts a Base64 string with Rijndael under a fixed Base64 key and IV, and returns the
 * decrypted bytes as Base64. Beyond that, the class holds one static unmanaged pointer set during
 * type initialization, plus a dispose pattern whose release step is empty.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Diagnostics;

namespace ValnoRo
{
	internal class VendorCode : IDisposable
	{

		private static string frozenKey = "FROZEN_KEY_PLACEHOLDER";
		private static string frozenIV = "FROZEN_IV_PLACEHOLDER";

		internal static string DecryptFilter(string input)
		{
			var ProtectedBuffer = new MemoryStream(Convert.FromBase64String(input), false);
			byte[] buffer;

			RijndaelManaged rijn = new RijndaelManaged();
			rijn.Key = Convert.FromBase64String(frozenKey);
			rijn.IV = Convert.FromBase64String(frozenIV);
			ICryptoTransform Decryptor = rijn.CreateDecryptor();
			CryptoStream cs = new CryptoStream(ProtectedBuffer, Decryptor, CryptoStreamMode.Read);
			buffer = new byte[800];

			// One Read call takes at most 800 decrypted bytes, so the returned Base64 never
			// encodes more than that.
			int nReadLength = cs.Read(buffer, 0, buffer.Length);
			Debug.Assert(nReadLength < buffer.Length);
			return (Convert.ToBase64String(buffer, 0, nReadLength));
		}

		private unsafe static VendorCode_UnManaged* mObjCreator = VendorCode_UnManaged.Create("");

		private VendorCode()
		{
		}

		private void ReleaseResources()
		{
		}

		#region IDisposable Members

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
