/*
 * Operations a client calls on the tile acquisition service. The contract names
 * ITileAcquisitionServiceCallback as its callback contract, so the service reports progress back
 * over the caller's duplex channel, and the binding must support duplex, as NetTcpBinding does.
 */
using RENDARIO.Applications.Tiling.Interfaces;
using System.ServiceModel;

namespace Rendario.TileAcquisition.ServiceInterfaces
{
  [ServiceContract(CallbackContract = typeof(ITileAcquisitionServiceCallback))]
  public interface ITileAcquisitionService
  {
    [OperationContract]
    void Run(TileSetDefinition tileSet, string destinationFolder, string projectPath);
    [OperationContract]
    void Stop();
    [OperationContract]
    void Pause();
    [OperationContract]
    void Resume();
    [OperationContract]
    void Finish();
    [OperationContract]
    TileAcquisitionState GetTileAcquisitionState();
    [OperationContract]
    string GetCurrentActivityDescription();
  }
}
