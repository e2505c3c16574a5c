/*
 * Checks that RandomStringGenerator.Get returns the requested length using only lowercase letters
 * and digits. It also checks that after heavy use from eight parallel loops, the generator still
 * yields varied characters.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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

        [Fact]
        public void GetStaysRandomWhenCalledFromSeveralThreads()
        {
            Parallel.For(0, 8, _ =>
            {
                for (var i = 0; i < 20000; i++)
                {
                    RandomStringGenerator.Get(100);
                }
            });

            // More than one distinct character rules out a 200-character string made of a single
            // repeated character.
            Assert.True(RandomStringGenerator.Get(200).Distinct().Count() > 1);
        }
    }
}
