/*
 * Turns duplex service callbacks about a tile acquisition run into ordinary .NET events. The
 * constructor builds a TileAcquisitionServiceClient over a net.tcp binding and registers this
 * object as the callback instance, so the service's calls arrive at the On* methods. Each On*
 * method reads the matching delegate field once. If any handler is attached, it builds an
 * event-args object from the callback arguments and invokes the handlers with this proxy as
 * sender. Subscribers attach through event accessors that update those same fields with a
 * lock-free compare-and-swap loop, so adding, removing and raising can happen on different
 * threads. Commands to the service go through the Outbound property.
 */
using Rendario.TileAcquisition.ServiceInterfaces;
using RENDARIO.Applications.Tiling.Interfaces;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Rendario.TileAcquisition.ServiceClient
{
  /// <summary>
  /// One instance is both the subscriber-facing event source and the callback object of the duplex
  /// channel, so the events raised are exactly the callbacks this channel receives.
  /// </summary>
  public class TileAcquisitionServiceProxy : ITileAcquisitionEvents, ITileAcquisitionServiceCallback
  {
    /// <summary>
    /// Backing field for TileAcquisitionStateChanged; null means no subscribers. In this class it
    /// is written only by the accessors below through CompareExchange, and
    /// OnTileAcquisitionStateChanged reads it once per raise.
    /// </summary>
    EventHandler<StateChangedEventArgs> stateChanged;
    public event EventHandler<StateChangedEventArgs> TileAcquisitionStateChanged
    {
      // Lock-free add: take a snapshot of the field, build a combined delegate from it, and
      // publish that only if the field still holds the snapshot. A plain read-modify-write could
      // lose a handler when two threads subscribe at once.
      add
      {
        EventHandler<StateChangedEventArgs> OriginalEventHandler = this.stateChanged;
        EventHandler<StateChangedEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          // Delegate.Combine with a null snapshot returns value itself, so the first subscriber
          // needs no special case; adding the same handler twice lists it twice, and it then runs
          // twice per raise.
          EventHandler<StateChangedEventArgs> NewEventHandler = (EventHandler<StateChangedEventArgs>)Delegate.Combine(WishedEventHandler, value);
          // CompareExchange returns what the field held before the call. If that equals the
          // snapshot, the swap took effect and the loop ends; otherwise another thread changed the
          // field, and the returned value becomes the next snapshot.
          OriginalEventHandler = Interlocked.CompareExchange(ref this.stateChanged, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      // Lock-free remove, using the same retry loop as add.
      remove
      {
        EventHandler<StateChangedEventArgs> OriginalEventHandler = this.stateChanged;
        EventHandler<StateChangedEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          // Delegate.Remove drops the last occurrence of value: with handlers A, B, A, removing A
          // leaves A, B. If value was never added, the snapshot comes back unchanged, and removing
          // the only handler yields null, which the raise methods treat as no subscribers.
          EventHandler<StateChangedEventArgs> NewEventHandler = (EventHandler<StateChangedEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.stateChanged, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for TileStart; its accessors use the same compare-and-swap pattern as
    /// TileAcquisitionStateChanged.
    /// </summary>
    EventHandler<TileStartEventArgs> tileStart;
    public event EventHandler<TileStartEventArgs> TileStart
    {
      add
      {
        EventHandler<TileStartEventArgs> OriginalEventHandler = this.tileStart;
        EventHandler<TileStartEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileStartEventArgs> NewEventHandler = (EventHandler<TileStartEventArgs>)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileStart, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler<TileStartEventArgs> OriginalEventHandler = this.tileStart;
        EventHandler<TileStartEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileStartEventArgs> NewEventHandler = (EventHandler<TileStartEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileStart, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for TileFinish, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler<TileFinishEventArgs> tileFinish;
    public event EventHandler<TileFinishEventArgs> TileFinish
    {
      add
      {
        EventHandler<TileFinishEventArgs> OriginalEventHandler = this.tileFinish;
        EventHandler<TileFinishEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileFinishEventArgs> NewEventHandler = (EventHandler<TileFinishEventArgs>)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileFinish, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler<TileFinishEventArgs> OriginalEventHandler = this.tileFinish;
        EventHandler<TileFinishEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileFinishEventArgs> NewEventHandler = (EventHandler<TileFinishEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileFinish, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for TileAcquired, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler<TileAcquiredEventArgs> tileAcquired;
    public event EventHandler<TileAcquiredEventArgs> TileAcquired
    {
      add
      {
        EventHandler<TileAcquiredEventArgs> OriginalEventHandler = this.tileAcquired;
        EventHandler<TileAcquiredEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileAcquiredEventArgs> NewEventHandler = (EventHandler<TileAcquiredEventArgs>)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileAcquired, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler<TileAcquiredEventArgs> OriginalEventHandler = this.tileAcquired;
        EventHandler<TileAcquiredEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileAcquiredEventArgs> NewEventHandler = (EventHandler<TileAcquiredEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileAcquired, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for TileError, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler<TileErrorEventArgs> tileError;
    public event EventHandler<TileErrorEventArgs> TileError
    {
      add
      {
        EventHandler<TileErrorEventArgs> OriginalEventHandler = this.tileError;
        EventHandler<TileErrorEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileErrorEventArgs> NewEventHandler = (EventHandler<TileErrorEventArgs>)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileError, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler<TileErrorEventArgs> OriginalEventHandler = this.tileError;
        EventHandler<TileErrorEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<TileErrorEventArgs> NewEventHandler = (EventHandler<TileErrorEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.tileError, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for CurrentActivityDescriptionChanged, managed by the same compare-and-swap
    /// accessors.
    /// </summary>
    EventHandler<ActivityDescriptionChangedEventArgs> currentActivityDescriptionChanged;
    public event EventHandler<ActivityDescriptionChangedEventArgs> CurrentActivityDescriptionChanged
    {
      add
      {
        EventHandler<ActivityDescriptionChangedEventArgs> OriginalEventHandler = this.currentActivityDescriptionChanged;
        EventHandler<ActivityDescriptionChangedEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<ActivityDescriptionChangedEventArgs> NewEventHandler = (EventHandler<ActivityDescriptionChangedEventArgs>)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.currentActivityDescriptionChanged, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler<ActivityDescriptionChangedEventArgs> OriginalEventHandler = this.currentActivityDescriptionChanged;
        EventHandler<ActivityDescriptionChangedEventArgs> WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler<ActivityDescriptionChangedEventArgs> NewEventHandler = (EventHandler<ActivityDescriptionChangedEventArgs>)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.currentActivityDescriptionChanged, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for Started. This and the next three fields hold plain EventHandler delegates,
    /// which are raised with EventArgs.Empty.
    /// </summary>
    EventHandler started;
    public event EventHandler Started
    {
      add
      {
        EventHandler OriginalEventHandler = this.started;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.started, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler OriginalEventHandler = this.started;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.started, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for Stopped, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler stopped;
    public event EventHandler Stopped
    {
      add
      {
        EventHandler OriginalEventHandler = this.stopped;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.stopped, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler OriginalEventHandler = this.stopped;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.stopped, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for Completed, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler completed;
    public event EventHandler Completed
    {
      add
      {
        EventHandler OriginalEventHandler = this.completed;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.completed, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler OriginalEventHandler = this.completed;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.completed, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Backing field for ServiceFinished, managed by the same compare-and-swap accessors.
    /// </summary>
    EventHandler serviceFinished;
    public event EventHandler ServiceFinished
    {
      add
      {
        EventHandler OriginalEventHandler = this.serviceFinished;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Combine(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.serviceFinished, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
      remove
      {
        EventHandler OriginalEventHandler = this.serviceFinished;
        EventHandler WishedEventHandler;
        do
        {
          WishedEventHandler = OriginalEventHandler;
          EventHandler NewEventHandler = (EventHandler)Delegate.Remove(WishedEventHandler, value);
          OriginalEventHandler = Interlocked.CompareExchange(ref this.serviceFinished, NewEventHandler, WishedEventHandler);
        }
        while (OriginalEventHandler != WishedEventHandler);
      }
    }

    /// <summary>
    /// Channel for sending commands such as Run, Stop, Pause, Resume and Finish to the service. It
    /// is assigned once in the constructor, and this class itself only exposes events.
    /// </summary>
    public TileAcquisitionServiceClient Outbound
    {
      get;
      private set;
    }

    /// <summary>
    /// remoteAddress must begin with the case-sensitive prefix net.tcp:, otherwise
    /// ArgumentException is thrown. A null address throws NullReferenceException from StartsWith
    /// before any channel object is created.
    /// </summary>
    public TileAcquisitionServiceProxy(string remoteAddress)
    {
      Binding b;
      // MaxReceivedMessageSize is raised to Int32.MaxValue, so large replies or callback messages
      // are not rejected by the binding's default size limit.
      if (remoteAddress.StartsWith("net.tcp:"))
        b = new NetTcpBinding()
        {
          MaxReceivedMessageSize = Int32.MaxValue
        };
      else
        throw new ArgumentException("Unsupported binding", "remoteAddress");
      // new InstanceContext(this) makes this proxy the callback object, so every callback the
      // service sends on this channel invokes an On* method of this same instance. The channel is
      // only constructed here, not opened.
      Outbound = new TileAcquisitionServiceClient(new InstanceContext(this), b, new EndpointAddress(remoteAddress));
      // Impersonation lets the service act as the caller's Windows identity for resources on its
      // own machine when Windows credentials are used.
      Outbound.ClientCredentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
      // Find returns null when the endpoint has no CallbackBehaviorAttribute, in which case the
      // object-graph limit is left at its default; otherwise the limit is raised so large callback
      // argument graphs can be deserialized.
      if (Outbound.Endpoint.Behaviors.Find<CallbackBehaviorAttribute>() != null)
        Outbound.Endpoint.Behaviors.Find<CallbackBehaviorAttribute>().MaxItemsInObjectGraph = Int32.MaxValue;
    }

    /// <summary>
    /// Copies Description and TileSetGuid into the event args. The field is read into a local once,
    /// so a concurrent remove that sets it to null between the check and the call cannot cause a
    /// NullReferenceException. Handlers run synchronously, and an exception from one skips the
    /// later handlers and propagates out of the callback.
    /// </summary>
    public void OnCurrentActivityDescriptionChanged(ActivityDescriptionArgs args)
    {
      var cadc = currentActivityDescriptionChanged;
      if (cadc != null)
        cadc(this, new ActivityDescriptionChangedEventArgs()
        {
          ActivityDescription = args.Description,
          TileSetGuid = args.TileSetGuid
        });
    }
    /// <summary>
    /// Forwards only NewState. args is dereferenced only when at least one handler is attached, so
    /// a null args with no subscribers passes silently, while with subscribers it throws.
    /// </summary>
    public void OnTileAcquisitionStateChanged(StateDescriptionArgs args)
    {
      var tasc = stateChanged;
      if (tasc != null)
        tasc(this, new StateChangedEventArgs()
        {
          NewState = args.NewState
        });
    }

    /// <summary>
    /// Copies Column, Row and TileSetGuid unchanged; no range check is made on the tile position.
    /// </summary>
    public void OnTileStart(TileStartArgs args)
    {
      var ts = tileStart;
      if (ts != null)
        ts(this, new TileStartEventArgs()
        {
          Column = args.Column,
          Row = args.Row,
          TileSetGuid = args.TileSetGuid
        });
    }

    /// <summary>
    /// Same shape as OnTileStart, copying Column, Row and TileSetGuid into TileFinishEventArgs.
    /// </summary>
    public void OnTileFinish(TileFinishArgs args)
    {
      var tf = tileFinish;
      if (tf != null)
        tf(this, new TileFinishEventArgs()
        {
          Column = args.Column,
          Row = args.Row,
          TileSetGuid = args.TileSetGuid
        });
    }

    /// <summary>
    /// Copies Column, Row, ChannelIndex, Filename and TileSetGuid as received; none of them is
    /// validated here.
    /// </summary>
    public void OnTileAcquired(TileAcquiredArgs args)
    {
      var ta = tileAcquired;
      if (ta != null)
        ta(this, new TileAcquiredEventArgs()
        {
          Column = args.Column,
          Row = args.Row,
          ChannelIndex = args.ChannelIndex,
          Filename = args.Filename,
          TileSetGuid = args.TileSetGuid
        });
    }

    /// <summary>
    /// The exception object from the callback is handed to subscribers as a value; it is not thrown
    /// here.
    /// </summary>
    public void OnTileError(TileErrorArgs args)
    {
      var te = tileError;
      if (te != null)
        te(this, new TileErrorEventArgs()
        {
          Exception = args.Exception,
          TileSetGuid = args.TileSetGuid
        });
    }

    /// <summary>
    /// This and the following parameterless callbacks use the same read-once-then-invoke pattern,
    /// passing EventArgs.Empty.
    /// </summary>
    public void OnStarted()
    {
      var s = started;
      if (s != null)
        s(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises Stopped when the service reports that the run stopped.
    /// </summary>
    public void OnStopped()
    {
      var s = stopped;
      if (s != null)
        s(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises Completed when the service reports completion.
    /// </summary>
    public void OnCompleted()
    {
      var c = completed;
      if (c != null)
        c(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises ServiceFinished when the service calls back with that notification.
    /// </summary>
    public void OnServiceFinished()
    {
      var sf = serviceFinished;
      if (sf != null)
        sf(this, EventArgs.Empty);
    }

  }
}
