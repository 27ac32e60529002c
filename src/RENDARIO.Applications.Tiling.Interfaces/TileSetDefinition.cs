/*
 * Data contract passed to Run: a grid of Columns by Rows tiles, each imaged in Channels channels,
 * under one Guid.
 */
using System;
using System.Runtime.Serialization;

namespace RENDARIO.Applications.Tiling.Interfaces
{
  [DataContract]
  public class TileSetDefinition
  {
    [DataMember]
    public Guid TileSetGuid { get; set; }
    [DataMember]
    public int Columns { get; set; }
    [DataMember]
    public int Rows { get; set; }
    [DataMember]
    public int Channels { get; set; }
  }
}
