/*
 * How hard the difference engine works for its result. The callers use one level, Medium, which
 * gives a shortest edit script.
 */
namespace DifferenceEngine
{
  /// <summary>
  /// The effort level passed to DiffEngine.ProcessDiff.
  /// </summary>
  public enum DiffEngineLevel
  {
    Medium
  }
}
