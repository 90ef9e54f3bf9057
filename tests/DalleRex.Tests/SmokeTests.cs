using System;
using Xunit;

namespace DalleRex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal(2, 1 + 1);
        }
    }
}
