using System;
using Xunit;

namespace ValnoRo.Tests
{
	public class HaspFeatureStatusTests
	{
		/// <summary>
		/// The vendor code stays hidden, so opening a session fails in the type's initializer:
		/// that is the licence check in force.
		/// </summary>
		[Fact]
		public void OpeningASessionFailsWhileTheVendorCodeStaysHidden()
		{
			TypeInitializationException error = Assert.Throws<TypeInitializationException>(
				() => new HaspFeatureStatus(HaspSRMProgramId.Default, SearchScope.Local, ""));

			Assert.IsType<FormatException>(error.InnerException);
		}
	}
}
