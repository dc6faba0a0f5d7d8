/*
 * Allocates a default-initialized HaspFeatureStatus_UnManaged in unmanaged memory and returns a
 * raw pointer to it.
 */
using System.Runtime.InteropServices;

namespace ValnoRo
{
	internal static class NativeModule
	{
		/// <summary>
		/// Allocates a HaspFeatureStatus_UnManaged in unmanaged memory.
		/// </summary>
		internal static unsafe HaspFeatureStatus_UnManaged* CreateUnmanagedInstance()
		{
			// AllocHGlobal memory is never garbage-collected, so the pointer's holder must free it
			// with Marshal.FreeHGlobal.
			HaspFeatureStatus_UnManaged* instance = (HaspFeatureStatus_UnManaged*)Marshal.AllocHGlobal(sizeof(HaspFeatureStatus_UnManaged)).ToPointer();
			*instance = new HaspFeatureStatus_UnManaged();
			return instance;
		}
	}
}
