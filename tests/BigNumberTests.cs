using ExponentialIdle;
using Xunit;

namespace ExponentialIdle.Tests
{
    public class BigNumberTests
    {
        [Fact]
        public void AddsAcrossMagnitudes()
        {
            Assert.Equal(5.0, (BigNumber.From(2) + 3).ToDouble(), 9);
        }
    }
}
