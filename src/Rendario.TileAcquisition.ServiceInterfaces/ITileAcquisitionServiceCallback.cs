/*
 * Progress notifications the service sends back to the client that called it. Every operation is
 * one-way, so the service does not wait for the client's handler and gets no reply or fault from
 * it. OnStarted, OnStopped, OnCompleted and OnServiceFinished take no argument.
 */
using System.ServiceModel;

namespace Rendario.TileAcquisition.ServiceInterfaces
{
  public interface ITileAcquisitionServiceCallback
  {
    [OperationContract(IsOneWay = true)]
    void OnCurrentActivityDescriptionChanged(ActivityDescriptionArgs args);
    [OperationContract(IsOneWay = true)]
    void OnTileAcquisitionStateChanged(StateDescriptionArgs args);
    [OperationContract(IsOneWay = true)]
    void OnTileStart(TileStartArgs args);
    [OperationContract(IsOneWay = true)]
    void OnTileFinish(TileFinishArgs args);
    [OperationContract(IsOneWay = true)]
    void OnTileAcquired(TileAcquiredArgs args);
    [OperationContract(IsOneWay = true)]
    void OnTileError(TileErrorArgs args);
    [OperationContract(IsOneWay = true)]
    void OnStarted();
    [OperationContract(IsOneWay = true)]
    void OnStopped();
    [OperationContract(IsOneWay = true)]
    void OnCompleted();
    [OperationContract(IsOneWay = true)]
    void OnServiceFinished();
  }
}
