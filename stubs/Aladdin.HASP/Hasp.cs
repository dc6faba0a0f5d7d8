// Stand-in for the Aladdin HASP runtime API, which talks to a HASP hardware key or a licence
// manager that these machines don't have. It holds only what ValnoRo calls, and it stands for a
// licence server, so it always refuses: every call answers HaspNotFound and no file is ever valid.
// Nothing switches it to grant.
using System;

namespace Aladdin.HASP
{
	public enum HaspStatus
	{
		StatusOk,
		AccessDenied,
		InvalidDuration,
		HaspNotFound
	}

	public enum HaspFileId
	{
		ReadOnly,
		ReadWrite
	}

	public struct HaspFeature
	{
		public static HaspFeature FromFeature(int feature)
		{
			return new HaspFeature();
		}
	}

	public class HaspFile : IDisposable
	{
		public HaspFile()
		{
		}

		public HaspFile(HaspFile other)
		{
			FilePos = other.FilePos;
		}

		public int FilePos { get; set; }

		public bool IsValid()
		{
			return false;
		}

		public HaspStatus Read(byte[] buffer, int offset, int count)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus Write(byte value)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus Write(byte[] buffer, int offset, int count)
		{
			return HaspStatus.HaspNotFound;
		}

		public void Dispose()
		{
		}
	}

	public class Hasp : IDisposable
	{
		public const string KeyInfo = "<haspformat format=\"keyinfo\"/>";
		public const string SessionInfo = "<haspformat format=\"sessioninfo\"/>";

		public Hasp(HaspFeature feature)
		{
		}

		public HaspStatus Login(string vendorCode, string scope)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus Logout()
		{
			return HaspStatus.HaspNotFound;
		}

		public void Dispose()
		{
		}

		public HaspStatus GetSessionInfo(string format, ref string info)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus GetRtc(ref DateTime time)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus Encrypt(byte[] data)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspStatus Decrypt(byte[] data)
		{
			return HaspStatus.HaspNotFound;
		}

		public HaspFile GetFile(HaspFileId fileId)
		{
			return new HaspFile();
		}

		public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
		{
			return HaspStatus.HaspNotFound;
		}

		public static HaspStatus Detach(string action, string scope, string vendorCode, string recipient, ref string info)
		{
			return HaspStatus.HaspNotFound;
		}

		public static HaspStatus Update(string update, ref string info)
		{
			return HaspStatus.HaspNotFound;
		}
	}
}
