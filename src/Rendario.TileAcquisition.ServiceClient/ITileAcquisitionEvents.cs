/*
 * Declares the events a subscriber uses to follow a tile acquisition run: state changes, per-tile
 * start, finish, acquired and error notifications, activity-description changes, and run lifecycle
 * signals.
 */
using RENDARIO.Applications.Tiling.Interfaces;
using System;

namespace Rendario.TileAcquisition.ServiceClient
{
  public interface ITileAcquisitionEvents
  {
    event EventHandler<StateChangedEventArgs> TileAcquisitionStateChanged;
    event EventHandler<TileStartEventArgs> TileStart;
    event EventHandler<TileFinishEventArgs> TileFinish;
    event EventHandler<TileAcquiredEventArgs> TileAcquired;
    event EventHandler<TileErrorEventArgs> TileError;
    event EventHandler<ActivityDescriptionChangedEventArgs> CurrentActivityDescriptionChanged;
    event EventHandler Started;
    event EventHandler Stopped;
    event EventHandler Completed;
    event EventHandler ServiceFinished;
  }
}
