using System;

namespace ValnoRo
{
	/// <summary>
	/// Licence flags of a feature that expires on a date; Expired defaults to false.
	/// </summary>
	public class ExpirationFeatureInformation : FeatureInformation
	{
		public bool Expired = false;
		public DateTime ExpirationDate;
	}
}
