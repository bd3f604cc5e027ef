using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.Comun;

/// <summary>
/// Métodos extensores de tipos.
/// </summary>
public static class UtilidadesDeTipo {
  /// <summary>
  /// Consulta si el tipo es void.
  /// </summary>
  /// <param name="p_tipo">El tipo a consultar.</param>
  /// <returns>Si el tipo es void.</returns>
  public static bool EsVoid(this ITipo p_tipo) {
    // Relies on the ITipo equality implementation; a different instance representing void counts
    // only if Equals recognises it.
    return p_tipo.Equals(TipoEstandar.Void);
  }

  /// <summary>
  /// Obtiene el nombre cualificado de la propiedad.
  /// </summary>
  /// <param name="p_tipo">El tipo de la propiedad.</param>
  /// <param name="p_configuracion">La configuración.</param>
  /// <returns>El nombre cualificado de la propiedad.</returns>
  public static string NombreCualificadoDePropiedad(this ITipo p_tipo, Configuracion p_configuracion) {
    // A non-nullable type never gets a '?'.
    if (!p_tipo.Nullable) return p_tipo.NombreCualificado;
    // With nullable references off, '?' is added only to types that cannot hold null (value
    // types), so reference types stay unmarked; with it on, every nullable type gets '?'.
    if (p_configuracion.NullableEnabled || !TipoAceptaNull(p_tipo)) return p_tipo.NombreCualificado + '?';
    return p_tipo.NombreCualificado;
  }

  /// <summary>
  /// Obtiene el nombre de la propiedad.
  /// </summary>
  /// <param name="p_tipo">El tipo de la propiedad.</param>
  /// <param name="p_configuracion">La configuración.</param>
  /// <returns>El nombre de la propiedad.</returns>
  public static string NombreDePropiedad(this ITipo p_tipo, Configuracion p_configuracion) {
    if (!p_tipo.Nullable) return p_tipo.Nombre;
    // Same rule as the qualified variant, but applied to the short name.
    if (p_configuracion.NullableEnabled || !TipoAceptaNull(p_tipo)) return p_tipo.Nombre + '?';
    return p_tipo.Nombre;
  }

  /// <summary>
  /// Consulta si el tipo acepta el valor "null".
  /// </summary>
  /// <param name="p_tipo">El tipo</param>
  /// <returns>Si acepta el tipo "null"</returns>
  public static bool TipoAceptaNull(ITipo p_tipo) {
    // Classes accept null directly; mapped types accept it when their destination type does,
    // checked recursively.
    if (p_tipo is IClase or ClaseEstandar) return true;
    if (p_tipo is ITipoEntradaMapeable v_de && TipoAceptaNull(v_de.TipoDestino)) return true;
    if (p_tipo is ITipoSalidaMapeable v_a && TipoAceptaNull(v_a.TipoDestino)) return true;
    return false;
  }
}
