/*
 * Phases of a tile acquisition, reported by state events and state queries.
 */
namespace RENDARIO.Applications.Tiling.Interfaces
{
  public enum TileAcquisitionState
  {
    Idle,
    Running,
    Paused,
    Stopped,
    Completed
  }
}
