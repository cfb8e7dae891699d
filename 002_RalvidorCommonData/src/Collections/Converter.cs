/*
 * Turns an enumerator into a lazily evaluated sequence. Iterating it advances the given
 * enumerator, so the sequence can be consumed only once.
 */
namespace Ralvidor.CommonData.Collections
{
  using System.Collections.Generic;

  public static class Converter
  {
    public static IEnumerable<T> ToIEnumerable<T>(this IEnumerator<T> enumerator)
    {
      while (enumerator.MoveNext())
      {
        yield return enumerator.Current;
      }
    }
  }
}
