namespace ValnoRo
{
	/// <summary>
	/// Native half of HaspFeatureStatus, created by NativeModule.
	/// </summary>
	internal struct HaspFeatureStatus_UnManaged
	{
	}
}
