/*
 * Represents one media type of an action's response. The constructor maps that media type's schema
 * to a type, named from the response's default root and the suffix "Respuesta". The Tipo property
 * returns that type in its read-only form.
 */
using Microsoft.OpenApi.Models;
using static Dalrazo.Apigen.Comun.UtilidadesDeCadena;
using static Dalrazo.Apigen.Comun.UtilidadesDeEjemplo;
using static Dalrazo.Apigen.Comun.Modelos.ClaseEstandar;

using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]

public class FormatoDeRespuestaDeAccion
{
    private readonly Configuracion configuracion;
    private readonly RespuestaDeAccion respuestaDeAccion;
    private readonly OpenApiMediaType respuesta;
    private readonly string formato;
    private readonly ITipo tipo;

    public FormatoDeRespuestaDeAccion(Configuracion p_configuracion, string p_formato, OpenApiMediaType p_respuesta, RespuestaDeAccion p_respuestaDeAccion)
    {
        configuracion = p_configuracion;
        respuesta = p_respuesta;
        respuestaDeAccion = p_respuestaDeAccion;
        formato = p_formato;
        // MapeaTipo reads configuracion, respuesta, formato and respuestaDeAccion, so all four are
        // assigned above this line.
        tipo = MapeaTipo(null, respuestaDeAccion.RaizPredeterminada, "Respuesta");
    }

    public RespuestaDeAccion RespuestaDeAccion => respuestaDeAccion;

    public string Nombre => respuestaDeAccion.Nombre;
    public OpenApiSchema Esquema => respuesta.Schema;
    public string Formato => formato;

    public ITipo Tipo => tipo.SoloLectura();

    /// <summary>
    /// Public so callers can map the same schema under another root or container class. The
    /// fallback passed in depends on EsOk: Objeto for a successful response, Excepcion otherwise.
    /// </summary>
    public ITipo MapeaTipo(string? p_nombreClaseContenedora, string p_raiz, string p_nombrePredeterminado)
    {
        var tipo = Modelos.Tipo.CreaTipo(
            configuracion,
            respuesta.Schema,
            p_raiz,
            p_nombrePredeterminado,
            respuestaDeAccion.EsOk ? Objeto(configuracion, respuesta.Schema?.Nullable ?? false, formato, null) : Excepcion(configuracion, respuesta.Schema?.Nullable ?? false, formato, null),
            p_nombreClaseContenedora,
            formato,
            false,
            true);

        // If CreaTipo returns null, the result is TipoEstandar.Void.
        return tipo ?? TipoEstandar.Void;
    }

    private string GetDebuggerDisplay()
    {
        return Nombre ?? "";
    }
}
