/*
 * One span of the difference report: a status, where it starts in the source and in the
 * destination, and how many items it covers. A Replace span covers the same number of items on
 * both sides. The length can be grown in place, as callers do when they join spans.
 */
namespace DifferenceEngine
{
  /// <summary>
  /// A run of items of the source and the destination that the engine reports together.
  /// </summary>
  public class DiffResultSpan
  {
    public DiffResultSpan(DiffResultSpanStatus status, int sourceIndex, int destIndex, int length)
    {
      Status = status;
      SourceIndex = sourceIndex;
      DestIndex = destIndex;
      Length = length;
    }

    public DiffResultSpanStatus Status { get; private set; }

    /// <summary>
    /// Index of the first source item; for AddDestination, the source index the items go before.
    /// </summary>
    public int SourceIndex { get; private set; }

    /// <summary>
    /// Index of the first destination item; for DeleteSource, the destination index the removed
    /// items stood before.
    /// </summary>
    public int DestIndex { get; private set; }

    public int Length { get; private set; }

    /// <summary>
    /// Lengthens the span by the given number of items on each side it covers.
    /// </summary>
    public void AddLength(int i)
    {
      Length += i;
    }
  }
}
