namespace ValnoRo
{
	/// <summary>
	/// Kind of the key a session is bound to.
	/// </summary>
	public enum KeyType
	{
		NoKey,
		HaspHlKey,
		HaspSlKey
	}
}
