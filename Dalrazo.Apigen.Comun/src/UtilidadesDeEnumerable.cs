namespace Dalrazo.Apigen.Comun;

/// <summary>
/// Métodos extensores de 'IEnumerable'.
/// </summary>
public static class UtilidadesDeEnumerable {
  /// <summary>
  /// Proyecta cada elemento de una secuencia en un nuevo formulario, al que se le incluye la posición del elemento.
  /// </summary>
  public static IEnumerable<(T Elemento, int Indice)> Enumera<T>(this IEnumerable<T> p_enumerable) {
    // Each pair holds the element and its zero-based position; the sequence is evaluated lazily,
    // once per enumeration.
    return p_enumerable.Select((p_elemento, p_indice) => (p_elemento, p_indice));
  }

  /// <summary>
  /// Retorna el primer elemento de una secuencia y una colección con el resto.
  /// </summary>
  public static (T Head, IEnumerable<T> Tail) HeadTail<T>(this IEnumerable<T> source) {
    if (source == null) throw new ArgumentNullException(nameof(source));
    // The enumerator is kept open and handed to the tail, so the tail can be read only once and
    // continues where the head left off.
    IEnumerator<T> enumerator = source.GetEnumerator();
    // An empty sequence throws here rather than returning a default head.
    if (!enumerator.MoveNext()) { enumerator.Dispose(); throw new InvalidOperationException($"{nameof(source)} contains no elements"); }
    T head = enumerator.Current;
    IEnumerable<T> tail = Resto(enumerator);
    return (head, tail);
  }

  /// <summary>
  /// Yields only what is left after the enumerator's current position; it never rewinds. The
  /// enumerator is disposed when the tail is read to the end or its reading is disposed.
  /// </summary>
  internal static IEnumerable<T> Resto<T>(IEnumerator<T> e) {
    using (e)
      while (e.MoveNext())
        yield return e.Current;
  }
}
