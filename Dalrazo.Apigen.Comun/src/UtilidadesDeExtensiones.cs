using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Interfaces;

namespace Dalrazo.Apigen.Comun;

/// <summary>
/// Métodos útiles de extensiones.
/// </summary>
public static class UtilidadesDeExtensiones {
  /// <summary>
  /// Obtiene la definición de tipo de una extensión.
  /// </summary>
  /// <param name="p_extensiones">La definición de las extensiones.</param>
  /// <param name="p_nombre">El nombre de la extensión a retornar.</param>
  /// <typeparam name="T">El tipo de la definición de la extensión</typeparam>
  /// <returns>La extensión.</returns>
  public static T? DameTipo<T>(this IDictionary<string, IOpenApiExtension> p_extensiones, string p_nombre) {
    // A missing name yields the type's default (null for references) instead of throwing.
    if (!p_extensiones.TryGetValue(p_nombre, out IOpenApiExtension? v_valor)) return default;
    // An extension present under the name but of another type is treated the same as a missing
    // one.
    if (v_valor is T v_retorno) return v_retorno;
    return default;
  }

  /// <summary>
  /// Obtiene el valor de una extensión.
  /// </summary>
  /// <param name="p_extensiones">La definición de las extensiones.</param>
  /// <param name="p_nombre">El nombre de la extensión a retornar.</param>
  /// <typeparam name="T">El tipo de la definición de la extensión</typeparam>
  /// <returns>La extensión.</returns>
  public static T? DameValor<T>(this IDictionary<string, IOpenApiExtension> p_extensiones, string p_nombre) {
    if (!p_extensiones.TryGetValue(p_nombre, out IOpenApiExtension? v_valor)) return default;
    // Only an OpenApiPrimitive of exactly T matches; a value parsed as another primitive type,
    // such as an integer asked for as a long, returns the default.
    if (v_valor is OpenApiPrimitive<T> v_retorno) return v_retorno.Value;
    return default;
  }

  /// <summary>
  /// Obtiene el valor de una extensión.
  /// </summary>
  /// <param name="p_extensiones">La definición de las extensiones.</param>
  /// <param name="p_nombre">El nombre de la extensión a retornar.</param>
  /// <param name="p_predeterminado">El valor por defecto.</param>
  /// <typeparam name="T">El tipo de la definición de la extensión</typeparam>
  /// <returns>La extensión.</returns>
  public static T? DameValor<T>(this IDictionary<string, IOpenApiExtension> p_extensiones, string p_nombre, T? p_predeterminado) {
    // Both a missing extension and one of another primitive type fall back to the caller's value;
    // with bool and false, "x-oculta" is off unless written as a true boolean.
    if (!p_extensiones.TryGetValue(p_nombre, out IOpenApiExtension? v_valor)) return p_predeterminado;
    if (v_valor is OpenApiPrimitive<T> v_retorno) return v_retorno.Value;
    return p_predeterminado;
  }
}
