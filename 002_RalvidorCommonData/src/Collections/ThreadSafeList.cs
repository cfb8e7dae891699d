/*
 * A ConcurrentBag with a Clear that takes items out one at a time until the bag is observed empty.
 */
namespace Ralvidor.CommonData.Collections
{
  using System.Collections.Concurrent;
  using System.Linq;

  public class ThreadSafeList<T> : ConcurrentBag<T>
  {
    public void Clear()
    {
      while (!this.IsEmpty)
      {
        T result = this.FirstOrDefault();
        this.TryTake(out result);
      }
    }
  }
}
