namespace ValnoRo
{
	/// <summary>
	/// Where this product family's data starts in the key's memory files.
	/// </summary>
	internal static class ProductFamilySettings
	{
		/// <summary>
		/// Offset of the product family's data in the key's read-only memory.
		/// </summary>
		internal static int GetROOffset()
		{
			return 0;
		}

		/// <summary>
		/// Offset of the product family's data in the key's read-write memory.
		/// </summary>
		internal static int GetRWOffset()
		{
			return 0;
		}
	}
}
