/*
 * Data contracts carried by the one-way callback operations, one for each callback that takes an
 * argument. They mirror the event argument types field for field, with two differences:
 * ActivityDescriptionArgs calls its text Description rather than ActivityDescription, and
 * StateDescriptionArgs carries only the new state, with no TileSetGuid.
 */
using RENDARIO.Applications.Tiling.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Rendario.TileAcquisition.ServiceInterfaces
{
  [DataContract]
  public class ActivityDescriptionArgs
  {
    [DataMember]
    public string Description { get; set; }
    [DataMember]
    public Guid TileSetGuid { get; set; }
  }

  [DataContract]
  public class StateDescriptionArgs
  {
    [DataMember]
    public TileAcquisitionState NewState { get; set; }
  }

  [DataContract]
  public class TileStartArgs
  {
    [DataMember]
    public int Column { get; set; }
    [DataMember]
    public int Row { get; set; }
    [DataMember]
    public Guid TileSetGuid { get; set; }
  }

  [DataContract]
  public class TileFinishArgs
  {
    [DataMember]
    public int Column { get; set; }
    [DataMember]
    public int Row { get; set; }
    [DataMember]
    public Guid TileSetGuid { get; set; }
  }

  [DataContract]
  public class TileAcquiredArgs
  {
    [DataMember]
    public int Column { get; set; }
    [DataMember]
    public int Row { get; set; }
    [DataMember]
    public int ChannelIndex { get; set; }
    [DataMember]
    public string Filename { get; set; }
    [DataMember]
    public Guid TileSetGuid { get; set; }
  }

  [DataContract]
  public class TileErrorArgs
  {
    /// <summary>
    /// The exception travels as a data member; the stub sends a plain Exception that holds only the
    /// original message.
    /// </summary>
    [DataMember]
    public Exception Exception { get; set; }
    [DataMember]
    public Guid TileSetGuid { get; set; }
  }
}
