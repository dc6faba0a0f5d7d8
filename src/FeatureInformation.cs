/*
 * Holds a feature's id and four flags, each starting at zero or false.
 */
namespace ValnoRo
{
	public class FeatureInformation
	{
		public int Id = 0;
		public bool Usable = false;
		public bool Disabled = false;
		public bool Detachable = false;
		public bool Locked = false;
	}
}
