namespace ValnoRo
{
	/// <summary>
	/// Licence flags of a feature that never expires.
	/// </summary>
	public class PerpetualFeatureInformation : FeatureInformation
	{
	}
}
