// Drives a tile acquisition through TileAcquisitionServiceProxy:
// mono TileAcquisitionExample.exe ADDRESS FOLDER COLUMNS ROWS CHANNELS, then pause, resume, stop, state or finish a line.
using Rendario.TileAcquisition.ServiceClient;
using RENDARIO.Applications.Tiling.Interfaces;
using System;
using System.IO;
using System.Threading;

namespace TileAcquisitionExample
{
  static class Program
  {
    /// <summary>
    /// Returns 1 when the proxy refuses the address and 0 once the command loop below ends.
    /// </summary>
    static int Main(string[] args)
    {
      TileAcquisitionServiceProxy proxy;
      try
      {
        // An address the proxy refuses, such as one that is not net.tcp, raises ArgumentException,
        // and its message is printed.
        proxy = new TileAcquisitionServiceProxy(args[0]);
      }
      catch (ArgumentException e)
      {
        Console.WriteLine(e.Message);
        return 1;
      }
      // Only the ServiceFinished handler sets this event; the loop test and the finish command
      // both read it.
      var finished = new ManualResetEvent(false);
      proxy.TileAcquisitionStateChanged += (s, e) => Console.WriteLine("TileAcquisitionStateChanged " + e.NewState);
      proxy.TileStart += (s, e) => Console.WriteLine("TileStart column " + e.Column + ", row " + e.Row + ", tile set " + e.TileSetGuid);
      proxy.TileFinish += (s, e) => Console.WriteLine("TileFinish column " + e.Column + ", row " + e.Row + ", tile set " + e.TileSetGuid);
      proxy.TileAcquired += (s, e) => Console.WriteLine("TileAcquired column " + e.Column + ", row " + e.Row + ", channel " + e.ChannelIndex + ", " + e.Filename + ", tile set " + e.TileSetGuid);
      proxy.TileError += (s, e) => Console.WriteLine("TileError " + e.Exception.Message + ", tile set " + e.TileSetGuid);
      proxy.CurrentActivityDescriptionChanged += (s, e) => Console.WriteLine("CurrentActivityDescriptionChanged " + e.ActivityDescription + ", tile set " + e.TileSetGuid);
      proxy.Started += (s, e) => Console.WriteLine("Started");
      proxy.Stopped += (s, e) => Console.WriteLine("Stopped");
      proxy.Completed += (s, e) => Console.WriteLine("Completed");
      proxy.ServiceFinished += (s, e) =>
      {
        Console.WriteLine("ServiceFinished");
        finished.Set();
      };
      // Columns, rows and channels come from the third to fifth arguments; the new Guid appears in
      // every tile event printed for this run.
      var tileSet = new TileSetDefinition { TileSetGuid = Guid.NewGuid(), Columns = int.Parse(args[2]), Rows = int.Parse(args[3]), Channels = int.Parse(args[4]) };
      // The second argument is both the destination folder and the folder that holds the project
      // file, so /data/run gives /data/run/TileAcquisitionExample.project.
      proxy.Outbound.Run(tileSet, args[1], Path.Combine(args[1], "TileAcquisitionExample.project"));
      string command;
      // WaitOne(0) only tests the event without blocking, so the loop stops before the next read
      // once ServiceFinished has arrived, or when input ends and ReadLine returns null.
      while (!finished.WaitOne(0) && (command = Console.ReadLine()) != null)
      {
        // Any other line is ignored.
        if (command == "pause")
          proxy.Outbound.Pause();
        else if (command == "resume")
          proxy.Outbound.Resume();
        else if (command == "stop")
          proxy.Outbound.Stop();
        else if (command == "state")
          Console.WriteLine(proxy.Outbound.GetTileAcquisitionState() + ": " + proxy.Outbound.GetCurrentActivityDescription());
        else if (command == "finish")
        {
          proxy.Outbound.Finish();
          // Blocks until ServiceFinished sets the event, so the loop test then fails and Main
          // returns 0.
          finished.WaitOne();
        }
      }
      return 0;
    }
  }
}
