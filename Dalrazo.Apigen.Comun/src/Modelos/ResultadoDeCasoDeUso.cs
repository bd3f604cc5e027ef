/*
 * Names a use case's result from the status code of its action response. Nombre picks a template
 * for that code from a fixed table and passes it, with the use case's name and the code, to
 * UtilidadesDeCadena.Interpola, rebuilding the name on every read.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos
{
    /// <summary>
    /// With nq, the debugger shows the string from GetDebuggerDisplay without surrounding quotes.
    /// </summary>
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class ResultadoDeCasoDeUso
    {
        /// <summary>
        /// Only these status codes can name a result, the same that RespuestaDeAccion names; any
        /// other code makes Nombre throw.
        /// </summary>
        private static readonly Dictionary<string, string> plantillasDeNombre = new()
        {
            { "200", "{CasoDeUso}Ok" },
            { "201", "{CasoDeUso}Creado" },
            { "202", "{CasoDeUso}Aceptado" },
            { "204", "{CasoDeUso}OkSinContenido" },
            { "400", "{CasoDeUso}SolicitudIncorrecta" },
            { "401", "{CasoDeUso}NoAutorizado" },
            { "403", "{CasoDeUso}Prohibido" },
            { "404", "{CasoDeUso}NoEncontrado" },
            { "500", "{CasoDeUso}ErrorInterno" },
        };

        private readonly CasoDeUso casoDeUso;
        private readonly RespuestaDeAccion respuestaDeAccion;

        public
        ResultadoDeCasoDeUso
        (
            CasoDeUso p_casoDeUso,
            RespuestaDeAccion p_respuestaDeAccion
        )
        {
            // Both arguments are stored as given and nothing is derived here, so Nombre reads
            // their current values on each access.
            casoDeUso = p_casoDeUso;
            respuestaDeAccion = p_respuestaDeAccion;
        }

        /// <summary>
        /// Keys match exactly under the default ordinal comparer: code "404" picks
        /// {CasoDeUso}NoEncontrado, while "404 " or "418" throws KeyNotFoundException.
        /// </summary>
        public
        string
        Nombre =>
            plantillasDeNombre.TryGetValue(respuestaDeAccion.CodigoDeEstado, out string? plantilla)
            ? UtilidadesDeCadena.Interpola(plantilla, new { CasoDeUso = casoDeUso.Nombre, respuestaDeAccion.CodigoDeEstado })
            : throw new KeyNotFoundException($"No se ha encontrado una plantilla de nombre para el código de estado {respuestaDeAccion.CodigoDeEstado}");

        public CasoDeUso CasoDeUso => casoDeUso;

        public RespuestaDeAccion RespuestaDeAccion => respuestaDeAccion;

        /// <summary>
        /// The debugger display calls Nombre, so an unmapped code throws here too.
        /// </summary>
        private string GetDebuggerDisplay() => Nombre ?? "";
    }
}
