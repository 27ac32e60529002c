// Starts the stand-in for the tile acquisition service at the address given as first argument.
using Rendario.TileAcquisition.ServiceInterfaces;
using System;
using System.ServiceModel;

namespace Rendario.TileAcquisition.ServiceStub
{
  static class Program
  {
    static void Main(string[] args)
    {
      string address = args.Length > 0 ? args[0] : "net.tcp://localhost:8733/TileAcquisitionService";
      var service = new TileAcquisitionService(1000);
      var host = new ServiceHost(service);
      host.AddServiceEndpoint(typeof(ITileAcquisitionService), new NetTcpBinding(), address);
      host.Open();
      Console.WriteLine("Listening on " + address);
      service.Finished.WaitOne();
      host.Close();
    }
  }
}
