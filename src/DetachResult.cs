namespace ValnoRo
{
	/// <summary>
	/// Outcome of detaching a product from its key.
	/// </summary>
	public enum DetachResult
	{
		Success,
		AlreadyDetached,
		Dormant
	}
}
