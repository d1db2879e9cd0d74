/*
 * Checks that DBConnectString.GetConnectionByShop matches a known shop regardless of case, maps a
 * shop with a blank setting to Tiger0's connection, and gives "" for an unknown shop.
 */
using Xunit;

namespace DALRAFEN.Tests
{
    public class DBConnectStringTests
    {
        // J11：已知店给它的设置（不分大小写），空设置回落到 Tiger0，未知店给 ""
        [Fact]
        public void GetConnectionByShop_KnownBlankFallbackUnknown()
        {
            Assert.Equal(Db.Conn("Tiger132"), DBConnectString.GetConnectionByShop("ca19a"));
            Assert.Equal(Db.Conn("Tiger0"), DBConnectString.GetConnectionByShop("CW005"));
            Assert.Equal("", DBConnectString.GetConnectionByShop("CX999"));
        }
    }
}
