using System;
using System.Runtime.InteropServices;

namespace ValnoRo
{
	/// <summary>
	/// Native half of VendorCode: an unmanaged copy of a vendor code string.
	/// </summary>
	internal unsafe struct VendorCode_UnManaged
	{
		internal IntPtr Code;

		/// <summary>
		/// Allocates a VendorCode_UnManaged in unmanaged memory, holding an unmanaged copy of code.
		/// </summary>
		internal static VendorCode_UnManaged* Create(string code)
		{
			VendorCode_UnManaged* instance = (VendorCode_UnManaged*)Marshal.AllocHGlobal(sizeof(VendorCode_UnManaged)).ToPointer();
			instance->Code = Marshal.StringToHGlobalAnsi(code);
			return instance;
		}
	}
}
