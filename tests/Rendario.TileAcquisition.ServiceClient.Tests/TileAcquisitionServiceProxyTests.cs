/*
 * Tests TileAcquisitionServiceProxy end to end against the stub service, hosted in-process over
 * net.tcp on a free loopback port. xUnit creates a new instance for each test, so every test gets
 * its own host, proxy, log and temp folder. Every proxy event is written to the log as a text
 * entry. WaitFor blocks until an entry with a given prefix appears, and Logged filters the log by
 * prefix. Each test drives the service through Outbound and then checks the order and content of
 * the logged callbacks. Dispose aborts both ends.
 */
using Rendario.TileAcquisition.ServiceInterfaces;
using Rendario.TileAcquisition.ServiceStub;
using RENDARIO.Applications.Tiling.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace Rendario.TileAcquisition.ServiceClient.Tests
{
  public class TileAcquisitionServiceProxyTests : IDisposable
  {
    readonly ServiceHost host;
    readonly TileAcquisitionServiceProxy proxy;
    readonly List<string> log = new List<string>();
    /// <summary>
    /// 3 columns by 2 rows with 2 channels make 6 tiles, which give 12 TileAcquired callbacks in a
    /// full run.
    /// </summary>
    readonly TileSetDefinition tileSet = new TileSetDefinition { TileSetGuid = Guid.NewGuid(), Columns = 3, Rows = 2, Channels = 2 };
    /// <summary>
    /// A new, empty folder under the temp path for each test instance.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public TileAcquisitionServiceProxyTests()
    {
      // Port 0 makes the OS pick a free port; the listener is stopped straight away so the service
      // host can bind that port.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      string address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/TileAcquisitionService";
      listener.Stop();
      // The stub sleeps 100 ms per tile, so a full run of 6 tiles takes a little over 0.6 s.
      host = new ServiceHost(new TileAcquisitionService(100));
      host.AddServiceEndpoint(typeof(ITileAcquisitionService), new NetTcpBinding(), address);
      host.Open();
      proxy = new TileAcquisitionServiceProxy(address);
      proxy.TileAcquisitionStateChanged += (s, e) => Record("State " + e.NewState);
      // Only the Guid is logged, since the stub's activity text changes with every tile.
      proxy.CurrentActivityDescriptionChanged += (s, e) => Record("Activity " + e.TileSetGuid);
      proxy.TileStart += (s, e) => Record("TileStart " + e.Column + " " + e.Row + " " + e.TileSetGuid);
      proxy.TileAcquired += (s, e) => Record("TileAcquired " + e.Column + " " + e.Row + " " + e.ChannelIndex + " " + e.TileSetGuid);
      proxy.TileFinish += (s, e) => Record("TileFinish " + e.Column + " " + e.Row + " " + e.TileSetGuid);
      // Logs whether the message is non-empty rather than the text itself, so the entry is the
      // same for every failed tile.
      proxy.TileError += (s, e) => Record("TileError " + e.TileSetGuid + " " + (e.Exception.Message != ""));
      proxy.Started += (s, e) => Record("Started");
      proxy.Stopped += (s, e) => Record("Stopped");
      proxy.Completed += (s, e) => Record("Completed");
      proxy.ServiceFinished += (s, e) => Record("ServiceFinished");
    }

    public void Dispose()
    {
      // Abort tears down the client channel and the host at once, without the graceful close
      // handshake.
      proxy.Outbound.Abort();
      host.Abort();
    }

    /// <summary>
    /// Handlers may run on threads other than the test's, so entries are added under the log lock,
    /// and PulseAll wakes any waiting WaitFor.
    /// </summary>
    void Record(string entry)
    {
      lock (log)
      {
        log.Add(entry);
        Monitor.PulseAll(log);
      }
    }

    /// <summary>
    /// Returns at once if the prefix is already logged. Otherwise it rechecks the log after each
    /// pulse; Monitor.Wait releases the lock while it waits. The 10 s limit applies to each wait,
    /// not to the whole call, and a wait that times out fails the test with the missing prefix.
    /// </summary>
    void WaitFor(string prefix)
    {
      lock (log)
        while (!log.Any(e => e.StartsWith(prefix)))
          Assert.True(Monitor.Wait(log, 10000), "no " + prefix);
    }

    /// <summary>
    /// Returns a copy of the entries that match any of the prefixes, in the order they arrived.
    /// </summary>
    string[] Logged(params string[] prefixes)
    {
      lock (log)
        return log.Where(e => prefixes.Any(e.StartsWith)).ToArray();
    }

    [Fact]
    public void RefusesAnAddressThatIsNotNetTcp()
    {
      // Besides the exception type, the test checks that the exception names the remoteAddress
      // parameter.
      var e = Assert.Throws<ArgumentException>(() => new TileAcquisitionServiceProxy("http://localhost:8733/TileAcquisitionService"));
      Assert.Equal("remoteAddress", e.ParamName);
    }

    [Fact]
    public void RunReportsEachTileAndChannelThenCompletes()
    {
      // The stub ignores the project path, so the folder is passed for it too.
      proxy.Outbound.Run(tileSet, folder, folder);
      WaitFor("Completed");
      // The stub works row by row, with row = i / Columns and column = i % Columns; with 3
      // columns, i = 4 gives column 1, row 1, which is the order built here.
      var expected = new List<string> { "Started" };
      for (int row = 0; row < 2; row++)
        for (int column = 0; column < 3; column++)
        {
          expected.Add("TileStart " + column + " " + row + " " + tileSet.TileSetGuid);
          for (int channel = 0; channel < 2; channel++)
            expected.Add("TileAcquired " + column + " " + row + " " + channel + " " + tileSet.TileSetGuid);
          expected.Add("TileFinish " + column + " " + row + " " + tileSet.TileSetGuid);
        }
      expected.Add("Completed");
      // Only these prefixes are compared, so State and Activity entries interleaved with them do
      // not affect the check.
      Assert.Equal(expected, Logged("Started", "Tile", "Completed"));
      Assert.Contains("Activity " + tileSet.TileSetGuid, Logged("Activity"));
      Assert.Equal(TileAcquisitionState.Completed, proxy.Outbound.GetTileAcquisitionState());
      Assert.NotEmpty(proxy.Outbound.GetCurrentActivityDescription());
    }

    [Fact]
    public void TileThatCannotBeWrittenIsReportedAndTheRunGoesOn()
    {
      // The destination is a subfolder that was never created, so the stub's first write for each
      // tile throws DirectoryNotFoundException, an IOException. The catch sits outside the channel
      // loop, so it skips that tile's remaining channels and gives one TileError per tile, 6 in
      // all, and the run still completes.
      proxy.Outbound.Run(tileSet, Path.Combine(folder, Guid.NewGuid().ToString()), folder);
      WaitFor("Completed");
      Assert.Equal(Enumerable.Repeat("TileError " + tileSet.TileSetGuid + " True", 6), Logged("TileError"));
    }

    [Fact]
    public void PauseHoldsTheRunUntilResume()
    {
      proxy.Outbound.Run(tileSet, folder, folder);
      // Waiting for a tile to start makes sure the stub is already Running; Pause only moves from
      // Running, so a Pause sent earlier would do nothing.
      WaitFor("TileStart");
      proxy.Outbound.Pause();
      WaitFor("State Paused");
      Assert.Equal(TileAcquisitionState.Paused, proxy.Outbound.GetTileAcquisitionState());
      proxy.Outbound.Resume();
      // Resume changes the state before its call returns, so the state is Running at once.
      Assert.Equal(TileAcquisitionState.Running, proxy.Outbound.GetTileAcquisitionState());
      WaitFor("Completed");
      // One pause cycle is logged; the final Completed change succeeds because the stub was back
      // in Running.
      Assert.Equal(new[] { "State Running", "State Paused", "State Running", "State Completed" }, Logged("State"));
    }

    [Fact]
    public void StopEndsTheRunBeforeItsLastTile()
    {
      proxy.Outbound.Run(tileSet, folder, folder);
      // The stub checks the state only before each tile, so the tile in progress when Stop arrives
      // still sends its TileFinish; the test expects between 1 and 5 of the 6 tiles to finish.
      WaitFor("TileFinish");
      proxy.Outbound.Stop();
      WaitFor("Stopped");
      Assert.Equal(TileAcquisitionState.Stopped, proxy.Outbound.GetTileAcquisitionState());
      Assert.InRange(Logged("TileFinish").Length, 1, 5);
    }

    [Fact]
    public void FinishReportsServiceFinished()
    {
      // Called without a Run: the stub's Stop changes nothing from Idle and there is no worker to
      // join, so the stub goes straight to OnServiceFinished.
      proxy.Outbound.Finish();
      WaitFor("ServiceFinished");
    }

    [Fact]
    public void RemovedHandlerGetsNoMoreCalls()
    {
      int removedCalls = 0;
      // After being added and then removed, this handler must never run, while the Completed
      // handler from the constructor still logs the completion that WaitFor needs.
      EventHandler removed = (s, e) => removedCalls++;
      proxy.Completed += removed;
      proxy.Completed -= removed;
      proxy.Outbound.Run(new TileSetDefinition { TileSetGuid = Guid.NewGuid(), Columns = 1, Rows = 1, Channels = 1 }, folder, folder);
      WaitFor("Completed");
      Assert.Equal(0, removedCalls);
    }
  }
}
