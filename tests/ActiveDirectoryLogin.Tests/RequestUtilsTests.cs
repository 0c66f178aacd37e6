namespace ActiveDirectoryLogin.Tests
{
    using ActiveDirectoryLogin.Components;
    using Xunit;

    public class RequestUtilsTests
    {
        [Fact]
        public void RangeHeaderBecomesContentRange()
        {
            RequestUtils.RangeRequest range = RequestUtils.GetRangeFromHeader("items=10-24");

            Assert.Equal(10, range.Start);
            Assert.Equal(24, range.End);
            Assert.Equal("10-24/100", RequestUtils.GetRangeResponse(range, 100));
            Assert.Equal("10-20/20", RequestUtils.GetRangeResponse(range, 20));
        }

        [Fact]
        public void MissingRangeHeaderMeansEverything()
        {
            RequestUtils.RangeRequest range = RequestUtils.GetRangeFromHeader(null);

            Assert.Equal(0, range.Start);
            Assert.Equal(-1, range.End);
        }
    }
}
