using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void MessageCodeEnumKeepsItsValues()
		{
			Assert.True(Enum.GetValues(typeof(eALVIVIAMessageCode)).Length > 0);
		}
	}
}
