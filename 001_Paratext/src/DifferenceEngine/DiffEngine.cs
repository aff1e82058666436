/*
 * The difference engine: finds a shortest edit script between a source and a destination sequence
 * (items are the same when Equals says so) by the greedy search over diagonals, then reports it as
 * spans. Search step d (the number of removals and additions so far) is kept as a DiffState: for
 * each diagonal k = x - y reached, how far along the source it got (H) and whether its last step
 * removed a source item or added a destination item (V). The states are walked back from the end
 * to give the script. Between two runs of kept items, the removed and added items are reported as
 * one Replace span as long as both sides last, followed by the DeleteSource or AddDestination span
 * of what is left over on the longer side.
 */
using System;
using System.Collections.Generic;

namespace DifferenceEngine
{
  /// <summary>
  /// Compares two IDiffLists; DiffReport gives the result of the last ProcessDiff.
  /// </summary>
  public class DiffEngine
  {
    private const short Added = 0;
    private const short Removed = 1;

    private List<DiffResultSpan> report = new List<DiffResultSpan>();

    /// <summary>
    /// Compares the source with the destination. Medium, the one level, gives a shortest script.
    /// </summary>
    public void ProcessDiff(IDiffList source, IDiffList destination, DiffEngineLevel level)
    {
      int n = source.Count();
      int m = destination.Count();
      DiffStateList states = new DiffStateList(m);
      int d = 0;
      for (; ; d++)
      {
        DiffState state = states.GetByIndex(d);
        DiffState previous = d > 0 ? states.GetByIndex(d - 1) : null;
        state.OperationCount = d;
        state.H = new UInt32[2 * d + 1];
        state.V = new short[2 * d + 1];
        bool reachedEnd = false;
        for (int k = -d; k <= d; k += 2)
        {
          int x;
          if (d == 0)
            x = 0;
          else if (k == -d || (k != d && previous.H[k - 1 + d - 1] < previous.H[k + 1 + d - 1]))
          {
            // Down from diagonal k + 1: one destination item added.
            x = (int)previous.H[k + 1 + d - 1];
            state.V[k + d] = Added;
          }
          else
          {
            // Right from diagonal k - 1: one source item removed.
            x = (int)previous.H[k - 1 + d - 1] + 1;
            state.V[k + d] = Removed;
          }
          int y = x - k;
          while (x < n && y < m && Equals(source.GetByIndex(x), destination.GetByIndex(y)))
          {
            x++;
            y++;
          }
          state.H[k + d] = (UInt32)x;
          state.Y = Math.Max(state.Y, Math.Min(y, m));
          if (x >= n && y >= m)
          {
            state.Se = k;
            reachedEnd = true;
            break;
          }
        }
        if (reachedEnd)
          break;
      }

      report = BuildReport(Script(states, d, n, m));
    }

    /// <summary>
    /// The spans of the last comparison, in order.
    /// </summary>
    public List<DiffResultSpan> DiffReport()
    {
      return report;
    }

    /// <summary>
    /// Walks the states back from the end and gives the script in order, one entry a step: the
    /// source and destination index of a kept pair, or -1 on the side that has no item for a
    /// removed or an added item.
    /// </summary>
    private static List<KeyValuePair<int, int>> Script(DiffStateList states, int last, int n, int m)
    {
      List<KeyValuePair<int, int>> steps = new List<KeyValuePair<int, int>>();
      int x = n;
      int y = m;
      int k = states.GetByIndex(last).Se;
      for (int d = last; d >= 0; d--)
      {
        DiffState state = states.GetByIndex(d);
        int startX = 0;
        int startY = 0;
        if (d > 0)
        {
          DiffState previous = states.GetByIndex(d - 1);
          int previousK = state.V[k + d] == Added ? k + 1 : k - 1;
          int previousX = (int)previous.H[previousK + d - 1];
          int previousY = previousX - previousK;
          startX = state.V[k + d] == Added ? previousX : previousX + 1;
          startY = state.V[k + d] == Added ? previousY + 1 : previousY;
          // Kept items of the run after the step, last first.
          while (x > startX)
            steps.Add(new KeyValuePair<int, int>(--x, --y));
          if (state.V[k + d] == Added)
            steps.Add(new KeyValuePair<int, int>(-1, --y));
          else
            steps.Add(new KeyValuePair<int, int>(--x, -1));
          k = previousK;
        }
        else
        {
          while (x > 0)
            steps.Add(new KeyValuePair<int, int>(--x, --y));
        }
      }
      steps.Reverse();
      return steps;
    }

    /// <summary>
    /// Groups the steps into spans: runs of kept pairs, and between them the removed and added
    /// items as a Replace of the shorter side's count, then the rest of the longer side.
    /// </summary>
    private static List<DiffResultSpan> BuildReport(List<KeyValuePair<int, int>> steps)
    {
      List<DiffResultSpan> spans = new List<DiffResultSpan>();
      int x = 0;
      int y = 0;
      int i = 0;
      while (i < steps.Count)
      {
        int start = i;
        if (steps[i].Key >= 0 && steps[i].Value >= 0)
        {
          while (i < steps.Count && steps[i].Key >= 0 && steps[i].Value >= 0)
            i++;
          spans.Add(new DiffResultSpan(DiffResultSpanStatus.NoChange, x, y, i - start));
          x += i - start;
          y += i - start;
          continue;
        }
        int removed = 0;
        int added = 0;
        for (; i < steps.Count && (steps[i].Key < 0 || steps[i].Value < 0); i++)
        {
          if (steps[i].Key >= 0)
            removed++;
          else
            added++;
        }
        int replaced = Math.Min(removed, added);
        if (replaced > 0)
          spans.Add(new DiffResultSpan(DiffResultSpanStatus.Replace, x, y, replaced));
        if (removed > replaced)
          spans.Add(new DiffResultSpan(DiffResultSpanStatus.DeleteSource, x + replaced, y + replaced, removed - replaced));
        if (added > replaced)
          spans.Add(new DiffResultSpan(DiffResultSpanStatus.AddDestination, x + replaced, y + replaced, added - replaced));
        x += removed;
        y += added;
      }
      return spans;
    }
  }
}
