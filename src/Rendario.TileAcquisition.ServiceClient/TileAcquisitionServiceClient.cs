using Rendario.TileAcquisition.ServiceInterfaces;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;

namespace Rendario.TileAcquisition.ServiceClient
{
  [GeneratedCode("System.ServiceModel", "4.0.0.0"), DebuggerStepThrough]
  public class TileAcquisitionServiceClient : DuplexClientBase<ITileAcquisitionService>, ITileAcquisitionService
  {
    public TileAcquisitionServiceClient(InstanceContext callbackInstance)
      : base(callbackInstance)
    {
    }

    public TileAcquisitionServiceClient(InstanceContext callbackInstance, string endpointConfigurationName)
      : base(callbackInstance, endpointConfigurationName)
    {
    }

    public TileAcquisitionServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    public TileAcquisitionServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    public TileAcquisitionServiceClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
      : base(callbackInstance, binding, remoteAddress)
    {
    }

    public void Run(RENDARIO.Applications.Tiling.Interfaces.TileSetDefinition tileSet, string destinationFolder, string projectPath)
    {
      Channel.Run(tileSet, destinationFolder, projectPath);
    }

    public void Stop()
    {
      Channel.Stop();
    }

    public void Pause()
    {
      Channel.Pause();
    }

    public void Resume()
    {
      Channel.Resume();
    }

    public void Finish()
    {
      Channel.Finish();
    }

    public RENDARIO.Applications.Tiling.Interfaces.TileAcquisitionState GetTileAcquisitionState()
    {
      return Channel.GetTileAcquisitionState();
    }

    public string GetCurrentActivityDescription()
    {
      return Channel.GetCurrentActivityDescription();
    }
  }
}
