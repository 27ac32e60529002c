// Stand-in for the tile acquisition service, which drives a microscope's stage and camera and is not in this
// repository: it writes a blank placeholder file per tile and channel and reports each step to the caller of Run.
using Rendario.TileAcquisition.ServiceInterfaces;
using RENDARIO.Applications.Tiling.Interfaces;
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace Rendario.TileAcquisition.ServiceStub
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class TileAcquisitionService : ITileAcquisitionService
  {
    readonly int exposureMilliseconds;
    readonly object gate = new object();
    TileAcquisitionState state = TileAcquisitionState.Idle;
    string activity = "Idle";
    ITileAcquisitionServiceCallback callback;
    Guid tileSetGuid;
    Thread worker;

    public ManualResetEvent Finished { get; } = new ManualResetEvent(false);

    public TileAcquisitionService(int exposureMilliseconds)
    {
      this.exposureMilliseconds = exposureMilliseconds;
    }

    public void Run(TileSetDefinition tileSet, string destinationFolder, string projectPath)
    {
      callback = OperationContext.Current.GetCallbackChannel<ITileAcquisitionServiceCallback>();
      tileSetGuid = tileSet.TileSetGuid;
      worker = new Thread(() =>
      {
        try
        {
          Acquire(tileSet, destinationFolder);
        }
        catch (ObjectDisposedException)
        {
          // the caller of Run has gone: the acquisition ends with it
          state = TileAcquisitionState.Stopped;
        }
      });
      worker.Start();
    }

    void Acquire(TileSetDefinition tileSet, string destinationFolder)
    {
      callback.OnStarted();
      Change(TileAcquisitionState.Running);
      for (int i = 0; i < tileSet.Rows * tileSet.Columns && WaitWhilePaused(); i++)
      {
        int row = i / tileSet.Columns, column = i % tileSet.Columns;
        SetActivity("Acquiring tile column " + column + ", row " + row);
        callback.OnTileStart(new TileStartArgs { Column = column, Row = row, TileSetGuid = tileSetGuid });
        Thread.Sleep(exposureMilliseconds);
        try
        {
          for (int channel = 0; channel < tileSet.Channels; channel++)
          {
            string filename = Path.Combine(destinationFolder, "tile_r" + row + "_c" + column + "_ch" + channel + ".tif");
            File.WriteAllBytes(filename, new byte[0]);
            callback.OnTileAcquired(new TileAcquiredArgs { Column = column, Row = row, ChannelIndex = channel, Filename = filename, TileSetGuid = tileSetGuid });
          }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
          callback.OnTileError(new TileErrorArgs { Exception = new Exception(e.Message), TileSetGuid = tileSetGuid });
        }
        callback.OnTileFinish(new TileFinishArgs { Column = column, Row = row, TileSetGuid = tileSetGuid });
      }
      if (Change(TileAcquisitionState.Completed, TileAcquisitionState.Running, TileAcquisitionState.Paused))
      {
        SetActivity("Completed");
        callback.OnCompleted();
      }
      else
      {
        SetActivity("Stopped");
        callback.OnStopped();
      }
    }

    bool WaitWhilePaused()
    {
      lock (gate)
      {
        while (state == TileAcquisitionState.Paused)
          Monitor.Wait(gate);
        return state == TileAcquisitionState.Running;
      }
    }

    bool Change(TileAcquisitionState newState, params TileAcquisitionState[] from)
    {
      lock (gate)
      {
        if (from.Length > 0 && Array.IndexOf(from, state) < 0)
          return false;
        state = newState;
        Monitor.PulseAll(gate);
      }
      callback.OnTileAcquisitionStateChanged(new StateDescriptionArgs { NewState = newState });
      return true;
    }

    void SetActivity(string description)
    {
      activity = description;
      callback.OnCurrentActivityDescriptionChanged(new ActivityDescriptionArgs { Description = description, TileSetGuid = tileSetGuid });
    }

    public void Stop()
    {
      Change(TileAcquisitionState.Stopped, TileAcquisitionState.Running, TileAcquisitionState.Paused);
    }

    public void Pause()
    {
      Change(TileAcquisitionState.Paused, TileAcquisitionState.Running);
    }

    public void Resume()
    {
      Change(TileAcquisitionState.Running, TileAcquisitionState.Paused);
    }

    public void Finish()
    {
      Stop();
      worker?.Join();
      OperationContext.Current.GetCallbackChannel<ITileAcquisitionServiceCallback>().OnServiceFinished();
      Finished.Set();
    }

    public TileAcquisitionState GetTileAcquisitionState()
    {
      return state;
    }

    public string GetCurrentActivityDescription()
    {
      return activity;
    }
  }
}
