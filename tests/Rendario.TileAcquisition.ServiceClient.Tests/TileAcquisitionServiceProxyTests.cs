using Rendario.TileAcquisition.ServiceClient;
using System;
using Xunit;

namespace Rendario.TileAcquisition.ServiceClient.Tests
{
  public class TileAcquisitionServiceProxyTests
  {
    [Fact]
    public void RefusesAnAddressThatIsNotNetTcp()
    {
      var e = Assert.Throws<ArgumentException>(() => new TileAcquisitionServiceProxy("http://localhost:8733/TileAcquisitionService"));
      Assert.Equal("remoteAddress", e.ParamName);
    }
  }
}
