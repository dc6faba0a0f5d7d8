namespace ValnoRo
{
	/// <summary>
	/// Program ids, each the id of its feature on the key (HaspSRMFeatureId).
	/// </summary>
	public enum HaspSRMProgramId
	{
		Default = 0
	}
}
