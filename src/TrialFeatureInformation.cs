using System;

namespace ValnoRo
{
	/// <summary>
	/// Licence flags of a trial feature; Expired defaults to false.
	/// </summary>
	public class TrialFeatureInformation : FeatureInformation
	{
		public bool Expired = false;
		public DateTime TrialStartTime;
		public TimeSpan TrialLength;
	}
}
