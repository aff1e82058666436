/*
 * What a span of the difference report says about its items: kept, replaced one for one, removed
 * from the source, or added in the destination.
 */
namespace DifferenceEngine
{
  /// <summary>
  /// The kind of a DiffResultSpan.
  /// </summary>
  public enum DiffResultSpanStatus
  {
    NoChange,
    Replace,
    DeleteSource,
    AddDestination
  }
}
