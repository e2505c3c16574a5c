using System.Text.RegularExpressions;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class RandomStringGeneratorTests
    {
        [Fact]
        public void GetReturnsLowercaseLettersAndDigitsOfTheLengthAsked()
        {
            Assert.Matches(new Regex("^[a-z0-9]{200}$"), RandomStringGenerator.Get(200));
        }
    }
}
