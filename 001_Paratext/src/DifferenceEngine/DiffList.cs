/*
 * Adapts a generic List to IDiffList so the difference engine can read it by count and index. The
 * wrapper holds a reference to the list itself, so later changes to the list are visible to the
 * engine.
 */
using System.Collections.Generic;

namespace DifferenceEngine
{
#region IDiffList wrapper classes

  /// <summary>
  /// This class wraps a List{} generic as an DifferenceEngine.IDiffList.
  /// </summary>
  public class DiffList<T> : DifferenceEngine.IDiffList
  {
    public DiffList(System.Collections.Generic.List<T> list)
    {
      _list = list;
    }

    /// <summary>
    /// Returns the Count property of the underlying List{}
    /// </summary>
    public int Count()
    {
      return _list.Count;
    }

    /// <summary>
    /// Returns the List{} item at the given index for use by the
    /// DifferenceEngine.
    /// </summary>
    public object GetByIndex(int index)
    {
      return _list[index];
    }

    private System.Collections.Generic.List<T> _list;
  }

  #endregion
}
