using TaldaVo.ConnectLink.Common.Mapping;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    public class StaticMapTests
    {
        /// <summary>
        /// Through the constructor and Parse, as a stored job address comes back: the Location setter
        /// also builds the map image, which needs WPF.
        /// </summary>
        [Fact]
        public void MapLinkForAddress()
        {
            var map = new StaticMap("12 Main St, Springfield OH");
            Assert.Equal("http://maps.google.com/maps?q=12+Main+St+Springfield+OH", map.LinkUrl);
            Assert.Equal(map.LinkUrl, ((StaticMap)StaticMap.Parse(map.ToString())).LinkUrl);
        }
    }
}
