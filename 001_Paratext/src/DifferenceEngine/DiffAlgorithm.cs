/*
 * Declares the sequence interface the difference engine reads and the per-item state it keeps.
 * DiffStateList creates a DiffState lazily for each requested destination index and stores it in a
 * hashtable.
 */
using System;
using System.Collections;

namespace DifferenceEngine
{
  /// <summary>
  /// The public interface of the DifferenceEngine accepts objects of
  /// this interface to stand for the sequential content objects being
  /// differenced.  Internally the engine is able to differentiate any
  /// object.
  /// </summary>
  public interface IDiffList
  {
    /// <summary>
    /// Returns the number of items in the sequence for the engine.
    /// </summary>
    int Count();

    /// <summary>
    /// Returns the object in the sequence at the given zero based
    /// index.
    /// </summary>
    object GetByIndex(int index);
  }

  #region DiffState class 

  /// <summary>
  /// A DiffState object represents the state of the difference
  /// calculation at one point over the problem.
  /// </summary>
  class DiffState
  {
    /// <summary>
    /// Y starts at zero; the other fields keep their default null or zero values until the engine
    /// fills them.
    /// </summary>
    public DiffState()
    {
      this.Y = 0;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the H and V arrays with the original.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone();
    }

    /// <summary>
    /// Returns how many items from the destination sequence have been
    /// examined for difference.
    /// </summary>
    public int Y;
    public UInt32[] H;
    public short[] V;
    public int OperationCount;
    public int Se;
  }

  #endregion

  #region DiffStateList class 

  /// <summary>
  /// Responsible for managing the collection of DiffState objects for
  /// use by the model.  For a single instance of this class, the
  /// states are stored per index, or item in the destination sequence.
  /// </summary>
  class DiffStateList
  {
    private Hashtable _table;

    /// <summary>
    /// Constructs a new instance of the DiffStateList class that is
    /// large enough for the given number of destination items.
    /// </summary>
    public DiffStateList(int destCount)
    {
      // Initial capacity is a tenth of the destination count but at least 9: 50 items give 9 and
      // 500 give 50. The table grows beyond this as needed.
      int size = Math.Max(9, destCount / 10);
      _table = new System.Collections.Hashtable(size);
    }

    /// <summary>
    /// Returns the DiffState object for the given index.  Creates a new
    /// state if needed.
    /// </summary>
    public DiffState GetByIndex(int index)
    {
      // A missing key reads as null from a Hashtable, which triggers creation. The new state is
      // stored, so later calls for the same index return the same object.
      DiffState state = (DiffState)_table[index];
      if (state == null)
      {
        state = new DiffState();
        _table.Add(index, state);
      }

      return state;
    }
  }

  #endregion
}
