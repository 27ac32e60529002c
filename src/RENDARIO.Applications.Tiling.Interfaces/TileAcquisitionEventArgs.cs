/*
 * Event argument types, each carrying one kind of notification to handlers: a state change, the
 * start and finish of a tile by column and row, each channel file written for a tile, an error,
 * and a new activity text. Every type except the state change also carries the TileSetGuid of the
 * run, so a handler can tell which tile set an event belongs to.
 */
using System;

namespace RENDARIO.Applications.Tiling.Interfaces
{
  public class StateChangedEventArgs : EventArgs
  {
    public TileAcquisitionState NewState { get; set; }
  }

  public class TileStartEventArgs : EventArgs
  {
    public int Column { get; set; }
    public int Row { get; set; }
    public Guid TileSetGuid { get; set; }
  }

  public class TileFinishEventArgs : EventArgs
  {
    public int Column { get; set; }
    public int Row { get; set; }
    public Guid TileSetGuid { get; set; }
  }

  public class TileAcquiredEventArgs : EventArgs
  {
    public int Column { get; set; }
    public int Row { get; set; }
    public int ChannelIndex { get; set; }
    public string Filename { get; set; }
    public Guid TileSetGuid { get; set; }
  }

  public class TileErrorEventArgs : EventArgs
  {
    public Exception Exception { get; set; }
    public Guid TileSetGuid { get; set; }
  }

  public class ActivityDescriptionChangedEventArgs : EventArgs
  {
    public string ActivityDescription { get; set; }
    public Guid TileSetGuid { get; set; }
  }
}
