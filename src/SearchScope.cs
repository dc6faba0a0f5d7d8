namespace ValnoRo
{
	/// <summary>
	/// Where a HaspFeatureStatus searches for its key.
	/// </summary>
	public enum SearchScope
	{
		Local,
		LocalHaspHL,
		LocalHaspSL,
		HostScope,
		NetworkHostNameScope
	}
}
