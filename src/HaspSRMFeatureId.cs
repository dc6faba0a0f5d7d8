namespace ValnoRo
{
	/// <summary>
	/// Feature ids on the key, numbered as HaspSRMProgramId.
	/// </summary>
	public enum HaspSRMFeatureId
	{
		Default = 0
	}
}
