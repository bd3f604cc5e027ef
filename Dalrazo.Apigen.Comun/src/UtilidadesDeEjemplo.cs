/*
 * Turns OpenAPI example values (IOpenApiAny) into several forms for code generation: plain text,
 * CLR objects, C# literals, quoted literals, JSON text and C# expressions that build the value.
 * Each converter is a type switch over the concrete OpenAPI value kinds and throws
 * NotSupportedException for any kind it does not list. ComoObjeto is the base of the others:
 * arrays and objects are first turned into CLR arrays and dictionaries and then serialized with
 * System.Text.Json. Quoted C# strings go through EscaparLiteralDeCadena, and ComoCodigo uses the
 * two array helpers to walk nested array types. Everything is static and holds no state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.OpenApi.Any;
using Dalrazo.Apigen.Comun.Modelos;
using static Dalrazo.Apigen.Comun.UtilidadesDeCadena;
using static Dalrazo.Apigen.Comun.UtilidadesDeTipo;

namespace Dalrazo.Apigen.Comun;

public static class UtilidadesDeEjemplo
{
    /// <summary>
    /// Gives display text. Scalars use Convert.ToString with no culture, so numbers follow the
    /// current culture, unlike the invariant-culture converters below. Arrays and objects come back
    /// as compact JSON text.
    /// </summary>
    public static string ComoTexto(this IOpenApiAny p_valor)
    {
        return p_valor switch
        {
            null or OpenApiNull => null,
            OpenApiBoolean tipado => Convert.ToString(tipado.Value),
            OpenApiByte tipado => Convert.ToString(tipado.Value),
            OpenApiInteger tipado => Convert.ToString(tipado.Value),
            OpenApiLong tipado => Convert.ToString(tipado.Value),
            OpenApiFloat tipado => Convert.ToString(tipado.Value),
            OpenApiDouble tipado => Convert.ToString(tipado.Value),
            OpenApiString tipado => Convert.ToString(tipado.Value),
            OpenApiPassword tipado => Convert.ToString(tipado.Value),
            OpenApiDate tipado => tipado.Value.ToString("yyyy-MM-dd"),
            OpenApiDateTime tipado => tipado.Value.ToString("yyyy-MM-ddTHH:mm:ss"),
            OpenApiArray tipado => JsonSerializer.Serialize(tipado.ComoObjeto()),
            OpenApiObject tipado => JsonSerializer.Serialize(tipado.ComoObjeto()),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Unwraps a value into plain CLR data so it can be serialized. Arrays become object[] and
    /// objects become Dictionary&lt;string, object&gt;, built recursively, so a nested example
    /// becomes a tree of arrays and dictionaries. ComoTexto, ComoLiteralOpenApi and ComoJsonString
    /// rely on this for their array and object branches.
    /// </summary>
    public static object ComoObjeto(this IOpenApiAny p_valor)
    {
        return p_valor switch
        {
            null or OpenApiNull => null,
            OpenApiBoolean tipado => tipado.Value,
            OpenApiByte tipado => tipado.Value,
            OpenApiInteger tipado => tipado.Value,
            OpenApiLong tipado => tipado.Value,
            OpenApiFloat tipado => tipado.Value,
            OpenApiDouble tipado => tipado.Value,
            OpenApiString tipado => tipado.Value,
            OpenApiDate tipado => tipado.Value,
            OpenApiDateTime tipado => tipado.Value,
            OpenApiArray tipado => tipado.Select(p => p.ComoObjeto()).ToArray(),
            OpenApiObject tipado => tipado.ToDictionary(p => p.Key, p => p.Value.ComoObjeto()),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Produces a C# literal for a scalar. Long, float and double get L, f and d suffixes so the
    /// literal keeps its type; dates, which have no literal, become quoted text. Arrays and objects
    /// are not handled and throw.
    /// </summary>
    public static string ComoLiteral(this IOpenApiAny p_valor)
    {
        return p_valor switch
        {
            null or OpenApiNull => null,
            OpenApiBoolean tipado => tipado.Value ? "true" : "false",
            OpenApiByte tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiInteger tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiLong tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "L",
            OpenApiFloat tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "f",
            OpenApiDouble tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "d",
            OpenApiString tipado => "\"" + EscaparLiteralDeCadena(Convert.ToString(tipado.Value)) + "\"",
            OpenApiDate tipado => "\"" + tipado.Value.ToString("yyyy-MM-dd") + "\"",
            OpenApiDateTime tipado => "\"" + tipado.Value.ToString("yyyy-MM-ddTHH:mm:ss") + "\"",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Same as ComoLiteral for scalars, but arrays and objects become a quoted C# string holding
    /// their JSON. For example the object {"a":1} serializes to {"a":1}, its quotes are escaped,
    /// and the result is "{\"a\":1}" with surrounding quotes.
    /// </summary>
    public static string ComoLiteralOpenApi(this IOpenApiAny p_valor)
    {
        return p_valor switch
        {
            null or OpenApiNull => null,
            OpenApiBoolean tipado => tipado.Value ? "true" : "false",
            OpenApiByte tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiInteger tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiLong tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "L",
            OpenApiFloat tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "f",
            OpenApiDouble tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "d",
            OpenApiString tipado => "\"" + EscaparLiteralDeCadena(Convert.ToString(tipado.Value, CultureInfo.InvariantCulture)) + "\"",
            OpenApiDate tipado => "\"" + tipado.Value.ToString("yyyy-MM-dd") + "\"",
            OpenApiDateTime tipado => "\"" + tipado.Value.ToString("yyyy-MM-ddTHH:mm:ss") + "\"",
            OpenApiArray tipado => "\"" + EscaparLiteralDeCadena(JsonSerializer.Serialize(tipado.ComoObjeto())) + "\"",
            OpenApiObject tipado => "\"" + EscaparLiteralDeCadena(JsonSerializer.Serialize(tipado.ComoObjeto())) + "\"",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Produces JSON text. A C# null gives a C# null, but OpenApiNull gives the JSON token null.
    /// Numbers use the invariant culture so a decimal comma never appears; strings are escaped as
    /// JSON, keeping letters outside ASCII as they are.
    /// </summary>
    public static string ComoJsonString(this IOpenApiAny p_valor)
    {
        return p_valor switch
        {
            null => null,
            OpenApiNull => "null",
            OpenApiBoolean tipado => tipado.Value ? "true" : "false",
            OpenApiByte tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiInteger tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiLong tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiFloat tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiDouble tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiString tipado => JsonSerializer.Serialize(tipado.Value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }),
            OpenApiDate tipado => "\"" + tipado.Value.ToString("yyyy-MM-dd") + "\"",
            OpenApiDateTime tipado => "\"" + tipado.Value.ToString("yyyy-MM-ddTHH:mm:ss") + "\"",
            OpenApiArray tipado => JsonSerializer.Serialize(tipado.ComoObjeto()),
            OpenApiObject tipado => JsonSerializer.Serialize(tipado.ComoObjeto()),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Builds a C# expression that creates the value, using p_tipo to choose suffixes and type
    /// names. Booleans become true or false. With a type named decimal or decimal?, a double 2.5
    /// becomes 2.5m instead of 2.5d. Dates become DateTime constructor calls, so a date-time loses
    /// any fraction of a second.
    /// </summary>
    public static string ComoCodigo(this IOpenApiAny p_valor, ITipo p_tipo, Configuracion p_configuracion)
    {
        return p_valor switch
        {
            null => null,
            OpenApiNull => "null",
            OpenApiBoolean tipado => tipado.Value.ToString().ToLower(),
            OpenApiByte tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiInteger tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture),
            OpenApiLong tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "L",
            OpenApiFloat tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + "f",
            OpenApiDouble tipado => Convert.ToString(tipado.Value, CultureInfo.InvariantCulture) + (p_tipo.Nombre == "decimal" || p_tipo.Nombre == "decimal?" ? "m" : "d"),
            OpenApiString tipado => "\"" + EscaparLiteralDeCadena(tipado.Value) + "\"",
            OpenApiPassword tipado => "\"" + EscaparLiteralDeCadena(tipado.Value) + "\"",
            OpenApiDate tipado => $"new DateTime({tipado.Value.Year},{tipado.Value.Month},{tipado.Value.Day})",
            OpenApiDateTime tipado => $"new DateTime({tipado.Value.Year},{tipado.Value.Month},{tipado.Value.Day},{tipado.Value.Hour},{tipado.Value.Minute},{tipado.Value.Second})",
            OpenApiArray tipado => $"new {DameSubElementoDeArray(p_tipo as Modelos.Array).NombreDePropiedad(p_configuracion)}{String.Concat(Enumerable.Repeat("[]", DameDimensionesDeArray(p_tipo as Modelos.Array)))}" +
                $"{{{String.Join(", ", tipado.Select(e => e.ComoCodigo((p_tipo as Modelos.Array).Elemento, p_configuracion)))}}}",
            OpenApiObject tipado => $"new {p_tipo.NombreDePropiedad(p_configuracion)}(){{{String.Join(", ", tipado.Select(k => k.Key.NombreDePropiedad() + " = " + k.Value.ComoCodigo((p_tipo as IClase).Propiedades.First(p => p.NombreSinFormato == k.Key).Tipo, p_configuracion)))}}}",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Escapes text for use inside a C# double-quoted string; callers add the quotes.
    /// </summary>
    internal static string EscaparLiteralDeCadena(string p_texto)
    {
        // A null string yields empty text, so a null string value renders as "" rather than
        // failing.
        if (p_texto == null) return "";
        // The buffer starts at the input length and grows when an escape adds characters.
        var sb = new StringBuilder(p_texto.Length);
        foreach (var c in p_texto)
        {
            switch (c)
            {
                case '\\': sb.Append("\\\\"); break;
                case '"': sb.Append("\\\""); break;
                case '\r': sb.Append("\\r"); break;
                case '\n': sb.Append("\\n"); break;
                case '\t': sb.Append("\\t"); break;
                case '\0': sb.Append("\\0"); break;
                default:
                    if (char.IsControl(c) || c == '\u2028' || c == '\u2029')
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else
                        sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Follows Elemento through nested array types until it reaches a type that is not an array,
    /// and returns that innermost element type.
    /// </summary>
    private static ITipo DameSubElementoDeArray(Modelos.Array array)
    {
        var subArray = array.Elemento as Modelos.Array;
        return subArray != null ? DameSubElementoDeArray(subArray) : array.Elemento;
    }

    /// <summary>
    /// Counts the nesting depth, one per array level. For an array of arrays of int it returns 2,
    /// since the inner call returns 1 and the outer call adds 1.
    /// </summary>
    private static int DameDimensionesDeArray(Modelos.Array array)
    {
        var subArray = array.Elemento as Modelos.Array;
        return subArray != null ? DameDimensionesDeArray(subArray) + 1 : 1;
    }
}
