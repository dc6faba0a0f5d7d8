namespace ValnoRo
{
	/// <summary>
	/// Hardware lock type as stored in the key's read-write memory; Invalid for any other stored value.
	/// </summary>
	public enum HardwareLockType
	{
		None = 0,
		Machine = 1,
		Network = 2,
		Invalid
	}
}
