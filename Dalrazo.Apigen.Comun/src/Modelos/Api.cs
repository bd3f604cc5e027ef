/*
 * Record bundling an API's full model: an optional description plus arrays of controllers,
 * actions, bodies, responses, use cases, their results, mappings and enums.
 */
using System.Text.Json.Serialization;

namespace Dalrazo.Apigen.Comun.Modelos
{
    public record Api
    (
        string? Descripcion,
        Controlador[] Controladores,
        Accion[] Acciones,
        Cuerpo[] Cuerpos,
        RespuestaDeAccion[] RespuestasDeAccion,
        CasoDeUso[] CasosDeUso,
        ResultadoDeCasoDeUso[] ResultadosDeCasosDeUso,
        Mapeo<ResultadoDeCasoDeUso, RespuestaDeAccion>[] Mapeos,
        ModeloEnum[] TiposEnum
    );
}
