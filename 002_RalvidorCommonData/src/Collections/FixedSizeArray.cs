/*
 * Keeps the most recent `size` items in arrival order, dropping the oldest on overflow. For
 * example, with size 3, adding 1, 2, 3, 4 leaves 2, 3, 4. GetArray returns the items oldest first.
 * Max and Min use LINQ on a struct sequence, so they throw InvalidOperationException while the
 * collection is empty.
 */
namespace Ralvidor.CommonData.Collections
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class FixedSizeArray<T> where T : struct, IComparable, IComparable<T>
  {
    System.Collections.Generic.Queue<T> lastSignals = new System.Collections.Generic.Queue<T>();

    int size;

    public FixedSizeArray(int size)
    {
      this.size = size;
    }

    public void Add(T item)
    {
      if (this.lastSignals.Count >= size)
      {
        this.lastSignals.Dequeue();
      }
      this.lastSignals.Enqueue(item);
    }

    public void AddRange(IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        this.Add(item);
      }
    }

    public bool Full
    {
      get { return this.lastSignals.Count == this.size; }
    }

    public T[] GetArray()
    {
      return this.lastSignals.ToArray();
    }

    public T Max()
    {
      return this.lastSignals.Max();
    }

    public T Min()
    {
      return this.lastSignals.Min();
    }

    public int Count
    {
      get { return this.lastSignals.Count; }
    }

    public void Clear()
    {
      this.lastSignals.Clear();
    }
  }
}
